/*
 * Keeps a set of cloud-managed air-conditioner pods in step with the controller and sends commands
 * back to them over a JSON HTTP API, using the API key in every query string. Link must run first:
 * it stores the key, routes the HTTP client's events, points the client at URL and does a first
 * poll, and if seconds is non-zero it starts a repeating timer. Each poll (getAllDevices) creates
 * a SensiboHVAC per new pod id, stores it in Devices and raises onAdd; later polls refresh the
 * same instance and raise onUpdate. SensiboHVAC turns UI commands into calls on its Keeper, which
 * POSTs, PATCHes or PUTs them and copies the returned state back. After a successful command,
 * _ignoreUpdate makes the next Sync skip one poll.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class SOLNOTECSensibo : SOLNOTEC.BaseClass.SOLNOTECBaseActions
    {
        /// <summary>
        /// Pods already seen, keyed by the cloud pod id; a poll that finds an id here updates that
        /// instance instead of creating a new one.
        /// </summary>
        public Dictionary<string,SensiboHVAC> Devices { get; set; } = new Dictionary<string, SensiboHVAC>();
        /// <summary>
        /// Raised when the key is empty at Link and when the cloud answers 403 Forbidden.
        /// </summary>
        public Action onAPIInvalid;
        /// <summary>
        /// Raised for a 404 from the single-pod fetch, and for the HTTP client's invalid-connection
        /// and invalid-URI events, which Link routes here.
        /// </summary>
        public Action onDeviceInvalid;
        /// <summary>
        /// Receives a short text naming the call and the unexpected HTTP status from the single-pod
        /// and command methods.
        /// </summary>
        public Action<string> onErrorEncountered;

        /// <summary>
        /// One HTTP client serves every request; Link configures it and Unlink disposes it.
        /// </summary>
        private SOLNOTEC.Support.SOLNOTECHttp _restClient { get; set; } = new SOLNOTEC.Support.SOLNOTECHttp();
        private JsonSerializerSettings _settings = new JsonSerializerSettings
        { NullValueHandling = NullValueHandling.Ignore };

        public SOLNOTECSensibo()
        {

        }

        /// <summary>
        /// Dispose does the same teardown as Unlink.
        /// </summary>
        public override void Dispose()
        {
            Unlink();
        }

        /// <summary>
        /// The API key; it is appended as the apiKey query parameter to every request path.
        /// </summary>
        private string _api { get; set; }
        private System.Timers.Timer _timer { get; set;}
        /// <summary>
        /// Poll period in seconds; zero means no timer, so state changes only through Sync and
        /// command responses.
        /// </summary>
        private ushort _seconds { get; set; }
        /// <summary>
        /// Set by a successful POST or PATCH command and cleared by the next Sync, so only one Sync
        /// poll is skipped.
        /// </summary>
        private bool _ignoreUpdate { get; set; }

        /// <summary>
        /// Only when this is set before Link does the HTTP client's own console output reach
        /// onConsole.
        /// </summary>
        public bool isTesting { get; set; }

        /// <summary>
        /// The cloud's address (the platform's cloudUrl setting).
        /// </summary>
        public string URL { get; set; } = "https://home.sensibo.com";

        /// <summary>
        /// Returns false, with no timer started, when the key is empty (after raising
        /// onAPIInvalid), when the client cannot link, when the first poll fails, or when an
        /// exception is caught.
        /// </summary>
        public bool Link(string api, ushort seconds = 0)
        {
            _api = api;
            _seconds = seconds;
            // The key is masked in the log: any non-empty key prints as four asterisks.
            onConsole?.Invoke($"SOLNOTECSensibo Link A:{(string.IsNullOrEmpty(api) ? "" : "****")}  S:{seconds}");
            try
            {
                if (string.IsNullOrEmpty(_api))
                {
                    onAPIInvalid?.Invoke();
                    return false;
                }
                if (isTesting)
                {
                    _restClient.onConsole += this.onConsole;
                }
                // The client's exception, invalid-connection and invalid-URI events are routed to
                // this object's handlers, so its failures surface through the same callbacks.
                _restClient.onException += this.onException;
                _restClient.onInvalidConnection += this.onDeviceInvalid;
                _restClient.onInvalidUri += this.onDeviceInvalid;

                // set up the access
                if (!_restClient.Link(URL, 180, "application/json"))
                    return false;

                // The first poll must succeed before onBegin is raised; a 429 answer also counts
                // as success, so Link can still succeed with Devices empty.
                if (!getAllDevices())
                    return false;

                this.onBegin?.Invoke();

                if (_seconds != 0)
                {
                    this.onConsole?.Invoke($"Seconds:{_seconds}");
                    // The interval is in milliseconds, so 30 seconds gives 30000; the ushort
                    // maximum of 65535 gives 65535000, which still fits in an int.
                    _timer = new System.Timers.Timer(_seconds * 1000);
                    // Elapsed is raised on a thread-pool thread, so timer polls can run alongside
                    // calls made on other threads.
                    _timer.Elapsed += this.handleChecker;
                    _timer.AutoReset = true;
                    _timer.Start();
                }
                this.onEnd?.Invoke();

                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSensibo Link", ex);
            }

            return false;
        }

        /// <summary>
        /// Polls right away unless a command has just succeeded, because that command already
        /// copied the pod's reported state into the device. Timer ticks call handleChecker
        /// directly, so they never skip.
        /// </summary>
        public void Sync()
        {
            onConsole?.Invoke($"SOLNOTECSensibo Sync {_ignoreUpdate}");
            if (!_ignoreUpdate )
            {
                this.handleChecker(null, null);
            }
            _ignoreUpdate = false;
        }

        /// <summary>
        /// Shared by the timer and Sync; sender and args are unused, and the poll's bool result is
        /// dropped.
        /// </summary>
        void handleChecker(object sender, System.Timers.ElapsedEventArgs args)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSensibo handleChecker");
                getAllDevices();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSensibo handleChecker", ex);
            }
        }

        public void Unlink()
        {
            onConsole?.Invoke("Unlink");
            // The timer is stopped but not released, and the client is disposed.
            _timer?.Stop();
            _restClient?.Dispose();
        }

        /// <summary>
        /// Returns true after processing every pod on 200 OK, and also on 429 Too Many Requests so
        /// throttling is not treated as failure. Returns false on 403 (after raising onAPIInvalid),
        /// on any other status, and on a caught exception.
        /// </summary>
        private bool getAllDevices()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSensibo getAllDevices");
                var x = _restClient.getJSON<SensiboJSONGetAll>("/api/v2/users/me/pods?fields=*&apiKey=" + _api, 3);

                HttpStatusCode s = _restClient.Response.StatusCode;

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            foreach (SensiboJSONRes res in x.result)
                            {
                                onConsole?.Invoke($"SOLNOTECSensibo getAllDevices {res.id}:{res.room.name}");

                                // The pod id decides between creating a new device and reusing the
                                // stored one.
                                bool isNew = !this.Devices.TryGetValue(res.id, out SensiboHVAC device);
                                SensiboHVAC tstat = isNew ? new SensiboHVAC() : device;

                                // Identity, display flags, temperature unit and mode tables are
                                // filled only when a pod is first seen. Later polls change live
                                // state only.
                                if (isNew)
                                {

                                    tstat.Keeper = this;

                                    tstat.ID = res.id;
                                    // Display name falls back from the room name to the pod id;
                                    // the model falls back from the location name to the product
                                    // model.
                                    tstat.Name = res.room != null && res.room.name != null ? res.room.name : res.id;
                                    tstat.Model = res.location != null && res.location.name != null ? res.location.name : res.productModel;
                                    tstat.Manufacturer = "Sensibo";

                                    tstat.isDevice = true;

                                    tstat.displayFan = true;
                                    tstat.displayModes = true;
                                    // Climate-react controls are shown only if the pod reported a
                                    // smartMode block the first time it was seen.
                                    tstat.displaySmart = (res.smartMode != null);
                                    tstat.displaySwing = true;
                                    tstat.displayTherm = true;
                                    tstat.displaySync = true;
                                    tstat.displaySlab = false;

                                    // The unit is fixed on first sight and must be set before
                                    // extractModes, because establishTempRange reads it to choose
                                    // the C or F range.
                                    tstat.isCentigrade = res.temperatureUnit == "C";

                                    extractModes(tstat, res.remoteCapabilities.modes);
                                }
                                // Live fields are reset on every poll, so anything missing from
                                // this response reads as off, Auto fan, Stopped swing, and Off
                                // smart mode instead of keeping the older value.
                                tstat.useSingleSetPoint = true;
                                tstat.isOn = false;
                                tstat.currentMode = "Off";
                                tstat.currentFanMode = "Auto";
                                tstat.currentSwing = "Stopped";
                                tstat.currentSmart = "Off";
                                if (res.measurements != null)
                                {
                                    // Temperature is rounded to one decimal and humidity to a
                                    // whole number; 22.46 becomes 22.5.
                                    tstat.currentTemp = Math.Round(res.measurements.temperature, 1);
                                    tstat.humidity = Math.Round(res.measurements.humidity, 0);
                                }
                                if (res.acState != null)
                                {
                                    tstat.isOn = res.acState.on;
                                    // The setpoint is taken as reported, with no unit conversion.
                                    tstat.targetTempAuto = res.acState.targetTemperature;
                                    if (res.acState.mode != null)
                                    {
                                        // The display mode is the raw mode with its first letter
                                        // upper-cased, while acMode keeps the raw value; for a
                                        // unit that is off, the display switches to Off but acMode
                                        // still holds, say, "cool" for postDevice.
                                        tstat.currentMode = establishString(res.acState.mode);
                                        tstat.acMode = res.acState.mode;
                                    }
                                    if (!tstat.isOn) tstat.currentMode = "Off";

                                    if (res.acState.fanLevel != null)
                                    {
                                        tstat.currentFanMode = establishString(res.acState.fanLevel);
                                    }

                                    if (res.acState.swing != null)
                                    {
                                        tstat.currentSwing = establishString(res.acState.swing);
                                    }
                                }
                                tstat.currentSmart = "Off";
                                if (res.smartMode != null && res.smartMode.enabled)
                                {
                                    tstat.currentSmart = "On";
                                }

                                // The measured value is converted from Celsius for a Fahrenheit
                                // device after rounding: 22.5 gives 22.5 * 9 / 5 + 32 = 72.5.
                                if (!tstat.isCentigrade)
                                {
                                    tstat.currentTemp = Math.Round(tstat.currentTemp * 9.0 / 5.0 + 32.0, 1);
                                }
                                // A newly seen pod is registered and raises onAdd. Every
                                // later pass raises onUpdate on the same instance.
                                if (isNew)
                                {
                                    onConsole?.Invoke($"FFFFFFFFFF {tstat} FFFFFFFFFF");
                                    // The device is stored only after every field is filled, so
                                    // onAdd handlers see a complete device.
                                    this.Devices[tstat.ID] = tstat;
                                    onAdd?.Invoke(tstat);
                                }
                                else
                                {

                                    onConsole?.Invoke($"UUUUUUUUUU {tstat} UUUUUUUUUU");
                                    onUpdate?.Invoke(tstat);
                                }
                            }
                            return true;
                        }
                    case HttpStatusCode.Forbidden:
                        {
                            onAPIInvalid?.Invoke();
                            break;
                        }
                    default:
                        {
                            // 429 is Too Many Requests; it returns true with nothing updated.
                            int r = (int)_restClient.Response.StatusCode;
                            onConsole?.Invoke($"***** 429 ******* {_restClient.Response.StatusCode} {r}");
                            if (r == 429)
                            {
                                return true;
                            }
                            break;
                        }
                }
    
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSensibo getAllDevices", ex);
            }
            return false;
        }
        /// <summary>
        /// Builds the device's tables from display name to raw cloud key. "Off" is added first;
        /// then each mode key, such as "cool", adds "Cool" to "cool". Dictionary.Add throws on a
        /// repeated display name, and getAllDevices's catch reports that. Fan levels and swing
        /// values from all modes are merged through the indexer, so repeats across modes overwrite
        /// without error.
        /// </summary>
        void extractModes(SOLNOTEC.BaseClass.CPLLCHVACDevice d, Dictionary<string, SensiboJSONMode> modes)
        {
            onConsole?.Invoke($"SOLNOTECSensibo extractModes {modes.Count}");
            d.modes.Add("Off", "off");
            foreach (KeyValuePair<string, SensiboJSONMode> kvp in modes)
            {
                onConsole?.Invoke($"SOLNOTECSensibo extractModes {kvp.Key}");
                string uWord = establishString(kvp.Key);
                d.modes.Add(uWord, kvp.Key);
                establishTempRange(d, kvp.Value);
                if (kvp.Value.fanLevels != null)
                {
                    foreach (string fan in kvp.Value.fanLevels)
                    {
                        string tWord = establishString(fan);
                        d.fanModes[tWord] = fan;
                    }
                }
                if (kvp.Value.swing != null)
                {
                    foreach (string swing in kvp.Value.swing)
                    {
                        string tWord = establishString(swing);
                        d.swingModes[tWord] = swing;
                    }
                }
                // The smart table is always the fixed On/Off pair, written again on each pass.
                d.smartModes["On"] = "on";
                d.smartModes["Off"] = "off";
            }
        }

        /// <summary>
        /// Runs only when a mode lists both C and F ranges; it picks the range that matches the
        /// device's unit. It widens min and max across all modes using the first and last entries,
        /// so it relies on the values list being in ascending order. For example, a min of 18 and
        /// values 16 through 30 give a min of 16, and a max of 30 if the earlier max was lower. The
        /// step is always set to 1.
        /// </summary>
        void establishTempRange(SOLNOTEC.BaseClass.CPLLCHVACDevice d, SensiboJSONMode m)
        {
            if (m.temperatures?.F != null && m.temperatures?.C != null)
            {
                SensiboJSONTemprange tr = d.isCentigrade ? m.temperatures.C : m.temperatures.F;
                onConsole?.Invoke($"********AA {d.min}:{d.max}:{d.step}   {tr.values[0]}:{tr.values[tr.values.Count - 1]}");
                if (tr.values[0] < d.min)
                    d.min = tr.values[0];
                if (tr.values[tr.values.Count - 1] > d.max)
                    d.max = tr.values[tr.values.Count - 1];
                d.step = 1;
                onConsole?.Invoke($"********BB {d.min}:{d.max}:{d.step}   {tr.values[0]}:{tr.values[tr.values.Count - 1]}");
            }
        }

        /// <summary>
        /// Upper-cases only the first character: "medium_high" becomes "Medium_high". s[0] throws
        /// on an empty string.
        /// </summary>
        private static string establishString(string s)
        {
            return char.ToUpper(s[0]).ToString() + s.Substring(1);
        }

        /// <summary>
        /// Refreshes one pod from the single-pod endpoint and raises onUpdate. Unlike the poll, it
        /// stores the raw lower-case mode, fan and swing strings, does not round, and reads room
        /// and location names without null fallbacks. 404 raises onDeviceInvalid; 429 returns true.
        /// </summary>
        private bool getDevice(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool firstime = false)
        {
            try
            {
                onConsole?.Invoke($"getDevice {firstime}");
                SensiboJSONGetDevice SG = _restClient.getJSON<SensiboJSONGetDevice>("/api/v2/pods/" + device.ID + "?fields=*&apiKey=" + _api, 3);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            device.isCentigrade = SG?.result.temperatureUnit == "C";
                            if (firstime)
                            {
                                SensiboJSONRemoteCap cap = SG?.result.remoteCapabilities;
                            }
                            device.isOn = SG.result.acState.on;
                            device.currentMode = SG.result.acState.mode;
                            device.currentFanMode = SG.result.acState.fanLevel;
                            device.currentSwing = SG.result.acState.swing;
                            device.currentTemp = SG.result.measurements.temperature;
                            if( !device.isCentigrade )
                            {
                                // This converts to Fahrenheit without rounding: 21 C gives 69.8.
                                device.currentTemp = (device.currentTemp * 9 / 5) + 32;
                            }
                            device.humidity = SG.result.measurements.humidity;
                            device.Name = SG.result.room.name;
                            device.Model = SG.result.location.name;
                            onUpdate?.Invoke(device);
                            return true;
                        }
                    case HttpStatusCode.Forbidden:
                        {
                            onAPIInvalid?.Invoke();
                            break;
                        }
                    case HttpStatusCode.NotFound:
                        {
                            onDeviceInvalid?.Invoke();
                            break;
                        }
                    default:
                    {
                            onErrorEncountered?.Invoke($"Sensibo getDevice {_restClient.Response.StatusCode}");
                            if (_restClient.Response.StatusCode == (HttpStatusCode)429)
                                return true;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDevice", ex);
            }
            return false;
        }

        /// <summary>
        /// Asks for only the latest AC state (limit=1) and copies result[0] raw into the device;
        /// any status other than 200 is reported through onErrorEncountered.
        /// </summary>
        private bool getDeviceACState(SOLNOTEC.BaseClass.CPLLCHVACDevice device)
        {
            try
            {

                onConsole?.Invoke("getDeviceACState");
                SensiboJSONgetCurrent AS = _restClient.getJSON<SensiboJSONgetCurrent>("/api/v2/pods/" + device.ID + "/acStates?limit=1&apiKey=" + _api, 3);

                if (_restClient.Response.StatusCode == HttpStatusCode.OK)
                {
                    device.isOn = AS.result[0].acState.on;
                    device.currentMode = AS.result[0].acState.mode;
                    device.targetTempAuto = AS.result[0].acState.targetTemperature;
                    device.currentFanMode = AS.result[0].acState.fanLevel;
                    device.currentSwing = AS.result[0].acState.swing;
                    onUpdate?.Invoke(device);

                    return true;
                }
                onErrorEncountered?.Invoke($"Sensibo getACDevice {_restClient.Response.StatusCode}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDeviceACState", ex);
            }
            return false;
        }

        /// <summary>
        /// Fetches the pod's historical measurements into a local only; nothing is raised on
        /// success, and only exceptions are reported.
        /// </summary>
        private void getHistoricalMeasurements(SOLNOTEC.BaseClass.CPLLCHVACDevice device)
        {
            try
            {
                onConsole?.Invoke("getHistoricalMeasurements");
                SensiboJSONgetCurrent AS = _restClient.getJSON<SensiboJSONgetCurrent>("/api/v2/pods/" + device.ID + "/historicalMeasurements?apiKey=" + _api, 3);
            }
            catch ( Exception ex)
            {
                onException?.Invoke("Sensibo getDeviceACState", ex);
            }
        }

        /// <summary>
        /// Returns true on 200 without changing the device; other statuses go to
        /// onErrorEncountered.
        /// </summary>
        private bool getDeviceClimateReact(SOLNOTEC.BaseClass.CPLLCHVACDevice device)
        {
            try
            {
                onConsole?.Invoke("getDeviceClimateReact");
                SensiboJSONgetClimateReactState AS = _restClient.getJSON<SensiboJSONgetClimateReactState>("/api/v2/pods/" + device.ID + "/smartmode?apiKey=" + _api, 3);

                if (_restClient.Response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                onErrorEncountered?.Invoke($"Sensibo getDeviceClimateReact {_restClient.Response.StatusCode}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo getDeviceClimateReact", ex);
            }
            return false;
        }

        /// <summary>
        /// The three overloads send a full-state POST. Any value not passed in comes from the
        /// device's current mode, fan mode and setpoint.
        /// </summary>
        public bool setDevice(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool isOn)
        {
            return postDevice(device, isOn, device.currentMode, device.currentFanMode, device.targetTempAuto);
        }
        public bool setDevice(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool isOn, string mode)
        {
            return postDevice(device, isOn, mode, device.currentFanMode, device.targetTempAuto);
        }
        public bool setDevice(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool isOn, double temp)
        {
            return postDevice(device, isOn, device.currentMode, device.currentFanMode, temp);
        }
        /// <summary>
        /// The single-property setters PATCH one field under acStates and drop patchDevice's
        /// result. Mode and fan are lower-cased before sending; swing and the on flag are sent as
        /// given.
        /// </summary>
        public void setDeviceState(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool state)
        {
            patchDevice(
                        device,
                        "on",
                        new SensiboJSONpatchDeviceBool
                        { newValue = state }
            );
        }
        public void setDeviceMode(SOLNOTEC.BaseClass.CPLLCHVACDevice device, string mode)
        {
            patchDevice(
                        device,
                        "mode",
                        new SensiboJSONpatchDeviceString
                        { newValue = mode.ToLower() }
            );
        }
        public void setDeviceFan(SOLNOTEC.BaseClass.CPLLCHVACDevice device, string fan)
        {
            patchDevice(
                        device,
                        "fanLevel",
                        new SensiboJSONpatchDeviceString
                        { newValue = fan.ToLower() }
            );
        }
        /// <summary>
        /// The setpoint is an int here, so no truncation happens in this path.
        /// </summary>
        public void setDeviceTargetTemp(SOLNOTEC.BaseClass.CPLLCHVACDevice device, int temp)
        {
            patchDevice(
                        device,
                        "targetTemperature",
                        new SensiboJSONpatchDeviceInteger
                        { newValue = temp }
            );
        }

        public void setDeviceSwing(SOLNOTEC.BaseClass.CPLLCHVACDevice device, string swing)
        {
            var result = patchDevice(
                        device,
                        "swing",
                        new SensiboJSONpatchDeviceString
                        { newValue = swing }
            );
        }

        private bool postDevice(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool isOn, string mode, string fanMode, double temp)
        {
            onConsole?.Invoke("Sensibo postDevice ");
            try
            {
                // The setpoint is cast to an integer, which truncates toward zero, so 22.7 is sent
                // as 22.
                // The device holds the display names ("Cool", "High", or "Off" while the unit is
                // off); the cloud takes the raw keys, and a unit that is off keeps the mode it last
                // ran in.
                mode = device.modes.TryGetValue(mode, out string rawMode) ? rawMode : mode;
                // A display "Off" maps to raw "off", which is replaced by the last raw mode the
                // cloud reported. A device that is not a SensiboHVAC gets null there.
                if (mode == "off") mode = (device as SensiboHVAC)?.acMode;
                fanMode = device.fanModes.TryGetValue(fanMode, out string rawFan) ? rawFan : fanMode;
                // A null or "Off" mode is sent as null. Mode and fan are lower-cased, so a display
                // name that is not in the tables still goes out as, for example, "cool".
                var setProperties = new SensiboJSONSetACState
                {
                    on = isOn,
                    mode = mode == null || mode == "Off" ? null : mode.ToLower(),
                    fanLevel = fanMode?.ToLower(),
                    targetTemperature = (Int32)temp,
                };
                var f = new SensiboJSONsetCurrent
                {
                    acState = setProperties
                };
                var result = _restClient.postJSON<SensiboJSONpatchResponse>("/api/v2/pods/" + device.ID + "/acStates?apiKey=" + _api, f, 3);
                // Success needs both 200 and a response status of "success"; only then is the next
                // Sync poll skipped and the reported state copied in.
                if (_restClient.Response.StatusCode == HttpStatusCode.OK)
                {
                    if (result.status != "success") return false;
                    _ignoreUpdate = true;
                    takeState(device, result.result?.acState);
                    return true;
                }
                onErrorEncountered?.Invoke($"Sensibo putDevice {_restClient.Response.StatusCode}");
                // On 429 it returns true without changing the device or setting _ignoreUpdate.
                if (_restClient.Response.StatusCode == (HttpStatusCode)429)
                    return true;

            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo patchDevice", ex);
            }
            return false;
        }

        /// <summary>
        /// The property name becomes the last path segment, such as acStates/fanLevel. The payload
        /// object is handed to the client's patchJSON as is, and the success and 429 handling match
        /// postDevice.
        /// </summary>
        private bool patchDevice(SOLNOTEC.BaseClass.CPLLCHVACDevice device, string property, object payload)
        {
            onConsole?.Invoke($"patchDevice {property}:{payload}");
            try
            {
                var result = _restClient.patchJSON<SensiboJSONpatchResponse>("/api/v2/pods/" + device.ID + "/acStates/" + property + "?apiKey=" + _api, payload, 3);
                if (_restClient.Response.StatusCode == HttpStatusCode.OK)
                {
                    if (result.status != "success") return false;
                    _ignoreUpdate = true;
                    takeState(device, result.result?.acState);
                    return true;
                }
                onErrorEncountered?.Invoke($"Sensibo patchDevice {_restClient.Response.StatusCode}");
                if (_restClient.Response.StatusCode == (HttpStatusCode)429)
                    return true;

            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo patchDevice", ex);
            }
            return false;
        }
        /// <summary>
        /// The state a command leaves the pod in becomes the device's, since the next poll is
        /// skipped and the next whole-state command is built from it.
        /// </summary>
        private void takeState(SOLNOTEC.BaseClass.CPLLCHVACDevice device, SensiboJSONpatchAcState state)
        {
            if (state == null) return;
            // The on flag and the setpoint are copied even when other fields are null; mode, fan
            // and swing keep their old values when the response omits them.
            device.isOn = state.on;
            device.targetTempAuto = state.targetTemperature;
            if (state.mode != null) (device as SensiboHVAC).acMode = state.mode;
            // The display mode is Off whenever the unit is off, while acMode still records the raw
            // mode: on = false with mode "cool" gives currentMode "Off" and acMode "cool".
            device.currentMode = state.on && state.mode != null ? establishString(state.mode) : "Off";
            if (state.fanLevel != null) device.currentFanMode = establishString(state.fanLevel);
            if (state.swing != null) device.currentSwing = establishString(state.swing);
        }

        /// <summary>
        /// Sends a PUT that enables or disables climate react. On success it raises onUpdate
        /// without changing currentSmart, so the smart display changes only on the next poll. It
        /// does not set _ignoreUpdate, and a 429 returns false.
        /// </summary>
        public bool setDeviceClimateReact(SOLNOTEC.BaseClass.CPLLCHVACDevice device, bool state)
        {
            onConsole?.Invoke($"setClimateReact {state}");
            var payload = new SensiboJSONsetClimateReactState
            {
                enabled = state,
            };
            try
            {
                var result = _restClient.putJSON<SensiboJSONgetClimateReactState>("/api/v2/pods/" + device.ID + "/smartmode?apiKey=" + _api, payload, 3);
                if (_restClient.Response.StatusCode == HttpStatusCode.OK)
                {
                    if (result.status != "success") return false;
                    onUpdate?.Invoke(device);
                    return true;
                }
                onErrorEncountered?.Invoke($"Sensibo setDeviceClimateReact {_restClient.Response.StatusCode}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("Sensibo setDeviceClientReact", ex);
            }
            return false;
        }
    }
    /// <summary>
    /// A unit backed by a cloud pod. Keeper must be the SOLNOTECSensibo that created it, because
    /// every command casts to that type.
    /// </summary>
    public class SensiboHVAC : SOLNOTEC.BaseClass.CPLLCHVACDevice
    {
        public SensiboHVAC()
        {

        }

        /// <summary>
        /// The raw mode the cloud last reported, kept while the unit is off.
        /// </summary>
        public string acMode { get; set; }
        /// <summary>
        /// mode is a display name, so modes[mode] throws KeyNotFoundException for an unknown one.
        /// isOn is set locally before the command is sent. "Off" sends isOn false with the current
        /// mode, which postDevice maps to acMode. Any other name is lower-cased, so "Cool" is sent
        /// as "cool".
        /// </summary>
        public override void sendModeCommand(string mode)
        {
            string m = mode.ToLower();
            string s = modes[mode];
            isOn = s == "off" ? false : true;

            if (m == "off")
            {
                    ((SOLNOTECSensibo)(this.Keeper)).setDevice(this, false);
                }
            else
            {
                ((SOLNOTECSensibo)(this.Keeper)).setDevice(this, true, m);
            }
        }

        /// <summary>
        /// The display fan name is mapped to its raw key, which setDeviceFan then lower-cases.
        /// </summary>
        public override void sendFanCommand(string command)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDeviceFan(this, fanModes[command]);
        }
        /// <summary>
        /// The display swing name is mapped to its raw key and sent as is.
        /// </summary>
        public override void sendSwingCommand(string command)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDeviceSwing(this, swingModes[command]);
        }

        /// <summary>
        /// Only the exact text "On" enables climate react; any other command disables it.
        /// </summary>
        public override void sendSmartCommand(string command)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDeviceClimateReact(this, command == "On");
        }
        /// <summary>
        /// Cool, heat, auto and target setpoints all send the same single setpoint and turn the
        /// unit on, matching useSingleSetPoint.
        /// </summary>
        public override void setCoolTemp(double temp)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDevice(this, true, temp);
        }
        public override void setHeatTemp(double temp)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDevice(this, true, temp);
        }
        public override void setAutoTemp(double temp)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDevice(this, true, temp);
        }
        public override void setTargetTemp(double temp)
        {
            ((SOLNOTECSensibo)(this.Keeper)).setDevice(this, true, temp);
        }

        /// <summary>
        /// Routes to the owner's Sync, which may skip the poll right after a command.
        /// </summary>
        public override void sync()
        {
            ((SOLNOTECSensibo)(this.Keeper)).Sync();
        }

    }
}
