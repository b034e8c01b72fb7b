/*
 * Talks to a Bond bridge over its local HTTP API and a UDP push channel, turning its devices and
 * groups into device objects. Link prepares the HTTP client, loadDevices reads each device and
 * group, addDevice builds, links and registers a typed object plus any lights it exposes, and
 * startBpup opens the listener. Device objects call back into getProperties, getState and
 * setAction, which share the http client, so Link must succeed first. UDP lines from the bridge
 * are queued and handled one at a time by handleMessage, which routes state to the matching
 * device.
 */
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json;


namespace SOLNOTEC.Devices
{           
    public partial class SOLNOTECBondBridge : SOLNOTECBaseActions
    {
        /// <summary>
        /// Port on the bridge that the keep-alives are sent to; pushes come back to the listener's
        /// own local port.
        /// </summary>
        public const int                                bpupPort                = 30007;
        /// <summary>
        /// Interval handed to the keep-alive timer in startBpup.
        /// </summary>
        public const int                                keepAliveSeconds    = 60;
        
        public Action                                   onInvalidDevice;
        public Action<string>                           onErrorEncountered;

        private SOLNOTECHttp                               http;
        private SOLNOTECUdpListener                        udp;
        private string                                  address = string.Empty;
        private string                                  token = string.Empty;
        private IPEndPoint                              bpupEndPoint;
        private SOLNOTECTimer                              keepAliveTimer;
        /// <summary>
        /// Filled by addDevice and searched by handleMessage when the queue delivers a line.
        /// </summary>
        private List<IBBDevice>                         deviceList = new List<IBBDevice>();
        /// <summary>
        /// Created by startBpup and fed by receiveData; each dequeued line goes to handleMessage.
        /// </summary>
        private PCQueue<string>                         queue;
        /// <summary>
        /// Stays empty until a push message carries a non-empty B value.
        /// </summary>
        private string                                  bondId = string.Empty;

        public SOLNOTECBondBridge()
        {
        }
        
        // Properties
        public List<IBBDevice> Devices
        {
            get => deviceList;
            set => deviceList = value;
        }

        public string BondID => bondId;

        // Methods

        private void setBondId(string b)
        {
            bondId = b;
        }
        
