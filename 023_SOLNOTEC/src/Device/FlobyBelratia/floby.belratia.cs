/*
 * Logs a user into a water-valve cloud service and finds the device whose MAC address matches the
 * one given. It then keeps that device's valve state, temperature and pressure in public
 * properties. Link must run first: it wires the callbacks into two REST wrappers, gets a token
 * from the auth host, finds the device and location ids among the user's locations, and reads the
 * device once. After that, a repeating timer calls getdevice and raises onUpdate, while setValue
 * opens or closes the valve. Every request rebuilds its headers from the shared token, and every
 * v2 call logs in again and retries when the server answers 401. The classes after it are JSON
 * shapes for the auth and user replies.
 */
namespace SOLNOTEC.Device.FlobyBelratia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net;
    using SOLNOTEC.Support;

    public class SOLNOTECFloByBelratia : IDisposable
    {
        /// <summary>
        /// Link copies these delegates into the HTTP wrappers with +=, so they must be assigned
        /// before Link is called; a handler assigned later is not forwarded by the wrappers.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Raised both for connection failures and for invalid URIs reported by either wrapper, and
        /// also when login returns any status other than 200 or 400.
        /// </summary>
        public Action onInvalidConnection;
        public Action onMACNotFound;
        public Action onInvalidLogin;
        public Action onAlarms;
        public Action onUpdate;
        
        private string _username { get; set; }
        private string _password { get; set; }
        private string _mac { get; set; }

        /// <summary>
        /// Starts as "0" so resetHeaders always has an authorization value to send, even before the
        /// first login; a successful getToken replaces it.
        /// </summary>
        private string _token { get; set; } = "0";
        private string _userID { get; set; }
        private string _deviceID { get; set; }
        private string _locationID { get; set; }
        private FbyMgetUsers _users { get; set; }
        /// <summary>
        /// Each wrapper gets its own HttpClient: v1 is bound to AuthUrl for login and v2 to ApiUrl
        /// for user and device calls, so their base addresses and default headers stay separate.
        /// </summary>
        private HttpClient _client { get; set; } = new HttpClient();
        private HttpClient _clientv2 { get; set; } = new HttpClient();
        private SOLNOTECHttp _restClientv1 { get; set; } = new SOLNOTECHttp();
        private SOLNOTECHttp _restClientv2 { get; set; } = new SOLNOTECHttp();
        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Written only by setValue; true while the reported valve position has not yet reached the
        /// requested target.
        /// </summary>
        public bool Changed { get; set; }
        /// <summary>
        /// True when the valve is closed, false for any other reported position.
        /// </summary>
        public bool State { get; set; }
        public double Temperature { get; set; }
        public double Pressure { get; set; }

        /// <summary>
        /// The cloud's two addresses, for logging in and for the rest; the extension's settings
        /// change them, and they default to the vendor's hosts.
        /// </summary>
        public string AuthUrl { get; set; } = "https://api.meetflo.com/api/";
        public string ApiUrl { get; set; } = "https://api-gw.meetflo.com/api/";


        public SOLNOTECFloByBelratia()
        {
        }

        /// <summary>
        /// Releases the wrappers and the timer before the HttpClients they were linked to. An
        /// exception from any of them goes to onException and skips the disposals after it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECFlobyBelratia Dispose");
                _restClientv1?.Dispose();
                _restClientv2?.Dispose();
                _timer?.Dispose();
                _client?.Dispose();
                _clientv2?.Dispose();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia Dispose", ex);
            }
        }

        public bool Link(string username, string password, string mac)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECFlobyBelratia Link " + username + ":***:" + mac);

                _username = username;
                _password = password;
                // Separators are stripped and letters upper-cased, so "aa:bb-cc" becomes "AABBCC",
                // the form that getStatus compares with each device's macAddress.
                _mac = mac.Replace(":", "").Replace("-", "").ToUpper();

                // Delegates are immutable, so += adds the handlers as they are at this moment; the
                // same four subscriptions are repeated for the v2 wrapper below.
                _restClientv1.onConsole += onConsole;
                _restClientv1.onException += onException;
                _restClientv1.onInvalidConnection += onInvalidConnection;
                _restClientv1.onInvalidUri += onInvalidConnection;
                _restClientv1.Link(_client, AuthUrl,180,"application/json");

                _restClientv2.onConsole += onConsole;
                _restClientv2.onException += onException;
                _restClientv2.onInvalidConnection += onInvalidConnection;
                _restClientv2.onInvalidUri += onInvalidConnection;
                _restClientv2.Link(_clientv2, ApiUrl,180,"application/json");

                // create a timer so we refresh every epoch
                _timer = new SOLNOTECTimer(30.0, true);
                // Each tick re-reads the device before raising onUpdate, so onUpdate handlers see
                // fresh State, Temperature and Pressure.
                _timer.onTimedout += () =>
                {
                    getdevice();
                    onUpdate?.Invoke();
                };

                // Login must succeed before getStatus, because getStatus puts the user id from the
                // token reply into its request path. Either failure makes Link return false after
                // the matching callback has already fired.
                if (!getToken()) return false;
                if (!getStatus()) return false;

                // Fills the properties before the first timer tick; its outcome does not change
                // Link's return value.
                getdevice();
                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia Link", ex);
                return false;
            }
        }

        /// <summary>
        /// Clearing before adding keeps one copy of each header and puts the current _token into
        /// authorization, which matters when getToken swaps the token in the middle of a retry
        /// loop.
        /// </summary>
        private void resetHeaders(SOLNOTECHttp restClient)
        {
            // part of Link(...)
            // reset the headers for the next HTTP call
            restClient.ClearDefaultHeaders();
            restClient.AddDefaultHeader("User-Agent", "SOLNOTEC FloByBelratia");
            restClient.AddAcceptHeader("application/json");
            restClient.AddDefaultHeader("authorization", _token);
        }

        private bool getToken()
        {
            // called from Link(...) to update the token, then calls getStatus() to update everything else
            // returns true if success, otherwise false

            try
            {
                onConsole?.Invoke("SOLNOTECFlobyBelratia getToken");
                resetHeaders(_restClientv1);

                var param = new Dictionary<object, object>
                {
                    { "username", _username },
                    { "password",_password }
                };
                // The login body is a two-key JSON object of username and password, posted through
                // the v1 wrapper bound to AuthUrl.
                var r = _restClientv1.postJSON<FbyMpostAuthResponse>("v1/users/auth", param, 3);

                // The status decides the result: 200 stores the token and user id and returns
                // true; 400 is treated as bad credentials and raises onInvalidLogin; anything else
                // raises onInvalidConnection. All but 200 end in false, and r is read only on 200.
                switch (_restClientv1.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:  // 200
                        _token = r.token;
                        _userID = r.tokenPayload.user.user_id;
                        onConsole?.Invoke($"SOLNOTECFlobyBelratia token:[***] user:[{_userID}]");
                        return true;

                    case System.Net.HttpStatusCode.BadRequest: // 400
                        onInvalidLogin?.Invoke();
                        break;

                    default:
                        onInvalidConnection?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia getToken", ex);
            }
            return false;
        }

        private bool getStatus()
        {
            // part of Link(...)
            // call AFTER we have a good token, finds the device and location for the MAC
            // returns true if success, otherwise false

            try
            {
                onConsole?.Invoke($"SOLNOTECFlobyBelratia getStatus");
                // Repeats only after a 401 followed by a successful re-login, so a refused login
                // or any other status ends the loop.
                while (true)
                {
                    resetHeaders(_restClientv2);
                    var r = _restClientv2.getJSON<FbyMgetUsers>($"v2/users/{_userID}?expand=locations",3);
                    switch (_restClientv2.Response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            _users = r;

                            // Locations are searched in reply order, and the first device whose
                            // MAC matches, ignoring case, is taken. Its id and its location's id
                            // are kept for the device and alert calls.
                            foreach (var l in r.locations)
                            {
                                foreach (var d in l.devices.Where(d => string.Equals(d.macAddress, _mac, StringComparison.CurrentCultureIgnoreCase)))
                                {
                                    _deviceID = d.id;
                                    _locationID = l.id;
                                    onConsole?.Invoke("SOLNOTECFlobyBelratia Found Device " + _mac);
                                    return true;
                                }
                            }
                            // Reached when no location holds a match, including a user with no
                            // devices.
                            onConsole?.Invoke("SOLNOTECFlobyBelratia Device Not Found " + _mac);
                            onMACNotFound?.Invoke();
                            return false;

                        case System.Net.HttpStatusCode.Unauthorized:    // 401 Unauthorized
                            if (!getToken()) return false;
                            break;

                        default:
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia getStatus", ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the device by the id found in getStatus and copies its valve position and current
        /// telemetry into the public properties. Any status other than 200 or 401 returns quietly
        /// and keeps the earlier values; exceptions go to onException.
        /// </summary>
        private void getdevice()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECFlobyBelratia getDevice");

                while (true)
                {
                    resetHeaders(_restClientv2);
                    var r = _restClientv2.getJSON<FbyMgetDevice>($"v2/devices/{_deviceID}",3);
                    switch (_restClientv2.Response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            // Any lastKnown other than "closed" yields false.
                            State = r.valve.lastKnown == "closed";
                            Temperature = r.telemetry.Current.tempF;
                            Pressure = r.telemetry.Current.psi;
                            return;

                        case System.Net.HttpStatusCode.Unauthorized:    // 401 Unauthorized
                            // A 401 means the token was refused: getToken renews it, and the loop
                            // sends again with rebuilt headers. A failed re-login ends the call.
                            if (!getToken()) return; // try again
                            break;

                        default:
                            return;
                    }
                }

            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia getDevice", ex);
            }
        }

        /// <summary>
        /// Posts an empty body to the session endpoint under the same 401-retry loop as getdevice.
        /// On 200 it returns without changing any property or raising any callback.
        /// </summary>
        public void getAlerts()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECFlobyBelratia getAlerts");

                var param = new fbyMgetAlertsParameters
                {
                    locationId = _locationID,
                    severity = "warning",
                    status = "triggered"
                };

                while (true)
                {
                    resetHeaders(_restClientv2);
                    var r = _restClientv2.postJSON<FbyMgetAlerts>("v2/session/firestore",new FbyMNull(),3);
                    switch (_restClientv2.Response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return;

                        case System.Net.HttpStatusCode.Unauthorized:    // 401 Unauthorized
                            if (!getToken()) return; // try again
                            break;

                        default:
                            return;
                    }
                }

            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia getAlerts", ex);
            }
        }

        /// <summary>
        /// true asks the valve to close and false to open. The reply describes the device, and its
        /// target, not lastKnown, sets State.
        /// </summary>
        public void setValue(bool state)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECFlobyBelratia setValue {state}");
                var param = new FbyMsetValue
                {
                    valve = new FbyMTarget
                    {
                        target = state ? "closed" : "open"
                    }
                };

                while (true)
                {
                    resetHeaders(_restClientv2);
                    var r = _restClientv2.postJSON<FbyMgetDevice>("v2/devices/" + _deviceID, param, 3);
                    switch (_restClientv2.Response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            State = r.valve.target == "closed";
                            // Requesting "closed" while lastKnown is "open" compares "closed" !=
                            // "open", so Changed is true. It is recomputed only by the next
                            // setValue, not by getdevice.
                            Changed = (r.valve.target != r.valve.lastKnown);
                            Temperature = r.telemetry.Current.tempF;
                            Pressure = r.telemetry.Current.psi;
                            return;

                        case System.Net.HttpStatusCode.Unauthorized:    // 401 Unauthorized
                            if (!getToken()) return; // try again
                            break;

                        default:
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFlobyBelratia setValue", ex);
            }
        }
    }

    public class FbyMpostAuth
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// getToken reads only token and tokenPayload.user.user_id from this reply; the other fields
    /// are just deserialized.
    /// </summary>
    public class FbyMpostAuthResponse
    {
        public string token { get; set; }
        public FbyMtokenPayload tokenPayload { get; set; }
        public int tokenExpiration { get; set; }
        public int timeNow { get; set; }
    }

    public class FbyMtokenPayload
    {
        public FbyMtokenUser user { get; set; }
        public int timestamp { get; set; }
    }

    public class FbyMtokenUser
    {
        public string user_id { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// getStatus reads only locations from this reply, and from each location only its id and
    /// devices.
    /// </summary>
    public class FbyMgetUsers
    {
        public string id { get; set; }
        public string email { get; set; }
        public bool isActive { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string unitSystem { get; set; }
        public string phoneMobile { get; set; }
        public string locale { get; set; }
        public List<FbyMLocation> locations { get; set; }
        public List<object> alarmSettings { get; set; }
        public List<FbyMLocRole> locationRoles { get; set; }
        public FbyMAcctRole accountRole { get; set; }
        public FbyMAccount account { get; set; }
        public List<object> enabledFeatures { get; set; }
    }

    public class FbyMLocation
    {
        public string id { get; set; }
        public List<object> children { get; set; }
        public List<FbyMUser> users { get; set; }
        public List<FbyMDevice> devices { get; set; }
        public List<FbyMRole> userRoles { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string country { get; set; }
        public string postalCode { get; set; }
        public string timezone { get; set; }
        public int gallonsPerDayGoal { get; set; }
        public string nickname { get; set; }
        public FbyMIrrigation irrigationSchedule { get; set; }
        public FbyMSystemMode SystemMode { get; set; }
        public string locationSize { get; set; }
        public int? occupants { get; set; }
        public int? stories { get; set; }
        public string waterShutoffKnown { get; set; }
        public bool? hasPastWaterDamage { get; set; }
        public int? showerBathCount { get; set; }
        public int? toiletCount { get; set; }
        public string locationType { get; set; }
        public string residenceType { get; set; }
        public string waterSource { get; set; }
        public List<string> indoorAmenities { get; set; }
        public List<object> outdoorAmenities { get; set; }
        public string plumbingType { get; set; }
        public List<string> plumbingAppliances { get; set; }
        public FbyMNotification notifications { get; set; }
        public FbyMAreas areas { get; set; }
        public FbyMGeo geoLocation { get; set; }
        public FbyMClass @class { get; set; }
        public FbyMAccount account { get; set; }
    }

    public class FbyMUser
    {
        public string id { get; set; }
    }

    /// <summary>
    /// Only id and macAddress are used: the MAC to pick the device, the id to build device URLs.
    /// </summary>
    public class FbyMDevice
    {
        public string id { get; set; }
        public string macAddress { get; set; }
        public int count { get; set; }
        public int absolute { get; set; }
    }

    public class FbyMRole
    {
        public string userId { get; set; }
        public List<string> roles { get; set; }
    }

    // FB LOCATIONS

    public class FbyMIrrigation
    {
        public bool isEnabled { get; set; }
    }

    public class FbyMSystemMode
    {
        public string target { get; set; }
        public bool isLocked { get; set; }
        public bool shouldInherit { get; set; }
        public string lastKnown { get; set; }
    }

    public class FbyMNotification
    {
        public FbyMPending Pending { get; set; }
    }

    public class FbyMPending
    {
        public int infoCount { get; set; }
        public int warningCount { get; set; }
        public int criticalCount { get; set; }
        public List<object> alarmCount { get; set; }
        public FbyMInfo info { get; set; }
        public FbyMWarning warning { get; set; }
        public FbyMCritical critical { get; set; }
    }

    public class FbyMInfo
    {
        public int count { get; set; }
        public FbyMDevice devices { get; set; }
    }

    public class FbyMWarning
    {
        public int count { get; set; }
        public FbyMDevice devices { get; set; }
    }

    public class FbyMCritical
    {
        public int count { get; set; }
        public FbyMDevice devices { get; set; }
    }

    public class FbyMAreas
    {
        public List<FbyMDefault> @default { get; set; }
        public List<object> custom { get; set; }
    }

    public class FbyMDefault
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    // FB LOCATIONS CLASS

    public class FbyMClass
    {
        public string key { get; set; }
        public string level { get; set; }
    }

    public class FbyMAccount
    {
        public string id { get; set; }
    }

    // FB LOCATIONS CLASS GEO

    public class FbyMGeo
    {
        public FbyMCoordinates coordinates { get; set; }
    }

    public class FbyMCoordinates
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
