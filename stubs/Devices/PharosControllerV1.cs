// The Pharos controller stand-in's newer REST API (037), under /pharos/api/v1/, over the same scenes, timelines,
// triggers and groups as the older /api/ (PharosController.cs), plus fixtures and their overrides. POST
// authentication/user {username, password} (admin / pharos) answers {token}; every other call needs
// "Authorization: Bearer <token>" or answers 401. GET system, controllers, api, furniture/fixtures (an array),
// furniture/fixtures/{n}/add/, groups, cuestacks ({"scenes": [...]}), timelines, triggers; PUT overrides (a fixture's
// or group's intensity and colour, kept by target and number); POST cuestacks and timelines {action, num}, triggers
// {num}, overrides/releaseAll {action: "release"}; 400 for an unknown number or action.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public partial class PharosController
    {
        const string V1 = "pharos/api/v1/";
        public const string User = "admin";
        public const string Password = "pharos";

        /// <summary>A fixture of the installation: its number, maker and name.</summary>
        public class Fixture
        {
            public int Number;
            public string Manufacturer, Name;
        }

        /// <summary>The override last put on a fixture or group.</summary>
        public class Override
        {
            public string Target;
            public int Num, Intensity, Hue, Saturation, Fade;
        }

        readonly List<string> _tokens = new List<string>();

        public List<Fixture> Fixtures { get; } = new List<Fixture>
        {
            new Fixture { Number = 1, Manufacturer = "Lumenpulse", Name = "Wash 1" }, new Fixture { Number = 2, Manufacturer = "Lumenpulse", Name = "Wash 2" }
        };

        /// <summary>The overrides now in force, by "target/num".</summary>
        public Dictionary<string, Override> Overrides { get; } = new Dictionary<string, Override>();

        /// <summary>The fixtures added to the project through furniture/fixtures/{n}/add/.</summary>
        public List<int> AddedFixtures { get; } = new List<int>();

        void v1(HttpListenerContext context, string path)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream)) body = reader.ReadToEnd();
            if (request.HttpMethod != "GET") lock (_received) _received.Add(request.HttpMethod + " " + V1 + path + " " + body);
            if (path == "authentication/user" && request.HttpMethod == "POST")
            {
                var login = JObject.Parse(body);
                if ((string)login["username"] != User || (string)login["password"] != Password) { reply(context, 401, error("Unauthorized")); return; }
                var token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                reply(context, 200, new JObject { ["token"] = token });
                return;
            }
            var auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !_tokens.Contains(auth.Substring(7))) { reply(context, 401, error("Unauthorized")); return; }
            if (request.HttpMethod == "GET") v1Get(context, path);
            else if (request.HttpMethod == "PUT" && path == "overrides") v1Override(context, JObject.Parse(body));
            else if (request.HttpMethod == "POST") v1Post(context, path, JObject.Parse(body));
            else reply(context, 405, error("Method not allowed"));
        }

        void v1Get(HttpListenerContext context, string path)
        {
            var parts = path.Trim('/').Split('/');
            if (parts.Length == 4 && parts[0] == "furniture" && parts[1] == "fixtures" && parts[3] == "add")
            {
                if (!int.TryParse(parts[2], out var n) || !Fixtures.Any(f => f.Number == n)) { reply(context, 404, error("Not found")); return; }
                if (!AddedFixtures.Contains(n)) AddedFixtures.Add(n);
                reply(context, 200, new JObject());
                return;
            }
            switch (path.Trim('/'))
            {
                case "system": get(context, "system"); break;
                case "controllers": get(context, "controller"); break;
                case "api": reply(context, 200, new JObject { ["version"] = "1" }); break;
                case "furniture/fixtures":
                    reply(context, 200, new JArray(Fixtures.Select(f => new JObject { ["number"] = f.Number, ["manufacturer"] = f.Manufacturer, ["name"] = f.Name })));
                    break;
                case "groups": get(context, "group"); break;
                case "cuestacks": get(context, "scene"); break;
                case "timelines": get(context, "timeline"); break;
                case "triggers": get(context, "trigger"); break;
                default: reply(context, 404, error("Not found")); break;
            }
        }

        void v1Override(HttpListenerContext context, JObject json)
        {
            var target = (string)json["target"];
            var num = json["num"]?.Type == JTokenType.Integer ? (int)json["num"] : -1;
            if (target != "sACNinput" || !(Fixtures.Any(f => f.Number == num) || Groups.Any(g => g.Num == num))) { reply(context, 400, error("Bad request")); return; }
            Overrides[target + "/" + num] = new Override { Target = target, Num = num, Intensity = (int)json["intensity"],
                Hue = (int)json["colour"]["hue"], Saturation = (int)json["colour"]["saturation"], Fade = (int)json["fade"] };
            context.Response.StatusCode = 204;
            context.Response.Close();
        }

        void v1Post(HttpListenerContext context, string path, JObject json)
        {
            switch (path.Trim('/'))
            {
                case "cuestacks": post(context, "scene", json); return;
                case "timelines": post(context, "timeline", json); return;
                case "triggers": post(context, "trigger", json); return;
                case "overrides/releaseAll":
                    if ((string)json["action"] != "release") break;
                    Overrides.Clear();
                    reply(context, 200, new JObject());
                    return;
                default: reply(context, 404, error("Not found")); return;
            }
            reply(context, 400, error("Bad request"));
        }
    }
}
