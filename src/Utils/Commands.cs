/*
 * Holds the command vocabulary as string constants in two tables. CommandTypes keeps the bare
 * keywords and reply status words. Commands keeps whole bracketed messages built from them.
 * Request templates begin with the ID token, then a keyword, then single-letter argument slots.
 * Reply templates begin with cmd, then the keyword, then a status word such as ok, start, ready or
 * err. Each keyword in a Commands template is also defined in CommandTypes, so a parsed field can
 * be compared against the matching CommandTypes constant.
 */
namespace AnvizT50SDKWrapper
{
    /// <summary>
    /// Each keyword constant equals the second field of its template in Commands. For example,
    /// CMD_SysInfo is sysinfo and CMD_STR_SysInfo is (ID,sysinfo).
    /// </summary>
    internal struct CommandTypes
    {
        /// <summary>
        /// Every reply template in Commands starts with this word, for example (cmd,ygdataend,ok).
        /// </summary>
        public const string CMD_ReturnCommand = @"cmd";
        /// <summary>
        /// These four words fill the third field of the template-transfer replies: err and start
        /// for gettemplet, and err, ready and ok for sendtemplet.
        /// </summary>
        public const string CMD_TemplateError = @"err";
        public const string CMD_GetTemplateSart = @"start";
        public const string CMD_SendTemplateReady = @"ready";
        public const string CMD_SendTemplateOk = @"ok";
        public const string CMD_SysInfo = @"sysinfo";
        public const string CMD_RetriveStaffInfo = @"ygdata";
        public const string CMD_RetriveStaffInfoEnd = @"ygdataend";
        public const string CMD_AddUser = @"ygadd";
        public const string CMD_DelUser = @"ygdel";
        public const string CMD_DelAllUsers = @"ygdelall";
        public const string CMD_GetAllRecods = @"kqdata";
        /// <summary>
        /// The same end keyword closes both the full and the new-record downloads, because
        /// CMD_STR_GetNewRecodsEnd and CMD_STR_GetAllRecodsEnd hold identical text.
        /// </summary>
        public const string CMD_GetAllRecodsEnd = @"kqdataend";
        public const string CMD_DeleteAllRecods = @"kqdelall";
        public const string CMD_GetNewRecods = @"kqnewdata";
        public const string CMD_GetFirmware = @"software";
        public const string CMD_GetSystemTime = @"systime";
        public const string CMD_IniDevice = @"sysinit";
        public const string CMD_SetAdminPassword = @"setpassword";
        public const string CMD_SetDeviceDate = @"setdate";
        public const string CMD_SetDeviceTime = @"settime";
        public const string CMD_SetSleeepTime = @"setsleepclock";
        public const string CMD_SetFingerPrecision = @"setomjd";
        public const string CMD_GetTemplate = @"gettemplet";
        public const string CMD_SetTemplate = @"sendtemplet";
        public const string CMD_GetTAData = @"dbdata";
        public const string CMD_GetNetworkInfo = @"syslan";
        public const string CMD_SetParameter = @"anviz";
        /// <summary>
        /// The only difference from CMD_SetParameter is the trailing question mark.
        /// </summary>
        public const string CMD_GetParameter = @"anviz?";
        public const string CMD_SetPeriodOfTime = @"setscope";
        public const string CMD_GetPeriodOfTime = @"getscope";
        public const string CMD_SetFixWiegand = @"setwghead";
        public const string CMD_GetFixWiegand = @"getwghead";
        public const string CMD_SetLockDelay = @"setlockdelay";
        public const string CMD_GetLockDelay = @"getlockdelay";
        public const string CMD_SetIPAdress = @"setlanip";
        public const string CMD_SetMACAdress = @"setlanmac";
        public const string CMD_SetGatewayAdress = @"setlangw";
        public const string CMD_SetMaskAdress = @"setlanmask";
        public const string CMD_SetIPServer = @"setlansv";
        /// <summary>
        /// No template in Commands uses this keyword.
        /// </summary>
        public const string CMD_RealTimeMoviment = @"kqinfo";
    }

