using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Attributes;
using Crestron.RAD.Common.Attributes.System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.ProTransport;
using Crestron.RAD.ProTransport.TcpSsl;
using Crestron.RAD.Common.Helpers; // Only for SIMPL extensions
using Crestron.RAD.Common.ExtensionBase; // For base extension
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;   // For basic driver
using Crestron.RAD.Common.Enums;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp : IDisposable
    {
        //properties------------------------------------------------------------------------
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Developing devFlags { get; set; }
        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Standard SSDP multicast address and port.
        /// </summary>
        private string _mIp { get; set; } = "239.255.255.250";
        private int _mPort { get; set; } = 1900;
        private int _uPort { get; set; } = 57377;
        public bool isRunning { get; set; } = false;
        /// <summary>
        /// Default filter, replaced in Start by the development "filter" value when one is set.
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";
        //constructors ---------------------------------------------------------------------
        public SOLNOTECSsdp()
        {
        }
        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                UdpClient u = (UdpClient)((UdpState)(ar.AsyncState)).u;
                // The state object carries only the client, so e starts null and EndReceive fills
                // it with the sender's endpoint.
                IPEndPoint e = (IPEndPoint)((UdpState)(ar.AsyncState)).e;
                if(u?.Client != null)
                {
                    Byte[] b = u?.EndReceive(ar, ref e);
                    string s = Encoding.UTF8.GetString(b);
                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());
                    // The filter is a substring match anywhere in the datagram text, not a check
                    // of one header.
                    if(s.Contains(_filter)) onMCMessageReceived?.Invoke(s);
                }
                // The next receive is started only while running, so after Stop the loop ends on
                // its own.
                if(isRunning) MCBegin();
            }
            catch(ObjectDisposedException) {}
            catch(SocketException) {}
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", ex);
            }
        }       
        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                IPEndPoint u = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() {u = _mClient});
            }
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", ex);
            }
        }
        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient u = (UdpClient)((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = (IPEndPoint)((UdpState)(ar.AsyncState)).e;
                // Unlike the multicast side, unicast datagrams are passed on unfiltered.
                if(u.Client != null)
                {
                    Byte[] b = u.EndReceive(ar, ref e);
                    string s = Encoding.UTF8.GetString(b);
                    onUCMessageReceived?.Invoke(s);
                }
                if(isRunning) UCBegin();
            }
            catch(ObjectDisposedException) {}
            catch(SocketException) {}
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", ex);
            }
        }
        /// <summary>
        /// This method has no try block, so a failure propagates to Start or to the callback that
        /// called it.
        /// </summary>
        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            IPEndPoint u = new IPEndPoint(IPAddress.Parse("0.0.0.0"), _uPort);
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() {u = _uClient});
        }
        /// <summary>
        /// Sends one search now, then creates a new timer that sends again on every timeout. Any
        /// earlier timer is disposed first, so repeated calls never stack timers.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search {retry}");
            _timer?.Dispose();
            Search();
            _timer = new SOLNOTECTimer(30.0, true);
            _timer.onTimedout += Search;
        }
        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");
            string ss = "M-SEARCH * HTTP/1.1\r\n"; 
            ss += $"HOST: {_mIp}:{_mPort}";
            // ST repeats the filter as a URN, so a responder matching on the filter can recognise
            // the search.
            ss += "\r\nMAN:   \"ssdp:discover\"\r\nMX:    1\r\nST:    urn:" + _filter + "\r\n\r\n";
            Send(ss);
        }
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");
            string r = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=3600\r\n";
            r += "ST:        solnotec-license-manager\r\nUSN:       solnotec-license-manager\r\nSERVER:    SOLNOTEC License Manager\r\n";
            r += $"LOCATION:  http://{ip}:{port}\r\n\r\n";
            onConsole?.Invoke("Respond: " + r);
            Send(r);
        }
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");
            string ss = "NOTIFY * HTTP/1.1\r\n";
            ss += $"HOST:      {_mIp}:{_mPort}";
            ss += "\r\nNT:        " + filter + "\r\nNTS:       ssdp:alive\n\rUSN:       solnotec-license-manager\r\nSERVER:    SOLNOTEC License Manager\r\n";
            // LOCATION is written as plain host:port, the form LicenseKey splits at ':'.
            ss += $"LOCATION:  {ip}:{port}\r\n\r\n";
            onConsole?.Invoke(ss ?? "");
            Send(ss);
        }
        public void Send(string message)
        {
            try
            {
                Byte[] b = Encoding.UTF8.GetBytes(message);
                IPEndPoint e = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // Sends through the unicast socket to the multicast group. Before Start, _uClient
                // is null and the resulting exception is only logged.
                int s = _uClient.Send(b, b.Length, e);
                onConsole?.Invoke($"SOLNOTECSsdp Send {s}");
            }
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Send", ex);
            }
        }
        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");
                devFlags = new Developing();
                // Development parameters are reread on every Start, so a changed flag file takes
                // effect on the next Start.
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");
                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");
                _uClient = new UdpClient(_uPort);
                // Loopback lets datagrams sent to the group by this host also reach its own
                // sockets.
                _uClient.MulticastLoopback = true;
                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));
                // Set only after both sockets are bound and the group is joined, so a failed bind
                // leaves isRunning false and starts no receive loop.
                isRunning = true;
                if(uc) UCBegin();
                if(mc) MCBegin();
            }
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Start", ex);
            }
        }
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECSsdp Stop");
            // Cleared before closing so callbacks fired by the close do not start another receive.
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
    /// <summary>
    /// Passes the receiving client, and optionally an endpoint, to the asynchronous receive
    /// callbacks.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }
}
