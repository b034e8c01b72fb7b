// Stand-in for a multi-zone serial audio matrix (004), behind the COM port stand-in over 127.0.0.1 (default port 9102):
// ASCII commands, each ending in ';' (no line end): Z<zone>PWR1|0; (power), Z<zone>MUT1|0; (mute), Z<zone>VOL<nn>;
// (0..100), Z<zone>INP<nn>; (source 01..06, 00: none), Z<zone>TON0<+|->nn.n; (bass), Z<zone>TON1<+|->nn.n; (treble,
// -10.0..+10.0 dB). Six zones and six sources; each zone's state stays in memory. Each command is answered with
// "#" and the command as carried out ("#Z1INP02;"), "#ERR;" for anything else, then \r\n.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Devices
{
    public class AudioMatrix : SerialDevice
    {
        public class Zone
        {
            public bool Power { get; set; }
            public bool Mute { get; set; }
            public int Volume { get; set; }
            public int Input { get; set; }
            public double Bass { get; set; }
            public double Treble { get; set; }
        }

        static readonly Regex command = new Regex(@"^Z([1-6])(PWR|MUT|VOL|INP|TON0|TON1)([0-9+\-.]+)$");
        readonly List<string> _received = new List<string>();

        /// <summary>Zones 1..6 (index 0 unused).</summary>
        public Zone[] Zones { get; } = Enumerable.Range(0, 7).Select(_ => new Zone()).ToArray();

        /// <summary>Every command received (without its ';'), oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        public static void Run(int port)
        {
            using (var matrix = Start(port == 0 ? 9102 : port))
            {
                Console.WriteLine("audio matrix on 127.0.0.1:" + matrix.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static AudioMatrix Start(int port) { return new AudioMatrix(port); }

        AudioMatrix(int port) : base(port, ';') { }

        protected override string Reply(string text) { return "#" + Answer(text.Trim()) + ";\r\n"; }

        /// <summary>Carries out one command (without its ';'); gives the command as carried out, or ERR.</summary>
        public string Answer(string text)
        {
            lock (_received) _received.Add(text);
            Console.WriteLine("received " + text + ";");
            var m = command.Match(text);
            if (!m.Success) return "ERR";
            var zone = Zones[int.Parse(m.Groups[1].Value)];
            var value = m.Groups[3].Value;
            int number;
            double db;
            lock (this)
                switch (m.Groups[2].Value)
                {
                    case "PWR":
                    case "MUT":
                        if (value != "0" && value != "1") return "ERR";
                        if (m.Groups[2].Value == "PWR") zone.Power = value == "1"; else zone.Mute = value == "1";
                        break;
                    case "VOL":
                    case "INP":
                        if (!int.TryParse(value, out number) || value.Length < 2 || number > (m.Groups[2].Value == "VOL" ? 100 : 6)) return "ERR";
                        if (m.Groups[2].Value == "VOL") zone.Volume = number; else zone.Input = number;
                        break;
                    default:
                        if (!Regex.IsMatch(value, @"^[+\-]\d\d\.\d$") || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out db)
                            || Math.Abs(db) > 10) return "ERR";
                        if (m.Groups[2].Value == "TON0") zone.Bass = db; else zone.Treble = db;
                        break;
                }
            return text;
        }
    }
}
