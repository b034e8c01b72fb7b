// Stand-in for the U by Belratia shower cloud (used by 024_SOLNOTEC): its REST API (login, the shower record, the push
// socket's credentials, the channel signature) on 127.0.0.1 at its port, and its push socket (a websocket speaking the
// Pusher protocol's few messages; the frames are System.Net.WebSockets.WebSocketProtocol's) at the next port (at a free
// one when the port is picked for it). It holds one account with one shower. The shower takes the commands sent on
// its private channel (start a preset, stop, set the target temperature) and reports its state back on that channel:
// a started preset runs "adjusting" and, once the water is at temperature, "ready". PUT /shower/<serial>/presets
// replaces the saved presets as the mobile app would, and announces them on the channel; PUT /shower/<serial>/outlets
// (`[{"position":0,"icon":5}]`) changes the outlets' icons and announces them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class ShowerCloud : JsonHttpDevice, IDisposable
    {
        public const string Email = "shower@example.com";
        public const string Password = "sh0w3r+5tand&1n";
        public const string Serial = "SN0001";
        public const string AppKey = "app-key-0001";
        public const string Channel = "shower-SN0001";
        const string Secret = "pusher-secret-0001";

        readonly string _token = Guid.NewGuid().ToString("N");
        readonly List<WebSocket> _subscribed = new List<WebSocket>();
        JArray _presets = new JArray(preset(1, "Morning", 100), preset(2, "Evening", 104));
        JArray _outlets = new JArray(new JObject { ["position"] = 0, ["active"] = true, ["icon_index"] = 1 },
            new JObject { ["position"] = 1, ["active"] = false, ["icon_index"] = 2 });
        string _mode = "off", _title = "";
        int _target = 98, _current = 72, _socketCount;

        /// <summary>Serves on 127.0.0.1 (port 8098 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var cloud = Start(port == 0 ? 8098 : port))
            {
                Console.WriteLine("Shower cloud on " + cloud.Url + ", push socket " + cloud.SocketUrl + ", login " + Email + " / " + Password + ", serial " + Serial);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static ShowerCloud Start(int port)
        {
            return new ShowerCloud(port);
        }

        readonly TcpListener _socketListener;

        ShowerCloud(int port) : base(port)
        {
            _socketListener = new TcpListener(IPAddress.Loopback, port > 0 ? Port + 1 : 0);
            _socketListener.Start();
            new Thread(acceptSockets) { IsBackground = true }.Start();
        }

        public new void Dispose()
        {
            _socketListener.Stop();
            base.Dispose();
        }

        public string SocketUrl => "ws://127.0.0.1:" + ((IPEndPoint)_socketListener.LocalEndpoint).Port;

        void acceptSockets()
        {
            while (true)
            {
                TcpClient client;
                try { client = _socketListener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => handshake(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers the websocket upgrade of GET /app/&lt;app key&gt;, then serves the socket.</summary>
        void handshake(TcpClient client)
        {
            var stream = client.GetStream();
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0) { client.Close(); return; }
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var path = lines[0].Split(' ')[1].Split('?')[0];
            var key = lines.Select(l => l.Split(new[] { ':' }, 2)).Where(h => h.Length == 2 && h[0].Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase)).Select(h => h[1].Trim()).FirstOrDefault();
            // Only the path and Sec-WebSocket-Key are checked in this stub. A websocket server
            // following RFC 6455 also requires the Upgrade, Connection and Sec-WebSocket-Version:
            // 13 headers, and refuses the handshake without them.
            if (path != "/app/" + AppKey || key == null)
            {
                var refusal = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                stream.Write(refusal, 0, refusal.Length);
                client.Close();
                return;
            }
            string accept;
            using (var sha1 = SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(answer, 0, answer.Length);
            serveSocket(WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)));
            client.Close();
        }

        /// <summary>How often the shower record was read.</summary>
        public int ShowerReads;

        /// <summary>Every command the shower took from its channel, as sent.</summary>
        public List<JObject> Commands { get; } = new List<JObject>();

        static JObject preset(int position, string title, int target)
        {
            return new JObject { ["position"] = position, ["title"] = title, ["greeting"] = "Hello", ["target_temperature"] = target,
                ["timer_enabled"] = false, ["timer_length"] = 600, ["outlets"] = new JArray(new JObject { ["position"] = 0, ["active"] = true }) };
        }

        protected override JObject error(string message)
        {
            return new JObject { ["error"] = message };
        }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var query = request.QueryString;
            if (path == "/auth" && request.HttpMethod == "GET")
            {
                if (query["client_id"] != Email || query["client_secret"] != Password) { reply(context, 404, error("unknown account")); return; }
                reply(context, 200, new JObject { ["token"] = _token });
                return;
            }
            // The mobile app's side: no login here.
            if (path == "/shower/" + Serial + "/presets" && request.HttpMethod == "PUT")
            {
                var presets = JArray.Parse(new StreamReader(request.InputStream).ReadToEnd());
                lock (this) _presets = presets;
                // The app announces a change twice (the driver applies every other announcement).
                for (int i = 0; i < 2; i++)
                    push("client-state-change", new JObject { ["type"] = "presets_updated", ["data"] = presets });
                reply(context, 200, presets);
                return;
            }
            if (path == "/shower/" + Serial + "/outlets" && request.HttpMethod == "PUT")
            {
                var icons = JArray.Parse(new StreamReader(request.InputStream).ReadToEnd());
                lock (this)
                    foreach (var icon in icons)
                        _outlets[(int)icon["position"]]["icon_index"] = icon["icon"];
                push("client-state-change", new JObject { ["type"] = "thing_updated", ["data"] = new JObject { ["outlet_icon"] = icons } });
                reply(context, 200, icons);
                return;
            }
            if (request.Headers["Authorization"] != _token && query["token"] != _token) { reply(context, 401, error("unauthorized")); return; }
            if (path == "/shower/" + Serial && request.HttpMethod == "GET")
            {
                Interlocked.Increment(ref ShowerReads);
                lock (this) reply(context, 200, shower());
                return;
            }
            if (path.StartsWith("/shower/")) { reply(context, 404, error("unknown shower")); return; }
            if (path == "/socket_credentials" && request.HttpMethod == "GET")
            {
                reply(context, 200, new JObject { ["app_key"] = AppKey, ["cluster"] = "mt1", ["channel"] = Channel });
                return;
            }
            if (path == "/pusher/auth" && request.HttpMethod == "POST")
            {
                var form = new StreamReader(request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
                reply(context, 200, new JObject { ["auth"] = signature(form["socket_id"], form["channel_name"]) });
                return;
            }
            reply(context, 404, error("not found"));
        }

        JObject shower()
        {
            return new JObject { ["serial_number"] = Serial, ["name"] = "Main Shower", ["api_server"] = Url.TrimEnd('/'), ["mode"] = _mode,
                ["target_temperature"] = _target, ["current_temperature"] = _current, ["timer_length"] = 900, ["channel"] = Channel,
                ["outlets"] = _outlets,
                ["presets"] = _presets };
        }

        static string signature(string socketId, string channel)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
                return AppKey + ":" + BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(socketId + ":" + channel))).Replace("-", "").ToLowerInvariant();
        }

        void serveSocket(WebSocket socket)
        {
            var socketId = "1234." + Interlocked.Increment(ref _socketCount);
            try
            {
                send(socket, "pusher:connection_established", null, new JObject { ["socket_id"] = socketId, ["activity_timeout"] = 120 });
                var buffer = new byte[16384];
                while (socket.State == WebSocketState.Open)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    received(socket, socketId, JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
                }
            }
            catch (Exception) { }
            lock (_subscribed) _subscribed.Remove(socket);
        }

        void received(WebSocket socket, string socketId, JObject message)
        {
            var evt = (string)message["event"];
            if (evt == "pusher:subscribe")
            {
                var channel = (string)message["data"]?["channel"];
                if (channel != "private-" + Channel || (string)message["data"]?["auth"] != signature(socketId, channel))
                {
                    send(socket, "pusher:error", null, new JObject { ["message"] = "Invalid signature", ["code"] = 4009 });
                    return;
                }
                lock (_subscribed) _subscribed.Add(socket);
                // Pusher servers confirm a subscription with the event
                // pusher_internal:subscription_succeeded. This stub sends
                // pusher:subscription_succeeded instead, so a client that waits for the real event
                // name never sees it here.
                send(socket, "pusher:subscription_succeeded", channel, new JObject());
                pushState();
                return;
            }
            if (evt != "client-state-change") return;
            var command = JObject.Parse((string)message["data"]);
            lock (this) Commands.Add(command);
            var action = (string)command["data"]?["action"];
            var parameters = command["data"]?["params"] as JObject;
            lock (this)
            {
                switch (action)
                {
                    case "shower_set_settings":
                        _title = (string)parameters?["title"] == "complete" ? "" : (string)parameters?["title"] ?? "";
                        _target = (int?)parameters?["target_temperature"] ?? _target;
                        _mode = "adjusting";
                        break;
                    case "set_shift":
                        _mode = "off";
                        _current = 72;
                        break;
                    case "set_temperature":
                        _target = (int?)parameters?["target_temperature"] ?? _target;
                        if (_mode == "ready") _mode = "adjusting";
                        break;
                    default:
                        return;
                }
            }
            pushState();
            push("client-state-change", new JObject { ["type"] = "action_done", ["data"] = new JObject { ["action"] = action } });
            if (_mode == "adjusting") new Thread(heat) { IsBackground = true }.Start();
        }

        /// <summary>The water reaches the target a moment after a start.</summary>
        void heat()
        {
            Thread.Sleep(500);
            lock (this)
            {
                if (_mode != "adjusting") return;
                _current = _target;
                _mode = "ready";
            }
            pushState();
        }

        void pushState()
        {
            JObject data;
            lock (this)
                data = new JObject { ["current_mode"] = _mode, ["target_temperature"] = _target, ["current_temperature"] = _current, ["title"] = _title };
            push("client-mobile_state", new JObject { ["type"] = "pioneer_updated", ["serial_number"] = Serial, ["data"] = data });
        }

        void push(string evt, JObject data)
        {
            WebSocket[] sockets;
            lock (_subscribed) sockets = _subscribed.ToArray();
            foreach (var socket in sockets)
                send(socket, evt, "private-" + Channel, data);
        }

        static void send(WebSocket socket, string evt, string channel, JObject data)
        {
            var message = new JObject { ["event"] = evt, ["data"] = data.ToString(Formatting.None) };
            if (channel != null) message["channel"] = channel;
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            try
            {
                lock (socket)
                    socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception) { }
        }
    }
}
