using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using SOLNOTEC.Support;
using SOLNOTEC.License;

using Newtonsoft.Json;
using System.Linq;

/// <summary>
/// Brand: Dataprobe®
/// Model: iBootPDU8
/// URL: https://dataprobe.com/ibootdocs/restfulapi/start_page.html
/// 
/// Signals:
/// Standard:
///     int outlets.count => 8
///     UShort_ConstChange.<index>
/// 
///     UShort_Poll
///     join,data<index> - set
///     
/// Proprietary:
///     string_ConstChange.<index>
///     UShort_get.<index>
///     
///     BoolSig_Constchange.<index>
///     string_get.<index>
///     
///     outlet.<index>.hook (data)
/// 
/// API:
/// GET http://203.0.113.10/services/auth -d '{"username":"guest","password":"iboot"}' ~~> returns token (use token for other calls)
/// { "success":"true", "message":"login success", "token":"<token>"}
/// 
/// POST http://192.168.10.200/services/retrieve d '{"token""<token>","む"]}'
/// {"message":"success!","names":{"outlets":{"name1":"Outlet 1","name2":"Outlet 2","name3": ...
/// {"message":"success!","outlets":{"1":1,"2":1,"3":0,"4":0,...
/// 
/// POST http://192.168.10.200/services/control -d '{"token":"<token>","control":"outlet","command":"cycle","outlets":["2"},"delay":0}' ~~> reboot
/// {"message":"success!"}
/// 
/// post {"token":"…","control":"outlet","command":"on","outlets":["2"],"delay":0} -> success/failure power on
/// post {"token":"…","control":"outlet","command":"off","outlets":["2"],"delay":0} -> success/failure off
/// post {"token":"…","control":"outlet","command":"cycle","outlets":["2"],"interval":5,"delay":0} -> outlet 2 off. in 5  not sure buy
/// 
/// </summary>
namespace SOLNOTEC.Device
{   
    /// <summary>
    /// Local copy of one outlet's name and on/off state. The constructor treats only "on" (any
    /// case) as on, so "true" or "1" give State false. A null state throws in ToLower().
    /// </summary>
    public class Outlet
    {
        public Outlet(string name, string state)
        {
            Name = name;
            State = state.ToLower() == "on";
            Adjust = false;
            Changed = false;
            Display = true;
        }
        public string Name { get; set; }
        public bool State { get; set; }
        public bool Adjust { get; set; }
        public bool Changed { get; set; }
        public bool Display { get; set; }

        /// <summary>
        /// Adjust ends false only when the name changed and the state did not. For example, a
        /// rename with the same state gives false, and the same name gives true. The return value
        /// reports only a state change.
        /// </summary>
        public bool Update(string name, string state)
        {
            // The comparison must run before Name is overwritten on the next line.
            Adjust = String.Equals(Name, name);
            Name = name;
            var previous = State;
            // Unlike the constructor, this also accepts "1". The retrieve call reports states as
            // numbers, and these arrive here as strings such as "1" or "0".
            State = state.ToLower() == "on" || state == "1";
            // previous is captured before the overwrite, so Changed compares the old state with
            // the new one.
            Changed = previous != State;
            if (!Adjust) Adjust = Changed;
            return Changed;
        }

        public override string ToString()
        {
            return $"{Name}:{State}:{Display}";
        }
    }
    /// <summary>
    /// Client for an eight-outlet unit. Outlets[0..7] map to device outlet numbers 1..8, and every
    /// call to the device fetches a fresh token first.
    /// </summary>
    public class iBootPDU
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onHTTPNotFound;
        public Action onInvalidLogin;
        public Action<string> onErrorEncountered;
        public Action onBegin;
        public Action onEnd;
        public Action onUpdate;
        public Action<int> onOutletChanged;

        string IPAddress { get; set; }
        string Username { get; set; }
        string Password { get; set; }

        public string Token { get; set; }
        public List<Outlet> Outlets { get; set; }
        public string Filter { get; set; }

        public HttpClient _client { get; set; } = new HttpClient();
        public SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();


