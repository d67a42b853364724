using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using NetworkClient;
using PC_COMPort;
using AccessUtils;

namespace AnvizT50SDKWrapper
{
    public class AnvizT50Wrapper
    {
        #region enumerators

        public enum VerificationMode : int
        {
            oneToOne = 0,
            oneToMany = 1,
        }

        public enum RealTimeOperation : int
        {
            RealTime = 1,
            NotRealTime = 0,
        }

        public enum WiegandTypes : int
        {
            FixedWiegand = 0,
            StandardWiegand = 1,
        }

        public enum AccessTypes : int
        {
            AllowAccess = 1,
            DenyAccess = 0,
        }

        public enum Figer : int
        {
            NormalFinger = 0,
            BackupFinger = 1,
        }

        #endregion

        #region strucures

        public struct Language
        {
            public const string simpleChinese = "000";
            public const string tradiotionalChinese = "001";
            public const string English = "010";
            public const string French = "011";
            public const string Spanish = "100";
            public const string Portuguese = "101";
        }

        #endregion

        #region private vars

        private string              _deviceID;
        private System.Timers.Timer _commandTimeOut;
        private bool                _executionEndedTimeOut;    
        private int                 _timeOutInterval;
        private string              _commandInExecution;
        private DataTable           _informationFromCommand;
        private DataTable           _dtAllMovs;
        private string              _informationFromCommand_STR;
        private bool                _needSendMoreCommands;
        private string              _commandSent;
        private string              _messageBuffer;
        private string              _endCommand;     
        private bool                _messageIsProcessed;

        //network connection
        private NetworkClient.NetworkClient  _deviceServer;
        private bool                _connectThroughEthernet;
        
        //rs232 connection
        private bool                _connectThroughRS232;
        
        //event to stop the thread waitone - to stop/start the thread
        public System.Threading.ManualResetEvent _waitEvent;

        private PC_COMPort.COMPortManager               _comManager;
        
        private string              _lastErrorString;

        // Template command stuffs
        private const int _commandLength = 24;          // always
        /// <summary>
        /// Size of the template buffer. The byte handler treats the template as complete once this
        /// many bytes have arrived after the 24-byte header.
        /// </summary>
        private const int _templateLength = 256;        // 1404, 1384, 932
        private int _numberBytesReceived;
        private byte[] _templateFinger;
        private bool _templateFirstTime;
        #endregion

        #region public vars

        public string LastErrorString
        {
            get { return _lastErrorString; }
        }
        
        #endregion

        #region let's get this strated and fired up

        /// <summary>
        /// default constructor for the class
        /// </summary>
        /// <param name="deviceID">device ID in the device (not necessarily the IP)</param>
        public AnvizT50Wrapper(string deviceID)
        {
            _deviceID = deviceID;
            _messageBuffer              = string.Empty;
            _commandInExecution         = string.Empty;
            _informationFromCommand     = new DataTable();
            _dtAllMovs                  = new DataTable();
            _informationFromCommand_STR = string.Empty;
            _commandSent                = string.Empty;
            _needSendMoreCommands       = false;
            _messageIsProcessed         = false;
            _endCommand                 = string.Empty;
            _waitEvent                  = new System.Threading.ManualResetEvent(false);

            _connectThroughEthernet     = false;
            _connectThroughRS232        = false;
            // In milliseconds: a command that gets no completing reply within 10 seconds is ended
            // as a timeout.
            _timeOutInterval            = 10000;                            // 10 segs. to timeout for return of a command
            _executionEndedTimeOut      = false;

            _numberBytesReceived        = 0;
            // Reallocated at this same size by every ResetCommandOperations.
            _templateFinger             = new byte[_templateLength];
            _templateFirstTime          = true;

            InitTimerForTimeOutCommands();
        }

        #endregion

        #region public connections

        #region RS232

        /// <summary>
        /// connect the device through rs232
        /// </summary>
        /// <param name="comName">say what port will be use to connect with this device</param>
        /// <returns>true if everything is okay, or false if something is wrong</returns>
        public bool ConnectRS232(string comName)
        {
            if ((_connectThroughEthernet) || (_connectThroughRS232))
                return false;
            else
            {
                // Fixed line settings for the serial link. The handler is attached before the port
                // opens so that no early data is missed.
                _comManager = new COMPortManager("57600", "0", "1", "8", comName);
                _comManager.OnDataReceived += new PC_COMPort.DataReceived(_comManager_OnDataReceived);

                _messageBuffer = string.Empty;
                
                // The connection flags change only after the port really opened, so a failed open
                // leaves the wrapper unconnected.
                if (_comManager.OpenPort())
                {
                    _connectThroughEthernet = false;
                    _connectThroughRS232    = true;
                    return true;
                }
                else
                    return false;
            }
        }

        #endregion

        #region network

        #region connect and disconnection

        /// <summary>
        /// connect throug network.
        /// Always will perform a connection througt port 5010, since is the only one available
        /// </summary>
        /// <param name="IP">ip address to connect</param>
        /// <returns></returns>
        public bool ConnectNetwork(string IP)
        {
            // Only one connection at a time. A second connect call fails until DisconnectNetwork
            // clears both flags.
            if ((_connectThroughEthernet) || (_connectThroughRS232))
                return false;
            else
            {
                _messageBuffer = string.Empty;

                _deviceServer = new NetworkClient.NetworkClient(IP, 5010);
                // Handlers are attached only after the socket connected. A failed connection
                // returns false with no handlers and no flags set.
                if (!_deviceServer.ConnectSocket())
                    return false;
                _deviceServer.OnDataReceivedSTR += new NetworkClient.NetworkClient.OnDataReceivedDelegate_STR(deviceServer_OnDataReceivedSTR);
                _deviceServer.OnError += new NetworkClient.NetworkClient.OnErrorDelegate(deviceServer_OnError);
                _deviceServer.OnConnect += new NetworkClient.NetworkClient.OnConnectDelegate(deviceServer_OnConnect);
                _deviceServer.OnDisconnect += new NetworkClient.NetworkClient.OnDisconnectDelegate(_deviceServer_OnDisconnect);
                _deviceServer.OnDataReceivedByte += new NetworkClient.NetworkClient.OnDataReceivedDelegate_Byte(_deviceServer_OnDataReceivedByte);

                // Set before asynchronous receive starts, because the receive handlers and
                // IsCommandTimeOut look at this flag.
                _connectThroughEthernet = true;
                _connectThroughRS232    = false;
                SartAsynchronousReceive();

                return true;
            }
        }
        

