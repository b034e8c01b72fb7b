// Stand-in for the notification service the PND extension (043) posts to: over HTTP on 127.0.0.1, a POST without a body
// to /v2/<name> sends that notification; the header PIN comes with it. It keeps what it was sent, in order, and answers
// 200 with the notification it took; anything else answers 404.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class NotifyService : JsonHttpDevice
    {
        readonly List<string> _sent = new List<string>();

        /// <summary>Serves on 127.0.0.1 (port 8097 unless given) until killed, printing each notification.</summary>
        public static void Run(int port)
        {
            using (var service = Start(port == 0 ? 8097 : port))
            {
                Console.WriteLine("Notification service on " + service.Url + "v2/");
                service.Sent += Console.WriteLine;
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static NotifyService Start(int port)
        {
            return new NotifyService(port);
        }

        NotifyService(int port) : base(port) { }

        /// <summary>Raised with "name PIN:header" for each notification taken.</summary>
        public event Action<string> Sent;

        /// <summary>The notifications taken so far, as "name PIN:header".</summary>
        public IList<string> Notifications { get { lock (_sent) return _sent.ToList(); } }

        protected override JObject error(string message) { return new JObject { ["status"] = 500, ["message"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (context.Request.HttpMethod != "POST" || path.Length != 2 || path[0] != "v2" || path[1] == "")
            {
                reply(context, 404, new JObject { ["status"] = 404, ["message"] = "Not found" });
                return;
            }
            var notification = path[1] + " PIN:" + (context.Request.Headers["PIN"] ?? "");
            lock (_sent) _sent.Add(notification);
            Sent?.Invoke(notification);
            reply(context, 200, new JObject { ["status"] = 200, ["notification"] = path[1] });
        }
    }
}
