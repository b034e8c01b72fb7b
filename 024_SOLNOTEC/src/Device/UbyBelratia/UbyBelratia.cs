/*
 * Drives one cloud-linked shower by serial number. Link checks the login and serial, then runs a
 * fixed REST sequence through the SOLNOTECHttp wrapper: token, then shower record, then socket
 * credentials. It ends by building a Pusher from those results. Each step stores its result in a
 * private property that the next step reads, and a NotFound from the token or shower call sets
 * Errors so that the remaining steps return early. After linking, the turn and temperature
 * commands go straight to the Pusher, and Pusher events come back through the private callbacks,
 * which update Active and Name and re-raise them on the public actions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using SOLNOTEC.Support;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class UbyBelratia : IDisposable
    {
        /// <summary>
        /// Log and error sinks. Link and establishPusher also attach these to the REST wrapper and
        /// to the Pusher, so their messages reach the same handlers.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Shared HttpClient that is handed to RestClient.Link and disposed last in Dispose.
        /// </summary>
        private HttpClient Http { get; set; } = new HttpClient();
        private SOLNOTECHttp RestClient { get; set; } = new SOLNOTECHttp();
        public Action onBegin;
        public Action onEnd;
        public Action onInvalidLogin;
        public Action onInvalidSerialNumber;
        public Action onConnected;
        public Action onDisconnected;
        public Action<eModes> onModeChanged;
        public Action<int> onTempChanged;
        public Action<int> onTargetChanged;
        public Action<string> onNameChanged;
        public Action<List<Preset>> onPresetsChanged;

        /// <summary>
        /// The cloud's REST address and the push socket's address ({0} is the cluster the cloud names).
        /// </summary>
        public string CloudUrl { get; set; } = "https://api.iot.tylrsc.com";
        public string SocketUrl { get; set; } = "wss://{0}.pusher.com";

        private string Email { get; set; }
        private string Password { get; set; }
        private string Serial { get; set; }

        /// <summary>
        /// Set by getToken. It is sent as the Authorization header on later REST calls and placed
        /// in the credentials and socket-auth query strings.
        /// </summary>
        private string Token { get; set; }

        /// <summary>
        /// Shower record from getShower. establishPusher reads api_server from it and passes the
        /// whole record to Pusher.Initialize.
        /// </summary>
        private gsRoot GsRoot { get; set; }

        /// <summary>
        /// Reply from getCredentials, handed to Pusher.Initialize.
        /// </summary>
        private getCredentials Credentials { get; set; }

        private string AppKey { get; set; }
        private string Channel { get; set; }
        private string Cluster { get; set; }
        private eModes Mode { get; set; }

        /// <summary>
        /// Created anew by each establishPusher. The command methods and the temperature properties
        /// read it, so they work only after a Link that got past the error checks.
        /// </summary>
        private Pusher Pusher { get; set; }

        /// <summary>
        /// Read through the current Pusher, so Names is null until establishPusher has run; Active
        /// is an index into this list.
        /// </summary>
        public List<string> Names => Pusher?.Names;
        public string Name { get; set; }
        /// <summary>
        /// Index of Name in Names, or -1 when no name matches (the constructor also starts it at
        /// -1), which makes isActive false.
        /// </summary>
        public int Active { get; set; }
        public bool isActive => Active != -1;
        public int targetTemp => Pusher.targetTemp;
        public int currentTemp => Pusher.currentTemp;

        /// <summary>
        /// Once set to anything but none, getShower, getCredentials and establishPusher return
        /// early until the next Link clears it, and only the last error set is kept.
        /// </summary>
        public eErrors Errors { get; set; }
        public bool hasErrors => Errors != eErrors.none;

        /// <summary>
        /// Logs the current Errors, then maps it to user text. The value none and any value without
        /// a case both give an empty string.
        /// </summary>
        public string getError()
        {
            onConsole?.Invoke($"Errors: {Errors}");
            switch (Errors)
            {
                case eErrors.none:
                    return String.Empty;
                case eErrors.invalidToken:
                    return "Invalid Login.";
                case eErrors.invalidLicense:
                    return "Invalid license.";
                case eErrors.invalidSerialNumber:
                    return "Invalid SerialNumber";
                default:
                    return String.Empty;
            }
        }

        public UbyBelratia()
        {
            Active = -1;
            Name = String.Empty;
        }

        /// <summary>
        /// Resets Errors, then checks the inputs in order. An empty email or password raises
        /// onInvalidLogin, and an empty serial raises onInvalidSerialNumber; each case returns
        /// before any network call.
        /// </summary>
        public void Link(string email, string password, string serial)
        {
            onConsole?.Invoke($"Link: {email} {serial}");
            Email = email;
            Password = password;
            Serial = serial;
            Errors = eErrors.none;
            if (String.IsNullOrEmpty(Email))
            {
                onInvalidLogin?.Invoke();
                return;
            }
            if (String.IsNullOrEmpty(Password))
            {
                onInvalidLogin?.Invoke();
                return;
            }
            if (String.IsNullOrEmpty(Serial))
            {
                onInvalidSerialNumber?.Invoke();
                return;
            }

            try
            {
                RestClient.onConsole += onConsole;
                RestClient.onException += onException;
                // Points the wrapper at CloudUrl over the shared HttpClient, with this agent
                // string.
                RestClient.Link(Http, CloudUrl, 180,
                    "SOLNOTEC.UbyBelratia/1.0");

                onBegin?.Invoke();
                // Order matters here. getShower runs after this step adds the Authorization
                // header, getCredentials uses Token, and establishPusher needs GsRoot and
                // Credentials. Each step catches its own exceptions, so onEnd still fires after a
                // failed step. Only an exception outside those guards, such as one from
                // RestClient.Link or the Pusher setup, reaches the catch below and skips onEnd.
                getToken();
                getShower();
                getCredentials();
                establishPusher();

                onEnd?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("Link error:", e);
            }
        }

        /// <summary>
        /// Releases the socket first, then the REST wrapper, then the HttpClient. An exception is
        /// reported through onException, not thrown.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Disposing.");
            try
            {
                Pusher?.Dispose();
                RestClient?.Dispose();
                Http?.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("Disposing.", e);
            }
        }

        public void getToken()
        {
            onConsole?.Invoke("Get Token:");
            try
            {
                // Email and password are escaped so that characters such as & or = stay inside
                // their own query values.
                var ret = RestClient.getJSON<getToken>($"{CloudUrl}/auth?client_secret={Uri.EscapeDataString(Password)}&client_id={Uri.EscapeDataString(Email)}", 3);
                // On OK the token is stored and added as a default Authorization header. On
                // NotFound, onInvalidLogin fires and Errors becomes invalidToken. Any other status
                // changes nothing, so Token keeps its earlier value, which is null on the first
                // Link.
                switch (RestClient.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        Token = ret?.token;

                        onConsole?.Invoke("Token: " + (String.IsNullOrEmpty(Token) ? "none" : "received"));
                        RestClient.AddDefaultHeader("Authorization", Token);

                        break;
                    case HttpStatusCode.NotFound:
                        onInvalidLogin?.Invoke();
                        Errors = eErrors.invalidToken;
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Get Token:", e);
            }
        }

        public void getShower()
        {
            onConsole?.Invoke("Get Shower:" + Serial);
            // getToken has no such guard. Because Link clears Errors first, within Link this guard
            // only trips after getToken's NotFound.
            if (hasErrors) return;
            try
            {
                var ret = RestClient.getJSON<gsRoot>($"{CloudUrl}/shower/{Serial}", 3);
                switch (RestClient.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        GsRoot = ret;
                        break;
                    // On NotFound, GsRoot becomes an empty record, so a later reader sees a null
                    // api_server rather than a record from an earlier Link. Other non-OK statuses
                    // leave GsRoot as it was.
                    case HttpStatusCode.NotFound:
                        onInvalidSerialNumber?.Invoke();
                        Errors = eErrors.invalidSerialNumber;
                        GsRoot = new gsRoot();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Get Shower:", e);
            }
        }

        public void getCredentials()
        {
            onConsole?.Invoke("Get Credentials");
            if (hasErrors) return;
            try
            {
                var ret = RestClient.getJSON<getCredentials>(
                    $"{CloudUrl}/socket_credentials?token={Token}&socket_id={Serial}", 3);

                // The reply is stored whatever the status code. The three values are only logged
                // here and reach the socket through Pusher.Initialize.
                Credentials = ret;

                onConsole?.Invoke($"App Key: {Credentials?.app_key}\r");
                onConsole?.Invoke($"Channel: {Credentials?.channel}\r");
                onConsole?.Invoke($"Cluster: {Credentials?.cluster}\r");
            }
            catch (Exception e)
            {
                onException?.Invoke("Get Credentials", e);
                
            }

        }

        public void establishPusher()
        {
            onConsole?.Invoke("Pusher");
            if (hasErrors) return;
           
            // Socket authorization URL. For example, api_server X with token T and serial S gives
            // X/pusher/auth?token=T&socket_id=S.
            var auth = $"{GsRoot.api_server}/pusher/auth?token={Token}&socket_id={Serial}";
            Pusher = new Pusher { SocketUrl = SocketUrl };
            // Handlers are attached before Initialize and connectPusher, so events raised while
            // connecting and subscribing reach this class.
            Pusher.onConnectionChanged += Pusher_onConnectionChanged;
            Pusher.onSubscription += Pusher_onSubscription;
            Pusher.onModeChanged += Pusher_onModeChanged;
            Pusher.onTempChanged += Pusher_onTempChanged;
            Pusher.onTargetChanged += Pusher_onTargetChanged;
            Pusher.onNameChanged += Pusher_onNameChanged;
            Pusher.onPresetsChanged += Pusher_onPresetsChanged;
            Pusher.onConsole += onConsole;
            Pusher.onException += onException;
            Pusher.Initialize(Credentials, auth, GsRoot);
            connectPusher();
        }

        /// <summary>
        /// Connect runs before Subscribe. A failure in either is reported through onException and
        /// not rethrown, so callers, including the disconnect callback, carry on.
        /// </summary>
        private void connectPusher()
        {
            try
            {
                onConsole?.Invoke("Connection for Pusher");
                Pusher.Connect();
                Pusher.Subscribe();
            }
            catch (Exception e)
            {
                onException?.Invoke("Connection for Pusher", e);
            }
        }

        /// <summary>
        /// Command methods pass straight to the Pusher; preset defaults to 0.
        /// </summary>
        public void turnOn(int preset = 0)
        {
            Pusher.turnOn(preset);

        }

        public void turnOff()
        {
            Pusher.turnOff();
        }

        public void raiseTemp()
        {
            Pusher.raiseTemp();
        }

        public void lowerTemp()
        {
            Pusher.lowerTemp();
        }


        #region Callbacks

        private void Pusher_onConnectionChanged(bool State)
        {
            onConsole?.Invoke($"Pusher onConnectionChanged {State}");
            if (State)
            {
                onConnected?.Invoke();
            }
            else
            {
                // On a drop, onDisconnected fires and connectPusher is called again at once from
                // inside this callback.
                onDisconnected?.Invoke();
                connectPusher();
            }
        }

        private void Pusher_onSubscription()
        {
            onConsole?.Invoke($"Pusher onSubscription");
        }

        private void Pusher_onModeChanged(eModes modes)
        {
            switch (modes)
            {
                // Turning off clears the active name through Pusher_onNameChanged before the mode
                // is forwarded, so onNameChanged fires ahead of onModeChanged. Every other mode is
                // only forwarded.
                case eModes.off:
                    Pusher_onNameChanged(String.Empty);
                    break;
                case eModes.unknown:
                    break;
                case eModes.adjusting:
                    break;
                case eModes.paused:
                    break;
                case eModes.almost_ready:
                    break;
                case eModes.ready:
                    break;
                case eModes.offline:
                    break;
            }
            onModeChanged?.Invoke(modes);
        }

        private void Pusher_onTempChanged(int obj)
        {
            onTempChanged?.Invoke(obj);
        }

        private void Pusher_onTargetChanged(int obj)
        {
            // Forwards Pusher.targetTemp rather than the event argument.
            onTargetChanged?.Invoke(Pusher.targetTemp);
        }

        private void Pusher_onNameChanged(string name)
        {
            // Example: with Names [Morning, Evening], the name Evening gives Active 1 and Name
            // Evening, while Other gives Active -1 and an empty Name. onNameChanged still receives
            // the name as sent.
            Active = Names.FindIndex(a => a == name);
            Name = Active < 0 ? String.Empty : name;
            onNameChanged?.Invoke(name);
        }

        private void Pusher_onPresetsChanged(List<Preset> presets)
        {
            onPresetsChanged?.Invoke(presets);
        }

        #endregion

    }
}
