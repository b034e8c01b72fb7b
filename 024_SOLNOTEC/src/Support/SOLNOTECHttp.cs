/*
 * Wraps a caller-supplied HttpClient with blocking helpers that send GET, PUT, PATCH, POST and
 * DELETE requests with JSON bodies and replies. Link must run first, because it stores the client,
 * base URL and timeout that every later call uses, and it sets the Accept header. Each request
 * method waits synchronously on its task and stores the reply in Response, so callers can read its
 * status or body afterwards. On failure each method retries through RetryException. Typed methods
 * deserialize the body only for a 200 OK reply and otherwise return default(T). Diagnostics and
 * request errors are reported through the onConsole, onException and onInvalidUri delegates.
 */
using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECHttp : IDisposable
    {
        // Delegates
        public Action<string> onConsole;
        /// <summary>
        /// Receives a context message and the exception in two cases: Link fails for a reason other
        /// than a bad URI, or a request fails with an exception type that RetryException does not
        /// retry.
        /// </summary>
        public Action<string, Exception> onException;
        public Action onInvalidConnection;
        /// <summary>
        /// Raised by Link when the base URL cannot be parsed into a Uri.
        /// </summary>
        public Action onInvalidUri;

        // Local Variables
        private string _baseURL;
        /// <summary>
        /// Holds the last reply received, or a 404 reply that RetryException creates after the
        /// final attempt fails; the getContent methods read it and Dispose disposes it.
        /// </summary>
        private HttpResponseMessage _response;
        /// <summary>
        /// When true, all CR and LF characters are removed from the logged copy of a reply body;
        /// the text that is parsed is unaffected.
        /// </summary>
        private bool _removeCRLF = false;
        private HttpClient _client;
        /// <summary>
        /// Seconds; Link sets it, and each request method uses it as one cancellation window that
        /// covers all attempts of that call.
        /// </summary>
        private int _timeout = 30;
        /// <summary>
        /// Trailing CR and LF characters are trimmed from reply bodies before they are logged or
        /// parsed.
        /// </summary>
        readonly char[] _crlf = new char[] { '\n', '\r' };
        /// <summary>
        /// Null JSON values are skipped on deserialize, so the target object keeps its own initial
        /// values for those members.
        /// </summary>
        readonly JsonSerializerSettings _settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };


        public SOLNOTECHttp()
        {
        }


        /// <summary>
        /// Must be called before any other member that uses the client. BaseURL and TimeOut are
        /// stored before the Uri is parsed, so both keep the new values even when the URL is
        /// rejected. Returns true on success. Returns false after reporting a bad URI through
        /// onInvalidUri, or any other failure through onException. Example: seconds 10 gives a 10
        /// second client timeout and a TimeOut of 10.
        /// </summary>
        public bool Link(HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            try
            {
                _client = client;

                BaseURL = baseUrl;

                onConsole?.Invoke("Linking to " + baseUrl);

                TimeOut = seconds;
                // HttpClient only accepts Timeout and BaseAddress before its first request, so they
                // are set only where they change: a client already used links again to the same URL.
                if (client.Timeout != TimeSpan.FromSeconds(seconds)) client.Timeout = TimeSpan.FromSeconds(seconds);
                if (client.BaseAddress != new Uri(baseUrl)) client.BaseAddress = new Uri(baseUrl);
                // Replaces any Accept values left by an earlier Link, so only mediaType is sent.
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

                // These ServicePointManager settings are process-wide and affect every connection
                // in the program, not just this client. With Expect100Continue off, request bodies
                // are sent without first waiting for a 100 Continue reply.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                    | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;


                return true;
            }
            catch (UriFormatException)
            {
                onInvalidUri?.Invoke();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Uncaught exception when linking", ex);
            }

            return false;
        }

        /// <summary>
        /// Adds a header to every later request sent through the linked client; Link must have run
        /// first, or _client is null.
        /// </summary>
        public void AddDefaultHeader(string key, string value)
        {
            _client.DefaultRequestHeaders.Add(key, value);
        }

        public void ClearDefaultHeaders()
        {
            // Removes every default header, including the Accept header that Link set.
            _client.DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// Sends credentials as a Basic Authorization header: the username and password are joined
        /// by a colon, UTF-8 encoded, then Base64 encoded. Example: user a and password b give
        /// "a:b" and the header value "Basic YTpi".
        /// </summary>
        public void AddBasicAuthetication(string username, string password)
        {
            onConsole?.Invoke("adding basic auth for user: " + username);

            var creds = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

            AddDefaultHeader("Authorization", "Basic " + creds);
        }

        /// <summary>
        /// Adds the token unchanged after the Bearer scheme name.
        /// </summary>
        public void AddBearerAuthetication(string token)
        {
            onConsole?.Invoke("adding bearer auth");

            AddDefaultHeader("Authorization", "Bearer " + token);
        }

        /// <summary>
        /// Disposes only the last stored reply; the HttpClient passed to Link belongs to the caller
        /// and stays open.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("disposing SOLNOTECHttp");
            Response?.Dispose();
        }



        // Public Properties
        public string BaseURL
        {
            get
            {
                return _baseURL;
            }

            set
            {
                _baseURL = value;
            }
        }
        public HttpResponseMessage Response
        {
            get
            {
                return _response;
            }

            set
            {
                _response = value;
            }
        }

        public bool RemoveCRLF
        {
            get
            {
                return _removeCRLF;
            }

            set
            {
                _removeCRLF = value;
            }
        }

        public int TimeOut
        {
            get
            {
                return _timeout;
            }

            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// Fetches url as text and returns the body with trailing CR/LF removed, or an empty string
        /// when every attempt fails. Unlike the other request methods it waits without a
        /// cancellation token, so only the client's own timeout limits each attempt. The body is
        /// returned for any status code, and the reply is kept in Response.
        /// </summary>
        public string getString(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("getString ({0}): {1}", retrys, url));

            var body = string.Empty;

            // Counts down from retrys to 1; the value of i tells RetryException whether this is
            // the last attempt. With retrys of 0 or less no request is sent.
            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var hTask = _client.GetAsync(url);

                    hTask.Wait();

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    var sTask = hTask.Result.Content.ReadAsStringAsync();

                    sTask.Wait();

                    body = sTask.Result.TrimEnd(_crlf);

                    hTask.Dispose();
                    sTask.Dispose();

                    // A completed request ends the loop, whatever its status code.
                    break;
                }
                catch (Exception ex)
                {
                    // False means stop, either because the error is not retryable or because this
                    // was attempt 1.
                    if (
                        RetryException("getJSON error", ex, i) == false
                        ) break;
                }
            }

            return body;
        }

        /// <summary>
        /// Decides whether a failed attempt should be retried. It checks the innermost exception,
        /// because Wait wraps task faults in AggregateException. Timeouts, cancellations and
        /// HttpRequestException are retried while reTry is above 1. Example with retrys 3: failures
        /// at reTry 3 and 2 return true, and a failure at reTry 1 returns false.
        /// </summary>
        private bool RetryException(string message, Exception ex, int reTry)
        {
            onConsole?.Invoke(string.Format("RetryException: ({0})", reTry));

            var ex2 = ex.GetBaseException();

            // Printed straight to the Crestron console rather than through onConsole.
            if (ex2 is TimeoutException)
            {
                CrestronConsole.PrintLine("\nTIMEOUT EXCEPTION");
                // On the last attempt a timeout leaves Response as it was.
                if (reTry != 1)
                    return true;
                else
                    return false;
            }

            // Raised when the call's token fires during Wait, meaning the TimeOut window has
            // passed, or when the client's own Timeout cancels the request, since
            // TaskCanceledException derives from this type.
            if (ex2 is OperationCanceledException)
            {
                if (reTry != 1)
                    return true;

                // After the last attempt, a new 404 reply replaces the missing one, so callers
                // that check Response.StatusCode see a failure.
                Response = new HttpResponseMessage();
                Response.StatusCode = HttpStatusCode.NotFound;

                return false;
            }

            if (ex2 is HttpRequestException)
            {
                if (reTry != 1)
                    return true;

                Response = new HttpResponseMessage();
                Response.StatusCode = HttpStatusCode.NotFound;

                return false;
            }


            // Reached for any other exception type, such as a JSON parse error from
            // DeserializeObject, which therefore ends the call without a retry.
            onException?.Invoke(message, ex);
            return false;
        }


        /// <summary>
        /// GETs url and deserializes the body into T when the status is 200 OK. Other statuses, or
        /// failure of every attempt, return default(T), and the reply stays in Response for
        /// inspection.
        /// </summary>
        public T getJSON<T>
            (string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("getJSON ({0}): {1}", retrys, url));

            T result = default(T);

            // One token serves the whole call, so the TimeOut window covers all attempts together.
            // Example: with TimeOut 30, a first attempt that fails after 20 seconds leaves 10
            // seconds for the rest.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var hTask = _client.GetAsync(url);

                    // When the token fires this wait ends with OperationCanceledException; the
                    // request task itself is not given the token.
                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    var sTask = hTask.Result.Content.ReadAsStringAsync();

                    sTask.Wait();

                    var body = sTask.Result.TrimEnd(_crlf);
                    var strippedBody = RemoveCRLF ? body.Replace("\n", string.Empty).Replace("\r", string.Empty) : body;

                    onConsole?.Invoke(string.Format("getJSON ({0}) parsing [{1}]...", Response.StatusCode, strippedBody));


                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        // Parses the trimmed body, not the CR/LF-stripped copy used for logging.
                        result = JsonConvert.DeserializeObject<T>(body, _settings);
                    }

                    hTask.Dispose();
                    sTask.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("getJSON error", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();

            return result;
        }

        /// <summary>
        /// Sends DELETE and keeps the reply only in Response; the body is never read and nothing is
        /// returned, so callers check Response.StatusCode.
        /// </summary>
        public void deleteNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("deleteNoResponse ({0}): {1}", retrys, url));

            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var hTask = _client.DeleteAsync(url);

                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    onConsole?.Invoke(string.Format("deleteNoResponse ({0})", Response.StatusCode));

                    hTask.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("deleteNoResponse error", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();
        }

        public void putNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putNoResponse ({0}): {1}", retrys, url));

            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    // PUT with no request body.
                    var hTask = _client.PutAsync(url, null);

                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    onConsole?.Invoke(string.Format("deleteNoResponse ({0})", Response.StatusCode));

                    hTask.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("putNoResponse", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();
        }

        /// <summary>
        /// Serializes body to JSON and PUTs it, ignoring the reply body; the JSON and its
        /// StringContent are rebuilt on every attempt.
        /// </summary>
        public void putJSON(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putObject ({0}): {1}", retrys, url));

            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);

                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                    onConsole?.Invoke("putObject sending " + json + " bytes...");

                    var hTask = _client.PutAsync(url, content);

                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    onConsole?.Invoke(string.Format("deleteNoResponse ({0})", Response.StatusCode));

                    hTask.Dispose();
                    content.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("putObject", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();
        }

        /// <summary>
        /// PUT variant that also parses a 200 OK reply into T. The body is serialized once before
        /// the loop, but each attempt builds a new content and HttpRequestMessage, because
        /// HttpClient refuses to send the same request message twice.
        /// </summary>
        public T putJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putObject ({0}): {1}", retrys, url));

            T result = default(T);
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            var json = JsonConvert.SerializeObject(body);

            onConsole?.Invoke("putObject sending " + json + " bytes...");

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                    HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PUT"), url)
                    { Content = content };

                    var hTask = _client.SendAsync(request);

                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    // Disposing the finished task does not dispose its result, so Response content
                    // can still be read below.
                    hTask.Dispose();

                    var sTask = Response.Content.ReadAsStringAsync();

                    sTask.Wait();

                    var responseBody = sTask.Result.TrimEnd(_crlf);
                    var strippedBody = RemoveCRLF ? responseBody.Replace("\n", string.Empty).Replace("\r", string.Empty) : responseBody;

                    onConsole?.Invoke(string.Format("getJSON ({0}) parsing [{1}]...", Response.StatusCode, strippedBody));

                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = JsonConvert.DeserializeObject<T>(responseBody, _settings);
                    }

                    sTask.Dispose();
                    content.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("putObject", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();

            return result;
        }

        /// <summary>
        /// Follows the same flow as putJSON&lt;T&gt; but uses the PATCH verb, built as an
        /// HttpMethod and sent through SendAsync; here the JSON is serialized again on every
        /// attempt.
        /// </summary>
        public T patchJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("patchJSON ({0}): {1}", retrys, url));

            T result = default(T);
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);
                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                    onConsole?.Invoke("putObject sending " + json + " bytes...");

                    HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url)
                    { Content = content };

                    var hTask = _client.SendAsync(request);

                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    var sTask = hTask.Result.Content.ReadAsStringAsync();

                    sTask.Wait();

                    var responseBody = sTask.Result.TrimEnd(_crlf);
                    var strippedBody = RemoveCRLF ? responseBody.Replace("\n", string.Empty).Replace("\r", string.Empty) : responseBody;

                    onConsole?.Invoke(string.Format("getJSON ({0}) parsing [{1}]...", Response.StatusCode, strippedBody));

                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = JsonConvert.DeserializeObject<T>(responseBody, _settings);
                    }

                    content.Dispose();
                    request.Dispose();
                    hTask.Dispose();
                    sTask.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("patchJSON", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();

            return result;
        }

        /// <summary>
        /// POSTs body as JSON and reads the reply body only to log it; nothing is returned, and
        /// Response keeps the reply.
        /// </summary>
        public void postNoResponse(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("postNoResponse ({0}): {1}", retrys, url));

            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);

                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                    onConsole?.Invoke("putObject sending " + json + " bytes...");

                    var hTask = _client.PostAsync(url, content);

                    hTask.Wait(cts.Token);
                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    var sTask = hTask.Result.Content.ReadAsStringAsync();

                    sTask.Wait();

                    var responseBody = sTask.Result.TrimEnd(_crlf);

                    onConsole?.Invoke(string.Format("getJSON ({0}) parsing [{1}]...", Response.StatusCode, responseBody));

                    content.Dispose();
                    hTask.Dispose();
                    sTask.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("postNoResponse", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();
        }

        /// <summary>
        /// POSTs body as JSON and parses a 200 OK reply into T; any other status, including 201
        /// Created, returns default(T).
        /// </summary>
        public T postJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("postObject ({0}): {1}", retrys, url));

            T result = default(T);
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            for (var i = retrys; i > 0 & true; i--)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);

                    StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                    onConsole?.Invoke("putObject sending " + json + " bytes...");

                    var hTask = _client.PostAsync(url, content);

                    hTask.Wait(cts.Token);

                    onConsole?.Invoke(string.Format("getJSON ({0}) fetched: {1}", i, hTask.Result.RequestMessage.RequestUri.AbsoluteUri));

                    Response = hTask.Result;

                    var sTask = hTask.Result.Content.ReadAsStringAsync();

                    sTask.Wait();

                    var responseBody = sTask.Result.TrimEnd(_crlf);
                    var strippedBody = RemoveCRLF ? responseBody.Replace("\n", string.Empty).Replace("\r", string.Empty) : responseBody;
                    onConsole?.Invoke(string.Format("getJSON ({0}) parsing [{1}]...", Response.StatusCode, strippedBody));

                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = JsonConvert.DeserializeObject<T>(responseBody, _settings);
                    }

                    content.Dispose();
                    hTask.Dispose();
                    sTask.Dispose();

                    break;
                }
                catch (Exception ex)
                {
                    if (
                        RetryException("getJSON error", ex, i) == false
                        ) break;
                }

            }

            cts.Dispose();

            return result;
        }

        /// <summary>
        /// Reads the text body of Response again, which works after a request method has read it
        /// because the client buffers the content. Throws if no request has stored a Response yet.
        /// </summary>
        public string getContentString()
        {
            var sTask = Response.Content.ReadAsStringAsync();
            sTask.Wait();

            var result = sTask.Result;

            sTask.Dispose();

            return result;
        }

        /// <summary>
        /// Like getContentString, but returns the raw bytes with no CR/LF trimming.
        /// </summary>
        public byte[] getContentBytes()
        {
            var sTask = Response.Content.ReadAsByteArrayAsync();
            sTask.Wait();

            var result = sTask.Result;

            sTask.Dispose();

            return result;
        }

        /// <summary>
        /// Parses the untrimmed stored body into T with the same null-ignoring settings, whatever
        /// the status code.
        /// </summary>
        public T getContentJSON<T>()
        {
            return JsonConvert.DeserializeObject<T>(getContentString(), _settings);
        }

    }
}
