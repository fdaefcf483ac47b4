// Starts one device stand-in of Dalmemex.Standins on 127.0.0.1 (or a pty) until killed:
//   cpu2 | ser_wl1 [--udp PORT] [--tftp PORT] [--module ADDR:TYPE]... [--file NAME=PATH]...
//   gw2 | TADIO3 | TADIO3AI16 | TADIO3DI32 | TADIO3DO32 [--address A] (--udp PORT | --serial PTY [--baud N])
// PORT 0 takes a free port; the bound ports are printed.
using System;
using System.IO;
using System.Threading;
using Dalmemex.Common;
using Dalmemex.Standins;

var kind = args.Length > 0 ? args[0] : "";
string Option(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i > 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

if (kind == "cpu2" || kind == "ser_wl1")
{
    var cpu = new Cpu2Standin(kind == "cpu2" ? DeviceType.CPU2 : DeviceType.SER_WL1,
                              int.Parse(Option("--udp", "0")), int.Parse(Option("--tftp", "0")));
    for (int i = 1; i + 1 < args.Length; i++)
    {
        if (args[i] == "--module")
        {
            var m = args[i + 1].Split(':');
            var address = byte.Parse(m[0]);
            cpu.Modules[address] = new Clp2ModuleStandin(Enum.Parse<DeviceType>(m[1]), address);
        }
        else if (args[i] == "--file")
        {
            var f = args[i + 1].Split('=', 2);
            cpu.Files[f[0]] = File.ReadAllBytes(f[1]);
        }
    }
    Console.WriteLine($"{cpu.Type}: Modbus UDP 127.0.0.1:{cpu.UdpPort} (unit 0xFD, 1), TFTP 127.0.0.1:{cpu.TftpPort}");
}
else if (kind == "gw2" || kind.StartsWith("TADIO3"))
{
    var address = byte.Parse(Option("--address", "1"));
    ModbusStandin device = kind == "gw2" ? new Gw2Standin(address) : new Clp2ModuleStandin(Enum.Parse<DeviceType>(kind), address);
    var serial = Option("--serial", null);
    if (serial != null)
    {
        new RtuSerialServer(serial, int.Parse(Option("--baud", "115200")), device);
        Console.WriteLine($"{device.Type} at {address}: Modbus RTU on {serial}");
    }
    else
    {
        var udp = new RtuUdpServer(device, int.Parse(Option("--udp", "0")));
        Console.WriteLine($"{device.Type} at {address}: Modbus UDP 127.0.0.1:{udp.Port}");
    }
}
else
{
    Console.Error.WriteLine("usage: cpu2|ser_wl1 [--udp P] [--tftp P] [--module ADDR:TYPE] [--file NAME=PATH]");
    Console.Error.WriteLine("       gw2|TADIO3|TADIO3AI16|TADIO3DI32|TADIO3DO32 [--address A] (--udp P | --serial PTY [--baud N])");
    return 1;
}
Thread.Sleep(Timeout.Infinite);
return 0;
