// Stand-in for the Flo by Belratia water shut-off cloud (used by 023_SOLNOTEC; its login and device hosts are one
// listener here): its REST API with JSON, over HTTP on 127.0.0.1 under /api/. It holds one account with one location
// and one valve. A login gives a token that every v2 call needs as its `authorization` header. A valve sent a new
// target answers while still moving (lastKnown is the old position) and has reached it by the next read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class FloCloud : JsonHttpDevice
    {
        public const string Username = "owner@example.com";
        public const string Password = "fl0-5tand-1n";
        public const string UserId = "user-0001";
        public const string LocationId = "location-0001";
        public const string DeviceId = "device-0001";
        public const string Mac = "A1:B2:C3:D4:E5:F6";

        readonly HashSet<string> _tokens = new HashSet<string>();
        string _target = "open", _lastKnown = "open", _mode = "home";
        double _psi = 68.5;
        int _tempF = 61;

        /// <summary>Serves on 127.0.0.1 (port 8096 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var cloud = Start(port == 0 ? 8096 : port))
            {
                Console.WriteLine("Flo cloud on " + cloud.Url + "api/, login " + Username + " / " + Password + ", valve MAC " + Mac);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static FloCloud Start(int port)
        {
            return new FloCloud(port);
        }

        FloCloud(int port) : base(port) { }

        /// <summary>The valve's position now ("open" or "closed"), as it last reported it.</summary>
        public string Valve { get { lock (this) return _lastKnown; } }

        /// <summary>The location's mode now ("home", "away" or "sleep").</summary>
        public string Mode { get { lock (this) return _mode; } }

        /// <summary>Sets the valve as if turned by hand, and the readings it reports.</summary>
        public void SetValve(string position, double psi, int tempF)
        {
            lock (this) { _target = _lastKnown = position; _psi = psi; _tempF = tempF; }
        }

        /// <summary>Ends every session, as when the tokens expire: the next v2 call answers 401.</summary>
        public void ExpireTokens()
        {
            lock (this) _tokens.Clear();
        }

        protected override JObject error(string message) { return new JObject { ["status"] = 500, ["message"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            var route = request.HttpMethod + " " + string.Join("/", path.Skip(1).Take(2));
            lock (this)
            {
                if (path.Length < 3 || path[0] != "api")
                    reply(context, 404, new JObject { ["status"] = 404, ["message"] = "Not found" });
                else if (route == "POST v1/users" && path.Length == 4 && path[3] == "auth")
                    login(context, json);
                else if (!_tokens.Contains(request.Headers["authorization"] ?? ""))
                    reply(context, 401, new JObject { ["status"] = 401, ["message"] = "Invalid token" });
                else if (route == "GET v2/users" && path.Length == 4 && path[3] == UserId)
                    reply(context, 200, new JObject { ["id"] = UserId, ["email"] = Username, ["isActive"] = true,
                        ["locations"] = new JArray(location()) });
                else if (route == "GET v2/locations" && path.Length == 4 && path[3] == LocationId)
                    reply(context, 200, location());
                else if (route == "POST v2/locations" && path.Length == 5 && path[3] == LocationId && path[4] == "systemMode")
                    setMode(context, (string)json["target"]);
                else if (route == "GET v2/devices" && path.Length == 4 && path[3] == DeviceId)
                    reply(context, 200, device());
                else if (route == "POST v2/devices" && path.Length == 4 && path[3] == DeviceId)
                    setValve(context, (string)json["valve"]?["target"]);
                else
                    reply(context, 404, new JObject { ["status"] = 404, ["message"] = "Not found" });
            }
        }

        void login(HttpListenerContext context, JObject json)
        {
            if ((string)json["username"] != Username || (string)json["password"] != Password)
            {
                reply(context, 400, new JObject { ["status"] = 400, ["message"] = "Invalid username or password" });
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            var now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            reply(context, 200, new JObject { ["token"] = token, ["tokenExpiration"] = 86400, ["timeNow"] = now,
                ["tokenPayload"] = new JObject { ["user"] = new JObject { ["user_id"] = UserId, ["email"] = Username }, ["timestamp"] = now } });
        }

        JObject location()
        {
            return new JObject { ["id"] = LocationId, ["nickname"] = "Home",
                ["systemMode"] = new JObject { ["target"] = _mode, ["lastKnown"] = _mode, ["isLocked"] = false },
                ["devices"] = new JArray(new JObject { ["id"] = DeviceId, ["macAddress"] = Mac.Replace(":", "").ToLower() }) };
        }

        JObject device()
        {
            return new JObject { ["id"] = DeviceId, ["macAddress"] = Mac.Replace(":", "").ToLower(), ["nickname"] = "Main Shut-off",
                ["isConnected"] = true, ["deviceModel"] = "flo",
                ["systemMode"] = new JObject { ["target"] = _mode, ["lastKnown"] = _mode },
                ["valve"] = new JObject { ["target"] = _target, ["lastKnown"] = _lastKnown },
                ["telemetry"] = new JObject { ["current"] = new JObject { ["gpm"] = 0, ["psi"] = _psi, ["tempF"] = _tempF, ["updated"] = DateTime.UtcNow } },
                ["location"] = new JObject { ["id"] = LocationId } };
        }

        void setValve(HttpListenerContext context, string target)
        {
            if (target != "open" && target != "closed")
            {
                reply(context, 400, new JObject { ["status"] = 400, ["message"] = "valve.target must be open or closed" });
                return;
            }
            _target = target;
            reply(context, 200, device());
            _lastKnown = target;
        }

        void setMode(HttpListenerContext context, string target)
        {
            if (target != "home" && target != "away" && target != "sleep")
            {
                reply(context, 400, new JObject { ["status"] = 400, ["message"] = "target must be home, away or sleep" });
                return;
            }
            _mode = target;
            reply(context, 200, device());
        }
    }
}
