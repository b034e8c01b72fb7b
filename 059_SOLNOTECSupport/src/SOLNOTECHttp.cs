/*
 * Turns HttpClient's async calls into blocking ones. Each request method starts a call, waits on
 * it, stores the reply in Response and trims trailing CR/LF from the reply body. Where a type is
 * asked for, it then deserializes that body from JSON with null values ignored. The client is
 * either handed in, through the three-argument constructor or Link, or made by the cookie
 * constructor. Link or that constructor must run before any request so relative URLs resolve
 * against the base address. Progress goes to onConsole and failures to onInvalidConnection or
 * onException; afterwards getContentString, getContentBytes and getContentJSON read again from the
 * stored Response.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    public partial class SOLNOTECHttp : IDisposable
    {

        /// <summary>
        /// Log sink for progress lines: the request, the URL actually used, the serialized body and
        /// the status code. Left null, logging is skipped.
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Receives a short label and the exception for failures that are not connection errors.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Raised instead of onException when a failure's base exception is an
        /// HttpRequestException, as when the host cannot be reached.
        /// </summary>
        public Action onInvalidConnection;

        /// <summary>
        /// Stripped from the end of reply bodies in the request methods before logging or
        /// deserializing, so "{...}\r\n" is handled as "{...}".
        /// </summary>
        private readonly char[] _trim = new char[] { '\r', '\n' };
        /// <summary>
        /// Shared by every deserialization here: JSON members whose value is null are skipped, so
        /// the target keeps its default or initialized value for them.
        /// </summary>
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public bool RemoveCRLF { get; set; } = false;

        /// <summary>
        /// Raised by Link when the base URL cannot be parsed as a Uri.
        /// </summary>
        public Action onInvalidUri;

        /// <summary>
        /// Seconds the HttpClient given to Link waits for a reply.
        /// </summary>
        public int TimeOut { get; set; } = 30;

        /// <summary>
        /// For callers that hand over the client and base URL later, through Link.
        /// </summary>
        public SOLNOTECHttp()
        {
        }

        /// <summary>
        /// Installs client as the one used for all later requests and points it at baseUrl, with a
        /// timeout of seconds and an Accept header of mediaType. Returns true on success. A
        /// malformed baseUrl raises onInvalidUri and returns false, but by then _client and BaseURL
        /// have already been replaced.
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
                // A malformed baseUrl throws here, after the timeout is set but before the Accept
                // header is touched, and lands in the UriFormatException handler.
                if (client.BaseAddress != new Uri(baseUrl)) client.BaseAddress = new Uri(baseUrl);
                // Clearing first leaves mediaType as the only accepted type, even when Link runs
                // again on the same client.
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

                // Both ServicePointManager settings are process-wide: they affect every HTTP
                // connection in the program, not only this client. With Expect100Continue off, a
                // request with a body is sent at once instead of first waiting for a 100 Continue
                // reply.
                ServicePointManager.Expect100Continue = false;
                // Allows TLS 1.0, 1.1 and 1.2, replacing whatever protocol set was configured
                // before.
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
        /// For callers that hand only the base URL to Link (036, 043): the client is made here, keeping cookies when
        /// asked.
        /// </summary>
        public SOLNOTECHttp(bool useCookies)
        {
            // Decompression lets gzip or deflate replies be read as plain text by
            // ReadAsStringAsync. With useCookies, the handler keeps cookies from replies and sends
            // them on later requests to the same site. The handler is also kept in _handler.
            _client = new HttpClient(_handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                UseCookies = useCookies
            });
        }

        /// <summary>
        /// Uses the client already held, from the cookie constructor or an earlier Link, and
        /// otherwise a new default HttpClient. Link then stores that client, so later calls reuse
        /// it.
        /// </summary>
        public bool Link(string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            // A client made with the parameterless constructor (038) gets a plain one here.
            return Link(_client ?? new HttpClient(), baseUrl, seconds, mediaType);
        }

        /// <summary>
        /// Removes every default header, including Accept and any Authorization added through the
        /// methods below. Call AddAcceptHeader again afterwards if an Accept header is wanted.
        /// </summary>
        public void ClearDefaultHeaders()
        {
            _client.DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// Sets the client up at once, without Link's timeout, Expect100Continue setting or error
        /// handling. A malformed baseUrl throws UriFormatException out of the constructor, and
        /// setting BaseAddress on a client that has already sent a request throws as well.
        /// </summary>
        public SOLNOTECHttp(HttpClient client,string baseUrl, string mediaType = "application/json")
        {
            _client = client;
            BaseURL = baseUrl;
            onConsole?.Invoke("Http Constructor " + baseUrl); 
            _client.BaseAddress = new Uri(baseUrl);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
            // Process-wide, as in Link.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Added to every later request of this client. An earlier value under the same key is not
        /// removed here; ClearDefaultHeaders drops all of them.
        /// </summary>
        public void AddDefaultHeader(string key, string value)
        {
            _client.DefaultRequestHeaders.Add(key, value);
        }

        /// <summary>An Authorization header on every later request: Basic, base64 of "username:password".</summary>
        public void AddBasicAuthetication(string username, string password)
        {
            onConsole?.Invoke($"Adding basic authentication, Username: {username}");
            // Example: username "u" and password "p" give "u:p", which becomes the header value
            // "Basic dTpw". Only the username reaches the log.
            AddDefaultHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }

        /// <summary>
        /// Every later request carries "Authorization: Bearer " followed by token; the token itself
        /// is not logged.
        /// </summary>
        public void AddBearerAuthetication(string token)
        {
            onConsole?.Invoke("Adding bearer authentication");
            AddDefaultHeader("Authorization", "Bearer " + token);
        }

        /// <summary>
        /// Replaces the Accept list with the single value, as Link does with its mediaType.
        /// </summary>
        public void AddAcceptHeader(string value = "application/json")
        {
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(value));
        }

        /// <summary>
        /// Disposes the last stored Response, if there is one.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Http Dispose");
            if (Response != null)
                Response.Dispose();
        }

        /// <summary>
        /// Kept for callers. Requests here resolve relative URLs through the client's BaseAddress,
        /// not through this string.
        /// </summary>
        public string BaseURL { get; set; }
        /// <summary>
        /// Holds the last reply from any request method and is overwritten by each one. The
        /// getContent methods read it, so they work only after a request has stored a reply.
        /// </summary>
        public HttpResponseMessage Response { get; set; }
        private HttpClient _client { get; set; }

        /// <summary>
        /// Sends a GET to url and returns the reply body with trailing CR/LF removed, or "" when no
        /// attempt completes. The loop repeats only while the stored status code is 0, for at most
        /// three attempts. Any exception is reported and ends the loop at once.
        /// </summary>
        public string getString(string url, int retrys = 3)
        {
            onConsole?.Invoke($"GetString {retrys}:[{url}]");
            int tries = 0;
            string answer = "";
            do
            {
                try
                {
                    // url may be absolute or relative to the base address set by Link or the
                    // constructor.
                    Task<HttpResponseMessage> task_GetAsync = _client.GetAsync(url);
                    task_GetAsync.Wait();
                    // Logs the absolute URL actually requested, with the base address applied.
                    onConsole?.Invoke($"URL:[{task_GetAsync.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = task_GetAsync.Result;
                    Task<string> task_ReadAsStringAsync = task_GetAsync.Result.Content.ReadAsStringAsync();
                    task_ReadAsStringAsync.Wait();
                    // Example: a body "ok\r\n" becomes "ok"; CR and LF inside the text are kept.
                    answer = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                    task_GetAsync.Dispose();
                    task_ReadAsStringAsync.Dispose();
                }

                catch (Exception ex)
                {
                    if (ex is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    } 
                    else
                    {
                        onException?.Invoke("GetString", ex);

                    }
                    // Leaving here skips the while test, so an answer from an earlier attempt is
                    // kept.
                    break;
                }
            } while (Response.StatusCode == 0 && ++tries < 3);
            return answer;
        }

        /// <summary>
        /// Works like getString, but the trimmed body is deserialized into T. Only an
        /// AggregateException from the waits is caught: answer stays default(T), and the loop test
        /// then reads whatever Response holds, from this call or an earlier one. A body that is not
        /// valid JSON for T makes DeserializeObject throw past this method to the caller.
        /// </summary>
        public T getJSON<T>(string url, int retrys = 3)
        {
            onConsole?.Invoke($"GetJSON {retrys}:[{url}]");
            int tries = 0;
            T answer = default(T);
            do
            {
                try
                {
                    Task<HttpResponseMessage> task_GetAsync = _client.GetAsync(url);
                    task_GetAsync.Wait();
                    onConsole?.Invoke($"URL:[{task_GetAsync.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = task_GetAsync.Result;

                    Task<string> task_ReadAsStringAsync = task_GetAsync.Result.Content.ReadAsStringAsync();
                    task_ReadAsStringAsync.Wait();
                    string result = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                    // K is the attempt count, starting at 0, and SC is the HTTP status code.
                    onConsole?.Invoke($"RESPONSE: K:{tries} SC:{Response.StatusCode} [{result}] ");
                    answer = JsonConvert.DeserializeObject<T>(result, _settings);
                    task_GetAsync.Dispose();
                    task_ReadAsStringAsync.Dispose();
                } catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    } else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }
            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
            return answer;
        }

        /// <summary>
        /// Sends a DELETE to url. The reply is stored in Response, and only its status is logged;
        /// the body is never read. Any failure is caught by the inner handler and reported through
        /// onException under "deleteNoResponse", and the loop test then decides on another attempt
        /// from whatever Response holds.
        /// </summary>
        public void deleteNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke($"deleteNoResponse {retrys} {url}");
            int tries = 0;

            do
            {
                try
                {
                    try
                    {
                        Task<HttpResponseMessage> task_DeleteAsync = _client.DeleteAsync(url);
                        task_DeleteAsync.Wait();
                        onConsole?.Invoke($"URL:[{task_DeleteAsync.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                        Response = task_DeleteAsync.Result;
                        onConsole?.Invoke($"RESPONSE*A: K:{tries} SC:{Response.StatusCode}");
                        task_DeleteAsync.Dispose();
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke("deleteNoResponse", ex);
                    }
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    } else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
        }


        /// <summary>
        /// Sends a PUT with no content to url. Otherwise it behaves as deleteNoResponse, reporting
        /// failures under "putNoResponse".
        /// </summary>
        public void putNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke($"putNoResponse {retrys} {url}");
            int tries = 0;
            do
            {
                try
                {
                    try
                    {
                        Task<HttpResponseMessage> task_PutAsync = _client.PutAsync(url, null);
                        task_PutAsync.Wait();
                        onConsole?.Invoke($"URL:[{task_PutAsync.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                        Response = task_PutAsync.Result;
                        onConsole?.Invoke($"RESPONSE*A: K:{tries} SC:{Response.StatusCode}");
                        task_PutAsync.Dispose();
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke("putNoResponse", ex);
                    }
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
        }

        /// <summary>
        /// Serializes body to JSON and PUTs it. If that first send throws for any reason, the same
        /// text is PUT once more in the catch, logged as *B instead of *A. A failure of that second
        /// send leaves the inner catch as an AggregateException and reaches the outer handler. The
        /// reply body is not read.
        /// </summary>
        public void putJSON(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"PutJSON {retrys} {url}");
            int tries = 0;
            do
            {
                try
                {
                    // Serialized with default settings, so, unlike replies, null members are
                    // written out as null.
                    string bodyString = JsonConvert.SerializeObject(body);
                    StringContent bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{bodyString}]");
                    try
                    {
                        Task<HttpResponseMessage> task = _client.PutAsync(url, bc);
                        task.Wait();
                        onConsole?.Invoke($"URL:[{task.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                        Response = task.Result;
                        onConsole?.Invoke($"RESPONSE*A: K:{tries} SC:{Response.StatusCode}");
                        task.Dispose();
                    } catch (Exception)
                    {
                        // The second send gets a new StringContent built from the same text
                        // instead of reusing the first send's content.
                        bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                        Task<HttpResponseMessage> task = _client.PutAsync(url, bc);
                        task.Wait();
                        onConsole?.Invoke($"URL:[{task.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                        Response = task.Result;
                        onConsole?.Invoke($"RESPONSE*B: K:{tries} SC:{Response.StatusCode}");
                        task.Dispose();
                    }
                    bc.Dispose();
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
        }

        /// <summary>
        /// Works like putJSON, but the reply body is read, trimmed and deserialized into T. The
        /// inner catch takes any exception, deserialization errors included, so a reply that is not
        /// JSON for T causes the PUT to be sent a second time. If that second reply fails to parse
        /// too, the JSON exception is not an AggregateException and reaches the caller.
        /// </summary>
        public T putJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"PutJSON {retrys} {url}");
            int tries = 0;
            T answer = default(T);
            do
            {
                try
                {
                    string bodyString = JsonConvert.SerializeObject(body);
                    StringContent bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{bodyString}]");
                    try
                    {
                        Task<HttpResponseMessage> task = _client.PutAsync(url, bc);
                        task.Wait();
                        onConsole?.Invoke($"URL:[{task.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                        Response = task.Result;
                        task.Dispose();

                        Task<string> task_ReadAsStringAsync = Response.Content.ReadAsStringAsync();
                        task_ReadAsStringAsync.Wait();
                        string result = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                        onConsole?.Invoke($"RESPONSE*A: K:{tries} SC:{Response.StatusCode} [{result}] ");
                        answer = JsonConvert.DeserializeObject<T>(result,_settings);
                        task_ReadAsStringAsync.Dispose();
                    }
                    catch (Exception)
                    {
                        bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                        Task<HttpResponseMessage> task = _client.PutAsync(url, bc);
                        task.Wait();
                        onConsole?.Invoke($"URL:[{task.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                        Response = task.Result;
                        task.Dispose();

                        Task<string> task_ReadAsStringAsync = Response.Content.ReadAsStringAsync();
                        task_ReadAsStringAsync.Wait();
                        string result = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                        onConsole?.Invoke($"RESPONSE*B: K:{tries} SC:{Response.StatusCode} [{result}] ");
                        answer = JsonConvert.DeserializeObject<T>(result,_settings);
                        task_ReadAsStringAsync.Dispose();
                    }
                    bc.Dispose();
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
            return answer;
        }

        /// <summary>
        /// Sends body as JSON with the PATCH method and returns the trimmed reply deserialized into
        /// T, or default(T) when the send fails. Unlike putJSON, a failed send is not repeated
        /// within the same attempt. Retries and error reporting work as in getJSON.
        /// </summary>
        public T patchJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"PatchJSON {retrys} {url}");
            int tries = 0;
            T answer = default(T);
            do
            {
                try
                {
                    string bodyString = JsonConvert.SerializeObject(body);
                    StringContent bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{bodyString}]");


                    // The method is created from its name and sent through a hand-built
                    // HttpRequestMessage and SendAsync.
                    HttpMethod method = new HttpMethod("PATCH");
                    HttpRequestMessage request = new HttpRequestMessage(method, url)
                    {
                        Content = bc
                    };

                    Task<HttpResponseMessage> task_Send = _client.SendAsync(request);
                    task_Send.Wait();
                    onConsole?.Invoke($"URL:[{task_Send.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = task_Send.Result;

                    Task<string> task_ReadAsStringAsync = task_Send.Result.Content.ReadAsStringAsync();
                    task_ReadAsStringAsync.Wait();
                    string result = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                    onConsole?.Invoke($"RESPONSE: K:{tries} SC:{Response.StatusCode} [{result}] ");
                    answer = JsonConvert.DeserializeObject<T>(result, _settings);

                    bc.Dispose();
                    request.Dispose();
                    task_Send.Dispose();
                    task_ReadAsStringAsync.Dispose();
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
            return answer;
        }


        public void postNoResponse(string url, object body, int retrys = 3)
        {
            // SerializeObject turns a null body into the text "null", so the server receives the
            // JSON literal null rather than an empty body.
            postNoResponseContent(url, JsonConvert.SerializeObject(body), retrys);
        }

        /// <summary>
        /// As postNoResponse, with a body that is already JSON text: it is sent as written.
        /// </summary>
        public void postNoResponseContent(string url, string body, int retrys = 3)
        {
            onConsole?.Invoke($"postJSON {retrys} {url}");
            int tries = 0;

            do
            {
                try
                {
                    // A null string is sent as an empty string, so the POST carries no content
                    // bytes but still has a JSON content type.
                    string bodyString = body ?? "";
                    StringContent bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{bodyString}]");
                    Task<HttpResponseMessage> task = _client.PostAsync(url, bc);
                    task.Wait();
                    onConsole?.Invoke($"URL:[{task.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = task.Result;

                    // The reply body is read only to log it. Nothing is returned, and Response
                    // keeps the reply for the getContent methods.
                    Task<string> task_ReadAsStringAsync = task.Result.Content.ReadAsStringAsync();
                    task_ReadAsStringAsync.Wait();
                    string result = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                    onConsole?.Invoke($"RESPONSE: K:{tries} SC:{Response.StatusCode} [{result}] ");

                    bc.Dispose();
                    task.Dispose();
                    task_ReadAsStringAsync.Dispose();
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
        }


        /// <summary>
        /// A POST with no body (043's notification), tried until the server answers, at most retrys times; the reply
        /// is logged and left in Response.
        /// </summary>
        public void postNoResponse(string url, int retrys)
        {
            onConsole?.Invoke($"postNoResponse {retrys} {url}");
            // Clearing Response first makes the loop test mean "no reply yet". Any status code,
            // 500 included, ends the loop; only a failed send leads to another try.
            Response = null;
            // With retrys 3, sends that fail at tries 0, 1 and 2 end the loop once ++tries reaches
            // 3, which makes three sends. A retrys of 0 or 1 still makes one send, because the do
            // loop runs before the test.
            int tries = 0;

            do
            {
                try
                {
                    Task<HttpResponseMessage> task = _client.PostAsync(url, null);
                    task.Wait();
                    Response = task.Result;

                    Task<string> task_ReadAsStringAsync = Response.Content.ReadAsStringAsync();
                    task_ReadAsStringAsync.Wait();
                    // The reply body appears only in this log line.
                    onConsole?.Invoke($"URL:[{Response.RequestMessage.RequestUri.AbsoluteUri}] RESPONSE: K:{tries} SC:{Response.StatusCode} [{task_ReadAsStringAsync.Result.TrimEnd(_trim)}] ");
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("postNoResponse", ex);
                    }
                }

            } while (Response == null && ++tries < retrys);
        }

        /// <summary>
        /// POSTs body as JSON and returns the trimmed reply deserialized into T, or default(T) when
        /// the send fails. Retries and error reporting work as in getJSON, including a parse
        /// failure reaching the caller.
        /// </summary>
        public T postJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"PostJSON {retrys} {url}");
            int tries = 0;
            T answer = default(T);
            do
            {
                try
                {
                    string bodyString = JsonConvert.SerializeObject(body);
                    StringContent bc = new StringContent(bodyString, Encoding.UTF8, "application/json");
                    onConsole?.Invoke($"BODY:[{bodyString}]");
                    Task<HttpResponseMessage> task = _client.PostAsync(url, bc);
                    task.Wait();
                    onConsole?.Invoke($"URL:[{task.Result.RequestMessage.RequestUri.AbsoluteUri}]");
                    Response = task.Result;

                    Task<string> task_ReadAsStringAsync = task.Result.Content.ReadAsStringAsync();
                    task_ReadAsStringAsync.Wait();
                    string result = task_ReadAsStringAsync.Result.TrimEnd(_trim);
                    onConsole?.Invoke($"RESPONSE: K:{tries} SC:{Response.StatusCode} [{result}] ");
                    answer = JsonConvert.DeserializeObject<T>(result, _settings);

                    bc.Dispose();
                    task.Dispose();
                    task_ReadAsStringAsync.Dispose();
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("GetJSON", ex);
                    }
                }

            } while (Response != null && Response.StatusCode == 0 && ++tries < 3);
            return answer;
        }

        /// <summary>
        /// Reads the stored Response body in full, without the CR/LF trimming that the request
        /// methods apply. Needs a Response to be stored first.
        /// </summary>
        public string getContentString()
        {
            Task<string> task_ReadAsStringAsync = Response.Content.ReadAsStringAsync();
            task_ReadAsStringAsync.Wait();
            string result = task_ReadAsStringAsync.Result;
            task_ReadAsStringAsync.Dispose();
            return result;
        }

        /// <summary>
        /// Returns the raw bytes of the stored reply, for bodies that are not text. It needs a
        /// stored Response, as getContentString does.
        /// </summary>
        public byte[] getContentBytes()
        {
            Task<byte[]> task_ReadAsByteArrayAsync = Response.Content.ReadAsByteArrayAsync();
            task_ReadAsByteArrayAsync.Wait();
            byte[] result = task_ReadAsByteArrayAsync.Result;
            task_ReadAsByteArrayAsync.Dispose();
            return result;
        }

        /// <summary>
        /// Deserializes the untrimmed stored body with the same null-ignoring settings as the
        /// request methods. Trailing CR/LF is only whitespace to the JSON parser.
        /// </summary>
        public T getContentJSON<T>()
        {
            return JsonConvert.DeserializeObject<T>(getContentString(),_settings);
        }
    }
}
