// Reads a T50 terminal: dotnet run --project examples/ReadDevice -- <IP address or serial port path> [device id]
using System;
using System.Data;
using AnvizT50SDKWrapper;

// Stops with exit code 1 when no connection target is given, before any device object is created.
if (args.Length < 1)
{
    Console.WriteLine("usage: ReadDevice <IP address or serial port path> [device id]");
    return 1;
}

// The optional second argument is the device id, and "1" is used when it is absent.
AnvizT50Wrapper device = new AnvizT50Wrapper(args.Length > 1 ? args[1] : "1");
device.OnError += delegate { };   // the wrapper keeps LastErrorString only while OnError has a listener
// Any first argument containing '/' is taken as a serial port path, such as /dev/ttyS0, and opened
// with ConnectRS232; anything else goes to ConnectNetwork.
bool connected = args[0].Contains('/') ? device.ConnectRS232(args[0]) : device.ConnectNetwork(args[0]);
if (!connected)
{
    Console.WriteLine("cannot connect to " + args[0] + ": " + device.LastErrorString);
    return 1;
}

string[] info = device.GetSystemInfo();
if (info == null)
    Console.WriteLine("system info failed: " + device.LastErrorString);
else
    Console.WriteLine("device " + info[0] + ", parameters " + info[1] + ", sleep " + info[2] + " min, precision " + info[3]);

DataTable users = device.GetAllUserInfo();
if (users == null)
    Console.WriteLine("users failed: " + device.LastErrorString);
else
    foreach (DataRow user in users.Rows)
        Console.WriteLine("user " + user["StaffID"] + " " + user["name"] + ", access " + user["accessPerm"]);

DataTable records = device.GetAllRecords();
foreach (DataRow record in records.Rows)
    Console.WriteLine("record " + record["EnrollNumber"] + " status " + record["InOutMode"] + " at " + record["DateTime"]);

device.DisconnectNetwork();
// The exit code is 0 even when a read above failed, because those failures are only printed.
return 0;
