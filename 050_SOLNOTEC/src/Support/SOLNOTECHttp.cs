using Newtonsoft.Json;
using System.Text;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Wraps a caller-supplied HttpClient with blocking calls and per-call retries. The last reply
    /// is kept in Response, and the client itself is never disposed here.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onTimeout;
        public Action onInvalidConnection;
        public Action onInvalidUri;

        private string _BaseURL;
        private HttpResponseMessage _Response;
        private bool _RemoveCRLF;
        private HttpClient _httpClient;
        private int _TimeOut = 30;

        /// <summary>
        /// TrimEnd removes any trailing run of these in either order, e.g. "ok\r\n\r\n" becomes
        /// "ok". Line breaks inside the body stay unless RemoveCRLF is set.
        /// </summary>
        private readonly char[] CRLF = new char[] { '\n', '\r' };

        /// <summary>
        /// With Ignore, a JSON null leaves the target member at its initialised value instead of
        /// assigning null.
        /// </summary>
        private readonly JsonSerializerSettings _jsettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public SOLNOTECHttp() { }

        /// <summary>
        /// Setup the http client and related settings
        /// </summary>
        /// <param name="baseUrl">URI schema://domain:port</param>
        /// <param name="seconds">Number of seconds to wait before a timeout (default 180)</param>
        /// <param name="mediaType">Default media type header (default 'application/json')</param>
        /// <returns></returns>
        public bool Link(HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            try
            {
                _httpClient = client;
                // BaseURL is stored before the Uri is parsed, so after an invalid address it still
                // holds the rejected string.
                BaseURL = baseUrl;
                onConsole?.Invoke($"Finished Linking HttpClient to {baseUrl}");
                // This also sets the lifetime of the cancellation token most request methods
                // create. The 180-second default here replaces the field's initial 30.
                TimeOut = seconds;                                                  // set default 'real' timeout
                // HttpClient throws if Timeout or BaseAddress is changed after its first request.
                // Assigning only when the value differs lets Link run again on a used client with
                // unchanged settings.
                if (_httpClient.Timeout != TimeSpan.FromSeconds(seconds)) _httpClient.Timeout = TimeSpan.FromSeconds(seconds);                // set the manager timeout. with a default 100 seconds, this could time out first. 
                if (_httpClient.BaseAddress != new Uri(baseUrl)) _httpClient.BaseAddress = new Uri(baseUrl);
                AddAcceptHeader(mediaType);                                         // Set Accept header information in default header information, 'application/json' is for version 1.2.93
                // ServicePointManager settings are process-wide and affect every connection in the
                // application, not only this client.
                ServicePointManager.Expect100Continue = false;                     // disable 100-Continue response, also known as 'header-only request'
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                return true;
            }
            catch (UriFormatException)
            {
                // Reached from new Uri(baseUrl). By then the client, BaseURL, TimeOut and
                // HttpClient.Timeout have already been updated.
                onInvalidUri?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("Unable to Link to HttpClient", e);
            }

            return false;
        }

        /// <summary>
        /// Authorization takes a single value, so a second authentication call throws unless
        /// ClearDefaultHeaders runs first.
        /// </summary>
        public void AddDefaultHeader(string key, string value)
        {
            _httpClient.DefaultRequestHeaders.Add(key, value);
        }

        public void AddAcceptHeader(string value = "application/json")
        {
            // The list is cleared first so repeated Link calls do not stack Accept values.
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(value));
        }

        public void ClearDefaultHeaders()
        {
            // This also removes the Accept header set by Link, so call AddAcceptHeader again
            // afterwards if it is still wanted.
            _httpClient.DefaultRequestHeaders.Clear();
        }

        public void AddBasicAuthetication(string username, string password)
        {
            onConsole?.Invoke($"Adding basic authentication,,, Username: {username}");
            // Example: "user" and "pass" encode "user:pass" as "dXNlcjpwYXNz". A colon in the
            // username cannot be told apart from the separator.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            AddDefaultHeader("Authorization", "Basic " + credentials);
        }

        public void AddBearerAuthetication(string token)
        {
            onConsole?.Invoke("Adding bearer authentication");
            AddDefaultHeader("Authorization", "Bearer " + token);
        }

        /// <summary>
        /// Releases only the last Response. The HttpClient belongs to whoever passed it to Link.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Disposing HttpClient...");
            Response?.Dispose();
        }

        /// <summary>
        /// Full schema://domain:port address, example: https://api.example:80
        /// </summary>
        public string BaseURL { get { return _BaseURL; } set { _BaseURL = value; } }
        /// <summary>
        /// Request Response from HTTP
        /// </summary>
        public HttpResponseMessage Response { get { return _Response; } set { _Response = value; } }
        /// <summary>
        /// If the Response comes back with <CR> <LF> characters, remove them and localize response to single line string
        /// </summary>
        public bool RemoveCRLF { get { return _RemoveCRLF; } set { _RemoveCRLF = value; } }
        /// <summary>
        /// Actual timeout before giving up, Default 30 seconds. Not in user manual!
        /// </summary>
        public int TimeOut { get { return _TimeOut; } set { _TimeOut = value; } }

        //Public Methods

        /// <summary>
        /// Standard http GET transaction
        /// </summary>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        /// <returns>string</returns>
        public string getString(string url, int retrys = 3)
        {
            onConsole?.Invoke($"Start GetString {retrys}:{url}");
            var msg = string.Empty;

            var r = retrys;
            var retry = true;
            // If retrys is 0 or less, no request is made and the initial value is returned.
            while (r > 0 & retry)
            {
                try
                {
                    var task = _httpClient.GetAsync(url);
                    task.Wait();
                    onConsole?.Invoke($"Awaited GetString {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    var tsk = task.Result.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var resp = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    // Example: "a\r\nb\r\n" trims to "a\r\nb", which becomes "ab" when RemoveCRLF
                    // is set.
                    var data = RemoveCRLF ? resp.Replace("\r", string.Empty).Replace("\n", string.Empty) : resp;
                    onConsole?.Invoke($"Finished GetString {Response.StatusCode} :{data}");
                    msg = data;

                    task.Dispose();
                    tsk.Dispose();

                    retry = false;
                }
                catch (Exception e)
                {
                    // r-- passes the current count and then decrements it. With retrys = 3, the
                    // attempts pass 3, 2 and 1, and the one passing 1 is final.
                    retry = handleReturnException("getString", e, r--);
                }
            }

            return msg;
        }

        /// <summary>
        /// Decides whether the calling loop tries again: true means retry. r is the attempt count
        /// before the caller's decrement, so r == 1 marks the last attempt. Exceptions outside the
        /// three handled kinds are reported once and never retried, and Response is left as it was.
        /// </summary>
        private bool handleReturnException(string exceptionSource, Exception e, int r)
        {
            onConsole?.Invoke($"Exception during {r} remaining");
            // Task.Wait wraps failures in AggregateException, so the innermost exception is tested
            // instead.
            var b = e.GetBaseException();                                               // refine the exception
            // No placeholder is set here, so after the last timeout Response still holds whatever
            // the previous request left.
            if (b is TimeoutException)
            {
                onTimeout?.Invoke();
                if (r == 1) return false;
                return true;
            }
            else if (b is OperationCanceledException)
            {
                if (r == 1)
                {
                    // A placeholder 404 replaces the Response left by an earlier call, so callers
                    // that read Response.StatusCode see this call's failure.
                    Response = new HttpResponseMessage();
                    Response.StatusCode = HttpStatusCode.NotFound;
                    return false;
                }
                return true;
            }
            else if (b is HttpRequestException)
            {
                if (r == 1)
                {
                    Response = new HttpResponseMessage();
                    Response.StatusCode = HttpStatusCode.NotFound;
                    return false;
                }
                return true;
            }
            else {
                onException?.Invoke(exceptionSource, e);                                 // generic unexpected exception display.
            }

            return false;
        }

        /// <summary>
        /// Standard http GET transaction w/ JSON deserilization
        /// </summary>
        /// <typeparam name="T">Expected JSON object that will be deserilized from the response</typeparam>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        /// <returns>Type T</returns>
        public T getJSON<T>(string url, int retrys = 3)
        {
            onConsole?.Invoke($"Start GetJSON {retrys}:{url}");
            // One token covers every attempt of this call, so TimeOut bounds the total of all
            // retries. Once it fires, each remaining Wait throws at once and the loop ends on the
            // placeholder 404. The token only ends the wait: GetAsync was not given it, so the
            // request runs on until HttpClient.Timeout.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)
            var r = retrys;
            var retry = true;
            var o = default(T);
            while (r > 0 & retry)
            {
                try
                {
                    var task = _httpClient.GetAsync(url);
                    task.Wait(cts.Token);
                    onConsole?.Invoke($"Awaited GetJSON {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    var tsk = task.Result.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var resp = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    var data = RemoveCRLF ? resp.Replace("\r", string.Empty).Replace("\n", string.Empty) : resp;
                    onConsole?.Invoke($"Finished GetJSON {Response.StatusCode} :{data}");

                    // respond only when 200
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        // Deserializes resp, not data, so RemoveCRLF only affects the logged text.
                        // A JSON parse failure goes to the generic branch: it is reported, not
                        // retried, and the result stays default(T).
                        o = JsonConvert.DeserializeObject<T>(resp, _jsettings);
                    }

                    task.Dispose();
                    tsk.Dispose();

                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("getJSON", e, r--);
                }
            }

            cts.Dispose();

            return o;
        }

        /// <summary>
        /// Standard http DELETE transaction
        /// </summary>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        public void deleteNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke($"Start DeleteNoResponse {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)
            var r = retrys;
            var retry = true;
            while (r > 0 & retry)
            {
                try
                {
                    var task = _httpClient.DeleteAsync(url);
                    task.Wait(cts.Token);                                                   // block until http returns    
                    onConsole?.Invoke($"Awaited DeleteNoResponse {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    onConsole?.Invoke($"Finished DeleteNoResponse :{Response.StatusCode}");
                    task.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("DeleteNoResponse", e, r--);
                }
            }

            cts.Dispose();
        }

        /// <summary>
        /// Standard http PUT resource transaction
        /// </summary>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        public void putNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke($"Start PutNoResponse {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)
            var r = retrys;
            var retry = true;
            while (r > 0 & retry)
            {
                try
                {
                    // Passing null content sends the PUT with no body.
                    var task = _httpClient.PutAsync(url,null);
                    task.Wait(cts.Token);                                                   // block until http returns    
                    onConsole?.Invoke($"Awaited PutNoResponse {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    onConsole?.Invoke($"Finished PutNoResponse :{Response.StatusCode}");
                    task.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("PutNoResponse", e, r--);
                }
            }

            cts.Dispose();
        }

        /// <summary>
        /// Standard http PUT resource transaction
        /// </summary>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        public void putNoResponseContent(string url, string content, int retrys = 3)
        {
            onConsole?.Invoke($"Start putNoResponseContent {retrys}:{url}:{content}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)
            var r = retrys;
            var retry = true;
            while (r > 0 & retry)
            {
                try
                {
                    // A null content string makes StringContent throw, which goes to the generic
                    // branch and is not retried.
                    var request = new StringContent(content, Encoding.UTF8, "application/json");
                    var task = _httpClient.PutAsync(url, request);
                    task.Wait(cts.Token);                                                   // block until http returns    
                    onConsole?.Invoke($"Awaited putNoResponseContent {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    onConsole?.Invoke($"Finished putNoResponseContent :{Response.StatusCode}");
                    task.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("PutNoResponse", e, r--);
                }
            }

            cts.Dispose();
        }

        /// <summary>
        /// Standard http PUT resource transaction
        /// </summary>
        /// <typeparam name="object">Expected JSON object that will be serialized to the server as body</typeparam>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        public void putJSON(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"Start PutJSON {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)
            var r = retrys;
            var retry = true;
            while (r > 0 & retry)
            {
                try
                {
                    // The body is serialized again on every attempt with default settings, so null
                    // members are sent as JSON null.
                    var json = JsonConvert.SerializeObject(body);                       // Newton's Serialization has much more flexibility than underlying Crestron Method, will be a default method later.
                    var request = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("JSON Body: " + json + "\r\n");
                    var task = _httpClient.PutAsync(url, request);                      // nuisance new warning about inconsistent return type(this PUT route does not have a response)
                    task.Wait(cts.Token);                                               // block until http returns    
                    onConsole?.Invoke($"Awaited PutJSON {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    onConsole?.Invoke($"Finished PutJSON :{Response.StatusCode}");
                    task.Dispose();
                    request.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("putJSON", e, r--);
                }
            }

            cts.Dispose();
        }

        /// <summary>
        /// Standard http PUT resource transaction w/ JSON deserilization
        /// </summary>
        /// <typeparam name="object">Expected JSON object that will be serialized to the server as body</typeparam>
        /// <typeparam name="T">Expected JSON object that will be deserilized from the response</typeparam>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        /// <returns>Type T</returns>
        public T putJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"Start PutJSON {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)
            // This serialization runs outside the retry loop's try, so a failure here reaches the
            // caller as an exception instead of going to handleReturnException. Default settings
            // are used, not _jsettings, so null members are written as JSON null.
            var json = JsonConvert.SerializeObject(body);                               // Newton's Serialization has much more flexibility than underlying Crestron Method, will be a default method later.
            onConsole?.Invoke("JSON Body: " + json + "\r\n");

            var r = retrys;
            var retry = true;
            var o = default(T);
            while (r > 0 & retry)
            {
                try
                {
                    var request = new StringContent(json, Encoding.UTF8, "application/json");
                    // An HttpRequestMessage cannot be sent twice, so each attempt builds a new
                    // message and content from the json serialized once above.
                    var req = new HttpRequestMessage(new HttpMethod("PUT"), url) { Content = request }; // required since this Http Client wrapper does not take an additional parameter (HttpContent)   
                    var task = _httpClient.SendAsync(req);
                    task.Wait(cts.Token);           // default to 30 seconds originally, now we get to define our own timeout (debug PutJSON version was overriding the 30 second TimeSpan without the use of a cancellation token.
                    onConsole?.Invoke($"Awaited PutJSON {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    // Only the task is released here. Response keeps the message, so its content
                    // can still be read below.
                    task.Dispose();
                    var tsk = Response.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var resp = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    var data = RemoveCRLF ? resp.Replace("\r", string.Empty).Replace("\n", string.Empty) : resp;
                    onConsole?.Invoke($"Finished PutJSON {Response.StatusCode} :{data}");

                    // respond only when 200
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        o = JsonConvert.DeserializeObject<T>(resp, _jsettings);
                    }

                    tsk.Dispose();
                    request.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("putJSON", e, r--);
                }
            }

            cts.Dispose();

            return o;
        }

        /// <summary>
        /// Standard http PATCH resource transaction w/ JSON deserilization
        /// </summary>
        /// <typeparam name="object">Expected JSON object that will be serialized to the server as body</typeparam>
        /// <typeparam name="T">Expected JSON object that will be deserilized from the response</typeparam>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        /// <returns>Type T</returns>
        public T patchJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"Start PatchJSON {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)

            var r = retrys;
            var retry = true;
            var o = default(T);
            while (r > 0 & retry)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);                       // Newton's Serialization has much more flexibility than underlying Crestron Method, will be a default method later.
                    var request = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("JSON Body: " + json + "\r\n");

                    // Built by hand because HttpClient on this framework has no PATCH helper. A
                    // new message is built on each attempt, since a sent one cannot be reused.
                    var req = new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = request }; // required since this Http Client wrapper does not take an additional parameter (HttpContent)   
                    var task = _httpClient.SendAsync(req);
                    task.Wait(cts.Token);           // default to 30 seconds originally, now we get to define our own timeout (debug PutJSON version was overriding the 30 second TimeSpan without the use of a cancellation token.
                    onConsole?.Invoke($"Awaited PatchJSON {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    var tsk = Response.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var resp = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    var data = RemoveCRLF ? resp.Replace("\r", string.Empty).Replace("\n", string.Empty) : resp;
                    onConsole?.Invoke($"Finished PatchJSON {Response.StatusCode} :{data}");

                    // respond only when 200
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        o = JsonConvert.DeserializeObject<T>(resp, _jsettings);
                    }

                    request.Dispose();
                    req.Dispose();
                    task.Dispose();
                    tsk.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("patchJSON", e, r--);
                }
            }

            cts.Dispose();

            return o;
        }

        /// <summary>
        /// Standard http POST resource transaction
        /// </summary>
        /// <typeparam name="object">Expected JSON object that will be serialized to the server as body</typeparam>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        public void postNoResponse(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"Start PostNoResponse {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)

            var r = retrys;
            var retry = true;
            while (r > 0 & retry)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);                       // Newton's Serialization has much more flexibility than underlying Crestron Method, will be a default method later.
                    var request = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("JSON Body: " + json + "\r\n");
                    var task = _httpClient.PostAsync(url, request);
                    task.Wait(cts.Token);           // default to 30 seconds originally, now we get to define our own timeout (debug PutJSON version was overriding the 30 second TimeSpan without the use of a cancellation token.
                    onConsole?.Invoke($"PostNoResponse {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    // The body is read only for logging. RemoveCRLF is not applied here, and the
                    // return value is void.
                    var tsk = Response.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var data = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    onConsole?.Invoke($"Finished PostNoResponse {Response.StatusCode} :{data}");
                    request.Dispose();
                    task.Dispose();
                    tsk.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("postNoResponse", e, r--);
                }
            }

            cts.Dispose();
        }

        public void postNoResponseContent(string url, string body, int retrys = 3)
        {
            onConsole?.Invoke($"Start PostNoResponse {retrys}:{url}:{body}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)

            var r = retrys;
            var retry = true;
            while (r > 0 & retry)
            {
                try
                {
                    // The string is sent as-is under a JSON content type, with no validation.
                    var request = new StringContent(body, Encoding.UTF8, "application/json");
                    var task = _httpClient.PostAsync(url, request);
                    task.Wait(cts.Token);           // default to 30 seconds originally, now we get to define our own timeout (debug PutJSON version was overriding the 30 second TimeSpan without the use of a cancellation token.
                    onConsole?.Invoke($"PostNoResponse {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    var tsk = Response.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var data = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    onConsole?.Invoke($"Finished PostNoResponse {Response.StatusCode} :{data}");
                    request.Dispose();
                    task.Dispose();
                    tsk.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("postNoResponse", e, r--);
                }
            }

            cts.Dispose();
        }

        /// <summary>
        /// Standard http POST resource transaction
        /// </summary>
        /// <typeparam name="object">Expected JSON object that will be serialized to the server as body</typeparam>
        /// <param name="url">Relative url to append to BaseURL & PathPrefix</param>
        /// <param name="retrys">Number of times to retry before failing</param>
        public T postJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"Start PostJSON {retrys}:{url}");
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));       // default max ttl timeout to the global default std timeout (sometimes it does not default to 30 seconds...)

            var r = retrys;
            var retry = true;
            var o = default(T);
            while (r > 0 & retry)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(body);                       // Newton's Serialization has much more flexibility than underlying Crestron Method, will be a default method later.
                    var request = new StringContent(json, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("JSON Body: " + json + "\r\n");
                    var task = _httpClient.PostAsync(url, request);
                    task.Wait(cts.Token);           // default to 30 seconds originally, now we get to define our own timeout (debug PutJSON version was overriding the 30 second TimeSpan without the use of a cancellation token.
                    onConsole?.Invoke($"PostJSON {r}:{task.Result.RequestMessage.RequestUri.AbsoluteUri}");
                    Response = task.Result;
                    var tsk = Response.Content.ReadAsStringAsync();
                    tsk.Wait();                                                             // blocking method, async not provided correctly
                    var resp = tsk.Result.TrimEnd(CRLF);                                    // original message data(incase of a post, we'll want to preserve this for future use or to log)
                    var data = RemoveCRLF ? resp.Replace("\r", string.Empty).Replace("\n", string.Empty) : resp;
                    onConsole?.Invoke($"Finished PostJSON {Response.StatusCode} :{data}");

                    // respond only when 200
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        o = JsonConvert.DeserializeObject<T>(resp, _jsettings);
                    }

                    request.Dispose();
                    task.Dispose();
                    tsk.Dispose();
                    retry = false;
                }
                catch (Exception e)
                {
                    retry = handleReturnException("postJSON", e, r--);
                }
            }

            cts.Dispose();

            return o;
        }

        /// <summary> 
        /// Returns a string from the current response message content. Should be evaluated after response is not null.
        ///  
        /// GetContentString          
        /// </summary> 
        public string getContentString()
        {
            var t = Response.Content.ReadAsStringAsync();
            t.Wait();           // block until http returns 
            var resp = t.Result;      // String value
            t.Dispose();
            return resp;
        }

        /// <summary>
        /// Returns a byte array from the current response message content. Should be evaluated after response is not null.
        /// 
        /// GetContentBytes
        /// </summary>
        public byte[] getContentBytes()
        {
            var t = Response.Content.ReadAsByteArrayAsync();
            t.Wait();           // block until http returns  
            var resp = t.Result;       // Byte array value
            t.Dispose();
            return resp;
        }

        /// <summary>
        /// Returns a derived JSON type object from the current response message content. Should be evaluated after response is not null.
        /// 
        /// GetContentJSON
        /// </summary>
        public T getContentJSON<T>()
        {
            return JsonConvert.DeserializeObject<T>(getContentString(), _jsettings);
        }
    }
}
