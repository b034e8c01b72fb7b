// Stand-in for a NAX amplifier's web API (029's door chimes), over HTTPS on 127.0.0.1 with the certificate in
// NaxAmplifier.pfx (self-signed for 127.0.0.1). NaxAmplifier.cer is its public half: the stand-in puts it in a Mono
// certificate store (TrustDirectory, as the processor's store holding the installed device certificate), which the host
// stand-in uses when XDG_CONFIG_HOME points there.
// GET /userlogin.html sets a TRACKID cookie; POST /userlogin.html (form login/passwd, with that cookie) answers the
// CREST-XSRF-TOKEN header, or 403 for other credentials; GET /Device/DoorChimes lists the chime slots and
// POST /Device/DoorChimes (with the token) stores RepeatCount/PlaybackZones on a slot and, with Play true, plays it.
// Every request without the token after login answers 403. It keeps the POSTs and the chimes played, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class NaxAmplifier : IDisposable
    {
        readonly TcpListener _listener;
        readonly X509Certificate2 _certificate;
        readonly List<string> _posts = new List<string>();
        readonly List<string> _played = new List<string>();
        readonly string _trackId = Guid.NewGuid().ToString("N");
        readonly string _token = Guid.NewGuid().ToString("N");
        readonly JObject _chimes = new JObject
        {
            ["DefaultSlot01"] = new JObject { ["Name"] = "Ding Dong", ["RepeatCount"] = 1 },
            ["DefaultSlot02"] = new JObject { ["Name"] = "Westminster", ["RepeatCount"] = 1 },
            ["DefaultSlot03"] = new JObject { ["Name"] = "", ["RepeatCount"] = 1 },
        };

        public string Username { get; set; } = "admin";
        public string Password { get; set; } = "nax-pass";
        public int Port { get; }
        /// <summary>What the extension's _Host_ takes: 127.0.0.1:port.</summary>
        public string Host => "127.0.0.1:" + Port;

        static string folder => Path.GetDirectoryName(new Uri(typeof(NaxAmplifier).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// A Mono user store trusting the certificate: Mono reads it from $XDG_CONFIG_HOME/.mono/new-certs/Trust, the
        /// file named by the certificate subject's hash.
        /// </summary>
        public static string TrustDirectory
        {
            get
            {
                var directory = Path.Combine(folder, "NaxTrust");
                var trust = Path.Combine(directory, ".mono", "new-certs", "Trust");
                Directory.CreateDirectory(trust);
                File.Copy(Path.Combine(folder, "NaxAmplifier.cer"), Path.Combine(trust, "88d0bdcb.0"), true);
                return directory;
            }
        }

        /// <summary>Serves on 127.0.0.1 (port 8443 unless given) until killed, printing each chime played.</summary>
        public static void Run(int port)
        {
            using (var nax = Start(port == 0 ? 8443 : port))
            {
                Console.WriteLine($"NAX amplifier on https://{nax.Host} (login {nax.Username}/{nax.Password}; its certificate is trusted with XDG_CONFIG_HOME={TrustDirectory})");
                nax.Played += Console.WriteLine;
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static NaxAmplifier Start(int port) => new NaxAmplifier(port);

        NaxAmplifier(int port)
        {
            _certificate = new X509Certificate2(Path.Combine(folder, "NaxAmplifier.pfx"), "nax");
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>Raised with "slot xN" for each chime played.</summary>
        public event Action<string> Played;

        /// <summary>The bodies of the POSTs to /Device/DoorChimes so far.</summary>
        public IList<string> Posts { get { lock (_posts) return _posts.ToList(); } }

        /// <summary>The chimes played so far, as "slot xN".</summary>
        public IList<string> PlayedChimes { get { lock (_posts) return _played.ToList(); } }

        void serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => session(client)) { IsBackground = true }.Start();
            }
        }

        void session(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    while (handle(ssl)) { }
                }
                catch (Exception) { }
            }
        }

        /// <summary>Reads one request and answers it; false when the client has gone.</summary>
        bool handle(Stream stream)
        {
            var head = readLine(stream);
            if (string.IsNullOrEmpty(head))
                return false;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var line = readLine(stream); !string.IsNullOrEmpty(line); line = readLine(stream))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    var name = line.Substring(0, colon).Trim();
                    var value = line.Substring(colon + 1).Trim();
                    headers[name] = headers.ContainsKey(name) ? headers[name] + "; " + value : value;
                }
            }
            var body = "";
            if (headers.TryGetValue("Content-Length", out var length) && int.Parse(length) > 0)
            {
                var bytes = new byte[int.Parse(length)];
                for (int read = 0; read < bytes.Length;)
                    read += stream.Read(bytes, read, bytes.Length - read);
                body = Encoding.UTF8.GetString(bytes);
            }
            var parts = head.Split(' ');
            answer(stream, parts[0], parts[1], headers, body);
            return true;
        }

        void answer(Stream stream, string method, string path, IDictionary<string, string> headers, string body)
        {
            headers.TryGetValue("Cookie", out var cookie);
            bool tracked = cookie != null && cookie.Split(';').Any(c => c.Trim() == "TRACKID=" + _trackId);
            headers.TryGetValue("X-CREST-XSRF-TOKEN", out var token);
            if (path == "/userlogin.html" && method == "GET")
            {
                send(stream, 200, "text/html", "<html><body>login</body></html>", "Set-Cookie: TRACKID=" + _trackId + "; Path=/; Secure; HttpOnly");
                return;
            }
            if (path == "/userlogin.html" && method == "POST")
            {
                var form = body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                if (!tracked || !form.TryGetValue("login", out var login) || login != Username || !form.TryGetValue("passwd", out var passwd) || passwd != Password)
                {
                    send(stream, 403, "text/html", "Forbidden");
                    return;
                }
                send(stream, 200, "text/html", "ok", "CREST-XSRF-TOKEN: " + _token + "; Path=/");
                return;
            }
            if (path != "/Device/DoorChimes" || !tracked || token != _token)
            {
                send(stream, path == "/Device/DoorChimes" ? 403 : 404, "text/html", "");
                return;
            }
            if (method == "GET")
            {
                JObject chimes;
                lock (_posts) chimes = (JObject)_chimes.DeepClone();
                send(stream, 200, "application/json", new JObject { ["Device"] = new JObject { ["DoorChimes"] = new JObject { ["DefaultChimes"] = chimes, ["FilterType"] = "All", ["Version"] = "1.0" } } }.ToString(Formatting.None));
                return;
            }
            var slots = JObject.Parse(body)["Device"]?["DoorChimes"]?["DefaultChimes"] as JObject;
            lock (_posts)
            {
                _posts.Add(body);
                foreach (var slot in slots?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    if (!(_chimes[slot.Name] is JObject chime))
                        continue;
                    chime.Merge(slot.Value);
                    if ((bool?)slot.Value["Play"] == true)
                    {
                        var played = slot.Name + " x" + chime["RepeatCount"];
                        _played.Add(played);
                        Played?.Invoke(played);
                    }
                }
            }
            send(stream, 200, "application/json", "{\"Actions\":[{\"Operation\":\"SetPartial\",\"Results\":[{\"StatusId\":0}]}]}");
        }

        static void send(Stream stream, int status, string type, string body, string header = null)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            var text = $"HTTP/1.1 {status} {(status == 200 ? "OK" : status == 403 ? "Forbidden" : "Not Found")}\r\nContent-Type: {type}\r\nContent-Length: {bytes.Length}\r\n"
                + (header == null ? "" : header + "\r\n") + "\r\n";
            var head = Encoding.ASCII.GetBytes(text);
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        static string readLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r') line.Append((char)b);
            return line.ToString();
        }

        public void Dispose()
        {
            try { _listener.Stop(); } catch (Exception) { }
        }
    }
}