        /// <summary>
        /// try to disconnect throug network
        /// </summary>
        /// <returns></returns>
        public bool DisconnectNetwork()
        {
            // Disconnects whichever transport is active, serial as well as network. With neither
            // active, it just clears the buffer and returns true.
            _messageBuffer = string.Empty;
            try
            {
                if (_connectThroughEthernet)
                {

                    _deviceServer.Disconnect();

                    _deviceServer.OnDataReceivedSTR -= new NetworkClient.NetworkClient.OnDataReceivedDelegate_STR(deviceServer_OnDataReceivedSTR);
                    _deviceServer.OnError -= new NetworkClient.NetworkClient.OnErrorDelegate(deviceServer_OnError);
                    _deviceServer.OnConnect -= new NetworkClient.NetworkClient.OnConnectDelegate(deviceServer_OnConnect);
                    _deviceServer.OnDisconnect -= new NetworkClient.NetworkClient.OnDisconnectDelegate(_deviceServer_OnDisconnect);

                    _connectThroughEthernet = false;
                    _connectThroughRS232 = false;
                }
                else if (_connectThroughRS232)
                {
                    _comManager.ClosePort();
                    _comManager.OnDataReceived -= new PC_COMPort.DataReceived(_comManager_OnDataReceived);

                    _connectThroughEthernet = false;
                    _connectThroughRS232    = false;
                }
            }
            catch
            {
                // Any exception returns false with the connection flags unchanged.
                return false;
            }

            return true;
        }

        #endregion

        #endregion

        #endregion

        #region public available methods

        public string[] GetSystemInfo()
        {
            //check if is busy
            if (IsCommandInExecution()) 
            {
                return null; 
            }
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution = CommandTypes.CMD_SysInfo;
                _needSendMoreCommands = false;
                SendCommands(Commands.CMD_STR_SysInfo.Replace("ID", _deviceID), true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                {
                    return _informationFromCommand_STR.Split(';');
                }
            }
        }

        public DataTable GetAllUserInfo()
        {
            //check if is busy
            if (IsCommandInExecution())
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution = CommandTypes.CMD_RetriveStaffInfo;
                _endCommand = Commands.CMD_STR_RetriveStaffInfoEnd;
                _needSendMoreCommands = true;
                _informationFromCommand = AccessUtils.AccessUtils.GenerateUserTable();
                _commandSent = Commands.CMD_STR_RetriveStaffInfo.Replace("ID", _deviceID);

                SendCommands(_commandSent, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                    return _informationFromCommand.Copy();
            }
        }
        /// <summary>
        /// add or modify a user. Password can be 0 if is not necesary set a password
        /// </summary>
        /// <param name="userID">user id</param>
        /// <param name="name">name of the user</param>
        /// <param name="password">password of the user</param>
        /// <param name="allowAccess">if the user is allowed to pass the device</param>
        /// <param name="wiegandType">type of the wiegand</param>
        /// <returns></returns>
        public bool AddModifyUserInfo(string userID, string name, string password, AccessTypes allowAccess, WiegandTypes wiegandType)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            try
            {
                // The user ID must parse as an integer from 1 to 999999. Null, empty or
                // non-numeric input returns false before anything is sent.
                if(userID != string.Empty)
                {
                    int i = int.Parse(userID);
                    if (i < 1 || i > 999999)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                // An empty password or "0" means no password and skips the range check. Any other
                // value must parse as an integer from 1 to 999999.
                if (password != string.Empty && password != "0")
                {
                    int i = int.Parse(password);
                    if (i < 1 || i > 999999)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_AddUser;
                _needSendMoreCommands   = false;

                command = Commands.CMD_STR_AddUser.Replace("ID", _deviceID);
                // Placeholders are replaced only in the part after the command type. Letters in
                // the prefix and in the type itself, such as those in the substituted device ID,
                // are left alone.
                position = command.IndexOf(CommandTypes.CMD_AddUser) + CommandTypes.CMD_AddUser.Length;
                parameters = command.Substring(position, command.Length - position);

                //the name must not break the command frame
                string safeName = (name ?? string.Empty).Replace(",", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);

                //change the parameters with our information
                parameters = parameters.Replace("a", userID);
                parameters = parameters.Replace("c", password);
                parameters = parameters.Replace("d", ((int)allowAccess).ToString());
                parameters = parameters.Replace("e", ((int)wiegandType).ToString());
                // The name is substituted last. If it went earlier, later Replace calls for "c",
                // "d" or "e" would rewrite those letters inside the name. The other values are
                // digits only, so they cannot be hit by later replacements.
                parameters = parameters.Replace("b", safeName);

                //finaly build the text
                command = command.Substring(0, position) + parameters;
                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }
        
        /// <summary>
        /// Delete one user in the device
        /// </summary>
        /// <param name="userID">user to delete</param>
        /// <returns></returns>
        public bool DeleteUser(string userID)
        {
          
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();

                // The state is reset before validation, so an invalid ID returns false with the
                // wrapper idle and nothing sent.
                try
                {
                    int i = int.Parse(userID);
                    if (i < 1 || i > 999999)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                _needSendMoreCommands   = false;
                _commandInExecution     = CommandTypes.CMD_DelUser;

                command = Commands.CMD_STR_DelUser.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_DelUser) + CommandTypes.CMD_DelUser.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", userID);

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// delete all user in the device
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllUsers()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _needSendMoreCommands   = false;
                _commandInExecution     = CommandTypes.CMD_DelAllUsers;

                string command = string.Empty;
                command = Commands.CMD_STR_DelAllUsers.Replace("ID", _deviceID);

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Get all records in the device
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllRecords()
        {
             //check if is busy
            if (IsCommandInExecution()) 
                return null;
            else
            {
                
                //reset our flags to execute
                ResetCommandOperations();
                
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution   = CommandTypes.CMD_GetAllRecods;
                _endCommand           = Commands.CMD_STR_GetAllRecodsEnd;
                _needSendMoreCommands = true;
                // The new-records request fills _dtAllMovs, while _informationFromCommand is only
                // prepared.
                _informationFromCommand = AccessUtils.AccessUtils.GenerateGeneralLogTable();
                _dtAllMovs = AccessUtils.AccessUtils.GenerateGeneralLogTable();
                _commandSent = Commands.CMD_STR_GetAllRecods.Replace("ID", _deviceID);

                SendCommands(_commandSent, true);

                //check for timeout
                if (IsCommandTimeOut())
                {
                    // The collected rows are returned whether or not the command timed out, so a
                    // timed-out download yields the rows that arrived before it stopped.
                    return _dtAllMovs.Copy();
                }
                else
                {
                    return _dtAllMovs.Copy();
                }
            }
        }

        /// <summary>
        /// erase all records in the device
        /// </summary>
        /// <returns></returns>
        public bool EraseAllRecords()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                // Sends the same request and end marker as GetNewRecords, but returns only whether
                // the command finished before the timeout.
                _commandInExecution     = CommandTypes.CMD_GetNewRecods;
                _endCommand = Commands.CMD_STR_GetNewRecodsEnd;
                _needSendMoreCommands   = true;
                
                string command = string.Empty;
               _informationFromCommand = AccessUtils.AccessUtils.GenerateGeneralLogTable();
               command = Commands.CMD_STR_GetNewRecods.Replace("ID", _deviceID);
               _commandSent = command;
                
               SendCommands(command, true);
               
               //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// this command only get the new records, and mark as veriefied when the data is sent
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewRecords()
        {
              
            //check if is busy
            if (IsCommandInExecution()) 
                 return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution   = CommandTypes.CMD_GetNewRecods;
                _endCommand = Commands.CMD_STR_GetNewRecodsEnd;
                _needSendMoreCommands = true;

                string command = string.Empty;
                _informationFromCommand = AccessUtils.AccessUtils.GenerateGeneralLogTable();
                _dtAllMovs = AccessUtils.AccessUtils.GenerateGeneralLogTable();
                command = Commands.CMD_STR_GetNewRecods.Replace("ID", _deviceID);
                _commandSent = command;
                
                SendCommands(command, true);
               
               //check for timeout
                if (IsCommandTimeOut())
                {
                    // As in GetAllRecords, a timeout still returns the rows collected so far.
                    return _dtAllMovs.Copy();
                }
                else
                {
                    return _dtAllMovs.Copy();
                }
            }   
        }

        /// <summary>
        /// get the firmware version in the device
        /// </summary>
        /// <returns></returns>
        public bool GetFirmwareVersion()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                
                string command = string.Empty;
                command = Commands.CMD_STR_GetFirmware.Replace("ID", _deviceID);
                _commandInExecution = CommandTypes.CMD_GetFirmware;
                _needSendMoreCommands = false;

                SendCommands(command, true);
               
                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }
        
        /// <summary>
        /// get the device time
        /// </summary>
        /// <returns></returns>
        public bool GetDeviceTime()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                
                string command = string.Empty;
                command = Commands.CMD_STR_GetSystemTime.Replace("ID", _deviceID);
                _commandInExecution = CommandTypes.CMD_GetSystemTime;
                _needSendMoreCommands = false;

                SendCommands(command, true);
               
               //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }
        
        /// <summary>
        /// configure some parameters in the device
        /// </summary>
        /// <param name="verifMode">type of verification</param>
        /// <param name="anvizWiegand">type of wiegand support by anviz</param>
        /// <param name="realTime">real time verification</param>
        /// <param name="langCode">language code</param>
        /// <returns></returns>
        public bool ConfigureParameterOnDevice(VerificationMode verifMode, WiegandTypes anvizWiegand, RealTimeOperation realTime, string langCode)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution())
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                // The parameter is a fixed layout: "0", the verification mode digit, "0", the
                // Wiegand digit, the real-time digit, then the three-character language code. For
                // example, oneToMany, StandardWiegand, RealTime and English "010" give "01011010".
                _commandInExecution     = CommandTypes.CMD_SetParameter;

