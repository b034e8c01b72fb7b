/*
 * Drives a bridge's local v2 REST API through a SOLNOTECHttp wrapper and reports every outcome
 * through callbacks instead of thrown exceptions. A device session starts with the three-argument
 * Link. It checks and stores the address, token and device id, replaces both HTTP objects and adds
 * the token header. The query methods then reuse that linked client, and setDevice and
 * getDeviceState also take the stored device id. Discovery goes through findDevices instead, which
 * links by address alone, lists the device ids and queries each one. Most requests map 401 to
 * onInvalidToken, 404 to onInvalidAddress or onInvalidDevice, and any other non-200 code to the
 * onError/onErrorEncountered pair.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;

using SOLNOTEC.Support;
using Crestron.SimplSharp;

namespace SOLNOTEC.Devices{ 
    public class BondBridge{
        public Action<String>           onConsole;
        public Action<String>           onError;
        public Action<String, Exception>onException;
        public Action                   onInvalidAddress;
        public Action                   onInvalidToken;
        public Action                   onInvalidDevice;
        /// <summary>
        /// Raised together with onError for unexpected status codes, carrying a shorter text: a 500
        /// from getDevices gives "BB getDevices InternalServerError", because the enum name is
        /// formatted.
        /// </summary>
        public Action<String>           onErrorEncountered;
        public Action                   onUpdate;
        
        /// <summary>
        /// onBegin is raised at the start of the three-argument Link. onEnd is not raised in this
        /// class; BondBridgeBidet raises it only after its whole link sequence succeeds.
        /// </summary>
        public Action                   onBegin;
        public Action                   onEnd;
        
        /// <summary>
        /// Set only by the three-argument Link and used only in getDeviceState's log line.
        /// </summary>
        private String                          _httpAddress = "";
        /// <summary>
        /// Both objects are replaced by the three-argument Link and by UnLink, so no caller should
        /// keep a reference to either of them.
        /// </summary>
        private HttpClient                      _client = new HttpClient();
        private SOLNOTECHttp                       _restClient = new SOLNOTECHttp();
        
        public BondBridge() { }
        
        /// <summary>
        /// Set by the three-argument Link and used as the path segment by setDevice and
        /// getDeviceState, so those two need a successful Link first.
        /// </summary>
        private String                          _deviceId       { get; set; }
        private String                          _token          { get; set; }
        
        /// <summary>
        /// Overwritten by each successful getDevice. findDevices reads them right after each call,
        /// so they hold the values of the last device queried.
        /// </summary>
        public String                           Name            { get; set; }
        public String                           Type            { get; set; }
        
        /// <summary>
        /// Replaced by getDeviceCommands: it is an empty list after a failed call, and the bridge's
        /// action list after a 200.
        /// </summary>
        internal List<String>                   Actions         { get; set; }
        /// <summary>
        /// Not set in this class; BondBridgeBidet fills them from Actions during its Link.
        /// </summary>
        public Boolean                          TurnOn          { get; set; }
        public Boolean                          TurnOff         { get; set; }
        
        
        /// <summary>
        /// Lightweight link used by findDevices: it checks only the address, reuses the current
        /// client and sets no token header.
        /// </summary>
        public void Link(String httpAddress){
            this.onConsole?.Invoke("BondBridge Link " + httpAddress);
            try{
                if(String.IsNullOrEmpty(httpAddress)){
                    this.onInvalidAddress?.Invoke();
                    return;
                }
                
                // The wrapper's console and exception messages go straight to this object's
                // callbacks, and both invalid-connection and invalid-URI failures surface as
                // onInvalidAddress.
                this._restClient.onConsole += this.onConsole;
                this._restClient.onException += this.onException;
                
                this._restClient.onInvalidConnection += this.onInvalidAddress;
                this._restClient.onInvalidUri += this.onInvalidAddress;
                
                this._restClient.Link(this._client, "http://" + httpAddress + "/", 180, 
                                        "application/json");
            }
            catch(Exception e){ this.onException?.Invoke("BondBridge Link", e); }
        }

        public String getToken(){
            this.onConsole?.Invoke("BondBridge getToken");
            try{
                var token = this._restClient.getJSON<JSONBondBridgeToken>("/v2/token", 3);
            }
            catch(Exception e){ this.onException?.Invoke("BondBridge getToken", e); }
            return "";
        }

        
        /// <summary>
        /// Adds or removes onConsole on the current wrapper. Each true call adds one more
        /// subscription and each false call removes one, and Link has already added one.
        /// </summary>
        public void establishDebug(Boolean state){
            if(this._restClient == null){ return; }                
            switch(state){ 
                case true:  this._restClient.onConsole += this.onConsole;   break;
                case false: this._restClient.onConsole -= this.onConsole;   break;
            }
        }

        /// <summary>
        /// Links by address, sets the token header, lists the device ids, then queries each id with
        /// getDevice to build one BondBridgeEntry per id.
        /// </summary>
        public List<BondBridgeEntry> findDevices(String httpAddress, String token){
            this.onConsole?.Invoke("BondBridge findDevices " + httpAddress + ":" + "***");
            Link(httpAddress);
            // Link(String) sets no header, so the token is added here before any request.
            this._restClient.AddDefaultHeader("Bond-Token", token);
            var devicelist = new List<BondBridgeEntry>();
            try{
                // httpAddress and token only feed the log lines in getDevices and getDevice; the
                // requests go to the address the Link above set.
                var devices = getDevices(httpAddress, token);
                foreach(var deviceid in devices){
                    
                    var found = getDevice(httpAddress, token, deviceid);
                    // Name and Type come from the shared properties that getDevice just set. When
                    // that call did not return OK, they still hold the previous device's values.
                    var entry = new BondBridgeEntry{
                        ID = deviceid,
                        Name = this.Name
                    };
                    // Maps the bridge's two-letter type code to the enum. An unmatched code leaves
                    // entry.Type at the enum's default value.
                    switch(this.Type){
                        case "CF": entry.Type = BondBridgeDeviceTypes.fan; break;
                        case "FP": entry.Type = BondBridgeDeviceTypes.fireplace; break;
                        case "MS": entry.Type = BondBridgeDeviceTypes.shades; break;
                        case "GX": entry.Type = BondBridgeDeviceTypes.device; break;
                        case "LT": entry.Type = BondBridgeDeviceTypes.light; break;
                        case "BD": entry.Type = BondBridgeDeviceTypes.bidet; break;
                    }
                    devicelist.Add(entry);
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge findDevices", e);
            }
            // After an exception, the entries built so far are still returned.
            return devicelist;
        }
        
        /// <summary>
        /// Fetches the device list as raw text and pulls the device ids out with extractIDs.
        /// </summary>
        public List<String> getDevices(String httpAddress, String token){
            this.onConsole?.Invoke("BondBridge getDevices " + httpAddress + ":" + "***"  + " ");
            var devices = new List<String>();
            try{
                var js = this._restClient.getString("/v2/devices", 5);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:
                        return extractIDs(js);
                    case HttpStatusCode.Unauthorized:
                        this.onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        this.onInvalidAddress?.Invoke();
                        break;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB getDevices {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge getDevice", e);
            }
            // Any non-200 response or exception ends here with an empty list.
            return devices;
        }
        
        /// <summary>
        /// Full link for one device. It checks the address, then the token, then the device id, and
        /// the first empty value raises its own callback and returns false.
        /// </summary>
        public virtual Boolean Link(String httpAddress, String token, String deviceId) {
            try {
                this.onConsole?.Invoke("Base Link " +
                httpAddress + ":" + "***" + ":" + deviceId);
            
            // Raised before validation, so a link that fails still sees onBegin without onEnd.
            this.onBegin?.Invoke();
            
            if(String.IsNullOrEmpty(httpAddress)){
                this.onInvalidAddress?.Invoke();   
                return false;
            }
            if(String.IsNullOrEmpty(token)){    
                this.onInvalidToken?.Invoke();  
                return false;
            }
            if(String.IsNullOrEmpty(deviceId)){ 
                this.onInvalidDevice?.Invoke(); 
                return false;
            }
            
            // Stored only after all three checks pass, so a failed check leaves the previous
            // values in place.
            this._httpAddress = httpAddress;
            this._token = token;
            this._deviceId = deviceId;
            
            // A client that has sent a request can't be linked again: each link (a connect) takes a new one.
            this._client?.Dispose();
            this._client = new HttpClient();
            this._restClient = new SOLNOTECHttp();
            this._restClient.onConsole += this.onConsole;
            this._restClient.onException += this.onException;
            
            this._restClient.onInvalidConnection += this.onInvalidAddress;
            // Invalid URIs are logged first and then reported as onInvalidAddress, the same
            // callback as connection failures.
            this._restClient.onInvalidUri += () => {
                this.onConsole?.Invoke("Invalid URI encountered");
                this.onInvalidAddress?.Invoke();
            };
            
            // When the wrapper cannot link, this returns false before the token header is added.
            if(!this._restClient.Link(this._client, "http://" + httpAddress + "/", 180, 
                                        "application/json")){                                       
                                        return false;
            }
            this._restClient.AddDefaultHeader("Bond-Token", token);
            return true;
            
            } catch (Exception e) { this.onException?.Invoke("Link", e); }
            return false;
        }
        
        
        /// <summary>
        /// Disposes both HTTP objects and puts fresh unlinked ones in their place, so later calls
        /// find live objects. The new wrapper has no handlers, base address or token until the next
        /// Link.
        /// </summary>
        public virtual void UnLink(){
            this.onConsole?.Invoke("BondBridge UnLink");
            this._restClient?.Dispose();
            this._client?.Dispose();
            this._client = new HttpClient();
            this._restClient = new SOLNOTECHttp();
        }

        
        /// <summary>
        /// PUTs the argument as the body to /v2/devices/{id}/actions/{action}, using the stored
        /// device id. It returns nothing, so status problems reach the caller only through the
        /// callbacks.
        /// </summary>
        internal void setDevice(String action, Object argument){
            this.onConsole?.Invoke("BondBridge setDevice ");
            try{
                var outcome = this._restClient.putJSON<JSONBondBridgeDevice>(
                                        "/v2/devices/" + this._deviceId + "/actions/" + action,
                                        argument, 3);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.Unauthorized:
                        this.onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        this.onInvalidDevice?.Invoke();
                        break;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB setDevice {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge setDevice", e);
            }
        }
        
        /// <summary>
        /// GETs one device. On a 200 it overwrites Name and Type and returns true; every other
        /// outcome returns false after its callback.
        /// </summary>
        internal Boolean getDevice(String httpAddress, String token, String device){
            this.onConsole?.Invoke("BondBridge getDevice " + 
            httpAddress + ":" + device + ":" + "***");
            try{
                var bd = this._restClient.getJSON<JSONBondBridgeDevice>("/v2/devices/" + device, 5);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:
                        // A null body leaves both Name and Type null, but the method still returns
                        // true.
                        this.Name = bd?.name;
                        this.Type = bd?.type;
                        return true;

                    case HttpStatusCode.Unauthorized:
                        this.onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        this.onInvalidDevice?.Invoke();
                        break;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB getDevice {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge getDevice", e);
            }
            return false;
        }
        
        /// <summary>
        /// Returns the parsed properties on a 200, and null on any other status or an exception.
        /// </summary>
        internal JSONBondBridgeProperties getDeviceProperties(String httpAddress, String token, String device){
            this.onConsole?.Invoke("BondBridge getDeviceProperties " + 
            httpAddress + ":" + device + ":" + "***");
            try{
                var bd = this._restClient.getJSON<JSONBondBridgeProperties>("/v2/devices/" + device + "/properties", 5);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:
                        return bd;
                    case HttpStatusCode.Unauthorized:
                        this.onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        this.onInvalidDevice?.Invoke();
                        break;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB getDeviceProperties {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge getDeviceProperties", e);
            }
            return null;
        }
        
        /// <summary>
        /// Reads the same device resource as getDevice, but keeps only its actions list.
        /// </summary>
        public Boolean getDeviceCommands(String httpAddress, String token, String device){
            this.onConsole?.Invoke("BondBridge getDeviceCommands " + 
            httpAddress + ":" + device + ":" + "***");
            
            // Reset before the request, so a failed call leaves Actions empty instead of holding
            // the previous device's list.
            this.Actions = new List<String>();
            try{
                var acts = this._restClient.getJSON<JSONBondBridgeDevice>("/v2/devices/" + device, 5);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:         this.Actions = acts.actions;    
                                                    return true;
                    case HttpStatusCode.Unauthorized:
                        this.onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        this.onInvalidDevice?.Invoke();
                        break;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB getDeviceCommands {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge getDeviceCommands", e);
            }
            return false;
        }
        
        
        /// <summary>
        /// Lists a device's command ids from /v2/devices/{device}/commands through extractIDs; any
        /// failure returns an empty list.
        /// </summary>
        private List<String> getDeviceCommandIDs(String httpAddress, String token, String device){
            this.onConsole?.Invoke("BondBridge getDeviceProperties " + 
            httpAddress + ":" + device + ":" + "***");
            var commands = new List<String>();
            try{
                var acts = this._restClient.getString("/v2/devices/" + device + "/commands", 5);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:         return this.extractIDs(acts);
                    case HttpStatusCode.Unauthorized:
                        this.onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        this.onInvalidDevice?.Invoke();
                        break;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB getDeviceCommandIDs {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge getDeviceCommandIDs", e);
            }
            return commands;
        }

        /// <summary>
        /// Reads the linked device's state into the caller's type T. Any non-200 status goes to the
        /// error pair, and failures return default(T), which is null for class types.
        /// </summary>
        internal T getDeviceState<T>(){
            this.onConsole?.Invoke("BondBridge getState " + 
                                this._httpAddress + ":" + 
                                this._deviceId + ":" + 
                                "***");
            try{
                var state = this._restClient.getJSON<T>("/v2/devices/" + this._deviceId + "/state", 5);
                switch(this._restClient.Response.StatusCode){
                    case HttpStatusCode.OK:
                        return state;
                    default:
                        this.onError?.Invoke(String.Format(
                                    "BondBridge getDevice StatusCode:{0}", 
                                    this._restClient.Response.StatusCode));
                        this.onErrorEncountered?.Invoke(String.Format(
                                    "BB getDeviceState {0}", 
                                    this._restClient.Response.StatusCode));
                        break;
                }
            }
            catch(Exception e){
                this.onException?.Invoke("BondBridge getDeviceState", e);
            }
            return default(T);
        }
        

        /// <summary>
        /// Pulls the keys out of a flat JSON object by splitting text, not by parsing it. For
        /// {"_":"h","ab":{"_":"x"},"cd":{}} it splits on commas, drops the first segment, takes the
        /// text before each ':', skips keys containing '_', and returns ["ab","cd"].
        /// </summary>
        private List<String> extractIDs(String json){
            this.onConsole?.Invoke("BondBridge extractIDs " + json);
            var actions = new List<String>();
            
            var jsdata = json.Split(',');
            // Text with no comma gives an empty list, and the first segment is always dropped.
            if(jsdata.Length <= 1){ return actions; }
            
            for(Int32 n = 1; n < jsdata.Length; n++){
                var item = jsdata[n].Split(':');
                // Keys with an underscore are metadata, not ids.
                if(item[0].Contains("_")){ continue; }
                
                // Splitting "\"ab\"" on quotes gives ["", "ab", ""], so index 1 is the bare key.
                var device = item[0].Split('\"');
                actions.Add(device[1]);
            }
            return actions;
        }
    }
}
