// A stand-in for an Anviz T50 terminal, for running the library here, not the device's firmware.
// It speaks the text protocol that AnvizT50Wrapper parses and keeps users, records, templates,
// settings and clock in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AnvizT50Device
{
    public class T50Device : IDisposable
    {
        public const int Port = 5010;
        private const int TemplateLength = 256;

        private class Record
        {
            public string User;
            public string Status;
            public DateTime Time;
            public bool Sent;
        }

        private readonly string _id;
        private readonly TextWriter _log;
        private readonly TcpListener _listener;
        private readonly object _lock = new object();
        private readonly List<NetworkStream> _clients = new List<NetworkStream>();
        private readonly List<string[]> _users = new List<string[]>();   // id, name, password, access, wiegand
        private readonly Dictionary<string, byte[]> _templates = new Dictionary<string, byte[]>();   // "user,finger"
        private readonly List<Record> _records = new List<Record>();
        private TimeSpan _clockOffset = TimeSpan.Zero;

        /// <summary>What the set commands stored, by command name.</summary>
        public Dictionary<string, string[]> Settings { get; private set; }

        public T50Device(string id, TextWriter log)
        {
            _id = id;
            _log = log;
            Settings = DefaultSettings();
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        private static Dictionary<string, string[]> DefaultSettings()
        {
            return new Dictionary<string, string[]>
            {
                ["setpassword"] = new[] { "0" },
                ["setsleepclock"] = new[] { "1" },
                ["setomjd"] = new[] { "3" },
                ["anviz"] = new[] { "01000010" },   // 1:N, fixed Wiegand, real-time off, English
                ["setscope"] = new[] { "0", "0", "0", "0", "0", "0" },
                ["setwghead"] = new[] { "0" },
                ["setlockdelay"] = new[] { "5" },
                ["setlanip"] = new[] { "127", "0", "0", "1" },
                ["setlanmac"] = new[] { "0", "0", "0", "0", "0", "0" },
                ["setlangw"] = new[] { "0", "0", "0", "0" },
                ["setlanmask"] = new[] { "255", "255", "255", "0" },
                ["setlansv"] = new[] { "0", "0", "0", "0" },
            };
        }

        private DateTime Clock
        {
            get { return DateTime.Now + _clockOffset; }
        }

        /// <summary>A finger on the reader: stores a record, and sends it to every client when real-time is on.</summary>
        public void Punch(string user, string status)
        {
            lock (_lock)
            {
                DateTime now = Clock;
                _records.Add(new Record { User = user, Status = status, Time = now });
                if (Settings["anviz"][0].Length > 4 && Settings["anviz"][0][4] == '1')
                {
                    string frame = "(kqinfo," + _id + "," + user + "," + status + "," + Format(now, "yy,MM,dd,HH,mm,ss") + ")";
                    foreach (NetworkStream client in _clients.ToArray())
                        Write(client, frame);
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_lock)
            {
                foreach (NetworkStream client in _clients)
                    client.Socket.Close();
                _clients.Clear();
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream output = client.GetStream();
            Stream input = new BufferedStream(output);
            int[] cursors = new int[2];   // next user of ygdata, next record of kqdata
            lock (_lock)
                _clients.Add(output);
            try
            {
                List<byte> frame = null;
                int b;
                while ((b = input.ReadByte()) != -1)
                {
                    if (b == '(')
                        frame = new List<byte>();
                    else if (b == ')' && frame != null)
                    {
                        string text = Encoding.UTF8.GetString(frame.ToArray());
                        frame = null;
                        _log.WriteLine("<- (" + text + ")");
                        lock (_lock)
                        {
                            string answer = Answer(text.Split(','), cursors, input, output);
                            if (answer != null)
                                Write(output, answer);
                        }
                    }
                    else if (frame != null)
                        frame.Add((byte)b);
                }
            }
            catch (IOException)
            {
                // the client or the stand-in closed the connection
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (_lock)
                    _clients.Remove(output);
                client.Close();
            }
        }

        /// <summary>Carries out a frame; returns its answer, or null when it has none or has written it.</summary>
        private string Answer(string[] frame, int[] cursors, Stream input, NetworkStream output)
        {
            if (frame.Length < 2 || frame[0] != _id)
                return null;
            string command = frame[1];
            string[] args = frame.Skip(2).ToArray();

            switch (command)
            {
                case "sysinfo":
                    return "(sysinfo," + _id + "," + Setting("anviz") + "," + Setting("setsleepclock") + "," + Setting("setomjd") + ")";
                case "software":
                    return "(software,T50-standin-1.0)";
                case "systime":
                    DateTime now = Clock;
                    return "(systime," + Format(now, "yy,MM,dd,HH,mm,ss") + "," + (int)now.DayOfWeek + ")";
                case "dbdata":
                    return "(dbdata," + _users.Count + "," + _templates.Count + "," + _records.Count + "," + _records.Count(r => !r.Sent) + ")";
                case "ygdata":
                    if (cursors[0] < _users.Count)
                        return "(ygdata," + string.Join(",", _users[cursors[0]++]) + ")";
                    cursors[0] = 0;
                    return "(cmd,ygdataend,ok)";
                case "kqdata":
                    if (cursors[1] < _records.Count)
                        return RecordFrame(_records[cursors[1]++]);
                    cursors[1] = 0;
                    return "(cmd,kqdataend,ok)";
                case "kqnewdata":
                    // one record not yet sent by kqnewdata per request, as kqdata, and marks it sent
                    Record next = _records.FirstOrDefault(r => !r.Sent);
                    if (next == null)
                        return "(cmd,kqdataend,ok)";
                    next.Sent = true;
                    return RecordFrame(next);
                case "ygadd":
                    _users.RemoveAll(u => u[0] == args[0]);
                    _users.Add(args.Take(5).ToArray());
                    break;
                case "ygdel":
                    _users.RemoveAll(u => u[0] == args[0]);
                    foreach (string key in _templates.Keys.Where(k => k.StartsWith(args[0] + ",")).ToArray())
                        _templates.Remove(key);
                    break;
                case "ygdelall":
                    _users.Clear();
                    _templates.Clear();
                    break;
                case "sysinit":
                    _users.Clear();
                    _templates.Clear();
                    _records.Clear();
                    Settings = DefaultSettings();
                    break;
                case "setdate":
                    int year = int.Parse(args[0]);
                    DateTime date = new DateTime(year < 100 ? year + 2000 : year, int.Parse(args[1]), int.Parse(args[2]));
                    _clockOffset = date + Clock.TimeOfDay - DateTime.Now;
                    break;
                case "settime":
                    _clockOffset = Clock.Date + new TimeSpan(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2])) - DateTime.Now;
                    break;
                case "getscope":
                case "getwghead":
                case "getlockdelay":
                    // what the matching set command stored
                    return "(cmd," + command + ",ok," + Setting("set" + command.Substring(3)) + ")";
                case "syslan":
                    return "(cmd,syslan,ok," + Setting("setlanip") + ",00," + Setting("setlanmac") + ")";
                case "gettemplet":
                    byte[] template;
                    if (!_templates.TryGetValue(args[0] + "," + args[1], out template))
                        return "(cmd,gettemplet,err,notfound)";
                    Write(output, "(cmd,gettemplet,start)\r\n", template);
                    return null;
                case "sendtemplet":
                    if (!_users.Any(u => u[0] == args[0]))
                        return "(cmd,sendtemplet,err,notfound)";
                    Write(output, "(cmd,sendtemplet,ready)");
                    byte[] received = new byte[TemplateLength];
                    input.ReadExactly(received);
                    _templates[args[0] + "," + args[1]] = received;
                    break;
                default:
                    if (!Settings.ContainsKey(command))
                    {
                        _log.WriteLine("   unknown command, no answer");
                        return null;
                    }
                    Settings[command] = args;
                    break;
            }
            return "(cmd," + command + ",ok)";
        }

        private string Setting(string command)
        {
            return string.Join(",", Settings[command]);
        }

        private static string RecordFrame(Record record)
        {
            return "(kqdata," + record.User + "," + Format(record.Time, "yyMMdd,HHmmss") + "," + record.Status + ")";
        }

        private static string Format(DateTime time, string format)
        {
            return time.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>Sends a text answer, ended by \r\n, or a header followed by binary data.</summary>
        private void Write(NetworkStream output, string text, byte[] data = null)
        {
            byte[] header = Encoding.UTF8.GetBytes(data == null ? text + "\r\n" : text);
            byte[] packet = data == null ? header : header.Concat(data).ToArray();
            _log.WriteLine("-> " + text.TrimEnd() + (data == null ? "" : " [" + data.Length + " bytes]"));
            try
            {
                output.Write(packet, 0, packet.Length);
            }
            catch (IOException)
            {
                // the client is gone
            }
        }
    }
}
