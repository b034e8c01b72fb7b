// Shared by the HTTP device stand-ins in this folder: a listener on 127.0.0.1 that hands each request to the device and
// writes its JSON answers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public abstract class JsonHttpDevice : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        protected JsonHttpDevice(int port)
        {
            Port = port > 0 ? port : freePort();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>Answers one request.</summary>
        protected abstract void answer(HttpListenerContext context);

        /// <summary>The body of an error answer, in the device's own shape.</summary>
        protected abstract JObject error(string message);

        internal static int freePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { answer(context); }
                catch (Exception e) { reply(context, 500, error(e.Message)); }
            }
        }

        protected static void reply(HttpListenerContext context, int status, JToken body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
