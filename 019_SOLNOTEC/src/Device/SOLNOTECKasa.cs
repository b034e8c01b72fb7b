/*
 * Logs in to a JSON cloud service, reads the account's device list, turns each entry into a plug,
 * switch, dimmer, light or strip object, keeps their state current and sends on/off, brightness
 * and colour commands. Link runs the sequence: getToken stores a session token, getDevices fills
 * Devices, getDevice attaches the first Outlets, Switches or Lights entries to each online device,
 * and an optional timer then calls updateDevice to compare fresh readings with them. Every request
 * after login carries _token in its query string, and an error code of -20651 makes the calling
 * method fetch a new token and send again. The device lookup and the set methods depend on Link
 * having already succeeded.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Collections.Generic;

using Newtonsoft.Json;

using SOLNOTEC.Support;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Holds the account session, the device list and the caller's callbacks; Dispose releases the
    /// HTTP clients and the poll timer.
    /// </summary>
    public class SOLNOTECKasa : IDisposable
    {
        /// <summary>
        /// The HttpClient is handed to _restClient in Link, and both are released in Dispose.
        /// </summary>
        private HttpClient _client { get; set; } = new HttpClient();
        private SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();

        /// <summary>
        /// Filled only by getDevices. getDevice, updateDevice and the poll timer all look devices
        /// up here by the deviceId the cloud returns.
        /// </summary>
        public List<SOLNOTECKasaDevice> Devices { get; set; } = new List<SOLNOTECKasaDevice>();

        /// <summary>
        /// These are the caller's hooks. onConsole, onException and onInvalidLogin are added to
        /// _restClient's events at the moment Link runs, and += copies the delegate value held at
        /// that time. They must therefore be assigned before Link, because a handler assigned
        /// afterwards reaches only this class's own calls.
        /// </summary>
        public Action<string> onConsole   = null;
        public Action<string, Exception> onException = null;
        public Action<string> onError = null;
        public Action onInvalidLogin = null;

        public Action onBegin = null;
        public Action onEnd = null;

        /// <summary>
        /// Raised with the parent device after a command succeeds, and during polling only when a
        /// compared value has changed.
        /// </summary>
        public Action<SOLNOTECKasaDevice> onUpdate = null;

        /// <summary>
        /// Maps a prefix of the lowercased model string to a device kind. getDevices gives a device
        /// the kind of the first key its model starts with, so a model beginning with "hs220"
        /// becomes smartdimmer. A model that matches no key stays unknown, and the read and poll
        /// methods then attach nothing to it.
        /// </summary>
        private readonly Dictionary<string, KasaModelType> _models = new Dictionary<string, KasaModelType>()
        {
            {"ep10", KasaModelType.smartplug},
            {"ep25", KasaModelType.smartplug},
            {"ep40", KasaModelType.smartplug},
            {"hs100", KasaModelType.smartplug},
            {"hs103", KasaModelType.smartplug},
            {"hs105", KasaModelType.smartplug},
            {"kp115", KasaModelType.smartplug},
            {"kp125", KasaModelType.smartplug},
            {"kp200", KasaModelType.smartplug},
            {"kp300", KasaModelType.smartplug},
            {"kp303", KasaModelType.smartplug},
            {"kp400", KasaModelType.smartplug},
            {"es20", KasaModelType.smartswitch},
            {"hs200", KasaModelType.smartswitch},
            {"hs210", KasaModelType.smartswitch},
            {"hs220", KasaModelType.smartdimmer},
            {"ks200", KasaModelType.smartswitch},
            {"ks220", KasaModelType.smartswitch},
            {"ks230", KasaModelType.smartswitch},
            {"kl110", KasaModelType.smartlight},
            {"kl125", KasaModelType.smartlight},
            {"kl130", KasaModelType.smartlight},
            {"kl135", KasaModelType.smartlight},
            {"lb120", KasaModelType.smartlight},
            {"lb130", KasaModelType.smartlight},
            {"lb230", KasaModelType.smartlight},
            {"kl400", KasaModelType.smartlightstrip},
            {"kl420", KasaModelType.smartlightstrip},
            {"kl430", KasaModelType.smartlightstrip},
        };

        /// <summary>
        /// The cloud every request goes to, unless Link is given another address.
        /// </summary>
        public const string CloudUrl = @"https://wap.tplinkcloud.com";

        public SOLNOTECKasa()
        { }

        /// <summary>
        /// Username and password are kept so that getToken can log in again whenever a request gets
        /// -20651.
        /// </summary>
        private string _username { get; set; }
        private string _password { get; set; }
        private int _pollSeconds { get; set; }

        /// <summary>
        /// Returns true only when the client link, login and device list all succeed. A false
        /// return or an exception skips onEnd, even though onBegin has already fired. Results from
        /// the per-device getDevice calls are not checked, so one failed device does not fail Link.
        /// A pollSeconds of 0 means no timer and no updateDevice calls.
        /// </summary>
        public bool Link(string username, string password, int pollSeconds = 0, string cloudUrl = CloudUrl)
        {
            try
            {
                _username = username;
                _password = password;
                _pollSeconds = pollSeconds;

                // The password is never written to the console output; a fixed mask is printed in
                // its place.
                onConsole?.Invoke($"SOLNOTECKasa [{_username}]:[********]");

                onBegin?.Invoke();

                // Hooks are added before _restClient.Link so that failures during connection setup
                // already reach the caller. Calling Link again would add the same handlers a
                // second time.
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;
                _restClient.onInvalidConnection += onInvalidLogin;
                _restClient.onInvalidUri += onInvalidLogin;

                // Each later postJSON call passes only a query string such as "?token=...", so
                // requests go to the address given here.
                if (!_restClient.Link(_client, cloudUrl, 180, "application/json")) return false;
                _restClient.AddDefaultHeader("User-Agent", "SOLNOTEC/Crestron Home");

                // Login must come before the device list, because getDevices sends the token this
                // call stores.
                if (!getToken()) return false;

                if (!getDevices()) return false;
                
                // Fills the first Outlets, Switches or Lights entries that updateDevice later
                // reads by index. Offline devices are skipped here and are never polled either.
                foreach(SOLNOTECKasaDevice d in Devices) getDevice(d);
                    
                // The timer is given pollSeconds and true, and is the only code that calls
                // updateDevice. It is disposed in Dispose.
                if (_pollSeconds != 0)
                {
                    _timer = new SOLNOTECTimer(_pollSeconds, true);
                    // Runs updateDevice on every device in Devices in list order. Each call
                    // reports its own errors through the callbacks, so one failing device does not
                    // stop the loop.
                    _timer.onTimedout += () =>
                    {
                        foreach (SOLNOTECKasaDevice d in Devices)
                        {
                            updateDevice(d);
                        }
                    };
                }

                onEnd?.Invoke();
                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa", e);
            }
            return false;
        }

        /// <summary>
        /// Disposes the REST wrapper before the HttpClient it was linked with, and then the timer,
        /// which is null when polling was never started.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke($"SOLNOTECKasa Dispose");
            _restClient?.Dispose();
            _client?.Dispose();
            _timer?.Dispose();
        }

        /// <summary>
        /// Compares by exact string equality against MAC, which getDevices stores with its colons
        /// removed. A colon-separated argument therefore never matches, and an unmatched value
        /// returns null.
        /// </summary>
        public SOLNOTECKasaDevice getDevice(string macAddress)
        {
            return Devices.Find(x => x.MAC == macAddress);
        }

        /// <summary>
        /// Set only by getToken and sent as "?token=" on every later request; it is replaced each
        /// time a -20651 reply triggers a new login.
        /// </summary>
        private string _token { get; set; }
        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Returns true only for HTTP OK together with error_code 0. -20601 raises onInvalidLogin,
        /// any other code passes the reply's msg to onError, and a non-OK status returns false with
        /// no callback at all.
        /// </summary>
        private bool getToken()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECKasa getToken");

                // A new login body is built on each call, so every login also sends a freshly
                // generated terminalUUID from KasaJSlogin.
                KasaJSgToken tr = new KasaJSgToken(_username, _password);
                KasaJSgTokenResp resp = _restClient.postJSON<KasaJSgTokenResp>("", tr, 3);
                // The status is read from _restClient.Response after the call, so this relies on
                // Response holding the reply to the postJSON call just made.
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        switch (resp.error_code)
                        {
                            case 0:
                                _token = resp.result.token;
                                return true;
                            case -20601:
                                onInvalidLogin?.Invoke();
                                break;
                            default:
                                onError?.Invoke(resp.msg);
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa getToken", e);
            }
            return false;
        }

        /// <summary>
        /// Builds one SOLNOTECKasaDevice per entry in the account list and appends each one to
        /// Devices.
        /// </summary>
        private bool getDevices()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECKasa getDevices");

                KasaJSgDevices resp;

                // Loops only to retry after -20651. A successful new login goes round and posts
                // again, while a failed login, any other error code or a non-OK status ends the
                // method.
                while (true)
                {
                    resp = _restClient.postJSON<KasaJSgDevices>($"?token={_token}", new KasaJSpDevices(), 3);
                    switch (_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            switch (resp.error_code)
                            {
                                case 0:
                                    // A device entry is built from the list data alone. isOnline
                                    // is true only when status equals 1, and the MAC's colons are
                                    // stripped so that getDevice(string) compares without
                                    // separators.
                                    foreach (KasaJSDevice d in resp.result.deviceList)
                                    {
                                        SOLNOTECKasaDevice de = new SOLNOTECKasaDevice()
                                        {
                                            ID = d.deviceId,
                                            Name = d.alias,
                                            MAC = d.deviceMac.Replace(":", ""),
                                            ModelType = KasaModelType.unknown,
                                            Url = d.appServerUrl,
                                            isOnline = d.status == 1
                                        };

                                        // Lowercasing first lets the table keys match model
                                        // strings written in either case.
                                        string model = d.deviceModel.ToLower();
                                        foreach (var m in _models.Where(m => model.StartsWith(m.Key)))
                                        {
                                            de.ModelType = m.Value;
                                            break;
                                        }

                                        // Appended without checking for an existing entry, so
                                        // running this method twice leaves two entries for each
                                        // device.
                                        Devices.Add(de);

                                        onConsole?.Invoke($"SOLNOTECKasa new device {de.Name}:{de.ModelType}");
                                    }
                                    return true;
                                case -20651:
                                    if (!getToken()) return false;
                                    break;
                                default:
                                    onError?.Invoke(resp.msg);
                                    return false;
                            }
                            break;
                        default:
                            // Any other HTTP status ends the request rather than repeating it at once.
                            return false;
                    }
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa getDevices", e);
            }
            return false;
        }

        /// <summary>
        /// Sends get_sysinfo through the passthrough method and adds exactly one child object per
        /// call, or one outlet per child on a multi-outlet plug. Offline devices return false with
        /// no request, and a device of unknown kind returns true with nothing added. Any exception,
        /// for example from a reply that cannot be deserialized, goes to onException and returns
        /// false.
        /// </summary>
        private bool getDevice(SOLNOTECKasaDevice device)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECKasa getDevice {device.Name}:{device.isOnline}");

                if (!device.isOnline)
                    return false;

                // The same get_sysinfo query is rebuilt in updateDevice; the reply's responseData
                // is a JSON string that is deserialized again below, according to the device kind.
                KasaJSParams p = new KasaJSParams()
                {
                    deviceId        = device.ID,
                    requestData     = @"{""system"":{""get_sysinfo"":null}}"
                };

                KasaJSpRequest r = new KasaJSpRequest()
                {
                    method      = @"passthrough",
                    @params     = p
                };

                // Repeats only after -20651 followed by a successful login. Every other outcome
                // returns from inside the switch.
                while (true)
                {
                    KasaJSgDSResponse dr = _restClient.postJSON<KasaJSgDSResponse>($"?token={_token}",
                        r,
                        3);
                    switch (_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            switch (dr.error_code)
                            {
                                case 0:
                                    switch (device.ModelType)
                                    {
                                        case KasaModelType.smartplug:
                                            KasaJSgOutlet o = JsonConvert.DeserializeObject<KasaJSgOutlet>(dr.result.responseData);
                                            // The device is looked up again by the deviceId inside
                                            // the reply rather than using the argument directly,
                                            // so the reply must name a device already in Devices.
                                            SOLNOTECKasaDevice dp = Devices.Find(x => x.ID == o.system.get_sysinfo.deviceId);
                                            // A child_num of 0 means a single relay, so the device
                                            // gets one outlet carrying its own deviceId. Otherwise
                                            // each child gets an outlet with the child id, and
                                            // setPlug later uses that id through hasMultiplePlugs.
                                            if (o.system.get_sysinfo.child_num == 0)
                                            {
                                                dp.hasMultiplePlugs = false;
                                                SOLNOTECKasaOutlet od = new SOLNOTECKasaOutlet()
                                                {
                                                    ID = o.system.get_sysinfo.deviceId,
                                                    Name = o.system.get_sysinfo.alias,
                                                    isOn = o.system.get_sysinfo.relay_state == 1,
                                                    Parent = dp,
                                                };
                                                dp.Outlets.Add(od);
                                            }
                                            else
                                            {
                                                dp.hasMultiplePlugs = true;
                                                foreach (KasaJSgCh c in o.system.get_sysinfo.children)
                                                {
                                                    SOLNOTECKasaOutlet oc = new SOLNOTECKasaOutlet()
                                                    {
                                                        ID = c.id,
                                                        Name = c.alias,
                                                        isOn = c.state == 1,
                                                        Parent = dp,
                                                    };
                                                    dp.Outlets.Add(oc);
                                                }
                                            }
                                            break;
                                        // A switch and a dimmer share one reply shape. Brightness
                                        // is stored only for smartdimmer, and plain switches keep
                                        // 0 with isDimmable false.
                                        case KasaModelType.smartswitch:
                                        case KasaModelType.smartdimmer:
                                            KasaJSgSwitch s = JsonConvert.DeserializeObject<KasaJSgSwitch>(dr.result.responseData);
                                            SOLNOTECKasaDevice ds = Devices.Find(x => x.ID == s.system.get_sysinfo.deviceId);

                                            SOLNOTECKasaSwitch dsw = new SOLNOTECKasaSwitch()
                                            {
                                                isOn = (s.system.get_sysinfo.relay_state == 1),
                                                Brightness = (device.ModelType == KasaModelType.smartdimmer) ? s.system.get_sysinfo.brightness : 0,
                                                isDimmable = (device.ModelType == KasaModelType.smartdimmer),
                                                Parent = ds,
                                            };

                                            ds.Switches.Add(dsw);
                                            break;
                                        // Capability flags are kept as bools that are true only
                                        // when the reply reports 1. updateDevice uses them to
                                        // decide which value changes count.
                                        case KasaModelType.smartlight:
                                        case KasaModelType.smartlightstrip:
                                            KasaJSgLight l = JsonConvert.DeserializeObject<KasaJSgLight>(dr.result.responseData);
                                            SOLNOTECKasaDevice dl = Devices.Find(x => x.ID == l.system.get_sysinfo.deviceId);

                                            SOLNOTECKasaLight dli = new SOLNOTECKasaLight()
                                            {
                                                isOn = (l.system.get_sysinfo.light_state.on_off == 1),
                                                isDimmable = (l.system.get_sysinfo.is_dimmable == 1),
                                                hasColor = (l.system.get_sysinfo.is_color == 1),
                                                hasTemp = (l.system.get_sysinfo.is_variable_color_temp == 1),
                                                Hue = l.system.get_sysinfo.light_state.hue,
                                                Saturation = l.system.get_sysinfo.light_state.saturation,
                                                Brightness = l.system.get_sysinfo.light_state.brightness,
                                                ColorTemp = l.system.get_sysinfo.light_state.color_temp,
                                                Parent = dl,
                                            };

                                            onConsole?.Invoke($"********** {dli.isOn}:{dli.Brightness}:{dli.Hue}:{dli.Saturation}:{dli.ColorTemp}");
                                            dl.Lights.Add(dli);
                                            break;
                                    }
                                    return true;
                                // The same request object is sent again, but its query string is
                                // rebuilt on each pass, so the retry carries the new token.
                                case -20651:
                                    if (!getToken()) return false;
                                    continue;
                                default:
                                    onError?.Invoke(dr.msg);
                                    return false;
                            }
                        default:
                            // Any other HTTP status ends the request rather than repeating it at once.
                            return false;
                    }
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa getDevice", e);
            }
            return false;
        }

        /// <summary>
        /// Needs the outlets, switch or light that getDevice attached, since it reads Outlets[0],
        /// Switches[0] and Lights[0] or looks children up by id. When those are absent the
        /// resulting exception is reported through onException under the getDevice label, and false
        /// is returned. It returns true after a successful read even when nothing changed, and
        /// onUpdate fires only when a hasChanged flag is set.
        /// </summary>
        private bool updateDevice(SOLNOTECKasaDevice device)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECKasa upddateDevice {device.Name}:{device.isOnline}");

                if (!device.isOnline)
                    return false;

                KasaJSParams p = new KasaJSParams()
                {
                    deviceId = device.ID,
                    requestData = @"{""system"":{""get_sysinfo"":null}}"
                };

                KasaJSpRequest r = new KasaJSpRequest()
                {
                    method = @"passthrough",
                    @params = p
                };

                while (true)
                {
                    KasaJSgDSResponse dr = _restClient.postJSON<KasaJSgDSResponse>($"?token={_token}",
                        r, 
                        3);
                    switch (_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            switch (dr.error_code)
                            {
                                case 0:
                                    switch (device.ModelType)
                                    {
                                        case KasaModelType.smartplug:
                                            KasaJSgOutlet o = JsonConvert.DeserializeObject<KasaJSgOutlet>(dr.result.responseData);
                                            SOLNOTECKasaDevice dp = Devices.Find(x => x.ID == o.system.get_sysinfo.deviceId);
                                            // Each outlet's hasChanged is recomputed on every
                                            // poll, so it reflects only the most recent poll, not
                                            // any earlier difference.
                                            if(o.system.get_sysinfo.child_num == 0)
                                            {
                                                bool isOn = dp.Outlets[0].isOn;
                                                dp.Outlets[0].isOn = o.system.get_sysinfo.relay_state == 1;
                                                dp.Outlets[0].hasChanged = (isOn != dp.Outlets[0].isOn);
                                            }
                                            else
                                            {
                                                foreach (KasaJSgCh c in o.system.get_sysinfo.children)
                                                {
                                                    // Children are matched by id, not by position, so
                                                    // the reply may list them in any order, as long as
                                                    // every id was added by getDevice.
                                                    int i = dp.Outlets.FindIndex(x => x.ID == c.id);
                                                    bool isOn = dp.Outlets[i].isOn;
                                                    dp.Outlets[i].isOn = c.state == 1;
                                                    dp.Outlets[i].hasChanged = (isOn != dp.Outlets[i].isOn);
                                                }
                                            }
                                            // One onUpdate call covers the whole device, however
                                            // many of its outlets changed.
                                            if (dp.Outlets.Any(z => z.hasChanged))
                                                onUpdate?.Invoke(dp);
                                            break;
                                        // A dimmer's brightness is read as well, and counts as a change.
                                        case KasaModelType.smartswitch:
                                        case KasaModelType.smartdimmer:
                                            KasaJSgSwitch ss = JsonConvert.DeserializeObject<KasaJSgSwitch>(dr.result.responseData);
                                            SOLNOTECKasaDevice ds = Devices.Find(x => x.ID == ss.system.get_sysinfo.deviceId);
                                            // Old values are captured before the new reading is
                                            // stored. For example, a dimmer going from brightness
                                            // 40 to 60 with its relay unchanged gets hasChanged
                                            // true and raises onUpdate.
                                            bool sisOn = ds.Switches[0].isOn;
                                            int sbri = ds.Switches[0].Brightness;
                                            ds.Switches[0].isOn = ss.system.get_sysinfo.relay_state == 1;
                                            if (ds.Switches[0].isDimmable) ds.Switches[0].Brightness = ss.system.get_sysinfo.brightness;
                                            ds.Switches[0].hasChanged = (sisOn != ds.Switches[0].isOn) || (sbri != ds.Switches[0].Brightness);
                                            if(ds.Switches[0].hasChanged)
                                                onUpdate?.Invoke(ds);
                                            break;
                                        case KasaModelType.smartlight:
                                        case KasaModelType.smartlightstrip:
                                            KasaJSgLight l = JsonConvert.DeserializeObject<KasaJSgLight>(dr.result.responseData);
                                            SOLNOTECKasaDevice dl = Devices.Find(x => x.ID == l.system.get_sysinfo.deviceId);
                                            // Only the first light object is compared and updated;
                                            // getDevice adds one per call.
                                            SOLNOTECKasaLight li = dl.Lights[0];

                                            bool lisOn = li.isOn; 
                                            int  hue = li.Hue;
                                            int  sat = li.Saturation;
                                            int  bri = li.Brightness;
                                            int  tmp = li.ColorTemp;

                                            // On/off is compared first. The colour, brightness and
                                            // temperature checks below only run while no change has
                                            // been found yet.
                                            li.isOn = (l.system.get_sysinfo.light_state.on_off == 1);
                                            li.hasChanged = (lisOn != li.isOn);

                                            li.Hue = l.system.get_sysinfo.light_state.hue;
                                            li.Saturation = l.system.get_sysinfo.light_state.saturation;
                                            li.Brightness = l.system.get_sysinfo.light_state.brightness;

                                            // Hue, saturation and brightness are always stored.
                                            // They count as a change on lights that report colour
                                            // support; brightness also on dimmable ones.
                                            if ((!li.hasChanged) && li.hasColor)
                                                if ((hue != li.Hue) || (sat != li.Saturation) || (bri != li.Brightness))
                                                    li.hasChanged = true;
                                            // Worked case: a light without colour support but
                                            // dimmable, with on/off unchanged and brightness going
                                            // from 50 to 70. The colour check is skipped and this
                                            // check sets hasChanged. A light with neither flag
                                            // stores the new hue and brightness but reports no
                                            // change.
                                            if ((!li.hasChanged) && li.isDimmable)
                                                if (bri != li.Brightness)
                                                    li.hasChanged = true;

                                            // Colour temperature is stored in every case, but
                                            // counts as a change only when the light reports
                                            // variable colour temperature.
                                            li.ColorTemp = l.system.get_sysinfo.light_state.color_temp;
                                            if ((!li.hasChanged) && li.hasTemp)
                                                if (tmp != li.ColorTemp)
                                                    li.hasChanged = true;

                                            onConsole?.Invoke($"********** {li.isOn}:{li.Brightness}:{li.Hue}:{li.Saturation}:{li.ColorTemp}");

                                            // Reads the flag from the same object as li, so
                                            // onUpdate fires once per poll at most.
                                            if (dl.Lights[0].hasChanged)
                                                onUpdate?.Invoke(dl);
                                            break;
                                    }
                                    return true;
                                case -20651:
                                    if (!getToken()) return false;
                                    continue;
                                default:
                                    onError?.Invoke(dr.msg);
                                    return false;
                            }
                        default:
                            // Any other HTTP status ends the request rather than repeating it at once.
                            return false;
                    }
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa getDevice", e);
            }
            return false;
        }

        /// <summary>
        /// Sets isOn once the cloud accepts the command, so a failed call leaves the local state as
        /// it was.
        /// </summary>
        public void setPlug(SOLNOTECKasaOutlet plug, bool state)
        {
            try
            {
                onConsole?.Invoke($"setPlug {plug.Name}:{plug.isOn}:{plug.Parent.isOnline}");

                // An offline parent returns with no request sent and no callback, and isOn stays
                // unchanged.
                if (!plug.Parent.isOnline)
                    return;

                // On a multi-outlet plug the outlet's own id goes into a context block. With child
                // id X and state true, requestData is
                // {"context":{"child_ids":["X"]},"system":{"set_relay_state":{"state":1}}}. A
                // single-relay plug gets no context block, for example
                // {"system":{"set_relay_state":{"state":0}}}.
                string cid = plug.Parent.hasMultiplePlugs ? @"""context"":{""child_ids"":[""" + plug.ID + @"""]}," : "";
                KasaJSParams p = new KasaJSParams()
                {
                    deviceId = plug.Parent.ID,
                    requestData =
                        @"{" + cid + @"""system"":{""set_relay_state"":{""state"":" + (state ? @"1" : @"0") + "}}}"
                };

                KasaJSpRequest r = new KasaJSpRequest()
                {
                    method = @"passthrough",
                    @params = p
                };

                // Repeats only after -20651 with a successful new login; every other result
                // returns, and failures never touch plug.isOn.
                while (true)
                {
                    KasaJSgDSResponse pr = _restClient.postJSON<KasaJSgDSResponse>($"?token={_token}",
                        r, 3);
                    switch (_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            switch (pr.error_code)
                            {
                                case 0:
                                    KasaJSpOutletResponse rp = JsonConvert.DeserializeObject<KasaJSpOutletResponse>(pr.result.responseData);
                                    plug.isOn = state;
                                    onUpdate?.Invoke(plug.Parent);
                                    return;
                                case -20651:
                                    if (!getToken()) return;
                                    continue;
                                default:
                                    onError?.Invoke(pr.msg);
                                    return;
                            }
                        default:
                            // Any other HTTP status ends the request rather than repeating it at once.
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa setPlug", e);
            }
        }

        /// <summary>
        /// isOn is stored locally before the request is sent, so it holds the requested value even
        /// when setSwitch returns early, for example when the parent is offline.
        /// </summary>
        public void setSwitchOnOff(SOLNOTECKasaSwitch sw, bool state)
        {
            onConsole?.Invoke($"SOLNOTECKasa setSwitchOnOff\t{sw.Parent.Name} {state}");

            sw.isOn = state;
            setSwitch(sw, setStateOnOff(state));
        }

        /// <summary>
        /// Sets the switch on locally and sends the brightness with a duration of 5 but no on/off
        /// field. setSwitch then sees no "state" text and sends it as a dimmer transition.
        /// </summary>
        public void setSwitchBrightness(SOLNOTECKasaSwitch sw, int brightness)
        {
            onConsole?.Invoke($"SOLNOTECKasa setSwitchBrightness\t{sw.Parent.Name} {brightness}");

            sw.isOn = true;
            sw.Brightness = brightness;
            setSwitch(sw, setBrightness(brightness) + "," + setDuration(5));
        }

        /// <summary>
        /// The path is chosen from the parameter text. "\"state\":1" becomes
        /// {"system":{"set_relay_state":{"state":1}}}, while "\"brightness\":30,\"duration\":5"
        /// becomes
        /// {"smartlife.iot.dimmer":{"set_dimmer_transition":{"brightness":30,"duration":5}}}.
        /// Unlike setLight, the reply's values are not copied back into sw.
        /// </summary>
        private void setSwitch(SOLNOTECKasaSwitch sw, string parameters)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECKasa setSwitch {sw.Parent.Name}:{parameters}");

                if (!sw.Parent.isOnline)
                    return;

                // Any parameter string containing "state" is treated as a relay command; every
                // other string is sent as a dimmer transition.
                string set = parameters.Contains("state") ? @"""system""" : @"""smartlife.iot.dimmer""";
                string nam = parameters.Contains("state") ? @"""set_relay_state""" : @"""set_dimmer_transition""";

                KasaJSParams p = new KasaJSParams()
                {
                    deviceId = sw.Parent.ID,
                    requestData =
                        @"{"+set+":{"+nam+":{"+ parameters + "}}}"
                };

                KasaJSpRequest r = new KasaJSpRequest()
                {
                    method = @"passthrough",
                    @params = p
                };

                // An expired-session code refreshes the token and sends the command again.
                KasaJSgDSResponse pr = _restClient.postJSON<KasaJSgDSResponse>($"?token={_token}",
                    r,
                    3);
                // A non-OK status ends the method with no callback, leaving the locally set values
                // on sw in place.
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        switch (pr.error_code)
                        {
                            case 0:
                                KasaJSpSwitchResponse rp = JsonConvert.DeserializeObject<KasaJSpSwitchResponse>(pr.result.responseData);
                                onUpdate?.Invoke(sw.Parent);
                                return;
                            case -20651:
                                // Retries by calling itself once a new login succeeds. Each nested
                                // call sends one request, so nesting continues for as long as the
                                // cloud keeps answering -20651 and login keeps succeeding.
                                if (getToken()) setSwitch(sw, parameters);
                                break;
                            default:
                                onError?.Invoke(pr.msg);
                                return;
                        }
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa setPlug", e);
            }
        }

        /// <summary>
        /// These helpers return bare JSON name:value fragments with no braces. Callers join them
        /// with commas, and setSwitch or setLight wraps the result in the outer object;
        /// setStateOnOff(false) gives "state":0.
        /// </summary>
        private static string setStateOnOff(bool state)
        {
            return @"""state"":" + (state ? @"1" : @"0");
        }

        private static string setOnOff(bool state)
        {
            return @"""on_off"":" + (state ? @"1" : @"0");
        }

        private static string setBrightness(int brightness)
        {
            return @"""brightness"":" + brightness;
        }

        private static string setHue(int hue)
        {
            return @"""hue"":" + hue;
        }

        private static string setSaturation(int saturation)
        {
            return @"""saturation"":" + saturation;
        }

        private static string setColorTemp(int colorTemp)
        {
            return @"""color_temp"":" + colorTemp;
        }

        /// <summary>
        /// The value is passed through as given, and setSwitchBrightness is the only caller here,
        /// always passing 5.
        /// </summary>
        private static string setDuration(int time)
        {
            return @"""duration"":" + time;
        }

        public void setLightOnOff(SOLNOTECKasaLight light, bool state)
        {
            onConsole?.Invoke($"SOLNOTECKasa setLightOnOff\t{light.Parent.Name} {state}");

            light.isOn = state; 

            setLight(light, setOnOff(state));
        }

        /// <summary>
        /// Sends on_off 1 together with the brightness, so setting a brightness also switches the
        /// light on.
        /// </summary>
        public void setLightBrightness(SOLNOTECKasaLight light, int brightness)
        {
            onConsole?.Invoke($"SOLNOTECKasa setLightBrightness\t{light.Parent.Name} {brightness}");

            light.isOn = true;
            light.Brightness = brightness;

            setLight(light, setOnOff(true) + "," + setBrightness(brightness));
        }

        /// <summary>
        /// For hue 120, saturation 80 and brightness 50, the parameters are
        /// "on_off":1,"brightness":50,"hue":120,"saturation":80,"color_temp":0. Local ColorTemp is
        /// set to the same 0 that is sent.
        /// </summary>
        public void setLightColor(SOLNOTECKasaLight light, int hue, int sat, int brightness)
        {
            onConsole?.Invoke($"SOLNOTECKasa setLightColor\t{light.Parent.Name} {hue}:{sat}:{brightness}");

            light.isOn = true;
            light.Brightness = brightness;
            light.Hue = hue;
            light.Saturation = sat;
            light.ColorTemp = 0;

            setLight(light, setOnOff(true) + "," + setBrightness(brightness) + "," + setHue(hue) + "," + setSaturation(sat) + "," + setColorTemp(0));
        }

        /// <summary>
        /// Sends only on_off and color_temp, leaving local hue, saturation and brightness as they
        /// were until the reply overwrites them.
        /// </summary>
        public void setLightTemp(SOLNOTECKasaLight light, int temp)
        {
            onConsole?.Invoke($"SOLNOTECKasa setLightColor\t{light.Parent.Name} {temp}");

            light.isOn = true;
            light.ColorTemp = temp;

            setLight(light, setOnOff(true) + "," + setColorTemp(temp));
        }

        /// <summary>
        /// The values the callers set locally are only provisional; after a successful reply they
        /// are overwritten with the light state the reply reports. Offline parents return with
        /// nothing sent and keep the values the callers set.
        /// </summary>
        private void setLight(SOLNOTECKasaLight light, string parameters)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECKasa setLight {light.Parent.Name}:{light.isOn}");

                if (!light.Parent.isOnline)
                    return;

                // Only smartlight uses the bulb lighting service with transition_light_state;
                // every other kind, including smartlightstrip, uses the strip service with
                // set_light_state. The reply is read in whichever of these two shapes it arrives.
                string set = light.Parent.ModelType == KasaModelType.smartlight ? @"""smartlife.iot.smartbulb.lightingservice""" : @"""smartlife.iot.lightStrip""";
                string nam = light.Parent.ModelType == KasaModelType.smartlight ? @"""transition_light_state""" : @"""set_light_state""";

                KasaJSParams p = new KasaJSParams()
                {
                    deviceId = light.Parent.ID,
                    requestData =
                        @"{" + set + ":{" + nam + ":{" + parameters + "}}}"
                };

                KasaJSpRequest r = new KasaJSpRequest()
                {
                    method = @"passthrough",
                    @params = p
                };

                // Repeats only after -20651 followed by a successful login; any other error code
                // or status returns without changing the light further.
                while (true)
                {
                    KasaJSgDSResponse pr = _restClient.postJSON<KasaJSgDSResponse>($"?token={_token}",
                        r,
                        3);
                    switch (_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            switch (pr.error_code)
                            {
                                case 0:
                                    KasaJSpLightResponse rl = JsonConvert.DeserializeObject<KasaJSpLightResponse>(pr.result.responseData);
                                    // The reply comes in the bulb lighting-service shape or the
                                    // strip shape, as sent; its values replace the local light
                                    // state before onUpdate.
                                    KasaJSTRLS ls = rl.smartlifeiotsmartbulblightingservice?.transition_light_state ?? rl.smartlifeiotlightStrip?.set_light_state;
                                    // The reported values replace what the caller set, so a light
                                    // that clamps or rejects a value ends up showing its real
                                    // state.
                                    light.isOn = (ls.on_off == 1);
                                    light.Brightness = ls.brightness;
                                    light.Hue = ls.hue;
                                    light.Saturation = ls.saturation;
                                    light.ColorTemp = ls.color_temp;
                                    onConsole?.Invoke($"********** {light.isOn}:{light.Brightness}:{light.Hue}:{light.Saturation}:{light.ColorTemp}");

                                    onUpdate?.Invoke(light.Parent);
                                    return;
                                case -20651:
                                    if (!getToken()) return;
                                    continue;
                                default:
                                    onError?.Invoke(pr.msg);
                                    return;
                            }
                        default:
                            // Any other HTTP status ends the request rather than repeating it at once.
                            return;
                    }
                }

            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECKasa setPlug", e);
            }
        }
    }

    /// <summary>
    /// Login parameters serialized into the login request. appType has a fixed default, and the
    /// user name and password are filled in by KasaJSgToken.
    /// </summary>
    public class KasaJSlogin
    {
        public string appType { get; set; } = "Kasa_Android";
        public string cloudUserName { get; set; }
        public string cloudPassword { get; set; }
        /// <summary>
        /// Generated anew for every instance, so each login call sends a different terminal id.
        /// </summary>
        public string terminalUUID { get; set; } = $"{Guid.NewGuid()}";
    }
    public class KasaJSgToken
    {
        public string url { get; set; } = @"https://wap.tplinkcloud.com";
        public KasaJSlogin @params { get; set; } = new KasaJSlogin();
        public string method { get; set; }
        public KasaJSgToken(string username, string password)
        {
            method = @"login";
            @params.cloudUserName = username;
            @params.cloudPassword = password;
        }
    }
    /// <summary>
    /// Request body for getDevices; it carries only the method name getDeviceList, because the
    /// token travels in the query string.
    /// </summary>
    public class KasaJSpDevices
    {
        public string method { get; set; } = "getDeviceList";
    }
}
