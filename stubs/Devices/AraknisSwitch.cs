// Stand-in for an Araknis PoE network switch (005): an SSH server on 127.0.0.1 (Microsoft.DevTunnels.Ssh) whose shell
// is the switch's CLI. The SSH layer lets any client in (RefuseSsh refuses every login there); the CLI then asks
// `Username: ` and `Password: ` and answers a wrong pair with `Authentication Failed`. After login the prompt is
// `<model># `; it answers `terminal length 0`,
// `show int giga 1-N status` (the description in columns 5..23 of each port's line), `show poe` (four header lines,
// then the admin state in columns 12..20), and `config` / `int giga N` / `poe state enable|disable` / `desc <name>` /
// `end`, keeping each port's description and PoE state in memory. Typed characters are echoed, the password is not.
// `Devices.exe AraknisSwitch [port]` serves it; tests start it in-process with AraknisSwitch.Start(port).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Tcp;

namespace Devices
{
    public class AraknisSwitch : IDisposable
    {
        public class SwitchPort
        {
            public string Description;
            public bool Poe;
        }

        public string Model { get; set; } = "AN-310-SW-8";
        public string Username { get; set; } = "araknis";
        public string Password { get; set; } = "araknis";
        public bool RefuseSsh { get; set; }
        /// <summary>Port 1 first.</summary>
        public List<SwitchPort> Ports { get; } = new[] { "Camera Front", "Camera Back", "Access Point", "Doorbell", "Keypad Hall", "Touch Panel", "Uplink", "Spare" }
            .Select((name, i) => new SwitchPort { Description = name, Poe = i < 6 }).ToList();
        /// <summary>The CLI lines typed after a login, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }
        readonly List<string> _received = new List<string>();

        public int Port { get; }
        readonly SshServer _server;

        AraknisSwitch(int port)
        {
            Port = port > 0 ? port : JsonHttpDevice.freePort();
            // Mono has no elliptic curves: Diffie-Hellman key exchange and an RSA host key only.
            var configuration = new SshSessionConfiguration();
            configuration.KeyExchangeAlgorithms.Clear();
            configuration.KeyExchangeAlgorithms.Add(SshAlgorithms.KeyExchange.DHGroup14Sha256);
            _server = new SshServer(configuration, new System.Diagnostics.TraceSource("AraknisSwitch"));
            _server.Credentials = new SshServerCredentials(new[] { SshAlgorithms.PublicKey.RsaWithSha512.GenerateKeyPair() });
            _server.SessionAuthenticating += (s, e) => e.AuthenticationTask = Task.FromResult(RefuseSsh ? null : new ClaimsPrincipal());
            _server.ChannelRequest += (s, e) => e.IsAuthorized = true;
            _server.ChannelOpening += (s, e) => new Shell(this, e.Channel);
            _server.AcceptSessionsAsync(Port, IPAddress.Loopback);
        }

        public static AraknisSwitch Start(int port = 0) { return new AraknisSwitch(port); }

