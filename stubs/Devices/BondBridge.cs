// Stand-in for a Bond Bridge: its local HTTP API v2 on 127.0.0.1, checked against the Bond-Token header, with the
// devices behind it and their state kept in memory (a fireplace turned on stays on and reports power 1).
// `Devices.exe BondBridge [port]` serves it; tests start it in-process with BondBridge.Start(port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public partial class BondBridge : JsonHttpDevice
    {
        /// <summary>One device behind the bridge: what it is, the actions it takes, and its state.</summary>
        public class Device
        {
            public string Name;
            public string Type;
            public List<string> Actions;
            public Dictionary<string, int> State;
        }

        readonly List<string> _actions = new List<string>();

        public string Token { get; set; } = "b0nd5e1fd5t4nd1n";
        public Dictionary<string, Device> Devices { get; } = new Dictionary<string, Device>
        {
            ["fp01"] = new Device
            {
                Name = "Fireplace", Type = "FP",
                Actions = new List<string> { "TurnOn", "TurnOff", "SetFlame", "IncreaseFlame", "DecreaseFlame", "TurnFpFanOn",
                    "TurnFpFanOff", "SetFpFan", "TurnLightOn", "TurnLightOff" },
                State = new Dictionary<string, int> { ["power"] = 0, ["flame"] = 50, ["light"] = 0, ["fpfan_power"] = 0, ["fpfan_speed"] = 50 }
            },
            ["gx01"] = new Device
            {
                Name = "Heater", Type = "GX",
                Actions = new List<string> { "TurnOn", "TurnOff", "TogglePower" },
                State = new Dictionary<string, int> { ["power"] = 0 }
            },
            ["ms01"] = new Device
            {
                Name = "Shades", Type = "MS",
                Actions = new List<string> { "Open", "Close", "Hold" },
                State = new Dictionary<string, int> { ["open"] = 0 }
            }
        };

        /// <summary>The actions run so far, oldest first, as "device action body".</summary>
        public IList<string> Received { get { lock (_actions) return _actions.ToList(); } }

        BondBridge(int port) : base(port) { addPlatformDevices(); }

        public static BondBridge Start(int port = 0) { return new BondBridge(port); }

        public static void Run(int port)
        {
            using (var bridge = Start(port > 0 ? port : 8080))
            {
                bridge.StartBpup();
                Console.WriteLine("Bond Bridge on 127.0.0.1:" + bridge.Port + ", token " + bridge.Token + ", devices "
                    + string.Join(", ", bridge.Devices.Select(d => d.Key + " (" + d.Value.Name + ")")));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JObject error(string message) { return new JObject { ["_error_msg"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Headers["Bond-Token"] != Token)
            {
                reply(context, 401, new JObject { ["_error_msg"] = "You need a valid token to access this" });
                return;
            }
            // v2/devices/{id}[/state|/properties|/actions/{action}]
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (answerMore(context, path)) return;
            if (path.Length < 3 || path[0] != "v2" || path[1] != "devices")
            {
                reply(context, 404, new JObject { ["_error_msg"] = "Not found" });
                return;
            }
            Device device;
            lock (Devices)
            {
                if (!Devices.TryGetValue(path[2], out device))
                {
                    reply(context, 404, new JObject { ["_error_msg"] = "Device not found" });
                    return;
                }
                var what = path.Length > 3 ? path[3] : "";
                if (request.HttpMethod == "GET" && what == "")
                    reply(context, 200, new JObject { ["name"] = device.Name, ["type"] = device.Type, ["location"] = "",
                        ["actions"] = new JArray(device.Actions), ["_"] = "00000000" });
                else if (request.HttpMethod == "GET" && what == "state")
                    reply(context, 200, stateOf(device));
                else if (request.HttpMethod == "GET" && what == "properties")
                    reply(context, 200, propertiesOf(device));
                else if (request.HttpMethod == "PUT" && what == "actions" && path.Length == 5)
                    act(context, path[2], device, path[4]);
                else
                    reply(context, 404, new JObject { ["_error_msg"] = "Not found" });
            }
        }

        void act(HttpListenerContext context, string id, Device device, string action)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
            lock (_actions) _actions.Add(id + " " + action + " " + body);
            if (!device.Actions.Contains(action))
            {
                reply(context, 400, new JObject { ["_error_msg"] = "Action " + action + " is not supported by this device" });
                return;
            }
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            var argument = json["argument"] is JValue ? (int)json["argument"] : 0;
            var state = device.State;
            switch (action)
            {
                case "Open": state["open"] = 1; break;
                case "Close": state["open"] = 0; break;
                case "TurnOn": state["power"] = 1; break;
                case "TurnOff": state["power"] = 0; break;
                case "TogglePower": state["power"] = 1 - state["power"]; break;
                case "TurnLightOn": state["light"] = 1; break;
                case "TurnLightOff": state["light"] = 0; break;
                case "TurnFpFanOn": state["fpfan_power"] = 1; break;
                case "TurnFpFanOff": state["fpfan_power"] = 0; break;
                case "SetFpFan": state["fpfan_speed"] = argument; state["fpfan_power"] = 1; break;
                case "SetFlame": state["flame"] = argument; break;
                case "IncreaseFlame": state["flame"] = Math.Min(100, state["flame"] + argument); break;
                case "DecreaseFlame": state["flame"] = Math.Max(1, state["flame"] - argument); break;
                default: actMore(action, json["argument"], state); break;
            }
            push("devices/" + id + "/state", device);
            reply(context, 200, new JObject());
        }
    }
}