        /// <summary>
        /// All eight start with State false, because the Outlet constructor does not read "true" as
        /// on.
        /// </summary>
        public iBootPDU()
        {
            Outlets = new List<Outlet>()
            {
                new Outlet($"Outlet 1", "true"),
                new Outlet($"Outlet 2", "true"),
                new Outlet($"Outlet 3", "true"),
                new Outlet($"Outlet 4", "true"),
                new Outlet($"Outlet 5", "true"),
                new Outlet($"Outlet 6", "true"),
                new Outlet($"Outlet 7", "true"),
                new Outlet($"Outlet 8", "true")
            };
        }


        #region DEVICE API  
        /// <summary>
        /// Stores the address and credentials and wires the REST client, without contacting the
        /// device. An empty address raises onHTTPNotFound and an empty username or password raises
        /// onInvalidLogin, both before any handler is attached.
        /// </summary>
        public bool Link(string ipaddress, string username, string password)
        {
            try
            {
                onConsole?.Invoke("iBootPDU Link " + ipaddress + ":" + username);
                IPAddress = ipaddress;
                Username = username;
                Password = password;

                if (String.IsNullOrEmpty(IPAddress))
                {
                    onHTTPNotFound?.Invoke();
                    return false;
                }
                if (String.IsNullOrEmpty(Username))
                {
                    onInvalidLogin?.Invoke();
                    return false;
                }
                if (String.IsNullOrEmpty(Password))
                { 
                    onInvalidLogin?.Invoke();
                    return false;
                }

                // Handlers are added with +=, so each successful Link adds them again, and each
                // message is then delivered once per Link.
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;
                _restClient.onInvalidConnection += onHTTPNotFound;
                _restClient.onInvalidUri += onHTTPNotFound;

                // The calls below append "auth/", "retrieve/" and "control/" to this base address.
                _restClient.Link(_client, $"http://{IPAddress}/services/", 180, "application/json");




                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("iBootPDU Link", e);
            }

            return false;
        }
        /// <summary>
        /// filter is a comma-separated list of outlet numbers. "1,3" shows only outlets 1 and 3,
        /// and null or empty shows all. Entries must match exactly, so " 3" or "9" show nothing.
        /// </summary>
        public void handleOutletFilter(string filter)
        {
            Filter = filter;
            var all = string.IsNullOrEmpty(Filter);
            var f = all ? new string[0] : Filter.Split(',');

            // The fixed bound relies on Outlets always holding eight entries.
            for(var i=0;i<8;i++) 
                Outlets[i].Display = all || f.Contains($"{i + 1}");
        }
        /// <summary>
        /// onEnd is raised whenever getOutlets returns, whether it reports true or false.
        /// </summary>
        public void Refresh()
        {
            onConsole?.Invoke("Refresh");
            try
            {
                onBegin?.Invoke();
                getOutlets();
                onEnd?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("Refresh", e);
            }
        }
        #endregion
        #region SERVICES REST APIs

