/*
 * Wraps a shared HttpClient with blocking, retrying helpers that send GET, PUT, PATCH, POST and
 * DELETE requests carrying JSON. Link must run first: it stores the client and sets its base
 * address, timeout and Accept header, and every request method then uses that client. Each request
 * waits synchronously, stores the reply in Response and logs through onConsole. The generic
 * methods deserialize the body only when the status is 200 OK. Failures go to httpException, which
 * decides whether the loop tries again and, on the last attempt, may install a synthetic 404 as
 * Response; the getContent methods read whatever Response holds last.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support {
    public class SOLNOTECHttp : IDisposable {
        /// <summary>
        /// Only changes the text written to onConsole; the string handed to the deserializer keeps
        /// its inner line breaks.
        /// </summary>
        public bool RemoveCRLF { get; set; } = false;
        /// <summary>
        /// Seconds used as the total wait budget for one request call across all of its attempts;
        /// Link overwrites it.
        /// </summary>
        public int TimeOut { get; set; } = 30;

        /// <summary>
        /// Optional hooks; every call site uses ?.Invoke, so an unset hook is skipped silently.
        /// </summary>
        public System.Action<string> onConsole;
        public System.Action<string, Exception> onException;
        public System.Action onInvalidConnection;
        public System.Action onInvalidUri;

        /// <summary>
        /// Used with TrimEnd, so only trailing CR/LF characters are removed and line breaks inside
        /// a body stay.
        /// </summary>
        readonly char[] _trim = new char[] { '\n', '\r' };
        /// <summary>
        /// Null values in incoming JSON are skipped rather than assigned, so those members keep
        /// whatever default the target type gives them.
        /// </summary>
        readonly JsonSerializerSettings _settings = new JsonSerializerSettings { 
            NullValueHandling = NullValueHandling.Ignore };


        public SOLNOTECHttp() { }

        #region HttpClient
        /// <summary>
        /// Returns false when baseUrl is not a valid absolute URI (reported through onInvalidUri)
        /// or when any other step throws (reported through onException); otherwise true.
        /// </summary>
        public bool Link(HttpClient client, string baseUrl, int seconds = 180,
                         string mediaType = "application/json")
        {
            try {
                _client = client;
                BaseURL = baseUrl;
                onConsole?.Invoke($"Http Link {baseUrl}");
                // TimeOut is set here so later request methods build their cancellation tokens
                // from the same number of seconds as the client timeout.
                TimeOut = seconds;
                // Timeout and BaseAddress are assigned only when they differ, because HttpClient
                // rejects property changes once it has sent a request; a differing value on a
                // client that has already sent a request ends in the general catch and Link
                // returns false.
                if (_client.Timeout != TimeSpan.FromSeconds(seconds)) _client.Timeout = TimeSpan.FromSeconds(seconds);
                if (_client.BaseAddress != new Uri(baseUrl)) _client.BaseAddress = new Uri(baseUrl);
                // Clearing before adding keeps a single Accept entry even when Link runs again on
                // the same client.
                _client.DefaultRequestHeaders.Accept.Clear();
                _client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediaType));
                // ServicePointManager settings are process-wide, so they affect every HTTP
                // connection in the program, not just this client.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls 
                                                       | SecurityProtocolType.Tls11 
                                                       | SecurityProtocolType.Tls12;
                return true;
            }
            catch(UriFormatException)
            {
                onInvalidUri?.Invoke();
            }
            catch (Exception ex) {
                onException?.Invoke("HTTP Link", ex);
            }
            return false;
        }

        /// <summary>
        /// Default headers go out with every later request on the shared client; Link must have run
        /// first or _client is null.
        /// </summary>
        public void AddDefaultHeader(string key, string value) {
            _client.DefaultRequestHeaders.Add(key, value);
        }

        /// <summary>
        /// This also removes the Accept header that Link installed.
        /// </summary>
        public void ClearDefaultHeaders() { _client.DefaultRequestHeaders.Clear(); }

        /// <summary>
        /// Builds the Basic scheme value: with user "a" and password "b" the UTF-8 text "a:b" is
        /// Base64-encoded to "YTpi" and sent as "Basic YTpi".
        /// </summary>
        public void AddBasicAuthetication(string username, string password) {
            onConsole?.Invoke($"AddBasicAuthentication {username}");
            var authenticationString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password));
            AddDefaultHeader("Authorization", "Basic " + authenticationString);
        }

        /// <summary>
        /// Only the last Response is released; the HttpClient given to Link is not disposed here,
        /// so its owner keeps control of it.
        /// </summary>
        public void Dispose() { 
            onConsole?.Invoke("Http Dispose");
            Response?.Dispose(); 
        }
       
        public string BaseURL { get; set; }
        /// <summary>
        /// Holds the reply of the most recent request, or the synthetic 404 from httpException;
        /// each request overwrites it.
        /// </summary>
        public HttpResponseMessage Response { get; set; }

        HttpClient _client { get; set; }
        #endregion

        #region GETs

        /// <summary>
        /// Unlike the other request methods, the waits here take no cancellation token, so each
        /// attempt is bounded only by the client's own Timeout; an empty string comes back when
        /// every attempt fails.
        /// </summary>
        public string getString(string url, int retrys=3)
        {
            onConsole?.Invoke($"GetString {retrys}:[{url}]");
            var text = "";
            var retry = retrys;
            bool doRetry = true;
            // The loop ends after a successful attempt or when httpException declines a retry;
            // retry counts down from retrys, so at most retrys attempts run and a retrys of 0
            // sends nothing.
            while (retry > 0 & doRetry) {
                try {
                    var responseTask = _client.GetAsync(url);
                    responseTask.Wait();
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    var bodyTask = responseTask.Result.Content.ReadAsStringAsync();
                    bodyTask.Wait();
                    text = bodyTask.Result.TrimEnd(_trim);
                    responseTask.Dispose();
                    bodyTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    // retry-- passes the current count and then decrements it, so httpException
                    // sees 1 on the final attempt.
                    doRetry = httpException("getString", ex, retry--);
                }
            }
            return text;
        }

        /// <summary>
        /// Decides whether a failed attempt is repeated. Timeouts, cancellations and
        /// HttpRequestException return true unless retry is 1. For example, with retrys 3 and three
        /// HttpRequestException failures the calls see 3 and 2 (try again) and then 1, where
        /// Response becomes a synthetic 404 and the loop stops. Any other exception type is
        /// reported through onException and never retried.
        /// </summary>
        bool httpException(string caller, Exception ex, int retry = 1)
        {
            onConsole?.Invoke($"httpException {retry} ");
            // Task.Wait wraps failures in AggregateException; GetBaseException reaches the
            // innermost exception so the cases below match the real cause.
            switch (ex.GetBaseException()) {
                case TimeoutException _:
                    CrestronConsole.PrintLine("&&&&&&&& HTTP Timeout");
                    // A timeout on the last attempt leaves Response unchanged, unlike the two
                    // cases below.
                    if (retry != 1) return true;
                    break;
                case OperationCanceledException _:
                    if (retry != 1) return true;
                    // The synthetic 404 lets callers that inspect Response see a failure status
                    // instead of a previous reply or null.
                    Response = new HttpResponseMessage {
                        StatusCode = System.Net.HttpStatusCode.NotFound
                    };
                    break;
                case HttpRequestException _:
                    if (retry != 1) return true;
                    Response = new HttpResponseMessage {
                        StatusCode = System.Net.HttpStatusCode.NotFound
                    };
                    break;
                default:
                    onException?.Invoke(caller, ex);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns default(T) unless a reply arrives with status 200 OK; for any other status the
        /// reply is still stored in Response for the caller to check.
        /// </summary>
        public T getJSON<T>(string url, int retrys=3) {
            onConsole?.Invoke($"GetJSON {retrys}:[{url}]");
            T t = default(T);
            // One token source covers all attempts, so once TimeOut seconds have passed from this
            // line every later Wait throws OperationCanceledException at once; Wait(token) stops
            // only the waiting, not a request already sent.
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry) {
                try {
                    var responseTask = _client.GetAsync(url);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    var bodyTask = responseTask.Result.Content.ReadAsStringAsync();
                    bodyTask.Wait();
                    string value = bodyTask.Result.TrimEnd(_trim);
                    string final = RemoveCRLF ? value.Replace("\r","").Replace("\n","") : value;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{final}] ");
                    switch (Response.StatusCode) {
                        case System.Net.HttpStatusCode.OK:
                            // The untouched value, not the logged final text, is deserialized; a
                            // JSON error here is caught below, falls to the default branch of
                            // httpException, and is not retried.
                            t = JsonConvert.DeserializeObject<T>(value, _settings);
                            break;
                    }
                    responseTask.Dispose();
                    bodyTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    doRetry = httpException("getJSON<T>", ex, retry--);
                }
            }
            cs.Dispose();
            return t;
        }

        /// <summary>
        /// Sends a DELETE and keeps only the reply in Response; the body is never read.
        /// </summary>
        public void deleteNoResponse(string url, int retrys=3) {
            onConsole?.Invoke($"deleteNoResponse {retrys} {url}");
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry)
            {
                try {
                    var responseTask = _client.DeleteAsync(url);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode}");
                    responseTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    doRetry = httpException("deleteNoResponse", ex, retry--);
                }
            }
            cs.Dispose();
        }

        /// <summary>
        /// Sends a PUT with no content and, like deleteNoResponse, only records the reply in
        /// Response.
        /// </summary>
        public void putNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke($"putNoResponse {retrys} {url}");
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry)
            {
                try
                {
                    var responseTask = _client.PutAsync(url, null);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode}");
                    responseTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex)
                {
                    doRetry = httpException("putNoResponse", ex, retry--);
                }
            }
            cs.Dispose();
        }
        #endregion

        #region PUT
        /// <summary>
        /// Serializes body with default Newtonsoft settings on each attempt and sends it as UTF-8
        /// application/json; the reply body is not read, so callers use Response or getContent
        /// methods.
        /// </summary>
        public void putJSON(string url, object body, int retrys=3) {
            onConsole?.Invoke($"PutJSON {retrys} {url}");
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry) {
                try {
                    string b = JsonConvert.SerializeObject(body);
                    StringContent c = new StringContent(b, System.Text.Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{b}]");
                    Task<HttpResponseMessage> responseTask = _client.PutAsync(url, c);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode}");
                    responseTask.Dispose();
                    c.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    doRetry = httpException("putJSON string", ex, retry--);
                }
            }
            cs.Dispose();
        }

        /// <summary>
        /// Sends a PUT through SendAsync and returns the 200 OK body deserialized as T, or
        /// default(T) for any other outcome.
        /// </summary>
        public T putJSON<T>(string url, object body, int retrys=3) {
            onConsole?.Invoke($"PutJSON<T> {retrys} {url}");
            T t = default(T);
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            // Serialization sits outside the try, so a serialization failure propagates to the
            // caller instead of passing through httpException.
            string b = JsonConvert.SerializeObject(body);
            onConsole?.Invoke($"BODY:[{b}]");
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry) {
                try {
                    // A new StringContent and HttpRequestMessage are built per attempt, since a
                    // request message can be sent only once.
                    StringContent c = new StringContent(b, System.Text.Encoding.UTF8, "application/json");
                    var method = new HttpMethod("PUT");
                    var request = new HttpRequestMessage(method, url) { Content = c };
                    var responseTask = _client.SendAsync(request);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    // The response task is disposed before the body is read; Response still refers
                    // to its result.
                    responseTask.Dispose();
                    var bodyTask = Response.Content.ReadAsStringAsync();
                    bodyTask.Wait();
                    string value = bodyTask.Result.TrimEnd(_trim);
                    string final = RemoveCRLF ? value.Replace("\r","").Replace("\n","") : value;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{final}] ");
                    switch (Response.StatusCode) {
                        case System.Net.HttpStatusCode.OK:
                            t = JsonConvert.DeserializeObject<T>(value, _settings);
                            break;
                    }

                    bodyTask.Dispose();
                    c.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    doRetry = httpException("putJSON<T>", ex, retry--);
                }
            }
            cs.Dispose();
            return t;
        }
        #endregion

        #region PATCH
        /// <summary>
        /// Builds the PATCH request as an HttpRequestMessage sent through SendAsync; as with
        /// postJSON, a 200 OK body is deserialized into T and anything else leaves default(T).
        /// </summary>
        public T patchJSON<T>(string url, object body, int retrys=3) {
            onConsole?.Invoke($"PatchJSON {retrys} {url}");
            T t = default(T);
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry) {
                try {
                    string b = JsonConvert.SerializeObject(body);
                    StringContent c = new StringContent(b, System.Text.Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{b}]");
                    var method = new HttpMethod("PATCH");
                    var request = new HttpRequestMessage(method, url) { Content = c };
                    Task<HttpResponseMessage> responseTask = _client.SendAsync(request);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    var bodyTask = responseTask.Result.Content.ReadAsStringAsync();
                    bodyTask.Wait();
                    string value = bodyTask.Result.TrimEnd(_trim);
                    string final = RemoveCRLF ? value.Replace("\r","").Replace("\n","") : value;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{final}] ");
                    switch (Response.StatusCode) {
                        case System.Net.HttpStatusCode.OK:
                            t = JsonConvert.DeserializeObject<T>(value, _settings);
                            break;
                    }

                    c.Dispose();
                    request.Dispose();
                    responseTask.Dispose();
                    bodyTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    doRetry = httpException("patchJSON<T>", ex, retry--);
                }
            }
            cs.Dispose();
            return t;
        }
        #endregion

        #region POST
        /// <summary>
        /// Posts the JSON body and reads the reply body only to log it; callers see the outcome
        /// through Response.
        /// </summary>
        public void postNoResponse(string url, object body, int retrys=3)
        {
            onConsole?.Invoke($"postNoResponse {retrys} {url}");
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry)
            {
                try
                {
                    string b = JsonConvert.SerializeObject(body);
                    StringContent c = new StringContent(b, System.Text.Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{b}]");
                    Task<HttpResponseMessage> responseTask = _client.PostAsync(url, c);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    var bodyTask = responseTask.Result.Content.ReadAsStringAsync();
                    bodyTask.Wait();
                    string value = bodyTask.Result.TrimEnd(_trim);
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{value}] ");
                    c.Dispose();
                    responseTask.Dispose();
                    bodyTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex)
                {
                    doRetry = httpException("postNoResponse", ex, retry--);
                }
            }
            cs.Dispose();
        }
        /// <summary>
        /// Posts the JSON body and returns the 200 OK reply deserialized as T, otherwise
        /// default(T).
        /// </summary>
        public T postJSON<T>(string url, object body, int retrys=3)
        {
            onConsole?.Invoke($"PostJSON {retrys} {url}");
            T t = default(T);
            CancellationTokenSource cs = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            var retry = retrys;
            bool doRetry = true;
            while (retry > 0 & doRetry) {
                try {
                    // Serialization here is inside the try, so an error reaches onException
                    // through httpException and the method returns default(T), unlike putJSON<T>.
                    string b = JsonConvert.SerializeObject(body);
                    StringContent c = new StringContent(b, System.Text.Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{b}]");
                    Task<HttpResponseMessage> responseTask = _client.PostAsync(url, c);
                    responseTask.Wait(cs.Token);
                    onConsole?.Invoke($"{retry} URL:[{responseTask.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = responseTask.Result;
                    var bodyTask = responseTask.Result.Content.ReadAsStringAsync();
                    bodyTask.Wait();
                    string value = bodyTask.Result.TrimEnd(_trim);
                    string final = RemoveCRLF ? value.Replace("\r","").Replace("\n","") : value;
                    onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{final}] ");
                    switch (Response.StatusCode) {
                        case System.Net.HttpStatusCode.OK:
                            t = JsonConvert.DeserializeObject<T>(value, _settings);
                            break;
                    }

                    c.Dispose();
                    responseTask.Dispose();
                    bodyTask.Dispose();
                    doRetry = false;
                }
                catch (Exception ex) {
                    doRetry = httpException("postJSON<T>", ex, retry--);
                }
            }
            cs.Dispose();
            return t;
        }

        #endregion

        #region Reading Response

        /// <summary>
        /// Reads the body of the stored Response synchronously, so a request must have set Response
        /// first.
        /// </summary>
        public string getContentString() {
            Task<string> body = Response.Content.ReadAsStringAsync();
            body.Wait();
            string s = body.Result;
            body.Dispose();
            return s;
        }

        /// <summary>
        /// Byte form of the same read, for replies that are not text.
        /// </summary>
        public byte[] getContentBytes() {
            Task<byte[]> body = Response.Content.ReadAsByteArrayAsync();
            body.Wait();
            byte[] b = body.Result;
            body.Dispose();
            return b;
        }

        /// <summary>
        /// Uses the same null-skipping settings as the request methods but deserializes whatever
        /// Response holds, whatever its status code.
        /// </summary>
        public T getContentJSON<T>() {
            return JsonConvert.DeserializeObject<T>(getContentString(), _settings);
        }
        #endregion
    }
}
