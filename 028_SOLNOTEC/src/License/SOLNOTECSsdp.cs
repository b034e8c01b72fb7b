/*
 * Runs SSDP-style discovery over UDP. Start opens a unicast client on ucPort and a multicast
 * client on port 1900, which joins the standard SSDP group. Each receive loop re-arms itself from
 * its own callback while isRunning is true. Search, Respond and Notify build HTTP-style text
 * messages, and Send transmits them from the unicast socket to the multicast group endpoint.
 * Search(true) repeats the search on a timer. Stop clears the flag, disposes the timer and closes
 * both sockets, which ends any pending receive with an exception that is quietly ignored.
 */
using SOLNOTEC.Support;
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp : IDisposable
    {
        bool isrunning;
        /// <summary>
        /// Developer settings can override the search target when Start runs.
        /// </summary>
        Developing dev = new Developing();
        
        string mcGroup = "239.255.255.250";
        int mcPort = 1900;
        int ucPort = 57377;
        string search = "2f82046b-0068-44ec-b89d-b6aa5fd5dc13";

        UdpClient uc, mc;

        SOLNOTECTimer searchTimer;

        /// <summary>
        /// Callbacks run on the socket's async completion thread, not on the thread that called
        /// Start.
        /// </summary>
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public SOLNOTECSsdp()
        {
        }

        public bool isRunning { get { return isrunning; } set { isrunning = value; } }
        public Developing devFlags { get { return dev; } set { dev = value; } }

        #region Settings
        string McGroup
        {
            get { return mcGroup; }
            set { mcGroup = value; }
        }
        int McPort
        {
            get { return mcPort; }
            set { mcPort = value; }
        }
        int UcPort
        {
            get { return ucPort; }
            set { ucPort = value; }
        }
        UdpClient McClient
        {
            get { return mc; }
            set { mc = value; }
        }
        UdpClient UcClient
        {
            get { return uc; }
            set { uc = value; }
        }
        string SearchType
        {
            get { return search; }
            set { search = value; }
        }
        #endregion

        void ReceiveMCCallback(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("INFO: Receiving Multicast...");
                // The endpoint in UdpState is not set when the receive starts; EndReceive fills it
                // with the sender's address.
                UdpClient u = ((UdpState)ar.AsyncState).u; //Create a copy of the udpclient object we created in BeginReceive
                IPEndPoint e = ((UdpState)ar.AsyncState).e;  //Create a copy of the ipendpoint object
                if (u?.Client != null)
                {
                    byte[] receivebytes = u.EndReceive(ar, ref e);
                    string receivedata = Encoding.UTF8.GetString(receivebytes);
                    onConsole?.Invoke("RECV: Received Multicast packet from " + e.Address.ToString());
                    // Only multicast packets that contain the search target reach
                    // onMCMessageReceived; all others are dropped.
                    if (receivedata.Contains(SearchType))
                        onMCMessageReceived?.Invoke(receivedata);
                }
                // Re-arming here, after the packet is handled, keeps exactly one receive pending
                // per socket.
                if (isRunning)
                    beginReceiveMC();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                onException?.Invoke("INFO: Receiving Multicast...", ex);
            }
        }

        void beginReceiveMC()
        {
            try
            {
                onConsole?.Invoke("INFO: Setup Multicast Receiving...");
                var tmp = new IPEndPoint(IPAddress.Parse(McGroup), McPort);
                // The multicast client is already bound and joined in Start, so only the client is
                // handed to the callback.
                mc?.BeginReceive(ReceiveMCCallback, new UdpState { u = mc }); //start listening for replies
            }
            catch (Exception ex)
            {
                onException?.Invoke("INFO: Setup Multicast Receiving...", ex);
            }
        }

        void ReceiveUCCallback(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("INFO: Receiving Unicast...");
                UdpClient u = ((UdpState)ar.AsyncState).u; //Create a copy of the udpclient object we created in BeginReceive
                if (u.Client != null)
                {
                    IPEndPoint e = ((UdpState)ar.AsyncState).e;  //Create a copy of the ipendpoint object
                    byte[] receivebytes = u.EndReceive(ar, ref e);
                    string receivedata = Encoding.UTF8.GetString(receivebytes);
                    // Unicast packets are passed on without the search-target filter used for
                    // multicast.
                    onUCMessageReceived?.Invoke(receivedata);
                }
                if (isRunning)
                    beginReceiveUC();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                onException?.Invoke("INFO: Receiving Unicast...", ex);
            }
        }

        void beginReceiveUC()
        {
            onConsole?.Invoke("INFO: Setup Unicast Receiving...");
            var tmp = new IPEndPoint(IPAddress.Any, UcPort);
            // This has no try block of its own, so a failure here goes to the caller: Start
            // catches it, and inside ReceiveUCCallback the catch there handles it.
            uc.BeginReceive(ReceiveUCCallback, new UdpState { u = uc }); //start listening for replies
        }

        SOLNOTECTimer sTimer()
        {
            return searchTimer;
        }

        void sTimer(SOLNOTECTimer value)
        {
            searchTimer = value;
        }

        public void Search(bool retry)
        {
            onConsole?.Invoke($"INFO: Setup SSDP Search (retry: {retry})");
            // The previous timer is disposed first so that repeated calls do not stack several
            // timers that each search.
            sTimer()?.Dispose();
            Search();
            // One search is sent at once, then the timer's onTimedout calls the parameterless
            // Search for later searches; the retry value is only logged.
            sTimer(new SOLNOTECTimer(30, true, false));
            sTimer().onTimedout += Search;
        }

        public void Search()
        {
            onConsole?.Invoke("INFO: SSDP Searching...");
            string msg =
                "M-SEARCH * HTTP/1.1\r\n" +
                "HOST: " + $"{McGroup}:{McPort}" + "\r\n" +
                "MAN: \"ssdp:discover\"\r\n" +
                "MX: 1\r\n" +
                "ST: " + SearchType + "\r\n" +
                "\r\n";

            Send(msg);
        }

        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SEND: SSDP response to: {ip}:{port}...");
            // The message is sent to the multicast group, not to ip:port; those values only fill
            // the LOCATION header.
            string msg =
                "HTTP/1.1 200 OK\r\n" +
                $"LOCATION: {ip}:{port}" + "\r\n" +
                "MAN: \"ssdp:discover\"\r\n" +
                "\r\n";

            onConsole?.Invoke($"INFO: SSDP Response:\n\r{msg}");
            Send(msg);
        }

        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SEND: Notify at: {ip}:{port}|{filter}...");
            string msg =
                "NOTIFY * HTTP/1.1\r\n" +
                "HOST: " + $"{McGroup}:{McPort}" + "\r\n" +
                "NT: " + filter + "\r\n" +
                "NTS: ssdp:alive\r\n" +
                $"LOCATION: {ip}:{port}" + "\r\n" +
                "\r\n";

            onConsole?.Invoke($"{msg}");
            Send(msg);
        }

        public void Send(string message)
        {
            try
            {
                byte[] sendbytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(mcGroup), mcPort);
                // Every send uses the unicast socket, so Start must run first; before that the
                // socket is null, and the exception is reported through onException.
                int sent = uc.Send(sendbytes, sendbytes.Length, ep);
                onConsole?.Invoke($"INFO: Bytes sent = {sent}");
            }
            catch(Exception ex)
            {
                onException?.Invoke("SEND: Multicast Message...", ex);
            }
        }

        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"INFO: Start (mc: {mc}, uc: {uc})...");
                // The search target is read from developer settings before the sockets open, with
                // the built-in value as the fallback.
                search = devFlags.getParameter("SSDPUCPort", "2f82046b-0068-44ec-b89d-b6aa5fd5dc13");
                onConsole?.Invoke($"INFO: SSDP multicast Address: {mcGroup}, multicast Port: {mcPort}, Search Type: {search}");
                // Both sockets are created whatever the flags say; mc and uc only choose which
                // receive loops start. If a port is already taken, the constructor throws, the
                // error is reported and isRunning stays false.
                this.uc = new UdpClient(ucPort);
                this.uc.MulticastLoopback = true;

                this.mc = new UdpClient(mcPort);
                this.mc.MulticastLoopback = true;
                this.mc.JoinMulticastGroup(IPAddress.Parse(mcGroup));

                // The flag is set before the loops start so that their callbacks re-arm.
                isRunning = true;
                if (uc) beginReceiveUC();
                if (mc) beginReceiveMC();
            }
            catch (Exception ex)
            {
                onException?.Invoke("INFO: Starting SSDP...", ex);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke("INFO: SSDP Stop...");
            // Clearing the flag first stops callbacks that are already running from re-arming
            // before the sockets close.
            isRunning = false;
            sTimer()?.Dispose();
            uc?.Close();
            uc?.Dispose();
            mc?.Close();
            mc?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
