using System;
using System.Data;

namespace AccessUtils
{
    /// <summary>
    /// tables that hold the information read from the device
    /// </summary>
    public static class AccessUtils
    {
        /// <summary>
        /// table of the users, one row for each (ygdata)
        /// </summary>
        public static DataTable GenerateUserTable()
        {
            DataTable table = new DataTable("Users");
            table.Columns.Add("StaffID", typeof(string));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("password", typeof(string));
            table.Columns.Add("accessPerm", typeof(string));
            table.Columns.Add("wiegand", typeof(string));
            return table;
        }

        /// <summary>
        /// table of the attendance records, one row for each (kqdata)
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("VerifyMode", typeof(int));
            table.Columns.Add("InOutMode", typeof(int));
            table.Columns.Add("WorkCode", typeof(int));
            table.Columns.Add("DateTime", typeof(DateTime));
            return table;
        }
    }
}
