using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AnvizT50Device;
using AnvizT50SDKWrapper;
using Xunit;

// the wrapper always uses port 5010
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnvizT50SDKWrapper.Tests
{
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// Constructing the device starts listening on the fixed port, so two test instances alive
        /// at once would collide on it.
        /// </summary>
        private readonly T50Device _device = new T50Device("1", TextWriter.Null);
        private readonly AnvizT50Wrapper _wrapper = new AnvizT50Wrapper("1");
        private readonly List<string> _errors = new List<string>();

        public WrapperTests()
        {
            _wrapper.OnError += (sender, message, exception) => _errors.Add(message);
        }

        public void Dispose()
        {
            // The wrapper closes its side first; the device then stops listening and closes any
            // client socket still open.
            _wrapper.DisconnectNetwork();
            _device.Dispose();
        }

        private void Connect()
        {
            Assert.True(_wrapper.ConnectNetwork("127.0.0.1"));
        }

        private static void AssertNear(DateTime expected, object actual)
        {
            Assert.InRange((DateTime)actual, expected.AddSeconds(-2), expected.AddSeconds(60));
        }

        [Fact]
        public void NetworkConnection_RefusesASecondAndReconnects()
        {
            Connect();
            Assert.Equal("1", _wrapper.GetSystemInfo()[0]);
            // A second ConnectNetwork while one connection is open must return false.
            Assert.False(_wrapper.ConnectNetwork("127.0.0.1"));
            Assert.True(_wrapper.DisconnectNetwork());
            Connect();
            Assert.Equal("1", _wrapper.GetSystemInfo()[0]);

            Assert.True(_wrapper.DisconnectNetwork());
            _device.Dispose();
            // With the device disposed nothing is listening, so connecting fails.
            Assert.False(_wrapper.ConnectNetwork("127.0.0.1"));
        }

        [Fact]
        public void SerialConnection_ThroughSocatPty()
        {
            // socat must be on the PATH; otherwise Process.Start throws and the test fails.
            string folder = Directory.CreateTempSubdirectory("t50").FullName;
            string path = Path.Combine(folder, "ttyT50");
            // Checked before socat runs, so a path with no device behind it must return false.
            Assert.False(_wrapper.ConnectRS232(Path.Combine(folder, "missing")));

            using Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + path + " tcp:127.0.0.1:" + T50Device.Port);
            try
            {
                // Waits up to 5 s (50 × 100 ms) for socat to create the link.
                for (int i = 0; i < 50 && !File.Exists(path); i++)
                    Thread.Sleep(100);
                Assert.True(_wrapper.ConnectRS232(path));
                Assert.Equal(new[] { "1", "01000010", "1", "3" }, _wrapper.GetSystemInfo());
                Assert.True(_wrapper.AddModifyUserInfo("12", "Serial", "0", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
                DataTable users = _wrapper.GetAllUserInfo();
                Assert.Equal("Serial", Assert.Single(users.Rows.Cast<DataRow>())["name"]);
            }
            finally
            {
                socat.Kill();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SystemInfo_ReturnsTheParametersSet()
        {
            Connect();
            Assert.True(_wrapper.ConfigureParameterOnDevice(AnvizT50Wrapper.VerificationMode.oneToOne, AnvizT50Wrapper.WiegandTypes.StandardWiegand,
                AnvizT50Wrapper.RealTimeOperation.NotRealTime, AnvizT50Wrapper.Language.Portuguese));
            Assert.True(_wrapper.SetSleepClock(15));
            Assert.True(_wrapper.SetFingerPrintPrecision(2));
            Assert.Equal(new[] { "1", "00010101", "15", "2" }, _wrapper.GetSystemInfo());
        }

        [Fact]
        public void Users_AddModifyCheckAndDelete()
        {
            Connect();
            Assert.True(_wrapper.AddModifyUserInfo("5", "Ana", "1234", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
            Assert.True(_wrapper.AddModifyUserInfo("6", "Rui", "0", AnvizT50Wrapper.AccessTypes.DenyAccess, AnvizT50Wrapper.WiegandTypes.StandardWiegand));
            Assert.True(_wrapper.AddModifyUserInfo("5", "Ana, Maria", "4321", AnvizT50Wrapper.AccessTypes.DenyAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));

            Assert.False(_wrapper.AddModifyUserInfo("", "Empty", "0", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
            Assert.False(_wrapper.AddModifyUserInfo("0", "Zero", "0", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
            Assert.False(_wrapper.AddModifyUserInfo("1000000", "Big", "0", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
            Assert.False(_wrapper.AddModifyUserInfo("7", "Letters", "12a", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));

            DataTable table = _wrapper.GetAllUserInfo();
            string[][] users = table.Rows.Cast<DataRow>()
                .Select(r => new[] { (string)r["StaffID"], (string)r["name"], (string)r["password"], (string)r["accessPerm"], (string)r["wiegand"] }).ToArray();
            // In this table, DenyAccess gives "0", StandardWiegand gives "1" and FixedWiegand
            // gives "0".
            Assert.Equal(new[] { new[] { "6", "Rui", "0", "0", "1" }, new[] { "5", "Ana Maria", "4321", "0", "0" } }, users);

            Assert.True(_wrapper.DeleteUser("5"));
            // The table already returned is a separate object, so later commands do not empty it.
            Assert.Equal(2, table.Rows.Count);   // the caller's table outlives the next command
            Assert.Equal("6", Assert.Single(_wrapper.GetAllUserInfo().Rows.Cast<DataRow>())["StaffID"]);
            Assert.True(_wrapper.DeleteAllUsers());
            Assert.Empty(_wrapper.GetAllUserInfo().Rows);
        }

        [Fact]
        public void Records_AllNewAndErase()
        {
            Connect();
            _device.Punch("5", "0");
            _device.Punch("6", "1");

            DataRow[] all = _wrapper.GetAllRecords().Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new[] { "5", "6" }, all.Select(r => (string)r["EnrollNumber"]));
            Assert.Equal(new[] { 0, 1 }, all.Select(r => (int)r["InOutMode"]));
            AssertNear(DateTime.Now.AddSeconds(-5), all[1]["DateTime"]);

            // kqnewdata marks each record it sends, so the second call finds nothing new.
            Assert.Equal(new[] { "5", "6" }, _wrapper.GetNewRecords().Rows.Cast<DataRow>().Select(r => (string)r["EnrollNumber"]));
            Assert.Empty(_wrapper.GetNewRecords().Rows);

            _device.Punch("7", "0");
            // The erase only empties the new-record list: punch 7 was new and is gone, but all
            // three records still download.
            Assert.True(_wrapper.EraseAllRecords());
            Assert.Empty(_wrapper.GetNewRecords().Rows);
            Assert.Equal(3, _wrapper.GetAllRecords().Rows.Count);

            // a download that takes longer than the ten-second command time-out
            for (int i = 0; i < 70; i++)
                _device.Punch("8", "0");
            Assert.Equal(73, _wrapper.GetAllRecords().Rows.Count);
        }

        [Fact]
        public void RealTimePunch_RaisesOnNewMovimentOnlyWhenSet()
        {
            Connect();
            List<string[]> punches = new List<string[]>();
            DateTime punchTime = DateTime.MinValue;
            // The handler runs on the receive thread, hence the lock.
            _wrapper.OnNewMoviment += (sender, id, user, status, time) => { lock (punches) { punches.Add(new[] { id, user, status }); punchTime = time; } };

            Assert.True(_wrapper.ConfigureParameterOnDevice(AnvizT50Wrapper.VerificationMode.oneToMany, AnvizT50Wrapper.WiegandTypes.FixedWiegand,
                AnvizT50Wrapper.RealTimeOperation.RealTime, AnvizT50Wrapper.Language.English));
            _device.Punch("9", "1");
            // Waits up to 5 s for the kqinfo frame.
            for (int i = 0; i < 50 && punches.Count == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "1", "9", "1" }, Assert.Single(punches));
            AssertNear(DateTime.Now.AddSeconds(-5), punchTime);

            Assert.True(_wrapper.ConfigureParameterOnDevice(AnvizT50Wrapper.VerificationMode.oneToMany, AnvizT50Wrapper.WiegandTypes.FixedWiegand,
                AnvizT50Wrapper.RealTimeOperation.NotRealTime, AnvizT50Wrapper.Language.English));
            _device.Punch("9", "0");
            Thread.Sleep(1000);
            Assert.Single(punches);
        }

        [Fact]
        public void Clock_SetDateAndTimeMoveTheDeviceClock()
        {
            Connect();
            Assert.True(_wrapper.SetDeviceDate(2024, 2, 29));
            Assert.True(_wrapper.SetDeviceTime(13, 45, 30));
            _device.Punch("3", "0");
            AssertNear(new DateTime(2024, 2, 29, 13, 45, 30), _wrapper.GetAllRecords().Rows[0]["DateTime"]);
            // Only the success of these two commands is checked, not their values.
            Assert.True(_wrapper.GetDeviceTime());
            Assert.True(_wrapper.GetFirmwareVersion());
        }

        [Fact]
        public void Counts_SysInitAndAdminPassword()
        {
            Connect();
            Assert.True(_wrapper.AddModifyUserInfo("1", "One", "0", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
            Assert.True(_wrapper.SetTemplateFinger(1, AnvizT50Wrapper.Figer.NormalFinger, new byte[256]));
            _device.Punch("1", "0");
            _device.Punch("1", "1");
            _wrapper.GetNewRecords();
            _device.Punch("1", "0");
            // Fields are users, templates, records and unsent records. GetNewRecords marked the
            // first two punches sent, so only the third counts as unsent: 1, 1, 3, 1.
            Assert.Equal(new[] { "1", "1", "3", "1" }, _wrapper.GetTAData());

            Assert.True(_wrapper.SetAdminPass(4321));
            Assert.Equal(new[] { "4321" }, _device.Settings["setpassword"]);

            // sysinit clears users, templates and records and restores the default settings, so
            // every count drops to 0.
            Assert.True(_wrapper.SysInit());
            Assert.Equal(new[] { "0", "0", "0", "0" }, _wrapper.GetTAData());
        }

        [Fact]
        public void DoorAndWiegand_ReadBackWhatWasSet()
        {
            Connect();
            string[] scope = { "0800", "1200", "1300", "1700", "1800", "2000" };
            // The six times are stored by setscope and come back unchanged through getscope.
            Assert.True(_wrapper.SetAccessPeriodOfTime(scope[0], scope[1], scope[2], scope[3], scope[4], scope[5]));
            Assert.Equal(scope, _wrapper.GetOpenDoorTime());
            Assert.True(_wrapper.SetOpenDoorTime(7));
            // SetOpenDoorTime is read back through the lock-delay setting.
            Assert.Equal(new[] { "7" }, _wrapper.GetLockDelay());
            Assert.True(_wrapper.SetFixWiegand(3));
            Assert.Equal(new[] { "3" }, _wrapper.GetFixWiegand());
        }

        [Fact]
        public void NetworkSettings_ReadBackWhatWasSet()
        {
            Connect();
            Assert.True(_wrapper.SetLAN_IP(127, 0, 0, 9));
            Assert.True(_wrapper.SetMAC(1, 2, 3, 4, 5, 6));
            string[] info = _wrapper.GetNetworkInfo();
            // The syslan answer is the IP, then a fixed "00", then the six MAC parts.
            Assert.Equal(new[] { "127", "0", "0", "9", "00", "1", "2", "3", "4", "5", "6" }, info);
            Assert.False(AnvizT50Wrapper.GetBoolean(info[4]));

            Assert.True(_wrapper.SetGateway(127, 0, 0, 1));
            Assert.True(_wrapper.SetLAN_MASK(255, 0, 0, 0));
            Assert.True(_wrapper.SetRemoteIPServer(127, 0, 0, 8));
            // These three settings are checked on the device itself, since no read command is used
            // for them.
            Assert.Equal(new[] { "127", "0", "0", "1" }, _device.Settings["setlangw"]);
            Assert.Equal(new[] { "255", "0", "0", "0" }, _device.Settings["setlanmask"]);
            Assert.Equal(new[] { "127", "0", "0", "8" }, _device.Settings["setlansv"]);
        }

        [Fact]
        public void Templates_SetThenGetTheSameBytes()
        {
            Connect();
            // 7 and 256 share no factor, so the 256 bytes are all distinct (i = 40 gives 280,
            // which wraps to 24), and any reordering or loss would fail the comparison.
            byte[] template = Enumerable.Range(0, 256).Select(i => (byte)(i * 7)).ToArray();
            Assert.True(_wrapper.AddModifyUserInfo("2", "Two", "0", AnvizT50Wrapper.AccessTypes.AllowAccess, AnvizT50Wrapper.WiegandTypes.FixedWiegand));
            Assert.True(_wrapper.SetTemplateFinger(2, AnvizT50Wrapper.Figer.NormalFinger, template));
            Assert.Equal(template, _wrapper.GetTemplateFinger(2, AnvizT50Wrapper.Figer.NormalFinger));

            Assert.Null(_wrapper.GetTemplateFinger(2, AnvizT50Wrapper.Figer.BackupFinger));
            Assert.NotEmpty(_errors);
            Assert.False(_wrapper.SetTemplateFinger(99, AnvizT50Wrapper.Figer.NormalFinger, template));
        }

        [Fact]
        public void UnansweredCommand_TimesOutWithError()
        {
            Connect();
            // Real-time is turned on so that the punch below reaches every connected client.
            Assert.True(_wrapper.ConfigureParameterOnDevice(AnvizT50Wrapper.VerificationMode.oneToMany, AnvizT50Wrapper.WiegandTypes.FixedWiegand,
                AnvizT50Wrapper.RealTimeOperation.RealTime, AnvizT50Wrapper.Language.English));
            AnvizT50Wrapper other = new AnvizT50Wrapper("2");
            AnvizT50Wrapper silent = new AnvizT50Wrapper("2");   // no OnError listener
            string error = null;
            int punches = 0;
            other.OnError += (sender, message, exception) => error = message;
            silent.OnNewMoviment += (sender, id, user, status, time) => Interlocked.Increment(ref punches);
            Assert.True(other.ConnectNetwork("127.0.0.1"));
            Assert.True(silent.ConnectNetwork("127.0.0.1"));
            try
            {
                Task<string[]> info = Task.Run(() => other.GetSystemInfo());
                // Both commands run on tasks, and the half-second sleep lets them be sent before
                // _wrapper's own command.
                Task<DataTable> records = Task.Run(() => silent.GetAllRecords());
                Thread.Sleep(500);
                // the answer to another wrapper's command ends neither of theirs
                Assert.Equal("1", _wrapper.GetSystemInfo()[0]);
                // Result blocks until the unanswered command times out.
                Assert.Null(info.Result);
                string timeOut = DLL_Errors.GetStringFromLastError(DLL_Errors.LastError.Error_ExecutionTimeExceeded);
                Assert.Equal(timeOut, error);
                Assert.Equal(timeOut, other.LastErrorString);

                // after a time-out with no OnError listener, real-time punches still arrive
                Assert.Empty(records.Result.Rows);
                _device.Punch("9", "1");
                for (int i = 0; i < 50 && punches == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(1, punches);
            }
            finally
            {
                // Both extra connections are closed even when an assertion fails, before Dispose
                // stops the device.
                other.DisconnectNetwork();
                silent.DisconnectNetwork();
            }
        }
    }
}