        public override void Dispose()
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.Dispose");
            // The timer, UDP listener and queue stop before the HTTP client is released. Setting
            // http to null makes a second Dispose do nothing for it.
            this.stopBpup();
            http?.Dispose();
            http = null;
        }

        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke($" -SOLNOTECBondBridge.setConsole");
            // Components that do not exist yet get the console later from Link, startBpup or
            // addDevice, each of which copies onConsole.
            if (http != null) http.onConsole = console;
            if (udp != null) udp.onConsole = console;
            if (queue != null) queue.onConsole = console;
            // Cast assumes every listed device derives from SOLNOTECBaseDevice; anything else
            // throws here.
            foreach (var dev in this.Devices)
            {
                ((SOLNOTECBaseDevice)dev).onConsole = console;
            }
        }

        public void Link(string httpAddress, string localToken)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.Link {httpAddress} {SOLNOTECHttp.Mask(localToken, 4)}");
            try
            {
                onBegin?.Invoke();
                // Each validation failure fires its event and returns without onEnd, leaving any
                // earlier connection untouched.
                if (string.IsNullOrEmpty(httpAddress))
                {
                    onInvalidIP?.Invoke();
                    return;
                } 
                if (string.IsNullOrEmpty(localToken))
                {
                    onInvalidToken?.Invoke();
                    return;
                }

                // A repeated Link tears down the previous listener and client, so only one of each
                // exists.
                this.stopBpup();
                http?.Dispose();

                this.http = new SOLNOTECHttp(false);
                this.http.onConsole = onConsole;
                this.http.onException = onException;
                this.http.onInvalidConnection = onInvalidIP;
                this.http.onInvalidUri = onInvalidIP;
                // The HTTP link must succeed before the token header is added; failure reports an
                // invalid address and stops. The request paths are relative to this base (/v2/).
                if (!this.http.Link($"http://{httpAddress}/v2/", 10))
                {
                    // A failed HTTP link also returns without onEnd, after the previous listener
                    // and client are already gone.
                    onInvalidIP?.Invoke();
                    return;
                }
                this.http.AddDefaultHeader("BOND-Token", localToken);
                // Address and token are stored only after the link succeeds; startBpup reads
                // address to find the push endpoint.
                address = httpAddress;
                token = localToken;
                // Devices load before the listener starts, so every push that is handled is
                // matched against a complete list.
                this.loadDevices();
                this.startBpup();
                // onEnd fires even if some devices failed to load, because those failures are
                // reported through their own events.
                onEnd?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.Link", e);
            }
        }

        private void loadDevices()
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.loadDevices");
            // A fresh list replaces the old one, so a re-link drops earlier device objects; this
            // method raises no removal event for them.
            this.Devices = new List<IBBDevice>();

            try
            {
                // Devices are read before groups. An entry that fails to read or has an unknown
                // type is skipped, and loading goes on.
                foreach (var id in this.getIds("devices"))
                {
                    var entry = new BondBridgeEntry();
                    if (this.readDevice(id, entry))
                        this.addDevice(entry);
                }

                foreach (var id in this.getIds("groups"))
                {
                    var entry = new BondBridgeEntry() { isGroup = true };                    
                    if (this.readGroup(id, entry))
                        this.addDevice(entry);
                }
            }
            catch (Exception e)
            {
                // An exception stops loading the remaining entries but keeps the ones already
                // added.
                onException?.Invoke($" -SOLNOTECBondBridge.loadDevices", e);
            }
        }

        private void addDevice(BondBridgeEntry entry)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.addDevice {entry}");

            IBBDevice dev = null;

            switch (entry.Type)
            {
                case BondBridgeDeviceTypes.device:
                case BondBridgeDeviceTypes.smartSwitch:
                case BondBridgeDeviceTypes.heater:
                    // Plain devices, smart switches and heaters share the generic BondBridgeDevice
                    // class.
                    dev = new BondBridgeDevice(this, entry);
                    break;

                case BondBridgeDeviceTypes.fan:
                    dev = new BondBridgeFan(this, entry);
                    break;

                case BondBridgeDeviceTypes.fireplace:
                    dev = new BondBridgeFirePlace(this, entry);
                    break;

                case BondBridgeDeviceTypes.shades:
                    dev = new BondBridgeShades(this, entry);
                    break;

                case BondBridgeDeviceTypes.light:
                    dev = new BondBridgeLight(this, entry);
                    break;

                case BondBridgeDeviceTypes.bidet:
                    dev = new BondBridgeBidet(this, entry);
                    break;

                default:
                    return;
            }

            ((SOLNOTECBaseDevice)dev).onConsole = onConsole;
            ((SOLNOTECBaseDevice)dev).onException = onException;
            // Link runs before the device is listed and announced, so onAdd receives a device that
            // is already linked.
            dev.Link();
            this.Devices.Add(dev);
            onAdd?.Invoke((SOLNOTECBaseDevice)dev);

            // Also spin off any lights as separate light devices
            var lights = getLights(dev);
            // Lights are listed right after their parent. The cast throws if a light does not
            // implement IBBDevice.
            foreach (var light in lights)
            {
                light.onConsole = onConsole;
                light.onException = onException;
                this.Devices.Add((IBBDevice)light);
                onAdd?.Invoke((SOLNOTECBaseDevice)light);
            }
        }

        private List<BondBridgeFeatureLight> getLights(IBBDevice device)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.getLights  {device.ID}");
            // A device without lights yields an empty list, so callers can loop over the result
            // without null checks.
            return (device as IBBLights)?.Lights ?? new List<BondBridgeFeatureLight>();
        }

        private List<string> getIds(string subpath)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.getIds {subpath}");

            var devices = new List<string>();

            try
            {
                var json = http.getJSON<Dictionary<string, object>>(subpath, 3);
                switch (http.Response?.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // Only keys of exactly eight letters or digits count as IDs: "1a2b3c4d" is
                        // kept and "_" is dropped.
                        if (json != null) devices.AddRange(json.Where(kv => Regex.IsMatch(kv.Key, @"^[a-zA-Z0-9]{8}$")).Select(kv => kv.Key));
                        return devices;

                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        // A 404 means a bad address only for the device list, which is the first
                        // request loadDevices makes; a missing group list just yields no groups.
                        if (subpath == "devices") onInvalidIP?.Invoke();
                        break;

                    default:
                        this.reportError($" -SOLNOTECBondBridge.getIds {subpath}");
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.getIds", e);
            }
            // Each failure path returns the empty list, so loadDevices simply loads nothing of
            // that kind.
            return devices;
        }

        /// <summary>
        /// Maps the bridge's type code to a device type. Any other code gives null, and the caller
        /// skips the entry.
        /// </summary>
        private static BondBridgeDeviceTypes? parseType(string devType)
        {
            switch (devType)
            {
                case "CF": return BondBridgeDeviceTypes.fan;
                case "FP": return BondBridgeDeviceTypes.fireplace;
                case "MS": return BondBridgeDeviceTypes.shades;
                case "GX": return BondBridgeDeviceTypes.device;
                case "LT": return BondBridgeDeviceTypes.light;
                case "BD": return BondBridgeDeviceTypes.bidet;
                case "SS": return BondBridgeDeviceTypes.smartSwitch;
                case "H": return BondBridgeDeviceTypes.heater;
            }
            return null;
        }

        private bool readDevice(string id, BondBridgeEntry entry)
        {
            onConsole?.Invoke($" -BondBridgeDriver.readDevice {id}");

            try
            {
                var json = http.getJSON<JSONBondBridgeDevice>($"devices/{id}", 5);
                switch (http.Response?.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // A null body counts as a failed read, even with a 200 status.
                        if (json == null) return false;
                        entry.ID = id;
                        entry.Name = json.name;
                        entry.SubType = json.subtype;
                        // Actions default to an empty list, so capability checks on the entry work
                        // for devices that report no actions.
                        entry.Actions = json.actions ?? new List<string>();
                        var type = parseType(json.type);
                        // The entry is left partly filled here, but returning false makes
                        // loadDevices discard it.
                        if (type == null)
                        {
                            onConsole?.Invoke($" -BondBridgeDriver.readDevice {id} Unmatched type: {json.type}");
                            return false;
                        }
                        entry.Type = (BondBridgeDeviceTypes)type;
                        return true;

                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;

                    default:
                        this.reportError($" -SOLNOTECBondBridge.readDevice");
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.readDevice", e);
            }

            return false;
        }

        private bool readGroup(string id, BondBridgeEntry entry)
        {
            onConsole?.Invoke($" -BondBridgeDriver.readGroup {id}");
            try
            {
                var json = http.getJSON<JSONBondBridgeGroup>($"groups/{id}", 5);
                switch (http.Response?.StatusCode)
                {
                    case HttpStatusCode.OK:
                        if (json == null) return false;

                        // Only groups whose members all share one type are used. A group with no
                        // types, or with several such as ["CF", "LT"], is skipped.
                        if (json.types == null || json.types.Count != 1)
                        {
                            onConsole?.Invoke($" -BondBridgeDriver.readGroup {id} {json.name} may have mixed types: " + string.Join(", ", json.types ?? new List<string>()));
                            return false;
                        }

                        var type = parseType(json.types[0]);
                        if (type == null)
                        {
                            onConsole?.Invoke($" -BondBridgeDriver.readGroup {id} {json.name} Unmatched type: {json.types[0]}");
                            return false;
                        }
                        
                        entry.ID = id;
                        entry.Name = json.name;
                        entry.Type = (BondBridgeDeviceTypes)type;
                        entry.Actions = json.actions ?? new List<string>();
                        // Members feed getProperties, which reads each member's properties when
                        // the entry is a group.
                        entry.Members = json.devices ?? new List<string>();
                        return true;

                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;

                    default:
                        this.reportError($" -SOLNOTECBondBridge.readGroup");
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.readGroup", e);
            }
            return false;
        }

        internal JSONBondBridgeProperties getProperties(IBBDevice device)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.getProperties {device.Device}");
            // readProperties never returns null, so the fields below can be read without checks.
            var json = this.readProperties(device.Device.Path);
            // A single device uses its own properties unchanged.
            if (!device.Device.isGroup) return json;

            // Get mininum max values amongst device
            foreach (var member in device.Device.Members)
            {
                // Reading stops once all seven limits have a value, so a group that reports all of
                // them itself reads no members.
                if (json.max_speed != null && json.max_flame != null && json.max_fpfan_speed != null && json.min_color_temp != null && json.max_color_temp != null && json.min_tilt != null && json.max_tilt != null)
                    break;

                var memberProperties = this.readProperties($"devices/{member}");
                // Upper limits take the smallest value and lower limits the largest, giving the
                // range every member supports. For example, max_tilt null followed by 90 and 80
                // from two members ends at 80.
                json.max_speed = min(json.max_speed, memberProperties.max_speed);
                json.max_flame = min(json.max_flame, memberProperties.max_flame);
                json.max_fpfan_speed = min(json.max_fpfan_speed, memberProperties.max_fpfan_speed);
                json.max_color_temp = min(json.max_color_temp, memberProperties.max_color_temp);
                json.max_tilt = min(json.max_tilt, memberProperties.max_tilt);

                json.min_color_temp = max(json.min_color_temp, memberProperties.min_color_temp);
                json.min_tilt = max(json.min_tilt, memberProperties.min_tilt);
            }
            return json;
        }

        private static int? min(int? left, int? right)
        {
            // A null side counts as absent: min(null, 5) is 5, min(3, 5) is 3, and two nulls stay
            // null.
            if (left == null || right == null) return left ?? right;
            return Math.Min((int)left, (int)right);
        }

        private static int? max(int? left, int? right)
        {
            if (left == null || right == null) return left ?? right;
            return Math.Max((int)left, (int)right);
        }

        private JSONBondBridgeProperties readProperties(string path)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.readProperties {path}");
            try
            {
                var json = http.getJSON<JSONBondBridgeProperties>($"{path}/properties", 5);
                switch (http.Response?.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // A null body still yields an empty properties object; its null fields
                        // mean the value was not reported.
                        return json ?? new JSONBondBridgeProperties();

                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;

                    default:
                        this.reportError($" -SOLNOTECBondBridge.readProperties");
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.readProperties", e);
            }
            return new JSONBondBridgeProperties();
        }

        internal T getState<T>(IBBDevice device)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.getState {device.Device}");
            try
            {
                // T must match the JSON of the device's state.
                var json = http.getJSON<T>($"{device.Device.Path}/state", 5); 
                switch (http.Response?.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return json;

                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;
                    default:
                        this.reportError($" -SOLNOTECBondBridge.getState ");
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.getState", e);
            }
            // Any failure returns default(T), which is null for reference types, so callers must
            // handle it.
            return default(T);
        }

        internal bool setAction(IBBDevice device, string command, object arg = null)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.setAction {device.Device.ID} {command} {(arg == null ? string.Empty : JsonConvert.SerializeObject(arg))}");
            try
            {
                // With an argument the body wraps it; without one a JSONBondBridgeNull object is
                // sent. For example, setTiltPosition with 0.5 on the range 0 to 90 sends 45 as the
                // argument.
                var payload = arg != null ? new JSONBondBridgeArgument() { argument = arg } : (object)new JSONBondBridgeNull();
                http.putJSON($"{device.Device.Path}/actions/{command}", payload, 1);
                switch (http.Response?.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.NoContent: // Success, but nothing to send back
                        return true;

                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;

                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;

                    default:
                        this.reportError($" -SOLNOTECBondBridge.setAction {command}");
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.setAction", e);
            }
            // Returns false on any failure; the events above have already reported it.
            return false;
        }

        private void reportError(string api)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.reportError {api}");
            // Without a response the text is "Unable to connect"; otherwise it is the code and its
            // name, such as "500 InternalServerError".
            string error = http.Response == null ? "Unable to connect" : $"{(int)http.Response.StatusCode} {http.Response.StatusCode}";
            // The same error goes to both onError and onErrorEncountered, with different prefixes.
            onError?.Invoke($"API ERROR: {api} :: {error}");
            onErrorEncountered?.Invoke($" -SOLNOTECBondBridge.reportError {api} {error}");
        }

        private void startBpup()
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.startBpup {address}:{bpupPort}");
            try
            {
                // Let's ensure that the target is an IP address and not domain
                var ipaddress = address.Split(':')[0];
                IPAddress ip;
                // Any port in the stored address is dropped first, so "host:80" becomes "host"; a
                // name that is not an IP address is resolved through DNS.
                if (!IPAddress.TryParse(ipaddress, out ip))
                {
                    // Try to resolve the IP
                    var iphostentry = Dns.GetHostAddresses(ipaddress);
                    // Takes the first resolved address whose text has no "::". If there is none,
                    // the invalid-address event fires and no listener starts.
                    var iphost = iphostentry.FirstOrDefault(i => !i.ToString().Contains("::"));
                    if (iphost == null)
                    {
                        onInvalidIP?.Invoke();
                        return;
                    }
                    ip = iphost;
                }

                // Set up our sockets
                bpupEndPoint = new IPEndPoint(ip, bpupPort);
                queue = new PCQueue<string>("BondBridge", ThreadPriority.Highest, 100);
                queue.onConsole = onConsole;
                queue.onException = onException;
                // The queue is in place before the listener starts, so receiveData has somewhere
                // to put the first push.
                queue.onDequeued = handleMessage;

                // Any free local port: the keep-alives go out from it and the pushes come back to it.
                udp = new SOLNOTECUdpListener(0);
                udp.onConsole = onConsole;
                udp.onException = onException;
                udp.onDataString = receiveData;
                udp.Start();
                // One keep-alive goes out at once; the timer below repeats it.
                sendKeepAlive();

                // Set up a timer to renew this with the Bond
                this.keepAliveTimer = new SOLNOTECTimer(sendKeepAlive, keepAliveSeconds, true, false);
            }
            catch (Exception e)
            {
                // An exception here leaves whatever parts were already created; stopBpup on the
                // next Link or Dispose removes them.
                onException?.Invoke($" -SOLNOTECBondBridge.startBpup", e);
            }
        }

        private void stopBpup()
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.stopBpup: stopping keepalives");
            // The timer stops first so it cannot send through a listener that is being disposed.
            // Each field is nulled, so a repeated call does nothing.
            keepAliveTimer?.Dispose();
            keepAliveTimer = null;
            udp?.Dispose();
            udp = null;
            queue?.Dispose();
            queue = null;
        }

        private void sendKeepAlive()
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.sendKeepAlive");
            // Does nothing while no listener exists, because of the null-conditional call.
            this.udp?.Send("09874bda-b3d0-40f3-8770-289c5be4f6b3", this.bpupEndPoint);
        }

        private void handleMessage(string data)
        {
            onConsole?.Invoke($" -SOLNOTECBondBridge.handleMessage {data}");
            try
            {
                // Handles one queued line at a time. A line that is not valid JSON throws and is
                // reported through onException.
                var bpup = JsonConvert.DeserializeObject<JSONBondBridgeBPUPResponse>(data);
                if (bpup == null) return;
                // A non-empty B is stored as BondID before any other check, even when the message
                // reports an error.
                if (!string.IsNullOrEmpty(bpup.B)) this.setBondId(bpup.B);
                if (!string.IsNullOrEmpty(bpup.err_id))
                {
                    onError?.Invoke($"ERROR [{bpup.err_id}]: {bpup.err_msg}");
                    return;
                }
                // Messages with an empty t or a null b are ignored.
                if (string.IsNullOrEmpty(bpup.t) || bpup.b == null) return; // Not a state update

                var paths = bpup.t.Split('/');
                // Only device or group state paths pass. "devices/1a2b3c4d/state" splits into
                // three parts and is handled; "devices/1a2b3c4d/properties" is not.
                if (paths.Length < 3 || (paths[0] != "devices" && paths[0] != "groups") || paths[2] != "state") return; // we're not interested

                var isGroup = paths[0] == "groups";

                // The group flag is part of the match, so a device and a group with the same ID
                // stay apart.
                var dev = this.Devices.FirstOrDefault(d => d.Device.isGroup == isGroup && d.Device.ID == paths[1]);
                if (dev == null) return; // nothing to update

                var lights = this.getLights(dev);
                // Each light's text is captured before the update, so lights that changed can be
                // found afterwards.
                var oldLights = lights.Select(l => l.ToString()).ToList();

                dev.updateState(bpup.b); // handles lights as well
                // The parent device is announced on every push, whether or not it changed.
                onUpdate?.Invoke((SOLNOTECBaseDevice)dev);
                for (int v = 0; v < lights.Count; v++)
                {
                    // Only lights whose text differs after the update are announced; the list is
                    // the same object that updateState changed.
                    if (lights[v].ToString() != oldLights[v]) onUpdate?.Invoke((SOLNOTECBaseDevice)lights[v]);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($" -SOLNOTECBondBridge.handleMessage: {data}", e);
            }
        }

        private void receiveData(IPEndPoint address, string data)
        {
            // Packets from any host other than the address in bpupEndPoint are dropped.
            if (!address.Address.Equals(bpupEndPoint.Address)) return;
            // One datagram may hold several newline-separated messages. Empty lines are dropped,
            // and each line is handled later through the queue rather than on the receive path.
            foreach (var line in data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                queue?.Enqueue(line);
        }
    }
}
