// Stand-in for a TalviVex (E-Node) lighting and motor controller (used by 009_SOLNOTEC): its telnet line protocol on
// TCP, on 127.0.0.1. Commands end in CR; replies are "<reply>;" lines ending in CR LF. With a user name set, the first
// line the client sends draws "User:", then "Password:", then "Connected" (or "Login incorrect" and the link closes).
// ">DISCOVER;" lists each unit ("+UID", "!UID.FORM=", aliases, each channel's "BUS.ADDRESS=zone.group.node", motor
// positions) and "!DONE". Queries "#UID[.port].LED.<STATUS|COLOR|VALUE|SET|DISSOLVE.2>=?;" and
// "#UID.port.MOTOR.POSITION=?;" are answered from the state kept in memory. Set commands go to a bus address
// ("#z.g.n.LED=<CMD>[,value]:<ramp>;", "#z.g.n.MOTOR=UP|DOWN|STOP|GOTO,<pos>;"; node 0 reaches the whole group); each
// changed channel is reported to every client as "!z.g.n.LED.COLOR/VALUE/STATUS=..." or "!z.g.n.MOTOR.STATUS/POSITION=...".
// Lights and motors act at once (no ramp or travel time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class TalviVex : IDisposable
    {
        public const string User = "admin";
        public const string Password = "e-node";

        public class Channel
        {
            public string Uid, Port, Name;
            public int Zone, Group, Node;
            public bool Light, Color, Cct;
            public bool On, Circ;
            public int Level = 240, Hue, Sat, Red, Green, Blue, White, Temperature = 3500, Dissolve;
            public double Position;
            public string Leading => Uid + "." + Port;
            public string Address => Zone + "." + Group + "." + Node;
            public Channel Copy() { return (Channel)MemberwiseClone(); }
        }

        class Unit { public string Uid, Name; public bool Light, Color, Cct; public List<Channel> Channels = new List<Channel>(); }

        readonly List<Unit> _units = new List<Unit>();
        readonly Dictionary<string, Channel> _presets = new Dictionary<string, Channel>();
        readonly List<Stream> _clients = new List<Stream>();
        readonly List<string> _received = new List<string>();
        readonly TcpListener _listener;
        readonly string _user, _password;

        public int Port { get; }

        /// <summary>Serves on 127.0.0.1 (the telnet port 23 unless given) until killed, asking for admin / e-node.</summary>
        public static void Run(int port)
        {
            using (var controller = Start(port == 0 ? 23 : port, User, Password))
            {
                Console.WriteLine("TalviVex controller on 127.0.0.1:" + controller.Port + ", telnet user " + User + " password " + Password);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port (a free one for 0); with no user, no login is asked.</summary>
        public static TalviVex Start(int port, string user = null, string password = null)
        {
            return new TalviVex(port, user, password);
        }

        TalviVex(int port, string user, string password)
        {
            _user = user;
            _password = password;
            unit("UID11", "Kitchen", true, true, true, 1, 1, "Island", "Cove");
            unit("UID12", "Hall", true, false, false, 1, 2, "Hall Lights");
            unit("UID21", "Living Shades", false, false, false, 2, 1, "Shade 1", "Shade 2", "Shade 3", "Shade 4");
            unit("UID22", "Terrace", false, false, false, 2, 2, "Awning", "Screen", "Louvre");
            var living = _units[2].Channels;
            for (var i = 0; i < living.Count; i++) living[i].Position = 20 * (i + 1);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        void unit(string uid, string name, bool light, bool color, bool cct, int zone, int group, params string[] channels)
        {
            var u = new Unit { Uid = uid, Name = name, Light = light, Color = color, Cct = cct };
            for (var i = 0; i < channels.Length; i++)
                u.Channels.Add(new Channel { Uid = uid, Port = ((char)('A' + i)).ToString(), Name = channels[i], Zone = zone, Group = group, Node = i + 1, Light = light, Color = color, Cct = cct });
            _units.Add(u);
        }

        /// <summary>The lines the controller has received, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        /// <summary>A copy of a channel's state now, by its leading id (UID.port).</summary>
        public Channel State(string leading)
        {
            lock (this) return _units.SelectMany(u => u.Channels).First(c => c.Leading == leading).Copy();
        }

        /// <summary>Runs a set command as a keypad on the bus would: the state changes and every client is told.</summary>
        public void Apply(string command)
        {
            broadcast(execute(command));
        }

        void accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        void serve(TcpClient client)
        {
            var stream = client.GetStream();
            var state = _user == null ? 3 : 0;  // 0: before the prompt, 1: user asked, 2: password asked, 3: logged in
            string user = null;
            var line = new StringBuilder();
            var buffer = new byte[4096];
            if (state == 3) lock (_clients) _clients.Add(stream);
            try
            {
                while (true)
                {
                    var n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    foreach (var ch in Encoding.ASCII.GetString(buffer, 0, n))
                    {
                        if (ch != '\r' && ch != '\n') { line.Append(ch); continue; }
                        var text = line.ToString().Trim();
                        line.Clear();
                        lock (_received) _received.Add(text);
                        switch (state)
                        {
                            case 0: write(stream, "User:"); state = 1; break;
                            case 1: user = text; write(stream, "Password:"); state = 2; break;
                            case 2:
                                if (user != _user || text != _password) { write(stream, "Login incorrect"); client.Close(); return; }
                                write(stream, "Connected"); state = 3;
                                lock (_clients) _clients.Add(stream);
                                break;
                            default:
                                if (text.Length == 0) break;
                                if (text.StartsWith(">DISCOVER")) write(stream, discover());
                                else if (text.EndsWith("=?;") || text.EndsWith("=?")) write(stream, query(text));
                                else if (text.StartsWith("#")) broadcast(execute(text));
                                break;
                        }
                    }
                }
            }
            catch (Exception) { }
            lock (_clients) _clients.Remove(stream);
            client.Close();
        }

        static string f(double position) { return position.ToString("0.00", CultureInfo.InvariantCulture); }

        string[] discover()
        {
            var lines = new List<string>();
            lock (this)
                foreach (var u in _units)
                {
                    lines.Add("+" + u.Uid);
                    lines.Add(string.Format("!{0}.FORM={1},I,{2},{3},{4}", u.Uid, u.Channels.Count, u.Light ? "LIGHT" : "MOTOR",
                        u.Color ? "HSV" : "0", u.Light ? (u.Cct ? "TRUE" : "FALSE") : "0"));
                    lines.Add("!" + u.Uid + ".ALIAS=" + u.Name);
                    foreach (var c in u.Channels)
                    {
                        lines.Add("!" + c.Leading + ".ALIAS=" + c.Name);
                        lines.Add("!" + c.Leading + ".BUS.ADDRESS=" + c.Address);
                        if (!c.Light) lines.Add("!" + c.Leading + ".MOTOR.POSITION=" + f(c.Position));
                    }
                }
            lines.Add("!DONE");
            return lines.ToArray();
        }

        IEnumerable<Channel> byLeading(string leading)
        {
            return _units.SelectMany(u => u.Channels).Where(c => c.Leading == leading || c.Uid == leading);
        }

        string[] query(string text)
        {
            // "#UID.A.LED.STATUS=?;" or "#UID.A.MOTOR.POSITION=?;"
            var body = text.TrimStart('#').TrimEnd(';');
            body = body.Substring(0, body.Length - 2);
            var at = body.IndexOf(".LED.") >= 0 ? body.IndexOf(".LED.") : body.IndexOf(".MOTOR.");
            if (at < 0) return new string[0];
            var leading = body.Substring(0, at);
            var what = body.Substring(at + 1);
            lock (this)
                return byLeading(leading).Select(c => "!" + c.Leading + "." + what + "=" + value(c, what)).ToArray();
        }

        static string value(Channel c, string what)
        {
            var level = c.On ? c.Level : 0;
            switch (what)
            {
                case "LED.STATUS": return (c.Circ ? 240 : 0) + "." + c.Temperature + "." + level;
                case "LED.COLOR": return c.Hue + "." + c.Sat + "." + level;
                case "LED.VALUE": return c.Red + "." + c.Green + "." + c.Blue + "." + c.White;
                case "LED.SET": return level.ToString();
                case "LED.DISSOLVE.2": return c.Dissolve.ToString();
                case "MOTOR.POSITION": return f(c.Position);
                default: return "";
            }
        }

        /// <summary>Runs a set command on the channels at its address; returns the status lines it gives.</summary>
        string[] execute(string text)
        {
            var body = text.TrimStart('#').TrimEnd(';');
            var parts = body.Split(new[] { '=' }, 2);
            if (parts.Length < 2) return new string[0];
            var target = parts[0].Split('.');
            if (target.Length < 4) return new string[0];
            int zone, group, node;
            if (!int.TryParse(target[0], out zone) || !int.TryParse(target[1], out group) || !int.TryParse(target[2], out node)) return new string[0];
            var kind = string.Join(".", target.Skip(3));
            var lines = new List<string>();
            lock (this)
                foreach (var c in _units.SelectMany(u => u.Channels).Where(c => c.Zone == zone && c.Group == group && (node == 0 || c.Node == node)))
                {
                    if (kind == "MOTOR" && !c.Light) lines.AddRange(motor(c, parts[1]));
                    else if (kind == "LED" && c.Light) lines.AddRange(led(c, parts[1]));
                    else if (kind == "LED.DISSOLVE.2" && c.Light) c.Dissolve = int.Parse(parts[1]);
                }
            return lines.ToArray();
        }

        IEnumerable<string> motor(Channel c, string command)
        {
            var args = command.Split(',');
            var prefix = "!" + c.Address + ".MOTOR.";
            switch (args[0])
            {
                case "UP": c.Position = 0; yield return prefix + "STATUS=RETRACTING"; break;
                case "DOWN": c.Position = 100; yield return prefix + "STATUS=EXTENDING"; break;
                case "GOTO": c.Position = double.Parse(args[1], CultureInfo.InvariantCulture); break;
                case "STOP": break;
                default: yield break;
            }
            yield return prefix + "POSITION=" + f(c.Position);
            yield return prefix + "STATUS=STOP";
            yield return prefix + "SENSE=" + (c.Position == 0 ? "HOME" : "OPEN");
        }

        IEnumerable<string> led(Channel c, string command)
        {
            // CMD[,value]:ramp, e.g. ON:2, SET,120:2, HSV,10.20.30:2, RGBW,1.2.3.4:2, STORE,3:2
            var colon = command.LastIndexOf(':');
            var action = colon >= 0 ? command.Substring(0, colon) : command;
            var args = action.Split(',');
            var values = args.Length > 1 ? args[1].Split('.').Select(int.Parse).ToArray() : new int[0];
            switch (args[0])
            {
                case "ON": c.On = true; if (c.Level == 0) c.Level = 240; break;
                case "OFF": c.On = false; break;
                case "SOLAR": c.Circ = values[0] != 0; break;
                case "SET": c.Level = values[0]; c.On = values[0] != 0; break;
                case "HUE": c.Hue = values[0]; break;
                case "SAT": c.Sat = values[0]; break;
                case "CCT": c.Temperature = values[0]; break;
                case "RED": c.Red = values[0]; break;
                case "GREEN": c.Green = values[0]; break;
                case "BLUE": c.Blue = values[0]; break;
                case "WHITE": c.White = values[0]; break;
                case "HSV": c.Hue = values[0]; c.Sat = values[1]; c.Level = values[2]; c.On = values[2] != 0; break;
                case "RGBW": c.Red = values[0]; c.Green = values[1]; c.Blue = values[2]; c.White = values[3]; break;
                case "STORE": _presets[c.Leading + "/" + values[0]] = c.Copy(); break;
                case "RECALL":
                    Channel preset;
                    if (!_presets.TryGetValue(c.Leading + "/" + values[0], out preset)) yield break;
                    c.On = preset.On; c.Level = preset.Level; c.Hue = preset.Hue; c.Sat = preset.Sat; c.Temperature = preset.Temperature;
                    c.Red = preset.Red; c.Green = preset.Green; c.Blue = preset.Blue; c.White = preset.White;
                    break;
                default: yield break;
            }
            var prefix = "!" + c.Address + ".LED.";
            yield return prefix + "COLOR=" + value(c, "LED.COLOR");
            if (c.Color) yield return prefix + "VALUE=" + value(c, "LED.VALUE");
            if (c.Cct) yield return prefix + "STATUS=" + value(c, "LED.STATUS");
        }

        static void write(Stream stream, params string[] lines)
        {
            if (lines.Length == 0) return;
            var bytes = Encoding.ASCII.GetBytes(string.Concat(lines.Select(l => l + ";\r\n")));
            lock (stream) stream.Write(bytes, 0, bytes.Length);
        }

        void broadcast(string[] lines)
        {
            List<Stream> clients;
            lock (_clients) clients = _clients.ToList();
            foreach (var client in clients)
            {
                try { write(client, lines); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            try { _listener.Stop(); } catch (Exception) { }
            lock (_clients) foreach (var c in _clients) try { c.Close(); } catch (Exception) { }
        }
    }
}
