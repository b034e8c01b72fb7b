/*
 * Finds Kasa devices on the local network and drives them over TCP. Link repeats a UDP broadcast,
 * waits for replies, decrypts each one and adds every new device ID with its reply address as the
 * host. Requests go through call, which encrypts the JSON and sends it over TCP. call then reads a
 * reply framed by a four-byte big-endian length, decrypts it and deserializes it. The set methods
 * run call on a worker task and return at once. Light replies are applied only when no newer
 * command has been sent to that light.
 */
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Driver Class for Local Kasa System
    /// </summary>
    public class SOLNOTECKasaLocal : SOLNOTECKasa
    {
        /// <summary>
        /// Set by Link. maxDevices ends discovery once that many devices are known, and maxAttempts
        /// caps the number of broadcasts.
        /// </summary>
        private int mMaxDevices;
        private int mAttempts;
        private int mWaitSeconds;
        /// <summary>
        /// The port of the broadcast and of each device's TCP link.
        /// </summary>
        public const int DefaultTcpPort = 9999;
        private int mPort  = DefaultTcpPort;
        /// <summary>
        /// Disposed in Dispose. Discovery uses its own sender, which is created and disposed inside
        /// broadcast.
        /// </summary>
        private SOLNOTECUdp mUdp;

        public SOLNOTECKasaLocal() : base() {}

        private int maxDevices
        {
            get { return mMaxDevices; }
            set { mMaxDevices = value; }
        }
        private int maxAttempts
        {
            get { return mAttempts; }
            set { mAttempts = value; }
        }
        private int waitSeconds
        {
            get { return mWaitSeconds; }
            set { mWaitSeconds = value; }
        }
        public int Port
        {
            get { return mPort; }
            set { mPort = value; }
        }
        private SOLNOTECUdp Udp
        {
            get { return mUdp; }
            set { mUdp = value; }
        }

        public override void Dispose()
        {
            onConsole?.Invoke(GlobalOmKasa.KasaExcDispose);

            Udp?.Dispose();
            
            base.Dispose();
        }

        public override bool Link(int maxDevices, int maxAttempts, int waitSeconds)
        {
            try
            {
                this.maxDevices = maxDevices;
                this.maxAttempts = maxAttempts;
                this.waitSeconds = waitSeconds;

                onConsole?.Invoke(string.Format(
                    GlobalOmKasa.KasaLocalLink,
                    this.maxDevices, this.maxAttempts, Port, this.waitSeconds));

                onBegin?.Invoke();

                int currAttempts = 0;

                // The post-increment compares before adding, so with maxAttempts 3 the body runs
                // for counts 1, 2 and 3. It stops sooner once Devices.Count reaches maxDevices.
                // With maxAttempts 0 no broadcast is sent and Link still returns true.
                while (currAttempts++ < this.maxAttempts && 
                    Devices.Count < this.maxDevices)
                {
                    onConsole?.Invoke(string.Format(
                        GlobalOmKasa.KasaLocalLinkAttempt,
                        currAttempts, this.maxAttempts, Devices.Count, this.maxDevices));

                    broadcast(waitSeconds, 5); // basically blocks further progress for 5 seconds
                }

                onEnd?.Invoke();

                return true; // always allow further connections even if no devices
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcLinkLocal, E);
            }
            return false;
        }

        /// <summary>
        /// Waits for set amount of time and then steps through the device dict to parse out any data
        /// </summary>
        private void broadcast(int ms, int seconds)
        {
            onConsole?.Invoke(GlobalOmKasa.KasaLocalBroadcast);

            var responses = new Dictionary<System.Net.IPEndPoint, byte[]>();

            // The sender is disposed when the using block ends, after the responses have been
            // parsed, so replies that arrive later are not collected.
            using (var sender = new SOLNOTECUdp(GlobalOmKasa.KasaLocalBroadcastIP, Port, true, false, true))
            {
                // Each reply is stored by its sender endpoint. The raw bytes are decrypted only
                // after the wait.
                sender.onDataBytes += (ip, broadcastBuff) =>
                {
                    responses.Add(ip, broadcastBuff);
                };
            
                sender.Start();            

                // The discovery text is ASCII-encoded and passed through KasaEncryption.Encrypt
                // before sending.
                byte[] message = 
                    KasaEncryption.Encrypt(Encoding.ASCII.GetBytes(GlobalOmKasa.KasaLocalBroadcastData));

                sender.SendAsync(message);

                // Blocks the calling thread for 5000 ms while replies collect in responses.
                Thread.Sleep(5000);

                getResponses(responses);
            }
        }

        /// <summary>
        /// Wades to see if any valid responses from the broadcast call were achievable
        /// </summary>
        /// <param name="d">dictionary collected during broadcast</param>
        private void getResponses(Dictionary<System.Net.IPEndPoint, byte[]> d)
        {
            foreach (var kvp in d)
            {
                var buff = kvp.Value;
                var ip = kvp.Key;
                // The whole datagram is decrypted as one buffer, from offset 0 to its full length.
                var ct = KasaEncryption.Decrypt(buff, 0, buff.Length);
                // A reply that fails to decrypt or parse throws out through broadcast into Link's
                // catch. Discovery then ends and Link returns false.
                var payload = JsonConvert.DeserializeObject<KasaJSONGetInfo>(Encoding.UTF8.GetString(ct, 0, ct.Length));
                addDevice(payload, ip.Address.ToString());
            }
        }

        /// <summary>
        /// Adds a device that answered the broadcast (once), read as the kind its model gives, at the address it
        /// answered from.
        /// </summary>
        private void addDevice(KasaJSONGetInfo payload, string ip)
        {
            // The ID is read through the outlet-shaped view before the model is known. An ID
            // already in Devices returns here, so repeated broadcasts add each device once.
            var info = payload.As<KasaJSgOutlet>().system.get_sysinfo;
            if (Devices.Exists(d => d.ID == info.deviceId))
            {
                return;
            }
            var model = KasaModels.getModel(info.model);
            // Colons and dashes are removed from the MAC, so AA:BB:CC:DD:EE:FF becomes
            // AABBCCDDEEFF, and a missing mac becomes empty. URL and IPAddress both hold the
            // reply's IP, which call later uses as its TCP host.
            var device = new SOLNOTECKasaDevice
            {
                ID = info.deviceId,
                Name = info.alias,
                Model = info.model,
                MAC = (info.mac ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty),
                ModelType = model == null ? KasaModelType.unknown : model.Model,
                URL = ip,
                IPAddress = ip,
                Manufacturer = GlobalOmKasa.KasaMake,
                isOnline = true,
                Keeper = this
            };
            Devices.Add(device);
            onConsole?.Invoke(string.Format(GlobalOmKasa.KasaExcAddDevice, device.Name, device.Model, device.ModelType));
            // An unknown model type matches no case, so the device is listed but no outlet, switch
            // or light is discovered for it.
            switch (device.ModelType)
            {
                case KasaModelType.smartplug: onDiscoverPlug(payload.As<KasaJSgOutlet>()); break;
                case KasaModelType.smartswitch:
                case KasaModelType.smartdimmer: onDiscoverSwitch(payload.As<KasaJSgSwitch>(), device.ModelType); break;
                case KasaModelType.smartlight:
                case KasaModelType.smartlightstrip: onDiscoverLight(payload.As<KasaJSgLight>()); break;
            }
        }

        /// <summary>
        /// Reads the device's get_sysinfo over TCP and updates its outlets, switch or light.
        /// </summary>
        public override bool updateDevice(SOLNOTECKasaDevice device)
        {
            onConsole?.Invoke(string.Format(GlobalOmKasa.KasaExcUpdateDevice, device.Name, device.isOnline));
            // call returns null on a timeout or failure. The null-conditional check covers both a
            // missing reply and a reply without a system section.
            var payload = call<KasaJSONGetInfo>(GlobalOmKasa.KasaCJGSysInfo, device.URL);
            if (payload?.system == null)
            {
                return false;
            }
            switch (device.ModelType)
            {
                case KasaModelType.smartplug: onUpdatePlug(payload.As<KasaJSgOutlet>()); break;
                case KasaModelType.smartswitch: onUpdateSwitch(payload.As<KasaJSgSwitch>()); break;
                case KasaModelType.smartdimmer: onUpdateDimmer(payload.As<KasaJSgSwitch>()); break;
                case KasaModelType.smartlight:
                case KasaModelType.smartlightstrip: onUpdateLight(payload.As<KasaJSgLight>()); break;
                // Unknown model types report false even when the device answered.
                default: return false;
            }
            return true;
        }

        /// <summary>
        /// Polls every device in turn on the calling thread. Each unreachable host can hold the
        /// loop for up to 5000 ms while connecting.
        /// </summary>
        public void update()
        {
            foreach (SOLNOTECKasaDevice d in Devices)
            {
                updateDevice(d);
            }
        }

        /// <summary>
        /// Send/Get request from Kasa Local Host, expecting some kind of json response
        /// </summary>
        /// <typeparam name="T">Type of Deserialize expected object</typeparam>
        /// <param name="j">Json payload</param>
        /// <param name="host">Target Host</param>
        private T call<T>(string j, string host)
        {
            // The full request JSON is logged before it is sent.
            onConsole?.Invoke(GlobalOmKasa.KasaLocalJson + host + GlobalOmKasa.KasaSpacePad + j + GlobalOmKasa.KasaCParen);
            
            try
            {
                byte[] bytesT = KasaEncryption.Encrypt(j);
                // The using statement covers the whole if/else that follows, so the client is
                // disposed on every path out of it.
                using (TcpClient client = new TcpClient())
                
                if (!client.ConnectAsync(host, Port).Wait(5000))
                {
                    // A connect that does not finish within 5000 ms raises isOffline and falls
                    // through to the default return at the end.
                    onConsole?.Invoke(GlobalOmKasa.KasaExcCallHostTimeout + host);
                    isOffline?.Invoke();
                }
                else
                {
                    byte[] buff, decrypt = new byte[0]; int messageSize = 0;
                    NetworkStream stream = client.GetStream();
                    try
                    {
                        //Writing Data
                        stream.Write(bytesT, 0, bytesT.Length);

                        List<byte> data = new List<byte>();
                        long expectedSize = -1;
                        do
                        {
                            // Reads in 4024-byte chunks until the length prefix is known and the
                            // whole frame has arrived. A read of 0 means the peer closed early; it
                            // throws EndOfStreamException, which the general catch handles.
                            buff = new byte[4024];
                            int r = stream.Read(buff, 0, buff.Length);

                            if (r <= 0)
                            {
                                throw new System.IO.EndOfStreamException();
                            }

                            data.AddRange(buff.Take<byte>(r));

                            // The first four bytes are a big-endian unsigned size, reversed on
                            // little-endian hosts before BitConverter reads them. For example, 00
                            // 00 01 2C gives 300, so expectedSize is 304 and reading continues
                            // until 304 bytes are held.
                            if (expectedSize < 0 && data.Count >= 4)
                            {
                                byte[] b4bytes = data.Take<byte>(4).ToArray();
                                if (BitConverter.IsLittleEndian)
                                    b4bytes = b4bytes.Reverse().ToArray();
                                uint size = BitConverter.ToUInt32(b4bytes, 0);
                                // Rejecting sizes above int.MaxValue - 4 keeps messageSize within
                                // int and leaves room for the prefix.
                                if (size > (uint)(int.MaxValue - 4))
                                {
                                    throw new System.IO.InvalidDataException();
                                }
                                messageSize = (int)size;
                                expectedSize = messageSize + 4L;
                            }
                            
                        } while (expectedSize < 0 || data.Count < expectedSize);

                        // Skips the four-byte prefix and takes exactly messageSize bytes, which
                        // drops anything read past the frame.
                        decrypt = data.Skip(4).Take(messageSize).ToArray();
                    }
                    finally
                    {
                        stream?.Dispose();
                    }

                    //Closing Socket
                    client.Close();
                    var bytes = KasaEncryption.Decrypt(decrypt);

                    var finalResponse = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

                    onConsole?.Invoke(GlobalOmKasa.KasaLocalJsonResponse);
                    onConsole?.Invoke(finalResponse);
                    onConsole?.Invoke(GlobalOmKasa.KasaLocalJsonResponse);

                    return JsonConvert.DeserializeObject<T>(finalResponse);
                }
            }
            catch (SocketException e)
            {
                // Socket errors are only logged. Unlike other exceptions, they do not raise
                // isOffline.
                onConsole?.Invoke(GlobalOmKasa.KasaExcCallSocket + e.Message);
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcCall, E);
                isOffline?.Invoke();
            }
            // Reached on a timeout or any caught exception. For the reference types requested in
            // this class, Convert.ChangeType with null yields null, which callers have to allow
            // for.
            return (T)Convert.ChangeType(null, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Starts the async send and returns at once. The outcome arrives later through onUpdate or
        /// onException.
        /// </summary>
        protected override void setOutlet(SOLNOTECKasaOutlet plug, bool state)
        {
            setOutletAsync(plug, state);
        }

        /// <summary>
        /// Set the outlet for the given device. Force relay control if children in use.
        /// </summary>
        private async void setOutletAsync(SOLNOTECKasaOutlet plug, bool state)
        {
            try
            {
                onConsole?.Invoke(string.Format(
                    GlobalOmKasa.KasaExcSetOutlet,
                    plug.Name, plug.isOn, plug.Parent.isOnline));

                // offline
                if (!plug.Parent.isOnline)
                {
                    return;
                }

                // plug.isOn takes the requested value before the TCP call is made.
                plug.isOn = state;
                string masterPlugOn = "1";
                string masterPlugOff = "0";

                // The request always names this plug's ID in child_ids, with state 1 for on and 0
                // for off, whether or not the parent has several plugs.
                string childRelayStateON
                    = "{\"system\":{\"set_relay_state\":{\"state\":" + masterPlugOn 
                    + ",\"child_ids\":[\"" + plug.ID + "\"]}}}";
                string childRelayStateOFF
                    = "{\"system\":{\"set_relay_state\":{\"state\":" + masterPlugOff 
                    + ",\"child_ids\":[\"" + plug.ID + "\"]}}}";

                // capture response if needed for error check
                KasaJSpOutletResponse payload = (state) ?
                    await Task.Run(() => call<KasaJSpOutletResponse>(childRelayStateON, plug.Parent.URL))
                    : await Task.Run(() => call<KasaJSpOutletResponse>(childRelayStateOFF, plug.Parent.URL));

                onUpdate?.Invoke(plug);
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcSetOutlet, E);
            }
        }


        protected override void setSwitch(SOLNOTECKasaSwitch sw, string parameters)
        {
            // Returns at once, and the switch command is sent on a worker task.
            setSwitchAsync(sw, parameters);
        }

        /// <summary>
        /// Sets the on/off of the switch
        /// </summary>
        private async void setSwitchAsync(SOLNOTECKasaSwitch sw, string parameters)
        {
            try
            {
                onConsole?.Invoke(GlobalOmKasa.KasaExcSetSwitch
                    + sw.Parent.Name + GlobalOmKasa.KasaDelim + parameters + GlobalOmKasa.KasaQuote);
                
                // The sw.Parent.isOnline check is not done here.
                string childRelayStateON = (parameters.Contains(GlobalOmKasa.KasaJPBrightness) ?
                    GlobalOmKasa.KasaCJBrightness : GlobalOmKasa.KasaCJDevState) + parameters + GlobalOmKasa.KasaCJBrace;

                // capture response if needed for error check
                KasaJSpSwitchResponse payload = 
                    await Task.Run(() => call<KasaJSpSwitchResponse>(childRelayStateON, sw.Parent.URL));

                onUpdate?.Invoke(sw);
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcSetSwitch, E);
            }
        }

        protected override void setLight(SOLNOTECKasaLight light, string parameters)
        {
            // Returns at once, and the light command is sent on a worker task.
            setLightAsync(light, parameters);
        }

        /// <summary>
        /// Sets the on/off of the bulb
        /// </summary>
        private async void setLightAsync(SOLNOTECKasaLight light, string parameters)
        {
            try
            {
                onConsole?.Invoke(string.Format(
                    GlobalOmKasa.KasaExcSetLight, 
                    light.Parent.Name, light.isOn, 
                    light.Parent.ModelType));

                // smartlight gets the bulb prefix, and every other model type gets the strip
                // prefix.
                string commandPrefix = (light.Parent.ModelType == KasaModelType.smartlight) ?
                    GlobalOmKasa.KasaCJLselfLss : GlobalOmKasa.KasaCJLslStrip;

                string lightAction = commandPrefix + parameters + GlobalOmKasa.KasaCJBrace;

                // The number of this command: a reply is applied only if no later command was sent to the light.
                int sent = Interlocked.Increment(ref light.Sent);

                // update at the end
                object update = (light.Parent.ModelType == KasaModelType.smartlight) ? 
                    await Task.Run(() => call<KasaJSpLightResponse>(lightAction, light.Parent.URL)) :
                    await Task.Run(() => call<KasaJSpLightStripResponse>(lightAction, light.Parent.URL));

                // Replies come back on separate threads, in any order; each carries the whole light, so an earlier
                // command's reply must not overwrite a later one's (nor values set for a command being sent).
                lock (light)
                {
                    // For example, commands 1 and 2 go out and command 1's reply arrives last. Its
                    // sent value 1 differs from light.Sent 2, so it is dropped.
                    if (sent != light.Sent)
                    {
                        return;
                    }

                    // Bulb replies set on/off, brightness, hue, saturation and temperature. Strip
                    // replies only set on/off and leave the other values as they were.
                    if (light.Parent.ModelType == KasaModelType.smartlight)
                    {
                        KasaJSpLightResponse lightValues = (KasaJSpLightResponse)update;
                    
                        // update state
                        var state = lightValues.smartlifeiotsmartbulblightingservice.transition_light_state;
                        light.isOn = state.on_off == 1;
                        light.I = (short)state.brightness;
                        light.H = (short)state.hue;
                        light.S = (short)state.saturation;

                        light.T = (short)state.color_temp;

                    }
                    else
                    {
                        KasaJSpLightStripResponse lightValues = (KasaJSpLightStripResponse)update;
                        light.isOn = lightValues.sils.set_light_state.on_off == 1;
                    }

                    onConsole?.Invoke(string.Format(
                        GlobalOmKasa.KasaExcLightOut,
                        light.isOn,
                        light.I,
                        light.H,
                        light.S,
                        light.T));

                    // Raised inside the lock, so handlers see the values this reply just wrote.
                    onUpdate?.Invoke(light);
                }
            }
            catch (Exception E)
            {
                onException?.Invoke(GlobalOmKasa.KasaExcSetLight, E);
            }
        }       
    }
}
