/*
 * Talks to the Kasa cloud service over HTTP. Link stores the credentials and logs in through
 * getToken, which supplies a token and a regional base URL. It then lists the account's devices
 * with getDevices, reads each online device once with getDevice, and can start a poll timer that
 * runs updateDevice for every device. Each device read or command is a passthrough request holding
 * the device ID and an inner JSON command string, posted to the device's app server with the token
 * in the query string. getToken must run before getDevices, and getDevices before any device call,
 * because getDevices creates the per-server clients. Whenever a reply carries error code -20651,
 * the method calls getToken and resends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft;


namespace SOLNOTEC.Device
{
    public class SOLNOTECKasaCloud : SOLNOTECKasa
    {
        private string Username;
        private string Password;         
        /// <summary>
        /// Set by getToken on error code 0 and appended as ?token= to every device request. A later
        /// getToken replaces it, so a retry loop sends the new value on its next pass.
        /// </summary>
        private string token;
        /// <summary>
        /// Base URL for listing devices, chosen by getToken from the login's country code.
        /// getDevices reads it when it builds its own client.
        /// </summary>
        private string url;
        /// <summary>
        /// This client pair is used only for the login post and is linked in Link to KASATEST_URL.
        /// </summary>
        private HttpClient httpClient = new HttpClient();
        private SOLNOTECHttp solnotecHttp = new SOLNOTECHttp(); 
        private SOLNOTECTimer updateTimer;
        /// <summary>
        /// Holds one HttpClient and one SOLNOTECHttp per device appServerUrl, created together in
        /// getDevices and looked up by URL in every device call. Devices on the same server share
        /// one pair.
        /// </summary>
        private Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
        private Dictionary<string, SOLNOTECHttp> https = new Dictionary<string, SOLNOTECHttp>();
        private bool devicesLoaded;

        #region constructor
        public SOLNOTECKasaCloud()
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns false if linking the login client fails, if getToken or getDevices fails, or if
        /// anything throws. onEnd is raised only on the successful path. A false from getDevice for
        /// one device stops neither the other devices nor changes the result.
        /// </summary>
        public override Boolean Link(string username, string password, int pollSeconds = 0)
        {
            try
            {
                Username = username;
                Password = password;
                PollTime = pollSeconds;
                devicesLoaded = false;
                onConsole?.Invoke($"Link: {Username} - ****)");

                onBegin?.Invoke();

                // The login client's console output is forwarded only in testing mode. Its
                // exceptions are always forwarded, and invalid connection or invalid URI reports
                // are always forwarded as an invalid login.
                if (isTesting)
                    solnotecHttp.onConsole += onConsole;
                solnotecHttp.onException += onException;
                solnotecHttp.onInvalidConnection += onInvalidLogin;
                solnotecHttp.onInvalidUri += onInvalidLogin;
                if (!solnotecHttp.Link(httpClient, KASATEST_URL, 180, "application/json"))
                    return false;
                solnotecHttp.AddDefaultHeader("User-Agent", "Dart/2.8 (dart:io)");

                // The order matters: getDevices needs the token and the regional url that getToken
                // sets.
                if (!getToken()) return false;

                if (!getDevices()) return false;

                // Reads the first state of each device. An offline device returns false at once
                // and is passed over.
                foreach (SOLNOTECKasaDevice device in Devices)
                    getDevice(device);

                // A PollTime of 0 leaves polling off. Otherwise a SOLNOTECTimer is created with
                // PollTime, and its timeout runs updatePolltimerFeedback.
                if (PollTime != 0)
                {
                    updateTimer = new SOLNOTECTimer(PollTime, true);
                    updateTimer.onTimedout += updatePolltimerFeedback;
                }

                onEnd?.Invoke();

                return true;

            }
            catch (Exception ex)
            {
                onException?.Invoke("Link", ex);
            }

            return false;
        }

        /// <summary>
        /// Disposes the login client pair, the poll timer and every per-server pair, then empties
        /// both dictionaries before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"kasaCloud: dispose");

            solnotecHttp?.Dispose();
            httpClient?.Dispose();
            updateTimer?.Dispose();

            foreach (KeyValuePair<string, SOLNOTECHttp> https in https)
                https.Value?.Dispose();
            foreach (KeyValuePair<string, HttpClient> clients in clients)
                clients.Value?.Dispose();


            https.Clear();
            clients.Clear();
            base.Dispose();
        }

        #endregion

        #region protected

        /// <summary>
        /// Posts the credentials to the login client's base URL and returns true only for HTTP OK
        /// with error_code 0. Error code -20601 and HTTP NotFound raise onInvalidLogin. Any other
        /// error code passes msg to onError, and any other HTTP status returns false without an
        /// event.
        /// </summary>
        protected override bool getToken()
        {
            try
            {
                onConsole?.Invoke("getToken");
                KasaJSgToken para = new KasaJSgToken(Username, Password);
                KasaJSgTokenResp result = solnotecHttp.postJSON<KasaJSgTokenResp>("", para);
                var response = solnotecHttp.Response.StatusCode;

                switch (response)
                {
                    case HttpStatusCode.OK:
                        switch (result.error_code)
                        {
                            case 0:
                                token = result.result.token;
                                // A country code of "US" keeps KASATEST_URL. Any other code, for
                                // example "GB", builds an https host name that starts with
                                // "GB-wap".
                                if (result.result.countryCode == "US")
                                    url = KASATEST_URL;
                                else
                                    url = "https://" + result.result.countryCode + "-wap.tplinkcloud.com";
                                return true;
                            case -20601:
                                onInvalidLogin?.Invoke();
                                return false;
                            default:
                                onError?.Invoke(result.msg);
                                return false;
                        }

                    case HttpStatusCode.NotFound:
                        onInvalidLogin?.Invoke();
                        return false;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("getToken", ex);
            }

            return false;
        }

        /// <summary>
        /// Lists devices through a client created here for the regional url, so it uses the url
        /// from the latest getToken. Each listed entry becomes a SOLNOTECKasaDevice appended to
        /// Devices, and its appServerUrl gets a client pair if it has none yet. A null result or a
        /// non-OK status returns false.
        /// </summary>
        protected override bool getDevices()
        {
            try
            {
                onConsole?.Invoke("getDevices");

                HttpClient localclient = new HttpClient();
                SOLNOTECHttp localhttp = new SOLNOTECHttp();
                if (isTesting) localhttp.onConsole += onConsole;
                localhttp.Link(localclient, url, 180, "application/json");
                localhttp.AddDefaultHeader("User-Agent", "Dart/2.8 (dart:io)");

                // The loop only repeats to resend after a token refresh; every other outcome
                // returns.
                while (true)
                {
                    KasaJSgDevices devices = new KasaJSgDevices();
                    KasaJSpDevices devicePayload = new KasaJSpDevices();

                    // The request is sent through localhttp, and the status below is read from
                    // that same client's response.
                    devices = localhttp.postJSON<KasaJSgDevices>($"?token={token}", devicePayload);

                    if (devices != null && localhttp.Response.StatusCode == HttpStatusCode.OK)
                    {


                        switch (devices.error_code)
                        {
                            case -20651:
                                if (!getToken())
                                    return false;
                                continue;
                            case 0:
                                foreach (KasaJSDevice device in devices.result.deviceList)
                                {
                                    // ModelType starts as unknown and changes only when KasaModels
                                    // finds the lowercased deviceModel. The MAC loses its dashes,
                                    // so AA-BB-CC-DD-EE-FF becomes AABBCCDDEEFF. isOnline is true
                                    // only for status 1.
                                    var dev = new SOLNOTECKasaDevice
                                    {
                                        ID = device.deviceId,
                                        Name = device.alias,
                                        MAC = device.deviceMac.Replace("-", string.Empty),
                                        ModelType = KasaModelType.unknown,
                                        URL = device.appServerUrl,
                                        Manufacturer = "TpLink",
                                        isOnline = device.status == 1,
                                    };
                       
                       
                                    var model = KasaModels.getModel(device.deviceModel.ToLower());
                                    if (model != null)
                                        dev.ModelType = model.Model;

                                    // A client pair is registered the first time a server URL
                                    // appears, and later devices on that server reuse it.
                                    // Exceptions from these clients are always forwarded; console
                                    // output is forwarded only in testing mode.
                                    if (!clients.ContainsKey(dev.URL))
                                    {
                                        var client = new HttpClient();
                                        clients.Add(dev.URL, client);
                                        var http = new SOLNOTECHttp();
                                        https.Add(dev.URL, http);


                                        http.Link(client, dev.URL, 180, "application/json");
                                        http.AddDefaultHeader("User-Agent", "Dart/2.8 (dart:io)");
                                        if (isTesting)
                                            http.onConsole += onConsole;
                                        http.onException += onException;

                                    }

                                    Devices.Add(dev);

                                    onConsole?.Invoke($"getDevices: {dev.Name} - {device.deviceModel} - {dev.ModelType}");
                                }
                                return true;

                            default:
                                onError?.Invoke(devices.msg);
                                return false;
                        }
                    }
                    return false;

                }



            }
            catch (Exception ex)
            {
                onException?.Invoke("getDevices", ex);
            }
            return false;
        }

        /// <summary>
        /// Sends get_sysinfo as a passthrough to an online device and hands the decoded
        /// responseData to the populate method for its ModelType. Returns false for an offline
        /// device, a non-OK status, or any non-zero error code other than -20651. A model outside
        /// the switch, including unknown, still returns true with nothing populated.
        /// </summary>
        protected override bool getDevice(SOLNOTECKasaDevice device)
        {
            try
            {
                onConsole?.Invoke("getDevice: " + device.Name + "-" + device.isOnline);

                if (!device.isOnline)
                    return false;

                KasaJSParams payload = new KasaJSParams();
                payload.deviceId = device.ID;
                payload.requestData = "{\"system\":{\"get_sysinfo\":{}}}";

                KasaJSpRequest request = new KasaJSpRequest
                {
                    method = "passthrough",
                    @params = payload
                };

                // Indexing throws if getDevices never registered the device's URL, and the catch
                // reports that through onException.
                var localhttp = https[device.URL];


                // Retries only on -20651 after a successful token refresh; a non-OK status on the
                // device client's response returns false.
                while (true)
                {
                    var response = localhttp.postJSON<KasaJSgDSResponse>($"?token={token}", request);


                    if (localhttp.Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (response.error_code)
                        {
                            case -20651:
                                if (!getToken())
                                    return false;
                                continue;
                            case 0:
                                // Switches and dimmers share PopulteSwitches, which also gets the
                                // model type; bulbs and strips share PopulateLights.
                                switch (device.ModelType)
                                {
                                    case KasaModelType.smartplug:
                                        var o = JsonConvert.DeserializeObject<KasaJSgOutlet>(response.result.responseData);
                                        PopulateOutlets(o);
                                        break;
                                    case KasaModelType.smartswitch:
                                    case KasaModelType.smartdimmer:
                                        var s = JsonConvert.DeserializeObject<KasaJSgSwitch>(response.result.responseData);
                                        PopulteSwitches(s, device.ModelType);
                                        break;
                                    case KasaModelType.smartlight:
                                    case KasaModelType.smartlightstrip:
                                        var l = JsonConvert.DeserializeObject<KasaJSgLight>(response.result.responseData);
                                        PopulateLights(l);
                                        break;
                                }
                                return true;


                            default:
                                onError?.Invoke(response.msg);
                                return false;
                        }
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("getDevice", ex);
            }
            return false;
        }

        /// <summary>
        /// Uses the same request and retry rules as getDevice, but the decoded sysinfo goes to the
        /// Update methods so existing objects are refreshed. The poll timer calls it for every
        /// device.
        /// </summary>
        protected override bool updateDevice(SOLNOTECKasaDevice device)
        {
            try
            {
                onConsole?.Invoke("updateDevice: " + device.Name + "-" + device.isOnline);
                if (!device.isOnline)
                    return false;


                KasaJSParams payload = new KasaJSParams();
                payload.deviceId = device.ID;
                payload.requestData = "{\"system\":{\"get_sysinfo\":{}}}";

                KasaJSpRequest request = new KasaJSpRequest
                {
                    method = "passthrough",
                    @params = payload
                };


                while (true)
                {


                    // The dictionary is indexed again for each send and each status read, so both
                    // use the same per-server client.
                    var response = https[device.URL].postJSON<KasaJSgDSResponse>($"?token={token}", request);

                    if (https[device.URL].Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (response.error_code)
                        {
                            case -20651:
                                if (!getToken())
                                    return false;
                                continue;

                            case 0:
                                onConsole?.Invoke($"updateDevice: Model {device.ModelType} - {device.Name}");
                                switch (device.ModelType)
                                {
                                    case KasaModelType.smartplug:
                                        var o = JsonConvert.DeserializeObject<KasaJSgOutlet>(response.result.responseData);
                                        UpdateOutlets(o);
                                        break;

                                    // A plain switch goes through PopulteSwitches without a model
                                    // type. A dimmer goes through UpdateSwitches, and the switch
                                    // it returns is logged.
                                    case KasaModelType.smartswitch:
                                        var s = JsonConvert.DeserializeObject<KasaJSgSwitch>(response.result.responseData);
                                        PopulteSwitches(s);
                                        break;
                                    case KasaModelType.smartdimmer:
                                        var sd = JsonConvert.DeserializeObject<KasaJSgSwitch>(response.result.responseData);
                                        SOLNOTECKasaSwitch swd = UpdateSwitches(sd);
                                        onConsole?.Invoke($"updateDevice: Model {device.ModelType} - {swd.isOn} - {swd.I}");
                                        break;

                                    case KasaModelType.smartlight:
                                    case KasaModelType.smartlightstrip:
                                        var l = JsonConvert.DeserializeObject<KasaJSgLight>(response.result.responseData);
                                        SOLNOTECKasaLight sl = UpdateLights(l);
                                        onConsole?.Invoke($"updateDevice: Model {device.ModelType} - {sl.isOn} - {sl.I}-{sl.H}-{sl.S}-{sl.T}");
                                        break;

                                }
                                return true;


                            default:
                                onError?.Invoke(response.msg);
                                return false;
                        }
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("getDevice", ex);
            }
            return false;
        }

        /// <summary>
        /// Sets plug.isOn to the requested state before sending, so the local state changes even
        /// when the request fails. onUpdate is raised only on error code 0. If the parent is
        /// offline, the method returns and changes nothing.
        /// </summary>
        protected override void setOutlet(SOLNOTECKasaOutlet plug, bool state)
        {
            try
            {
                onConsole?.Invoke($"setplug: {plug.Name}-{plug.isOn} - {plug.Parent.isOnline}");
                if (!plug.Parent.isOnline)
                    return;

                plug.isOn = state;

                // A multi-plug device needs the child number. For ID 2 and state true, the inner
                // command is {"system":{"set_relay_state":{"child_num":2,"state":1}}}; a single
                // plug leaves child_num out.
                string s = plug.Parent.hasMultiplePlugs ? "\"child_num\":" + plug.ID + "," : String.Empty;

                KasaJSParams payload = new KasaJSParams
                {
                    deviceId = plug.Parent.ID,
                    requestData = "{\"system\":{\"set_relay_state\":{" + s + "\"state\":" + (state ? 1 : 0) + "}}}"
                };



                KasaJSpRequest request = new KasaJSpRequest
                {
                    method = "passthrough",
                    @params = payload
                };

                // Looked up by the outlet's own URL, which must match a server registered in
                // getDevices.
                var localhttp = https[plug.URL];


                while (true)
                {
                    var response = localhttp.postJSON<KasaJSgDSResponse>($"?token={token}", request);


                    if (localhttp.Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (response.error_code)
                        {
                            case -20651:
                                if (!getToken())
                                    return;
                                continue;
                            // -20002 is reported as an error and ends the command.
                            case -20002:
                                onError?.Invoke(response.msg);
                                return;
                            case 0:
                                // The decoded reply is not used further. onUpdate reports the plug
                                // with the state that was set before the send.
                                var responseObject = JsonConvert.DeserializeObject<KasaJSpOutletResponse>(response.result.responseData); ;
                                onUpdate?.Invoke(plug);
                                return;


                            default:
                                onError?.Invoke(response.msg);
                                return;
                        }
                    }
                    return;




                }





            }
            catch (Exception ex)
            {
                onException?.Invoke($"setPlug", ex);
            }
        }

        /// <summary>
        /// parameters is inserted as the inner body of the JSON object without escaping, so it must
        /// already be valid JSON members. After a successful token refresh the command is sent
        /// again.
        /// </summary>
        protected override void setSwitch(SOLNOTECKasaSwitch sw, string parameters)
        {

            try
            {
                onConsole?.Invoke($"setSwitch: {sw.Parent.Name}-{parameters}");
                if (!sw.Parent.isOnline)
                    return;

                // Any parameters that mention brightness go to the dimmer module. For
                // "brightness":40 the inner command is
                // {"smartlife.iot.dimmer":{"set_dimmer_transition":{"brightness":40}}}; any other
                // parameters use the system module's set_relay_state.
                string module = parameters.Contains("brightness") ? "smartlife.iot.dimmer" : "system";
                string command = parameters.Contains("brightness") ? "set_dimmer_transition" : "set_relay_state";

                KasaJSParams payload = new KasaJSParams
                {
                    deviceId = sw.Parent.ID,
                    requestData = $@"{{""{module}"":{{""{command}"":{{{parameters}}}}}}}"
                };


                KasaJSpRequest request = new KasaJSpRequest
                {
                    method = "passthrough",
                    @params = payload
                };



                onConsole?.Invoke($"setSwitch: - {sw.URL}");
                var localhttp = https[sw.URL];

                // Sent once. The resend after a token refresh is a recursive call, and -20002 ends
                // without onError. A non-OK status also returns without any event.
                var response = localhttp.postJSON<KasaJSgDSResponse>($"?token={token}", request);


                if (localhttp.Response.StatusCode == HttpStatusCode.OK)
                {
                    switch (response.error_code)
                    {
                        case -20651:
                            if (getToken())
                                setSwitch(sw, parameters);
                            break;

                        case -20002:
                            break;
                        case 0:
                            var responseObject = JsonConvert.DeserializeObject<KasaJSpSwitchResponse>(response.result.responseData); ;
                            onUpdate?.Invoke(sw);
                            break;


                        default:
                            onError?.Invoke(response.msg);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"setswitch", ex);
            }

        }

        protected override void setLight(SOLNOTECKasaLight light, string parameters)
        {
            try
            {
                onConsole?.Invoke($"setlight: {light.Parent.Name}-{light.isOn} - {light.Parent.ModelType}");
                if (!light.Parent.isOnline)
                    return;

                // A bulb (smartlight) uses transition_light_state on the bulb lighting service.
                // Every other model uses set_light_state on the light strip module.
                string module = light.Parent.ModelType == KasaModelType.smartlight ? "smartlife.iot.smartbulb.lightingservice" : "smartlife.iot.lightStrip";
                string command = light.Parent.ModelType == KasaModelType.smartlight ? "transition_light_state" : "set_light_state";



                KasaJSParams payload = new KasaJSParams
                {
                    deviceId = light.Parent.ID,
                    requestData = $@"{{""{module}"":{{""{command}"":{{{parameters}}}}}}}"
                };



                KasaJSpRequest request = new KasaJSpRequest
                {
                    method = "passthrough",
                    @params = payload
                };

                var localhttp = https[light.URL];


                while (true)
                {
                    var response = localhttp.postJSON<KasaJSgDSResponse>($"?token={token}", request);

                    if (localhttp.Response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (response.error_code)
                        {
                            case -20651:
                                if (!getToken())
                                    return;
                                continue;
                            case -20002:
                                onError?.Invoke(response.msg);
                                return;
                            case 0:

                                // The bulb reply carries the full state, so on/off, brightness,
                                // hue, saturation and colour temperature are copied back, each
                                // cast to short. The strip reply updates only isOn, and the other
                                // fields keep their values.
                                if (light.Parent.ModelType == KasaModelType.smartlight)
                                {
                                    var resp = JsonConvert.DeserializeObject<KasaJSpLightResponse>(response.result.responseData);
                                    light.isOn = resp.smartlifeiotsmartbulblightingservice.transition_light_state.on_off == 1;
                                    light.I = (short)resp.smartlifeiotsmartbulblightingservice.transition_light_state.brightness;
                                    light.H = (short)resp.smartlifeiotsmartbulblightingservice.transition_light_state.hue;
                                    light.S = (short)resp.smartlifeiotsmartbulblightingservice.transition_light_state.saturation;
                                    light.T = (short)resp.smartlifeiotsmartbulblightingservice.transition_light_state.color_temp;
                                }
                                else
                                {
                                    var resp = JsonConvert.DeserializeObject<KasaJSpLightStripResponse>(response.result.responseData);
                                    light.isOn = resp.sils.set_light_state.on_off == 1;
                                }

                                onConsole?.Invoke($"setlight - LED: {light.isOn} - {light.I} - {light.H} - {light.S} - {light.T} ");
                                onUpdate?.Invoke(light);

                                return;


                            default:
                                onError?.Invoke(response.msg);
                                return;
                        }
                    }
                    return;
                }





            }
            catch (Exception ex)
            {
                onException?.Invoke($"setLED", ex);
            }
        }

        /// <summary>
        /// Poll timer handler. It refreshes the devices one after another, and each refresh has its
        /// own token-retry loop.
        /// </summary>
        private void updatePolltimerFeedback()
        {
            foreach (SOLNOTECKasaDevice device in Devices)
                updateDevice(device);
        }

        #endregion
    }
}
