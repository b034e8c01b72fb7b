using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// <para>This serves as a helper library to simplify base http/https rest calls.</para>
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        #region Members
        /// <summary>
        /// <para>A common interface to send back formatted root trace information for debugging.</para>
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// <para>A generalized exception interface with a shared contexual message and exception details.</para>
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// <para>A specialized event raised when a connection times out.</para>
        /// </summary>
        public Action onTimeout;
        /// <summary>
        /// <para>A specialized event raised when an client connection is invalid such as resetting it unexpectedly.</para>
        /// </summary>
        public Action onInvalidConnection;
        /// <summary>
        /// <para>A specialized event raised when an invalid Uri is configured.</para>
        /// </summary>
        public Action onInvalidUri;
        private string _BaseURL;
        private HttpResponseMessage _Response;
        private bool _RemoveCRLF;
        private HttpClient _Client;
        private int _TimeOut = 30;
        private bool _OwnsClient = true;
        private readonly char[] _CarriageReturns = { '\n', '\r' };
        private readonly JsonSerializerSettings _Deserializer = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        #endregion
        #region Constructor / Destructor
        /// <summary>
        /// <para>A helper library to simplify base http/https rest calls for GET, DELETE, PUT, POST, PATCH.</para>
        /// </summary>
        public SOLNOTECHttp()
        {
            // Gzip and Deflate bodies are decompressed before any read, so ReadAsStringAsync
            // always sees plain text. The certificate callback accepts a server only when there
            // are no policy errors; a name mismatch or an untrusted chain fails the request with
            // an exception.
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None,
            };
            // The client built here belongs to this instance and is disposed with it, until
            // Link(HttpClient, ...) replaces it.
            Client = new HttpClient(handler);
        }
        /// <summary>
        /// <para>Generates the HTTP Client configured to handle GZip stream responses.</para>
        /// </summary>
        /// <returns></returns>
        public static HttpClient establishClient()
        {
            // This matches the constructor's handler settings. The caller owns the returned client
            // and can share it across instances through Link(HttpClient, ...).
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None,
            };
            return new HttpClient(handler);
        }
        /// <summary>
        /// <para>This serves as the deconstructor to dispose the object when cleaning up.</para>
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Dispose from: SOLNOTECHttp()");
            // The last response, real or synthesized, is released together with its content.
            Response?.Dispose();
            // A client handed in through Link is never disposed here, so other holders of that
            // client can keep using it.
            if (_OwnsClient)
            {
                Client?.Dispose();
            }
        }
        /// <summary>
        /// <para>This serves as the initial method to provide a allocated http client that can be reused and linked to a base url.</para>
        /// </summary>
        /// <param name="client">Provide an HttpClient that can be reused</param>
        /// <param name="baseUrl">The Base URL for all subsequent requests</param>
        /// <param name="seconds">The number of seconds to wait until a timeout is triggered</param>
        public bool Link(HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            Client = client;
            // From here on this instance never disposes the client. Its lifetime stays with the
            // caller.
            _OwnsClient = false;
            return Link(baseUrl, seconds, mediaType);
        }
        /// <summary>
        /// <para>This serves as the initial method to provide a connection with a base url.</para>
        /// </summary>
        /// <param name="baseUrl">The Base URL for all subsequent requests</param>
        /// <param name="seconds">The number of seconds to wait until a timeout is triggered</param>
        public bool Link(string baseUrl, int seconds = 180, string mediaType = "application/json")
        {
            try
            {
                // BaseURL and TimeOut are stored before the Uri is parsed. On a bad url they keep
                // the new values while the client keeps its old base address.
                BaseURL = baseUrl;
                onConsole?.Invoke("Link from: SOLNOTECHttp() Baseurl: " + baseUrl);
                TimeOut = seconds;
                // For example, the default 180 seconds gives a three minute limit for each
                // attempt. Zero or a negative value makes HttpClient reject the timeout, which
                // lands in the general catch and returns false.
                var timeout = TimeSpan.FromSeconds(seconds);
                // HttpClient refuses changes to Timeout or BaseAddress once it has sent a request.
                // Comparing first lets Link be repeated with the same values on a shared client
                // that is already in use.
                if (Client.Timeout != timeout)
                {
                    Client.Timeout = timeout;
                }
                var baseUri = new Uri(baseUrl);
                if (Client.BaseAddress != baseUri)
                {
                    Client.BaseAddress = baseUri;
                }
                // The Accept list is replaced, not appended, so repeated Link calls leave exactly
                // one media type.
                AddAcceptHeader(mediaType);
                // These ServicePointManager settings are static and process-wide. They reach every
                // connection in the process that uses ServicePointManager, not only this instance.
                // With Expect100Continue off, bodies are sent without waiting for a 100 Continue
                // reply.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                return true;
            }
            catch (UriFormatException)
            {
                onInvalidUri?.Invoke();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECHttp.Link()", ex);
            }
            // The method returns true only when every step above completes. Any failure reports
            // through a callback and returns false.
            return false;
        }
        #endregion
        #region Client Utilities
        /// <summary>
        /// <para>This method allows the optional addition of default http/https fields to include in each request.</para>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddDefaultHeader(string key, string value)
        {
            // Removing the key first makes the call replace the header instead of adding a second
            // value. TryAddWithoutValidation accepts values that the typed header parsers would
            // reject.
            Client.DefaultRequestHeaders.Remove(key);
            Client.DefaultRequestHeaders.TryAddWithoutValidation(key, value);
        }
        /// <summary>
        /// <para>Add an accpet header to the client.</para>
        /// </summary>
        /// <param name="value"></param>
        public void AddAcceptHeader(string value = "application/json")
        {
            // Clearing first keeps a single Accept entry even when this is called many times.
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(value));
        }
        /// <summary>
        /// <para>This method allows to clear all default http/https fields on the client.</para>
        /// </summary>
        public void ClearDefaultHeaders()
        {
            // This also drops Accept and Authorization. Accept comes back only with the next
            // AddAcceptHeader or Link.
            Client.DefaultRequestHeaders.Clear();
        }
        /// <summary>
        /// <para>This method allows the optional addition of http/https basic authorization to the client.</para>
        /// </summary>
        /// <param name="username">This field represents the username/key to be encoded</param>
        /// <param name="password">This field represents the password/secret to be encoded</param>
        public void AddBasicAuthentication(string username, string password)
        {
            // Only the username goes to the trace. The password is not logged.
            onConsole?.Invoke("AddBasicAuthentication from: SOLNOTECHttp() basicToken: " + username);
            // The bytes of "username:password" are Base64 encoded; for example "a:b" becomes
            // "YTpi". ASCIIEncoding.UTF8 is the inherited Encoding.UTF8, so characters outside
            // ASCII are sent as UTF-8.
            string encodedPass = Convert.ToBase64String(ASCIIEncoding.UTF8.GetBytes(username + ":" + password));
            // This replaces any earlier Authorization value, including a bearer token.
            AddDefaultHeader("Authorization", "Basic " + encodedPass);
        }
        /// <summary>
        /// <para>This method allows the optional addition of http/https bearer authorization to the client.</para>
        /// </summary>
        /// <param name="token">This field represents the token</param>
        public void AddBearerAuthentication(string token)
        {
            onConsole?.Invoke("AddBearerAuthentication from: SOLNOTECHttp()");
            // This replaces any earlier Authorization value, including basic credentials.
            AddDefaultHeader("Authorization", "Bearer " + token);
        }
        #endregion
        #region Client Properties
        /// <summary>
        /// <para>The base url used for all subsequent requests.</para>
        /// </summary>
        public string BaseURL
        {
            get
            {
                return _BaseURL;
            }
            set
            {
                _BaseURL = value;
            }
        }
        /// <summary>
        /// <para>A generalized public http/https response.</para>
        /// </summary>
        public HttpResponseMessage Response
        {
            get
            {
                return _Response;
            }
            set
            {
                // Every request method stores its result here, and a failed attempt may store a
                // synthesized status, so this always describes the last attempt.
                _Response = value;
            }
        }
        /// <summary>
        /// <para>An optional cleanup set to remove carriage returns and linefeeds from the response content.</para>
        /// </summary>
        public bool RemoveCRLF
        {
            get
            {
                return _RemoveCRLF;
            }
            set
            {
                // In getString this changes the returned text. In the JSON methods it changes only
                // the logged text, because deserialization uses the content with only trailing
                // line breaks trimmed.
                _RemoveCRLF = value;
            }
        }
        /// <summary>
        /// <para>A writable timeout overwrite in seconds.</para>
        /// </summary>
        public int TimeOut
        {
            get
            {
                return _TimeOut;
            }
            set
            {
                // Only the stored number changes here. The client's actual Timeout is set only by
                // Link.
                _TimeOut = value;
            }
        }
        private HttpClient Client
        {
            get
            {
                return _Client;
            }
            set
            {
                _Client = value;
            }
        }
        #endregion
        #region Client Methods
        /// <summary>
        /// <para>This method will issue GET request and retrieve the results as a string.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public string getString(string url, int retrys = 3)
        {
            // Every attempt that fails with a retryable error passes the count before
            // decrementing, and handleHTTPError stops at 1. With retrys = 3 that means at most
            // three attempts. With retrys of zero or less no request is sent and an empty string
            // is returned. The body is returned whatever the status code.
            onConsole?.Invoke(string.Format("getString(Retrys: {0}) from: SOLNOTECHttp() Url Path: {1}", retrys, url));
            string retValue = string.Empty;
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Execute GET and Block until not busy
                    Task<HttpResponseMessage> getRequest = Client.GetAsync(url);
                    // Wait wraps failures in AggregateException, which is why handleHTTPError
                    // unwraps with GetBaseException.
                    getRequest.Wait();
                    onConsole?.Invoke(string.Format("getString(Retrys: {0}) GetAsync->: {1}", retry, getRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = getRequest.Result;
                    // Execute getting the results as a string
                    Task<string> responseResult = getRequest.Result.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    // Only trailing CR and LF characters are removed here. Inner line breaks stay
                    // unless RemoveCRLF is set.
                    var ret = responseResult.Result.TrimEnd(_CarriageReturns);
                    var res = (RemoveCRLF ? ret.Replace("\n", string.Empty).Replace("\r", string.Empty) : ret);
                    onConsole?.Invoke(string.Format("getString <-Http({0})<-: {1}", Response.StatusCode, res));
                    retValue = res;
                    getRequest.Dispose();
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("getString", ex, retry--);
                }
            }
            return retValue;
        }
        /// <summary>
        /// Returns true when the caller should try again. A retry value of 1 marks the last
        /// attempt.
        /// </summary>
        private bool handleHTTPError(string from, Exception ex, int retry)
        {
            onConsole?.Invoke(string.Format("getString->HandleHTTPError(Retrys: {0})", retry));
            // This unwraps the AggregateException from Wait down to the innermost cause.
            Exception baseEx = ex.GetBaseException();
            // TaskCanceledException derives from OperationCanceledException, so this branch must
            // come first. HttpClient reports its own timeout as TaskCanceledException. Here
            // onTimeout and a synthesized 408 happen on every timed out attempt, not only the
            // last.
            if (baseEx is TaskCanceledException || baseEx is TimeoutException)
            {
                onTimeout?.Invoke();
                CreateResponseMessage(HttpStatusCode.RequestTimeout);
                return retry == 1 ? false : true;
            }
            else if (baseEx is OperationCanceledException)
            {
                if (retry == 1)
                {
                    onException?.Invoke("SOLNOTECHttp() Operation Cancelled: " + from, ex);
                    CreateResponseMessage(HttpStatusCode.RequestTimeout);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (baseEx is HttpRequestException)
            {
                // Connection failures are retried silently. Only the last attempt reports and sets
                // a synthesized 502.
                if (retry == 1)
                {
                    onException?.Invoke("SOLNOTECHttp() Connection Failure: " + from, ex);
                    CreateResponseMessage(HttpStatusCode.BadGateway);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Any other exception is reported once and ends the loop, with no retry and no
                // synthesized response.
                onException?.Invoke(from, ex);
            }
            return false;
        }
        /// <summary>
        /// <para>This method will issue GET request and retrieve the results as a json object.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public T getJSON<T>(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("getJSON<T>(Retrys: {0}) from: SOLNOTECHttp() url: {1}", retrys, url));
            // This stays default(T) unless the status is exactly 200, so 201 or 204 also yield
            // default. Response still tells the caller what happened.
            T retValue = default(T);
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Execute GET and Block until not busy
                    Task<HttpResponseMessage> getRequest = Client.GetAsync(url);
                    getRequest.Wait();
                    onConsole?.Invoke(string.Format("getJSON<T>(Retrys: {0}) GetAsync->: {1}", retry, getRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = getRequest.Result;
                    // Execute getting the results as a string
                    Task<string> responseResult = getRequest.Result.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    // Removing any linefeed or carriage returns
                    var retContent = responseResult.Result.TrimEnd(_CarriageReturns);
                    // Check if the URL should have the linefeed or carriage returns removed
                    var result = (RemoveCRLF ? retContent.Replace("\n", string.Empty).Replace("\r", string.Empty) : retContent);
                    onConsole?.Invoke(string.Format("getJSON<T> <-Http({0})<- {1}", Response.StatusCode, result));
                    if (Response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Deserize the content
                        retValue = JsonConvert.DeserializeObject<T>(retContent, _Deserializer);
                    }
                    getRequest.Dispose();
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("getJSON<T>", ex, retry--);
                }
            }
            return retValue;
        }
        /// <summary>
        /// <para>This method will issue DELETE request and will ignore the response results</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public void deleteNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("deleteNoResponse(Retrys: {0}) from: SOLNOTECHttp() Url Path: {1}", retrys, url));
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Execute DELETE and Block until not busy
                    Task<HttpResponseMessage> deleteRequest = Client.DeleteAsync(url);
                    deleteRequest.Wait();
                    onConsole?.Invoke(string.Format("deleteNoResponse(Retrys: {0}) DeleteAsync->: {1}", retry, deleteRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = deleteRequest.Result;
                    // Write response code to console
                    onConsole?.Invoke(string.Format("deleteNoResponse <-Http({0})<-", Response.StatusCode));
                    deleteRequest.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("deleteNoResponse", ex, retry--);
                }
            }
        }
        /// <summary>
        /// <para>This method will issue PUT request and will ignore the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public void putNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putNoResponse(Retrys: {0}) from: SOLNOTECHttp() Url Path: {1}", retrys, url));
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Execute PUT and Block until not busy
                    Task<HttpResponseMessage> putRequest = Client.PutAsync(url, null);
                    putRequest.Wait();
                    onConsole?.Invoke(string.Format("putNoResponse(Retrys: {0}) PutAsync->: {1}", retry, putRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = putRequest.Result;
                    // Write response code to console
                    onConsole?.Invoke(string.Format("putNoResponse <-Http({0})<-", Response.StatusCode));
                    putRequest.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("putNoResponse", ex, retry--);
                }
            }
        }
        /// <summary>
        /// <para>This method will issue PUT request with content and will ignore the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="content">This field represents the string to be serialized on the PUT request body</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public void putNoResponseContent(string url, string content, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putNoResponseContent(Retrys: {0}) from: SOLNOTECHttp() url: {1} content: {2}", retrys, url, content));
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                // Declared outside try so the finally can dispose the content built on each pass,
                // whichever way that pass ends.
                var stringContent = default(StringContent);
                try
                {
                    // Generate Content to be placed into the PUT body
                    stringContent = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded");
                    // Execute PUT placing the content into the Body and Block until not busy
                    Task<HttpResponseMessage> putRequest = Client.PutAsync(url, stringContent);
                    putRequest.Wait();
                    onConsole?.Invoke(string.Format("putNoResponseContent(Retrys: {0}) PutAsync->: {1}", retry, putRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = putRequest.Result;
                    // Write response code to console
                    onConsole?.Invoke(string.Format("putNoResponseContent <-Http({0})<-", Response.StatusCode));
                    putRequest.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("putNoResponse", ex, retry--);
                }
                finally
                {
                    stringContent?.Dispose();
                }
            }
        }
        /// <summary>
        /// <para>This method will issue PUT request with an object to generate the body and will the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="body">This field represents the object to be serialized on the PUT request body</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public void putJSON(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putJSON(Retrys: {0}) from: SOLNOTECHttp() url: {1}", retrys, url));
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Serialize object to json and generate content to be placed into the PUT body
                    var serialized = JsonConvert.SerializeObject(body);
                    var stringContent = new StringContent(serialized, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("PutJSON Body{ " + serialized + " }PutJSON Body");
                    // Execute PUT placing the content into the Body and Block until not busy
                    var putRequest = Client.PutAsync(url, stringContent);
                    putRequest.Wait();
                    onConsole?.Invoke(string.Format("putJSON(Retrys: {0}) PutAsync->: {1}", retry, putRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = putRequest.Result;
                    // Write response code to console
                    onConsole?.Invoke(string.Format("putJSON <-Http({0})<-", Response.StatusCode));
                    putRequest.Dispose();
                    stringContent.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("putJSON", ex, retry--);
                }
            }
        }
        /// <summary>
        /// <para>This method will issue PUT request with an object to generate the body and will the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="body">This field represents the object to be serialized on the PUT request body</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public T putJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("putJSON<T>(Retrys: {0}) from: SOLNOTECHttp() url: {1}", retrys, url));
            T retValue = default(T);
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                var request = default(HttpRequestMessage);
                var stringContent = default(StringContent);
                try
                {
                    var serialized = JsonConvert.SerializeObject(body);
                    stringContent = new StringContent(serialized, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("PutJSON Body{ " + serialized + " }PutJSON Body");
                    // A request message can be sent only once, so a fresh message and content are
                    // built on every attempt.
                    request = new HttpRequestMessage(new HttpMethod("PUT"), url)
                    {
                        Content = stringContent
                    };
                    var putRequest = Client.SendAsync(request);
                    putRequest.Wait();
                    onConsole?.Invoke(string.Format("putJSON<T>(Retrys: {0}) PutAsync->: {1}", retry, putRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = putRequest.Result;
                    // Only the task is disposed. Response and its content stay alive for the read
                    // below.
                    putRequest.Dispose();
                    // Execute getting the results as a string
                    Task<string> responseResult = Response.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    // Removing any linefeed or carriage returns
                    var retContent = responseResult.Result.TrimEnd(_CarriageReturns);
                    // Check if the URL should have the linefeed or carriage returns removed
                    var result = (RemoveCRLF ? retContent.Replace("\n", string.Empty).Replace("\r", string.Empty) : retContent);
                    onConsole?.Invoke(string.Format("putJSON <-Http({0})<-: {1}", Response.StatusCode, result));
                    if (Response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Deserize the content
                        retValue = JsonConvert.DeserializeObject<T>(retContent, _Deserializer);
                    }
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("putJSON<T>", ex, retry--);
                }
                finally
                {
                    request?.Dispose();
                    stringContent?.Dispose();
                }
            }
            return retValue;
        }
        /// <summary>
        /// <para>This method will issue PATCH request with an object to generate the body and will the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="body">This field represents the object to be serialized on the PUT request body</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public T patchJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("patchJSON<T>(Retrys: {0}) from: SOLNOTECHttp() url: {1}", retrys, url));
            T retValue = default(T);
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                var request = default(HttpRequestMessage);
                var stringContent = default(StringContent);
                try
                {
                    // Serialize object to json and generate content to be placed into the PUT body
                    var serialized = JsonConvert.SerializeObject(body);
                    stringContent = new StringContent(serialized, Encoding.UTF8, "application/json");
                    onConsole?.Invoke("Patch JSON Body{ " + serialized + " }Patch JSON Body");
                    // The HttpClient Class does not directly support PATCH so must conduct SendAsync(HttpRequestMessage)
                    request = new HttpRequestMessage(new HttpMethod("PATCH"), url)
                    {
                        Content = stringContent
                    };
                    // Execute PUT placing the content into the Body and Block until not busy
                    var patchRequest = Client.SendAsync(request);
                    patchRequest.Wait();
                    onConsole?.Invoke(string.Format("patchJSON<T>(Retrys: {0}) PutAsync->: {1}", retry, patchRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = patchRequest.Result;
                    // Execute getting the results as a string
                    Task<string> responseResult = patchRequest.Result.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    // Removing any linefeed or carriage returns
                    var retContent = responseResult.Result.TrimEnd(_CarriageReturns);
                    // Check if the URL should have the linefeed or carriage returns removed
                    var result = (RemoveCRLF ? retContent.Replace("\n", string.Empty).Replace("\r", string.Empty) : retContent);
                    onConsole?.Invoke(string.Format("patchJSON <-Http({0})<-: {1}", Response.StatusCode, result));
                    if (Response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Deserize the content
                        retValue = JsonConvert.DeserializeObject<T>(retContent, _Deserializer);
                    }
                    patchRequest.Dispose();
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("patchJSON<T>", ex, retry--);
                }
                finally
                {
                    request?.Dispose();
                    stringContent?.Dispose();
                }
            }
            return retValue;
        }
        /// <summary>
        /// <para>This method will issue POST request without a body and will ignore the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public void postNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("postNoResponse(Retrys: {0}) from: SOLNOTECHttp() url: {1}", retrys, url));
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Execute POST without the content into the Body and Block until not busy
                    Task<HttpResponseMessage> postRequest = Client.PostAsync(url, null);
                    postRequest.Wait();
                    onConsole?.Invoke(string.Format("postNoResponse(Retrys: {0}) PostAsync->: {1}", retry, postRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = postRequest.Result;
                    // Execute getting the results as a string
                    Task<string> responseResult = postRequest.Result.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    var ret = responseResult.Result.TrimEnd(_CarriageReturns);
                    onConsole?.Invoke(string.Format("postNoResponse <-Http({0})<-: {1}", Response.StatusCode, ret));
                    postRequest.Dispose();
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("postNoResponse", ex, retry--);
                }
            }
        }
        /// <summary>
        /// <para>This method will issue POST request with a string for the body and will ignore the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="body">This field represents the string to be placed on the POST request body</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public void postNoResponseContent(string url, string body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("postNoResponseContent(Retrys: {0}) from: SOLNOTECHttp() url: {1} body: {2}", retrys, url, body));
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Generate Content to be placed into the POST body
                    var stringContent = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
                    // Execute POST placing the content into the Body and Block until not busy
                    Task<HttpResponseMessage> postRequest = Client.PostAsync(url, stringContent);
                    postRequest.Wait();
                    onConsole?.Invoke(string.Format("postNoResponseContent(Retrys: {0}) PostAsync->: {1}", retry, postRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = postRequest.Result;
                    // Execute getting the results as a string
                    Task<string> responseResult = postRequest.Result.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    var ret = responseResult.Result.TrimEnd(_CarriageReturns);
                    onConsole?.Invoke(string.Format("postNoResponseContent <-Http({0})<-: {1}", Response.StatusCode, ret));
                    stringContent.Dispose();
                    postRequest.Dispose();
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("postNoResponse", ex, retry--);
                }
            }
        }
        /// <summary>
        /// <para>This method will issue POST request with an object to generate the body and will the response results.</para>
        /// </summary>
        /// <param name="url">This field represents the Url Path after the base Url</param>
        /// <param name="body">This field represents the object to be serialized on the POST request body</param>
        /// <param name="retrys">This optional field determines how many retries are attempted on a connectivity issue</param>
        /// <returns></returns>
        public T postJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke(string.Format("postJSON(Retrys: {0}) from: SOLNOTECHttp() url: {1}", retrys, url));
            T retValue = default(T);
            int retry = retrys;
            bool retryrequest = true;
            // Check if we have retrys remaining and if we are still in error
            while ((retry > 0) & retryrequest)
            {
                try
                {
                    // Serialize object to json and generate content to be placed into the POST body
                    HttpContent httpContent = null;
                    // Only a Dictionary<string, string> is form encoded; for example {a: "1", b:
                    // "x y"} becomes "a=1&b=x+y". Any other object, including other dictionary
                    // types, is sent as JSON.
                    if (body is Dictionary<string, string>)
                    {
                        httpContent = new FormUrlEncodedContent((Dictionary<string, string>)body);
                    }
                    else
                    {
                        var serialized = JsonConvert.SerializeObject(body);
                        httpContent = new StringContent(serialized, Encoding.UTF8, "application/json");
                        onConsole?.Invoke("PostJSON Body{ " + serialized + " }PostJSON Body");
                    }
                    // Execute POST placing the content into the Body and Block until not busy
                    Task<HttpResponseMessage> postRequest = Client.PostAsync(url, httpContent);
                    postRequest.Wait();
                    onConsole?.Invoke(string.Format("postJSON(Retrys: {0}) PostAsync->: {1}", retry, postRequest.Result.RequestMessage.RequestUri.AbsoluteUri));
                    Response = postRequest.Result;
                    // Execute getting the results as a string
                    Task<string> responseResult = postRequest.Result.Content.ReadAsStringAsync();
                    responseResult.Wait();
                    // Removing any linefeed or carriage returns
                    var retContent = responseResult.Result.TrimEnd(_CarriageReturns);
                    // Check if the URL should have the linefeed or carriage returns removed
                    var result = (RemoveCRLF ? retContent.Replace("\n", string.Empty).Replace("\r", string.Empty) : retContent);
                    onConsole?.Invoke(string.Format("postJSON <-Http({0})<-: {1}", Response.StatusCode, result));
                    if (Response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Deserize the content
                        retValue = JsonConvert.DeserializeObject<T>(retContent, _Deserializer);
                    }
                    httpContent.Dispose();
                    postRequest.Dispose();
                    responseResult.Dispose();
                    retryrequest = false;
                }
                catch (Exception ex)
                {
                    retryrequest = handleHTTPError("postJSON", ex, retry--);
                }
            }
            return retValue;
        }
        #endregion
        #region Response Methods
        /// <summary>
        /// <para>This method will output the results of the last request as string.</para>
        /// </summary>
        /// <returns></returns>
        public string getContentString()
        {
            // With no request yet this returns an empty string rather than throwing.
            if (Response == null)
            {
                return string.Empty;
            }
            Task<string> processResult = Response.Content.ReadAsStringAsync();
            processResult.Wait();
            var retvalue = processResult.Result;
            processResult.Dispose();
            return retvalue;
        }
        /// <summary>
        /// <para>This method will output the results of the last request as bytes.</para>
        /// </summary>
        /// <returns></returns>
        public byte[] getContentBytes()
        {
            if (Response == null)
            {
                // Here the no-response case yields null, not an empty array.
                return null;
            }
            Task<byte[]> processResult = Response.Content.ReadAsByteArrayAsync();
            processResult.Wait();
            var retvalue = processResult.Result;
            processResult.Dispose();
            return retvalue;
        }
        /// <summary>
        /// <para>This method will output the results of the last request as a object by deserializing the results.</para>
        /// </summary>
        /// <returns></returns>
        public T getContentJSON<T>()
        {
            // No status check is made, so an error body is deserialized as if it were a T.
            return JsonConvert.DeserializeObject<T>(getContentString(), _Deserializer);
        }
        /// <summary>
        /// <para>This method will try to generate the best ipv4 address based on the device.</para>
        /// </summary>
        /// <returns></returns>
        public static string getIPAddress()
        {
            // The first IPv4 address that is not loopback wins, in the order DNS returns them.
            // With none found the result is an empty string.
            foreach (var ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                {
                    return ip.ToString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// <para>This method will create a fake response message to simulate other http request failures.</para>
        /// </summary>
        /// <param name="code"></param>
        private void CreateResponseMessage(HttpStatusCode code)
        {
            // The previous response is disposed here, so a Response reference a caller still holds
            // becomes unusable after a failed attempt. The synthesized message has no
            // RequestMessage.
            Response?.Dispose();
            Response = new System.Net.Http.HttpResponseMessage(code);
        }
        #endregion
    }
}
