/*
 * Sends and receives SSDP-style discovery text on the standard SSDP multicast group at port 1900.
 * Start binds two sockets: _mClient on port 1900, joined to the group, receives multicast, and
 * _uClient on port 57377 sends every message and may also receive unicast. Each receive loop arms
 * BeginReceive, handles one datagram in its callback and re-arms while isRunning is true; Stop
 * clears that flag and closes both sockets. Multicast messages are passed on only when they
 * contain _filter, which a development flag may replace.
 */
using System;

using System.Net;
using System.Net.Sockets;
using System.Text;
using SOLNOTEC.Support;
using System.Linq;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp : System.IDisposable
    {

        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public bool isRunning { get; set; } = false;
        UdpClient _mClient { get; set; }
        UdpClient _uClient { get; set; }
        /// <summary>
        /// Read at construction; Start uses only its filter entry.
        /// </summary>
        public Developing devFlags { get; set; } = new Developing();

        void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                if (u?.Client != null)
                {
                    Byte[] receiveBytes = u?.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());
                    // A plain substring test, so any datagram quoting the filter anywhere matches.
                    if (receiveString.Contains(_filter))
                    {
                        if (onMCMessageReceived != null)
                            onMCMessageReceived(receiveString);
                    }
                }
                // Re-armed only after the handler returns; if the handler throws, the generic
                // catch reports it and this loop stops.
                if (isRunning) MCBegin();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", e);
            }
        }
        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                // The endpoint is left null; EndReceive fills it with the sender.
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState { u = _mClient });
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", e);
            }
        }

        void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                if (u.Client != null)
                {
                    Byte[] receiveBytes = u.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    if (onUCMessageReceived != null)
                        onUCMessageReceived(receiveString);
                }
                if (isRunning) UCBegin();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e);
            }
        }
        void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            // No try here: a failure goes to the caller's catch, in Start or UCReceiverCB.
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState { u = _uClient });
        }

        SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends one search now and repeats it on a timer built with 30; the old timer is disposed
        /// first so repeated calls do not stack. retry is only logged.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke(string.Format("SOLNOTECSsdp Search {0}", retry));
            _timer?.Dispose();
            Search();
            _timer = new SOLNOTECTimer(30, true, false);
            _timer.onTimedout += delegate () { Search(); };
        }
        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");
            // ST carries urn: followed by _filter.
            string m = "M-SEARCH * HTTP/1.1\r\n" +
                       String.Format("HOST: {0}:{1}", _mIp, _mPort) + "\r\n" +
                       "MAN:   \"ssdp:discover\"\r\n" +
                       "MX:    1\r\n" +
                       "ST:    urn:" + _filter + "\r\n\r\n";
            Send(m);
        }
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke(string.Format("SOLNOTECSsdp Response {0}:{1}", ip, port));
            string r = "HTTP/1.1 200 OK\r\n" +
                       "CACHE-CONTROL: max-age=3600\r\n" +
                       "ST:        solnotec-license-manager\r\n" +
                       "USN:       solnotec-license-manager\r\n" +
                       "SERVER:    SOLNOTEC License Manager\r\n" +
                       String.Format("LOCATION:  http://{0}:{1}", ip, port) + "\r\n\r\n";
            onConsole?.Invoke("Respond: " + r);
            Send(r);
        }

        /// <summary>
        /// LOCATION is written as bare ip:port, the form the LicenseKey discovery handler parses.
        /// </summary>
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke(String.Format("SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));
            string r = "NOTIFY * HTTP/1.1\r\n" +
                       String.Format("HOST:      {0}:{1}", _mIp, _mPort) + "\r\n" +
                       "NT:        " + filter + "\r\n" +
                       "NTS:       ssdp:alive\n\r" +
                       "USN:       solnotec-license-manager\r\n" +
                       "SERVER:    SOLNOTEC License Manager\r\n" +
                       String.Format("LOCATION:  {0}:{1}", ip, port) + "\r\n\r\n";
            onConsole?.Invoke(r);
            Send(r);
        }
        /// <summary>
        /// Always sends to the multicast group through _uClient; before a successful Start _uClient
        /// is null and the exception is reported.
        /// </summary>
        public void Send(string message)
        {
            try
            {
                Byte[] receiveBytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint e = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                int i = _uClient.Send(receiveBytes, receiveBytes.Length, e);
                onConsole?.Invoke(String.Format("SOLNOTECSsdp Send {0}", i));
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Send", e);
            }
        }
        string _mIp { get; set; } = "239.255.255.250";
        int _mPort { get; set; } = 1900;
        /// <summary>
        /// Fixed local port for the sending socket; a second instance cannot bind it while the
        /// first holds it open.
        /// </summary>
        int _uPort { get; set; } = 57377;
        string _filter { get; set; } = "solnotec-license-manager:device:license:1";
        /// <summary>
        /// If either bind fails, the exception is reported and isRunning stays false, so no receive
        /// loop starts; by default only the multicast loop runs.
        /// </summary>
        public void Start(bool mc = true, bool uc =false)
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECSsdp Start {0}:{1}", mc, uc));
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");
                onConsole?.Invoke(string.Format("SOLNOTECSsdp Start {0}:{1}:{2}", _mIp, _mPort, _filter));
                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;
                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));
                isRunning = true;
                if (uc) UCBegin();
                if (mc) MCBegin();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Start", e);
            }
        }
        /// <summary>
        /// isRunning is cleared before closing so a callback completed by the close does not
        /// re-arm, and the exceptions the close raises in pending receives are swallowed in the
        /// callbacks; the Search timer is stopped as well.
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
        public void Dispose()
        {
            Stop();
        }
    }
}
