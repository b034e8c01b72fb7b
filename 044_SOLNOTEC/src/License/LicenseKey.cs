/*
 * Keeps a driver's license state by exchanging pipe-delimited "CLC_Key" messages over the network
 * and reporting changes through public delegate callbacks. The constructor takes the assembly's
 * simple name as dispKey, starts an SOLNOTECSsdp instance whose multicast and unicast messages
 * both feed processItem, and builds a ping timer that also calls processItem. setID supplies the
 * instance name that processItem requires in every message's second field, and Changed caches the
 * key that goes back out on the first ping. processItem dispatches on the action field, and
 * ignoreLicense or Dispose shut the timers and sockets down.
 */
using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Verifies the License Key of a device driver by exchanging messages with a controller on the network.
    /// </summary>
    public class LicenseKey: IDisposable
    {
        /// <summary>
        /// License Key is valid.
        /// </summary>
        public bool isLicensed { get; set; } = true;

        /// <summary>
        /// Developer test mode is active or code is running outside of a Compiled Driver File (CFn)
        /// </summary>
        public bool isDebugging { get; set; } = false;

        /// <summary>
        /// Developer test mode is active or code is running outside of a Compiled Driver File (CFn)
        /// </summary>
        public bool isTesting { get; set; } = false;

        public Action<string> onConsole;

        public Action<string, Exception> onException;
        public Action onLicensed;

        public Action onDebugging;
        public Action<string> onCommand;

        public Action onDispose;

        private string dispKey { get; set; }
        private string instName { get; set; }

        private string cacheVal = string.Empty;



        private SOLNOTECSsdp sSSDP { get; set; }
        private SOLNOTECUdp sUDP { get; set; }
        private SOLNOTECBroadcast sBroadcast { get; set; }
        private SOLNOTECListener sListen { get; set; }

        private SOLNOTECTimer timeoutT { get; set; }
        private SOLNOTECTimer pingingT { get; set; }

        private bool found { get; set; }
        private bool pinged { get; set; }
        private bool loaded { get; set; }


        private Developing myDevFlags { get; set; }

        /// <summary>
        /// Creates an instance of a Device Driver with License Key verification. 
        /// </summary>
        /// <param name="ping"></param>
        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
                // the first comma-separated field is the simple assembly name, which is used as
                // the display key.
                string[] items = sender.FullName.Split(',');
                dispKey = items[0];

                // Only the existence of a JSON file named after the assembly is checked; its
                // content is not read here.
                FileInfo fileInfo = new FileInfo("HTML\\app\\debug\\" + items[0] + ".json");
                isTesting = fileInfo.Exists;

                pinged = false;
                sSSDP = new SOLNOTECSsdp();
                sSSDP.onMCMessageReceived += this.processItem;
                sSSDP.onUCMessageReceived += this.processItem;
                sSSDP.Start();


                pingingT = new SOLNOTECTimer(7200, false);
                // An empty string splits into one empty field, so processItem only records it in
                // cachedMessage and then returns at the prefix check.
                pingingT.onTimedout += () => processItem(string.Empty);

                isLicensed = true;
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseKey", e);
            }
        }

        public string ID { get; set; }

        public bool noLicense { get; set; } = false;

        public mode _mode { get; set; }

        /// <summary>
        /// Sets the Instance Name of the device driver in a Simpl Program. This is only required if using a SOLNOTEC Controller.
        /// </summary>
        /// <param name="id"></param>
        public void setID(string id)
        {
            onConsole?.Invoke(String.Format("setID({0}) {1}: {2} : {3}", id, dispKey, instName, pinged));

            this.instName = id;
        }

        /// <summary>
        /// Marks the driver licensed without any reply, and releases the ping timer, the timeout
        /// timer and the UDP and SSDP channels, so no further license messages are received.
        /// </summary>
        public void ignoreLicense()
        {
            noLicense = true;
            isLicensed = true;
            pingingT?.Dispose();

            timeoutT?.Dispose();

            sUDP?.Stop();

            sSSDP?.Stop();
        }

        /// <summary>
        /// True only until the first Changed call, so the SSDP exception handler is attached once;
        /// repeated subscriptions would report each exception several times.
        /// </summary>
        private bool getID = true;

        /// <summary>
        /// Called to updated the instance name in order to get the License Status
        /// </summary>
        /// <param name="key"></param>
        public void Changed(string key)
        {
            onConsole?.Invoke(String.Format("Changed({0}) {1}: {2} : {3}", key, dispKey, instName, pinged));

            if (getID)
            {
                sSSDP.onException += onException;
            }

            // The key is cached even when it can't be sent yet, so the first ping reply can send
            // it later.
            cacheVal = key;
            if (pinged)
            {
                sendMessage(instName, "key", dispKey, cacheVal);
            }

            getID = false;
        }


        public void Dispose()
        {
            onConsole?.Invoke("Called");

            try
            {
                onDispose?.Invoke();
                pingingT?.Dispose();
                timeoutT?.Dispose();

                sUDP?.Dispose();

                sSSDP?.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("processBroadcastMessage", e);
            }
        }

        /// <summary>
        /// The console line puts pipes between every field, but the datagram uses '*' after the
        /// first pipe: sendMessage("Room1", "key", "A") sends "CLC_Key|Room1*key*A". Any channel
        /// that is null is skipped.
        /// </summary>
        public void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke("CLC_Key|" + sender + "|" + action + "|" + data + ".");
                sUDP?.Send("CLC_Key|" + sender + "*" + action + "*" + data);

                sBroadcast?.Send("CLC_Key|" + sender + "*" + action + "*" + data);
            }
            catch (Exception e)
            {
                onException?.Invoke("sendMessage", e);
            }
        }

        private void sendMessage(string sender, string action, string data, string extra)
        {
            try
            {
                onConsole?.Invoke("CLC_Key|" + sender + "|" + action + "|" + data + "|" + extra + ".");
                sUDP?.Send("CLC_Key|" + sender + "*" + action + "*" + data + "*" + extra);

                sBroadcast?.Send("CLC_Key|" + sender + "*" + action + "*" + data + "*" + extra);
            }
            catch (Exception e)
            {
                onException?.Invoke("sendMessage", e);
            }
        }

        private void processUDPMessage(string message)
        {
            onConsole?.Invoke(String.Format("processUDPMessage({0}) - {1}", _mode, message));

            // processItem records every message it sees in cachedMessage, so an identical message
            // arriving again right afterwards, such as one copy over each channel, is handled
            // once.
            if (String.Equals(message, cachedMessage))
            {
                return;
            }

            // While _mode is noLoad, the first UDP message sets the mode to mc and drops the
            // listener and broadcast channels; in udp mode, UDP messages are ignored.
            switch (_mode)
            {
                case mode.noLoad:
                    _mode = mode.mc;
                    sListen?.Dispose();
                    sBroadcast?.Dispose();
                    sListen = null;
                    sBroadcast = null;
                    onConsole?.Invoke("Changing Message Type to UDP");
                    break;
                case mode.udp:
                    return;

            }

            processItem(message);
        }

        private void processBroadcastMessage(string message)
        {
            onConsole?.Invoke(String.Format("processBroadcastMessage({0}) - {1}", _mode, message));

            if (String.Equals(message, cachedMessage))
            {
                return;
            }

            // Mirrors the UDP path: the first broadcast message in noLoad mode switches _mode to
            // udp and drops the UDP channel, while mc mode ignores broadcasts.
            switch (_mode)
            {
                case mode.noLoad:
                    _mode = mode.udp;
                    sUDP?.Dispose();
                    sUDP = null;
                    onConsole?.Invoke("Changing Message Type to Broadcast");

                    break;
                case mode.mc:
                    return;

            }


            processItem(message);
        }

        private string cachedMessage { get; set; }

        /// <summary>
        /// Expects "CLC_Key|instName|action|value...", split on '|'. A message with too few fields,
        /// such as "CLC_Key" alone, throws on the index lookup and is reported through onException
        /// instead of escaping.
        /// </summary>
        private void processItem(string id)
        {
            try
            {
                cachedMessage = id;
                string[] strArray = id.Split('|');

                if (strArray[0] != "CLC_Key") return;
                if (strArray[1] != instName) return;

                switch (strArray[2])
                {
                    case "debug":
                        isDebugging = Convert.ToBoolean(strArray[3]);
                        onConsole?.Invoke(String.Format("Debugging Set To {0}", isDebugging));
                        onDebugging?.Invoke();
                        break;
                    case "command":
                        string result = string.Empty;
                        // Rejoins every field from index 3, each followed by a pipe:
                        // "CLC_Key|Room1|command|a|b" gives "a|b|".
                        for(int i = 3; i < strArray.Length; i++)
                        {
                            result += strArray[i] + "|";
                        }
                        onConsole?.Invoke("Command Set To " + result);
                        onCommand?.Invoke(result);
                        break;
                    case "ping":
                        onConsole?.Invoke("Ping");
                        timeoutT?.Dispose();

                        // loaded makes the cached key go out only on the first ping, and only if
                        // Changed has already supplied one.
                        if (!loaded && !string.IsNullOrEmpty(cacheVal))
                        {
                            sendMessage(instName, "key", dispKey, cacheVal);
                        }

                        loaded = true;

                        bool nIsLicensed = Convert.ToBoolean(strArray[3]);

                        // While found is false, an unlicensed reply changes nothing, so the
                        // default isLicensed value of true stays in place.
                        if (!nIsLicensed && !found) return;

                        if (nIsLicensed)
                        {
                            pingingT?.Dispose();
                        }

                        // onLicensed fires only on a change: with isLicensed already true, a
                        // "true" ping returns here silently.
                        if (isLicensed == nIsLicensed) return;

                        isLicensed = nIsLicensed;
                        onConsole?.Invoke(String.Format("Changed License Variable To {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;
                    case "close":
                        onConsole?.Invoke("Close");
                        // Unlike ping, close sets the flag and fires onLicensed every time, even
                        // when the value is unchanged.
                        isLicensed = Convert.ToBoolean(strArray[3]);
                        onConsole?.Invoke(String.Format("Changed License Variable To {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("processItem", e);
            }
        }
    }

    /// <summary>
    /// Carries the client and endpoint through BeginReceive's state argument, so the receive
    /// callback can call EndReceive on the same client.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }
}
