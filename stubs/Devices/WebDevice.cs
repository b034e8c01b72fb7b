// Stand-in for a plain HTTP device on the local network, the far end of the wildcard HTTP buttons extensions (048 GETs,
// 050 POSTs), over HTTP on 127.0.0.1. Each path is one resource of the device: a POST or PUT stores its body as the
// resource's state, a GET answers the stored state (`{}` before any). Every request is kept in memory and printed with
// its Authorization header and body. With a token set, a request without `Authorization: Bearer <token>` gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class WebDevice : JsonHttpDevice
    {
        /// <summary>A request the device took (its path with the query).</summary>
        public class Request { public string Method, Path, Authorization, Body; }

        readonly List<Request> _requests = new List<Request>();
        readonly Dictionary<string, string> _state = new Dictionary<string, string>();

        /// <summary>The requests taken so far, oldest first.</summary>
        public IList<Request> Requests { get { lock (_requests) return _requests.ToList(); } }

        /// <summary>When set, the bearer token every request must carry.</summary>
        public string Token { get; set; }

        /// <summary>Serves on 127.0.0.1 (port 8148 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var device = Start(port == 0 ? 8148 : port))
            {
                Console.WriteLine("HTTP device on " + device.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static WebDevice Start(int port) { return new WebDevice(port); }

        WebDevice(int port) : base(port) { }

        protected override JObject error(string message) { return new JObject { ["error"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var http = context.Request;
            string body;
            using (var reader = new StreamReader(http.InputStream, http.ContentEncoding)) body = reader.ReadToEnd();
            var request = new Request { Method = http.HttpMethod, Path = http.Url.PathAndQuery, Authorization = http.Headers["Authorization"], Body = body };
            lock (_requests) _requests.Add(request);
            Console.WriteLine(request.Method + " " + request.Path + (request.Authorization == null ? "" : " [" + request.Authorization + "]") + (body.Length == 0 ? "" : " " + body));

            if (Token != null && request.Authorization != "Bearer " + Token)
            {
                reply(context, 401, error("unauthorized"));
                return;
            }
            lock (_state)
            {
                switch (request.Method)
                {
                    case "GET":
                        string state;
                        reply(context, 200, _state.TryGetValue(http.Url.AbsolutePath, out state) ? parse(state) : new JObject());
                        return;
                    case "POST":
                    case "PUT":
                        _state[http.Url.AbsolutePath] = body;
                        reply(context, 200, parse(body));
                        return;
                }
            }
            reply(context, 405, error("method not allowed"));
        }

        /// <summary>A stored body as JSON; a body that is no JSON is answered as a string.</summary>
        static JToken parse(string text)
        {
            try { return text.Length == 0 ? new JObject() : JToken.Parse(text); }
            catch (Exception) { return new JValue(text); }
        }
    }
}
