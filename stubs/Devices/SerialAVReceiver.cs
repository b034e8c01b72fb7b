// Stand-in for a serial AV receiver (020), behind the COM port stand-in over 127.0.0.1 (default port 9103). Commands are
// "#10" + a four-letter parameter + its value + \r: MPWR0000|0001 (power), MMUT0000|0001 (mute), MSRC00nn (source
// 1..4), MVOLdddd (volume, 1000 + 10 x dB, 200..1120, i.e. -80..+12 dB); MSTA? asks power, mute and source, MVOL? the
// volume. Each is answered with the state lines it sets or asks ("#10MPWR0001\r", "#10MVOL0660\r"); anything else gets
// no answer. The state stays in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Devices
{
    public class SerialAVReceiver : SerialDevice
    {
        readonly List<string> _received = new List<string>();

        public bool Power { get; private set; }
        public bool Mute { get; private set; }
        /// <summary>1000 + 10 x dB.</summary>
        public int Volume { get; private set; } = 660;
        public int Source { get; private set; } = 1;

        /// <summary>Every command received (without "#10" and \r), oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        public static void Run(int port)
        {
            using (var receiver = Start(port == 0 ? 9103 : port))
            {
                Console.WriteLine("serial AV receiver on 127.0.0.1:" + receiver.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static SerialAVReceiver Start(int port) { return new SerialAVReceiver(port); }

        SerialAVReceiver(int port) : base(port, '\r') { }

        protected override string Reply(string line) { return string.Concat(Answer(line).Select(r => "#10" + r + "\r")); }

        /// <summary>Carries out one command line (without its \r); gives the state lines it answers with.</summary>
        public IList<string> Answer(string line)
        {
            Console.WriteLine("received " + line);
            if (!line.StartsWith("#10") || line.Length < 7) return new string[0];
            var command = line.Substring(3);
            lock (_received) _received.Add(command);
            var parameter = command.Substring(0, 4);
            var value = command.Substring(4);
            int number;
            lock (this)
            {
                if (value == "?")
                {
                    if (parameter == "MSTA") return new[] { power, mute, source };
                    if (parameter == "MVOL") return new[] { volume };
                    return new string[0];
                }
                if (value.Length != 4 || !int.TryParse(value, out number)) return new string[0];
                switch (parameter)
                {
                    case "MPWR": if (number > 1) return new string[0]; Power = number == 1; return new[] { power };
                    case "MMUT": if (number > 1) return new string[0]; Mute = number == 1; return new[] { mute };
                    case "MSRC": if (number < 1 || number > 4) return new string[0]; Source = number; return new[] { source };
                    case "MVOL": if (number < 200 || number > 1120) return new string[0]; Volume = number; return new[] { volume };
                    default: return new string[0];
                }
            }
        }

        string power => "MPWR" + (Power ? "0001" : "0000");
        string mute => "MMUT" + (Mute ? "0001" : "0000");
        string source => "MSRC" + Source.ToString("0000");
        string volume => "MVOL" + Volume.ToString("0000");
    }
}
