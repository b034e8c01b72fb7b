/*
 * Decides whether the calling assembly is licensed by talking to a license manager it finds on the
 * network. The constructor starts SSDP discovery and a two-hour fallback timer. The first matching
 * multicast message gives the manager's address; discovery then stops, a UDP link opens and a
 * status request goes out, repeated by a ping timer until a license reply arrives. Incoming
 * "M|id|action|data" messages addressed to this id set debugging, relay commands, or update
 * isLicensed and raise onLicensed. setID and Link supply the id and key that outgoing messages
 * carry.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace SOLNOTEC.License{
    public class LicenseKey : IDisposable{
        #region Publics
        /// <summary>
        /// Starts true, so the program runs until a positive or forced answer arrives or the
        /// fallback timer expires. A plain negative "L" reply before expiry is ignored.
        /// </summary>
        public Boolean	                isLicensed { get; set; } = true;
        public Boolean	                isDebugging { get; set; }
        /// <summary>
        /// True when a flag file named after the calling assembly exists.
        /// </summary>
        public Boolean	                isTesting { get; set; } = false;
        
        public String                   ID	            { get; set; }
        #endregion Publics

        #region Privates
        /// <summary>
        /// Null until setID. The ping timer sends nothing while it is empty, and incoming messages
        /// are accepted only when their second field equals it.
        /// </summary>
        private String                  _id { get; set; } = null;
        private String                  _sku { get; set; }
        private String                  _key { get; set; } = "";
        
        /// <summary>
        /// Becomes true when the fallback timer fires; from then on negative "L" replies are
        /// applied.
        /// </summary>
        private Boolean                 _timerExpired { get; set; } = false;
        private SOLNOTECSsdp               _ssdp { get; set; }
        private SOLNOTECUdp                _udp { get; set; }
        private SOLNOTECTimer              _timer { get; set; }
        private SOLNOTECTimer              _ping { get; set; }
        
        /// <summary>
        /// Set once the UDP link to the discovered manager exists; Link(key) sends immediately only
        /// when this is true.
        /// </summary>
        private Boolean                 _isConnected { get; set; }
        /// <summary>
        /// Marks that an "L" reply has arrived, so the follow-up status message goes out at most
        /// once.
        /// </summary>
        private Boolean                 _hasStatus { get; set; }
        
        private Developing              _devFlags { get; set; }
        #endregion Privates
        
        #region Ctor
        /// <summary>
        /// ping is the interval of the repeating status timer, in the same units as the 7200 used
        /// for the two-hour fallback timer.
        /// </summary>
        public LicenseKey(Assembly sender, Int32 ping = 60){
            try{
                // The first comma field of an assembly's full name is its simple name; for
                // "MyModule, Version=..." the SKU is "MyModule" and the flag file is
                // MyModule.flag.
                var adata = sender.FullName.Split(',');
                this._sku = adata[0];
                
                var filename = "/user/Data/ThirdParty/SOLNOTEC/" + adata[0] + ".flag";
                var content = new FileInfo(filename);
                this.isTesting = content.Exists;
                
                this._isConnected = false;
                this._ssdp = new SOLNOTECSsdp();
                // Runs for a multicast message that passed the SSDP filter and turns its LOCATION
                // header into the manager's UDP endpoint.
                this._ssdp.onMCMessageReceived += (s) => {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");
                    
                    // The marker "LOCATION:  " is 11 characters long. Everything after it to the
                    // end of the message is trimmed and split on ':', so host:4000 gives the host
                    // and port 4000, and LOCATION must be the last header.
                    var idx = s.IndexOf("LOCATION:  ");
                    var line = s.Substring(idx + 11).Trim();
                    onConsole?.Invoke("[" + line + "]");
                    
                    var parts = line.Split(':');
                    var ip = parts[0];
                    var port = Convert.ToInt32(parts[1]);
                    
                    onConsole?.Invoke(String.Format("I:{0} P:{1}", ip, port));
                    
                    // Stopping discovery clears its running flag, so this handler does not run
                    // again after the link opens.
                    this._ssdp.Stop();
                    this._udp = new SOLNOTECUdp(ip, port, true);
                    this._udp.onConsole += onConsole;
                    this._udp.onDataString += receiveMessage;
                    this._udp.Start();
                    this._isConnected = true;

                    // "?" asks for status when no key is set yet; "S" sends status together with
                    // the key.
                    var flag = string.IsNullOrEmpty(this._key) ? "?" : "S";
                    sendMessage(this._id, flag, this._sku, this._key);
                    
                    // Repeats the status request until an "L" reply disposes this timer. Each tick
                    // recomputes the flag, so a key set later through Link is picked up.
                    this._ping = new SOLNOTECTimer(ping, true);
                    this._ping.onTimedout += () => {
                        if(String.IsNullOrEmpty(this._id)){ return; }
                        
                        flag = string.IsNullOrEmpty(this._key) ? "?" : "S";
                        sendMessage(this._id, flag, this._sku, this._key);
                    };
                };
                this._ssdp.onUCMessageReceived += (s) => {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };
                this._ssdp.Start();
                /*
                 * Start a 2 hour timer for licensing,
                 * If the Processor loses ethernet, and the license is not received, 
                 * timer will expire license false;
                 */
                this._timer = new SOLNOTECTimer(7200, false);
                // Expiry forces the license off and records the expiry so that later negative
                // replies take effect.
                this._timer.onTimedout += () => {
                    this._timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                };
            }
            catch(Exception e){
                onException?.Invoke("LicenseClient Constructor", e);
            }
        }
        #endregion Ctor
        
        #region Publics
        /// <summary>
        /// Needed before the manager's replies can be matched, because receiveMessage drops every
        /// message whose id field differs.
        /// </summary>
        public void setID(String id){
            onConsole?.Invoke(String.Format("LicenseClient setID {0}:{1}:{2}:{3}", 
                                            id, this._sku, this._id, this._isConnected));
            this._id = id;
        }
        
        /// <summary>
        /// Stores the key. An empty key stops here; otherwise it is sent with action "L" once
        /// connected, and before that the discovery handler sends it with flag "S".
        /// </summary>
        public void Link(String key){
            onConsole?.Invoke(String.Format("LicenseClient Link {0}:{1}:{2}:{3}", 
                                            "***", this._sku, this._id, this._isConnected));
            // Each call adds this handler to the SSDP object again.
            this._ssdp.onException += onException;
            
            this._key = key;
            if(string.IsNullOrEmpty(this._key)) return;
            if(this._isConnected){ sendMessage(this._id, "L", this._sku, this._key); }
        }
        
        /// <summary>
        /// Raises onDispose first, then stops both timers and closes the UDP and SSDP sockets.
        /// </summary>
        public void Dispose(){
            onConsole?.Invoke("LicenseClient Stop");
            try{
                onDispose?.Invoke();
                
                this._timer?.Dispose();
                this._ping?.Dispose();
                
                this._udp?.Dispose();
                this._ssdp?.Dispose();
            }
            catch(Exception e){
                onException?.Invoke("LicenseClient Dispose", e);
            }
        }
        #endregion Publics
        
        #region Privates
        /// <summary>
        /// Sends "C|sender|action|data"; it does nothing while no UDP link exists.
        /// </summary>
        private void sendMessage(String sender, String action, String data){
            try{
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
                this._udp?.Send("C|" + sender + "|" + action + "|" + data);
            }
            catch(Exception e){
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }
        /// <summary>
        /// Sends "C|sender|action|sku|key", e.g. "C|id|S|sku|key". The key appears on the wire but
        /// is masked in the log line.
        /// </summary>
        private void sendMessage(String sender, String action, String sku, String key){
            try{
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku + ":" + "***" + "]");
                this._udp?.Send("C|" + sender + "|" + action + "|"+ sku + "|" + key);
            }
            catch(Exception e){
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }
        
        /// <summary>
        /// Splits the datagram on '|' and acts only on "M" messages whose second field is this
        /// instance's id. The third field picks the action.
        /// </summary>
        private void receiveMessage(String message){
            try{
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");
                var parts = message.Split('|');
                
                if(parts[0] != "M"){ return; } 
                if(parts[1] != this._id){ return; }
                
                var action = parts[2];
                
                switch(action){
                    case "D":
                        // Convert.ToBoolean accepts "True" or "False" in any letter case; any
                        // other text throws and ends in the catch below.
                        isDebugging = Convert.ToBoolean(parts[3]);
                        onConsole?.Invoke(String.Format("LicenseClient Debugging {0}", this.isDebugging));
                        onDebugging?.Invoke();
                        break;
                    case "C":
                        var cmd = "";
                        // Joins every field after the action with a trailing space each, so
                        // "M|id|C|a|b" relays "a b ".
                        for(int i = 3; i < parts.Length; i++){
                            cmd = cmd + parts[i] + ' ';
                        }
                        onConsole?.Invoke("LicenseClient Command " + cmd);
                        onCommand?.Invoke(cmd);
                        break;
                    case "L":
                        // Any license reply ends the ping loop.
                        this._ping?.Dispose();
                        // The first reply triggers one status message carrying the key, when a key
                        // is known.
                        if(!this._hasStatus && !string.IsNullOrEmpty(this._key)){
                            sendMessage(this._id, "S", this._sku, this._key);
                        }
                        this._hasStatus = true;
                        
                        var license = Convert.ToBoolean(parts[3]);
                        // A negative answer is ignored while the fallback timer has not expired,
                        // so isLicensed keeps its current value.
                        if(license == false && this._timerExpired == false){ return; }
                        
                        this.isLicensed = license;
                        
                        if(this.isLicensed){
                            // A positive license stops the fallback timer, so it can no longer
                            // force the license off.
                            this._timer?.Dispose();
                        }
                        
                        onConsole?.Invoke(String.Format("LicenseClient Licensed {0}", this.isLicensed));
                        onLicensed?.Invoke();
                        break;
                    case "F":
                        // "F" sets the license directly, bypassing the timer check that "L"
                        // applies.
                        this.isLicensed = Convert.ToBoolean(parts[3]);
                        onConsole?.Invoke(String.Format("LicenseClient Licensed {0}", this.isLicensed));
                        onLicensed?.Invoke();
                        break;
                }
            }
            catch(Exception e){
                onException?.Invoke("LicenseClient receiveMessage", e);
            }
        }
        #endregion Privates

        public Action<String>           onConsole;
        public Action<String, Exception>onException;
        public Action                   onLicensed;
        public Action                   onDebugging;
        public Action<String>           onCommand;
        public Action                   onDispose;
    }
    /// <summary>
    /// Loads optional key-value development settings from a JSON flag file; without the file the
    /// list stays empty.
    /// </summary>
    public class Developing{
        public Boolean                  isDeveloping { 
            get{
                // True when the flag file held at least one entry.
                return this._values.Count > 0;
            }
        }
        
        private List<DebugEntry>        _values { get; set; } = new List<DebugEntry>();
        
        public Developing(){
            var filename = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            var flagfile = new System.IO.FileInfo(filename);
            if(flagfile.Exists == false){ return; }
            
            var flagdata = System.IO.File.ReadAllText(filename);
            // The file must hold a JSON array of objects with key and value fields.
            this._values = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DebugEntry>>(flagdata);
        }
        
        /// <summary>
        /// Returns the value of the first entry whose key matches, or useInstead when none matches.
        /// </summary>
        public String getParameter(String key, String useInstead = ""){
            var xx = this._values.Find(x => x.key == key);
            return xx == null ? useInstead : xx.value;
        }
        
        /// <summary>
        /// Same lookup, converted with Convert.ToInt32, so a non-numeric value throws.
        /// </summary>
        public Int32 getParameter(String key, Int32 useInstead = 0){
            var xx = this._values.Find(x => x.key == key);
            return xx == null ? useInstead : Convert.ToInt32(xx.value);
        }
    }
    /// <summary>
    /// One key-value pair read from the development flag file.
    /// </summary>
    public class DebugEntry{
        public String                   key             { get; set; }
        public String                   value           { get; set; }
        
    }
}
