using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// What 029's web-UI login calls: the cookies the server set, a GET whose reply is only kept in Response, a form
    /// POST, and the text before a header's first ';'.
    /// </summary>
    public partial class SOLNOTECHttp
    {
        /// <summary>The handler made by SOLNOTECHttp(useCookies); it holds the cookie container.</summary>
        private HttpClientHandler _handler { get; set; }

        /// <summary>
        /// The cookies kept for the last request's address (else the base URL); none when cookies are off.
        /// </summary>
        public CookieCollection GetCookies()
        {
            if (_handler == null || !_handler.UseCookies)
                return new CookieCollection();
            Uri uri = Response?.RequestMessage?.RequestUri ?? _client?.BaseAddress;
            return uri == null ? new CookieCollection() : _handler.CookieContainer.GetCookies(uri);
        }

        public static string stripSemiColonFirst(string data)
        {
            return data.Split(';')[0];
        }

        /// <summary>
        /// A GET whose reply is only kept in Response, tried until the server answers, at most retrys times.
        /// </summary>
        public void getNoResponse(string url, int retrys = 3)
        {
            onConsole?.Invoke($"getNoResponse {retrys}:[{url}]");
            Response = null;
            int tries = 0;
            do
            {
                try
                {
                    Task<HttpResponseMessage> task = _client.GetAsync(url);
                    task.Wait();
                    Response = task.Result;
                    onConsole?.Invoke($"URL:[{Response.RequestMessage.RequestUri.AbsoluteUri}] RESPONSE: K:{tries} SC:{Response.StatusCode}");
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("getNoResponse", ex);
                    }
                }
            } while (Response == null && ++tries < retrys);
        }

        /// <summary>
        /// A form POST (application/x-www-form-urlencoded) of the given fields; the reply is logged and left in
        /// Response.
        /// </summary>
        public void postNoResponseContent(string url, Dictionary<string, string> form, int retrys = 3)
        {
            onConsole?.Invoke($"postNoResponseContent {retrys} {url}");
            Response = null;
            int tries = 0;
            do
            {
                try
                {
                    using (var content = new FormUrlEncodedContent(form))
                    {
                        Task<HttpResponseMessage> task = _client.PostAsync(url, content);
                        task.Wait();
                        Response = task.Result;
                        Task<string> text = Response.Content.ReadAsStringAsync();
                        text.Wait();
                        onConsole?.Invoke($"URL:[{Response.RequestMessage.RequestUri.AbsoluteUri}] RESPONSE: K:{tries} SC:{Response.StatusCode} [{text.Result.TrimEnd(_trim)}] ");
                    }
                }
                catch (AggregateException ex)
                {
                    if (ex.GetBaseException() is HttpRequestException)
                    {
                        onInvalidConnection?.Invoke();
                    }
                    else
                    {
                        onException?.Invoke("postNoResponseContent", ex);
                    }
                }
            } while (Response == null && ++tries < retrys);
        }
    }
}