        public static void Run(int port)
        {
            using (var device = Start(port > 0 ? port : 8022))
            {
                Console.WriteLine("Araknis switch " + device.Model + " on 127.0.0.1:" + device.Port + ", login " + device.Username + "/" + device.Password
                    + ", ports " + string.Join(", ", device.Ports.Select((p, i) => (i + 1) + " " + p.Description + (p.Poe ? " (PoE on)" : ""))));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() { _server.Dispose(); }

        /// <summary>One SSH session's CLI: login, then the switch's commands.</summary>
        class Shell
        {
            readonly AraknisSwitch _switch;
            readonly SshChannel _channel;
            readonly StringBuilder _line = new StringBuilder();
            Task _sending = Task.FromResult(0);
            string _state = "username";
            string _user;
            int _interface;

            public Shell(AraknisSwitch device, SshChannel channel)
            {
                _switch = device;
                _channel = channel;
                channel.DataReceived += (s, data) =>
                {
                    foreach (var c in Encoding.UTF8.GetString(data.ToArray())) typed(c);
                    channel.AdjustWindow((uint)data.Count);
                };
                send("\r\nUsername: ");
            }

            void send(string text)
            {
                var bytes = Microsoft.DevTunnels.Ssh.Buffer.From(Encoding.UTF8.GetBytes(text));
                lock (this) _sending = _sending.ContinueWith(t => _channel.SendAsync(bytes, CancellationToken.None)).Unwrap();
            }

            void typed(char c)
            {
                if (c != '\r' && c != '\n')
                {
                    _line.Append(c);
                    if (_state != "password") send(c.ToString());
                    return;
                }
                var line = _line.ToString().Trim();
                _line.Clear();
                send("\r\n" + answer(line));
            }

            string prompt()
            {
                return _switch.Model + (_state == "config" ? "(config)" : _state == "interface" ? "(config-if)" : "") + "# ";
            }

            string answer(string line)
            {
                switch (_state)
                {
                    case "username":
                        if (line.Length == 0) return "Username: ";
                        _user = line;
                        _state = "password";
                        return "Password: ";
                    case "password":
                        _state = _user == _switch.Username && line == _switch.Password ? "exec" : "username";
                        return _state == "exec" ? "\r\n" + prompt() : "Authentication Failed\r\n\r\nUsername: ";
                }
                if (line.Length == 0) return prompt();
                lock (_switch._received) _switch._received.Add(line);
                var ports = _switch.Ports;
                Match m;
                lock (ports)
                {
                    if (line == "terminal length 0") return prompt();
                    if ((m = Regex.Match(line, @"^show int giga (\d+)-(\d+) status$")).Success)
                    {
                        var text = new StringBuilder("Port Description        Status     Speed\r\n");
                        for (var n = int.Parse(m.Groups[1].Value); n <= int.Parse(m.Groups[2].Value) && n <= ports.Count; n++)
                        {
                            var description = ports[n - 1].Description;
                            // Every listed port reports "connected  1000M" whatever its
                            // description or PoE state, while a real switch reports each port's
                            // actual link state and speed.
                            text.AppendFormat("{0,-5}{1,-19}{2}\r\n", "gi" + n, description.Length > 19 ? description.Substring(0, 19) : description, "connected  1000M");
                        }
                        return text + prompt();
                    }
                    if (line == "show poe")
                    {
                        // The power figures are fixed: a 150 W budget and 4.5 W for each port with
                        // PoE enabled, so the six default PoE ports give 27.0 W consumed. A real
                        // switch reports the power its ports actually draw.
                        var text = new StringBuilder("Power Budget: 150.0 W\r\nPower Consumed: " + (ports.Count(p => p.Poe) * 4.5).ToString("0.0") + " W\r\n"
                            + "Interface   Admin    Oper   Power(W)\r\n---------   -----    ----   --------\r\n");
                        for (var n = 1; n <= ports.Count; n++)
                            text.AppendFormat("{0,-12}{1,-9}{2}\r\n", "gi" + n, ports[n - 1].Poe ? "enable" : "disable", ports[n - 1].Poe ? "on     4.5" : "off    0.0");
                        return text + prompt();
                    }
                    if (_state == "exec" && line == "config") _state = "config";
                    else if (_state != "exec" && (m = Regex.Match(line, @"^int giga (\d+)$")).Success && int.Parse(m.Groups[1].Value) is int number && number >= 1 && number <= ports.Count)
                    {
                        _interface = number;
                        _state = "interface";
                    }
                    else if (_state == "interface" && (m = Regex.Match(line, "^poe state (enable|disable)$")).Success) ports[_interface - 1].Poe = m.Groups[1].Value == "enable";
                    else if (_state == "interface" && line.StartsWith("desc ")) ports[_interface - 1].Description = line.Substring(5);
                    else if (_state != "exec" && line == "end") _state = "exec";
                    else return "% Invalid input detected\r\n" + prompt();
                    return prompt();
                }
            }
        }
    }
}
