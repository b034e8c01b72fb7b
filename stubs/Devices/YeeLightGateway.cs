// Stand-in for a YeeLight Pro lighting gateway (054): JSON lines (ending CR LF) over TCP on 127.0.0.1, default port
// 65443. `browse` is answered with the gateway's nodes (`{"id":n,"method":"browse","nodes":[...]}`), followed by a
// `notice` holding each node's state; a `set` (`{"id":n,"method":"set","nodes":[{"id","nt","duration","delay","set":{...}}]}`)
// changes the nodes' params, is answered `{"id":n,"result":"ok"}`, and every client gets a `notice` of the change.
// Params: p power, l level 1..100, ct colour temperature, c colour 0xRRGGBB, m mode (1 colour, 2 temperature), o online.
// Nodes: 1 "Living Lamp" (colour, pid 198662), 2 "Downlight" (temperature, pid 264193), 3 "Porch" (on/off), a type the
// driver doesn't know (9) and a room (nt 3, id 100). State stays in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class YeeLightGateway : IDisposable
    {
        readonly TcpListener _listener;
        readonly List<StreamWriter> _clients = new List<StreamWriter>();
        readonly List<string> _received = new List<string>();
        readonly JArray _nodes = JArray.Parse(@"[
            {""id"":1,""nt"":2,""type"":4,""n"":""Living Lamp"",""pid"":198662,""params"":{""p"":true,""l"":80,""ct"":4000,""c"":16744448,""m"":1,""o"":true}},
            {""id"":2,""nt"":2,""type"":3,""n"":""Downlight"",""pid"":264193,""params"":{""p"":false,""l"":50,""ct"":3000,""m"":2,""o"":true}},
            {""id"":3,""nt"":2,""type"":1,""n"":""Porch"",""pid"":1,""params"":{""p"":false,""o"":true}},
            {""id"":9,""nt"":2,""type"":99,""n"":""Curtain"",""pid"":2,""params"":{}},
            {""id"":100,""nt"":3,""n"":""Living Room""}
        ]");

        public int Port { get; }

        /// <summary>Every line received, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        public static void Run(int port)
        {
            using (var gateway = new YeeLightGateway(port == 0 ? 65443 : port))
            {
                Console.WriteLine("YeeLight Pro gateway on 127.0.0.1:" + gateway.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public YeeLightGateway(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        /// <summary>A node's current params (as at the gateway).</summary>
        public JObject Params(int id) { lock (_nodes) return (JObject)node(id)["params"].DeepClone(); }

        /// <summary>Changes a node's params as a wall switch would, and tells every client.</summary>
        public void Change(int id, JObject changes)
        {
            lock (_nodes) foreach (var p in changes.Properties()) ((JObject)node(id)["params"])[p.Name] = p.Value;
            notice(new JArray(new JObject { ["id"] = id, ["nt"] = 2, ["params"] = changes }));
        }

        /// <summary>Sends a message of the gateway's own (a scene's `capture`, say) to every client.</summary>
        public void Push(JObject message)
        {
            lock (_clients) foreach (var c in _clients.ToList()) send(c, message);
        }

        JObject node(int id) => _nodes.Cast<JObject>().First(n => (int)n["id"] == id);

        void accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void serve(TcpClient client)
        {
            using (client)
            {
                var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                lock (_clients) _clients.Add(writer);
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        lock (_received) _received.Add(line);
                        Console.WriteLine("RX " + line);
                        handle(writer, line);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                lock (_clients) _clients.Remove(writer);
            }
        }

        void handle(StreamWriter writer, string line)
        {
            JObject request;
            try { request = JObject.Parse(line); }
            catch (JsonException) { send(writer, new JObject { ["result"] = "error", ["message"] = "bad json" }); return; }
            switch ((string)request["method"])
            {
                case "browse":
                    lock (_nodes)
                    {
                        send(writer, new JObject { ["id"] = request["id"], ["method"] = "browse", ["nodes"] = _nodes.DeepClone() });
                        var states = new JArray(_nodes.Cast<JObject>().Where(n => n["params"] != null)
                            .Select(n => new JObject { ["id"] = n["id"], ["nt"] = n["nt"], ["params"] = n["params"].DeepClone() }));
                        send(writer, new JObject { ["method"] = "notice", ["nodes"] = states });
                    }
                    break;
                case "set":
                    var changed = new JArray();
                    lock (_nodes)
                        foreach (JObject n in request["nodes"] ?? new JArray())
                        {
                            var target = _nodes.Cast<JObject>().FirstOrDefault(x => (int)x["id"] == (int)n["id"]);
                            if (target == null || !(n["set"] is JObject set)) continue;
                            foreach (var p in set.Properties()) ((JObject)target["params"])[p.Name] = p.Value;
                            changed.Add(new JObject { ["id"] = n["id"], ["nt"] = target["nt"], ["params"] = set.DeepClone() });
                        }
                    send(writer, new JObject { ["id"] = request["id"], ["result"] = changed.Count > 0 ? "ok" : "error" });
                    if (changed.Count > 0) notice(changed);
                    break;
                default:
                    send(writer, new JObject { ["id"] = request["id"], ["result"] = "error", ["message"] = "unknown method" });
                    break;
            }
        }

        void notice(JArray nodes)
        {
            Push(new JObject { ["method"] = "notice", ["nodes"] = nodes });
        }

        static void send(StreamWriter writer, JObject message)
        {
            try { lock (writer) writer.WriteLine(message.ToString(Formatting.None)); }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose() { _listener.Stop(); }
    }
}
