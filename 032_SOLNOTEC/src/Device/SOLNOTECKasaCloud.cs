/*
 * Connects to the Kasa cloud and drives devices through it. Link logs in with a username and
 * password, keeps the returned token and the regional server, and lists the account's devices.
 * While listing, it creates one HTTP client pair for each device server address. Every device
 * request is a passthrough post to that device's server. The device's own JSON reply comes back as
 * a string and is parsed a second time according to the model type. When a reply carries error
 * code -20651, the method fetches a new token and posts again. Link must succeed first, because
 * the token, the server address and the per-server clients all come from it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using SOLNOTEC.Support;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Driver Class for cloud-based Kasa System
    /// </summary>
    public class SOLNOTECKasaCloud : SOLNOTECKasa
    {
        /// <summary>
        /// Kept after Link so getToken can log in again whenever a device request comes back with
        /// -20651.
        /// </summary>
        private string mUsername;
        private string mPassword;
        /// <summary>
        /// Appended to KasaCloudPath on every device request and replaced by each successful
        /// getToken. The retry loops rebuild the path on each pass, so they pick up the new value.
        /// </summary>
        private string mToken;
        private string _mUrl;
        /// <summary>
        /// This client and its loginHttp wrapper serve only the login call to the root cloud domain;
        /// device calls use the per-server clients below.
        /// </summary>
        private HttpClient httpClient = new HttpClient();
        private SOLNOTECHttp cpHttp = new SOLNOTECHttp();

        /// <summary>
        /// One HttpClient and one SOLNOTECHttp per distinct device appServerUrl, keyed by that URL,
        /// so devices on the same server share a connection. Both dictionaries always get the same
        /// keys and are disposed together in Dispose.
        /// </summary>
        private Dictionary<string, HttpClient> httpClients = 
            new Dictionary<string, HttpClient>();
        /// <summary>
        /// Every device request method looks up device.URL here. A URL that getDevices never added
        /// raises KeyNotFoundException, which that method's catch reports through onException.
        /// </summary>
        private Dictionary<string, SOLNOTECHttp> cpHttps = 
            new Dictionary<string, SOLNOTECHttp>();

        public SOLNOTECKasaCloud() : base() {}

        private string username
        {
            get { return mUsername; }
            set { mUsername = value; }
        }
        private string password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }
        private string token
        {
            get { return mToken; }
            set { mToken = value; }
        }      
        private HttpClient loginHttpClient
        {
            get { return httpClient; }
            set { httpClient = value; }
        }
        private SOLNOTECHttp loginHttp
        {
            get { return cpHttp; }
            set { cpHttp = value; }
        }
        /// <summary>
        /// Provides non https:// path to the server that 
        /// we 'cluster' with
        /// 
        /// This is populated when we link
        /// </summary>
        private string mUrl
        {
            get { return _mUrl; }
            set { _mUrl = value;  }
        }
        private bool mNormal;

        /// <summary>
        /// The steps run in a fixed order. The login client is linked and given its header before
        /// getToken posts. getToken sets token and mUrl, which getDevices needs. getDevices fills
        /// Devices and the per-server clients that getDevice uses. A false from any step ends Link
        /// with false, and onEnd is not raised.
        /// </summary>
        public override bool Link(string username, string password)
        {
            try
            {
                this.username = username;
                this.password = password;

                mNormal = false;

                onConsole?.Invoke("Kasa Cloud Connection, Username = " 
                    + this.username + ", Password = ********, Linking....");

                onBegin?.Invoke();

                if (isTesting) 
                {
                    loginHttp.onConsole += this.onConsole;
                }

                loginHttp.onException += this.onException;
                // Connection failures and URI failures of the login client both reach the caller
                // as an invalid login.
                loginHttp.onInvalidConnection += this.onInvalidLogin;
                loginHttp.onInvalidUri += this.onInvalidLogin;

                // If the login client cannot be linked to the root domain, Link returns here
                // before any header is added and without raising onEnd.
                if (!loginHttp.Link(loginHttpClient, 
                    GlobalOmKasa.KasaCloudDomain,
                    180, GlobalOmKasa.KasaHeaderMedia))
                {
                    return false;
                }

                // Add in default headers stipulated.
                loginHttp.AddDefaultHeader(GlobalOmKasa.KasaHeaderContentType,
                    GlobalOmKasa.KasaHeaderContentTypeValue);

                // 1) Get token - stop if unable
                if (!getToken())
                {
                    return false;
                }

                // 2) Get cloud devices
                if (!getDevices())
                {
                    return false;
                }

                // Each listed device is fetched once so its outlets, switch or light are
                // discovered. A false from getDevice, for example an offline device or an error
                // reply, is ignored and the loop moves on.
                foreach (var d in Devices)
                {
                    getDevice(d);
                }

                onEnd?.Invoke();
                return true;
            }
            catch (Exception E)
            {
                // An exception in any step ends up here, and Link then returns false.
                onException?.Invoke(GlobalOmKasa.KasaExcLink, E);
            }

            return false;
        }

        /// <summary>
        /// Releases the login pair, the timer and every per-server pair, then empties both
        /// dictionaries before the base class disposes its own state.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(GlobalOmKasa.KasaExcDispose);

            loginHttp?.Dispose();
            loginHttpClient?.Dispose();

            _timer?.Dispose();

            foreach (var c in cpHttps)
            {
                c.Value?.Dispose();
            }

            foreach (var c in httpClients)
            {
                c.Value?.Dispose();
            }

            cpHttps.Clear();
            httpClients.Clear();

            base.Dispose();
        }

        /// <summary>
        /// Retrieves Token using the already supplied username and password
        /// </summary>
        protected override bool getToken()
        {
            try
            {
                // Posts the stored credentials to the root path of the login client. The reply
                // body is read only after the HTTP status has been checked.
                onConsole?.Invoke(GlobalOmKasa.KasaExcToken);

                KasaJSgToken gToken = new KasaJSgToken(username, password);

                KasaJSgTokenResp resp = 
                    loginHttp.postJSON<KasaJSgTokenResp>(string.Empty, gToken);

                // The HTTP status is checked first. A 200 goes on to the error_code switch and a
                // 404 is treated as a bad login. Any other status falls through to return false
                // without raising any event.
                switch (loginHttp.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    {
                        // With a 200, error_code decides the outcome. -20601 raises
                        // onInvalidLogin, 0 stores the token and picks the server, and any other
                        // code passes the message to onError.
                        switch (resp.error_code)
                        {
                            case -20601:
                            {
                                onInvalidLogin?.Invoke();
                                return false;
                            }
                            case 0:
                            {
                                // Storing the new token here is what lets the device retry loops
                                // succeed, because they read this.token again on their next pass.
                                this.token = resp.result.token;
                                // US accounts use the root domain. Any other country is sent to a
                                // server whose name includes that country code (the region
                                // address with the code in lower case).
                                if (string.Equals(resp.result.countryCode, "us", StringComparison.OrdinalIgnoreCase))
                                {
                                    mUrl = GlobalOmKasa.KasaCloudDomain;
                                }
                                else
                                {
                                    mUrl = string.Format(GlobalOmKasa.KasaCloudRegionUrl,
                                        resp.result.countryCode.ToLower());
                                }

                                return true;
                            }
                            default:
                            {
                                onError?.Invoke(resp.msg);
                                return false;
                            }
                        }
                    }
                    case HttpStatusCode.NotFound:
                    {
                        onInvalidLogin?.Invoke();
                        return false;
                    }
                    default: break;
                }
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcToken, E);
            }

            return false;
        }
        /// <summary>
        /// Get Device information using the token from our login
        /// and populate our device databank
        /// </summary>
        protected override bool getDevices()
        {
            try
            {
                // Devices are listed from the server chosen by getToken (mUrl), not through the
                // login client.
                onConsole?.Invoke(GlobalOmKasa.KasaExcDevices);

                // This client pair serves only the listing request. It is not added to
                // httpClients, which holds only device servers.
                var hc = new HttpClient();
                var regionHttp = new SOLNOTECHttp();

                if (isTesting)
                {
                    regionHttp.onConsole += this.onConsole;
                }

                regionHttp.Link(hc, this.mUrl, 180,
                    GlobalOmKasa.KasaHeaderMedia);

                // Add in default headers stipulated.
                regionHttp.AddDefaultHeader(GlobalOmKasa.KasaHeaderContentType,
                    GlobalOmKasa.KasaHeaderContentTypeValue);

                // The loop repeats only after a token refresh: on -20651 a new token is fetched
                // and the same post is sent with it. Every other outcome returns.
                while (true)
                {
                    var devicePayload = 
                        new KasaJSpDevices();

                    KasaJSgDevices devices = 
                        regionHttp.postJSON<KasaJSgDevices>
                        (GlobalOmKasa.KasaCloudPath + this.token,
                        devicePayload);

                    // Any HTTP status other than 200 ends the listing with false and raises no
                    // onError.
                    if (regionHttp.Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (devices.error_code)
                        {
                            case -20651:
                            {
                                if (!getToken()) { return false; }
                                continue;
                            }
                            case 0:
                            {
                                // Each entry in deviceList becomes one SOLNOTECKasaDevice. An
                                // empty list adds nothing and still returns true.
                                foreach (KasaJSDevice cpDevice in devices.result.deviceList)
                                {
                                    // Dashes are removed from the MAC, so AA-BB-CC-DD-EE-FF
                                    // becomes AABBCCDDEEFF. isOnline is true only for status 1,
                                    // and any other status marks the device offline, so getDevice,
                                    // updateDevice and the set methods skip it.
                                    var d = new SOLNOTECKasaDevice
                                    {
                                        ID = cpDevice.deviceId,
                                        Name = cpDevice.alias,
                                        MAC = cpDevice.deviceMac.Replace("-", string.Empty),
                                        ModelType = KasaModelType.unknown,
                                        URL = cpDevice.appServerUrl,
                                        Manufacturer = GlobalOmKasa.KasaMake,
                                        isOnline = cpDevice.status == 1
                                    };

                                    // A model that is not known keeps the type unknown, and
                                    // getDevice then fetches its data but fills in nothing.
                                    var kModel = KasaModels.getModel(cpDevice.deviceModel);
                                    if (kModel != null)
                                    {
                                        d.ModelType = kModel.Model;
                                    }

                                    // Only the first device on a given appServerUrl creates a
                                    // client pair, and later devices on that URL reuse it. For
                                    // example, three devices spread over two servers leave two
                                    // entries in each dictionary.
                                    if (!httpClients.ContainsKey(d.URL))
                                    {
                                        var c = new HttpClient();
                                        this.httpClients.Add(d.URL, c);

                                        var cp = new SOLNOTECHttp();
                                        this.cpHttps.Add(d.URL, cp);
                                        // The per-server client is linked to the device's own
                                        // appServerUrl, so device requests go to that server and
                                        // not to mUrl.
                                        cp.Link(c, d.URL,
                                            180,
                                            GlobalOmKasa.KasaHeaderMedia);

                                        // Add in default headers stipulated.
                                        cp.AddDefaultHeader(GlobalOmKasa.KasaHeaderContentType,
                                            GlobalOmKasa.KasaHeaderContentTypeValue);

                                        if (isTesting)
                                        {
                                            cp.onConsole += this.onConsole;
                                        }

                                        // Exceptions raised by device requests are forwarded to
                                        // this driver's onException.
                                        cp.onException += this.onException;
                                    }

                                    this.Devices.Add(d);

                                    onConsole?.Invoke(
                                        String.Format(GlobalOmKasa.KasaExcAddDevice,
                                        d.Name, cpDevice.deviceModel, d.ModelType));
                                }

                                return true;
                            }
                            default:
                            {
                                onError?.Invoke(devices.msg);
                                return false;
                            }
                        }
                    }
                    return false;
                }
                
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcDevices, E);
            }

            return false;
        }
        /// <summary>
        /// Get given device data, typically to update its parameters in the databank
        /// </summary>
        /// <param name="device"></param>
        protected override bool getDevice(SOLNOTECKasaDevice device)
        {
            try
            {
                onConsole?.Invoke(String.Format(
                    GlobalOmKasa.KasaExcGetDevice, device.Name, device.isOnline));

                // An offline device gets no request, so Link creates no outlet, switch or light
                // for it.
                if (!device.isOnline)
                {
                    return false;
                }

                // requestData carries the sysinfo query as a JSON string inside a passthrough
                // request addressed by deviceId. The answer returns as a JSON string in
                // result.responseData and is parsed again below.
                var p = new KasaJSParams
                {
                    deviceId = device.ID,
                    requestData = GlobalOmKasa.KasaCJGSysInfo,
                };
                var r = new KasaJSpRequest
                {
                    method = GlobalOmKasa.KasaTypePassthrough,
                    @params = p
                };

                // The loop repeats only after a token refresh on -20651. If getToken fails, the
                // method returns false.
                while (true)
                {
                    var result =
                        cpHttps[device.URL].postJSON<KasaJSgDSResponse>
                            (GlobalOmKasa.KasaCloudPath + this.token, r);

                    // A non-200 status returns false with no event raised.
                    if (cpHttps[device.URL].Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (result.error_code)
                        {
                            case -20651:
                            {
                                if (!getToken()) { return false; }
                                continue;
                            }
                            case 0:
                            {
                                // responseData is deserialized by model type. Plugs use the outlet
                                // shape, switches and dimmers the switch shape, and bulbs and
                                // strips the light shape. An unknown type matches no case but
                                // still returns true.
                                switch (device.ModelType)
                                {
                                    case KasaModelType.smartplug:
                                    {
                                        var rt = JsonConvert
                                            .DeserializeObject<KasaJSgOutlet>(result.result.responseData);

                                        onDiscoverPlug(rt);
                                        break;
                                    }
                                    case KasaModelType.smartswitch:
                                    case KasaModelType.smartdimmer:
                                    {
                                        var rt = JsonConvert
                                            .DeserializeObject<KasaJSgSwitch>(result.result.responseData);

                                        // Switches and dimmers share one response shape, so
                                        // ModelType is passed on alongside it.
                                        onDiscoverSwitch(rt, device.ModelType);
                                        break;
                                    }
                                    case KasaModelType.smartlight:
                                    case KasaModelType.smartlightstrip:
                                    {
                                        var rt = JsonConvert
                                            .DeserializeObject<KasaJSgLight>(result.result.responseData);

                                        onDiscoverLight(rt);
                                        break;
                                    }
                                }
                                return true; // break loop
                            }
                            default:
                            {
                                onError?.Invoke(result.msg);
                                return false;
                            }
                        }
                    }
                    return false;
                }
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcGetDevice, E);
            }

            return false;
        }

        /// <summary>
        /// Get and update device specific to given device
        /// </summary>
        /// <param name="device">Connected Device</param>
        public override bool updateDevice(SOLNOTECKasaDevice device)
        {
            try
            {
                // Sends the same request with the same token retry as getDevice. The difference is
                // that the reply goes to the onUpdate handlers and, for dimmers and lights, the
                // values those handlers return are logged.
                onConsole?.Invoke(String.Format(
                    GlobalOmKasa.KasaExcUpdateDevice, device.Name, device.isOnline));

                if (!device.isOnline)
                {
                    return false;
                }

                var p = new KasaJSParams
                {
                    deviceId = device.ID,
                    requestData = GlobalOmKasa.KasaCJGSysInfo,
                };
                var r = new KasaJSpRequest
                {
                    method = GlobalOmKasa.KasaTypePassthrough,
                    @params = p
                };

                while (true)
                {
                    var result =
                        cpHttps[device.URL]
                            .postJSON<KasaJSgDSResponse>
                            (GlobalOmKasa.KasaCloudPath + this.token, r);

                    if (cpHttps[device.URL].Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (result.error_code)
                        {
                            case -20651:
                            {
                                if (!getToken()) { return false; }
                                continue;
                            }
                            case 0:
                            {
                                onConsole?.Invoke(String.Format(
                                    GlobalOmKasa.KasaExcUpdateDeviceOutput,
                                    device.ModelType,
                                    device.Name));

                                // Unlike getDevice, switches and dimmers take different handlers
                                // here: onUpdateSwitch for smartswitch and onUpdateDimmer for
                                // smartdimmer.
                                switch (device.ModelType)
                                {
                                    case KasaModelType.smartplug:
                                    {
                                        var rt = JsonConvert
                                            .DeserializeObject<KasaJSgOutlet>(result.result.responseData);

                                        onUpdatePlug(rt);
                                        break;
                                    }
                                    case KasaModelType.smartswitch:
                                    {
                                        var rt = JsonConvert
                                            .DeserializeObject<KasaJSgSwitch>(result.result.responseData);

                                        onUpdateSwitch(rt);
                                        break;
                                    }
                                    case KasaModelType.smartdimmer:
                                    {
                                        var rt = 
                                            JsonConvert.DeserializeObject<KasaJSgSwitch>
                                            (result.result.responseData);

                                        var sw = onUpdateDimmer(rt);

                                        onConsole?.Invoke(String.Format(
                                            GlobalOmKasa.KasaExcUpdateDeviceDimmer,
                                            device.ModelType,
                                            sw.isOn,
                                            sw.I));
                                        break;
                                    }
                                    case KasaModelType.smartlight:
                                    case KasaModelType.smartlightstrip:
                                    {
                                        var rt =
                                            JsonConvert.DeserializeObject<KasaJSgLight>
                                            (result.result.responseData);

                                        // onUpdateLight returns the light values, and all five are
                                        // logged.
                                        var l = onUpdateLight(rt);

                                        onConsole?.Invoke(string.Format(
                                            GlobalOmKasa.KasaExcUpdateDeviceLight, 
                                            device.ModelType,
                                            l.isOn,
                                            l.I,
                                            l.H,
                                            l.S,
                                            l.T));
                                        break;
                                    }
                                }
                                return true; // break loop
                            }
                            default:
                            {
                                onError?.Invoke(result.msg);
                                return false;
                            }
                        }
                    }
                    return false;
                }
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcGetDevice, E);
            }
            return false;
        }

        /// <summary>
        /// Sends one relay state for a plug. plug.isOn is set to the requested state before the
        /// request is sent, so the object shows that state even when the cloud later answers with
        /// an error.
        /// </summary>
        protected override void setOutlet(SOLNOTECKasaOutlet plug, bool state)
        {
            try 
            {
                onConsole?.Invoke(String.Format(
                    GlobalOmKasa.KasaExcSetOutlet,
                    plug.Name, plug.isOn, plug.Parent.isOnline));

                // offline
                if (!plug.Parent.isOnline)
                {
                    return;
                }

                plug.isOn = state;

                // For a parent with several plugs, jPlugId is KasaJPChildId + ID +
                // KasaJPChildIdEnd, so the request names that socket. For a single plug it is
                // empty and the request carries only the relay state.
                string jPlugId = (plug.Parent.hasMultiplePlugs) ?
                    GlobalOmKasa.KasaJPChildId + plug.ID 
                    + GlobalOmKasa.KasaJPChildIdEnd : string.Empty;

                // requestData is built by concatenation in this order: an opening brace, the
                // optional child id, the set-relay-state key, the state key, on or off, then
                // KasaCJBrace.
                var p = new KasaJSParams
                {
                    deviceId = plug.Parent.ID, 
                    requestData = "{" + jPlugId + GlobalOmKasa.KasaJPSetRelayState 
                        + GlobalOmKasa.KasaJPState + (state ? GlobalOmKasa.KasaJPOn : GlobalOmKasa.KasaJPOff) 
                        + GlobalOmKasa.KasaCJBrace
                };

                var r = new KasaJSpRequest
                {
                    method = GlobalOmKasa.KasaTypePassthrough,
                    @params = p
                };

                // Same loop as the other requests: -20651 refreshes the token and posts again, and
                // a failed refresh returns silently.
                while (true)
                {
                    var rt = 
                        cpHttps[plug.Parent.URL]
                        .postJSON<KasaJSgDSResponse>
                        (GlobalOmKasa.KasaCloudPath + this.token, r);

                    if (cpHttps[plug.Parent.URL].Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (rt.error_code)
                        {
                            case -20651:
                            {
                                if (!getToken()) { return; }
                                continue;
                            }
                            // This error code is reported and ends the command.
                            case -20002:
                            {
                                onError?.Invoke(rt.msg);
                                return;
                            }
                            case 0:
                            {
                                // If responseData does not parse as an outlet response, the
                                // exception goes to the catch below and onUpdate is not raised.
                                JsonConvert.DeserializeObject<KasaJSpOutletResponse>(rt.result.responseData);
                                onUpdate?.Invoke(plug);
                                return;
                            }
                            default:
                            {
                                onError?.Invoke(rt.msg);
                                return;
                            }
                        }
                    }
                    return;
                }
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcSetOutlet, E);
            }
        }

        /// <summary>
        /// Sends switch or dimmer parameters once, with no loop. After a token refresh the
        /// command is sent again; after a -20002 it is not.
        /// </summary>
        protected override void setSwitch(SOLNOTECKasaSwitch sw, string parameters)
        {                        
            try
            {
                onConsole?.Invoke(GlobalOmKasa.KasaExcSetSwitch
                    + sw.Parent.Name + GlobalOmKasa.KasaDelim 
                    + parameters);

                // If the parent is offline, nothing is sent and no event fires.
                if (!sw.Parent.isOnline) { return;}

                // The prefix depends on parameters. If they contain KasaJPBrightness the
                // brightness prefix is used, otherwise the device-state prefix, and KasaCJBrace
                // closes the JSON.
                string commandPrefix = parameters.Contains(GlobalOmKasa.KasaJPBrightness) ?
                    GlobalOmKasa.KasaCJBrightness : GlobalOmKasa.KasaCJDevState;
                var p = new KasaJSParams
                {
                    deviceId = sw.Parent.ID,
                    requestData = commandPrefix + parameters 
                        + GlobalOmKasa.KasaCJBrace
                };

                var r = new KasaJSpRequest
                {
                    method = GlobalOmKasa.KasaTypePassthrough,
                    @params = p
                };

                onConsole?.Invoke(GlobalOmKasa.KasaExcSetSwitchOut + sw.Parent.URL);

                var rt =
                    cpHttps[sw.Parent.URL]
                        .postJSON<KasaJSgDSResponse>
                        (GlobalOmKasa.KasaCloudPath + this.token, r);

                if (cpHttps[sw.Parent.URL].Response.StatusCode == HttpStatusCode.OK)
                {
                    switch (rt.error_code)
                    {
                        case -20651:
                        {
                            // The retry calls this method again with the same arguments, which
                            // rebuilds the request with the new token. A failed refresh ends
                            // without onError.
                            if (getToken()) { setSwitch(sw, parameters); }

                            break;
                        }
                        // Unlike setOutlet and setLight, -20002 here raises no onError.
                        case -20002:
                        { break; }
                        case 0:
                        {
                            // A responseData that fails to parse throws into the catch, so
                            // onUpdate is skipped.
                            JsonConvert.DeserializeObject<KasaJSpSwitchResponse>(rt.result.responseData);
                            onUpdate?.Invoke(sw);
                            break;
                        }
                        default:
                        {
                            onError?.Invoke(rt.msg);
                            break;
                        }
                    }
                }                
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcSetSwitch, E);
            }
        }

        /// <summary>
        /// Uses the bulb prefix for smartlight and the strip prefix for every other model type. On
        /// success, the state the device reports is copied back onto the light object.
        /// </summary>
        protected override void setLight(SOLNOTECKasaLight light, string parameters)
        {            
            try
            {
                onConsole?.Invoke(string.Format(
                    GlobalOmKasa.KasaExcSetLight, 
                    light.Parent.Name, light.isOn, 
                    light.Parent.ModelType));

                // offline
                if (!light.Parent.isOnline) 
                {
                    return;
                }                

                string commandPrefix = 
                    (light.Parent.ModelType == KasaModelType.smartlight) ?
                    GlobalOmKasa.KasaCJLselfLss : GlobalOmKasa.KasaCJLslStrip;

                var p = new KasaJSParams
                {
                    deviceId = light.Parent.ID,
                    requestData = commandPrefix + parameters
                        + GlobalOmKasa.KasaCJBrace
                };

                var r = new KasaJSpRequest
                {
                    method = GlobalOmKasa.KasaTypePassthrough,
                    @params = p
                };

                // Same token-refresh loop as the other requests, and any non-200 status returns
                // without an event.
                while (true)
                {
                    var rt =
                        cpHttps[light.Parent.URL]
                        .postJSON<KasaJSgDSResponse>
                        (GlobalOmKasa.KasaCloudPath + this.token, r);

                    if (cpHttps[light.Parent.URL].Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (rt.error_code)
                        {
                            case -20651:
                            {
                                if (!getToken()) { return; }

                                continue;
                            }
                            case -20002: { onError?.Invoke(rt.msg); return; }
                            case 0:
                            {
                                // Bulb replies carry on/off, brightness, hue, saturation and
                                // colour temperature, and each is cast to short. Strip replies
                                // give only on/off, so I, H, S and T keep their earlier values.
                                if (light.Parent.ModelType == KasaModelType.smartlight)
                                {
                                    var lightResult 
                                        = JsonConvert.DeserializeObject<KasaJSpLightResponse>(rt.result.responseData);

                                    // update
                                    light.isOn = 
                                        lightResult.smartlifeiotsmartbulblightingservice.transition_light_state.on_off == 1;
                                    light.I = 
                                        (short)lightResult.smartlifeiotsmartbulblightingservice.transition_light_state.brightness;
                                    light.H = 
                                        (short)lightResult.smartlifeiotsmartbulblightingservice.transition_light_state.hue;
                                    light.S = 
                                        (short)lightResult.smartlifeiotsmartbulblightingservice.transition_light_state.saturation;
                                    light.T = 
                                        (short)lightResult.smartlifeiotsmartbulblightingservice.transition_light_state.color_temp;
                                }
                                else
                                {
                                    var lightResult 
                                        = JsonConvert.DeserializeObject<KasaJSpLightStripResponse>(rt.result.responseData);

                                    // update
                                    light.isOn =
                                        lightResult.sils.set_light_state.on_off == 1;
                                }
                                
                                onConsole?.Invoke(string.Format(
                                    GlobalOmKasa.KasaExcLightOut,
                                    light.isOn,
                                    light.I,
                                    light.H,
                                    light.S,
                                    light.T));

                                // onUpdate is raised only after an error_code of 0 and a
                                // successful parse.
                                onUpdate?.Invoke(light);
                                return;
                            }
                            default:
                            {
                                onError?.Invoke(rt.msg);
                                return;
                            }
                        }
                    }
                    return;
                }
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcSetLight, E);
            }
        }

    }
}
