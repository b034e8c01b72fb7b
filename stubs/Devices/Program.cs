// Stand-ins for the devices and clouds the parts talk to: `Devices.exe NAME [port]` starts the device class NAME
// (one file each in this folder; each has `public static void Run(int port)` that serves on 127.0.0.1 until killed).
using System;
using System.Linq;
using System.Reflection;

namespace Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var devices = typeof(Program).Assembly.GetTypes().Where(t => t.GetMethod("Run", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(int) }, null) != null).ToList();
            var device = args.Length > 0 ? devices.FirstOrDefault(t => string.Equals(t.Name, args[0], StringComparison.OrdinalIgnoreCase)) : null;
            if (device == null)
            {
                Console.WriteLine("usage: Devices.exe NAME [port]; devices: " + string.Join(", ", devices.Select(t => t.Name)));
                return 2;
            }
            device.GetMethod("Run").Invoke(null, new object[] { args.Length > 1 ? int.Parse(args[1]) : 0 });
            return 0;
        }
    }
}
