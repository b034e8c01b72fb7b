// Stand-in for a Dataprobe iBoot-PDU8 (015): its REST services on 127.0.0.1 (`services/auth`, `services/retrieve`,
// `services/control`, JSON POSTs), one token for every user once logged in, eight outlets whose names and on/off states
// are kept in memory (an outlet switched on stays on and reports "on").
// `Devices.exe IBootPDU8 [port]` serves it; tests start it in-process with IBootPDU8.Start(port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class IBootPDU8 : JsonHttpDevice
    {
        public string Username { get; set; } = "admin";
        public string Password { get; set; } = "admin";
        public string Token { get; } = Guid.NewGuid().ToString("N");

        /// <summary>Outlets 1..8: name and whether it is on.</summary>
        public string[] Names { get; } = { "Router", "Modem", "NAS", "Switch", "Outlet 5", "Outlet 6", "Outlet 7", "Outlet 8" };
        public bool[] On { get; } = { true, true, false, false, false, false, false, false };

        /// <summary>The services called so far, oldest first ("auth", "retrieve", "control on 3").</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }
        readonly List<string> _received = new List<string>();

        IBootPDU8(int port) : base(port) { }

        public static IBootPDU8 Start(int port = 0) { return new IBootPDU8(port); }

        public static void Run(int port)
        {
            using (var pdu = Start(port > 0 ? port : 8081))
            {
                Console.WriteLine("iBoot-PDU8 on 127.0.0.1:" + pdu.Port + ", user " + pdu.Username + "/" + pdu.Password + ", outlets "
                    + string.Join(", ", pdu.Names.Select((n, i) => (i + 1) + " " + n + (pdu.On[i] ? " (on)" : ""))));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JObject error(string message) { return new JObject { ["success"] = "false", ["message"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (context.Request.HttpMethod != "POST" || path.Length != 2 || path[0] != "services")
            {
                reply(context, 404, error("not found"));
                return;
            }
            string text;
            using (var reader = new StreamReader(context.Request.InputStream)) text = reader.ReadToEnd();
            var body = string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
            lock (_received) _received.Add(path[1] + (path[1] == "control" ? " " + body["command"] + " " + string.Join(",", body["outlets"] ?? new JArray()) : ""));
            if (path[1] == "auth")
            {
                // A wrong login is answered with success false and no token.
                if ((string)body["username"] == Username && (string)body["password"] == Password)
                    reply(context, 200, new JObject { ["success"] = "true", ["message"] = "login success", ["token"] = Token });
                else
                    reply(context, 200, error("login failed"));
                return;
            }
            if ((string)body["token"] != Token)
            {
                reply(context, 401, error("invalid token"));
                return;
            }
            lock (On)
            {
                if (path[1] == "retrieve") retrieve(context, body);
                else if (path[1] == "control") control(context, body);
                else reply(context, 404, error("not found"));
            }
        }

        void retrieve(HttpListenerContext context, JObject body)
        {
            var answer = new JObject { ["success"] = "true", ["message"] = "success!" };
            var states = new JObject();
            foreach (var n in body["outlets"] ?? new JArray())
            {
                var i = outlet((string)n);
                if (i >= 0) states[(i + 1).ToString()] = On[i] ? "on" : "off";
            }
            answer["outlets"] = states;
            if ((body["names"] ?? new JArray()).Any(n => (string)n == "outlets"))
            {
                var names = new JObject();
                for (var i = 0; i < Names.Length; i++) names["name" + (i + 1)] = Names[i];
                answer["names"] = new JObject { ["outlets"] = names };
            }
            reply(context, 200, answer);
        }

        /// <summary>
        /// A cycle leaves the outlet on at once, with no off period that a later retrieve could
        /// see, whereas a real iBoot-PDU8 holds the outlet off for its cycle delay before switching
        /// it back on.
        /// </summary>
        void control(HttpListenerContext context, JObject body)
        {
            var command = (string)body["command"];
            var outlets = (body["outlets"] ?? new JArray()).Select(n => outlet((string)n)).ToList();
            if ((string)body["control"] != "outlet" || outlets.Count == 0 || outlets.Any(i => i < 0)
                || (command != "on" && command != "off" && command != "cycle"))
            {
                reply(context, 400, error("invalid control"));
                return;
            }
            // A cycle switches the outlet off and back on.
            foreach (var i in outlets) On[i] = command != "off";
            reply(context, 200, new JObject { ["success"] = "true", ["message"] = "success!" });
        }

        int outlet(string number)
        {
            int n;
            return int.TryParse(number, out n) && n >= 1 && n <= Names.Length ? n - 1 : -1;
        }
    }
}
