/*
 * Wraps an HttpClient supplied by the caller in blocking request helpers that retry some failures
 * and report through optional callbacks. Link must run first: it stores the client and base
 * address and sets the TimeOut that the DELETE, PUT, PATCH, POST and getJSON helpers turn into one
 * cancellation budget per call. Every request helper stores its latest reply in Response, which
 * getContentString, getContentBytes and getContentJSON read back later, and all of them share the
 * retry decision made in httpException. The typed helpers deserialize only on status 200; any
 * other status leaves the result at its default and the status in Response.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace SOLNOTEC.Support
{
	public class SOLNOTECHttp : IDisposable
	{
		/// <summary>
		/// Each call site invokes these with ?., so leaving one unset simply drops that report.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onInvalidConnection;
		public Action onInvalidUri;
		/// <summary>
		/// When true, the JSON helpers remove every CR and LF from the logged copy of the reply
		/// only; the text handed to JsonConvert keeps them.
		/// </summary>
		public bool RemoveCRLF { get; set; } = false;

        /// <summary>
        /// Seconds. Link overwrites it, and each getJSON, PUT, PATCH, POST and DELETE call starts
        /// one CancellationTokenSource from it that covers all of that call's attempts together.
        /// </summary>
        public int TimeOut { get; set; } = 30;
		/// <summary>
		/// Only trailing CR/LF are trimmed from replies; line breaks inside the body stay.
		/// </summary>
		private readonly char[] _trim = new char[] { '\n', '\r' };

        /// <summary>
        /// Null members in reply JSON are skipped, so properties of T keep their initialized values
        /// instead of being set to null.
        /// </summary>
        readonly JsonSerializerSettings _settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public SOLNOTECHttp()
		{
		}

		/// <summary>
		/// _client, BaseURL and TimeOut are assigned before the URI is parsed, so they keep the new
		/// values even when false is returned after onInvalidUri (bad URI) or onException (any
		/// other error).
		/// </summary>
		public bool Link(HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json")
		{
			try
			{
				_client = client;
                BaseURL = baseUrl;

                onConsole?.Invoke("Http Link " + baseUrl);

				TimeOut = seconds;

				// HttpClient refuses changes to Timeout and BaseAddress once it has sent a
				// request, so each is written only when it differs; linking a used client again
				// with the same values still succeeds.
				if (_client.Timeout != TimeSpan.FromSeconds(seconds)) _client.Timeout = TimeSpan.FromSeconds(seconds);
				if (_client.BaseAddress != new Uri(baseUrl)) _client.BaseAddress = new Uri(baseUrl);

				// Clearing first keeps a second Link with another mediaType from stacking Accept
				// values.
				_client.DefaultRequestHeaders.Accept.Clear();
				_client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

				// These ServicePointManager settings are process-wide, so they affect every
				// connection in the program, not just this client.
				ServicePointManager.Expect100Continue = false;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

				return true;
			}
			catch (UriFormatException)
			{
				onInvalidUri?.Invoke();
				return false;
			}
			catch (Exception ex)
			{
				onException?.Invoke("HTTP Link", ex);
				return false;
			}
		}

		/// <summary>
		/// Add does not replace an existing value for the same key; call ClearDefaultHeaders first
		/// to change one.
		/// </summary>
		public void AddDefaultHeader(string key, string value)
		{
			_client.DefaultRequestHeaders.Add(key, value);
        }

		/// <summary>
		/// Removes every default header, including the Accept header set by Link.
		/// </summary>
		public void ClearDefaultHeaders()
        {
			_client.DefaultRequestHeaders.Clear();
        }
		public void AddBasicAuthetication(string username, string password)
		{
            onConsole?.Invoke("AddBasicAuthentication " + username);
            // Example: user "a" and password "b" give "a:b", whose UTF-8 bytes encode to "YTpi",
            // sent as "Basic YTpi".
            string authenticationString = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            AddDefaultHeader("Authorization", "Basic " + authenticationString);
		}

        /// <summary>
        /// Only the latest Response is disposed; the HttpClient came from the caller through Link
        /// and stays open.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Http Dispose");
            Response?.Dispose();
        }
        public string BaseURL { get; set; }
        public HttpResponseMessage Response { get; set; }
        private HttpClient _client { get; set; }

		/// <summary>
		/// Uses no cancellation token, so each attempt is bounded only by the client's own Timeout.
		/// Returns the body with trailing CR/LF removed whatever the status code, or "" when no
		/// attempt succeeds.
		/// </summary>
		public string getString(string url, int retrys = 3)
		{
            onConsole?.Invoke($"GetString {retrys}:[{url}]");
			string ret = "";
			int tries = retrys;
			bool stop = true;
			// stop is true while another attempt is wanted: a success sets it false, and after a
			// failure httpException's return decides. With retrys = 3, failures pass 3, 2, then 1,
			// so there are at most three attempts; retrys of 0 or less sends nothing.
			while (tries > 0 & stop)
			{
				try
				{
					Task<HttpResponseMessage> wait = _client.GetAsync(url);
					wait.Wait();
					onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
					Response = wait.Result;

					Task<string> read = wait.Result.Content.ReadAsStringAsync();
					read.Wait();
					ret = read.Result.TrimEnd(_trim);

					wait.Dispose();
					read.Dispose();
					stop = false;
				}
				catch (Exception ex)
				{
                    // tries-- passes the count before decrementing, which is how httpException
                    // sees the final attempt as 1.
                    stop = httpException("getString", ex, tries--);
				}
			}

			return ret;
		}

        /// <summary>
        /// Returns true to retry. Timeouts, cancellations and HttpRequestException are retried
        /// until retry is 1; on that final attempt a cancellation or request error replaces
        /// Response with an empty 404 reply, while a timeout leaves Response as it was. Any other
        /// exception, JSON errors included, goes to onException and ends the loop at once.
        /// </summary>
        private bool httpException(string caller, Exception ex, int retry = 1)
        {
            onConsole?.Invoke($"httpException {retry} ");
            // GetBaseException unwraps the AggregateException that Task.Wait throws, so the switch
            // sees the underlying error; TaskCanceledException lands in the
            // OperationCanceledException case because it derives from it.
            switch (ex.GetBaseException())
            {
                case TimeoutException te:
                    CrestronConsole.PrintLine("&&&&&&&& HTTP Timeout");
                    if (retry != 1) return true;
                    return false;
                case OperationCanceledException oce:
                    if (retry != 1) return true;
                    // The 404 placeholder gives callers that check Response.StatusCode a failure
                    // status for this call.
                    Response = new HttpResponseMessage();
                    Response.StatusCode = HttpStatusCode.NotFound;
                    return false;
                case HttpRequestException hre:
                    if (retry != 1) return true;
                    Response = new HttpResponseMessage();
                    Response.StatusCode = HttpStatusCode.NotFound;
                    return false;
                default:
                    onException?.Invoke(caller, ex);
                    return false;
            }
        }

		/// <summary>
		/// Only a 200 OK reply is deserialized; any other status or a failed request returns
		/// default(T), and Response.StatusCode tells the cases apart.
		/// </summary>
		public T getJSON<T>(string url, int retrys = 3)
		{
			onConsole?.Invoke($"GetJSON {retrys}:[{url}]");
			T ret = default(T);

			// One token serves all attempts: once TimeOut seconds have passed since the call
			// began, each remaining Wait throws OperationCanceledException at once, and
			// httpException retries that until the count runs out. Wait(token) only stops waiting;
			// the request itself keeps running. Example: with TimeOut 30, an attempt that blocks
			// past 30 seconds makes every later attempt fail immediately.
			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						Task<HttpResponseMessage> wait = _client.GetAsync(url);
						wait.Wait(token.Token);

                        onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;

						Task<string> read = wait.Result.Content.ReadAsStringAsync();
						read.Wait();
						string baseString = read.Result.TrimEnd(_trim);
						string response = RemoveCRLF ? baseString.Replace("\r", "").Replace("\n", "") : baseString;
                        onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{response}] ");

                        switch (Response.StatusCode)
						{
							case HttpStatusCode.OK:
                                ret = JsonConvert.DeserializeObject<T>(baseString, _settings);
								break;
						}

						wait.Dispose();
						read.Dispose();
						stop = false;
					}
					catch (Exception ex)
					{
                        stop = httpException("getJSON<T>", ex, tries--);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Reads no body; the outcome is only in Response.StatusCode, or the 404 placeholder when
		/// the final attempt failed with a cancellation or request error.
		/// </summary>
		public void deleteNoResponse(string url, int retrys = 3)
		{
			onConsole?.Invoke($"deleteNoResponse {retrys} {url}");
			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						Task<HttpResponseMessage> wait = _client.DeleteAsync(url);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;
						onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode}");
						wait.Dispose();

						stop = false;
					}
					catch (Exception ex)
					{
                        stop = httpException("deleteNoResponse", ex, tries--);
					}
				}
			}
		}

		/// <summary>
		/// Sends a PUT with null content and keeps only the status in Response.
		/// </summary>
		public void putNoResponse(string url, int retrys = 3)
		{
			onConsole?.Invoke($"putNoResponse {retrys} {url}");
			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						Task<HttpResponseMessage> wait = _client.PutAsync(url, null);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;
						onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode}");

						wait.Dispose();

						stop = false;
					}
					catch (Exception ex)
					{
                        stop = httpException("putNoResponse", ex, tries--);
					}
				}
			}
		}

		/// <summary>
		/// The body is serialized again and a fresh StringContent is built on each attempt; nothing
		/// is returned, so the status is read from Response.
		/// </summary>
		public void putJSON(string url, object body, int retrys = 3)
		{
			onConsole?.Invoke($"PutJSON {retrys} {url}");
			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						// A serialization error reaches httpException's default case, goes to
						// onException and ends the loop before any request is sent.
						string js = JsonConvert.SerializeObject(body);
						StringContent content = new StringContent(js, Encoding.UTF8, "application/json");

						onConsole?.Invoke($"BODY:[{js}]");

						Task<HttpResponseMessage> wait = _client.PutAsync(url, content);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;
						onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode}");

						wait.Dispose();
						content.Dispose();
						stop = false;
					}
					catch (Exception ex)
					{
						stop = httpException("putJSON string", ex, tries--);
					}
				}
			}
		}

		/// <summary>
		/// Serializes body once before the loop but builds a new HttpRequestMessage and content for
		/// each attempt, since HttpClient rejects sending the same request message twice. Like
		/// getJSON&lt;T&gt;, only a 200 OK reply is deserialized.
		/// </summary>
		public T putJSON<T>(string url, object body, int retrys = 3)
        {
            onConsole?.Invoke($"PutJSON<T> {retrys} {url}");
			T ret = default(T);

			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				string js = JsonConvert.SerializeObject(body);
				onConsole?.Invoke($"BODY:[{js}]");

				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						StringContent content = new StringContent(js, Encoding.UTF8, "application/json");
						HttpMethod method = new HttpMethod("PUT");
						HttpRequestMessage request = new HttpRequestMessage(method, url) { Content = content };

						Task<HttpResponseMessage> wait = _client.SendAsync(request);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;
						wait.Dispose();

						// The reply is read through Response; disposing the send task just before
						// does not affect it.
						Task<string> read = Response.Content.ReadAsStringAsync();
						read.Wait();
						string baseString = read.Result.TrimEnd(_trim);
						string response = RemoveCRLF ? baseString.Replace("\r", "").Replace("\n", "") : baseString;
                        onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{response}] ");
						switch (Response.StatusCode)
						{
							case HttpStatusCode.OK:
                                ret = JsonConvert.DeserializeObject<T>(baseString, _settings);
								break;
						}

						read.Dispose();
						content.Dispose();
						stop = false;
					}

					catch (Exception ex)
					{
                        stop = httpException("putJSON<T>", ex, tries--);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Sends PATCH through SendAsync with an HttpMethod built from its name, the same way
		/// putJSON&lt;T&gt; sends PUT; returns default(T) unless the reply is 200 OK.
		/// </summary>
		public T patchJSON<T>(string url, object body, int retrys = 3)
		{
			onConsole?.Invoke($"PatchJSON {retrys} {url}");
			T ret = default(T);

            using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
            {
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						string js = JsonConvert.SerializeObject(body);
						StringContent content = new StringContent(js, Encoding.UTF8, "application/json");
						onConsole?.Invoke($"BODY:[{js}]");

						HttpMethod method = new HttpMethod("PATCH");
						HttpRequestMessage request = new HttpRequestMessage(method, url) { Content = content };

						Task<HttpResponseMessage> wait = _client.SendAsync(request);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;

						Task<string> read = wait.Result.Content.ReadAsStringAsync();
						read.Wait();
						string baseString = read.Result.TrimEnd(_trim);
						string response = RemoveCRLF ? baseString.Replace("\r", "").Replace("\n", "") : baseString;
                        onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{response}] ");
						switch (Response.StatusCode)
						{
							case HttpStatusCode.OK:
                                ret = JsonConvert.DeserializeObject<T>(baseString, _settings);
								break;
						}

						content.Dispose();
						request.Dispose();
						wait.Dispose();
						read.Dispose();
						stop = false;
					}

					catch (Exception ex)
					{
						stop = httpException("patchJSON<T>", ex, tries--);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Logs the reply body but returns nothing; check Response or call getContentString
		/// afterwards for the outcome.
		/// </summary>
		public void postNoResponse(string url, object body, int retrys = 3)
		{
			onConsole?.Invoke($"postNoResponse {retrys} {url}");
			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						string js = JsonConvert.SerializeObject(body);
						StringContent content = new StringContent(js, Encoding.UTF8, "application/json");
						onConsole?.Invoke($"BODY:[{js}]");

						Task<HttpResponseMessage> wait = _client.PostAsync(url, content);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;

						Task<string> read = wait.Result.Content.ReadAsStringAsync();
						read.Wait();
						string baseString = read.Result.TrimEnd(_trim);
                        onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{baseString}] ");

						content.Dispose();
						wait.Dispose();
						read.Dispose();
						stop = false;
					}
					catch (Exception ex)
					{
                        stop = httpException("postNoResponse", ex, tries--);
                    }
				}
			}
		}

		/// <summary>
		/// Same flow as patchJSON&lt;T&gt;, but posted through PostAsync.
		/// </summary>
		public T postJSON<T>(string url, object body, int retrys = 3)
		{
			onConsole?.Invoke($"PostJSON {retrys} {url}");
			T ret = default(T);
			using (CancellationTokenSource token = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
			{
				int tries = retrys;
				bool stop = true;
				while (tries > 0 & stop)
				{
					try
					{
						string js = JsonConvert.SerializeObject(body);
						StringContent content = new StringContent(js, Encoding.UTF8, "application/json");
						onConsole?.Invoke($"BODY:[{js}]");

						Task<HttpResponseMessage> wait = _client.PostAsync(url, content);
						wait.Wait(token.Token);
						onConsole?.Invoke($"{tries} URL:[{wait.Result.RequestMessage.RequestUri.AbsoluteUri}]");
						Response = wait.Result;

						Task<string> read = wait.Result.Content.ReadAsStringAsync();
						read.Wait();
						string baseString = read.Result.TrimEnd(_trim);
						string response = RemoveCRLF ? baseString.Replace("\r", "").Replace("\n", "") : baseString;
                        onConsole?.Invoke($"RESPONSE: SC:{Response.StatusCode} [{response}] ");

						switch (Response.StatusCode)
						{
							case HttpStatusCode.OK:
                                ret = JsonConvert.DeserializeObject<T>(baseString, _settings);
								break;
						}

						content.Dispose();
						wait.Dispose();
						read.Dispose();
						stop = false;
					}
					catch (Exception ex)
					{
                        stop = httpException("postJSON<T>", ex, tries--);
                    }
				}
			}
			return ret;
		}

		/// <summary>
		/// Reads the untrimmed body of the stored Response; a request must have been made first,
		/// since Response is null until one is.
		/// </summary>
		public string getContentString()
		{
			Task<string> read = Response.Content.ReadAsStringAsync();
			read.Wait();
			string ret = read.Result;
			read.Dispose();

			return ret;
		}

       

        /// <summary>
        /// Raw bytes of the stored Response body, for replies that are not text.
        /// </summary>
        public byte[] getContentBytes()
		{
			Task<byte[]> read = Response.Content.ReadAsByteArrayAsync();
			read.Wait();
			byte[] ret = read.Result;
			read.Dispose();
			return ret;
		}

		/// <summary>
		/// Unlike getJSON&lt;T&gt;, ignores the status code and parses whatever body the stored
		/// Response holds.
		/// </summary>
		public T getContentJSON<T>()
		{
			return JsonConvert.DeserializeObject<T>(getContentString(), _settings);
		}
	}
}