                //build string of parameter
                string parameter = "0" 
                                 + ((int)verifMode).ToString() 
                                 + "0"
                                 + ((int)anvizWiegand).ToString()
                                 + ((int)realTime).ToString()
                                 + langCode;

                command = Commands.CMD_STR_SetParameter.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetParameter) + CommandTypes.CMD_SetParameter.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("n", parameter);

                //finaly build the text
                command = command.Substring(0, position) + parameters;
                _needSendMoreCommands = false;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// get the network information(like ip, mac, etc) of the device
        /// </summary>
        /// <returns></returns>
        public string[] GetNetworkInfo()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();

                string command = string.Empty;
                _needSendMoreCommands = false;
                _commandInExecution     = CommandTypes.CMD_GetNetworkInfo;

                command = Commands.CMD_STR_GetNetworkInfo.Replace("ID", _deviceID);

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                {
                    return _informationFromCommand_STR.Split(';');
                }
            }
        }
        
        /// <summary>
        /// sets the time that the door is opened
        /// </summary>
        /// <param name="startP1"></param>
        /// <param name="endP1"></param>
        /// <param name="startP2"></param>
        /// <param name="endP2"></param>
        /// <param name="startP3"></param>
        /// <param name="endP3"></param>
        /// <returns></returns>
        public bool SetAccessPeriodOfTime(string startP1, string endP1, string startP2, string endP2, string startP3, string endP3)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetPeriodOfTime;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetPeriodOfTime.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetPeriodOfTime) + CommandTypes.CMD_SetPeriodOfTime.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", startP1);
                // Each Replace runs over text already substituted. An earlier value that contained
                // any of the letters "b" to "f" would be rewritten by the later calls.
                parameters = parameters.Replace("b", endP1);
                parameters = parameters.Replace("c", startP2);
                parameters = parameters.Replace("d", endP2);
                parameters = parameters.Replace("e", startP3);
                parameters = parameters.Replace("f", endP3);

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// initialize the system in the device, not the sdk
        /// </summary>
        /// <returns></returns>
        public bool SysInit()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();

                string command = string.Empty;
                _needSendMoreCommands = false;
                _commandInExecution     = CommandTypes.CMD_IniDevice;

                command = Commands.CMD_STR_IniDevice.Replace("ID", _deviceID);

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set the device date
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public bool SetDeviceDate(int year, int month, int day)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetDeviceDate;
                _needSendMoreCommands     = false;

                command = Commands.CMD_STR_SetDeviceDate.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetDeviceDate) + CommandTypes.CMD_SetDeviceDate.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", year.ToString());
                // Values are written with plain ToString, without padding. For example, month 3 is
                // sent as "3", not "03".
                parameters = parameters.Replace("b", month.ToString());
                parameters = parameters.Replace("c", day.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set the time in the device
        /// </summary>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public bool SetDeviceTime(int hour, int minute, int second)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetDeviceTime;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetDeviceTime.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetDeviceTime) + CommandTypes.CMD_SetDeviceTime.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", hour.ToString());
                parameters = parameters.Replace("b", minute.ToString());
                parameters = parameters.Replace("c", second.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// get the time that the device open the door in a valid verification
        /// </summary>
        /// <returns></returns>
        public string[] GetOpenDoorTime()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_GetPeriodOfTime;
                _needSendMoreCommands = false;
                string command = string.Empty;

                command = Commands.CMD_STR_GetPeriodOfTime.Replace("ID", _deviceID);

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                {
                    return _informationFromCommand_STR.Split(';');
                }
            }
        }
        
        /// <summary>
        /// set the admin password of the device
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool SetAdminPass(int password)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();

                command = Commands.CMD_STR_SetAdminPassword.Replace("ID", _deviceID);
                 _commandInExecution     = CommandTypes.CMD_SetAdminPassword;
                _needSendMoreCommands = false;

                position = command.IndexOf(CommandTypes.CMD_SetAdminPassword) + CommandTypes.CMD_SetAdminPassword.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", password.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set how many minutes the device is going to be on sleeping mode
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool SetSleepClock(int time)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();

                command = Commands.CMD_STR_SetSleeepTime.Replace("ID", _deviceID);
                 _commandInExecution     = CommandTypes.CMD_SetSleeepTime;
                _needSendMoreCommands = false;

                position = command.IndexOf(CommandTypes.CMD_SetSleeepTime) + CommandTypes.CMD_SetSleeepTime.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", time.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Get the information about the records in the device
        /// </summary>
        /// <returns></returns>
        public string[] GetTAData()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_GetTAData;
                _needSendMoreCommands = false;
                string command = string.Empty;

                command = Commands.CMD_STR_GetTAData.Replace("ID", _deviceID);

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                {
                    return _informationFromCommand_STR.Split(';');
                }
            }
        }

        /// <summary>
        /// Set the wiegand in the device
        /// </summary>
        /// <param name="fix"></param>
        /// <returns></returns>
        public bool SetFixWiegand(int fix)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();

                command = Commands.CMD_STR_SetFixWiegand.Replace("ID", _deviceID);
                _commandInExecution     = CommandTypes.CMD_SetFixWiegand;
                _needSendMoreCommands = false;

                position = command.IndexOf(CommandTypes.CMD_SetFixWiegand) + CommandTypes.CMD_SetFixWiegand.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", fix.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);
                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// get the wiegand in the device
        /// </summary>
        /// <returns></returns>
        public string[] GetFixWiegand()
        {
            //check if is busy
            if (IsCommandInExecution()) 
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                string command = string.Empty;
                _commandInExecution     = CommandTypes.CMD_GetFixWiegand;
                _needSendMoreCommands = false;
                command = Commands.CMD_STR_GetFixWiegand.Replace("ID", _deviceID);
                
                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                {
                    return _informationFromCommand_STR.Split(';');
                }
            }
        }

        /// <summary>
        /// sets the time that the device open the door
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public bool SetOpenDoorTime(int delay)
        {
            int position = 0;
            string parameters = string.Empty;
            string command = string.Empty;

            //check if is busy
            if (IsCommandInExecution())
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetLockDelay;
                _needSendMoreCommands = false;
            
                command = Commands.CMD_STR_SetLockDelay.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetLockDelay) + CommandTypes.CMD_SetLockDelay.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("n", delay.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// get the time in the device that the door is opened after a verification
        /// </summary>
        /// <returns></returns>
        public string[] GetLockDelay()
        {
            string command = string.Empty;
            
            //check if is busy
            if (IsCommandInExecution()) 
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_GetLockDelay;
                _needSendMoreCommands = false;
                command = Commands.CMD_STR_GetLockDelay.Replace("ID", _deviceID);
                
                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                {
                    return _informationFromCommand_STR.Split(';');
                }
            }
        }

        /// <summary>
        /// sets how many verifications to get between one read the finger print image to gather the information
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public bool SetFingerPrintPrecision(int delay)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetFingerPrecision;
                _needSendMoreCommands = false;
                
                command = Commands.CMD_STR_SetFingerPrecision.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetFingerPrecision) + CommandTypes.CMD_SetFingerPrecision.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", delay.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set the ip address of the device
        /// </summary>
        /// <param name="addres1"></param>
        /// <param name="addres2"></param>
        /// <param name="addres3"></param>
        /// <param name="addres4"></param>
        /// <returns></returns>
        public bool SetLAN_IP(int addres1, int addres2, int addres3, int addres4)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetIPAdress;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetIPAdress.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetIPAdress) + CommandTypes.CMD_SetIPAdress.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", addres1.ToString());
                parameters = parameters.Replace("b", addres2.ToString());
                parameters = parameters.Replace("c", addres3.ToString());
                parameters = parameters.Replace("d", addres4.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Set the MAC ADDRESS of the device
        /// </summary>
        /// <param name="addres1"></param>
        /// <param name="addres2"></param>
        /// <param name="addres3"></param>
        /// <param name="addres4"></param>
        /// <param name="addres5"></param>
        /// <param name="addres6"></param>
        /// <returns></returns>
        public bool SetMAC(int addres1, int addres2, int addres3, int addres4, int addres5, int addres6)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetMACAdress;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetMACAdress.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetMACAdress) + CommandTypes.CMD_SetMACAdress.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", addres1.ToString());
                // Each MAC byte is written in decimal. For example, 171 is sent as "171".
                parameters = parameters.Replace("b", addres2.ToString());
                parameters = parameters.Replace("c", addres3.ToString());
                parameters = parameters.Replace("d", addres4.ToString());
                parameters = parameters.Replace("e", addres5.ToString());
                parameters = parameters.Replace("f", addres6.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set the gateway of the device
        /// </summary>
        /// <param name="addres1"></param>
        /// <param name="addres2"></param>
        /// <param name="addres3"></param>
        /// <param name="addres4"></param>
        /// <returns></returns>
        public bool SetGateway(int addres1, int addres2, int addres3, int addres4)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetGatewayAdress;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetGatewayAdress.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetGatewayAdress) + CommandTypes.CMD_SetGatewayAdress.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", addres1.ToString());
                parameters = parameters.Replace("b", addres2.ToString());
                parameters = parameters.Replace("c", addres3.ToString());
                parameters = parameters.Replace("d", addres4.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set the LAN MASK of the device
        /// </summary>
        /// <param name="addres1"></param>
        /// <param name="addres2"></param>
        /// <param name="addres3"></param>
        /// <param name="addres4"></param>
        /// <returns></returns>
        public bool SetLAN_MASK(int addres1, int addres2, int addres3, int addres4)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetMaskAdress;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetMaskAdress.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetMaskAdress) + CommandTypes.CMD_SetMaskAdress.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", addres1.ToString());
                parameters = parameters.Replace("b", addres2.ToString());
                parameters = parameters.Replace("c", addres3.ToString());
                parameters = parameters.Replace("d", addres4.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// set the ipaddress of the remote server
        /// </summary>
        /// <param name="addres1"></param>
        /// <param name="addres2"></param>
        /// <param name="addres3"></param>
        /// <param name="addres4"></param>
        /// <returns></returns>
        public bool SetRemoteIPServer(int addres1, int addres2, int addres3, int addres4)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution()) 
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetIPServer;
                _needSendMoreCommands = false;

                command = Commands.CMD_STR_SetIPServer.Replace("ID", _deviceID);
                position = command.IndexOf(CommandTypes.CMD_SetIPServer) + CommandTypes.CMD_SetIPServer.Length;
                parameters = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters = parameters.Replace("a", addres1.ToString());
                parameters = parameters.Replace("b", addres2.ToString());
                parameters = parameters.Replace("c", addres3.ToString());
                parameters = parameters.Replace("d", addres4.ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);
                
                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// get the template of the user
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="figer"></param>
        /// <returns></returns>
        public byte[] GetTemplateFinger(int enrollNumber, Figer figer)
        {
            int position        = 0;
            string parameters   = string.Empty;
            string command      = string.Empty;

            //check if is busy
            if (IsCommandInExecution())
                return null;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_GetTemplate;
                _needSendMoreCommands   = false;

                command     = Commands.CMD_STR_GetTemplate.Replace("ID", _deviceID);
                position    = command.IndexOf(CommandTypes.CMD_GetTemplate) + CommandTypes.CMD_GetTemplate.Length;
                parameters  = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters  = parameters.Replace("a", enrollNumber.ToString());
                // The finger enum is sent as its number: 0 for the normal finger, 1 for the
                // backup.
                parameters  = parameters.Replace("b", Convert.ToInt16(figer).ToString());

                //finaly build the text
                command     = command.Substring(0, position) + parameters;
                // On success the returned array holds the header-stripped template, with up to
                // _templateLength bytes filled.
                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return null;
                else
                    return _templateFinger;
            }
        }

        /// <summary>
        /// set the template to the user
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="figer"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public bool SetTemplateFinger(int enrollNumber, Figer figer, byte[] template)
        {
            int position = 0;
            string parameters = string.Empty;
            string command = string.Empty;

            //check if is busy
            if (IsCommandInExecution())
                return false;
            else
            {
                //reset our flags to execute
                ResetCommandOperations();
                _commandInExecution     = CommandTypes.CMD_SetTemplate;
                // Set after ResetCommandOperations, which would otherwise replace it with a blank
                // 256-byte array. This is the array sent when the device reports ready.
                _templateFinger         = template;
                _needSendMoreCommands   = false;

                command     = Commands.CMD_STR_SetTemplate.Replace("ID", _deviceID);
                position    = command.IndexOf(CommandTypes.CMD_SetTemplate) + CommandTypes.CMD_SetTemplate.Length;
                parameters  = command.Substring(position, command.Length - position);

                //change the parameters with our information
                parameters  = parameters.Replace("a", enrollNumber.ToString());
                parameters  = parameters.Replace("b", Convert.ToInt16(figer).ToString());

                //finaly build the text
                command = command.Substring(0, position) + parameters;

                SendCommands(command, true);

                //check for timeout
                if (IsCommandTimeOut())
                    return false;
                else
                    return true;
            }
        }
        #endregion

        #region interactive events

        /// <summary>
        /// occurredException is null for errors raised by the wrapper itself, and carries the
        /// network client's exception otherwise.
        /// </summary>
        public delegate void ErrorReceivedEventHandler(object sender, string errorMessage, Exception occurredException);
        public event ErrorReceivedEventHandler OnError;

        /// <summary>
        /// anvizID, number and function are fields 1 to 3 of a real-time movement frame, passed
        /// through as text.
        /// </summary>
        public delegate void NewMovimentEventHandler(object sender, string anvizID, string number, string function, DateTime movementDate);
        public event NewMovimentEventHandler OnNewMoviment;

        #endregion

        #region private methods

        /// <summary>
        /// check the type of connection and send the command with a ready packet
        /// </summary>
        /// <param name="command">command to be send</param>
        /// <param name="needStartTimer">flag to start the timer ore not</param>
        public void SendCommands(string command, bool needStartTimer)
        {
            //start the timer before sending: the answer may stop it before the send returns
            if (needStartTimer)
                _commandTimeOut.Start();

            // Only one transport is active at a time. The connect methods refuse to open a second
            // one.
            if (_connectThroughEthernet)
            {
                // Template commands use a plain Send because their reply is binary and is read by
                // the byte handler. All other commands go through SendReceive.
                if (_commandInExecution != CommandTypes.CMD_GetTemplate && _commandInExecution != CommandTypes.CMD_SetTemplate)
                {
                    // Added to provide stability when data is coming in parts
                    System.Threading.Thread.Sleep(100);
                    _deviceServer.SendReceive(command);
                    if (needStartTimer)
                    {
                        // Blocks the caller until StopExecutionWithSuccess, StopExecutionWithError
                        // or the timer sets the event. The longest wait is about _timeOutInterval,
                        // unless follow-up requests restart the timer.
                        _waitEvent.WaitOne();
                    }
                }
                else
                {
                    _deviceServer.Send(command);
                    if (needStartTimer)     // always
                    {
                        _waitEvent.WaitOne();
                    }
                }
            }
            else if (_connectThroughRS232)
            {
                
                // Commands are plain text, so the port is switched to text mode before every
                // write.
                _comManager.CurrentTransmissionType = COMPortManager.TransmissionType.Text;
                _comManager.WriteData(command);
                if (needStartTimer)
                {
                    _waitEvent.WaitOne();
                }
            }
        }

        /// <summary>
        /// if is connect by network, start asynchronous operations
        /// </summary>
        private void SartAsynchronousReceive()
        {
               _deviceServer.SartAsynchonousReceive();
        }

        /// <summary>
        /// return if this has a command in execution
        /// </summary>
        /// <returns></returns>
        private bool IsCommandInExecution()
        {
            // A non-empty command name means a reply is still pending. Each public command returns
            // null or false at once in that case instead of queueing.
            if (_commandInExecution != string.Empty)
            {
                if (OnError != null)
                {
                    _lastErrorString = DLL_Errors.GetStringFromLastError(DLL_Errors.LastError.Error_CommandAlreadyInExecution);
                    OnError(this, _lastErrorString, null);
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Returns true when the reply type differs from the command in execution. ParseCommand
        /// then skips the frame.
        /// </summary>
        private bool IsTheWrongCommand(string command)
        {
            if (_commandInExecution != command)
            {
                if (OnError != null)
                {
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Accepts either of two command types, because one reply type answers two different
        /// requests.
        /// </summary>
        private bool IsTheWrongCommand(string command, string command2)
        {
            if (_commandInExecution != command && _commandInExecution != command2)
            {
                if (OnError != null)
                {
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// ask if is occoured some timeout
        /// </summary>
        /// <returns></returns>
        private bool IsCommandTimeOut()
        {
            // Also true after StopExecutionWithError, so a device error is reported the same way
            // as a timeout.
            if (_executionEndedTimeOut )
            {
                if (OnError != null)
                {
                    _lastErrorString = DLL_Errors.GetStringFromLastError(DLL_Errors.LastError.Error_ExecutionTimeExceeded);
                    OnError(this, _lastErrorString, null);
                }

                //now again start the asynchronous mode
                if (_connectThroughEthernet)
                {
                    // Asynchronous receive is restarted on this path too, as on the success path,
                    // so the network client listens again after every command ends.
                    SartAsynchronousReceive();
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// reset flags and variables for perform a new command
        /// </summary>
        private void ResetCommandOperations()
        {
            // The event must be reset before each new command. Otherwise the signal left by the
            // previous command would let WaitOne return at once.
            _waitEvent.Reset();
            _informationFromCommand.Clear();
            _informationFromCommand_STR = string.Empty;

            _executionEndedTimeOut = false;
            _messageBuffer  = string.Empty;
            // Clearing the command name here also clears the busy state checked by
            // IsCommandInExecution.
            _commandInExecution = string.Empty;
            _commandSent        = string.Empty;
            _needSendMoreCommands = false;
            _messageIsProcessed = false;
            _endCommand         = string.Empty;

            _numberBytesReceived    = 0;
            // A fresh array is allocated for every command. A template array already returned to a
            // caller is never overwritten by a later command.
            _templateFinger         = new byte[_templateLength];
            _templateFirstTime      = true;
        }

        /// <summary>
        /// init the timer for timeout
        /// </summary>
        private void InitTimerForTimeOutCommands()
        {
            // A single timer is shared by all commands. It is started in SendCommands and stopped
            // by success, error or its own elapsed handler.
            _commandTimeOut = new System.Timers.Timer();
            _commandTimeOut.Interval = _timeOutInterval;
            _commandTimeOut.Elapsed += new System.Timers.ElapsedEventHandler(_commandTimeOut_Elapsed);
        }
        /// <summary>
        /// Redefines the time for timeout
        /// </summary>
        /// <param name="newInterval"></param>
        private void RedifineIntervalForTimer(int newInterval)
        {
            // Setting Interval on a running System.Timers.Timer restarts its count.
            _timeOutInterval = newInterval;
            _commandTimeOut.Interval = _timeOutInterval;
        }

        /// <summary>
        /// put the message in our buffer for process
        /// </summary>
        /// <param name="msg"></param>
        private void BuiltMessage(string msg)
        {
            // Once a frame has completed the current command, any further data is dropped. This
            // lasts until ResetCommandOperations clears the flag for the next command.
            if (_messageIsProcessed)
                return;

            _messageBuffer += msg;

            // Multi-part commands (user list and record downloads) set _endCommand. Their data is
            // collected until the end marker shows up anywhere in the buffer, and only then is the
            // whole buffer parsed at once.
            if (_endCommand != string.Empty)
            {
                //wait for the end command
                if (_messageBuffer.IndexOf(_endCommand) != -1)
                {
                    ParseMessage(_messageBuffer);
                    _messageBuffer = string.Empty;
                }
                else if(_needSendMoreCommands)
                {
                    //Sleep to provide stability when data is coming in parts
                    System.Threading.Thread.Sleep(100);
                    //a running time-out timer counts again from the start for the follow-up request
                    RedifineIntervalForTimer(_timeOutInterval);
                    // The same request is sent again to ask for the next part. needStartTimer is
                    // false, so this call never waits on _waitEvent. It runs on the receive
                    // callback while the original caller is already blocked in SendCommands.
                    SendCommands(_commandSent, false); 
                }
            }
            else
            {
                // Trailing newline first, then carriage return. So a frame ending in "\r\n" loses
                // both before the parenthesis check.
                _messageBuffer = _messageBuffer.Trim('\n');
                _messageBuffer = _messageBuffer.Trim('\r');


                //ask if what is comming is the real info
                if (_messageBuffer.StartsWith("(") && _messageBuffer.EndsWith(")"))
                {
                    // A complete frame is parsed only while a command is running, or when it is a
                    // real-time movement frame. Any other unsolicited frame stays in the buffer.
                    if (_commandInExecution != string.Empty || _messageBuffer.Contains(CommandTypes.CMD_RealTimeMoviment))
                    {
                        ParseMessage(_messageBuffer);
                        _messageBuffer = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// parse the message, and return the individual commands
        /// </summary>
        /// <param name="message"></param>
        private void ParseMessage(string message)
        {
            string currentCommand = string.Empty;

            // Each ')' closes one frame and hands it to ParseCommand, so one buffer can hold
            // several frames. Carriage returns and newlines between or inside frames are dropped.
            for (int i = 0; i < message.Length; i++)
            {
                // Stops at the first frame that completed the command. Frames after it in the same
                // buffer are not parsed.
                if (_messageIsProcessed)
                    return;

                char currChar = message[i];

                if (currChar == '(')
                {
                    currentCommand += currChar;
                    _messageBuffer += currChar;
                }
                else if (currChar == ')')
                {
                    currentCommand += currChar;
                    ParseCommand(currentCommand);
                    currentCommand = string.Empty;

                }
                else if (currChar == '\r' || currChar == '\n')
                {
                   //ignore these chars
                }
                else
                {
                    currentCommand += currChar;
                }
            }

        }

        /// <summary>
        /// parse the command and return the wanted information
        /// </summary>
        /// <param name="command"></param>
        private void ParseCommand(string command)
        {
            if (command == string.Empty)
                return;

            // The outer parentheses are stripped, leaving comma-separated fields. Field 0 is the
            // frame type and the rest are its values. For example, "(X,1,2)" becomes { "X", "1",
            // "2" }.
            command = command.Remove(0, 1);
            command = command.Remove((command.Length - 1), 1);
            
            
            DataRow row;
            // Fields are split on every comma, with no quoting. A comma inside a value would shift
            // every later field, which is why AddModifyUserInfo strips commas and parentheses from
            // the name.
            string[]  commandList = command.Split(',');

            try
            {
                // A frame with too few fields or a non-numeric value throws inside the switch and
                // is swallowed by the catch below. The command then stays open until the timer
                // ends it.
                switch (commandList[0])
                {
                    case CommandTypes.CMD_ReturnCommand:

                        ParseReturnCommand(commandList);
                        break;

                    case CommandTypes.CMD_SysInfo:
                        // The break under the if leaves the switch when the reply is not for the
                        // command in execution, so stale replies are ignored.
                        if (IsTheWrongCommand(CommandTypes.CMD_SysInfo))
                        break;
                        // The reply's first four values are joined with ';' so that GetSystemInfo
                        // can split them back into a four-element array.
                        _informationFromCommand_STR = commandList[1] + ";" + commandList[2] + ";" + commandList[3] + ";" + commandList[4];
                        StopExecutionWithSuccess();
                        break;

                    case CommandTypes.CMD_GetFirmware:
                        if (IsTheWrongCommand(CommandTypes.CMD_GetFirmware))
                        break;
                        _informationFromCommand_STR = commandList[1];
                        StopExecutionWithSuccess();
                        break;
                    case CommandTypes.CMD_GetSystemTime:
                        if (IsTheWrongCommand(CommandTypes.CMD_GetSystemTime))
                        break;
                        string date     = commandList[1] + commandList[2] + commandList[3];
                        string time     = commandList[4] + commandList[5] + commandList[6];
                        // Fields 1 to 3 are joined into a six-character date and fields 4 to 6
                        // into a six-character time. This works only when every field is two
                        // digits. Field 7 is appended after a ';'.
                        _informationFromCommand_STR = GetDateTimeFromCommand(date, time) + ";" + commandList[7];
                        StopExecutionWithSuccess();
                        break;
                    case CommandTypes.CMD_GetTAData:
                        if (IsTheWrongCommand(CommandTypes.CMD_GetTAData))
                        break;
                        _informationFromCommand_STR = commandList[1] + ";" + commandList[2] + ";" + commandList[3] + ";" + commandList[4];
                        StopExecutionWithSuccess();
                        break;

                    case CommandTypes.CMD_RetriveStaffInfo:
                        if (IsTheWrongCommand(CommandTypes.CMD_RetriveStaffInfo))
                        break;

                        // Staff frames only add rows and do not complete the command. Completion
                        // has to come from another frame or from the timer.
                        row = _informationFromCommand.NewRow();
                        row["StaffID"]      = commandList[1];
                        row["name"]         = commandList[2];
                        row["password"]     = commandList[3];
                        row["accessPerm"]   = commandList[4];
                        row["wiegand"]      = commandList[5];            
                       
                        _informationFromCommand.Rows.Add(row);
                        break;

                    case CommandTypes.CMD_GetAllRecods:
                        // Record frames are parsed here for both the all-records and the
                        // new-records requests. That is why both GetAllRecords and GetNewRecords
                        // read their rows from _dtAllMovs.
                        if (IsTheWrongCommand(CommandTypes.CMD_GetAllRecods, CommandTypes.CMD_GetNewRecods))
                        break;
                        // The values are placed in the column order of the table built by
                        // GenerateGeneralLogTable. Field 1 is first, field 4 is converted to int,
                        // and fields 2 and 3 become the timestamp. The two zeros fill the
                        // remaining columns.
                        _dtAllMovs.Rows.Add(commandList[1], 0, Convert.ToInt32(commandList[4]), 0, GetDateTimeFromCommand(commandList[2], commandList[3]));
                        break;

                    // Real-time movement frames are handled whatever command is running. They do
                    // not complete or change the current command.
                    case CommandTypes.CMD_RealTimeMoviment:

                        string date2 = commandList[4] + commandList[5] + commandList[6];
                        string time2 = commandList[7] + commandList[8] + commandList[9];

                        // Fields 4 to 6 form the date and 7 to 9 the time, each expected as two
                        // digits.
                        DateTime registro = GetDateTimeFromCommand(date2, time2);

                        if (OnNewMoviment != null)
                        {
                            OnNewMoviment(this, commandList[1], commandList[2], commandList[3], registro);
                        }
                        break;
                }
            }
            catch
            {
                //ignore the exception
            }
        }

        /// <summary>
        /// parse error messages from the virtual device
        /// </summary>
        /// <param name="commandList"></param>
        private void ParseReturnCommand(string[] commandList)
        {
            // Field 1 of a return frame names the command it answers. Field 2 is never read, and
            // data values start at field 3.
            switch (commandList[1])
            {
                // Return frames for the multi-part downloads and the parameter read do not
                // complete the command.
                case CommandTypes.CMD_GetAllRecods:
                    break;

                case CommandTypes.CMD_RetriveStaffInfo:
                    break;

                case CommandTypes.CMD_GetNewRecods:
                    break;

                case CommandTypes.CMD_GetNetworkInfo:
                    // Fields 3 to 13 become 11 ';'-separated values: four address parts, the DHCP
                    // flag, then six MAC bytes. GetNetworkInfo splits them back in that order.
                    _informationFromCommand_STR = commandList[3] + ";" +       // virtual ipl1;
                                                  commandList[4] + ";" +       // virtual ipl2;
                                                  commandList[5] + ";" +       // virtual ipl3;
                                                  commandList[6] + ";" +       // virtual ipl4;
                                                  commandList[7] + ";" +       // virtual dhcp (00 - false, 01 - true)
                                                  commandList[8] + ";" +       // " andress mac [0]
                                                  commandList[9] + ";" +        // " andress mac [1]
                                                  commandList[10] + ";" +        // " andress mac [2]
                                                  commandList[11] + ";" +         // " andress mac [3]
                                                  commandList[12] + ";" +         // " andress mac [4]
                                                  commandList[13];                // " andress mac [5]
                    StopExecutionWithSuccess();
                    break;

                case CommandTypes.CMD_GetParameter:
                    break;

                case CommandTypes.CMD_GetPeriodOfTime:
                    // Six values, a start and an end for each of three periods, in the order
                    // SetAccessPeriodOfTime takes them.
                    _informationFromCommand_STR = commandList[3] + ";" + //open time p1 start
                                                  commandList[4] + ";" + //open time p1 end
                                                  commandList[5] + ";" + //open time p2 start
                                                  commandList[6] + ";" + //open time p2 end
                                                  commandList[7] + ";" + //open time p3 start
                                                  commandList[8];        //open time p3 end
                    StopExecutionWithSuccess();
                    break;

                case CommandTypes.CMD_GetFixWiegand:
                    _informationFromCommand_STR = commandList[3];        // anviz wiegand head
                    StopExecutionWithSuccess();
                    break;

                case CommandTypes.CMD_GetLockDelay:
                    _informationFromCommand_STR = commandList[3];        // lock delay
                    StopExecutionWithSuccess();
                    break;

                // Any other command's return frame counts as success. This covers all the set, add
                // and delete commands, which carry no data back.
                default:
                    StopExecutionWithSuccess();
                    break;
            }
        }

        /// <summary>
        /// stop timers, flags and others because everything ends with successfull
        /// </summary>
        private void StopExecutionWithSuccess()
        {
            // The flags are cleared and the timer stopped before _waitEvent.Set(). The woken
            // caller must find the final state already in place when it checks IsCommandTimeOut.
            _executionEndedTimeOut      = false;
            _commandTimeOut.Stop();
            _needSendMoreCommands   = false;

            //now again start the asynchronous mode
            if (_connectThroughEthernet)
            {
                SartAsynchronousReceive();
            }

            // Marks the reply as consumed, so BuiltMessage and ParseMessage drop anything else
            // that arrives for this command.
            _messageIsProcessed = true;
            _commandInExecution = string.Empty;
            _waitEvent.Set();
        }

        private void StopExecutionWithError()
        {
            _commandTimeOut.Stop();
            // A device error sets the same flag as a timeout. Callers therefore see a rejected
            // template command as a timeout, and it is reported through IsCommandTimeOut.
            _executionEndedTimeOut = true;
            _commandInExecution = string.Empty;
            _waitEvent.Set();
        }

        private DateTime GetDateTimeFromCommand(string date, string time)
        {
            // Date is "yyMMdd" and time is "HHmmss", each field two digits. The two-digit year is
            // offset by 2000, so only years 2000 to 2099 can be produced. Invalid month, day or
            // time values make the DateTime constructor throw.
            int year    = Convert.ToInt32(date.Substring(0, 2));
            year += 2000;
            int month   = Convert.ToInt32(date.Substring(2, 2));
            int day     = Convert.ToInt32(date.Substring(4, 2));

            int hour    = Convert.ToInt32(time.Substring(0, 2));
            int minute  = Convert.ToInt32(time.Substring(2, 2));
            int second  = Convert.ToInt32(time.Substring(4, 2));

            return new DateTime(year, month, day, hour, minute, second);
        }

        #endregion

        #region event handlers

        #region timer

        /// <summary>
        /// timer elapsed handler
        ///
        /// this event is raised for timeouts the execution
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _commandTimeOut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //stop the timer
            _commandTimeOut.Stop();
            // The flags change before the event is set, so the caller blocked in SendCommands
            // wakes to a timed-out and no-longer-busy state.
            _executionEndedTimeOut = true;
           _commandInExecution = string.Empty;

           //now let the waitone execute
            _waitEvent.Set();
        }

        #endregion

        #region rs232 events

        private void _comManager_OnDataReceived(object sender, string dataFromCom)
        {
            BuiltMessage(dataFromCom);
        }

        #endregion

        #region network events

        private void _deviceServer_OnDisconnect(object Sender, System.Net.IPEndPoint EndPoint)
        {
        }

        private void deviceServer_OnConnect(object Sender)
        {

        }

        private void deviceServer_OnError(object Sender, System.Exception Exception)
        {
            // The error text is stored even with no OnError subscriber, unlike the busy and
            // timeout paths.
            _lastErrorString = DLL_Errors.GetStringFromLastError(DLL_Errors.LastError.Error_UnspecifiedError);
            if (OnError != null)
                OnError(this, _lastErrorString, Exception);
        }

        private void deviceServer_OnDataReceivedSTR(object Sender, string message, bool asynchonousMode)
        { 
            // For the two template commands, the device data is handled only by the byte handler.
            // The text copy of the same packet is ignored here so it does not go into the text
            // buffer.
            if(_commandInExecution != CommandTypes.CMD_GetTemplate && _commandInExecution != CommandTypes.CMD_SetTemplate)
            { 
                if (asynchonousMode)
                {
                    // Data that arrives in asynchronous mode wipes all command state first,
                    // including _commandInExecution. With no end marker and no command left,
                    // BuiltMessage then parses a complete frame only if it carries the real-time
                    // movement type.
                    ResetCommandOperations();
                }

                BuiltMessage(message);
            }
        }

        private void _deviceServer_OnDataReceivedByte(object Sender, byte[] message, int numberBytes, bool asynchonousMode)
        {
            if (_commandInExecution == CommandTypes.CMD_GetTemplate)
            {
                // Only the first packet after the request is checked for the error marker and has
                // its header stripped. Later packets are treated as raw template bytes.
                if (_templateFirstTime)
                {
                    string temp = System.Text.Encoding.Default.GetString(message);
                    if (temp.Contains(Commands.CMD_STR_GetTemplateError))
                        StopExecutionWithError();
                    // The first packet opens with a text command header of _commandLength bytes,
                    // and the template bytes start right after it. Only the bytes past that header
                    // count toward the template. For example, a first packet of 280 bytes gives
                    // 280 - 24 = 256 template bytes, which fills the 256-byte buffer at once. A
                    // first packet of 100 bytes gives 76, and the rest must come in later packets.
                    int available = Math.Min(numberBytes, message.Length) - _commandLength;
                    // The count is clamped to 0 .. buffer length. A packet no longer than the
                    // header copies nothing, and a packet longer than header plus template copies
                    // only what fits. numberBytes is also capped by message.Length, so a count
                    // larger than the array cannot read past it.
                    _numberBytesReceived = Math.Max(0, Math.Min(available, this._templateFinger.Length));
                    if (_numberBytesReceived > 0)
                        Buffer.BlockCopy(message, _commandLength, this._templateFinger, 0, _numberBytesReceived);
                    this._templateFirstTime = false;
                    // The command is finished here only when the whole template came in the first
                    // packet. Otherwise _templateFirstTime is now false, and the following packets
                    // go to the append branch below.
                    if (_numberBytesReceived == this._templateFinger.Length)
                        StopExecutionWithSuccess();
                }
                else
                {
                    // Clamped to the array size so the copy below never reads past the received
                    // array, whatever count the network layer reports.
                    numberBytes = Math.Max(0, Math.Min(numberBytes, message.Length));
                    // While the running total stays below the buffer length, the whole chunk is
                    // appended. The chunk that reaches or passes the end is cut to the space left,
                    // and the command then completes. For example, with 200 bytes held and a
                    // 100-byte chunk, only 56 bytes are copied and success is signalled.
                    if ((this._numberBytesReceived + numberBytes) < this._templateFinger.Length)
                    {
                        Buffer.BlockCopy(message, 0, this._templateFinger, this._numberBytesReceived, numberBytes);
                    }
                    else
                    {
                        // May overflow
                        Buffer.BlockCopy(message, 0, this._templateFinger, this._numberBytesReceived, this._templateFinger.Length - this._numberBytesReceived);
                        StopExecutionWithSuccess();
                    }
                    // The full chunk size is always added, so after the last chunk this count can
                    // be above the buffer length.
                    this._numberBytesReceived += numberBytes;
                }
            }
            else if (_commandInExecution == CommandTypes.CMD_SetTemplate)
            {
                // The device answers the set-template request in three steps. An error marker ends
                // the command as failed. A ready marker means the device now expects the template
                // bytes. An ok marker means it accepted them.
                string temp = System.Text.Encoding.Default.GetString(message);
                if (temp.Contains(Commands.CMD_STR_SetTemplateError))
                {
                    StopExecutionWithError();
                }
                else if (temp.Contains(Commands.CMD_STR_SetTemplateReady))
                {
                    // The raw template is sent only after the ready marker. _templateFinger holds
                    // the caller's array, set in SetTemplateFinger after the reset.
                    _deviceServer.Send(_templateFinger);

                }
                else if (temp.Contains(Commands.CMD_STR_SetTemplateOk))
                {
                    StopExecutionWithSuccess();
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// "01" is true and "00" is false. Any other value, including null, is treated as true.
        /// </summary>
        public static bool GetBoolean(string value)
        {
            switch (value)
            {
                case "01":
                    return true;
                case "00":
                    return false;
                default:
                    return true;
            }
        }
    }
}
