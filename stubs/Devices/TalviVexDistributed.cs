// Stand-in for a TalviVex "distributed controller" (used by 028_SOLNOTEC): the newer telnet dialect on TCP, on
// 127.0.0.1. Lines end in LF (a CR is dropped); replies are "<reply>;" lines ending in CR LF. The first line a
// client sends draws "U" (user), its answer "P" (password); "CE" with no user configured, or the right user and
// password, draws each device's definition ("!ID.CommandFailure=channels,Bus,Device|Motor,color|mono,Tunable|Fixed"),
// its "!ID.NAME=", "!ID.type=" and "!ID.INFO.Zone=z.g.n" lines, then "!Welcome to distributed controller". A wrong
// answer draws "U" again. Queries "#z.g.n?STATUS|VALUE|D|Dis2|Position;" and "#ID;" are answered from the state in
// memory as "!z.g.n.Tunable.<STATUS=sun.T.I|VALUE=I|D=H.S.I|HSV=T.0.I>" or "!z.g.n.Actuator.<Position=p|STATUS=s>".
// Set commands: "#z.g.n|<setI|setH|setS|setR|setG|setB|setW|Preset|Store>=value,fade;",
// "#z.g.n|<setOn|setOff|setCircOn|setCircOff|Dis1|Dis2>=fade;", "SHSI,z.g.n,H,S,I,fade;", "SRGBW,z.g.n,R,G,B,W,fade;",
// "STVR,z.g.n,T,I,fade;", and for motors "#z.g.n|setRetract|setExtend|setCancel;", "#z.g.n|Move=p;",
// "z.g.n|M1:p;", "z.g.n|L1:v;". Each change is reported to every client. Lights and motors act at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class TalviVexDistributed : IDisposable
    {
        public const string User = "admin";
        public const string Password = "talvivex";

        public class Node
        {
            public string ID, Name, Type;
            public int Zone, Group, Number;
            public bool Light, Color, Cct, Circ;
            public int I, H, S, R, G, B, W, T = 3000, Sun, Dissolve1, Dissolve2, Position, Limit;
            public string Status = "Stop";
            public string Address => Zone + "." + Group + "." + Number;
            public Node Copy() { return (Node)MemberwiseClone(); }
        }

        readonly List<Node> _nodes = new List<Node>();
        readonly Dictionary<string, Node> _presets = new Dictionary<string, Node>();
        readonly List<Stream> _clients = new List<Stream>();
        readonly List<string> _received = new List<string>();
        readonly TcpListener _listener;
        readonly string _user, _password;

        public int Port { get; }

        /// <summary>Serves on 127.0.0.1 (the telnet port 23 unless given) until killed, asking for admin / talvivex.</summary>
        public static void Run(int port)
        {
            using (var controller = Start(port == 0 ? 23 : port, User, Password))
            {
                Console.WriteLine("TalviVex distributed controller on 127.0.0.1:" + controller.Port + ", user " + User + " password " + Password);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port (a free one for 0); with no user, "CE" logs in.</summary>
        public static TalviVexDistributed Start(int port, string user = null, string password = null)
        {
            return new TalviVexDistributed(port, user, password);
        }

        TalviVexDistributed(int port, string user, string password)
        {
            _user = user;
            _password = password;
            _nodes.Add(new Node { ID = "12", Name = "Kitchen", Type = "Downlight", Zone = 3, Group = 2, Number = 1, Light = true, Color = true, Cct = true, I = 120, H = 30, S = 100 });
            _nodes.Add(new Node { ID = "13", Name = "Hall", Type = "Dimmer", Zone = 3, Group = 2, Number = 2, Light = true, I = 0 });
            _nodes.Add(new Node { ID = "21", Name = "Terrace Shade", Type = "Shade", Zone = 4, Group = 1, Number = 1, Position = 40 });
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        /// <summary>The lines the controller has received, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        /// <summary>A copy of a node's state now, by its ID.</summary>
        public Node State(string id) { lock (this) return _nodes.First(n => n.ID == id).Copy(); }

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
            var state = 0;  // 0: before the prompt, 1: user asked, 2: password asked, 3: logged in
            string user = null;
            var line = new StringBuilder();
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    var n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    foreach (var ch in Encoding.ASCII.GetString(buffer, 0, n))
                    {
                        if (ch == '\r') continue;
                        if (ch != '\n') { line.Append(ch); continue; }
                        handle(stream, line.ToString().Trim(), ref state, ref user);
                        line.Clear();
                    }
                }
            }
            catch (Exception) { }
            lock (_clients) _clients.Remove(stream);
            client.Close();
        }

        void handle(Stream stream, string text, ref int state, ref string user)
        {
            lock (_received) _received.Add(text);
            if (state == 3) { foreach (var reply in execute(text)) broadcast(reply); return; }
            if (text == "CE" && _user == null) { welcome(stream); state = 3; return; }
            switch (state)
            {
                case 0: write(stream, "U"); state = 1; break;
                case 1: user = text; write(stream, "P"); state = 2; break;
                case 2:
                    if (user == _user && text == _password) { welcome(stream); state = 3; }
                    else { write(stream, "U"); state = 1; }
                    break;
            }
        }

        void welcome(Stream stream)
        {
            lock (this)
                foreach (var n in _nodes)
                {
                    write(stream, $"!{n.ID}.CommandFailure=0,Bus,{(n.Light ? "Device" : "Motor")},{(n.Color ? "color" : "mono")},{(n.Cct ? "Tunable" : "Fixed")}");
                    write(stream, $"!{n.ID}.NAME={n.Name}");
                    write(stream, $"!{n.ID}.type={n.Type}");
                    write(stream, $"!{n.ID}.INFO.Zone={n.Zone}.{n.Group}.{n.Number}");
                }
            lock (_clients) _clients.Add(stream);
            write(stream, "!Welcome to distributed controller");
        }

        /// <summary>Runs one command and gives the lines it reports.</summary>
        List<string> execute(string text)
        {
            var replies = new List<string>();
            text = text.TrimEnd(';');
            lock (this)
            {
                if (text.StartsWith("#") && text.Contains("?"))
                {
                    var q = text.Substring(1).Split('?');
                    var n = find(q[0]);
                    if (n != null) replies.Add(query(n, q[1]));
                    return replies;
                }
                if (text.StartsWith("#") && !text.Contains("|"))
                {
                    var n = _nodes.FirstOrDefault(x => x.ID == text.Substring(1));
                    if (n != null) replies.Add(query(n, n.Light ? "D" : "Position"));
                    return replies;
                }
                if (text.StartsWith("SHSI,") || text.StartsWith("SRGBW,") || text.StartsWith("STVR,"))
                {
                    var f = text.Split(',');
                    var n = find(f[1]);
                    if (n == null) return replies;
                    if (f[0] == "SHSI") { n.H = int.Parse(f[2]); n.S = int.Parse(f[3]); n.I = int.Parse(f[4]); replies.Add(query(n, "D")); }
                    if (f[0] == "SRGBW") { n.R = int.Parse(f[2]); n.G = int.Parse(f[3]); n.B = int.Parse(f[4]); n.W = int.Parse(f[5]); replies.Add(query(n, "VALUE")); }
                    if (f[0] == "STVR") { n.T = int.Parse(f[2]); n.I = int.Parse(f[3]); replies.Add(query(n, "HSV")); }
                    return replies;
                }
                var parts = text.TrimStart('#').Split('|');
                if (parts.Length != 2) return replies;
                var node = find(parts[0]);
                if (node == null) return replies;
                var function = parts[1].Split('=', ':')[0];
                var values = parts[1].Contains("=") ? parts[1].Substring(parts[1].IndexOf('=') + 1).Split(',').Select(int.Parse).ToArray()
                    : parts[1].Contains(":") ? new[] { int.Parse(parts[1].Substring(parts[1].IndexOf(':') + 1)) } : new int[0];
                if (node.Light) replies.AddRange(light(node, function, values));
                else replies.AddRange(motor(node, function, values));
            }
            return replies;
        }

        IEnumerable<string> light(Node n, string function, int[] v)
        {
            switch (function)
            {
                case "setI": n.I = v[0]; break;
                case "setH": n.H = v[0]; break;
                case "setS": n.S = v[0]; break;
                case "setR": n.R = v[0]; return new[] { query(n, "VALUE") };
                case "setG": n.G = v[0]; return new[] { query(n, "VALUE") };
                case "setB": n.B = v[0]; return new[] { query(n, "VALUE") };
                case "setW": n.W = v[0]; return new[] { query(n, "VALUE") };
                case "setOn": if (n.I == 0) n.I = 240; break;
                case "setOff": n.I = 0; break;
                case "setCircOn": n.Circ = true; return new[] { query(n, "STATUS") };
                case "setCircOff": n.Circ = false; return new[] { query(n, "STATUS") };
                case "Dis1": n.Dissolve1 = v[0]; return new string[0];
                case "Dis2": n.Dissolve2 = v[0]; return new[] { query(n, "Dis2") };
                case "Store": _presets[n.ID + "/" + v[0]] = n.Copy(); return new string[0];
                case "Preset":
                    if (!_presets.TryGetValue(n.ID + "/" + v[0], out var p)) return new string[0];
                    n.I = p.I; n.H = p.H; n.S = p.S; n.T = p.T;
                    break;
                default: return new string[0];
            }
            return new[] { query(n, "D") };
        }

        IEnumerable<string> motor(Node n, string function, int[] v)
        {
            switch (function)
            {
                case "setRetract": n.Position = 100; n.Status = "Up"; break;
                case "setExtend": n.Position = 0; n.Status = "Down"; break;
                case "setCancel": n.Status = "Stop"; return new[] { query(n, "STATUS") };
                case "Move": case "M1": n.Position = v[0]; n.Status = "Stop"; break;
                case "L1": n.Limit = v[0]; return new string[0];
                case "Store": _presets[n.ID + "/" + v[0]] = n.Copy(); return new string[0];
                case "Preset":
                    if (!_presets.TryGetValue(n.ID + "/" + v[0], out var p)) return new string[0];
                    n.Position = p.Position;
                    break;
                default: return new string[0];
            }
            var moving = query(n, "STATUS");
            n.Status = "Stop";
            return new[] { moving, query(n, "Position"), query(n, "STATUS") };
        }

        string query(Node n, string what)
        {
            if (!n.Light) return what == "Position" ? $"!{n.Address}.Actuator.Position={n.Position}" : $"!{n.Address}.Actuator.STATUS={n.Status}";
            switch (what)
            {
                case "STATUS": return $"!{n.Address}.Tunable.STATUS={n.Sun}.{n.T}.{n.I}";
                case "VALUE": return n.Color ? $"!{n.Address}.Tunable.VALUE={n.R}.{n.G}.{n.B}.{n.W}" : $"!{n.Address}.Tunable.VALUE={n.I}";
                case "HSV": return $"!{n.Address}.Tunable.HSV={n.T}.0.{n.I}";
                case "Dis2": return $"!{n.Address}.Tunable.Dis2={n.Dissolve2}";
                default: return $"!{n.Address}.Tunable.D={n.H}.{n.S}.{n.I}";
            }
        }

        Node find(string address) { return _nodes.FirstOrDefault(n => n.Address == address); }

        void broadcast(string text)
        {
            List<Stream> clients;
            lock (_clients) clients = _clients.ToList();
            foreach (var c in clients) write(c, text);
        }

        void write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text + ";\r\n");
            try { lock (stream) stream.Write(bytes, 0, bytes.Length); }
            catch (Exception) { }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) foreach (var c in _clients) c.Dispose();
        }
    }
}