        /// <summary>
        /// GET http://203.0.113.10/services/auth -d '{"username":"guest","password":"iboot"}' ~~> returns token (use token for other calls) 
        /// { "success":"true", "message":"login success", "token":"<token>"}
        /// </summary>
        /// <returns></returns>
        public bool getToken()
        {
            try
            { 
                onConsole?.Invoke("iBootPDU getToken");

                var request = new requestToken()
                {
                    username = Username,
                    password = Password
                };

                var r = _restClient.postJSON<returnToken>("auth/", request, 3);
                
                // Only an OK status with success "true" (any case) stores a token. A null body on
                // OK throws, and the catch below then returns false.
                switch(_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        if (r.success.ToLower() == "true")
                        {
                            Token = r.token;
                            return true;
                        }
                        onInvalidLogin?.Invoke();
                        return false;
                    case HttpStatusCode.NotFound:
                        onHTTPNotFound?.Invoke();
                        return false;
                    default:
                        onErrorEncountered?.Invoke($"DP getToken {_restClient.Response.StatusCode}");
                        return false;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("iBootPDU getToken", e);
            }

            return false;
        }
        /// <summary>
        /// 
        /// POST http://192.168.10.200/services/retrieve body { "token""<token>","む"]}
        /// {"message":"success!","names":{"outlets":{"name1":"Outlet 1","name2":"Outlet 2","name3": ...
        /// { "message":"success!","outlets":{"1":1,"2":1,"3":0,"4":0,...
        /// 
        /// </summary>
        public bool getOutlets()
        {
            onConsole?.Invoke("iBootPDU getOutlets");
            // A token failure has already raised its own event in getToken, so none is raised
            // here.
            if (!getToken()) return false;

            try
            {
                var query = new requestNames(Token);

                var o = _restClient.postJSON<returnRetrieve>("retrieve/", query, 3);
                // A non-OK status still returns true. false means only that the token failed or an
                // exception occurred.
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // A missing state throws in Update. Outlets already updated keep their new
                        // values, and onUpdate is not raised.
                        Outlets[0].Update(o.names.outlets.name1, o.outlets.state1);
                        Outlets[1].Update(o.names.outlets.name2, o.outlets.state2);
                        Outlets[2].Update(o.names.outlets.name3, o.outlets.state3);
                        Outlets[3].Update(o.names.outlets.name4, o.outlets.state4);
                        Outlets[4].Update(o.names.outlets.name5, o.outlets.state5);
                        Outlets[5].Update(o.names.outlets.name6, o.outlets.state6);
                        Outlets[6].Update(o.names.outlets.name7, o.outlets.state7);
                        Outlets[7].Update(o.names.outlets.name8, o.outlets.state8);
                        // Raised once after all eight outlets, even when none changed. Each
                        // outlet's Changed flag shows which ones did.
                        onUpdate?.Invoke();
                        break;
                    default:
                        onErrorEncountered?.Invoke($"DP getOutlets {_restClient.Response.StatusCode}");
                        break;
                }

                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("iBootPDU getOutlets", e);
            }

            return false;
        }
        /// <summary>
        /// post {"token":"…","control":"outlet","command":"on","outlets":["2"],"delay":0} -> success/failure power on
        /// post {"token":"…","control":"outlet","command":"off","outlets":["2"],"delay":0} -> success/failure off
        /// post {"token":"…","control":"outlet","command":"cycle","outlets":["2"],"interval":5,"delay":0} -> outlet 2 off. in 5  not sure buy
        /// </summary>
        /// <param name="outlet"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool setOutlet(int outlet, bool state)
        {
            // outlet is 1-based (1..8). For outlet 9, the command is still posted to the device,
            // then Outlets[8] throws and the catch returns false.
            try
            { 
                onConsole?.Invoke($"iBootPDU setOutlet {outlet}:{state}");
                if (!getToken()) return false;

                var c = new updateOutlet(Token, outlet, state);

                // The body is not used; only the status code below decides the result.
                var o = _restClient.postJSON<returnRetrieve>("control/", c, 3);
                var s = JsonConvert.SerializeObject(c);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // The local state is set from the requested value without re-reading the
                        // device. Changed and Adjust are left untouched.
                        Outlets[outlet-1].State = state;

                        // Receives the 1-based outlet number.
                        onOutletChanged?.Invoke(outlet);

                        onUpdate?.Invoke();
                        break;
                    default:
                        onErrorEncountered?.Invoke($"DP setOutlet {_restClient.Response.StatusCode}");
                        break;
                }

                // Returns true on a non-OK status as well, after raising onErrorEncountered.
                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("iBootPDU setOutlet", e);
            }

