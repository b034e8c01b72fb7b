/*
 * Builds a Pushover notification from the user, title, body and HTML flag given to Link, and posts
 * it to the Pushover messages endpoint when Send is called. Link also hands the HTTP client, base
 * address and content type to the SOLNOTECHttp helper, and Send reuses that helper. The message
 * object from Link is held as shared state, so Link must run before Send and each Send posts the
 * message from the most recent Link. Send returns true only when the service reports status 1.
 */
using System;
using System.Net.Http;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.Device
{
    public class Pushover
    {
        /// <summary>
        /// Log and error callbacks. Link forwards them to the REST helper so its output reaches the
        /// same handlers.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public const string DefaultUrl = "https://api.pushover.net/";
        /// <summary>The Pushover API's address and the application token; the extension's settings change them.</summary>
        public string url { get; set; } = DefaultUrl;
        public string token { get; set; }
        /// <summary>
        /// Holds the message built by the last Link call. Send posts whatever is stored here.
        /// </summary>
        private PusheroverMessage _message { get; set; }
        private HttpClient _client { get; set; } = new HttpClient();
        private SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();
        public Pushover()
        {
        }
        /// <summary>
        /// Returns the result of the helper's Link, or false if building the message or linking
        /// throws.
        /// </summary>
        public bool Link(string user, string title, string message, bool html = false)
        {
            onConsole?.Invoke($"Pushover Link {user}:{title}:{message}:{html}");
            try
            {
                // The bool is turned into the "1"/"0" string form stored in the html field, so
                // true becomes "1".
                _message = new PusheroverMessage() {user = user, title = title, message = message, html = html ? "1" : "0"}; 
                // With an empty or null token the message keeps the default token value set in
                // PusheroverMessage.
                if (!string.IsNullOrEmpty(token)) _message.token = token;
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;
                return _restClient.Link(_client, url, 180, "application/json");
            }
            catch(Exception ex)
            {
                onException.Invoke("Pushover Link", ex);
            }
            return false;
        }
        /// <summary>
        /// True when Pushover took the message (status 1).
        /// </summary>
        public bool Send()
        {
            onConsole?.Invoke("send");
            try
            {
                // The relative path "1/messages.json" is resolved by the helper against the url
                // passed in Link.
                JSONPushoverResponse response = _restClient.postJSON<JSONPushoverResponse>("1/messages.json", _message, 3);
                onConsole?.Invoke($"Pushover Send {response?.status}:{response?.request}");
                // A null response, meaning nothing was parsed, compares unequal to 1 and so yields
                // false.
                return response?.status == 1;
            }
            catch(Exception ex)
            {
                onException?.Invoke("Pushover Send", ex);
            }
            return false;
        }
    }
    /// <summary>
    /// Shape of the reply read by Send. A status of 1 counts as accepted, and request is only
    /// logged.
    /// </summary>
    public class JSONPushoverResponse
    {
        public int status { get; set; }
        public string request { get; set; }
    }
    /// <summary>
    /// Request body for Pushover. Its property names are the field names sent in the JSON.
    /// </summary>
    public class PusheroverMessage
    {
        public string user { get; set; }
        public string token { get; set; } = "YOUR_PUSHOVER_APP_TOKEN";
        public string title { get; set; }
        public string message { get; set; }
        public string html { get; set; }
    }
}
