/*
 * Client side of a license check. The constructor listens for an SSDP multicast announcement and
 * reads the host and port from its LOCATION line. It then opens a named-pipe client and a
 * multicast UDP socket to that address and sends a status line of the form C|id|action|sku|key.
 * Replies come in through receiveMCMessage or receiveNPMessage and go to receiveMessage, which
 * acts only on M lines addressed to this client's id. A two-hour one-shot timer turns isLicensed
 * false unless an L reply of true disposes it first. setID and Changed supply the id and key that
 * outgoing messages carry.
 */
using SOLNOTEC.Support;
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace SOLNOTEC.License
{

    public class LicenseKey : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        public Action<string> onCommand;
        public Action onDispose;
        public bool isDebugging { get; set; }
        public bool isTesting { get; set; }
        private string _sku { get; set; }
        public string ID { get; set; }
        private string _id { get; set; }
        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private CPLLCNPClient _npClient { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        private SOLNOTECTimer _ping { get; set; }
        private bool _timerExpired { get; set; }

        /// <summary>
        /// Starts true, and stays true until the expiry timer or an L or F reply changes it.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool noLicense { get; set; }
        public bool needLoopback { get; set; }
        private bool _isConnected { get; set; }

        private bool _hasStatus { get; set; }
        private string _key { get; set; } = "";
        /// <summary>
        /// Lets Changed attach onException to the SSDP listener on its first call only.
        /// </summary>
        private bool _firstTime { get; set; } = true;
        public mode _mode { get; set; }
        private Developing _devFlags { get; set; }

        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // Assembly.FullName begins with the simple name followed by a comma, e.g. "Foo,
                // Version=..." gives _sku "Foo". The same name selects the per-assembly .flag file
                // whose presence sets isTesting.
                string[] filename = sender.FullName.Split(',');
                _sku = filename[0];
                Crestron.SimplSharp.CrestronIO.FileInfo file = new Crestron.SimplSharp.CrestronIO.FileInfo(@"/user/Data/ThirdParty/SOLNOTEC/" + filename[0] + ".flag");

                isTesting = file.Exists;
                _isConnected = false;
                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived += new Action<string>((s) =>
                {
                    try
                    {
                        onConsole?.Invoke("**SSDC**");
                        onConsole?.Invoke(s ?? "");
                        // 11 is the length of "LOCATION:  " with both spaces, so the rest of the
                        // message after the marker, trimmed, becomes Destination. For example,
                        // "LOCATION:  host:5000" leaves "host:5000", which is split below into ip
                        // "host" and port 5000.
                        int start = s.IndexOf("LOCATION:  ");
                        string Destination = s.Substring(start + 11).Trim();

                        onConsole?.Invoke("[" + Destination + "]");
                        string[] dest = Destination.Split(':');
                        string ip = dest[0];
                        int port = Convert.ToInt32(dest[1]);

                        onConsole?.Invoke($"I:{ip} P:{port}");
                        _ssdp.Stop();

                        // Start is not awaited: the pipe connects in the background for up to 30
                        // seconds, and broadcastToServer drops any send made before it is running.
                        _npClient = new CPLLCNPClient();
                        if (isTesting)
                            _npClient.onConsole += this.onConsole;
                        _npClient.onException += this.onException;

                        _npClient.onDataReceived += new Action<string>(receiveNPMessage);
                        _ = _npClient.Start();

                        // The socket joins the announced address as a multicast group on the
                        // announced port and also sends to it; datagrams it receives are handled
                        // as MC messages.
                        _udp = new SOLNOTECUdp(ip, port, needLoopback, true, true);
                        if (isTesting)
                            _udp.onConsole += new Action<string>((m) => { this.onConsole?.Invoke("License Client " + m); });
                        _udp.onDataString += new Action<IPEndPoint, string>((IPEndPoint e, string m) =>
                        {
                            receiveMCMessage(m);

                        });
                        _udp.Start();

                        _isConnected = true;
                        // "?" is sent while Changed has not yet supplied a key, "S" once one
                        // exists.
                        string sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, sk, _sku, _key);

                        // Repeats every ping seconds (60 by default) and does nothing while setID
                        // has not supplied an id; the first L reply disposes it.
                        _ping = new SOLNOTECTimer(ping, true);
                        _ping.onTimedout += new Action(() =>
                        {
                            if (string.IsNullOrEmpty(_id))
                                return;
                            sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                            sendMessage(_id, sk, _sku, _key);
                        });
                    }
                    catch (Exception e)
                    {
                        onException?.Invoke("License Manager SSDP", e);
                    }
                });
                _ssdp.onUCMessageReceived += new Action<string>((s) =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");

                });
                _ssdp.Start(true, false);


                // 7200 seconds is two hours. If no L reply of true has disposed the timer by then,
                // isLicensed becomes false, and _timerExpired lets later L replies, true or false,
                // set the state.
                _timer = new SOLNOTECTimer(7200, false);
                _timer.onTimedout += new Action(() =>
                {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                });
                isLicensed = true;

                return;
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Constructor", e);
            }
        }

        /// <summary>
        /// Only stores the id; it goes out with the next ping, Changed call or discovery handling.
        /// </summary>
        public void setID(string id)
        {
            onConsole?.Invoke($"LicenseClient setID {id}:{_sku}:{_id}:{_isConnected}");
            _id = id;
        }

        /// <summary>
        /// Forces isLicensed true and stops the expiry timer, ping, UDP socket and discovery; the
        /// pipe client is left open.
        /// </summary>
        public void ignoreLicense()
        {
            noLicense = true;
            isLicensed = true;
            _timer?.Dispose();
            _ping?.Dispose();
            _udp?.Stop();
            _ssdp?.Stop();

        }

        /// <summary>
        /// Stores the key and, if discovery has already connected, sends it at once as S status.
        /// Otherwise the discovery handler sends it once it connects.
        /// </summary>
        public void Changed(string key)
        {
            onConsole?.Invoke($"LicenseClient Link {key}:{_sku}:{_id}:{_isConnected}");
            if (_firstTime)
            {
                _ssdp.onException += this.onException;
            }

            _key = key;
            if (_isConnected)
                sendMessage(_id, "S", _sku, _key);

            _firstTime = false;
        }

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
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Dispose", e);
            }
        }


        /// <summary>
        /// Sends C|sender|action|data over both the pipe and UDP. If it is called before discovery
        /// has created _npClient, the resulting exception is reported through onException and
        /// nothing is sent.
        /// </summary>
        public void sendMessage(string sender, string action, string data)
        {

            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{data}]");
                // The task from broadcastToServer is not awaited; that method handles its own
                // write errors.
                _npClient.broadcastToServer("C|" + sender + "|" + action + "|" + data);
                _udp?.Send("C|" + sender + "|" + action + "|" + data);

            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        private void sendMessage(string sender, string action, string sku, string key)
        {

            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{sku}:{key}]");
                _npClient?.broadcastToServer("C|" + sender + "|" + action + "|" + sku + "|" + key);
                _udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);

            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        private void receiveMCMessage(string message)
        {
            onConsole?.Invoke($"LicenseClient receiveMCMessage:   [{_mode}]:[{message}]");
            _mode = mode.mc;
            receiveMessage(message);
        }

        private void receiveUDPMessage(string message)
        {
            onConsole?.Invoke($"LicenseClient receiveUDPMessage: [{_mode}]:[{message}]");
            _mode = mode.udp;
            receiveMessage(message);
        }

        private void receiveNPMessage(string message)
        {
            onConsole?.Invoke($"LicenseClient receiveNPMessage: [{_mode}]:[{message}]");
            _mode = mode.np;
            receiveMessage(message);
        }

        /// <summary>
        /// Shared by both transports, so the same line arriving over the pipe and over UDP is
        /// handled once; any repeat of the same text is ignored until a different message comes in.
        /// </summary>
        private string _lastMessage { get; set; }

        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient receiveMessage ****[{message}]:[{_lastMessage}]****");

                if (string.Equals(message, _lastMessage))
                    return;

                _lastMessage = message;

                // Fields are M|id|action|argument..., e.g. "M|42|L|True" confirms the license for
                // client 42. A line with too few fields throws on indexing and ends in the catch
                // below.
                string[] data = message.Split('|');

                if (data[0] != "M")
                    return;

                if (data[1] != _id)
                    return;

                string action = data[2];

                switch (action)
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(data[3]);
                        onConsole?.Invoke($"LicenseClient Debugging {isDebugging}");
                        onDebugging?.Invoke();
                        break;

                    // Joins every field after the action, each followed by a space, e.g.
                    // "M|42|C|reboot|now" passes "reboot now " to onCommand.
                    case "C":
                        string prc = "";
                        for (int i = 3; i < data.Length; i++)
                        {
                            prc += data[i] + " ";
                        }
                        onConsole?.Invoke($"LicenseClient Command {prc}");
                        onCommand?.Invoke(prc);
                        break;
                    // The first L reply stops the ping and, if a key is set, resends it once as S
                    // status.
                    case "L":
                        onConsole?.Invoke("LicenseClient L");
                        _ping?.Dispose();
                        if (!_hasStatus)
                        {
                            if (!string.IsNullOrEmpty(_key))
                                sendMessage(_id, "S", _sku, _key);
                        }
                        _hasStatus = true;

                        bool b = Convert.ToBoolean(data[3]);
                        // Before the two-hour timer fires, an L of false is ignored: only a true
                        // reply, or any reply after expiry, can change isLicensed here, and
                        // onLicensed fires only when the value changes.
                        if (b || _timerExpired)
                        {
                            if (b)
                                _timer?.Dispose();

                            if (isLicensed != b)
                            {
                                isLicensed = b;
                                onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                                onLicensed?.Invoke();
                            }
                        }
                        break;
                    // F sets isLicensed straight to the parsed value regardless of the timer, e.g.
                    // "M|42|F|False" turns the license off immediately.
                    case "F":
                        onConsole?.Invoke("LicenseClient F  " + data[3]);

                        bool fail = Convert.ToBoolean(data[3]);

                        if (isLicensed != fail)
                        {
                            isLicensed = fail;
                            onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                            onLicensed?.Invoke();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient receiveMessage", e);
            }
        }
    }
}
