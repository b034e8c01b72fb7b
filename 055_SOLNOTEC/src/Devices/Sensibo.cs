/*
 * Polls and controls one air-conditioner pod through the Sensibo cloud REST API, keeps its latest
 * state in public properties and reports changes through Action callbacks. Link stores the API key
 * and pod id and wires the callbacks into the SOLNOTECHttp client. It then reads capabilities,
 * state and Climate React status once, and if seconds is non-zero it starts a repeating
 * System.Timers.Timer that repeats those two reads. The setDevice* methods send one request per
 * property and copy the returned state back into the same properties. Each request's outcome is
 * read from _restClient.Response.StatusCode right after the call, not from the parsed object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Timers;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    public class Sensibo
    {
        #region Properties
        public System.Action<string> onConsole;

        public System.Action<string, Exception> onException;

        public System.Action onBegin;

        public System.Action onUpdate;

        public System.Action onEnd;

        public System.Action onAPIInvalid;

        public System.Action onDeviceInvalid;

        public System.Action<string> onErrorEncountered;

        /// <summary>
        /// Filled only by the first getDevice call from Link, in the fixed order auto, heat, cool,
        /// dry, fan, with just the modes that remoteCapabilities lists; for example, a pod offering
        /// cool and fan yields [cool, fan].
        /// </summary>
        public List<string> Modes { get; set; } = new List<string>();

        /// <summary>
        /// Created once with the instance and handed to _restClient in Link; Unlink disposes it,
        /// and Link does not create a new one.
        /// </summary>
        private HttpClient _client { get; set; } = new HttpClient();

        private SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();

        private string _api { get; set; }

        private string _device { get; set; }

        /// <summary>
        /// Exists only when Link was given a non-zero seconds value; its Elapsed handler runs on a
        /// thread-pool thread, so the properties can change while other code reads them.
        /// </summary>
        private Timer _timer { get; set; }

        private ushort _seconds { get; set; }

        /// <summary>
        /// Raw temperatureUnit from the last successful getDevice; the value "F" makes getDevice
        /// convert TempCurrent.
        /// </summary>
        public string TempUnit { get; set; }

        private JsonSerializerSettings _settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public bool isOn { get; set; }

        public string Mode { get; set; }

        public int TempTarget { get; set; }

        public double TempCurrent { get; set; }

        public double HumCurrent { get; set; }

        public string fanLevel { get; set; }

        public string Swing { get; set; }

        /// <summary>
        /// Written by getDevice only when hasSmart is true, and always by getDeviceClimateReact and
        /// setDeviceClimateReact on success.
        /// </summary>
        public bool isSmart { get; set; }

        /// <summary>
        /// True when the last device record carried a smartMode object.
        /// </summary>
        public bool hasSmart { get; set; }

        public string Name { get; set; }

        public string Model { get; set; }

        /// <summary>
        /// The cloud address Link uses; the extension's cloudUrl setting changes it, and it
        /// defaults to the vendor's host.
        /// </summary>
        public string Url { get; set; } = "https://home.sensibo.com";
        #endregion

        #region Constructors
        public Sensibo()
        {
        }
        #endregion

        #region Public Communication Methods
        /// <summary>
        /// Returns true only when both ids are non-empty, the REST client links, and both initial
        /// reads succeed; each failure returns false after its own callback, and onEnd is raised
        /// only on success. onBegin fires after the REST client links and before the first read.
        /// </summary>
        public bool Link(string api, string device, ushort seconds = 0)
        {
            _api = api;
            _device = device;
            _seconds = seconds;

            // The key is printed as **** whenever it is non-empty.
            onConsole?.Invoke(String.Format("Link A:{0} D:{1} S:{2}", string.IsNullOrEmpty(api) ? api : "****", device, seconds));

            try
            {
                // Validate Api
                if (string.IsNullOrEmpty(_api))
                {
                    onAPIInvalid?.Invoke();
                    return false;
                }

                // Validate Device
                if (string.IsNullOrEmpty(_device))
                {
                    onDeviceInvalid?.Invoke();
                    return false;
                }

                //Initialize REST Client
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;
                // Connection and URI failures in the REST client both surface as onDeviceInvalid.
                _restClient.onInvalidConnection += onDeviceInvalid;
                _restClient.onInvalidUri += onDeviceInvalid;

                // Url is read at this point, so changing it after Link does not change the address
                // already given to the REST client.
                if (!_restClient.Link(_client, Url, 180, "application/json"))
                    return false;

                onBegin?.Invoke();

                //Get device Capability and Status
                if (!getDevice(true))
                    return false;

                //Get Climate React Status
                if (!getDeviceClimateReact())
                    return false;

                // Start Checker
                if (_seconds != 0)
                {
                    onConsole?.Invoke(String.Format("Seconds:{0}", _seconds));

                    _timer = new Timer(_seconds * 1000);
                    _timer.Elapsed += new ElapsedEventHandler(handleChecker);
                    _timer.AutoReset = true;
                    _timer.Start();
                }
                    
                onEnd?.Invoke();

                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo Link", ex);
            }

            return false;
        }

        /// <summary>
        /// Runs one poll synchronously on the caller's thread through the same handler as the
        /// timer, so it works even when Link started no timer.
        /// </summary>
        public void Sync()
        {
            onConsole?.Invoke("Sync");

            handleChecker(null, null);
        }

        /// <summary>
        /// Logs free and total RAM, then repeats the two reads and stops at the first failed one,
        /// whose own callback has already reported it. getDevice already raises onUpdate, so a
        /// fully successful poll raises it twice, the second time after isSmart is refreshed.
        /// </summary>
        private void handleChecker(object sender, ElapsedEventArgs args)
        {
            try
            {
                uint ram = CrestronEnvironment.SystemInfo.RamFree;
                uint totalRam = CrestronEnvironment.SystemInfo.TotalRamSize;
                onConsole?.Invoke(String.Format("handleChecker RM:{0} TM:{1}", ram,totalRam));

                //Get device Capability and Status
                if (!getDevice(false))
                    return;

                //Get Climate React Status
                if (!getDeviceClimateReact())
                    return;

                onUpdate?.Invoke();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo handleChecker", ex);
            }
        }

        /// <summary>
        /// Stopping the timer first prevents new polls from starting; both HTTP clients belong to
        /// this instance.
        /// </summary>
        public void Unlink()
        {
            onConsole?.Invoke("Unlink");

            _timer?.Stop();
            _restClient?.Dispose();
            _client?.Dispose();
        }
        #endregion

        #region API Methods


        /// <summary>
        /// Requests every pod of the account with all fields; only exceptions are reported.
        /// </summary>
        private void getAllDevices()
        {
            try
            {
                onConsole?.Invoke("getAllDevices");

                //Make API Call
                var res = _restClient.getJSON<SensiboJSONGetAll>("/api/v2/users/me/pods?fields=*&apiKey=" + _api,3);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getAllDevices", ex);
            }
        }


        /// <summary>
        /// Reads the whole pod record. On 200 it copies AC state, measurements, names and Climate
        /// React presence into the properties and raises onUpdate. A 403 raises onAPIInvalid, a 404
        /// raises onDeviceInvalid, and any other status raises onErrorEncountered; these cases, and
        /// any exception, return false.
        /// </summary>
        private bool getDevice(bool firstime = false)
        {
            try
            {
                onConsole?.Invoke(String.Format("getDevice {0}", firstime));

                //Make API Call
                var res = _restClient.getJSON<SensiboJSONGetDevice>("/api/v2/pods/" + _device + "?fields=*&apiKey=" + _api,3);

                //Check API Result
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // The null checks stop at result; with a null body TempUnit becomes null,
                        // then the direct uses of res below throw, and the catch reports it and
                        // returns false.
                        TempUnit = res?.result.temperatureUnit;

                        if (firstime && res?.result.remoteCapabilities != null)
                        {
                            if (res?.result.remoteCapabilities.modes.ContainsKey("auto") == true)
                                Modes.Add("auto");
                            if (res?.result.remoteCapabilities.modes.ContainsKey("heat") == true)
                                Modes.Add("heat");
                            if (res?.result.remoteCapabilities.modes.ContainsKey("cool") == true)
                                Modes.Add("cool");
                            if (res?.result.remoteCapabilities.modes.ContainsKey("dry") == true)
                                Modes.Add("dry");
                            if (res?.result.remoteCapabilities.modes.ContainsKey("fan") == true)
                                Modes.Add("fan");
                        }

                        isOn = res.result.acState.on;

                        Mode = res.result.acState.mode;

                        TempTarget = res.result.acState.targetTemperature;

                        fanLevel = res.result.acState.fanLevel;

                        Swing = res.result.acState.swing;
                        
                        TempCurrent = res.result.measurements.temperature;
                        // The measurement is treated as Celsius and converted, for example 25
                        // becomes 25*9/5+32 = 77.
                        if (TempUnit == "F")
                            TempCurrent = (TempCurrent * 9) / 5 + 32;

                        HumCurrent = res.result.measurements.humidity;

                        Name = res.result.room.name;

                        // Model is filled from the location name of the record.
                        Model = res.result.location.name;

                        hasSmart = res.result.smartMode != null;

                        // With no smartMode in the record, isSmart keeps its previous value.
                        if(hasSmart)
                            isSmart = res.result.smartMode.enabled;

                        onUpdate?.Invoke();

                        return true;

                    case HttpStatusCode.Forbidden:
                        onAPIInvalid?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        onDeviceInvalid?.Invoke();
                        break;

                    default:
                        onErrorEncountered?.Invoke(String.Format("Sesibo getDevice {0}", _restClient.Response.StatusCode));
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDevice", ex);
            }

            return false;
        }

        /// <summary>
        /// Requests the acStates list limited to one entry and copies entry 0 into the five AC
        /// properties; an empty list throws at result[0], which the catch reports through
        /// onException.
        /// </summary>
        private bool getDeviceACState()
        {
            try
            {
                onConsole?.Invoke("getDeviceACState");

                //Make API Call
                var res = _restClient.getJSON<SensiboJSONgetCurrent>(
                    "/api/v2/pods/" + _device + "/acStates?limit=1&apiKey=" + _api,3);

                //Check API Result
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        isOn = res.result[0].acState.on;

                        Mode = res.result[0].acState.mode;

                        TempTarget = res.result[0].acState.targetTemperature;

                        fanLevel = res.result[0].acState.fanLevel;

                        Swing = res.result[0].acState.swing;
                        onUpdate?.Invoke();

                        return true;

                    default:
                        onErrorEncountered?.Invoke(String.Format("Sesibo getACDevice {0}", _restClient.Response.StatusCode));
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDeviceACState", ex);
            }

            return false;
        }

        /// <summary>
        /// Requests the pod's historical measurements; only exceptions are reported.
        /// </summary>
        private void getHistoricalMeasurements()
        {
            try
            {
                onConsole?.Invoke("getHistoricalMeasurements");

                //Make API Call
                var res = _restClient.getJSON<SensiboJSONgetCurrent>(
                    "/api/v2/pods/" + _device + "/historicalMeasurements?apiKey=" + _api,3);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDeviceACState", ex);
            }
        }

        /// <summary>
        /// Reads the smartmode endpoint and on 200 copies enabled into isSmart without raising
        /// onUpdate; any other status reports onErrorEncountered and returns false, which ends Link
        /// or the current poll.
        /// </summary>
        private bool getDeviceClimateReact()
        {
            try
            {
                onConsole?.Invoke("getDeviceClimateReact");

                //Make API Call
                var res = _restClient.getJSON<SensiboJSONgetClimateReactState>(
                    "/api/v2/pods/" + _device + "/smartmode?apiKey=" + _api,3);

                //Check API Result
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        isSmart = res.result.enabled;

                        return true;

                    default:
                        onErrorEncountered?.Invoke(String.Format("Sesibo getDeviceClimateReact {0}", _restClient.Response.StatusCode));
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDeviceClimateReact", ex);
            }

            return false;
        }

        /// <summary>
        /// Each setter sends one PATCH with the property name in the path and discards
        /// patchDevice's result, so failures show only through the callbacks, and a 400 through
        /// none.
        /// </summary>
        public void setDeviceState(bool state)
        {
            patchDevice("on", new SensiboJSONpatchDeviceBool { newValue = state });
        }

        public void setDeviceMode(string mode)
        {
            patchDevice("mode", new SensiboJSONpatchDeviceString { newValue = mode });
        }

        public void setDeviceFan(string fan)
        {
            patchDevice("fanLevel", new SensiboJSONpatchDeviceString { newValue = fan });
        }

        public void setDeviceTargetTemp(int temp)
        {
            patchDevice("targetTemperature", new SensiboJSONpatchDeviceInteger { newValue = temp });
        }

        public void setDeviceSwing(string swing)
        {
            patchDevice("swing", new SensiboJSONpatchDeviceString { newValue = swing });
        }

        /// <summary>
        /// Sends the newValue payload to acStates/{property}. On 200 with status "success", the
        /// returned acState replaces all five AC properties and onUpdate fires. A 200 with any
        /// other status returns false silently, as does a 400; other codes raise
        /// onErrorEncountered.
        /// </summary>
        private bool patchDevice(string property, object payload)
        {
            onConsole?.Invoke(String.Format("patchDevice {0}:{1}", property, payload));

            try
            {
                //Make API Call
                var res = _restClient.patchJSON<SensiboJSONpatchResponse>(
                    "/api/v2/pods/" + _device + "/acStates/" + property + "?apiKey=" + _api,      payload,3);

                //Check API Result
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        if (res.status != "success")
                            return false;

                        isOn = res.result.acState.on;

                        Mode = res.result.acState.mode;

                        TempTarget = res.result.acState.targetTemperature;

                        fanLevel = res.result.acState.fanLevel;

                        Swing = res.result.acState.swing;

                        onUpdate?.Invoke();

                        return true;

                    case HttpStatusCode.BadRequest:
                        return false;

                    default:
                        onErrorEncountered?.Invoke(String.Format("Sesibo patchDevice {0}", _restClient.Response.StatusCode));
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo patchDevice", ex);
            }

            return false;
        }

        /// <summary>
        /// PUTs the enabled flag to smartmode; only a 200 whose status is "success" updates isSmart
        /// from the response, raises onUpdate and returns true.
        /// </summary>
        public bool setDeviceClimateReact(bool state)
        {
            onConsole?.Invoke(String.Format("setClimateReact {0}", state));

            SensiboJSONsetClimateReactState payload = new SensiboJSONsetClimateReactState { enabled = state };

            try
            {
                //Make API Call
                var res = _restClient.putJSON<SensiboJSONgetClimateReactState>(
                    "/api/v2/pods/" + _device + "/smartmode?apiKey=" + _api,        payload,3);

                //Check API Result
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        if (res.status != "success")
                            return false;

                        isSmart = res.result.enabled;
                        onUpdate?.Invoke();

                        return true;

                    default:
                        onErrorEncountered?.Invoke(String.Format("Sesibo setDeviceClimateReact {0}", _restClient.Response.StatusCode));
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo setDeviceClientReact", ex);
            }

            return false;
        }
        #endregion
    }
}
