// Stand-in for the Kasa cloud (used by 019_SOLNOTEC): its JSON-RPC API, every call a POST to "/" over HTTP on 127.0.0.1.
// "login" exchanges the account's user name and password for a token (-20601 for wrong ones); "getDeviceList" and
// "passthrough" need it as "?token=" (-20651 for an unknown or expired one). A passthrough carries a device command as a
// JSON string and answers with a JSON string: get_sysinfo, set_relay_state (with context.child_ids on a power strip),
// the dimmer's set_dimmer_transition, a bulb's transition_light_state and a strip's set_light_state. The devices' state
// is kept in memory; an offline device answers -20571.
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
    public class KasaCloud : JsonHttpDevice
    {
        public const string User = "kasa@example.com";
        public const string Password = "kasa-password";

        public class Socket { public string Id, Alias; public int State; }

        public class Plug
        {
            public string Id, Alias, Model, Mac;
            public bool Online = true;
            public int Relay, Brightness = 100;
            public int OnOff, Hue, Saturation, ColorTemp = 2700, LightBrightness = 100;
            public List<Socket> Children = new List<Socket>();
        }

        readonly List<Plug> _devices = new List<Plug>
        {
            new Plug { Id = "8006A1", Alias = "Power Strip", Model = "KP303(US)", Mac = "50:C7:BF:00:00:A1",
                Children = { new Socket { Id = "8006A100", Alias = "Lamp" }, new Socket { Id = "8006A101", Alias = "Fan" }, new Socket { Id = "8006A102", Alias = "Radio", State = 1 } } },
            new Plug { Id = "8006B1", Alias = "Coffee Maker", Model = "HS103(US)", Mac = "50:C7:BF:00:00:B1" },
            new Plug { Id = "8006C1", Alias = "Porch", Model = "HS200(US)", Mac = "50:C7:BF:00:00:C1", Relay = 1 },
            new Plug { Id = "8006D1", Alias = "Dining", Model = "HS220(US)", Mac = "50:C7:BF:00:00:D1", Brightness = 60 },
            new Plug { Id = "8006E1", Alias = "Desk Lamp", Model = "KL130(US)", Mac = "50:C7:BF:00:00:E1", OnOff = 1, LightBrightness = 80 },
            new Plug { Id = "8006F1", Alias = "TV Strip", Model = "KL430(US)", Mac = "50:C7:BF:00:00:F1", Hue = 240, Saturation = 100 },
            new Plug { Id = "8006G1", Alias = "Garage Bulb", Model = "KL110(US)", Mac = "50:C7:BF:00:00:01", Online = false },
            new Plug { Id = "8006H1", Alias = "Doorbell Camera", Model = "KC105(US)", Mac = "50:C7:BF:00:00:02" },
        };
        readonly HashSet<string> _tokens = new HashSet<string>();
        readonly List<string> _requests = new List<string>();

        /// <summary>Serves on 127.0.0.1 (port 8107 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var cloud = Start(port == 0 ? 8107 : port))
            {
                Console.WriteLine("Kasa cloud on " + cloud.Url + ", account " + User + " password " + Password);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static KasaCloud Start(int port)
        {
            return new KasaCloud(port);
        }

        KasaCloud(int port) : base(port) { }

        /// <summary>A device as the cloud holds it now (change it to act as someone at the device).</summary>
        public Plug Device(string id)
        {
            lock (this) return _devices.First(d => d.Id == id);
        }

        /// <summary>The requestData of every passthrough so far, oldest first.</summary>
        public IList<string> Requests { get { lock (this) return _requests.ToList(); } }

        /// <summary>Ends every session, as the cloud does after a while; the next call answers -20651.</summary>
        public void ExpireTokens()
        {
            lock (this) _tokens.Clear();
        }

        protected override JObject error(string message) { return new JObject { ["error_code"] = -1, ["msg"] = message }; }

        static JObject fail(int code, string message) { return new JObject { ["error_code"] = code, ["msg"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var request = JObject.Parse(body);
            var method = (string)request["method"];
            lock (this)
            {
                if (method == "login")
                {
                    var p = request["params"];
                    if ((string)p?["cloudUserName"] != User || (string)p?["cloudPassword"] != Password)
                    {
                        reply(context, 200, fail(-20601, "Incorrect email or password"));
                        return;
                    }
                    var token = Guid.NewGuid().ToString("N");
                    _tokens.Add(token);
                    reply(context, 200, new JObject { ["error_code"] = 0, ["result"] = new JObject { ["accountId"] = "1", ["email"] = User, ["countryCode"] = "US", ["token"] = token } });
                    return;
                }
                if (!_tokens.Contains(context.Request.QueryString["token"] ?? ""))
                {
                    reply(context, 200, fail(-20651, "Token expired"));
                    return;
                }
                switch (method)
                {
                    case "getDeviceList":
                        reply(context, 200, new JObject { ["error_code"] = 0, ["result"] = new JObject { ["deviceList"] = new JArray(_devices.Select(d => listed(d, Url))) } });
                        return;
                    case "passthrough":
                        var device = _devices.FirstOrDefault(d => d.Id == (string)request["params"]?["deviceId"]);
                        if (device == null) { reply(context, 200, fail(-20580, "Device not found")); return; }
                        if (!device.Online) { reply(context, 200, fail(-20571, "Device is offline")); return; }
                        var data = (string)request["params"]["requestData"];
                        _requests.Add(data);
                        var response = passthrough(device, JObject.Parse(data));
                        reply(context, 200, new JObject { ["error_code"] = 0, ["result"] = new JObject { ["responseData"] = response.ToString(Formatting.None) } });
                        return;
                    default:
                        reply(context, 200, fail(-20103, "Method not found"));
                        return;
                }
            }
        }

        /// <summary>A device as the list gives it; its app server is this cloud.</summary>
        static JObject listed(Plug d, string url)
        {
            return new JObject
            {
                ["deviceType"] = d.Model.StartsWith("KL") ? "IOT.SMARTBULB" : "IOT.SMARTPLUGSWITCH", ["role"] = 0, ["fwVer"] = "1.0.0",
                ["appServerUrl"] = url, ["deviceRegion"] = "us-east-1", ["deviceId"] = d.Id,
                ["deviceName"] = d.Model, ["deviceHwVer"] = "1.0", ["alias"] = d.Alias, ["deviceMac"] = d.Mac.Replace(":", ""),
                ["oemId"] = "OEM" + d.Id, ["deviceModel"] = d.Model, ["hwId"] = "HW" + d.Id, ["fwId"] = "FW", ["isSameRegion"] = true,
                ["status"] = d.Online ? 1 : 0,
            };
        }

        internal static JObject passthrough(Plug d, JObject command)
        {
            var light = d.Model.StartsWith("KL");
            if (command["system"] is JObject system && system.ContainsKey("get_sysinfo"))
                return new JObject { ["system"] = new JObject { ["get_sysinfo"] = sysinfo(d) } };

            var relay = command["system"]?["set_relay_state"];
            if (relay != null)
            {
                var state = (int)relay["state"];
                var children = command["context"]?["child_ids"]?.Select(c => (string)c).ToList();
                if (children != null) foreach (var s in d.Children.Where(c => children.Contains(c.Id))) s.State = state;
                else d.Relay = state;
                return new JObject { ["system"] = new JObject { ["set_relay_state"] = new JObject { ["err_code"] = 0 } } };
            }

            var dimmer = command["smartlife.iot.dimmer"]?["set_dimmer_transition"];
            if (dimmer != null)
            {
                // Brightness changes at once and any transition duration in the command is
                // ignored, whereas a real HS220 fades to the new level over the given duration.
                d.Brightness = (int)dimmer["brightness"];
                d.Relay = 1;
                return new JObject { ["smartlife.iot.dimmer"] = new JObject { ["set_dimmer_transition"] = new JObject { ["err_code"] = 0 } } };
            }

            var service = d.Model.StartsWith("KL4") ? "smartlife.iot.lightStrip" : "smartlife.iot.smartbulb.lightingservice";
            var name = d.Model.StartsWith("KL4") ? "set_light_state" : "transition_light_state";
            // A transition_period in the command is ignored and the new state applies at once,
            // whereas a real bulb fades to it over that period.
            var set = command[service]?[name];
            if (light && set != null)
            {
                if (set["on_off"] != null) d.OnOff = (int)set["on_off"];
                if (set["brightness"] != null) d.LightBrightness = (int)set["brightness"];
                if (set["hue"] != null) d.Hue = (int)set["hue"];
                if (set["saturation"] != null) d.Saturation = (int)set["saturation"];
                if (set["color_temp"] != null) d.ColorTemp = (int)set["color_temp"];
                var result = lightState(d);
                result["err_code"] = 0;
                return new JObject { [service] = new JObject { [name] = result } };
            }
            return new JObject { ["err_code"] = -1, ["err_msg"] = "module not support" };
        }

        static JObject lightState(Plug d)
        {
            return new JObject
            {
                ["on_off"] = d.OnOff, ["mode"] = "normal", ["hue"] = d.Hue, ["saturation"] = d.Saturation,
                ["color_temp"] = d.ColorTemp, ["brightness"] = d.LightBrightness,
            };
        }

        static JObject sysinfo(Plug d)
        {
            var info = new JObject
            {
                ["sw_ver"] = "1.0.0", ["hw_ver"] = "1.0", ["model"] = d.Model, ["deviceId"] = d.Id, ["oemId"] = "OEM" + d.Id,
                ["hwId"] = "HW" + d.Id, ["rssi"] = -50, ["alias"] = d.Alias, ["mac"] = d.Mac, ["err_code"] = 0,
            };
            if (d.Model.StartsWith("KL"))
            {
                info["mic_mac"] = d.Mac.Replace(":", "");
                info["is_dimmable"] = 1;
                info["is_color"] = d.Model.StartsWith("KL110") ? 0 : 1;
                info["is_variable_color_temp"] = d.Model.StartsWith("KL110") ? 0 : 1;
                info["light_state"] = lightState(d);
                return info;
            }
            info["relay_state"] = d.Relay;
            info["led_off"] = 0;
            if (d.Model.StartsWith("HS220")) info["brightness"] = d.Brightness;
            info["child_num"] = d.Children.Count;
            if (d.Children.Count > 0)
                info["children"] = new JArray(d.Children.Select(c => new JObject { ["id"] = c.Id, ["state"] = c.State, ["alias"] = c.Alias, ["on_time"] = 0 }));
            return info;
        }
    }
}
