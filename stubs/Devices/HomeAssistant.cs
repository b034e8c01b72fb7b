// Stand-in for a Home Assistant server (used by 031_SOLNOTEC): its REST API (/api/, config, states, template, services)
// and its websocket API (/api/websocket: auth, subscribe_events, the device and entity registries, state_changed events)
// on one port of 127.0.0.1, as Home Assistant serves both; a small HTTP/1.1 server on a TcpListener, since Mono's
// HttpListener can't accept websockets (the frames are System.Net.WebSockets.WebSocketProtocol's). It holds a dozen
// entities in memory; a service call changes them (a switch turned on stays on) and each change goes to the subscribed
// sockets as a state_changed event; POST /api/states/<id> sets a state as Home Assistant's REST API does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class HomeAssistant : IDisposable
    {
        public const string Token = "ha-5tand-1n-l0ng-l1ved-t0ken";

        readonly TcpListener _listener;
        readonly Dictionary<string, JObject> _states = new Dictionary<string, JObject>();
        readonly List<WebSocket> _subscribed = new List<WebSocket>();

        /// <summary>Every service call taken, as "domain/service {body}".</summary>
        public List<string> Calls { get; } = new List<string>();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Serves on 127.0.0.1 (port 8123 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var ha = Start(port == 0 ? 8123 : port))
            {
                Console.WriteLine("Home Assistant on 127.0.0.1:" + ha.Port + " (REST /api/, websocket /api/websocket), token " + Token);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static HomeAssistant Start(int port) => new HomeAssistant(port);

        HomeAssistant(int port)
        {
            add("switch.garden_pump", "on", new JObject { ["friendly_name"] = "Garden Pump" });
            add("switch.lobby_outlet", "off", new JObject { ["friendly_name"] = "Lobby Outlet", ["device_class"] = "outlet" });
            add("input_boolean.guest_mode", "off", new JObject { ["friendly_name"] = "Guest Mode" });
            add("light.kitchen", "on", new JObject { ["friendly_name"] = "Kitchen", ["brightness"] = 128, ["color_mode"] = "hs",
                ["hs_color"] = new JArray(30.0, 50.0), ["supported_color_modes"] = new JArray("hs", "color_temp"),
                ["min_color_temp_kelvin"] = 2000, ["max_color_temp_kelvin"] = 6500, ["supported_features"] = 32 });
            add("cover.garage", "closed", new JObject { ["friendly_name"] = "Garage", ["device_class"] = "garage",
                ["current_position"] = 0, ["current_tilt_position"] = 0, ["supported_features"] = 255 });
            add("fan.ceiling", "on", new JObject { ["friendly_name"] = "Ceiling", ["percentage"] = 33, ["percentage_step"] = 33.333333333333336,
                ["oscillating"] = false, ["direction"] = "forward", ["supported_features"] = 7 });
            add("lock.front_door", "locked", new JObject { ["friendly_name"] = "Front Door", ["supported_features"] = 1 });
            add("button.doorbell", "unknown", new JObject { ["friendly_name"] = "Doorbell" });
            add("binary_sensor.back_door", "off", new JObject { ["friendly_name"] = "Back Door", ["device_class"] = "door" });
            add("person.alex", "home", new JObject { ["friendly_name"] = "Alex" });
            add("zone.home", "1", new JObject { ["friendly_name"] = "Home", ["latitude"] = 52.37, ["longitude"] = 4.89, ["radius"] = 100 });
            add("sun.sun", "above_horizon", new JObject { ["friendly_name"] = "Sun", ["elevation"] = 35.2, ["azimuth"] = 150.4, ["rising"] = true });
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        void add(string id, string state, JObject attributes)
        {
            var now = DateTime.UtcNow.ToString("o");
            _states[id] = new JObject { ["entity_id"] = id, ["state"] = state, ["attributes"] = attributes, ["last_changed"] = now,
                ["last_updated"] = now, ["context"] = new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["parent_id"] = null, ["user_id"] = null } };
        }

        public void Dispose() => _listener.Stop();

        /// <summary>An entity's state now, as the REST API hands it out.</summary>
        public JObject State(string id) { lock (_states) return (JObject)_states[id].DeepClone(); }

        /// <summary>Sets an entity's state (and attributes given) and sends the change to the subscribed sockets.</summary>
        public JObject SetState(string id, string state, JObject attributes = null)
        {
            JObject old, now;
            lock (_states)
            {
                old = _states.TryGetValue(id, out var o) ? (JObject)o.DeepClone() : null;
                if (old == null) add(id, state, attributes ?? new JObject());
                now = _states[id];
                if (now["state"].ToString() != state) now["last_changed"] = DateTime.UtcNow.ToString("o");
                now["state"] = state;
                if (attributes != null) foreach (var p in attributes.Properties()) now["attributes"][p.Name] = p.Value;
                now["last_updated"] = DateTime.UtcNow.ToString("o");
                now = (JObject)now.DeepClone();
            }
            // The event carries no id, whereas Home Assistant tags each event with the id of the
            // subscribe_events request that asked for it.
            var evt = new JObject { ["type"] = "event", ["event"] = new JObject { ["event_type"] = "state_changed", ["origin"] = "LOCAL",
                ["time_fired"] = DateTime.UtcNow.ToString("o"), ["data"] = new JObject { ["entity_id"] = id, ["old_state"] = old, ["new_state"] = now } } };
            WebSocket[] sockets;
            lock (_subscribed) sockets = _subscribed.ToArray();
            foreach (var s in sockets) sendTo(s, evt, -1);
            return now;
        }

        void accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => { try { serve(client); } catch (Exception) { } client.Close(); }) { IsBackground = true }.Start();
            }
        }

        /// <summary>Reads one request (head and Content-Length body); a websocket upgrade is served until it closes.</summary>
        void serve(TcpClient client)
        {
            var stream = client.GetStream();
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0) return;
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var start = lines[0].Split(' ');
            var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).Where(h => h.Length == 2)
                .GroupBy(h => h[0].Trim().ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
            var path = start[1].Split('?')[0];
            if (path == "/api/websocket" && headers.TryGetValue("sec-websocket-key", out var key))
            {
                string acceptKey;
                using (var sha1 = SHA1.Create())
                    acceptKey = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var upgrade = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + acceptKey + "\r\n\r\n");
                stream.Write(upgrade, 0, upgrade.Length);
                serveSocket(WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)));
                return;
            }
            var body = "";
            if (headers.TryGetValue("content-length", out var length) && int.Parse(length) > 0)
            {
                var bytes = new byte[int.Parse(length)];
                for (var read = 0; read < bytes.Length;)
                {
                    var n = stream.Read(bytes, read, bytes.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
                body = Encoding.UTF8.GetString(bytes);
            }
            int status;
            JToken answer;
            if (!headers.TryGetValue("authorization", out var auth) || auth != "Bearer " + Token) { status = 401; answer = new JObject { ["message"] = "401: Unauthorized" }; }
            else answer = rest(start[0], path, body, out status);
            var text = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            var reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + ((HttpStatusCode)status) + "\r\nContent-Type: application/json\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(reply, 0, reply.Length);
            stream.Write(text, 0, text.Length);
        }

        JToken rest(string method, string path, string body, out int status)
        {
            status = 200;
            if (method == "GET" && path == "/api/") return new JObject { ["message"] = "API running." };
            if (method == "GET" && path == "/api/config") return config();
            if (method == "GET" && path == "/api/states") { lock (_states) return new JArray(_states.Values.Select(s => s.DeepClone())); }
            if (path.StartsWith("/api/states/"))
            {
                var id = path.Substring("/api/states/".Length);
                if (method == "POST")
                {
                    var set = JObject.Parse(body);
                    // Answers 200 even when the entity is new; Home Assistant answers 201 when it
                    // creates an entity.
                    return SetState(id, (string)set["state"], set["attributes"] as JObject);
                }
                lock (_states) if (_states.ContainsKey(id)) return _states[id].DeepClone();
                status = 404;
                return new JObject { ["message"] = "Entity not found." };
            }
            // Answers a JSON array, and an empty one for any other template; Home Assistant
            // renders the Jinja template and answers with its text.
            if (method == "POST" && path == "/api/template") return template((string)JObject.Parse(body)["template"]);
            if (method == "POST" && path.StartsWith("/api/services/"))
            {
                var parts = path.Substring("/api/services/".Length).Split('/');
                if (parts.Length != 2 || parts.Any(string.IsNullOrEmpty)) { status = 400; return new JObject { ["message"] = "Invalid service" }; }
                return service(parts[0], parts[1], string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body));
            }
            status = method == "GET" || method == "POST" ? 404 : 405;
            return new JObject { ["message"] = status == 404 ? "Not found" : "Method not allowed" };
        }

        static JObject config() => new JObject { ["location_name"] = "Home", ["version"] = "2024.6.0", ["time_zone"] = "Europe/Amsterdam",
            ["latitude"] = 52.37, ["longitude"] = 4.89, ["unit_system"] = new JObject { ["temperature"] = "°C", ["length"] = "km" },
            ["components"] = new JArray("switch", "light", "cover", "fan", "lock", "button", "sun", "person", "zone") };

        /// <summary>
        /// The two templates the client renders: a domain's entities ({{states.&lt;domain&gt; | list}}, each with an
        /// id, manufacturer and model) and the entity ids matching a pattern (selectattr('entity_id','match','...')).
        /// </summary>
        JToken template(string text)
        {
            var domain = Regex.Match(text, @"states\.(\w+)\s*\|\s*list");
            lock (_states)
            {
                if (domain.Success)
                    return new JArray(_states.Keys.Where(id => id.StartsWith(domain.Groups[1].Value + ".")).Select(id =>
                        new JObject { ["id"] = id, ["manufacturer"] = "", ["model"] = "" }));
                var match = Regex.Match(text, @"'match'\s*,\s*'([^']*)'");
                if (match.Success)
                    return new JArray(_states.Keys.Where(id => Regex.IsMatch(id, "^(?:" + match.Groups[1].Value + ")")));
            }
            return new JArray();
        }

        /// <summary>Carries out a service call on its entity and hands back the states it changed.</summary>
        JToken service(string domain, string name, JObject data)
        {
            lock (Calls) Calls.Add(domain + "/" + name + " " + data.ToString(Formatting.None));
            Console.WriteLine("service " + domain + "/" + name + " " + data.ToString(Formatting.None));
            var id = (string)data["entity_id"];
            JObject now;
            lock (_states) { if (id == null || !_states.ContainsKey(id)) return new JArray(); now = (JObject)_states[id].DeepClone(); }
            var state = (string)now["state"];
            var a = new JObject();
            switch (name)
            {
                case "turn_on":
                    state = "on";
                    foreach (var k in new[] { "brightness", "hs_color", "color_temp_kelvin", "percentage" }) if (data[k] != null) a[k] = data[k];
                    if (data["color_temp_kelvin"] != null) a["color_mode"] = "color_temp";
                    if (data["hs_color"] != null) a["color_mode"] = "hs";
                    break;
                case "turn_off": state = "off"; break;
                case "toggle": state = state == "on" ? "off" : "on"; break;
                case "set_percentage": a["percentage"] = data["percentage"]; state = (int)data["percentage"] == 0 ? "off" : "on"; break;
                case "oscillate": a["oscillating"] = data["oscillating"]; break;
                case "set_direction": a["direction"] = data["direction"]; break;
                case "open_cover": state = "open"; a["current_position"] = 100; break;
                case "close_cover": state = "closed"; a["current_position"] = 0; break;
                case "stop_cover": break;
                case "set_cover_position": a["current_position"] = data["position"]; state = (int)data["position"] == 0 ? "closed" : "open"; break;
                case "set_cover_tilt_position": a["current_tilt_position"] = data["tilt_position"]; break;
                case "lock": state = "locked"; break;
                case "unlock": state = "unlocked"; break;
                case "open": state = "open"; break;
                case "press": state = DateTime.UtcNow.ToString("o"); break;
                default: return new JArray();
            }
            return new JArray(SetState(id, state, a));
        }

        void serveSocket(WebSocket socket)
        {
            var authorized = false;
            try
            {
                sendTo(socket, new JObject { ["type"] = "auth_required", ["ha_version"] = "2024.6.0" }, -1);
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
                    var m = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    var type = (string)m["type"];
                    if (!authorized)
                    {
                        authorized = type == "auth" && (string)m["access_token"] == Token;
                        sendTo(socket, new JObject { ["type"] = authorized ? "auth_ok" : "auth_invalid", ["message"] = authorized ? null : "Invalid access token" }, -1);
                        if (!authorized) break;
                        continue;
                    }
                    var id = (int?)m["id"] ?? 0;
                    switch (type)
                    {
                        // The event_type asked for is ignored, so every subscriber gets
                        // state_changed events; Home Assistant sends only the type subscribed to,
                        // or all events when none is given.
                        case "subscribe_events": lock (_subscribed) _subscribed.Add(socket); sendTo(socket, result_(id, null), id); break;
                        case "config/device_registry/list": sendTo(socket, result_(id, devices()), id); break;
                        case "config/entity_registry/list": sendTo(socket, result_(id, entities()), id); break;
                        case "get_config": sendTo(socket, result_(id, config()), id); break;
                        case "get_states": lock (_states) sendTo(socket, result_(id, new JArray(_states.Values.Select(s => s.DeepClone()))), id); break;
                        // A fixed list with only switch services, unlike Home Assistant, which
                        // lists the services of every loaded domain.
                        case "get_services": sendTo(socket, result_(id, new JObject { ["switch"] = new JObject { ["turn_on"] = new JObject(), ["turn_off"] = new JObject(), ["toggle"] = new JObject() } }), id); break;
                        default: sendTo(socket, new JObject { ["id"] = id, ["type"] = "result", ["success"] = false, ["error"] = new JObject { ["code"] = "unknown_command", ["message"] = "Unknown command." } }, id); break;
                    }
                }
            }
            catch (Exception) { }
            lock (_subscribed) _subscribed.Remove(socket);
        }

        static JObject result_(int id, JToken result) => new JObject { ["id"] = id, ["type"] = "result", ["success"] = true, ["result"] = result };

        /// <summary>One registry device per entity, named after it.</summary>
        JArray devices()
        {
            lock (_states)
                return new JArray(_states.Values.Select(s => new JObject { ["id"] = "dev-" + s["entity_id"], ["manufacturer"] = "Home Assistant",
                    ["model"] = ((string)s["entity_id"]).Split('.')[0], ["name"] = s["attributes"]["friendly_name"], ["name_by_user"] = null,
                    ["config_entries"] = new JArray(), ["connections"] = new JArray(), ["identifiers"] = new JArray(), ["labels"] = new JArray() }));
        }

        JArray entities()
        {
            // Each listing gives every entry a new id; Home Assistant keeps a registry entry's id
            // from one call to the next.
            lock (_states)
                return new JArray(_states.Values.Select(s => new JObject { ["entity_id"] = s["entity_id"], ["device_id"] = "dev-" + s["entity_id"],
                    ["id"] = Guid.NewGuid().ToString("N"), ["name"] = null, ["original_name"] = s["attributes"]["friendly_name"],
                    ["platform"] = ((string)s["entity_id"]).Split('.')[0], ["config_entry_id"] = null, ["labels"] = new JArray() }));
        }

        /// <summary>Sends one message; id -1 marks a message no request asked for.</summary>
        static void sendTo(WebSocket socket, JObject message, int id)
        {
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
