/*
 * Connects to a bridge over its local HTTP API, builds one device object per discovered device,
 * sends actions for them, and applies state pushed over UDP. Link must run first: it checks the
 * address and token, creates the shared HTTP client with the token header, discovers devices and
 * enables broadcasting. It then replaces the message queue and starts the UDP listener. Datagrams
 * that pass the filters in Udp_onDataString are enqueued, then handled in Messages_onDequeued,
 * which finds the device by ID and calls its updateState. Each request method reads the shared
 * client's Response.StatusCode right after its call and maps 401 to onInvalidToken and 404 to an
 * address or device event.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SOLNOTEC.Devices
{

    public class SOLNOTECBondBridge : SOLNOTECBaseActions
    {
        #region Public Properties

        /// <summary>
        /// Raised for an empty address, a failed client link, a 404 on the device list, and through
        /// the HTTP client's connection and URI events.
        /// </summary>
        public System.Action onInvalidAddress;
        /// <summary>
        /// Raised for an empty token or any 401 reply.
        /// </summary>
        public System.Action onInvalidToken;
        /// <summary>
        /// Raised on a 404 for a single-device request.
        /// </summary>
        public System.Action onInvalidDevice;
        /// <summary>
        /// Receives the text for unexpected status codes, alongside onError.
        /// </summary>
        public System.Action<string> onErrorEncountered;

        /// <summary>
        /// checkDevice swaps in a new list on each Link; incoming updates search whichever list is
        /// current.
        /// </summary>
        public List<IBBDevice> Devices { get => devices; set => devices = value; }

        #endregion

        #region Private Members

        /// <summary>
        /// Null until Link creates the listener; the null-conditional calls in Dispose allow for
        /// that.
        /// </summary>
        SOLNOTECUdpListener udp                                               = null;

        /// <summary>
        /// Link replaces this instance with a fresh client before any request is made.
        /// </summary>
        SOLNOTECHttp _http                                                     = new SOLNOTECHttp();

        /// <summary>
        /// Stored by Link after the client is set up; IsFromBridge rejects every datagram while
        /// this is empty.
        /// </summary>
        string _host                                                        = String.Empty;
        string _token                                                       = String.Empty;

        /// <summary>
        /// Null until Link; holds raw update datagrams between the UDP callback and
        /// Messages_onDequeued.
        /// </summary>
        PCQueue<string> _udpData                                            = null;

        List<IBBDevice> devices                                             = new List<IBBDevice>();
        bool _isTesting                                                     = false;
        #endregion

        #region Public Methods

        public SOLNOTECBondBridge() : base() { }
        #endregion

        #region Private Methods
        /// <summary>
        /// Getter and setter pairs are same-named overloads: the form with no argument reads the
        /// field, and the one-argument form writes it.
        /// </summary>
        private string Host() => _host;
        private void Host(string s) => _host = s;

        private string Token() => _token;
        private void Token(string s) => _token = s;

        private SOLNOTECHttp Http() => _http;
        private void Http(SOLNOTECHttp o) => _http = o;

        private SOLNOTECUdpListener Udp() => udp;
        private void Udp(SOLNOTECUdpListener o) => udp = o;

        private PCQueue<string> Messages() => _udpData;
        private void Messages(PCQueue<string> o) => _udpData = o;

        private bool IsTesting() => _isTesting;
        private void IsTesting(bool b) => _isTesting = b;
        #endregion

        #region SOLNOTEC Overrides

        public override void Dispose()
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::Dispose()");
            Http()?.Dispose();
            Udp()?.Dispose();
        }

        #endregion


        #region Control
        public void Link( string httpAddress,  string localToken, bool isTesting = false)
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::Link(...), httpAddress: {httpAddress}, token: ***, isTesting: {isTesting}");

            try
            {

                // Neither early return below raises onEnd, so a caller can see onBegin without a
                // matching onEnd.
                onBegin?.Invoke();

                IsTesting(isTesting);

                if (String.IsNullOrEmpty(httpAddress))
                {
                    onInvalidAddress?.Invoke();
                    return;
                }

                if (String.IsNullOrEmpty(localToken))
                {
                    onInvalidToken?.Invoke();
                    return;
                }

                Http(new SOLNOTECHttp());
                if(IsTesting()) Http().onConsole += this.onConsole;
                Http().onException += this.onException;
                Http().onInvalidConnection += onInvalidAddress;
                Http().onInvalidUri += onInvalidAddress;

                if (!Http().Link($"http://" + httpAddress + $":80/v2", 180, "application/json"))
                {
                    onInvalidAddress?.Invoke();
                }

                // Added before discovery, since every later request on this client carries the
                // token header.
                Http().AddDefaultHeader($"BOND-Token", localToken);

                Host(httpAddress);
                Token(localToken);

                // Setup
                checkDevice();
                // The UDP listener starts only after discovery, so devices is filled before any
                // pushed update is matched.
                actBPUP();

                // Udp Messages
                Udp()?.Dispose();
                // The handler is detached before the old queue is disposed, so a repeated Link
                // leaves one queue with one handler.
                if (Messages() != null) Messages().onDequeued -= Messages_onDequeued;
                Messages()?.Dispose();
                Messages(new PCQueue<string>($"bridgeUpdMessages", System.Threading.ThreadPriority.Highest, 100));
                Messages().onDequeued += Messages_onDequeued;

                // Listens on UDP port 30007; incoming text goes to Udp_onDataString.
                Udp (new SOLNOTECUdpListener(30007));
                if (IsTesting()) Udp().onConsole += this.onConsole;
                Udp().onException += this.onException;
                Udp().onDataString += Udp_onDataString;
                Udp().Link();
                Udp().Start();

                onEnd?.Invoke();
            }
            catch ( Exception e ) { onException?.Invoke($"SOLNOTECBondBridge::Link()", e); }
        }

        private void checkDevice()
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::checkDevice()");

            // The list is replaced before any request, so a failed discovery leaves it empty
            // rather than stale.
            devices = new List<IBBDevice>();

            try
            {

                var IDs = getDevices();

                foreach (var ID in IDs)
                {
                    var entry       = new BondBridgeEntry();
                    // The result is discarded: after a failed lookup the entry keeps its defaults,
                    // and the Type switch below decides whether it is still wrapped.
                    _                = setEntity(ID, entry);

                    IBBDevice iface = null;
                    switch (entry.Type)
                    {
                        case BondBridgeDeviceTypes.device:
                            iface = new BondBridgeDevice(this, entry, IsTesting());
                            break;
                        case BondBridgeDeviceTypes.fan:
                            iface = new BondBridgeFan(this, entry, IsTesting());
                            break;
                        case BondBridgeDeviceTypes.fireplace:
                            iface = new BondBridgeFirePlace(this, entry, IsTesting());
                            break;
                        case BondBridgeDeviceTypes.shades:
                            iface = new BondBridgeShades(this, entry, IsTesting());
                            break;
                        case BondBridgeDeviceTypes.light:
                            iface = new BondBridgeLight(this, entry, IsTesting());
                            break;
                        case BondBridgeDeviceTypes.bidet:
                            iface = new BondBridgeBidet(this, entry, IsTesting());
                            break;
                        // A Type value with no wrapper skips the rest of the loop, so it gets no
                        // events, no Link call and no onAdd.
                        default:
                            continue;
                    }

                    // Each wrapper gets console events (test mode only) and exception events, is
                    // linked, is announced through onAdd, and is then added. An exception here
                    // ends the whole loop, because the catch sits outside it.
                    if (IsTesting()) ((SOLNOTECBaseDevice)iface).onConsole += this.onConsole;
                    ((SOLNOTECBaseDevice)iface).onException += this.onException;
                    iface.Link();
                    onAdd?.Invoke((SOLNOTECBaseDevice)iface);
                    devices.Add(iface);
                }
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::checkDevice()", e); }
        }

        /// <summary>
        /// Get a list of devices defined in the Bond Bridge
        /// </summary>
        private List<string> getDevices()
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::getDevices()");

            List<string> IDs = new List<string>();

            try
            {
                var d = Http().getJSON<Dictionary<string, object>>($"/devices", 3);

                switch (Http().Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // Keys containing '_' are dropped, so of the keys "abc" and "_" only "abc"
                        // is returned.
                        IDs.AddRange(d.Where(i => !i.Key.Contains('_')).Select(i => i.Key));
                        return IDs;
                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        onInvalidAddress?.Invoke();
                        break;
                    default:
                        onError?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                        onErrorEncountered?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                        break;
                }
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::getDevices(): ", e); }
            // Any non-200 reply or exception returns the empty list, and checkDevice then builds
            // no devices.
            return IDs;
        }

        /// <summary>
        /// Sends a PUT to /devices/{ID}/actions/{subPath} with obj as the body; for ID "abc" and
        /// subPath "X" the path is "/devices/abc/actions/X". The reply body is ignored and only the
        /// status code is checked. Errors go to events and never reach the caller.
        /// </summary>
        internal void actBridge(IBBDevice iface, string subPath, object obj)
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::postJSON(...)");

            try
            {

                Http().putJSON<JSONBondBridgeDevice>($"/devices/" + iface.Device.ID + $"/actions/" + subPath, obj, 3);
                switch (Http().Response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;
                    case HttpStatusCode.OK:
                        break;
                    default:
                        onError?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                        onErrorEncountered?.Invoke($"Unexpected Put Devices: {Http().Response.StatusCode}");
                        break;
                }
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::postJSON(): ", e); }
        }

        /// <summary>
        /// Fills o from a GET of one device and returns true only on a 200 reply.
        /// </summary>
        private bool setEntity(string ID, BondBridgeEntry o)
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::setEntity: " + ID);

            try
            {

                var data = Http().getJSON<JSONBondBridgeDevice>($"/devices/" + ID, 5);
                var statusCode = Http().Response.StatusCode;

                switch (statusCode)
                {
                    case HttpStatusCode.OK:
                        // data may be null even on a 200 reply, which leaves Name and Actions
                        // null.
                        o.Name = data?.name;
                        o.ID = ID;
                        // Maps the bridge's two-letter type code; an unknown or missing code
                        // leaves o.Type unchanged.
                        switch (data?.type)
                        {
                            case "CF": { o.Type = BondBridgeDeviceTypes.fan; break; }
                            case "FP": { o.Type = BondBridgeDeviceTypes.fireplace; break; }
                            case "MS": { o.Type = BondBridgeDeviceTypes.shades; break; }
                            case "GX": { o.Type = BondBridgeDeviceTypes.device; break; }
                            case "LT": { o.Type = BondBridgeDeviceTypes.light; break; }
                            case "BD": { o.Type = BondBridgeDeviceTypes.bidet; break; }
                            default: break;
                        }
                        o.Actions = data?.actions;
                        return true;
                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;
                    default:
                        onError?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                        onErrorEncountered?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                        break;
                }
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::getDevices(): ", e); }
            return false;
        }

        /// <summary>
        /// Takes the ID from the device wrapper and delegates to the lookup by ID.
        /// </summary>
        internal JSONBondBridgeProperties getProperties(IBBDevice iFace) => getProperties(iFace.Device.ID);

        private JSONBondBridgeProperties getProperties(string ID)
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::getData: " + ID);

            try
            {

                var data = Http().getJSON<JSONBondBridgeProperties>($"/devices/" + ID + $"/properties" ,5);

                switch (Http().Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return data;
                    case HttpStatusCode.Unauthorized:
                        onInvalidToken?.Invoke();
                        break;
                    case HttpStatusCode.NotFound:
                        onInvalidDevice?.Invoke();
                        break;
                    default:
                        onError?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                        onErrorEncountered?.Invoke($"Unexpected Get Properties: {Http().Response.StatusCode}");
                        break;
                }
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::getProperties(): ", e); }
            // Null on any non-200 reply or exception.
            return null;
        }

        /// <summary>
        /// Reads /devices/{ID}/state as T. Any non-200 code, 401 and 404 included, goes only to the
        /// generic error events, and a failure returns default(T).
        /// </summary>
        private T getState<T>(string ID)
        {
            onConsole?.Invoke($"SOLNOTECBondBridge::getState: " + ID);

            try
            {
                var data = Http().getJSON<T>($"/devices/" + ID + $"/state", 5);

                if (Http().Response.StatusCode == HttpStatusCode.OK)
                    return data;

                onError?.Invoke($"Unexpected Get Devices: {Http().Response.StatusCode}");
                onErrorEncountered?.Invoke($"Unexpected Get State: {Http().Response.StatusCode}");

            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::getState()", e); }
            return default;
        }

        private void actBPUP()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECBondBridge::actBPUP()");

                var bpup = new JSONBondBridgeBPUP();

                // PATCHes a body with broadcast set to true; the reply body is ignored and only
                // the status code is checked.
                Http().patchJSON<JSONBondBridgeError>($"/api/bpup", bpup, 3);

                if (Http().Response.StatusCode == HttpStatusCode.OK)
                    return;

                onError?.Invoke($"Unexpected Action Status Code: {Http().Response.StatusCode}");
                onErrorEncountered?.Invoke($"Unexpected Actions: {Http().Response.StatusCode}");

            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::actBPUP()", e); }
        }
        #endregion

        #region BondBridgeMessaging Events
        private void Messages_onDequeued(string s)
        {
            try
            {
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBondBridgeBPUPResponse>(s);
                // Messages without a topic or a body are dropped without any event.
                if (data == null || String.IsNullOrEmpty(data.t) || data.b == null)
                    return;

                // For example, t = "devices/abc/update" splits into "devices", "abc" and "update",
                // and "abc" is the ID looked up; a t with no '/' is dropped.
                var location = data.t.Split('/');
                if (location.Length < 2 || String.IsNullOrEmpty(location[1]))
                    return;

                onConsole?.Invoke($"SOLNOTECBondBridge::Messages_onDequeued update: {data.t}, {location[1]}");

                // IDs not in the current devices list are ignored.
                var device = this.devices.FirstOrDefault(d => d.Device.ID == location[1]);
                if (device == null) return;

                // The device updates first, then onUpdate lets listeners read the new state.
                device.updateState(data.b);
                onUpdate?.Invoke((SOLNOTECBaseDevice)device);
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridge::Messages_onDequeued()", e); }
        }

        /// <summary>
        /// True when the sender's address matches the stored host, which is either parsed as a
        /// literal IP or resolved by DNS on each call; false when there is no sender or no host.
        /// </summary>
        private bool IsFromBridge(System.Net.IPEndPoint sender)
        {
            if (sender == null || String.IsNullOrEmpty(Host()))
                return false;

            IPAddress[] addresses;
            if (IPAddress.TryParse(Host(), out var parsed))
                addresses = new[] { parsed };
            else
                addresses = Dns.GetHostAddresses(Host());

            // IPv4-mapped IPv6 addresses on either side are reduced to plain IPv4, so a sender
            // seen as ::ffff:a.b.c.d matches host a.b.c.d.
            var from = sender.Address.IsIPv4MappedToIPv6 ? sender.Address.MapToIPv4() : sender.Address;
            return addresses.Any(a => (a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a).Equals(from));
        }

        // Messages
        private void Udp_onDataString(System.Net.IPEndPoint sender, string data)
        {
            try
            {
                // Single-character datagrams and text without "Update" are dropped before the
                // sender check, which may need a DNS lookup.
                if (data.Length == 1)
                    return;

                if (!data.Contains("Update"))
                    return;

                if (!IsFromBridge(sender))
                    return;

                onConsole?.Invoke($"SOLNOTECBondBridge::Udp_onDataString({sender}, {data})");


                // The datagram is only enqueued here; parsing and device updates happen in
                // Messages_onDequeued.
                Messages().Enqueue(data);

            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECBondBridgeDevices::Udp_onDataString()", e); }
        }
        #endregion

    }
}
