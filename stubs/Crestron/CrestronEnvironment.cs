// Stand-in for Crestron's SDK (Crestron.SimplSharp.CrestronEnvironment.SystemInfo): this machine's memory, in bytes,
// from /proc/meminfo (0 where it can't be read).
using System;
using System.IO;
using System.Linq;

namespace Crestron.SimplSharp
{
    public static class CrestronEnvironment
    {
        public static class SystemInfo
        {
            public static uint RamFree => meminfo("MemAvailable:");
            public static uint TotalRamSize => meminfo("MemTotal:");

            static uint meminfo(string key)
            {
                try
                {
                    var line = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith(key));
                    return line == null ? 0 : (uint)Math.Min(uint.MaxValue, ulong.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024);
                }
                catch (Exception) { return 0; }
            }
        }
    }
}
