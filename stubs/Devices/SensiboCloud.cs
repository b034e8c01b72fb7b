// Stand-in for the Sensibo air-conditioner cloud (used by 055_SOLNOTEC; it also answers the pod list, the last AC
// state and the whole-state POST that 038 uses): its REST API v2 with JSON, over HTTP on 127.0.0.1. It holds one
// account (API key as the `apiKey` query parameter; 403 without it) with two pods: `pod0001` in °F and `pod0002` in
// °C. Each pod keeps its AC state and Climate React switch; a change is checked against the pod's remote capabilities
// (400 for a mode, fan level, swing or temperature it lacks). Room temperatures are kept in °C, as the cloud reports them.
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
    public class SensiboCloud : JsonHttpDevice
    {
        public const string ApiKey = "s3n51b0-5tand-1n-k3y";

        readonly Dictionary<string, JObject> _pods = new Dictionary<string, JObject>
        {
            ["pod0001"] = pod("pod0001", "Living Room", "F", 72, 22.5),
            ["pod0002"] = pod("pod0002", "Bedroom", "C", 21, 19.0),
        };

        /// <summary>Serves on 127.0.0.1 (port 8097 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var cloud = Start(port == 0 ? 8097 : port))
            {
                Console.WriteLine("Sensibo cloud on " + cloud.Url + ", API key " + ApiKey + ", pods pod0001 (F), pod0002 (C)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static SensiboCloud Start(int port)
        {
            return new SensiboCloud(port);
        }

        SensiboCloud(int port) : base(port) { }

        static JObject pod(string id, string room, string unit, int target, double celsius)
        {
            Func<JObject> mode = () => new JObject
            {
                ["temperatures"] = new JObject
                {
                    ["C"] = new JObject { ["isNative"] = unit == "C", ["values"] = new JArray(Enumerable.Range(16, 16)) },
                    ["F"] = new JObject { ["isNative"] = unit == "F", ["values"] = new JArray(Enumerable.Range(61, 26)) },
                },
                ["fanLevels"] = new JArray("low", "medium", "high", "auto", "strong"),
                ["swing"] = new JArray("stopped", "rangeFull"),
            };
            return new JObject
            {
                ["id"] = id, ["temperatureUnit"] = unit, ["productModel"] = "skyv2",
                ["room"] = new JObject { ["uid"] = "room-" + id, ["name"] = room },
                ["location"] = new JObject { ["id"] = "location-0001", ["name"] = "Home" },
                ["acState"] = new JObject { ["on"] = false, ["mode"] = "cool", ["targetTemperature"] = target, ["temperatureUnit"] = unit,
                    ["fanLevel"] = "auto", ["swing"] = "stopped" },
                ["measurements"] = new JObject { ["temperature"] = celsius, ["humidity"] = 45.0 },
                ["remoteCapabilities"] = new JObject { ["modes"] = new JObject { ["cool"] = mode(), ["heat"] = mode(), ["fan"] = mode(), ["dry"] = mode(), ["auto"] = mode() } },
                ["smartMode"] = new JObject { ["enabled"] = false, ["type"] = "temperature", ["deviceUid"] = id,
                    ["lowTemperatureThreshold"] = 18.0, ["highTemperatureThreshold"] = 26.0 },
            };
        }

        /// <summary>A copy of a pod's record now.</summary>
        public JObject Pod(string id)
        {
            lock (this) return (JObject)_pods[id].DeepClone();
        }

        /// <summary>Changes a pod's AC state as its remote or the app would; returns the error, or null.</summary>
        public string Change(string id, string property, JToken value)
        {
            lock (this) return change(_pods[id], property, value);
        }

        /// <summary>Sets the room temperature a pod measures, in °C.</summary>
        public void SetRoomTemperature(string id, double celsius)
        {
            lock (this) _pods[id]["measurements"]["temperature"] = celsius;
        }

        protected override JObject error(string message) { return new JObject { ["status"] = "error", ["reason"] = "InternalError", ["message"] = message }; }

        static JObject fail(string reason, string message) { return new JObject { ["status"] = "error", ["reason"] = reason, ["message"] = message }; }

        static JObject success(JToken result) { return new JObject { ["status"] = "success", ["result"] = result }; }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            lock (this)
            {
                if (path.Length < 4 || path[0] != "api" || path[1] != "v2")
                {
                    reply(context, 404, fail("NotFound", "No such resource"));
                    return;
                }
                if (request.QueryString["apiKey"] != ApiKey)
                {
                    reply(context, 403, fail("Forbidden", "Invalid API key"));
                    return;
                }
                var route = request.HttpMethod + " " + string.Join("/", path.Skip(2).Select((p, i) => i == 1 && path[2] == "pods" ? "{id}" : p));
                if (route == "GET users/me/pods")
                {
                    reply(context, 200, success(new JArray(_pods.Values.Select(p => p.DeepClone()))));
                    return;
                }
                JObject pod;
                if (path[2] != "pods" || !_pods.TryGetValue(path[3], out pod))
                {
                    reply(context, 404, fail("NotFound", "No such pod"));
                    return;
                }
                switch (route)
                {
                    case "GET pods/{id}":
                        reply(context, 200, success(pod.DeepClone()));
                        break;
                    case "GET pods/{id}/smartmode":
                        reply(context, 200, success(pod["smartMode"].DeepClone()));
                        break;
                    case "PUT pods/{id}/smartmode":
                        if (json["enabled"]?.Type != JTokenType.Boolean) { reply(context, 400, fail("BadRequest", "enabled must be true or false")); break; }
                        pod["smartMode"]["enabled"] = json["enabled"];
                        reply(context, 200, success(pod["smartMode"].DeepClone()));
                        break;
                    case "GET pods/{id}/acStates":
                        reply(context, 200, success(new JArray(acResult(pod, new JArray()))));
                        break;
                    case "PATCH pods/{id}/acStates/on": case "PATCH pods/{id}/acStates/mode": case "PATCH pods/{id}/acStates/fanLevel":
                    case "PATCH pods/{id}/acStates/targetTemperature": case "PATCH pods/{id}/acStates/swing":
                        var error = json["newValue"] == null ? "newValue is missing" : change(pod, path[5], json["newValue"]);
                        if (error != null) reply(context, 400, fail("BadRequest", error));
                        else reply(context, 200, success(acResult(pod, new JArray(path[5]))));
                        break;
                    case "POST pods/{id}/acStates":
                        var state = json["acState"] as JObject;
                        var changes = state == null ? new List<JProperty>() : state.Properties().ToList();
                        var failed = state == null ? "acState is missing" : changes.Select(p => check(pod, p.Name, p.Value)).FirstOrDefault(e => e != null);
                        if (failed != null) { reply(context, 400, fail("BadRequest", failed)); break; }
                        foreach (var p in changes) change(pod, p.Name, p.Value);
                        reply(context, 200, success(acResult(pod, new JArray(changes.Select(p => p.Name)))));
                        break;
                    default:
                        reply(context, 404, fail("NotFound", "No such resource"));
                        break;
                }
            }
        }

        static JObject acResult(JObject pod, JArray changed)
        {
            return new JObject { ["id"] = Guid.NewGuid().ToString("N").Substring(0, 10), ["status"] = "Success", ["reason"] = "UserRequest",
                ["acState"] = pod["acState"].DeepClone(), ["changedProperties"] = changed, ["failureReason"] = null };
        }

        /// <summary>Why the pod can't take that value, or null when it can.</summary>
        static string check(JObject pod, string property, JToken value)
        {
            var mode = property == "mode" ? (string)value : (string)pod["acState"]["mode"];
            var capability = pod["remoteCapabilities"]["modes"][mode ?? ""] as JObject;
            switch (property)
            {
                case "on":
                    return value.Type == JTokenType.Boolean ? null : "on must be true or false";
                case "mode":
                    return capability != null ? null : "mode " + value + " is not supported";
                case "fanLevel": case "swing":
                    var list = (JArray)capability[property == "fanLevel" ? "fanLevels" : "swing"];
                    return list.Any(v => (string)v == (string)value) ? null : property + " " + value + " is not supported in " + mode;
                case "targetTemperature":
                    var values = (JArray)capability["temperatures"][(string)pod["temperatureUnit"]]["values"];
                    return value.Type == JTokenType.Integer && values.Any(v => (int)v == (int)value) ? null : "targetTemperature " + value + " is out of range";
                case "temperatureUnit":
                    return (string)value == (string)pod["temperatureUnit"] ? null : "temperatureUnit must be " + pod["temperatureUnit"];
                default:
                    return "unknown property " + property;
            }
        }

        static string change(JObject pod, string property, JToken value)
        {
            var error = check(pod, property, value);
            if (error == null) pod["acState"][property] = value.DeepClone();
            return error;
        }
    }
}
