/*
 * Wraps a caller-supplied HttpClient with blocking GET, PUT, PATCH, POST and DELETE helpers that
 * retry and report through the public callback delegates. Link must run first: it stores the
 * client, sets its timeout, base address and Accept header, and fills TimeOut, which every helper
 * except getString turns into one deadline for all its attempts. Each helper waits on the client's
 * task and stores the reply in Response. Where it reads the body, it trims trailing line breaks,
 * and the JSON variants deserialize only an OK reply. Failures go to HandleTimeouts, which uses
 * the remaining-attempt count to decide whether the loop goes again, and the getContent methods
 * later reread whatever Response holds.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace SOLNOTEC.Support
{
	/// <summary>
	/// Holds no HttpClient of its own until Link supplies one, and Dispose releases only the last
	/// Response, so the client's lifetime stays with whoever passed it in.
	/// </summary>
	public class SOLNOTECHttp : IDisposable
	{
		/// <summary>
		/// Every callback is optional and invoked with a null check, so leaving one unset only
		/// silences that report; onConsole receives request bodies and response text as they pass
		/// through.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		/// <summary>
		/// Raised once per failed attempt whose error unwraps to a TimeoutException, before
		/// HandleTimeouts decides whether to retry.
		/// </summary>
		public Action onTimeout;
		public Action onInvalidConnection;
		/// <summary>
		/// Raised by Link when the base URL cannot be parsed into a Uri.
		/// </summary>
		public Action onInvalidUri;

		string _baseUrl;
		/// <summary>
		/// Last reply seen by any request method, or a synthesized 404 after the final attempt
		/// fails with a cancellation or an HttpRequestException; callers read the status and
		/// headers from it.
		/// </summary>
		HttpResponseMessage _response;
		/// <summary>
		/// Only changes the logged copy of a body; returned strings and deserialized values keep
		/// their inner line breaks either way.
		/// </summary>
		bool _removeCRLF;
		HttpClient _client;
		/// <summary>
		/// Seconds for each helper's cancellation deadline; stays 30 until Link overwrites it with
		/// its seconds argument.
		/// </summary>
		int _timeOut = 30;
		/// <summary>
		/// Only trailing characters from this set are removed, so a body ending in CR LF loses
		/// both, while line breaks inside the body survive.
		/// </summary>
		readonly char[] _trimChars = { '\n', '\r' };
		/// <summary>
		/// With NullValueHandling.Ignore, JSON nulls leave the target property at its default
		/// instead of assigning null.
		/// </summary>
		readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

		public SOLNOTECHttp() { }

		/// <summary>
		/// Must run before any other member that touches Client, since those dereference it without
		/// a check. Returns true once client, timeout, base address and Accept header are set.
		/// Returns false after reporting a bad URL through onInvalidUri or any other failure
		/// through onException; by then Client, BaseURL and TimeOut may already hold the new
		/// values.
		/// </summary>
		public bool Link( HttpClient client, string baseUrl, int seconds = 180, string mediaType = "application/json" )
		{
			try
			{
				Client = client;

				BaseURL = baseUrl;
				onConsole?.Invoke( "DEBUG::[SOLNOTECHttp::Link] base URL is: " + baseUrl );

				TimeOut = seconds;
				// HttpClient.Timeout bounds each single send, separately from the TimeOut deadline
				// that the helpers build from the same seconds.
				if ( Client.Timeout != TimeSpan.FromSeconds( seconds ) ) Client.Timeout = TimeSpan.FromSeconds( seconds );
				// A malformed baseUrl makes the Uri constructor throw UriFormatException here,
				// which the first catch turns into onInvalidUri.
				if ( Client.BaseAddress != new Uri( baseUrl ) ) Client.BaseAddress = new Uri( baseUrl );
				AddAcceptHeader( mediaType );

				// These ServicePointManager settings are static, so they affect every connection
				// in the process, not just this client.
				ServicePointManager.Expect100Continue = false;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

				return true;

			}
			catch ( UriFormatException )
			{
				onInvalidUri?.Invoke();
			}

			catch ( Exception e )
			{
				onException?.Invoke( "[SOLNOTECHttpRequest::Constructor]", e );
			}

			return false;
		}


		/// <summary>
		/// Adds to the client's defaults, so the header goes out with every later request; adding a
		/// key that is already present does not replace its existing value.
		/// </summary>
		public void AddDefaultHeader( string key, string value )
		{
			Client.DefaultRequestHeaders.Add( key, value );
		}

		/// <summary>
		/// Clears previous Accept values first, so after this call exactly one media type is
		/// advertised.
		/// </summary>
		public void AddAcceptHeader( string value = "application/json" )
		{
			Client.DefaultRequestHeaders.Accept.Clear();
			Client.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( value ) );
		}

		/// <summary>
		/// Removes every default header, including Accept and any Authorization set below; call
		/// AddAcceptHeader again afterwards if the server needs it.
		/// </summary>
		public void ClearDefaultHeaders()
		{
			Client.DefaultRequestHeaders.Clear();
		}

		/// <summary>
		/// Builds an HTTP Basic credential from username and password joined by a colon, UTF-8
		/// encoded, then Base64: "a" and "b" give "Basic YTpi". Only the username reaches
		/// onConsole.
		/// </summary>
		public void AddBasicAuthetication( string username, string password )
		{
			onConsole?.Invoke( "DEBUG::[SOLNOTECHttp::AddAuthetication] Credentials: " + username );
			string encoded = Convert.ToBase64String( Encoding.UTF8.GetBytes( username + ":" + password ) );
			AddDefaultHeader( "Authorization", "Basic " + encoded );
		}

		/// <summary>
		/// The token is appended verbatim after the Bearer prefix; as with Basic, a second call
		/// adds rather than replaces, so clear the headers first when switching credentials.
		/// </summary>
		public void AddBearerAuthetication( string token )
		{
			onConsole?.Invoke( "DEBUG::[SOLNOTECHttp::AddBearerAuthetication] Token set" );
			AddDefaultHeader( "Authorization", "Bearer " + token );
		}

		/// <summary>
		/// Disposes only the last Response; the HttpClient from Link remains the caller's to
		/// dispose.
		/// </summary>
		public void Dispose()
		{
			onConsole?.Invoke( "DEBUG::[SOLNOTECHttp::Dispose] disposing resources..." );

			Response?.Dispose();
		}

		public string BaseURL
		{
			get
			{
				return _baseUrl;
			}
			set
			{
				_baseUrl = value;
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

		/// <summary>
		/// Changing TimeOut after Link affects only deadlines created by later calls and leaves
		/// HttpClient.Timeout as it was.
		/// </summary>
		public int TimeOut
		{
			get
			{
				return _timeOut;
			}
			set
			{
				_timeOut = value;
			}
		}

		/// <summary>
		/// Private and unchecked: null until Link runs.
		/// </summary>
		private HttpClient Client
		{
			get
			{
				return _client;
			}
			set
			{
				_client = value;
			}
		}

		/// <summary>
		/// Sends up to retrys GET attempts and returns the body with trailing CR/LF removed,
		/// whatever the status code, so check Response.StatusCode to tell success from an error
		/// body. Returns string.Empty when retrys is zero or less or every attempt fails. It builds
		/// no deadline of its own, so each attempt is limited only by HttpClient.Timeout.
		/// </summary>
		public string getString( string url, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::GetString] Getting max {0} with call to {1}", retrys, url ) );

			string content = string.Empty;
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					Task<HttpResponseMessage> getTask = Client.GetAsync( url );
					// Wait rethrows a faulted task as an AggregateException; HandleTimeouts
					// unwraps it with GetBaseException.
					getTask.Wait();

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, getTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = getTask.Result; //headers

					Task<string> contentTask = getTask.Result.Content.ReadAsStringAsync();
					contentTask.Wait();
					content = contentTask.Result.TrimEnd( _trimChars );
					string contentCopy = RemoveCRLF ? content.Replace( "\n", string.Empty ).Replace( "\r", string.Empty ) : content;
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, contentCopy ) );

					getTask.Dispose();
					contentTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					// The post-decrement passes the count from before this failure, so with retrys
					// = 3 the handler sees 3, 2 and then 1, and 1 marks the last attempt.
					goAgain = HandleTimeouts( "[SOLNOTECHttp::GetString]", e, remainingTrys-- );
				}

			}

			return content;
		}

		/// <summary>
		/// Decides whether the caller's loop goes again after a failed attempt. Timeouts,
		/// cancellations and HttpRequestExceptions retry while remainingTrys is not 1. On the final
		/// attempt a cancellation or request error leaves a synthesized 404 in Response so callers
		/// still find a status, while a timeout only raises onTimeout. Any other exception is
		/// reported through onException and ends the loop at once, however many attempts remain.
		/// </summary>
		bool HandleTimeouts( string origin, Exception e, int remainingTrys )
		{
			onConsole?.Invoke( string.Format( "[{0}] Exception is aggregate <System.TimeoutException>", remainingTrys ) );

			// For an AggregateException from Wait, GetBaseException unwraps single-item aggregates
			// down to the first non-aggregate error, so a faulted task and a direct throw are
			// matched alike.
			switch ( e.GetBaseException() )
			{
				case TimeoutException _:
					onTimeout?.Invoke();
					return remainingTrys != 1;

				// A cancelled send lands here, whether it comes from a helper's deadline token or
				// from HttpClient.Timeout surfacing as a TaskCanceledException inside the task.
				case OperationCanceledException _:
					if ( remainingTrys != 1 )
						return true;
					Response = new HttpResponseMessage();
					Response.StatusCode = System.Net.HttpStatusCode.NotFound;
					return false;

				case HttpRequestException _ :
					if ( remainingTrys != 1 )
						return true;
					Response = new HttpResponseMessage();
					Response.StatusCode = System.Net.HttpStatusCode.NotFound;
					return false;

				// Anything else, such as a JSON error from deserializing an OK reply in getJSON,
				// is reported and stops retrying.
				default:
					onException?.Invoke( origin, e );
					return false;
			}
		}

		/// <summary>
		/// Runs the same retry loop as getString, but with a TimeOut-second deadline. The body is
		/// deserialized into T only when the status is exactly 200 OK, so any other status,
		/// including other 2xx codes, returns default(T) and leaves the reply in Response.
		/// </summary>
		public T getJSON<T>( string url, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::GetJSON] Getting max {0} with call to {1}", retrys, url ) );

			T value = default( T );
			// Created once before the loop, so the deadline counts from here and covers all
			// attempts together; once it expires, every later Wait throws
			// OperationCanceledException immediately.
			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					Task<HttpResponseMessage> getTask = Client.GetAsync( url );
					// Only the send is bounded by the token; reading the body below waits without
					// it.
					getTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, getTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = getTask.Result; //headers
					
					Task<string> contentTask = getTask.Result.Content.ReadAsStringAsync();
					contentTask.Wait();
					string content = contentTask.Result.TrimEnd( _trimChars );
					string contentCopy = RemoveCRLF ? content.Replace( "\n", string.Empty ).Replace( "\r", string.Empty ) : content;
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, contentCopy ) );

					if ( Response.StatusCode == System.Net.HttpStatusCode.OK )
					{
						value = JsonConvert.DeserializeObject<T>( content, _jsonSettings );
					}

					getTask.Dispose();
					contentTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::GetJSON]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
			return value;
		}

		/// <summary>
		/// Sends DELETE and records the reply in Response without reading its body; the caller
		/// checks Response.StatusCode for the outcome.
		/// </summary>
		public void deleteNoResponse( string url, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::DeleteNoResponse] Getting max {0} with call to {1}", retrys, url ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					Task<HttpResponseMessage> deleteTask = Client.DeleteAsync( url );
					deleteTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, deleteTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = deleteTask.Result; //headers

					onConsole?.Invoke( string.Format( "Received code: {0}", Response.StatusCode ) );

					deleteTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::DeleteNoResponse]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
		}

		public void putNoResponse( string url, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PutNoResponse] Putting with {0} max retrys with call to {1}", retrys, url ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					// Null content sends the PUT with no body.
					Task<HttpResponseMessage> putTask = Client.PutAsync( url, null );
					putTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, putTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = putTask.Result; //headers
				
					onConsole?.Invoke( "Received code: " + Response.StatusCode );

					putTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PutNoResponse]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
		}

		/// <summary>
		/// content is sent as given under the form-urlencoded media type, so the caller must
		/// already have encoded it; a new StringContent is built for each attempt.
		/// </summary>
		public void putNoResponseContent( string url, string content, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PutNoResponseContent] Putting with Content:\n{2}\nMaximum retrys: {0}\n With call to {1}", retrys, url, content ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					StringContent body = new StringContent( content, Encoding.UTF8, "application/x-www-form-urlencoded" );
					Task<HttpResponseMessage> putTask = Client.PutAsync( url, body );
					putTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, putTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = putTask.Result; //headers

					onConsole?.Invoke( "Received code: " + Response.StatusCode );

					putTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PutNoResponse]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
		}

		/// <summary>
		/// Serializes body with default JsonConvert settings, so unlike deserialization, null
		/// properties are written as JSON nulls; the reply body is not read.
		/// </summary>
		public void putJSON( string url, object body, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PutJson] Putting with {0} max retrys with call to {1}", retrys, url ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					string str = JsonConvert.SerializeObject( body );
					StringContent content = new StringContent( str, Encoding.UTF8, "application/json" );
					onConsole?.Invoke( "Content to be put online:" + str + "\n\n" );
				
					Task<HttpResponseMessage> putTask = Client.PutAsync( url, content );
					putTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, putTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = putTask.Result; //headers

					onConsole?.Invoke( "Received code: " + Response.StatusCode );

					putTask.Dispose();
					content.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PutJson]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
		}

		/// <summary>
		/// Serializes once before the loop, then rebuilds both the StringContent and the request on
		/// every attempt, because a request message can be sent only once. Deserializes into T only
		/// on 200 OK.
		/// </summary>
		public T putJSON<T>( string url, object body, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PutJson] Putting with {0} max retrys with call to {1}", retrys, url ) );

			T value = default( T );
			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			string str = JsonConvert.SerializeObject( body );
			onConsole?.Invoke( "Content to be put online:" + str + "\n\n" );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					StringContent content = new StringContent( str, Encoding.UTF8, "application/json" );
					var request = new HttpRequestMessage( new HttpMethod( "PUT" ), url ) { Content = content };
					Task<HttpResponseMessage> putTask = Client.SendAsync( request );
					putTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, putTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = putTask.Result; //headers
					putTask.Dispose();

					Task<string> contentTask = Response.Content.ReadAsStringAsync();
					contentTask.Wait();
					string receivedContent = contentTask.Result.TrimEnd( _trimChars );
					string receivedCopy = RemoveCRLF ? receivedContent.Replace( "\n", string.Empty ).Replace( "\r", string.Empty ) : receivedContent;
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, receivedCopy ) );

					if ( Response.StatusCode == System.Net.HttpStatusCode.OK )
					{
						value = JsonConvert.DeserializeObject<T>( receivedContent, _jsonSettings );
					}

					contentTask.Dispose();
					content.Dispose();
					goAgain = false;
				}

				catch ( Exception e )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PutJson]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();

			return value;
		}

		/// <summary>
		/// PATCH is built as a raw HttpRequestMessage and sent with SendAsync; the reply is
		/// deserialized into T only on 200 OK.
		/// </summary>
		public T patchJSON<T>( string url, object body, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PatchJson] patching with {0} max retrys with call to {1}", retrys, url ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;
			T value = default( T );

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					string str = JsonConvert.SerializeObject( body );
					StringContent content = new StringContent( str, Encoding.UTF8, "application/json" );
					onConsole?.Invoke( "Content to be patched online:" + str + "\n\n" );
					var request = new HttpRequestMessage( new HttpMethod( "PATCH" ), url ) { Content = content };
					Task<HttpResponseMessage> patchTask = Client.SendAsync( request );
					patchTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, patchTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = patchTask.Result; //headers

					Task<string> contentTask = patchTask.Result.Content.ReadAsStringAsync();
					contentTask.Wait();
					string receivedContent = contentTask.Result.TrimEnd( _trimChars );
					string receivedCopy = RemoveCRLF ? receivedContent.Replace( "\n", string.Empty ).Replace( "\r", string.Empty ) : receivedContent;
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, receivedCopy ) );

					if ( Response.StatusCode == System.Net.HttpStatusCode.OK )
					{
						value = JsonConvert.DeserializeObject<T>( receivedContent, _jsonSettings );
					}

					content.Dispose();
					request.Dispose();
					patchTask.Dispose();
					contentTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e ) when ( e is AggregateException || e is OperationCanceledException )
				{
					// Only AggregateException and OperationCanceledException reach the retry
					// handler here; any other exception, including a JSON error from
					// deserializing, escapes to the caller.
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PatchJson]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();

			return value;
		}

		/// <summary>
		/// Posts body as JSON and reads the reply only to log it, leaving the result in Response;
		/// unlike postJSON, the logged text ignores RemoveCRLF.
		/// </summary>
		public void postNoResponse( string url, object body, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PostNoResponse] Posting with {0} max retrys with call to {1}", retrys, url ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					string str = JsonConvert.SerializeObject( body );
					StringContent content = new StringContent( str, Encoding.UTF8, "application/json" );
					onConsole?.Invoke( "Content to be posted:" + str + "\n\n" );
					Task<HttpResponseMessage> postTask = Client.PostAsync( url, content );
					postTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, postTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = postTask.Result; //headers

					Task<String> contentTask = postTask.Result.Content.ReadAsStringAsync();
					contentTask.Wait();
					string receivedContent = contentTask.Result.TrimEnd( _trimChars );
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, receivedContent ) );

					content.Dispose();
					postTask.Dispose();
					contentTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e ) when ( e is AggregateException || e is OperationCanceledException )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PostNoResponse]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
		}

		/// <summary>
		/// Posts body as given under the form-urlencoded media type, so the caller must have
		/// encoded it already.
		/// </summary>
		public void postNoResponseContent( string url, string body, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PostNoResponseContent] Posting with {0} max retrys with call to {1} and content={2}", retrys, url, body ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					StringContent content = new StringContent( body, Encoding.UTF8, "application/x-www-form-urlencoded" );
					Task<HttpResponseMessage> postTask = Client.PostAsync( url, content );
					postTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, postTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = postTask.Result; //headers

					Task<String> contentTask = postTask.Result.Content.ReadAsStringAsync();
					contentTask.Wait();
					string receivedContent = contentTask.Result.TrimEnd( _trimChars );
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, receivedContent ) );

					content.Dispose();
					postTask.Dispose();
					contentTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e ) when ( e is AggregateException || e is OperationCanceledException )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PostNoResponse]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();
		}

		/// <summary>
		/// Follows the same retry and deadline pattern as postNoResponse, plus deserialization of a
		/// 200 OK reply into T; other statuses return default(T).
		/// </summary>
		public T postJSON<T>( string url, object body, int retrys = 3 )
		{
			onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECHttp::PostJSON] Posting with {0} max retrys with call to {1}", retrys, url ) );

			var cancel = new CancellationTokenSource( TimeSpan.FromSeconds( TimeOut ) );
			int remainingTrys = retrys;
			bool goAgain = true;
			T value = default( T );

			while ( remainingTrys > 0 & goAgain )
			{
				try
				{
					string str = JsonConvert.SerializeObject( body );
					StringContent content = new StringContent( str, Encoding.UTF8, "application/json" );
					onConsole?.Invoke( "Content to be posted online:" + str + "\n\n" );
					Task<HttpResponseMessage> postTask = Client.PostAsync( url, content );
					postTask.Wait( cancel.Token );

					onConsole?.Invoke( string.Format( "[{0}] Receiving: {1}", remainingTrys, postTask.Result.RequestMessage.RequestUri.AbsoluteUri ) );
					Response = postTask.Result; //headers

					Task<String> contentTask = postTask.Result.Content.ReadAsStringAsync();
					contentTask.Wait();
					string receivedContent = contentTask.Result.TrimEnd( _trimChars );
					string receivedCopy = RemoveCRLF ? receivedContent.Replace( "\n", string.Empty ).Replace( "\r", string.Empty ) : receivedContent;
					onConsole?.Invoke( string.Format( "Received code: {0}\n{1}", Response.StatusCode, receivedCopy ) );

					if ( Response.StatusCode == System.Net.HttpStatusCode.OK )
					{
						value = JsonConvert.DeserializeObject<T>( receivedContent, _jsonSettings );
					}

					content.Dispose();
					postTask.Dispose();
					contentTask.Dispose();
					goAgain = false;
				}

				catch ( Exception e ) when ( e is AggregateException || e is OperationCanceledException )
				{
					goAgain = HandleTimeouts( "[SOLNOTECHttp::PostJSON]", e, remainingTrys-- );
				}
			}

			cancel.Dispose();

			return value;
		}

		/// <summary>
		/// Rereads the body of whatever Response holds from the last request, blocking until done
		/// and without trimming line breaks; fails with a NullReferenceException while Response is
		/// still null.
		/// </summary>
		public String getContentString()
		{
			Task<string> taskContent = Response.Content.ReadAsStringAsync();
			taskContent.Wait();
			String content = taskContent.Result;
			taskContent.Dispose();

			return content;
		}

		/// <summary>
		/// Returns the raw bytes of the same Response body, for payloads that are not text.
		/// </summary>
		public byte[] getContentBytes()
		{
			Task<byte[]> taskContent = Response.Content.ReadAsByteArrayAsync();
			taskContent.Wait();
			byte[] content = taskContent.Result;
			taskContent.Dispose();

			return content;
		}

		/// <summary>
		/// Deserializes the untrimmed body with the shared settings regardless of status code.
		/// </summary>
		public T getContentJSON<T>()
		{
			return JsonConvert.DeserializeObject<T>( getContentString(), _jsonSettings );
		}

	}
}
