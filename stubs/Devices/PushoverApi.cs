// Stand-in for the Pushover API (used by 026_SOLNOTEC): `POST /1/messages.json` with a JSON or form body, over HTTP on
// 127.0.0.1. It knows one application token and one user key (printed at start); a message to them is kept in memory
// and printed, and answered `{"status":1,"request":...}`. An unknown token or user, or a blank or overlong message, is
// refused with 400 and `{"<field>":"invalid",...,"errors":[...],"status":0}` as Pushover does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class PushoverApi : JsonHttpDevice
    {
        public const string AppToken = "a5tand1nt0k3nf0rs0ln0t3cpush01";
        public const string UserKey = "u5tand1nus3rk3yf0rs0ln0t3cpu01";

        /// <summary>A message Pushover took.</summary>
        public class Message { public string User, Title, Text, Html; }

        readonly List<Message> _messages = new List<Message>();

        /// <summary>The messages taken so far, oldest first.</summary>
        public IList<Message> Messages { get { lock (_messages) return _messages.ToList(); } }

        /// <summary>Serves on 127.0.0.1 (port 8097 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var api = Start(port == 0 ? 8097 : port))
            {
                Console.WriteLine("Pushover API on " + api.Url + ", application token " + AppToken + ", user key " + UserKey);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static PushoverApi Start(int port) { return new PushoverApi(port); }

        PushoverApi(int port) : base(port) { }

        protected override JObject error(string message)
        {
            return new JObject { ["errors"] = new JArray(message), ["status"] = 0, ["request"] = Guid.NewGuid().ToString() };
        }

        JObject refused(string field, string value, string message)
        {
            var answer = error(message);
            answer.AddFirst(new JProperty(field, value));
            return answer;
        }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/1/messages.json")
            {
                reply(context, 404, error("not found"));
                return;
            }
            string text;
            using (var reader = new StreamReader(request.InputStream)) text = reader.ReadToEnd();
            Func<string, string> field;
            if ((request.ContentType ?? "").StartsWith("application/json"))
            {
                var body = JObject.Parse(text);
                field = key => (string)body[key];
            }
            else
            {
                var form = text.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                field = key => form.ContainsKey(key) ? form[key] : null;
            }
            if (field("token") != AppToken) { reply(context, 400, refused("token", "invalid", "application token is invalid")); return; }
            if (field("user") != UserKey) { reply(context, 400, refused("user", "invalid", "user identifier is not a valid user, group, or subscribed user key")); return; }
            if (string.IsNullOrEmpty(field("message"))) { reply(context, 400, refused("message", "cannot be blank", "message cannot be blank")); return; }
            if (field("message").Length > 1024) { reply(context, 400, refused("message", "is too long", "message is too long")); return; }
            if ((field("title") ?? "").Length > 250) { reply(context, 400, refused("title", "is too long", "title is too long")); return; }
            var message = new Message { User = field("user"), Title = field("title"), Text = field("message"), Html = field("html") };
            lock (_messages) _messages.Add(message);
            Console.WriteLine($"MESSAGE to {message.User}: [{message.Title}] {message.Text} (html {message.Html ?? "0"})");
            reply(context, 200, new JObject { ["status"] = 1, ["request"] = Guid.NewGuid().ToString() });
        }
    }
}
