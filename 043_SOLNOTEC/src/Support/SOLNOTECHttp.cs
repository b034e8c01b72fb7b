/*
 * Wraps an HttpClient with blocking helpers that send GET, PUT, PATCH, POST and DELETE requests,
 * retry on failure, log through onConsole and deserialize JSON replies with Newtonsoft.Json. An
 * instance either builds its own client in the constructor or adopts a caller's client through
 * Link(HttpClient, ...). Link sets the base address that relative URLs resolve against, the client
 * timeout and the Accept header, and the header methods then add authentication or other defaults.
 * Every request method stores its last reply in Response, which getContentString, getContentBytes
 * and getContentJSON read afterwards. Failures in every request method go through
 * onTriggeredException, which decides whether another attempt is made.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Crestron.SimplSharp;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Response is instance state that each request replaces, so read it before the next call on
    /// the same instance.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        // Events:

        public Action<String> onConsole;

        /// <summary>
        /// Receives a context label and the exception. It is raised by Link, and by
        /// onTriggeredException for errors that are not retried and for the last failed attempt
        /// after a cancellation or HttpRequestException.
        /// </summary>
        public Action<String,Exception> onException;

        /// <summary>
        /// Raised on every attempt whose innermost exception is a TimeoutException, including
        /// attempts that will be retried; onException is not raised for these.
        /// </summary>
        public Action onTimeout;

        public Action onInvalidConnection;

        /// <summary>
        /// Raised by Link when the base URL cannot be parsed into an absolute Uri.
        /// </summary>
        public Action onInvalidUri;

        //------------------------------------
        // local properties
        string _baseUrl;

        /// <summary>
        /// Last reply received, or a locally built message with status 404 that
        /// onTriggeredException sets after the final attempt fails.
        /// </summary>
        HttpResponseMessage _response;

        /// <summary>
        /// Seconds for the deadline of each request call's CancellationTokenSource; it stays 30
        /// until Link overwrites it with its own argument, which defaults to 180.
        /// </summary>
        int _timeout = 30;

        /// <summary>
        /// Affects only the logged copy of a reply body; returned strings and deserialized data
        /// keep their interior line breaks.
        /// </summary>
        bool _RemoveCRLF = false;

        /// <summary>
        /// Only trailing newline characters are removed from reply bodies, e.g. "{...}\r\n" becomes
        /// "{...}"; leading whitespace and spaces stay.
        /// </summary>
        readonly char[] charsToTrim = {'\n','\r'};

        /// <summary>
        /// Either the client built in the constructor or one supplied through Link; all requests
        /// and default headers go through it.
        /// </summary>
        HttpClient _client;

        /// <summary>
        /// Enables gzip and deflate decoding, so reply bodies arrive already decompressed; the
        /// client created over it disposes it along with itself.
        /// </summary>
        HttpClientHandler _clientHandler;

        /// <summary>
        /// Cleared by Link(HttpClient, ...) so that Dispose leaves a caller's client open.
        /// </summary>
        bool _ownsClient = true;

        /// <summary>
        /// Used only when deserializing replies: JSON nulls leave the target member at its default
        /// instead of assigning null. Request bodies are serialized without these settings, so
        /// their null members are sent.
        /// </summary>
        readonly JsonSerializerSettings jsonOptions = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Only records the string; changing it does not move the client's BaseAddress, which only
        /// Link sets.
        /// </summary>
        public string BaseURL
        {
            set
            {
                _baseUrl = value;
            }
            get
            {
                return _baseUrl;
            }
        }

        public HttpResponseMessage Response
        {
            set
            {
                _response = value;
            }
            get
            {
                return _response;
            }
        }

        public bool RemoveCRLF
        {
            set
            {
                _RemoveCRLF = value;
            }
            get
            {
                return _RemoveCRLF;
            }
        }

        /// <summary>
        /// Setting this changes only the deadline of later request calls, not HttpClient.Timeout,
        /// which only Link sets.
        /// </summary>
        public int TimeOut
        {
            set
            {
                _timeout = value;
            }
            get
            {
                return _timeout;
            }
        }

        /*
         * Allows HTTP commands to be prepped without establishing a connection. For 
         * this to work, the Link method must be called before using with a
         * different object instance.
         */
        public SOLNOTECHttp() 
        {
            _clientHandler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            _client = new HttpClient(this._clientHandler);
        }

        /*
         * Generates a standalone HTTP client.
         */
        public static HttpClient establishClient()
        {
            // The returned client is owned by the caller, who must dispose it; an instance linked
            // to it through Link(HttpClient, ...) leaves it open.
            HttpClientHandler cHandler;
            cHandler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            return new HttpClient(cHandler);
        }
        /*
         * Cleans up the client on object release.
         */
        public void Dispose()
        {
            onConsole?.Invoke("Inside Dispose...");
            // Disposing the last reply releases its content, so the getContent methods cannot be
            // used after Dispose.
            Response?.Dispose();
            // A client passed in through Link belongs to the caller and is left open.
            if (_ownsClient)
                _client?.Dispose();
        }

        /*
         * Links an HTTP client with the instance.
         */
        public bool Link(HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            // Replaces the client built in the constructor; headers already added to that earlier
            // client are not carried over.
            _client = client;
            _ownsClient = false;
            return this.Link(baseUrl, seconds, mediaType);
        }
        /*
         * Validates that the connection is ready to communicate with a device.
         */
        public bool Link(string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            try
            {
                // _baseUrl and TimeOut are stored before the Uri is parsed, so they keep the new
                // values even if Link then fails.
                _baseUrl = baseUrl;
                onConsole?.Invoke("Establishing base URL....:  " + baseUrl);

                TimeOut = seconds;

                // HttpClient rejects Timeout and BaseAddress changes once it has sent a request,
                // so they are set only where they change.
                if (_client.Timeout != TimeSpan.FromSeconds(seconds)) _client.Timeout = TimeSpan.FromSeconds(seconds);
                // new Uri throws UriFormatException for a malformed or relative string; that case
                // is handled below.
                if (_client.BaseAddress != new Uri(baseUrl)) _client.BaseAddress = new Uri(baseUrl);
                // Replaces any existing Accept values with the single media type, application/json
                // unless another is given.
                this.AddAcceptHeader(mediaType);

                // ServicePointManager settings are process-wide, so these apply to connections
                // made afterwards by any client in the program, not just this one. With
                // 100-continue off, request bodies go out with the headers instead of waiting for
                // the server's interim reply.
                ServicePointManager.Expect100Continue = false;
                // Allows TLS 1.0, 1.1 and 1.2 for HTTPS connections made after this call.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                return true;
            }
            catch (UriFormatException)
            {
                onInvalidUri?.Invoke();
            }
            catch (Exception e)
            {
                // Other failures, such as a null baseUrl, are reported with this label and Link
                // returns false.
                onException?.Invoke("Inside Link...", e);
            }
            return false;
        }
        /*
         * Adds a header to the HttpClient object
         */
        public void AddDefaultHeader(string key, string value)
        {
            // Appends to any existing values. Headers that take a single value, such as
            // Authorization, throw if one is already present, and invalid names or values also
            // throw.
            _client.DefaultRequestHeaders.Add(key, value);
        }
        /*
         * Specifies the content type received from the device. Application default is JSON
         */
        public void AddAcceptHeader(string value = "application/json")
        {
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(value));
        }
        /*
         *  Allows the instance to be reused with a new set of default headers
         */
        public void ClearDefaultHeaders()
        {
            // Removes Accept and Authorization along with everything else, so call AddAcceptHeader
            // or Link again before requests that need them.
            _client.DefaultRequestHeaders.Clear();
        }
        /*
         * Specifies the authentication header.
         */
        public void AddBasicAuthentication(string username, string password)
        {
            onConsole?.Invoke("Rcvd Username!!! => " + username);
            // Credentials are joined as user:pass and Base64-encoded, e.g. "user" and "pass" give
            // "dXNlcjpwYXNz".
            var cred = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            // HttpRequestHeader.Authorization.ToString() yields the enum name "Authorization",
            // which is used as the header name.
            this.AddDefaultHeader(HttpRequestHeader.Authorization.ToString(), "Basic " + cred);
        }
        /*
         * Specifies the authentication header.
         */
        public void AddBearerAuthentication(string token)
        {
            onConsole?.Invoke("Token!!! => received");
            // The token is sent as given after "Bearer "; it is neither checked nor encoded.
            this.AddDefaultHeader(HttpRequestHeader.Authorization.ToString(), "Bearer " + token);
        }
        /*
         * Attempts a GET request retrying when and if an exception occurs.
         */
        public string getString(string url, int retrys = 3)
        {
            // Each attempt waits without a token, so only the HttpClient timeout set in Link
            // bounds it. The body is returned whatever the status code, and String.Empty comes
            // back when every attempt fails or retrys is zero or less.
            onConsole?.Invoke(String.Format("Attempting http.getString({0}) => url:= {1}",retrys,url));
            string stringResult = String.Empty;
            int retry = retrys;
            bool again = true;

            while (retry>0 & again)
            {
                try
                {
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.GetAsync(url);

                    // Wait wraps failures in AggregateException; onTriggeredException unwraps it
                    // with GetBaseException.
                    call.Wait();
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}",retry,call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    // Retrieve the content from the response
                    Task<String> content = call.Result.Content.ReadAsStringAsync();
                    content.Wait();

                    // Only the trimmed text is returned; RemoveCRLF changes just the logged copy
                    // on the next line.
                    stringResult = content.Result.TrimEnd(charsToTrim);
                    string showResult = (RemoveCRLF)?stringResult.Replace("\n",string.Empty).Replace("\r",string.Empty):stringResult;
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}",Response.StatusCode,showResult));
                    call.Dispose();
                    content.Dispose();
                    // A response with any status ends the loop; only exceptions lead to another
                    // attempt.
                    again = false;
                }
                catch ( Exception e )
                {
                    // retry-- passes the count before decrementing it. With retrys 3, a retryable
                    // failure on the first two attempts passes 3 and then 2 and gets true, while
                    // the third passes 1 and gets false, and retry reaches 0 as well.
                    again = this.onTriggeredException("Inside getString...", e, retry--);
                }
                
            }
            return stringResult;
        }
        /*
         * Helper method to process exceptions
         */
        private bool onTriggeredException(string title, Exception e, int retry)
        {
            // Returns whether the caller should try again, and the innermost exception decides.
            // Timeouts, cancellations and HttpRequestException are retried while retry is above 1;
            // anything else is reported and ends the loop at once.
            onConsole?.Invoke(string.Format("Number of retrys left => {0}",retry ));
            // GetBaseException strips the AggregateException from Task.Wait and follows
            // InnerException down to the root cause.
            var eIn = e.GetBaseException();
            if (eIn is System.TimeoutException)
            {
                onTimeout?.Invoke();
                // Unlike the cases below, a final timeout leaves Response as it was and raises no
                // onException.
                return (retry != 1);
            }
            if (eIn is System.OperationCanceledException)
            {
                if (retry != 1)
                {
                    return true;
                }
                onException?.Invoke("Canceled " + title, e);
                // With Response replaced by a 404, callers that check Response.StatusCode see a
                // failure instead of the reply from an earlier call.
                Response = new HttpResponseMessage();
                Response.StatusCode = HttpStatusCode.NotFound;
                return false;
            }
            if (eIn is System.Net.Http.HttpRequestException)
            {
                if (retry != 1)
                {
                    return true;
                }
                onException?.Invoke("Inside " + title, e);
                Response = new HttpResponseMessage();
                Response.StatusCode = HttpStatusCode.NotFound;
                return false;
            }
            // Other exceptions, such as a JSON parse error, are reported once and never retried.
            onException?.Invoke(title, e);
            return false;
        }
        /*
         * Attempts a GET request retrying when and if an exception occurs.
         */
        public T getJSON<T>(string url, int retrys = 3)
        {
            // Follows getString, but one TimeOut-second deadline bounds the call and only a 200 OK
            // body is deserialized. Any other status, a retrys of zero or a failure returns
            // default(T).
            onConsole?.Invoke(String.Format("Attempting http.getJSON({0}) => url:= {1}", retrys, url));
            T jsonResult = default(T);
            // One token covers all attempts. Once TimeOut seconds pass, a token that has already
            // fired makes the Wait of each remaining attempt throw at once.
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.GetAsync(url);

                    // Waiting with the token throws OperationCanceledException directly when the
                    // deadline passes. The request itself keeps running, because the token is not
                    // passed to GetAsync.
                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    // Retrieve the content from the response
                    Task<String> content = call.Result.Content.ReadAsStringAsync();
                    content.Wait();
                    string stringResult = content.Result.TrimEnd(charsToTrim);
                    string showResult = (RemoveCRLF) ? stringResult.Replace("\n", string.Empty).Replace("\r", string.Empty) : stringResult;
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}", Response.StatusCode, showResult));

                    // A body with any other status, such as 204 or an error reply, is not parsed,
                    // and jsonResult stays default(T).
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        // A malformed body throws here, and onTriggeredException reports it
                        // without retrying.
                        jsonResult = JsonConvert.DeserializeObject<T>(stringResult, jsonOptions);
                    }
                    call.Dispose();
                    content.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside getJSON...", e, retry--);
                }
            }
            canceler.Dispose();
            return jsonResult;
        }
        /*
        * Attempts a DELETE request retrying when and if an exception occurs. This method is used
        * to DELETE a resource with no response data.
        */
        public void deleteNoResponse(string url, int retrys = 3)
        {
            // Only the status is logged and kept in Response; the reply body is neither read nor
            // parsed.
            onConsole?.Invoke(String.Format("Attempting http.deleteNoResponse({0}) => url:= {1}", retrys, url));
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.DeleteAsync(url);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    onConsole?.Invoke(String.Format("StatusCode:={0}", Response.StatusCode));
                    call.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside deleteNoResponse...", e, retry--);
                }

            }
            canceler.Dispose();
        }
        /*
         * Attempts a PUT request retrying when and if an exception occurs. This method is used
         * to update a resource with no response data.
         */
        public void putNoResponse(string url, int retrys = 3)
        {
            // Sends a PUT with no body; the reply stays in Response for the caller to inspect.
            onConsole?.Invoke(String.Format("Attempting http.putNoResponse({0}) => url:= {1}", retrys, url));
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.PutAsync(url, null);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;
                    onConsole?.Invoke(String.Format("StatusCode:={0}", Response.StatusCode));
                    call.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside putNoResponse...", e, retry--);
                }

            }
            canceler.Dispose();
        }
        /*  
         * Attempts a PUT request retrying when and if an exception occurs. This method is used 
         * to update a resource with no response data and with content.
         */
        public void putNoResponseContent(string url, string content, int retrys = 3)
        {
            // The content string is sent as is, with the ApplicationTypes.XWWWForm media type and
            // UTF-8 charset, so the caller must already have encoded it, e.g. "a=1&b=2".
            onConsole?.Invoke(String.Format("Attempting http.putNoResponseContent({0}) => url:= {1}, content:= {2}", retrys, url, content));
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;
            while (retry > 0 & again)
            {
                try
                {
                    StringContent payload = new StringContent(content,Encoding.UTF8,ApplicationTypes.XWWWForm);
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.PutAsync(url, payload);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;
                    onConsole?.Invoke(String.Format("StatusCode:={0}", Response.StatusCode));
                    call.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside putNoResponse...", e, retry--);
                }

            }
            canceler.Dispose();
        }
        /*
        * Attempts a PUT request retrying when and if an exception occurs. This method is used
        * to update a resource with content and no response expected from the device
        */
        public void putJSON(string url, object body, int retrys = 3)
        {
            // Serializes body on every attempt and sends it as JSON; the reply body is not read,
            // and only its status is logged and kept in Response.
            onConsole?.Invoke(String.Format("Attempting http.putJSON({0}) => url:= {1}", retrys, url));
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // A serialization error is thrown here and, not being a network error, ends
                    // the call without a retry.
                    string serializedBody = JsonConvert.SerializeObject(body);
                    StringContent content = new StringContent(serializedBody, Encoding.UTF8, ApplicationTypes.JSON);
                    onConsole?.Invoke("Submitted JSON ==> " + serializedBody + ", Length:= ");

                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.PutAsync(url, content);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;
                    onConsole?.Invoke(String.Format("StatusCode:={0}", Response.StatusCode));
                    call.Dispose();
                    content.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside putJSON...", e, retry--);
                }

            }
            canceler.Dispose();
        }
        /*
         * Attempts a PUT request retrying when and if an exception occurs.
         */
        public T putJSON<T>(string url, object body, int retrys = 3)
        {
            // Unlike the void overload, this one serializes the body once before the loop, so a
            // serialization error reaches the caller instead of onTriggeredException.
            onConsole?.Invoke(String.Format("Attempting http.putJSON({0}) => url:= {1}", retrys, url));
            T jsonResult = default(T);
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            string serializedBody = JsonConvert.SerializeObject(body);

            onConsole?.Invoke("Submitted JSON ==> " + serializedBody + ", Length:= ");

            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // A fresh HttpRequestMessage is built for each attempt because HttpClient
                    // refuses to send the same message twice.
                    var underlyingRequest = new HttpRequestMessage(new HttpMethod("PUT"), url);
                    StringContent content = new StringContent(serializedBody, Encoding.UTF8, ApplicationTypes.JSON);
                    underlyingRequest.Content = content;
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.SendAsync(underlyingRequest);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;
                    // Disposing the finished task leaves the reply, already stored in Response,
                    // usable.
                    call.Dispose();

                    // Retrieve the content from the response
                    Task<String> stringContent = Response.Content.ReadAsStringAsync();
                    stringContent.Wait();
                    string stringResult = stringContent.Result.TrimEnd(charsToTrim);
                    string showResult = (RemoveCRLF) ? stringResult.Replace("\n", string.Empty).Replace("\r", string.Empty) : stringResult;
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}", Response.StatusCode, showResult));

                    // As in getJSON, only a 200 OK body is deserialized, and other statuses return
                    // default(T).
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        jsonResult = JsonConvert.DeserializeObject<T>(stringResult, jsonOptions);
                    }
                    stringContent.Dispose();
                    content.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside putJSON...", e, retry--);
                }
            }
            canceler.Dispose();
            return jsonResult;
        }
        /*
         * This PATCH method is used to update a resource with JSON content.
         */
        public T patchJSON<T>(string url, object body, int retrys = 3)
        {
            // Builds a PATCH message on each attempt and otherwise follows putJSON<T>. Only a 200
            // OK body is deserialized, and default(T) is returned on other statuses or on failure.
            onConsole?.Invoke(String.Format("Attempting http.patchJSON({0}) => url:= {1}", retrys, url));
            T jsonResult = default(T);
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // Serializing inside the try means a serialization error is reported through
                    // onTriggeredException and ends the call without a retry.
                    string serializedBody = JsonConvert.SerializeObject(body);
                    StringContent jsonContent = new StringContent(serializedBody, Encoding.UTF8, ApplicationTypes.JSON);
                    onConsole?.Invoke("Submitted JSON ==> " + serializedBody + ", Length:= ");

                    var underlyingRequest = new HttpRequestMessage(new HttpMethod("PATCH"), url);

                    underlyingRequest.Content = jsonContent;

                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.SendAsync(underlyingRequest);

                    call.Wait(cancellationTokenSource.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    // Retrieve the content from the response
                    Task<String> content = call.Result.Content.ReadAsStringAsync();
                    content.Wait();
                    string stringResult = content.Result.TrimEnd(charsToTrim);
                    string showResult = (RemoveCRLF) ? stringResult.Replace("\n", string.Empty).Replace("\r", string.Empty) : stringResult;
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}", Response.StatusCode, showResult));

                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        jsonResult = JsonConvert.DeserializeObject<T>(stringResult, jsonOptions);
                    }
                    jsonContent.Dispose();
                    underlyingRequest.Dispose();
                    call.Dispose();
                    content.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside patchJSON...", e, retry--);
                }
            }
            cancellationTokenSource.Dispose();
            return jsonResult;
        }

        /*
        * Attempts a POST request retrying when an exception occurs. This method is used
        * to perform an operation on a device.
        */
        public void postNoResponse(string url, int retrys = 3)
        {
            // Sends a POST with no body. The reply body is logged trimmed but without applying
            // RemoveCRLF, and it is not returned; Response keeps the reply.
            onConsole?.Invoke(String.Format("Attempting http.postNoResponse({0}) => url:= {1}", retrys, url));
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.PostAsync(url, null);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    // Retrieve the content from the response
                    Task<String> content = call.Result.Content.ReadAsStringAsync();
                    content.Wait();
                    string result = content.Result.TrimEnd(charsToTrim);
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}", Response.StatusCode, result));
                    call.Dispose();
                    content.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside postNoResponse...", e, retry--);
                }

            }
            canceler.Dispose();
        }

        /*
        * Attempts a POST request retrying when an exception occurs. This method is used
        * to perform an operation on a device.
        */
        public void postNoResponseContent(string url, string body, int retrys = 3)
        {
            // The body string is sent unencoded with the ApplicationTypes.XWWWForm media type. As
            // in postNoResponse, the reply body is only logged.
            onConsole?.Invoke(String.Format("Attempting http.postNoResponseContent({0}) => url:= {1}, body:= {2}", retrys, url, body));
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));
            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    StringContent content = new StringContent(body, Encoding.UTF8, ApplicationTypes.XWWWForm);
                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.PostAsync(url, content);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    // Retrieve the content from the response
                    Task<String> fromContent = call.Result.Content.ReadAsStringAsync();
                    fromContent.Wait();
                    string result = fromContent.Result.TrimEnd(charsToTrim);
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}", Response.StatusCode, result));
                    content.Dispose();
                    call.Dispose();
                    fromContent.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside postNoResponse...", e, retry--);
                }

            }
            canceler.Dispose();
        }

        /*
         * Attempts a POST request retrying when and if an exception occurs.
         */
        public T postJSON<T>(string url, object body, int retrys = 3)
        {
            // A Dictionary<string,string> body goes out as form-encoded pairs, e.g. a→1 and b→"x
            // y" become a=1&b=x+y. Any other body, including null, is serialized as JSON, and null
            // becomes the text null. Only a 200 OK reply is deserialized.
            onConsole?.Invoke(String.Format("Attempting http.postJSON({0}) => url:= {1}", retrys, url));
            T jsonResult = default(T);
            var canceler = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut));

            int retry = retrys;
            bool again = true;

            while (retry > 0 & again)
            {
                try
                {
                    HttpContent bodyContent = null;

                    var dictionaryCheck = body as Dictionary<string, string>;

                    if (dictionaryCheck != null)
                    {
                        bodyContent = new FormUrlEncodedContent(dictionaryCheck);
                    }
                    else
                    {
                        string serializedBody = JsonConvert.SerializeObject(body);
                        bodyContent = new StringContent(serializedBody, Encoding.UTF8, ApplicationTypes.JSON);
                        onConsole?.Invoke("Submitted JSON ==> " + serializedBody + ", Length:= ");
                    }

                    // Retrieve the response.
                    Task<HttpResponseMessage> call = _client.PostAsync(url, bodyContent);

                    call.Wait(canceler.Token);
                    onConsole?.Invoke(String.Format("Receiving response for attempt={0} url={1}", retry, call.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = call.Result;

                    // Retrieve the content from the response
                    Task<String> content = call.Result.Content.ReadAsStringAsync();
                    content.Wait();
                    string stringResult = content.Result.TrimEnd(charsToTrim);
                    string showResult = (RemoveCRLF) ? stringResult.Replace("\n", string.Empty).Replace("\r", string.Empty) : stringResult;
                    onConsole?.Invoke(String.Format("StatusCode:={0}, Content:={1}", Response.StatusCode, showResult));

                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        jsonResult = JsonConvert.DeserializeObject<T>(stringResult, jsonOptions);
                    }
                    bodyContent.Dispose();
                    call.Dispose();
                    content.Dispose();
                    again = false;
                }
                catch (Exception e)
                {
                    again = this.onTriggeredException("Inside postJSON...", e, retry--);
                }
            }
            canceler.Dispose();
            return jsonResult;
        }
        /*
         * If a call was already made and the response is available, we can use these
         * methods to get the response content in different types.
         */
        public string getContentString()
        {
            // Reads the untrimmed body of the last reply. HttpClient buffered it during the
            // request, so it can be read again after a request method has already read it. Throws
            // if no request has run yet, because Response is still null.
            Task<String> content = Response.Content.ReadAsStringAsync();
            content.Wait();
            string result = content.Result;
            content.Dispose();
            return result;
        }

        public byte[] getContentBytes()
        {
            // Raw bytes of the same buffered body, for replies that are not text.
            Task<byte[]> content = Response.Content.ReadAsByteArrayAsync();
            content.Wait();
            byte[] result = content.Result;
            content.Dispose();
            return result;
        }

        public T getContentJSON<T>()
        {
            // Deserializes whatever the status code is, unlike the request methods, which only
            // parse a 200 OK reply.
            return JsonConvert.DeserializeObject<T>(this.getContentString(), jsonOptions);
        }

        public static string getIPAddress()
        {
            // Returns the first IPv4 non-loopback address, in the order DNS reports them for this
            // machine's host name, or String.Empty if there is none; IPv6 addresses are skipped.
            foreach (IPAddress addr in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr))
                {
                    return addr.ToString();
                }
            }
            return string.Empty;
        }
    }
}
