/*
 * Finds the license server with SSDP-style text messages over UDP on the standard SSDP multicast
 * group and port. Start reads an optional development flag file for the search filter, binds a
 * unicast socket and a multicast socket joined to the group, and starts asynchronous receives;
 * each callback re-arms itself while isRunning is true. Multicast messages are passed on only when
 * they contain the filter text. Search, Respond and Notify build message text, and Send always
 * sends it from the unicast socket to the multicast group. Stop clears isRunning and closes both
 * sockets, and the exceptions this causes in pending callbacks are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using System.IO;

using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    /// <summary>
    /// One key/value pair from the development flag file's JSON array, e.g.
    /// [{"key":"filter","value":"..."}].
    /// </summary>
    public class DebugEntry
    {

        public String key { get; set; }
        public String value { get; set; }

        public DebugEntry()
        {

        }
    }

    /// <summary>
    /// Loads development overrides; with no flag file the list stays empty and isDeveloping is
    /// false.
    /// </summary>
    public class Developing
    {
        public Boolean isDeveloping { get { return _values.Count > 0; } }

        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            String fileName = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            FileInfo fileInfo = new FileInfo(fileName);
            if (!fileInfo.Exists)
                return;

            String text = File.ReadAllText(fileName);
            // The whole file must be a JSON array of objects with key and value; invalid JSON
            // throws from this constructor.
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(text);

        }

        /// <summary>
        /// Returns the value of the first entry whose key matches exactly, or useInstead when none
        /// matches.
        /// </summary>
        public String getParameter(String key, String useInstead = "")
        {
            var values = _values.Find(x => x.key == key);
            return values == null ? useInstead : values.value;
        }

        /// <summary>
        /// Same lookup, then Convert.ToInt32 on the value; non-numeric text throws FormatException.
        /// </summary>
        public Int32 getParameter(String key, Int32 useInstead = 0)
        {
            var values = _values.Find(x => x.key == key);
            return values == null ? useInstead : System.Convert.ToInt32(values.value);
        }



    }



    /// <summary>
    /// Passed as the async state so the callback knows which socket finished; e starts null and
    /// EndReceive fills it with the sender's endpoint.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    public class SOLNOTECSsdp : IDisposable
    {
        public Action<String> onMCMessageReceived;
        public Action<String> onUCMessageReceived;
        public Action<String> onConsole;
        public Action<String, Exception> onException;

        public Developing devFlags { get; set; }

        /// <summary>
        /// _mClient receives multicast; _uClient receives unicast and does all sending.
        /// </summary>
        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }

        /// <summary>
        /// Checked by both receive callbacks before re-arming; Stop clears it to end the loops.
        /// </summary>
        public Boolean isRunning { get; set; } = false;

        private String _mIp { get; set; } = "239.255.255.250";

        private Int32 _mPort { get; set; } = 1900;
        private Int32 _uPort { get; set; } = 57377;

        /// <summary>
        /// Matched as a substring in each multicast message and used in the ST line of Search;
        /// Start may replace it from the flag file's "filter" entry.
        /// </summary>
        private String _filter = "solnotec-license-manager:device:license:1";


        public SOLNOTECSsdp()
        {

        }


        /// <summary>
        /// Ends the pending receive, decodes UTF-8 and forwards only messages that contain _filter,
        /// then posts the next receive. ObjectDisposedException and SocketException, which a socket
        /// closed during a receive produces, end the loop silently.
        /// </summary>
        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");

                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                if (u?.Client != null)
                {
                  
                    Byte[] receiveBytes = u?.EndReceive(ar, ref e);
                    String receiveString = Encoding.UTF8.GetString(receiveBytes);

                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());

                    if (receiveString.Contains(_filter))
                        onMCMessageReceived?.Invoke(receiveString);
                }

                if (isRunning)
                    MCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception e) { onException?.Invoke("SOLNOTECSsdp MCReceiverCB",e); }
        }

        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                IPEndPoint groupEP = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // Each receive handles one datagram, so the callback must call this again for the
                // next one.
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient }); 

            }
            catch (Exception e) { onException?.Invoke("SOLNOTECSsdp MCBegin", e); }

        }

        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");

                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                // Unlike the multicast callback, each unicast datagram is forwarded with no filter
                // check.
                if (u.Client != null)
                {
                    Byte[] receiveBytes = u.EndReceive(ar, ref e);
                    String receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onUCMessageReceived?.Invoke(receiveString);
                }

                if (isRunning)
                    UCBegin();



            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception e) { onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e); }
        }

        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");

            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, _uPort);
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });

        }

        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends one search now and hooks Search to a new timer's timeout, disposing any earlier
        /// timer first; Stop disposes it.
        /// </summary>
        public void Search(Boolean retry)
        {
            onConsole?.Invoke(String.Format("SOLNOTECSsdp Search {0}", retry));
            _timer?.Dispose();
            Search();
            _timer = new SOLNOTECTimer(30.0, true);
            _timer.onTimedout += (Search);
        }

        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");

            // M-SEARCH asking for "urn:" plus the filter, with MX 1.
            String message = "M-SEARCH * HTTP/1.1\r\n" +
                                string.Format("HOST: {0}:{1}", _mIp, _mPort) +
                                "\r\nMAN:   \"ssdp:discover\"" +
                                "\r\nMX:    1" +
                                 "\r\nST:    urn:" + _filter + 
                                 "\r\n\r\n";

            Send(message);
        }


        public void Respond(String ip, Int32 port)
        {
            onConsole?.Invoke(String.Format("SOLNOTECSsdp Response {0}:{1}", ip, port));


            String message = "HTTP/1.1 200 OK" +
                             "\r\nCACHE-CONTROL: max-age=3600" +
                             "\r\nST:        solnotec-license-manager" +
                             "\r\nUSN:       solnotec-license-manager" +
                             "\r\nSERVER:    SOLNOTEC License Manager" +
                             String.Format("\r\nLOCATION:  http://{0}:{1}", ip, port) +
                             "\r\n\r\n";

            onConsole?.Invoke("Respond: " + message);

            Send(message);


        }

        public void Notify(String ip, Int32 port, String filter)
        {

            onConsole?.Invoke(String.Format("SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));

            // NOTIFY with LOCATION as plain ip:port, the form that LicenseKey splits on ':'.
            String message = "NOTIFY * HTTP/1.1" +
                               "\r\n" + String.Format("HOST:      {0}:{1}", _mIp, _mPort) +
                               "\r\nNT:        " + filter +
                               "\r\nNTS:       ssdp:alive" +
                               "\n\r" + String.Format("USN:       solnotec-license-manager");
            message +=
                        "\r\nSERVER:    SOLNOTEC License Manager" +
                        String.Format("\r\nLOCATION:  {0}:{1}", ip, port) +
                        "\r\n\r\n";

            onConsole?.Invoke(message);

            Send(message);


        }
        public void Send(String message)
        {


            try
            {
                Byte[] b = Encoding.UTF8.GetBytes(message);

                IPEndPoint groupEP = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // Uses the unicast socket, so Start must have run; before that _uClient is null
                // and the exception is reported. Send returns the number of bytes sent, which is
                // logged.
                Int32 n = _uClient.Send(b, b.Length, groupEP);

                onConsole?.Invoke(String.Format("SOLNOTECSsdp Send {0}", n));
            }
            catch (Exception e) { onException?.Invoke("SOLNOTECSsdp Send", e); }
        }


        public void Start(Boolean mc = true, Boolean uc = false)
        {
            try
            {
                onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}", mc, uc));

                // Reads the flag file on each Start; the default filter applies when the file has
                // no "filter" entry.
                devFlags = new Developing();

                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");

                onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}:{2}", _mIp, _mPort, _filter));

                // Binding fixed ports throws if another socket holds them, which ends Start before
                // isRunning is set; multicast loopback lets this host receive its own group sends.
                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;



                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));



                // Set before the first receive is posted so the callbacks re-arm.
                isRunning = true;


                // With the default arguments only the multicast receive loop runs.
                if (uc) UCBegin();
                if (mc) MCBegin();

            }
            catch (Exception e) { onException?.Invoke("SOLNOTECSsdp Start", e); }
        }


        /// <summary>
        /// Clears isRunning first so callbacks that complete while the sockets close do not re-arm.
        /// </summary>
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECSsdp Stop");

            isRunning = false;


            _timer?.Dispose();

            _uClient?.Close();
            _uClient?.Dispose();

            _mClient?.Close();
            _mClient?.Dispose();


        }

        /// <summary>
        /// Delegates to Stop, whose null-conditional calls let it run more than once.
        /// </summary>
        public void Dispose()
        {
            Stop();

        }
    }


}
