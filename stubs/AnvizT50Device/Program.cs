// A stand-in for an Anviz T50 terminal, for running the library here, not the device's firmware.
// dotnet run --project stubs/AnvizT50Device [-- <device id>]; type "punch <user> <status>" to punch.
using System;
using System.Threading;
using AnvizT50Device;

string id = args.Length > 0 ? args[0] : "1";
using T50Device device = new T50Device(id, Console.Out);
Console.WriteLine("T50 stand-in, device id " + id + ", listening on 127.0.0.1:" + T50Device.Port + "; type: punch <user> <status>");
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 3 && words[0] == "punch")
        device.Punch(words[1], words[2]);
    else if (words.Length > 0)
        Console.WriteLine("type: punch <user> <status>");
}
// no more input: keep serving
Thread.Sleep(Timeout.Infinite);
