/*
 * Decides whether the calling assembly may run by finding a license server on the local network
 * and exchanging pipe-separated UDP messages with it. The constructor takes the SKU from the
 * assembly name, sets isTesting from a flag file and listens for SSDP multicast. On the first
 * matching announcement it reads the LOCATION, stops SSDP, opens a UDP link to that host and port,
 * sends a status message and starts a ping timer. isLicensed starts true, and a grace timer turns
 * it false unless a positive "L" reply disposes that timer first. setID and Link supply the id and
 * key used in the messages, and replies for other ids are ignored.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json;
using Crestron.SimplSharp.CrestronIO;

using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class LicenseKey:IDisposable
    {
        public Action<String> onConsole;
        public Action<String, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        public Action<String> onCommand;
        public Action onDispose;

        /// <summary>
        /// Starts true so the program runs while the server is being found; grace timer expiry, a
        /// false "L" reply after expiry, or an "F" reply can make it false.
        /// </summary>
        public Boolean isLicensed { get; set; } = true;
        public Boolean isTesting { get; set; } = false;
        public Boolean isDebugging { get; set; }

        /// <summary>
        /// Null until setID; receiveMessage compares tokens[1] to it, so no reply is accepted
        /// before an id is set, and pings are skipped while it is empty.
        /// </summary>
        private String _id { get; set; } = null;
        private String _sku { get; set; }
        /// <summary>
        /// Empty until Link; "?" is sent in place of "S" while it is empty.
        /// </summary>
        private String _key { get; set; } = "";
        /// <summary>
        /// Set by the grace timer; after that a false "L" reply is applied instead of ignored.
        /// </summary>
        private Boolean _timerExpired { get; set; } = false;

        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        private SOLNOTECTimer _ping { get; set; }

        /// <summary>
        /// True once the UDP link is opened from an SSDP announcement; Link sends its key
        /// immediately only when this is set.
        /// </summary>
        private Boolean _isConnected { get; set; }
        /// <summary>
        /// Set on the first "L" reply so the "S" resend happens only once.
        /// </summary>
        private Boolean _hasStatus { get; set; }

        private Developing _devFlags { get; set; }

        public String ID { get; set; }


        public LicenseKey(Assembly sender,int ping=60)
        {
            try
            {
                

                // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
                // the first comma token is the simple assembly name, used both as SKU and as the
                // flag file name.
                String[] tokens = sender.FullName.Split(',');
                _sku = tokens[0];

                String fileName = "/user/Data/ThirdParty/SOLNOTEC/" + tokens[0] + ".flag";
                FileInfo fileInfo = new FileInfo(fileName);
                isTesting = fileInfo.Exists;
               
                _isConnected = false;
                 
                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived += (s => {

                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s);


                    // The marker "LOCATION:  " is 11 characters with two spaces, so start + 11 is
                    // the first character of the value. The value must be host:port with no
                    // scheme, e.g. "server:5000" gives port 5000; text after the first colon that
                    // is not a number throws inside this handler.
                    Int32 start = s.IndexOf("LOCATION:  ");
                    String location = s.Substring(start + 11).Trim();

                    onConsole?.Invoke("[" + location + "]");

                   

                    String[] attribs = location.Split(':');

                    String serverIP = attribs[0];
                    Int32 serverPort = System.Convert.ToInt32(attribs[1]);

                    onConsole?.Invoke(String.Format("I:{0} P:{1}", serverIP, serverPort));

                    // SSDP is stopped before the UDP link opens, so later announcements do not
                    // create a second link.
                    _ssdp.Stop();



                    _udp = new SOLNOTECUdp(serverIP, serverPort, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();


                    _isConnected = true;
                    // "S" is sent with the stored key; "?" is sent when no key has been given yet.
                    String hasKey = String.IsNullOrEmpty(_key) ? "?" : "S";

                    // The wire form is "C|id|action|sku|key", e.g. "C|id|?|sku|" before a key is
                    // known.
                    sendMessage(_id, hasKey, _sku, _key);



                    // The ping re-sends the same status message and stops once an "L" reply
                    // disposes it.
                    _ping = new SOLNOTECTimer((Double)ping, true);
                    _ping.onTimedout += (() => 
                    {

                        if (String.IsNullOrEmpty(_id))
                            return;

                        hasKey = String.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, hasKey, _sku, _key);


                    });
                });
                _ssdp.onUCMessageReceived += (s => {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s);


                });

                //MC Searching as device comes online
                _ssdp.Start(true, false);


                // Grace timer of 1*60*60*2 = 7200 timer units; when it fires, isLicensed becomes
                // false and onLicensed is raised, unless a true "L" reply disposed it first.
                _timer = new SOLNOTECTimer(1 * 60 * 60 * 2, false);
                _timer.onTimedout += (() => 
                {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                });

            }
            catch (Exception e) { onException?.Invoke("LicenseClient Constructor",e); }
        }


        /// <summary>
        /// Only stores the id; nothing is sent, so the next ping or Link carries it.
        /// </summary>
        public void setID(String id)
        {
            onConsole?.Invoke(String.Format("LicenseClient setID {0}:{1}:{2}:{3}", id,_sku,_id,_isConnected));
            _id = id;
        }


        /// <summary>
        /// Also hooks onException onto the SSDP client. An empty key returns after storing it;
        /// before the UDP link exists, the key waits and goes out with the first status message
        /// from the SSDP handler.
        /// </summary>
        public void Link(String key)
        {
            onConsole?.Invoke(String.Format("LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));

            _ssdp.onException += this.onException;

            _key = key;

            if (String.IsNullOrEmpty(_key))
                return;

            if (_isConnected)
                sendMessage(_id, "L", _sku, _key);

        }


        #region Message Processing

        /// <summary>
        /// onDispose runs before anything is released; each member is null-checked because the UDP
        /// link and ping timer exist only after an announcement.
        /// </summary>
        public void Dispose()
        {


            onConsole?.Invoke("LicenseClient Stop");

            try
            {
                onDispose?.Invoke();

                _timer?.Dispose();
                _ping?.Dispose();
                _udp?.Dispose();
                _ssdp?.Dispose();

            }
            catch (Exception e) { onException?.Invoke("LicenseClient Dispose", e); }


        }


        /// <summary>
        /// Three-field form "C|sender|action|data"; _udp?. makes sends before the link is open do
        /// nothing.
        /// </summary>
        private void sendMessage(String sender, String action, String data)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + data);
            }
            catch (Exception e) { onException?.Invoke("LicenseClient sendMessage", e); }
        }

        private void sendMessage(String sender, String action, String sku, String key)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku + ":" + key + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
            }
            catch (Exception e) { onException?.Invoke("LicenseClient sendMessage", e); }
        }


        /// <summary>
        /// Accepts only "M|id|type|value..." addressed to _id: "D" sets isDebugging, "C" joins the
        /// rest into a command, "L" is a license status under the grace rule and "F" sets
        /// isLicensed outright. Convert.ToBoolean accepts "True" or "False" in any case; other text
        /// or too few tokens throws and is reported through onException.
        /// </summary>
        private void receiveMessage(String message)
        {
            try
            {

                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");

                String[] tokens = message.Split('|');
                if (tokens[0] != "M")
                    return;

                if (tokens[1] != _id)
                    return;


                switch (tokens[2])
                {
                    case "D":

                        isDebugging = System.Convert.ToBoolean(tokens[3]);
                        onConsole?.Invoke(String.Format("LicenseClient Debugging {0}", isDebugging));
                        onDebugging?.Invoke();
                        break;



                    case "C":
                        String command = "";
                        // Joins every token from index 3 with a trailing space, e.g.
                        // "M|id|C|reboot|now" gives "reboot now ".
                        for (Int32 i = 3; i < tokens.Length; i++)
                            command += tokens[i] + " ";
                        onConsole?.Invoke("LicenseClient Command " + command);
                        onCommand?.Invoke(command);
                        break;

                    case "L":
                        _ping?.Dispose();


                        if (!_hasStatus && !String.IsNullOrEmpty(_key))
                            sendMessage(_id, "S", _sku, _key);

                        _hasStatus = true;

                        var status = System.Convert.ToBoolean(tokens[3]);

                        // Before the grace timer fires, a false status is ignored so the program
                        // keeps running; a true status is always applied and stops that timer.
                        if ((_timerExpired == false) && (status == false))
                            return;

                        isLicensed = status;
                        if (isLicensed)
                            _timer?.Dispose();

                        onConsole?.Invoke(String.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;

                    case "F":
                        // Applied whatever the grace timer state, and without stopping the timer.
                        isLicensed = System.Convert.ToBoolean(tokens[3]);
                        onConsole?.Invoke(String.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;
                }


            }
            catch (Exception e) { onException?.Invoke("LicenseClient receiveMessage", e); }



        }
        #endregion
    }



}
