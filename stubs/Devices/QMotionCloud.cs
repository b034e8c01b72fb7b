// Stand-in for the QMotion shade cloud (used by 027_SOLNOTEC): its REST API with JSON, over HTTP on 127.0.0.1. It holds
// one account with a QzHub3 gateway, its shades and a group. An integration code is exchanged once for a token, within
// ten minutes of being issued; every other call needs that token as its Authorization header. Lift percentages are
// kept per shade (0 = open, 100 = closed); a shade moves at once, so a stop leaves it where it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class QMotionCloud : JsonHttpDevice
    {
        public const string GatewayId = "qzhub3-0001";
        static readonly TimeSpan codeLifetime = TimeSpan.FromMinutes(10);

        class Shade { public string Id, Name, Type; public int Lift; }
        class Group { public string Id, Name; public List<string> Devices; }

        readonly Dictionary<string, DateTime> _codes = new Dictionary<string, DateTime>();
        readonly HashSet<string> _usedCodes = new HashSet<string>();
        readonly HashSet<string> _tokens = new HashSet<string>();
        readonly List<Shade> _devices = new List<Shade>
        {
            new Shade { Id = GatewayId, Name = "QzHub3", Type = "gateway" },
            new Shade { Id = "shade-0001", Name = "Living Room", Type = "shade" },
            new Shade { Id = "shade-0002", Name = "Bedroom", Type = "shade", Lift = 100 },
        };
        readonly List<Group> _groups = new List<Group>
        {
            new Group { Id = "group-0001", Name = "All Shades", Devices = new List<string> { "shade-0001", "shade-0002" } },
        };

        /// <summary>Serves on 127.0.0.1 (port 8095 unless given) until killed; prints a fresh and an expired code.</summary>
        public static void Run(int port)
        {
            using (var cloud = Start(port == 0 ? 8095 : port))
            {
                Console.WriteLine("QMotion cloud on " + cloud.Url + ", gateway id " + GatewayId);
                Console.WriteLine("integration code " + cloud.IssueCode() + " (fresh), " + cloud.IssueCode(DateTime.UtcNow - codeLifetime - codeLifetime) + " (expired)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static QMotionCloud Start(int port)
        {
            return new QMotionCloud(port);
        }

        QMotionCloud(int port) : base(port) { }

        /// <summary>Issues an integration code, as the QMotion app does, at the time given (now by default).</summary>
        public string IssueCode(DateTime? issuedUtc = null)
        {
            var code = new Random().Next(100000, 999999).ToString();
            lock (this) _codes[code] = issuedUtc ?? DateTime.UtcNow;
            return code;
        }

        /// <summary>A shade's lift percentage now.</summary>
        public int Lift(string id)
        {
            lock (this) return _devices.First(d => d.Id == id).Lift;
        }

        protected override JObject error(string message) { return new JObject { ["message"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            lock (this)
            {
                if (request.HttpMethod == "PATCH" && path.Length == 2 && path[0] == "codes")
                {
                    exchange(context, path[1]);
                    return;
                }
                if (!_tokens.Contains(request.Headers["Authorization"] ?? ""))
                {
                    reply(context, 401, new JObject { ["message"] = "Authorization has been denied for this request." });
                    return;
                }
                if (request.HttpMethod == "GET" && path.Length == 1 && path[0] == "devices")
                    reply(context, 200, devices(request.QueryString["gatewayId"], request.QueryString["includeMetrics"] == "true"));
                else if (request.HttpMethod == "GET" && path.Length == 1 && path[0] == "groups")
                    reply(context, 200, new JArray(_groups.Where(g => GatewayId == request.QueryString["gatewayId"])
                        .Select(g => new JObject { ["id"] = g.Id, ["name"] = g.Name, ["gatewayId"] = GatewayId, ["devices"] = new JArray(g.Devices), ["level"] = level(g) })));
                else if (request.HttpMethod == "GET" && path.Length == 2 && path[0] == "metrics")
                    metrics(context, path[1]);
                else if (request.HttpMethod == "POST" && path.Length == 4 && path[0] == "command" && (path[1] == "single" || path[1] == "group"))
                    command(context, path[1] == "group", path[2], path[3], body);
                else
                    reply(context, 404, new JObject { ["message"] = "No such resource" });
            }
        }

        void exchange(HttpListenerContext context, string code)
        {
            DateTime issued;
            if (!_codes.TryGetValue(code, out issued))
                reply(context, 404, new JObject { ["message"] = "Integration code not found" });
            else if (_usedCodes.Contains(code))
                reply(context, 403, new JObject { ["message"] = "Integration code already used" });
            else if (DateTime.UtcNow - issued > codeLifetime)
                reply(context, 401, new JObject { ["message"] = "Integration code expired" });
            else
            {
                _usedCodes.Add(code);
                var token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                reply(context, 200, new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["token"] = token, ["userId"] = "user-0001",
                    ["name"] = "Example Integrations", ["version"] = "1.0", ["description"] = "Crestron Home" });
            }
        }

        JArray devices(string gatewayId, bool includeMetrics)
        {
            // The gateway lists itself and every device behind it; an unknown or empty id lists nothing.
            return new JArray(_devices.Where(d => gatewayId == GatewayId).Select(d =>
            {
                var o = new JObject { ["id"] = d.Id, ["name"] = d.Name, ["deviceType"] = d.Type, ["gatewayId"] = GatewayId };
                if (includeMetrics && d.Type == "shade") o["metrics"] = new JObject { ["curPosLiftPercentage"] = d.Lift.ToString() };
                return o;
            }));
        }

        int level(Group group)
        {
            var members = _devices.Where(d => group.Devices.Contains(d.Id)).ToList();
            return members.Count == 0 ? 0 : (int)Math.Round(members.Average(d => d.Lift));
        }

        void metrics(HttpListenerContext context, string id)
        {
            var shade = _devices.FirstOrDefault(d => d.Id == id && d.Type == "shade");
            var group = _groups.FirstOrDefault(g => g.Id == id);
            if (shade == null && group == null)
            {
                reply(context, 404, new JObject { ["message"] = "Unknown device " + id });
                return;
            }
            var lift = shade != null ? shade.Lift : level(group);
            reply(context, 200, new JArray(new JObject { ["name"] = "curPosLiftPercentage", ["date"] = DateTime.UtcNow, ["value"] = lift.ToString() }));
        }

        void command(HttpListenerContext context, bool isGroup, string id, string name, string body)
        {
            var group = isGroup ? _groups.FirstOrDefault(g => g.Id == id) : null;
            var shades = isGroup ? (group == null ? new List<Shade>() : _devices.Where(d => group.Devices.Contains(d.Id)).ToList())
                                 : _devices.Where(d => d.Id == id && d.Type == "shade").ToList();
            if (shades.Count == 0 || (name != "liftPercentage" && name != "stopShutterMove"))
            {
                reply(context, 404, new JObject { ["message"] = "Unknown " + (isGroup ? "group " : "device ") + id + " or command " + name });
                return;
            }
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            if (name == "liftPercentage")
            {
                var percentage = (int?)json["percentage"];
                if (percentage == null || percentage < 0 || percentage > 100)
                {
                    reply(context, 400, new JObject { ["message"] = "percentage must be 0 to 100" });
                    return;
                }
                foreach (var shade in shades) shade.Lift = percentage.Value;
            }
            reply(context, 200, new JObject { ["clientId"] = json["clientId"] ?? 0, ["commandId"] = json["commandId"] ?? 0 });
        }
    }
}
