// Stand-in for a Modern Forms smart fan with light: its local HTTP JSON API on 127.0.0.1 (`config-read`, `POST /mf`),
// with the fan, light and breeze state kept in memory (a fan switched on stays on and reports fanOn true).
// A version-3 fan (the default) answers GET config-read with 404 and POST config-read with its configuration, and has
// the breeze; an older one answers the GET. `Devices.exe ModernFormsFan [port]` serves it; tests start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class ModernFormsFan : JsonHttpDevice
    {
        readonly List<string> _received = new List<string>();

        public bool Version3 { get; set; } = true;
        public string DeviceName { get; set; } = "Patio Fan";
        public bool HasLight { get; set; } = true;

        /// <summary>The fan's dynamic state, as it answers every command.</summary>
        public JObject State { get; } = new JObject
        {
            ["clientId"] = "MF_000000000001", ["fanOn"] = false, ["fanSpeed"] = 3, ["fanDirection"] = "forward",
            ["lightOn"] = false, ["lightBrightness"] = 50, ["wind"] = false, ["windSpeed"] = 1
        };

        /// <summary>The commands posted to /mf so far, oldest first, as sent.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        ModernFormsFan(int port) : base(port) { }

        public static ModernFormsFan Start(int port = 0) { return new ModernFormsFan(port); }

        public static void Run(int port)
        {
            using (var fan = Start(port > 0 ? port : 8081))
            {
                Console.WriteLine("Modern Forms fan \"" + fan.DeviceName + "\" (version 3) on 127.0.0.1:" + fan.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JObject error(string message) { return new JObject { ["error"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            string body;
            using (var reader = new StreamReader(request.InputStream)) body = reader.ReadToEnd();
            if (path == "config-read" && request.HttpMethod == "GET" && !Version3)
                reply(context, 200, new JObject { ["T"] = "MF", ["N"] = DeviceName, ["FW"] = "01.03.0" });
            else if (path == "config-read" && request.HttpMethod == "POST" && Version3)
                reply(context, 200, new JObject { ["Name"] = DeviceName, ["Protocol"] = "3", ["Firmware Rev"] = "03.01.0" });
            else if (path == "mf" && request.HttpMethod == "POST")
                command(context, body);
            else
                reply(context, 404, error("Not found"));
        }

        void command(HttpListenerContext context, string body)
        {
            var json = JObject.Parse(body);
            if (json["queryStaticShadowData"] != null)
            {
                reply(context, 200, new JObject { ["clientId"] = State["clientId"], ["deviceName"] = DeviceName, ["fanType"] = "1818-56",
                    ["lightType"] = HasLight ? "F6TLED" : "", ["fanMotorType"] = "DC", ["firmwareVersion"] = Version3 ? "03.01.0" : "01.03.0" });
                return;
            }
            lock (State)
            {
                if (json["queryDynamicShadowData"] == null) lock (_received) _received.Add(body);
                foreach (var change in json.Properties())
                    if (State[change.Name] != null && change.Name != "clientId" && (Version3 || (change.Name != "wind" && change.Name != "windSpeed")))
                        State[change.Name] = change.Value;
                var answer = (JObject)State.DeepClone();
                if (!Version3) { answer.Remove("wind"); answer.Remove("windSpeed"); }
                reply(context, 200, answer);
            }
        }
    }
}
