// Stand-in for a Pharos lighting controller (LPC): its scenes, timelines, triggers and groups, kept in memory with
// their state (a scene started stays started until released). It serves the controller's older local REST API under
// /api/ (025), with no login: GET system, controller, group, scene, timeline, trigger; POST scene, timeline, trigger,
// release_all. It also serves the newer REST API under /pharos/api/v1/ over the same data (037; PharosControllerV1.cs).
// `Devices.exe PharosController [port]` serves it; tests start it in-process with PharosController.Start().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public partial class PharosController : JsonHttpDevice
    {
        /// <summary>One scene, timeline, trigger or group: its number, name and state.</summary>
        public class Item
        {
            public int Num;
            public string Name;
            public string State;
            public int Fired;
        }

        readonly List<string> _received = new List<string>();

        public string ControllerName { get; set; } = "LPC 1";
        public List<Item> Scenes { get; } = new List<Item>
        {
            new Item { Num = 1, Name = "Warm White", State = "released" }, new Item { Num = 2, Name = "Dinner", State = "released" },
            new Item { Num = 3, Name = "Party", State = "released" }
        };
        public List<Item> Timelines { get; } = new List<Item>
        {
            new Item { Num = 1, Name = "Sunset Fade", State = "none" }, new Item { Num = 2, Name = "Colour Chase", State = "none" }
        };
        public List<Item> Triggers { get; } = new List<Item> { new Item { Num = 1, Name = "Doorbell" }, new Item { Num = 2, Name = "Alarm" } };
        public List<Item> Groups { get; } = new List<Item> { new Item { Num = 1, Name = "Facade" } };

        /// <summary>The POSTs so far, oldest first, as "path body".</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        PharosController(int port) : base(port) { }

        public static PharosController Start(int port = 0) { return new PharosController(port); }

        public static void Run(int port)
        {
            using (var controller = Start(port > 0 ? port : 8082))
            {
                Console.WriteLine("Pharos controller \"" + controller.ControllerName + "\" on 127.0.0.1:" + controller.Port + ", scenes "
                    + string.Join(", ", controller.Scenes.Select(s => s.Name)) + "; timelines " + string.Join(", ", controller.Timelines.Select(t => t.Name))
                    + "; triggers " + string.Join(", ", controller.Triggers.Select(t => t.Name)));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JObject error(string message) { return new JObject { ["error"] = message }; }

        static JArray list(IEnumerable<Item> items, Func<Item, JObject> row) { return new JArray(items.Select(row)); }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            if (path.StartsWith(V1))
            {
                lock (Scenes) v1(context, path.Substring(V1.Length));
                return;
            }
            if (!path.StartsWith("api/"))
            {
                reply(context, 404, error("Not found"));
                return;
            }
            path = path.Substring(4);
            lock (Scenes)
            {
                if (request.HttpMethod == "GET") get(context, path);
                else if (request.HttpMethod == "POST") post(context, path);
                else reply(context, 405, error("Method not allowed"));
            }
        }

        void get(HttpListenerContext context, string path)
        {
            switch (path)
            {
                case "system":
                    reply(context, 200, new JObject { ["hardware_type"] = "LPC_X", ["channel_capacity"] = 512, ["serial_number"] = "000001",
                        ["firmware_version"] = "2.9.0", ["ip_address"] = "127.0.0.1" });
                    break;
                case "controller":
                    reply(context, 200, new JObject { ["controllers"] = new JArray(new JObject { ["num"] = 1, ["type"] = "LPC_X",
                        ["name"] = ControllerName, ["serial"] = "000001", ["ip_address"] = "127.0.0.1", ["online"] = true, ["is_network_primary"] = true }) });
                    break;
                case "group":
                    reply(context, 200, new JObject { ["groups"] = list(Groups, g => new JObject { ["num"] = g.Num, ["name"] = g.Name, ["level"] = 100 }) });
                    break;
                case "scene":
                    reply(context, 200, new JObject { ["scenes"] = list(Scenes, s => new JObject { ["num"] = s.Num, ["name"] = s.Name,
                        ["state"] = s.State, ["onstage"] = s.State == "started" }) });
                    break;
                case "timeline":
                    reply(context, 200, new JObject { ["timelines"] = list(Timelines, t => new JObject { ["num"] = t.Num, ["name"] = t.Name,
                        ["state"] = t.State, ["onstage"] = t.State == "running" || t.State == "paused" }) });
                    break;
                case "trigger":
                    reply(context, 200, new JObject { ["triggers"] = list(Triggers, t => new JObject { ["type"] = "Touch", ["num"] = t.Num,
                        ["name"] = t.Name }) });
                    break;
                default:
                    reply(context, 404, error("Not found"));
                    break;
            }
        }

        static readonly Dictionary<string, string> _timelineStates = new Dictionary<string, string>
        {
            ["start"] = "running", ["release"] = "released", ["pause"] = "paused", ["resume"] = "running"
        };

        void post(HttpListenerContext context, string path)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
            lock (_received) _received.Add(path + " " + body);
            post(context, path, JObject.Parse(body));
        }

        void post(HttpListenerContext context, string path, JObject json)
        {
            var action = (string)json["action"];
            var num = json["num"] != null && json["num"].Type == JTokenType.Integer ? (int)json["num"] : -1;
            Item item;
            switch (path)
            {
                case "scene":
                    item = Scenes.FirstOrDefault(s => s.Num == num);
                    if (item == null || (action != "start" && action != "release")) break;
                    item.State = action == "start" ? "started" : "released";
                    reply(context, 200, new JObject());
                    return;
                case "timeline":
                    item = Timelines.FirstOrDefault(t => t.Num == num);
                    if (item == null || action == null || !_timelineStates.ContainsKey(action)) break;
                    item.State = _timelineStates[action];
                    reply(context, 200, new JObject());
                    return;
                case "trigger":
                    item = Triggers.FirstOrDefault(t => t.Num == num);
                    if (item == null) break;
                    item.Fired++;
                    reply(context, 200, new JObject());
                    return;
                case "release_all":
                    if (action != "release") break;
                    foreach (var s in Scenes) s.State = "released";
                    foreach (var t in Timelines) t.State = "released";
                    reply(context, 200, new JObject());
                    return;
                default:
                    reply(context, 404, error("Not found"));
                    return;
            }
            reply(context, 400, error("Bad request"));
        }
    }
}