            return false;
        }


        #endregion
    }
    #region REST APIs

    #region Authorization

    public class requestToken
    {
        [JsonProperty("username")]
        public string username { get; set; }
        [JsonProperty("password")]
        public string password { get; set; }
    }
    /// <summary>
    /// success is a string, not a bool; getToken compares it case-insensitively with "true".
    /// </summary>
    public class returnToken
    {
        [JsonProperty("success")]
        public string success { get; set; }
        [JsonProperty("message")]
        public string messsage { get; set; }
        [JsonProperty("token")]
        public string token { get; set; }
    }

    #endregion
    #region Retrieve
    /// <summary>
    /// 
    /// To access or control devices, you must first log in and retrieve an access token. The examples below 
    /// provide a sample of the login and retrieve calls that can be made.
    /// 
    /// The username and password is sent to the device's services/ auth URI, default username and password 
    /// is guest/iboot. 
    /// 
    /// On success, the response will contain the success key set to true and aglobal access token in the 
    /// token field. The global access token is fixed and the same for all users. This token must be used 
    /// to control the outlets or button set on the device. In the event of a failure, the success key is set 
    /// to false and the token field is omitted.
    /// 
    /// To retrieve device data such as outlet state, button status, groups, inputs, outlet/button names and 
    /// current amperage, you must post the retrieve query to the services/ retrieve URI. In this example 
    /// the outlets, names, message status will be retrieved.
    /// 
    /// </summary>
    public class requestNames
    {
        /// <summary>
        /// Requests state and names for all eight outlets with no groups. The reply fills
        /// returnRetrieve.
        /// </summary>
        public requestNames(string Token)
        {
            token = Token;

            outlets = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8" };
            groups = new List<string>();
            names = new List<string>() { "outlets" };
        }

        [JsonProperty("token")]
        public string token { get; set; }
        [JsonProperty("outlets")]
        public List<string> outlets { get; set; }
        [JsonProperty("groups")]
        public List<string> groups { get; set; }
        [JsonProperty("names")]
        public List<string> names { get; set; }
    }

    public class returnRetrieve
    {
        [JsonProperty("success")]
        public string success { get; set; }
        [JsonProperty("message")]
        public string message { get; set; }
        [JsonProperty("outlets")]
        public returnOutletState outlets { get; set; }
        [JsonProperty("names")]
        public returnOutletNames names { get; set; }
    }
    /// <summary>
    /// The JSON keys "1".."8" are not valid C# identifiers, so JsonProperty maps them to
    /// state1..state8. Numeric values deserialize as strings, so 1 becomes "1".
    /// </summary>
    public class returnOutletState
    {
        [JsonProperty("1")]
        public string state1 { get; set; }
        [JsonProperty("2")]
        public string state2 { get; set; }
        [JsonProperty("3")]
        public string state3 { get; set; }
        [JsonProperty("4")]
        public string state4 { get; set; }
        [JsonProperty("5")]
        public string state5 { get; set; }
        [JsonProperty("6")]
        public string state6 { get; set; }
        [JsonProperty("7")]
        public string state7 { get; set; }
        [JsonProperty("8")]
        public string state8 { get; set; }
    }
    public class returnOutletNames
    {
        [JsonProperty("outlets")]
        public returnOutletName outlets { get; set; }
    }
    /// <summary>
    /// Names arrive nested as names.outlets.name1..name8, and getOutlets maps them in the same
    /// order.
    /// </summary>
    public class returnOutletName
    {
        [JsonProperty("name1")]
        public string name1 { get; set; }
        [JsonProperty("name2")]
        public string name2 { get; set; }
        [JsonProperty("name3")]
        public string name3 { get; set; }
        [JsonProperty("name4")]
        public string name4 { get; set; }
        [JsonProperty("name5")]
        public string name5 { get; set; }
        [JsonProperty("name6")]
        public string name6 { get; set; }
        [JsonProperty("name7")]
        public string name7 { get; set; }
        [JsonProperty("name8")]
        public string name8 { get; set; }
    }

    #endregion
    #region Outlet Update

    /// <summary>
    /// In this example outlet 4 is turned on. You may also turn it off but cannot reboot button or input groups.
    /// </summary>
    public class updateOutlet
    {
        /// <summary>
        /// Only "on" or "off" is produced, and the body carries no delay or interval. (token, 4,
        /// true) serializes as {"token":…,"control":"outlet","command":"on","outlets":["4"]}.
        /// </summary>
        public updateOutlet(string Token, int outlet, bool state)
        {
            token = Token;
            control = "outlet";
            command = state ? "on" : "off";
            outlets = new List<string>() { $"{outlet}" };
        }

        [JsonProperty("token")]
        public string token { get; set; }
        [JsonProperty("control")]
        public string control { get; set; }
        [JsonProperty("command")]
        public string command { get; set; }
        [JsonProperty("outlets")]
        public List<string> outlets { get; set; }
    }
    public class returnOutlet
    {
        [JsonProperty("success")]
        public string success { get; set; }
        [JsonProperty("message")]
        public string message { get; set; }
    }
    #endregion
    #endregion
}
