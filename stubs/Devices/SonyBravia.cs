// Stand-in for a Sony Bravia TV on RS-232 as 057 drives it, through the COM port stand-in over 127.0.0.1: the command
// lines of SerialDisplay (POWER ON, INPUT HDMI2, VOLUME UP, MUTE ?, ...), each acknowledged as "ACK--> <state>\r\n".
using System;
using System.Threading;

namespace Devices
{
    public class SonyBravia : SerialDisplay
    {
        public static new void Run(int port)
        {
            using (var tv = Start(port == 0 ? 9101 : port))
            {
                Console.WriteLine("Sony Bravia on 127.0.0.1:" + tv.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static new SonyBravia Start(int port) { return new SonyBravia(port); }

        SonyBravia(int port) : base(port) { }

        protected override string Frame(string reply) { return "ACK--> " + reply + "\r\n"; }
    }
}
