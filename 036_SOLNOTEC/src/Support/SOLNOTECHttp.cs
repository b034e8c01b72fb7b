/*
 * Wraps one HttpClient in synchronous GET, PUT, PATCH, POST and DELETE helpers that block on each
 * task, retry on failure and keep the last HttpResponseMessage in Response for later reads of
 * status, body or Set-Cookie headers. The constructor builds an owned client, optionally with a
 * cookie container; Link then sets the base address, timeout and Accept header, or first adopts a
 * caller's client, which Dispose then leaves open. Every request loop hands its exceptions to
 * httpException, which decides whether another attempt is made and, on the last one, may replace
 * Response with a synthetic status. Failures inside Link and the request loops are reported
 * through the onException, onTimeout and onInvalidUri callbacks rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Net.Security;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    public class SOLNOTECHttp : IDisposable
    {
        /// <summary>
        /// Receives progress text for each step, including URLs, request bodies, response bodies
        /// and cookie values; leaving it null silences all of them.
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Characters stripped from the end of response bodies by TrimEnd, so "ok\r\n" reads as
        /// "ok"; line breaks inside the body stay unless RemoveCRLF is set.
        /// </summary>
        private char[] _trim = new char[] { '\n', '\r' };

        /// <summary>
        /// Receives a context label and the exception for Link failures, unexpected exceptions and
        /// the final attempt of a failed request.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Raised on every attempt that fails with TaskCanceledException or TimeoutException, not
        /// only the last, before httpException decides whether to retry.
        /// </summary>
        public Action onTimeout;

        public Action onInvalidConnection;

        /// <summary>
        /// Raised when Link is given a string that Uri cannot parse.
        /// </summary>
        public Action onInvalidUri;

        // **Cookie handling – Option A (shared-args) **
        private bool _useCookies { get; set; }
        /// <summary>
        /// Exists only when cookies were enabled in the constructor; the cookie methods return
        /// early or return empty results while it is null.
        /// </summary>
        private CookieContainer _cookieContainer { get; set; }
        /// <summary>
        /// Set by Link from the base URL; AddCookie and ClearCookies scope cookies to it, and
        /// GetCookies falls back to it.
        /// </summary>
        private System.Uri _uri { get; set; }

        public string BaseURL { get; set; }
        /// <summary>
        /// Seconds; Link overwrites it with its own argument, whose default is 180. The client's
        /// own Timeout is what actually limits requests.
        /// </summary>
        public int TimeOut { get; set; } = 30;
        /// <summary>
        /// Last response received, or a synthetic 408 or 502 message after retries run out; the
        /// content helpers and GetCookie read from it.
        /// </summary>
        public HttpResponseMessage Response { get; set; }
        /// <summary>
        /// When true, string results have every CR and LF removed, not just the trailing ones.
        /// </summary>
        public bool RemoveCRLF { get; set; }

        private HttpClient _client { get; set; }
        private HttpClientHandler _handler { get; set; }
        /// <summary>
        /// Set to false once Link adopts a caller's client, so Dispose does not close it.
        /// </summary>
        private bool _ownsClient { get; set; } = true;
        /// <summary>
        /// Used only when deserializing: JSON nulls leave the target member untouched instead of
        /// assigning null to it.
        /// </summary>
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        // **Constructor with optional cookie-enable flag** 

        public SOLNOTECHttp(bool useCookies = false)
        {
            _useCookies = useCookies;
            // GZip and Deflate responses are decompressed by the handler, so the bodies read below
            // are already plain text.
            _handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            // Accepts a server certificate only when the platform reports no policy errors.
            _handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, ssl) => ssl == SslPolicyErrors.None;

            // Without this branch the handler keeps its own default container, which the cookie
            // methods never read, and _cookieContainer stays null.
            if (useCookies)
            {
                _cookieContainer = new CookieContainer();
                _handler.CookieContainer = _cookieContainer;
                _handler.UseCookies = true;
            }

            // The client is built over this handler, so disposing the client also releases the
            // handler.
            _client = new HttpClient(_handler);
        }

        /// <summary>
        /// Builds a standalone client with the same decompression and certificate rules but none of
        /// the cookie setup; passing it to Link(HttpClient, ...) marks it caller-owned.
        /// </summary>
        public static HttpClient establishClient()
        {
            return new HttpClient(new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                ServerCertificateCustomValidationCallback = (sender, cert, chain, ssl) => ssl == SslPolicyErrors.None
            });
        }

        public void Dispose()
        {
            onConsole?.Invoke("Http Dispose");
            // A client handed to Link belongs to the caller and is left open.
            if (_ownsClient)
                _client?.Dispose();
        }

        public bool Link(HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            // Every later request and header change goes to the caller's client; the false flag
            // keeps Dispose from closing it.
            _client = client;
            _ownsClient = false;
            return Link(baseUrl, seconds, mediaType);
        }

        /// <summary>
        /// Returns true only when every step succeeds; a malformed URL raises onInvalidUri and
        /// returns false, with BaseURL already set to that string.
        /// </summary>
        public bool Link(string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            try
            {
                BaseURL = baseUrl;
                // Parsed before the client is touched, so a malformed URL fails here and leaves
                // the client's timeout and base address as they were.
                _uri = new Uri(baseUrl);
                onConsole?.Invoke("Http Link " + baseUrl);
                TimeOut = seconds;
                // Timeout and BaseAddress can only be set before the client sends its first
                // request, so they are set only where they change.
                if (_client.Timeout != TimeSpan.FromSeconds(seconds)) _client.Timeout = TimeSpan.FromSeconds(seconds);
                if (_client.BaseAddress != new Uri(baseUrl)) _client.BaseAddress = new Uri(baseUrl);
                AddAcceptHeader("application/json");
                // ServicePointManager settings are static, so these three lines affect the whole
                // process, not only this instance.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) => ssl == SslPolicyErrors.None;
                return true;
            }
            catch (UriFormatException)
            {
                onInvalidUri?.Invoke();
            }
            catch (Exception ex)
            {
                onException?.Invoke("HTTP Link", ex);
            }
            return false;
        }

        #region -- COOKIES --

        /// <summary>
        /// Removes all cookies from the cookie container.
        /// </summary>
        public void ClearCookies()
        {
            // No-op when the instance was built without cookies.
            if (!_useCookies) return;

            onConsole?.Invoke("SOLNOTECHttp.ClearCookies()");
            // The handler's container cannot be swapped once a request has been sent, so the
            // cookies it holds for the last request and linked URIs are expired in place.
            foreach (Cookie c in GetCookies())
                c.Expired = true;
            if (_uri != null && _cookieContainer != null)
                foreach (Cookie c in _cookieContainer.GetCookies(_uri))
                    c.Expired = true;
        }

        /// <summary>
        /// Adding Cookies the the Container. Name/Value pair
        /// </summary>
        public void AddCookies(List<KeyValuePair<string, string>> cookies)
        {
            if (!_useCookies || cookies == null) return;

            foreach (var kvp in cookies)
                AddCookie(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Adds a Cookie for the Container. Name/Value pair
        /// </summary>
        public void AddCookie(string name, string value)
        {
            // Silently skipped without cookies, with an empty name, or without a container.
            if (!_useCookies) return;
            if (string.IsNullOrEmpty(name)) return;
            if (_cookieContainer == null) return;

            // Secure makes the container include this cookie only for https URIs, and Path "/"
            // matches every path on the host.
            var cookie = new Cookie(name, value)
            {
                Path = "/",
                Secure = true,
                HttpOnly = true
            };

            try
            {
                // The linked URI wins over the client's base address; if neither exists the cookie
                // is dropped without a message.
                Uri target = _uri ?? _client?.BaseAddress;
                if (target != null)
                {
                    // The container throws for names or values it rejects; that is caught and
                    // reported under the label AddCookie.
                    _cookieContainer.Add(target, cookie);
                    onConsole?.Invoke($"SOLNOTECHttp.AddCookie[{cookie.Name}]={cookie.Value}");
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("AddCookie", ex);
            }
        }

        /// <summary>
        /// Gets all Cookies from the container.
        /// </summary>
        public CookieCollection GetCookies()
        {
            // Returns an empty collection, never null, so callers can iterate the result without
            // checks.
            if (!_useCookies || _cookieContainer == null)
                return new CookieCollection();

            Uri uri = null;
            // The URI of the last request comes first, then the linked URI, then the base address;
            // the container returns only cookies whose domain and path match the chosen one.
            if (Response?.RequestMessage != null)
                uri = Response.RequestMessage.RequestUri;
            if (uri == null)
                uri = _uri ?? _client?.BaseAddress;

            if (uri == null)
                return new CookieCollection();

            return _cookieContainer.GetCookies(uri);
        }

        public KeyValuePair<string, string> GetCookie(string name)
        {
            // A null or empty name returns that name with a null value, the same shape as a cookie
            // that was not found.
            if (string.IsNullOrEmpty(name))
                return new KeyValuePair<string, string>(name, null);

            // The last response's Set-Cookie headers are searched before the container, so a
            // cookie just issued is found even when cookies are disabled.
            if (Response != null &&
                Response.Headers.TryGetValues("Set-Cookie", out var setCookieHeaders))
            {
                foreach (var sc in setCookieHeaders ?? Enumerable.Empty<string>())
                {
                    // Matching is a case-insensitive prefix test on the name plus '=', so "sid"
                    // matches "SID=1; Path=/" but not "sid2=1".
                    if (sc.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        var kvp = SplitCookie(sc);
                        onConsole?.Invoke($"SOLNOTECHttp GetCookie (header)[{kvp.Key}]:[{kvp.Value}]");
                        return kvp;
                    }
                }
            }

            // Falls back to the cookies GetCookies selects for its chosen URI; the first
            // case-insensitive name match wins.
            if (_useCookies && _cookieContainer != null)
            {
                foreach (Cookie c in GetCookies())
                {
                    if (c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        onConsole?.Invoke($"SOLNOTECHttp GetCookie (container)[{c.Name}]:[{c.Value}]");
                        return new KeyValuePair<string, string>(c.Name, c.Value);
                    }
                }
            }

            // Not found
            return new KeyValuePair<string, string>(name, null);
        }

        /// <summary>
        /// Splits a Cookie into a name value pair.
        /// </summary>
        public static KeyValuePair<string, string> SplitCookie(string cookie)
        {
            // Example: "sid=abc; Path=/" is cut to "sid=abc" here and then becomes ("sid", "abc").
            string cookieNameValueData = stripSemiColonFirst(cookie);
            // Splitting into at most two parts keeps any later '=' in the value, so "t=a=b" gives
            // ("t", "a=b"); text without '=' comes back as the key with a null value.
            string[] parts = cookieNameValueData.Split(new[] { '=' }, 2);
            if (parts.Length != 2)
                return new KeyValuePair<string, string>(cookieNameValueData, null);

            return new KeyValuePair<string, string>(
                parts[0].Trim(),
                parts[1].Trim()
            );
        }

        /// <summary>
        /// A Utility function
        /// </summary>
        public static string stripSemiColonFirst(string data)
        {
            // Returns everything before the first ';', or the whole string when there is none; a
            // null argument throws.
            return data.Split(';')[0];
        }
        #endregion

        #region -- HEADERS --

        public void AddDefaultHeader(string key, string value) {
            if (string.IsNullOrEmpty(key)) return;
            // Removing first makes this a replace rather than an append, and an empty value just
            // deletes the header.
            _client.DefaultRequestHeaders.Remove(key);
            if (string.IsNullOrEmpty(value)) return;
            // TryAddWithoutValidation skips typed header parsing, so the value is stored as given.
            _client.DefaultRequestHeaders.TryAddWithoutValidation(key, value);
        }
        public void AddAcceptHeader(string value = "application/json") {
            // Clearing first leaves exactly one Accept value on the client.
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(value));
        }
        public void ClearDefaultHeaders() {
            // Also drops the Accept header set by Link and any Authorization header set by the
            // methods below.
            _client.DefaultRequestHeaders.Clear();
        }

        public void AddBasicAuthentication(string username, string password)
        {
            onConsole?.Invoke("AddBasicAuthentication " + username);
            // Credentials are joined as user:password, encoded as UTF-8 and then Base64; for
            // example "a" and "b" give "YTpi".
            var svcCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            // Goes through AddDefaultHeader, so it replaces any earlier Authorization header,
            // including a bearer one.
            AddDefaultHeader("Authorization", "Basic " + svcCredentials);
        }

        public void AddBearerAuthentication(string token)
        {
            onConsole?.Invoke("AddBearerAuthentication");
            // Also replaces any earlier Authorization header; a null or empty token still yields
            // the non-empty value "Bearer ", which is stored.
            AddDefaultHeader("Authorization", "Bearer " + token);
        }
        #endregion

        #region -- GET --

        /// <summary>
        /// Sends a GET and keeps the message in Response without reading the body, leaving that to
        /// getContentString or getContentBytes.
        /// </summary>
        public void getNoResponse(string url, int retries = 3)
        {
            onConsole?.Invoke(string.Format("GetNoContent {0}:[{1}]", retries, url));
            int count = retries;
            bool attempt = true;
            // Runs at most retries attempts; success clears attempt, and each failure passes the
            // current count to httpException before decrementing it, so only the attempt made with
            // count 1 is final. With retries 3 and a persistent HttpRequestException,
            // httpException sees 3, 2 and 1, and only the third call reports the error. A retries
            // value of 0 or less sends nothing and leaves Response as it was.
            while (count > 0 & attempt)
            {
                try
                {
                    var tResponse = _client.GetAsync(url);
                    // Wait blocks the calling thread until the request completes and wraps any
                    // failure in AggregateException, which httpException unwraps.
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;

                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0}",Response.StatusCode));
                    // Disposes the task only; the HttpResponseMessage stays in Response and
                    // remains readable.
                    tResponse.Dispose();
                    attempt = false;
                }
                catch (Exception ex)
                {
                    attempt = httpException("getString", ex, count--);
                }
            }
        }

        /// <summary>
        /// A GET function that returns string for URL using the established HttpClient.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="retries"></param>
        public string getString(string url, int retries = 3)
        {
            onConsole?.Invoke(string.Format("GetString {0}:[{1}]", retries, url));
            // Returned unchanged when every attempt fails, so an empty string can mean failure or
            // an empty body.
            string result = "";
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    var tResponse = _client.GetAsync(url);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;

                    var taskRS = Response.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    // Example: "a\r\nb\r\n" is trimmed to "a\r\nb", and with RemoveCRLF the next
                    // line turns it into "ab".
                    string content = taskRS.Result.TrimEnd(_trim);
                    string response = RemoveCRLF ? content.Replace("\r", "").Replace("\n", "") : content;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ",Response.StatusCode, response));
                    // The body is returned whatever the status code; only Response.StatusCode
                    // tells an error page apart from data.
                    result = response;
                    tResponse.Dispose();
                    taskRS.Dispose();
                    attempt = false;
                }
                catch (Exception ex)
                {
                    attempt = httpException("getString", ex, count--);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true when the calling loop should try again. retry is the loop's counter, where
        /// 1 marks the last attempt; non-final timeouts, cancellations and request errors return
        /// true, and any other exception ends the loop at once.
        /// </summary>
        private bool httpException(string caller, Exception ex, int retry = 1)
        {
            onConsole?.Invoke(string.Format("httpException {0} ", retry));

            // GetBaseException walks to the innermost exception, so a wrapper that carries its own
            // inner exception is classified by that inner one.
            var baseEx = ex.GetBaseException();
            switch (baseEx)
            {
                // TaskCanceledException derives from OperationCanceledException, so it must be
                // matched before that case to count as a timeout; HttpClient reports its own
                // Timeout expiring this way.
                case TaskCanceledException _:
                case TimeoutException _:
                    onTimeout?.Invoke();
                    // Response becomes a synthetic 408 on every timed-out attempt, not only the
                    // last.
                    setResponse(HttpStatusCode.RequestTimeout);
                    return retry == 1 ? false : true;

                // Other cancellations are reported and turned into a 408 only on the final
                // attempt.
                case OperationCanceledException _:
                    if (retry == 1)
                    {
                        onException?.Invoke("OperationCancelled:" + caller, ex);
                        setResponse(HttpStatusCode.RequestTimeout);
                        return false;
                    }
                    return true;

                // Request-level failures are reported and become a synthetic 502 only on the final
                // attempt.
                case HttpRequestException _:
                    if (retry == 1)
                    {
                        onException?.Invoke("HttpRequestException:" + caller, ex);
                        setResponse(HttpStatusCode.BadGateway);
                        return false;
                    }
                    return true;

                // Anything else, such as a JSON parse error, is reported and stops retrying
                // immediately, leaving Response as whatever was last stored in it.
                default:
                    onException?.Invoke(caller, ex);
                    return false;
            }

            // Disposes the previous response before replacing it, so that message's content can no
            // longer be read through Response.
            void setResponse(HttpStatusCode status)
            {
                Response?.Dispose();
                Response = new HttpResponseMessage(status);
            }
        }


        /// <summary>
        /// A GET function that returns JSON formated data for the URL using the established HttpClient.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="retries"></param>
        public T getJSON<T>(string url, int retries = 3)
        {
            onConsole?.Invoke(string.Format("GetJSON {0}:[{1}]", retries, url));
            // default(T) is returned for non-200 statuses and when every attempt fails.
            T result = default(T);
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    var tResponse = _client.GetAsync(url);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;

                    var taskRS = Response.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    string content = taskRS.Result.TrimEnd(_trim);
                    string response = RemoveCRLF ? content.Replace("\r", "").Replace("\n", "") : content;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ",Response.StatusCode, response));

                    // Only 200 is deserialized; 201 or 204 also yield default(T), though the body
                    // is still logged.
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        // Parses the trimmed body rather than the CR/LF-stripped copy, so
                        // RemoveCRLF never alters JSON string values.
                        result = JsonConvert.DeserializeObject<T>(content, _settings);
                    }

                    tResponse.Dispose();
                    taskRS.Dispose();
                    attempt = false;
                }
                catch(Exception ex)
                {
                    attempt = httpException("getJSON<T>", ex, count--);
                }
            }
            return result;
        }
        #endregion

        #region -- DELETE --

        /// <summary>
        /// Same retry loop as getNoResponse, with DELETE; only the status is kept and the body is
        /// left unread.
        /// </summary>
        public void deleteNoResponse(string url, int retries = 3)
        {
            onConsole?.Invoke(string.Format("deleteNoResponse {0} {1}", retries, url));
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    var tResponse = _client.DeleteAsync(url);
                    tResponse.Wait();

                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0}",Response.StatusCode));

                    tResponse.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("deleteNoResponse", ex, count--); }
            }
        }
        #endregion

        #region - PUT -

        public void putNoResponse(string url, int retries = 3)
        {
            onConsole?.Invoke(string.Format("putNoResponse {0} {1}", retries, url));
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    // Null content sends a PUT with no body.
                    var tResponse = _client.PutAsync(url, null);
                        tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0}",Response.StatusCode));

                    tResponse.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("putNoResponse", ex, count--); }
            }
        }

        public void putNoResponseContent(string url, string content, int retries = 3)
        {
            onConsole?.Invoke($"putNoResponseContent {retries} {url}  [{content}]");
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                StringContent data = null;
                try
                {
                    // A fresh StringContent is built for each attempt and disposed in finally, so
                    // each retry sends its own body and none outlives its attempt.
                    data = new StringContent(content, Encoding.UTF8, "text/plain");
                    var tResponse = _client.PutAsync(url, data);
                        tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0}",Response.StatusCode));

                    tResponse.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("putNoResponse", ex, count--); }
                finally
				{
                    data?.Dispose();
				}
            }
        }
        /// <summary>
        /// Serializes body without _settings; the response body is not read, only the message kept
        /// in Response.
        /// </summary>
        public void putJSON(string url, object body, int retries = 3)
        {
            onConsole?.Invoke(string.Format("PutJSON {0} {1}", retries, url));
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    // Serialization happens inside the try, so a body that cannot be serialized
                    // reaches httpException's default case and ends the loop without sending
                    // anything.
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("BODY:[" + json + "]");
                    var tResponse = _client.PutAsync(url, data);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0}",Response.StatusCode));

                    tResponse.Dispose();
                    data.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("putJSON string", ex, count--); }
            }
        }

        /// <summary>
        /// Sends PUT through an explicit HttpRequestMessage; request and content are disposed in
        /// finally on every attempt, whether it succeeded or failed.
        /// </summary>
        public T putJSON<T>(string url, object body, int retries = 3)
        {
            onConsole?.Invoke(string.Format("PutJSON<T> {0} {1}", retries, url));
            T result = default(T);
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                HttpRequestMessage request = null;
                StringContent data = null;
                try
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                    data = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("BODY:[" + json + "]");
                    request = new HttpRequestMessage(new HttpMethod("PUT"), url) { Content = data };
                    var tResponse = _client.SendAsync(request);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;

                    tResponse.Dispose();

                    var taskRS = Response.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    string resp = taskRS.Result.TrimEnd(_trim);
                    string response = RemoveCRLF ? resp.Replace("\r", "").Replace("\n", "") : resp;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ", Response.StatusCode, response));
                    // Deserializes the trimmed body only on 200; any other status returns
                    // default(T).
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(resp, _settings);
                    }
                    taskRS.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("putJSON<T>", ex, count--); }
                finally
				{
                    request?.Dispose();
                    data?.Dispose();
				}
            }
            return result;
        }

        public T patchJSON<T>(string url, object body, int retries = 3)
        {
            onConsole?.Invoke(string.Format("PatchJSON {0} {1}", retries, url));
            T result = default(T);
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                HttpRequestMessage request = null;
                StringContent data = null;
                try
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                    data = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("BODY:[" + json + "]");
                    // PATCH is built from its method name string; apart from the verb this follows
                    // putJSON<T> step for step.
                    request = new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = data };
                    var tResponse = _client.SendAsync(request);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;

                    var taskRS = Response.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    string content = taskRS.Result.TrimEnd(_trim);
                    string response = RemoveCRLF ? content.Replace("\r", "").Replace("\n", "") : content;
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ", Response.StatusCode, response));
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(content, _settings);
                    }
                    tResponse.Dispose();
                    taskRS.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("patchJSON<T>", ex, count--); }
                finally
				{
                    request?.Dispose();
                    data?.Dispose();
				}
            }
            return result;
        }
        #endregion

        #region - POST -

        /// <summary>
        /// A POST function
        /// </summary>
        /// <param name="url"></param>
        /// <param name="retries"></param>
        public void postNoResponse(string url, int retries = 3)
        {
            onConsole?.Invoke(string.Format("postNoResponse {0} {1}", retries, url));
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    // Posts with no content; the body is read only to be logged, and Response
                    // keeps the message.
                    var tResponse = _client.PostAsync(url, null);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    var taskRS = tResponse.Result.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    string content = taskRS.Result.TrimEnd(_trim);
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ", Response.StatusCode, content));

                    tResponse.Dispose();
                    taskRS.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("postNoResponse", ex, count--); }
            }
        }

        /// <summary>
        /// A POST function that preforms a task with the establish HttpClient.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <param name="retries"></param>
        public void postNoResponseContent(string url, object body, int retries = 3)
        {
            onConsole?.Invoke(string.Format("postNoResponseContent {0} {1} [{2}]", retries, url, body));
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    var content = (HttpContent)null;
                    // A Dictionary<string, string> is sent as application/x-www-form-urlencoded
                    // and anything else as its ToString() text in text/plain; a null body throws
                    // here, reaches onException and ends the retries.
                    if (body is Dictionary<string, string> dict)
                    {
                        content = new FormUrlEncodedContent(dict);
                    }
                    else
                    {
                        content = new StringContent(body.ToString(), Encoding.UTF8, "text/plain");
                        onConsole?.Invoke($"BODY:[{body}]");
                    }
                    
                    var tResponse = _client.PostAsync(url, content);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    var taskRS = tResponse.Result.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    string resp = taskRS.Result.TrimEnd(_trim);
                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ", Response.StatusCode, resp));

                    content.Dispose();
                    tResponse.Dispose();
                    taskRS.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("postNoResponse", ex, count--); }
            }
        }

        /// <summary>
        /// Posts a form or JSON body and deserializes a 200 response into T; any other outcome
        /// returns default(T).
        /// </summary>
        public T postJSON<T>(string url, object body, int retries = 3)
        {
            onConsole?.Invoke(string.Format("PostJSON {0} {1}", retries, url));
            T result = default(T);
            int count = retries;
            bool attempt = true;
            while (count > 0 & attempt)
            {
                try
                {
                    // if using cookies log if we are asking for any.  Debug
                    if (_useCookies && _handler != null && !string.IsNullOrEmpty(BaseURL))
                    {
                        System.Uri showcookie = new System.Uri(BaseURL + url);
                        string cookie = _handler.CookieContainer.GetCookieHeader(showcookie);
                        onConsole?.Invoke($"SOLNOTECHttp.postJSON Cookies[{cookie}]");
                    }

                    var data = (HttpContent)null;
                    // Dictionaries are form-encoded; every other body, including null, is
                    // serialized to JSON, where null becomes the text "null".
                    if (body is Dictionary<string, string> dict)
                    {
                        data = new FormUrlEncodedContent(dict);
                    }
                    else
                    {
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                        data = new StringContent(json, Encoding.UTF8, "application/json");
                        onConsole?.Invoke($"BODY:[{json}]");
                    }
                    
                    var tResponse = _client.PostAsync(url, data);
                    tResponse.Wait();
                    onConsole?.Invoke(string.Format("{0} URL:[{1}]", count, tResponse.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = tResponse.Result;
                    var taskRS = tResponse.Result.Content.ReadAsStringAsync();
                    taskRS.Wait();
                    string content = taskRS.Result.TrimEnd(_trim);
                    string response = RemoveCRLF ? content.Replace("\r", "").Replace("\n", "") : content;

                    onConsole?.Invoke(string.Format("RESPONSE: SC:{0} [{1}] ", Response.StatusCode, response));
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(content, _settings);
                    }

                    data.Dispose();
                    tResponse.Dispose();
                    taskRS.Dispose();
                    attempt = false;
                }
                catch (Exception ex) { attempt = httpException("postJSON<T>", ex, count--); }
            }
            return result;
        }
        #endregion

        #region - CONTENT -

        /// <summary>
        /// Rereads the stored response body; HttpClient buffers responses by default, so this still
        /// works after a request helper has already read it.
        /// </summary>
        public string getContentString()
        {
            if (Response == null) return "";
            var tResponse = Response.Content.ReadAsStringAsync();
            tResponse.Wait();
            string result = tResponse.Result;
            tResponse.Dispose();
            return result;
        }

        public byte[] getContentBytes()
        {
            // Returns null rather than an empty array when Response is null.
            if (Response == null) return null;
            var tResponse = Response.Content.ReadAsByteArrayAsync();
            tResponse.Wait();
            byte[] result = tResponse.Result;
            tResponse.Dispose();
            return result;
        }

        public T getContentJSON<T>()
        {
            // Parses the same text getContentString returns, using _settings, regardless of the
            // response's status code.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(getContentString(), _settings);
        }

        /// <summary>
        /// Resolves this host's own name and returns the first non-loopback IPv4 address in the
        /// order DNS lists them, or an empty string when there is none.
        /// </summary>
        public static string getIPAddress()
        {
            foreach (var ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                {
                    return ip.ToString();
                }
            }
            return "";
        }
        #endregion
    }
}