    /// <summary>
    /// Full message strings. The letters a to f and n mark argument positions, and their count is
    /// fixed per command. For example, CMD_STR_AddUser has five slots, a through e.
    /// </summary>
    internal struct Commands
    {
        public const string CMD_STR_SysInfo = @"(ID,sysinfo)";
        public const string CMD_STR_RetriveStaffInfo = @"(ID,ygdata)";
        public const string CMD_STR_RetriveStaffInfoEnd = @"(cmd,ygdataend,ok)";
        public const string CMD_STR_AddUser = @"(ID,ygadd,a,b,c,d,e)";
        public const string CMD_STR_DelUser = @"(ID,ygdel,a)";
        public const string CMD_STR_DelAllUsers = @"(ID,ygdelall)";
        public const string CMD_STR_GetAllRecods = @"(ID,kqdata)";
        public const string CMD_STR_GetAllRecodsEnd = @"(cmd,kqdataend,ok)";
        public const string CMD_STR_DeleteAllRecods = @"(ID,kqdelall)";
        public const string CMD_STR_GetNewRecods = @"(ID,kqnewdata)";
        /// <summary>
        /// This has the same text as CMD_STR_GetAllRecodsEnd, so the string alone does not show
        /// which download it ends.
        /// </summary>
        public const string CMD_STR_GetNewRecodsEnd = @"(cmd,kqdataend,ok)";
        public const string CMD_STR_GetFirmware = @"(ID,software)";
        public const string CMD_STR_GetSystemTime = @"(ID,systime)";
        public const string CMD_STR_IniDevice = @"(ID,sysinit)";
        public const string CMD_STR_SetAdminPassword = @"(ID,setpassword,a)";
        public const string CMD_STR_SetDeviceDate = @"(ID,setdate,a,b,c)";
        public const string CMD_STR_SetDeviceTime = @"(ID,settime,a,b,c)";
        public const string CMD_STR_SetSleeepTime = @"(ID,setsleepclock,a)";
        public const string CMD_STR_SetFingerPrecision = @"(ID,setomjd,a)";
        public const string CMD_STR_GetTemplate = @"(ID,gettemplet,a,b)";
        public const string CMD_STR_SetTemplate = @"(ID,sendtemplet,a,b)";
        public const string CMD_STR_GetTAData = @"(ID,dbdata)";
        public const string CMD_STR_GetNetworkInfo = @"(ID,syslan)";
        /// <summary>
        /// This template, like CMD_STR_SetLockDelay, marks its single argument with n rather than
        /// a.
        /// </summary>
        public const string CMD_STR_SetParameter = @"(ID,anviz,n)";
        public const string CMD_STR_GetParameter = @"(ID,anviz?)";
        public const string CMD_STR_SetPeriodOfTime = @"(ID,setscope,a,b,c,d,e,f)";
        public const string CMD_STR_GetPeriodOfTime = @"(ID,getscope)";
        public const string CMD_STR_SetFixWiegand = @"(ID,setwghead,a)";
        public const string CMD_STR_GetFixWiegand = @"(ID,getwghead)";
        public const string CMD_STR_SetLockDelay = @"(ID,setlockdelay,n)";
        public const string CMD_STR_GetLockDelay = @"(ID,getlockdelay)";
        public const string CMD_STR_SetIPAdress = @"(ID,setlanip,a,b,c,d)";
        public const string CMD_STR_SetMACAdress = @"(ID,setlanmac,a,b,c,d,e,f)";
        public const string CMD_STR_SetGatewayAdress = @"(ID,setlangw,a,b,c,d)";
        public const string CMD_STR_SetMaskAdress = @"(ID,setlanmask,a,b,c,d)";
        public const string CMD_STR_SetIPServer = @"(ID,setlansv,a,b,c,d)";
        /// <summary>
        /// For gettemplet, a reply is either start or err,notfound. For sendtemplet, the replies
        /// are ready, ok, or err,notfound.
        /// </summary>
        public const string CMD_STR_GetTemplateStart = @"(cmd,gettemplet,start)";
        public const string CMD_STR_GetTemplateError = @"(cmd,gettemplet,err,notfound)";
        public const string CMD_STR_SetTemplateError = @"(cmd,sendtemplet,err,notfound)";
        public const string CMD_STR_SetTemplateReady = @"(cmd,sendtemplet,ready)";
        public const string CMD_STR_SetTemplateOk = @"(cmd,sendtemplet,ok)";
    }
}
