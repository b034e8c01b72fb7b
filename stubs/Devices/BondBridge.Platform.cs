// Stand-in for a Bond Bridge, what a bridge-wide client (003's platform) asks besides one device: the device and group
// lists (/v2/devices, /v2/groups), the groups themselves (a group's action runs on each member, its state is its first
// member's), each device's properties, the fan, light and shade actions, and BPUP, the bridge's push of state changes
// over UDP 30007: a client's keep-alive datagram subscribes it, the bridge answers with its id and pushes
// {"B":id,"t":"devices/<id>/state","b":{...}} after every change. BPUP runs once StartBpup is called (the command line
// does, tests that need it do), so bridges started side by side for HTTP alone don't contend for the port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public partial class BondBridge
    {
        /// <summary>A group: its name, the devices in it and the actions it takes.</summary>
        public class Group
        {
            public string Name;
            public List<string> Members;
            public List<string> Actions;
        }

        public const int BpupPort = 30007;
        public string BondId { get; set; } = "ZZBL12345";

        /// <summary>Devices in the shape a whole-bridge client reads them (eight-character ids), beside the short-id ones.</summary>
        void addPlatformDevices()
        {
            foreach (var d in platformDevices) Devices[d.Key] = d.Value;
        }

        static Dictionary<string, Device> platformDevices => new Dictionary<string, Device>
        {
            ["cf000001"] = new Device
            {
                Name = "Ceiling Fan", Type = "CF",
                Actions = new List<string> { "TurnOn", "TurnOff", "TogglePower", "SetSpeed", "SetDirection", "ToggleDirection", "BreezeOn",
                    "BreezeOff", "SetBreeze", "TurnLightOn", "TurnLightOff", "ToggleLight", "SetBrightness" },
                State = new Dictionary<string, int> { ["power"] = 0, ["speed"] = 1, ["direction"] = 1, ["light"] = 0, ["brightness"] = 50,
                    ["breeze_mode"] = 0, ["breeze_mean"] = 50, ["breeze_var"] = 50 }
            },
            ["lt000001"] = new Device
            {
                Name = "Lamp", Type = "LT",
                Actions = new List<string> { "TurnLightOn", "TurnLightOff", "ToggleLight", "SetBrightness", "SetColorTemp",
                    "StartIncreasingBrightness", "StartDecreasingBrightness", "Stop" },
                State = new Dictionary<string, int> { ["light"] = 0, ["brightness"] = 100, ["color_temp"] = 3000 }
            },
            ["ss000001"] = new Device
            {
                Name = "Switch", Type = "SS",
                Actions = new List<string> { "TurnOn", "TurnOff", "TogglePower" },
                State = new Dictionary<string, int> { ["power"] = 0 }
            },
            ["fp000001"] = new Device
            {
                Name = "Hearth", Type = "FP",
                Actions = new List<string> { "TurnOn", "TurnOff", "TogglePower", "SetFlame", "IncreaseFlame", "DecreaseFlame", "TurnFpFanOn",
                    "TurnFpFanOff", "SetFpFan", "TurnLightOn", "TurnLightOff", "SetBrightness" },
                State = new Dictionary<string, int> { ["power"] = 0, ["flame"] = 50, ["fpfan_power"] = 0, ["fpfan_speed"] = 50, ["light"] = 0,
                    ["brightness"] = 100 }
            },
            ["ms000001"] = new Device
            {
                Name = "Blind", Type = "MS",
                Actions = new List<string> { "Open", "Close", "Hold", "ToggleOpen", "Preset", "SetPosition", "SetTiltPosition" },
                State = new Dictionary<string, int> { ["open"] = 0, ["position"] = 100, ["tilt_position"] = 0 }
            },
            ["cf000002"] = new Device
            {
                Name = "Patio Fan", Type = "CF",
                Actions = new List<string> { "TurnOn", "TurnOff", "SetSpeed" },
                State = new Dictionary<string, int> { ["power"] = 0, ["speed"] = 1 }
            }
        };

        /// <summary>Each device's properties (limits); a device not named has none.</summary>
        public Dictionary<string, Dictionary<string, int>> Properties { get; } = new Dictionary<string, Dictionary<string, int>>
        {
            ["cf000001"] = new Dictionary<string, int> { ["max_speed"] = 6 },
            ["cf000002"] = new Dictionary<string, int> { ["max_speed"] = 3 },
            ["lt000001"] = new Dictionary<string, int> { ["min_color_temp"] = 2000, ["max_color_temp"] = 6500 },
            ["fp000001"] = new Dictionary<string, int> { ["max_flame"] = 100, ["max_fpfan_speed"] = 100 },
            ["ms000001"] = new Dictionary<string, int> { ["min_tilt"] = 0, ["max_tilt"] = 90 }
        };

        public Dictionary<string, Group> Groups { get; } = new Dictionary<string, Group>
        {
            ["gf000001"] = new Group { Name = "All Fans", Members = new List<string> { "cf000001", "cf000002" },
                Actions = new List<string> { "TurnOn", "TurnOff", "SetSpeed" } }
        };

        UdpClient _bpup;
        readonly List<IPEndPoint> _subscribers = new List<IPEndPoint>();

        /// <summary>The datagrams the bridge got on its BPUP port, oldest first.</summary>
        public IList<string> KeepAlives { get; } = new List<string>();

        /// <summary>Listens for BPUP keep-alives on 127.0.0.1:30007.</summary>
        public void StartBpup()
        {
            _bpup = new UdpClient(new IPEndPoint(IPAddress.Loopback, BpupPort));
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] data;
                    try { data = _bpup.Receive(ref from); }
                    catch (Exception) { return; }
                    lock (KeepAlives) KeepAlives.Add(Encoding.UTF8.GetString(data));
                    // Subscribers are kept until the bridge is disposed. A real bridge stops
                    // pushing to a client that no longer sends keep-alives.
                    lock (_subscribers) if (!_subscribers.Contains(from)) _subscribers.Add(from);
                    send(from, new JObject { ["B"] = BondId, ["d"] = 0, ["v"] = "v3.0.0-stand-in" });
                }
            }) { IsBackground = true }.Start();
        }

        public new void Dispose()
        {
            try { _bpup?.Close(); } catch (Exception) { }
            base.Dispose();
        }

        void send(IPEndPoint to, JObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None) + "\n");
            try { _bpup?.Send(bytes, bytes.Length, to); } catch (Exception) { }
        }

        /// <summary>Pushes a device's (or group's) state to every subscribed client.</summary>
        void push(string topic, Device device)
        {
            if (_bpup == null) return;
            var message = new JObject { ["B"] = BondId, ["t"] = topic, ["i"] = "0001", ["f"] = 63, ["s"] = 200, ["m"] = 0, ["b"] = stateOf(device) };
            lock (_subscribers) foreach (var s in _subscribers) send(s, message);
        }

        /// <summary>A device's state as the bridge shows it: the fan's breeze is one [mode, mean, variability] value.</summary>
        static JObject stateOf(Device device)
        {
            var json = new JObject();
            foreach (var kv in device.State.Where(kv => !kv.Key.StartsWith("breeze_"))) json[kv.Key] = kv.Value;
            if (device.State.ContainsKey("breeze_mode"))
                json["breeze"] = new JArray(device.State["breeze_mode"], device.State["breeze_mean"], device.State["breeze_var"]);
            return json;
        }

        JObject propertiesOf(Device device)
        {
            var id = Devices.FirstOrDefault(d => d.Value == device).Key;
            var json = new JObject { ["_"] = "00000000" };
            if (id != null && Properties.TryGetValue(id, out var p)) foreach (var kv in p) json[kv.Key] = kv.Value;
            return json;
        }

        /// <summary>The fan, light and shade actions: the state they leave.</summary>
        static void actMore(string action, JToken argument, Dictionary<string, int> state)
        {
            var value = argument is JValue ? (int)argument : 0;
            switch (action)
            {
                case "SetSpeed": state["speed"] = value; state["power"] = 1; if (state.ContainsKey("breeze_mode")) state["breeze_mode"] = 0; break;
                case "SetDirection": state["direction"] = value; break;
                case "ToggleDirection": state["direction"] = -state["direction"]; break;
                case "BreezeOn": state["breeze_mode"] = 1; state["power"] = 1; break;
                case "BreezeOff": state["breeze_mode"] = 0; break;
                case "SetBreeze":
                    var b = (JArray)argument;
                    state["breeze_mode"] = (int)b[0]; state["breeze_mean"] = (int)b[1]; state["breeze_var"] = (int)b[2]; state["power"] = 1;
                    break;
                case "ToggleLight": state["light"] = 1 - state["light"]; break;
                case "SetBrightness": state["brightness"] = value; state["light"] = 1; break;
                case "SetColorTemp": state["color_temp"] = value; break;
                case "Hold": case "Stop": case "StartIncreasingBrightness": case "StartDecreasingBrightness": break;
                case "ToggleOpen": state["open"] = 1 - state["open"]; break;
                case "Preset": state["open"] = 1; state["position"] = 50; break;
                case "SetPosition": state["position"] = value; state["open"] = value < 100 ? 1 : 0; break;
                case "SetTiltPosition": state["tilt_position"] = value; break;
            }
        }

        /// <summary>The lists and the groups; false for a device's own paths, which answer() serves.</summary>
        bool answerMore(HttpListenerContext context, string[] path)
        {
            if (path.Length < 2 || path[0] != "v2") return false;
            var get = context.Request.HttpMethod == "GET";
            if (path.Length == 2 && get && (path[1] == "devices" || path[1] == "groups"))
            {
                // The "_" hash is fixed here for the list and for each entry, so it stays the same
                // when devices or groups are added. A real bridge's hash changes with the content
                // it covers.
                var list = new JObject { ["_"] = "7fc1e84b" };
                lock (Devices)
                    foreach (var id in path[1] == "devices" ? Devices.Keys.ToList() : Groups.Keys.ToList()) list[id] = new JObject { ["_"] = "00000000" };
                reply(context, 200, list);
                return true;
            }
            if (path[1] != "groups" || path.Length < 3) return false;
            Group group;
            lock (Devices)
            {
                if (!Groups.TryGetValue(path[2], out group))
                {
                    reply(context, 404, new JObject { ["_error_msg"] = "Group not found" });
                    return true;
                }
                var members = group.Members.Where(Devices.ContainsKey).Select(m => Devices[m]).ToList();
                var what = path.Length > 3 ? path[3] : "";
                if (get && what == "")
                    reply(context, 200, new JObject { ["name"] = group.Name, ["devices"] = new JArray(group.Members),
                        ["types"] = new JArray(members.Select(m => m.Type).Distinct()), ["actions"] = new JArray(group.Actions) });
                else if (get && what == "state")
                    reply(context, 200, members.Count > 0 ? stateOf(members[0]) : new JObject());
                else if (get && what == "properties")
                    reply(context, 200, new JObject());
                else if (context.Request.HttpMethod == "PUT" && what == "actions" && path.Length == 5)
                {
                    string body;
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                    lock (_actions) _actions.Add(path[2] + " " + path[4] + " " + body);
                    if (!group.Actions.Contains(path[4]))
                    {
                        reply(context, 400, new JObject { ["_error_msg"] = "Action " + path[4] + " is not supported by this group" });
                        return true;
                    }
                    var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                    foreach (var m in members)
                    {
                        var argument = json["argument"] is JValue ? (int)json["argument"] : 0;
                        if (path[4] == "TurnOn") m.State["power"] = 1;
                        else if (path[4] == "TurnOff") m.State["power"] = 0;
                        else actMore(path[4], json["argument"], m.State);
                    }
                    foreach (var m in group.Members) if (Devices.ContainsKey(m)) push("devices/" + m + "/state", Devices[m]);
                    if (members.Count > 0) push("groups/" + path[2] + "/state", members[0]);
                    reply(context, 200, new JObject());
                }
                else
                    reply(context, 404, new JObject { ["_error_msg"] = "Not found" });
            }
            return true;
        }
    }
}
