/*
 * Accepts HTTP requests on one URL prefix and hands each request body to onReceived on a separate
 * queue thread. Link starts an HttpListener and a background thread running Listen, which blocks
 * for each request, reads the whole body, optionally blanks CR and LF, reports the path through
 * onUrl, queues the body and answers 200 OK. Because bodies go through the queue, a slow
 * onReceived does not hold up the reply. UnLink ends the thread, the queue and the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
namespace SOLNOTEC.Support
{
    public class SOLNOTECHttpCws
    {
        public Action<string> onConsole; //console object
        public Action<string, Exception> onException; //To be used as callback
        public Action<string> onReceived;
        public Action<string> onUrl;
        public Action onDuplicate;
        HttpListener _listener { get; set; }
        Thread _thread { get; set; }
        /// <summary>
        /// Built with the unbounded PCQueue constructor, so Enqueue does not wait and the consumer
        /// thread runs from construction.
        /// </summary>
        PCQueue<string> _queue { get; set; } = new PCQueue<string>("hooks");
        public bool RemoveCRLF { get; set; } = false;
        public bool IsSupported => HttpListener.IsSupported;
        public bool IsListening => _listener.IsListening;
        public SOLNOTECHttpCws() { }
        /// <summary>
        /// Returns true only when the listener started and the listening thread was launched; any
        /// failure returns false after reporting.
        /// </summary>
        public bool Link(string url)
        {
            onConsole?.Invoke("HttpCws Link " + url);
            try
            {
                // A second Link (a connect again) stops the listener of the first.
                _thread?.Abort();
                _listener?.Close();
                _listener = new HttpListener();
                if (!_listener.Prefixes.Contains(url)) _listener.Prefixes.Add(url);
                else onConsole?.Invoke("HttpCws duplicate prefix " + url);
                _listener.Start();
                onConsole?.Invoke("HttpCws Listener started: " + url);
                // Handlers are read when each body is taken, so one set after Link is still called.
                _queue.onDequeued = s => onReceived?.Invoke(s);  //Subscribe to queue
                _queue.onException = (a, e) => onException?.Invoke(a, e); //Subscribe to queue
                // Background, so this thread does not keep the process alive.
                _thread = new Thread(Listen) { IsBackground = true };
                _thread.Start();
                return true;
            }
            catch (Exception e) when (e is HttpListenerException || e is System.Net.Sockets.SocketException)
            {
                // The port is already taken by another listener.
                onConsole?.Invoke("HttpCws port in use " + url);
                onDuplicate?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("HttpCws Link", e);
            }
            return false;
        }
        public void Dispose()
        {
            UnLink();
        }
        public void UnLink()
        {
            try
            {
                onConsole?.Invoke("HttpCws UnLink");
                _thread?.Abort();
                _queue?.Dispose();
                _listener?.Close();
            }
            catch (Exception e)
            {
                onException?.Invoke("HttpCws UnLink", e);
            }
        }
        void Listen()
        {
            // Held locally, so this loop keeps the listener it started with even after a later
            // Link replaces the field.
            var listener = _listener;
            while (true)
            {
                onConsole?.Invoke("HttpCws Listener Running");
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding).ReadToEnd();
                    if (RemoveCRLF)
                    {
                        // Each CR and LF becomes a space, so a line ending of CR then LF leaves
                        // two spaces.
                        body = body.Replace('\n', ' ').Replace('\r', ' ');
                    }
                    onConsole?.Invoke("HttpCws RECEIVED [" + body + "]");
                    // The path, without its leading '/', names what the request is for.
                    onUrl?.Invoke(context.Request.Url.AbsolutePath.TrimStart('/'));
                    // The body is queued before the reply is closed; onReceived then runs on the
                    // queue thread, not this one.
                    _queue.Enqueue(body);
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                    context.Response.StatusDescription = "OK";
                    context.Response.Close();
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    // Other errors are reported and the loop waits for the next request; a
                    // ThreadAbortException is raised again by the runtime at the end of its catch,
                    // so an abort still ends the loop.
                    onException?.Invoke("HttpCws Listen", e);
                }
            }
        }
    }
}
