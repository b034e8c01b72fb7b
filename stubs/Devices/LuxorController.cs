// Stand-in for an FX Luminaire Luxor lighting controller (017): its `<Name>.json` POST calls on 127.0.0.1
// (ControllerName, GroupListGet, ThemeListGet, ThemeGet, IlluminateGroup, IlluminateTheme, IlluminateAll,
// ExtinguishAll), with its groups' intensities and its themes kept in memory (a group lit to 40 stays at 40 and lists so;
// a theme lights its groups to the theme's levels). `Devices.exe LuxorController [port]` serves it; tests start it
// in-process with LuxorController.Start(port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    /// <summary>
    /// Answers each POST to a `.json` path by stripping the suffix to get the call name, logging it
    /// with its raw body, then switching on that name while holding the lock on Groups, so two
    /// requests never interleave their changes. Calls the switch doesn't name get 404. A named call
    /// whose group, theme or level fails its check breaks out to a 200 carrying Status 1. A body
    /// that isn't JSON throws in the parse, and the base listener answers 500 in this error shape.
    /// ExtinguishAll clears each theme's On flag, while IlluminateAll turns no theme on.
    /// </summary>
    public class LuxorController : JsonHttpDevice
    {
        public class Theme
        {
            public string Name;
            public bool On;
            /// <summary>Group number to the intensity the theme sets.</summary>
            public Dictionary<int, int> Levels;
        }

        public string Name { get; set; } = "Luxor Garden";
        /// <summary>Group number to name, in the controller's order.</summary>
        public Dictionary<int, string> Groups { get; } = new Dictionary<int, string> { [1] = "Path", [2] = "Trees", [5] = "Pool" };
        /// <summary>Group number to intensity, 0..100.</summary>
        public Dictionary<int, int> Intensity { get; } = new Dictionary<int, int> { [1] = 0, [2] = 60, [5] = 0 };
        public Dictionary<int, Theme> Themes { get; } = new Dictionary<int, Theme>
        {
            [0] = new Theme { Name = "Evening", Levels = new Dictionary<int, int> { [1] = 80, [2] = 50 } },
            [3] = new Theme { Name = "Party", Levels = new Dictionary<int, int> { [1] = 100, [2] = 100, [5] = 70 } }
        };

        /// <summary>The calls made so far, oldest first, as "Name body".</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }
        readonly List<string> _received = new List<string>();

        LuxorController(int port) : base(port) { }

        public static LuxorController Start(int port = 0) { return new LuxorController(port); }

        public static void Run(int port)
        {
            using (var luxor = Start(port > 0 ? port : 8082))
            {
                Console.WriteLine("Luxor controller \"" + luxor.Name + "\" on 127.0.0.1:" + luxor.Port + ", groups "
                    + string.Join(", ", luxor.Groups.Select(g => g.Key + " " + g.Value)) + ", themes "
                    + string.Join(", ", luxor.Themes.Select(t => t.Key + " " + t.Value.Name)));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JObject error(string message) { return new JObject { ["Status"] = 1, ["Message"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            if (context.Request.HttpMethod != "POST" || !path.EndsWith(".json"))
            {
                reply(context, 404, error("not found"));
                return;
            }
            var call = path.Substring(0, path.Length - 5);
            string text;
            using (var reader = new StreamReader(context.Request.InputStream)) text = reader.ReadToEnd();
            lock (_received) _received.Add(call + " " + text);
            // Every call takes a JSON object, empty where the call has no arguments.
            var body = JObject.Parse(string.IsNullOrEmpty(text) ? "{}" : text);
            lock (Groups)
            {
                switch (call)
                {
                    case "ControllerName":
                        reply(context, 200, new JObject { ["Status"] = 0, ["Controller"] = Name, ["ConnType"] = "Wired", ["RSSI"] = 0 });
                        return;
                    case "GroupListGet":
                        reply(context, 200, new JObject { ["Status"] = 0, ["GroupList"] = new JArray(Groups.Select(g =>
                            new JObject { ["Name"] = g.Value, ["Grp"] = g.Key, ["Inten"] = Intensity[g.Key], ["Colr"] = 0 })) });
                        return;
                    case "ThemeListGet":
                        reply(context, 200, new JObject { ["Status"] = 0, ["Restricted"] = 0, ["ThemeList"] = new JArray(Themes.Select(t =>
                            new JObject { ["Name"] = t.Value.Name, ["ThemeIndex"] = t.Key, ["OnOff"] = t.Value.On ? 1 : 0 })) });
                        return;
                    case "ThemeGet":
                        Theme theme;
                        if (!Themes.TryGetValue((int?)body["ThemeIndex"] ?? -1, out theme)) break;
                        reply(context, 200, new JObject { ["Status"] = 0, ["Groups"] = new JArray(theme.Levels.Select(l =>
                            new JObject { ["GroupNumber"] = l.Key, ["Intensity"] = l.Value, ["Color"] = 0 })) });
                        return;
                    case "IlluminateGroup":
                        var group = (int?)body["GroupNumber"] ?? -1;
                        var level = (int?)body["Intensity"] ?? -1;
                        if (!Groups.ContainsKey(group) || level < 0 || level > 100) break;
                        Intensity[group] = level;
                        reply(context, 200, new JObject { ["Status"] = 0 });
                        return;
                    case "IlluminateTheme":
                        if (!Themes.TryGetValue((int?)body["ThemeIndex"] ?? -1, out theme)) break;
                        theme.On = (int?)body["OnOff"] == 1;
                        foreach (var l in theme.Levels) Intensity[l.Key] = theme.On ? l.Value : 0;
                        reply(context, 200, new JObject { ["Status"] = 0 });
                        return;
                    case "IlluminateAll":
                    case "ExtinguishAll":
                        foreach (var g in Groups.Keys) Intensity[g] = call == "IlluminateAll" ? 100 : 0;
                        if (call == "ExtinguishAll") foreach (var t in Themes.Values) t.On = false;
                        reply(context, 200, new JObject { ["Status"] = 0 });
                        return;
                    default:
                        reply(context, 404, error("not found"));
                        return;
                }
                // A known call with an unknown group or theme, or a level outside 0..100.
                reply(context, 200, error("invalid argument"));
            }
        }
    }
}
