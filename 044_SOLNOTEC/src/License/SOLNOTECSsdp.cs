using SOLNOTEC.Support;
using Crestron.SimplSharp;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp: IDisposable
    {
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;




        public bool isRunning { get; set; } = false;

        public Developing devFlags { get; set; } = new Developing();

        private string datagram { get; set; } = "239.255.255.250";
        private int port { get; set; } = 1900;
        private int listenerPort { get; set; } = 57377;
        /// <summary>
        /// Serves two roles: it is the ST value in Search, and it is the text a multicast datagram
        /// must contain before onMCMessageReceived fires.
        /// </summary>
        private string message { get; set; } = CrestronEnvironment.DevicePlatform.ToString();

        private UdpClient sendClient { get; set; }
        private UdpClient receiveClient { get; set; }

        private void onMCReceiveCallback(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("onMCReceiveCallback");

                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (u?.Client != null)
                {
                    Byte[] receiveBytes = u?.EndReceive(ar, ref e);
                    String returnData = System.Text.Encoding.UTF8.GetString(receiveBytes);

                    onConsole?.Invoke("RX: " + e.Address.ToString());

                    // Only datagrams containing the search-target text are forwarded; the unicast
                    // path has no such filter.
                    if (returnData.Contains(message))
                    {
                        onMCMessageReceived?.Invoke(returnData);
                    }



                }

                // Re-arming here keeps one receive pending at a time. After Stop, the closed
                // socket makes EndReceive throw ObjectDisposedException, which is swallowed below.
                if(isRunning)
                {
                    startMCListener();
                }

            }
            catch (ObjectDisposedException) { /* eat it! */}
            catch (SocketException) { /* eat it! */}
            catch (Exception e)
            {
                onException?.Invoke("onMCReceiveCallback", e);
            }

        }

        private void startMCListener()
        {
            try
            {
                onConsole?.Invoke("startMCListener");
                IPEndPoint localEp = new IPEndPoint(IPAddress.Parse(datagram), port);
                // The state carries only the client; e starts null, and EndReceive fills it with
                // the sender's endpoint through the ref argument.
                receiveClient?.BeginReceive(new AsyncCallback(onMCReceiveCallback), new UdpState() { u = receiveClient });
            }
            catch (Exception e)
            {
                onException?.Invoke("startMCListener", e);
            }
        }

        /// <summary>
        /// Handles datagrams addressed to listenerPort and forwards every payload, without the
        /// content filter that the multicast path applies.
        /// </summary>
        private void onUCReceiveCallback(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("onUCReceiveCallback");



                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                byte[] receiveBytes;
                string returnData;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (u.Client != null)
                {
                    receiveBytes = u.EndReceive(ar, ref e);
                    returnData = System.Text.Encoding.UTF8.GetString(receiveBytes);
                    onUCMessageReceived?.Invoke(returnData);
                }


                if (isRunning)
                {
                    startUCListener();
                }
            }
            catch (ObjectDisposedException) { /* eat it! */}
            catch (SocketException) { /* eat it! */}
            catch (Exception e)
            {
                onException?.Invoke("onUCReceiveCallback", e);
            }
        }

        private void startUCListener()
        {
            onConsole?.Invoke("startUCListener");
            IPEndPoint remoteEp = new IPEndPoint(IPAddress.Any, listenerPort);
            // Receives on sendClient rather than receiveClient because that socket is bound to
            // listenerPort and is the source of every outgoing datagram, so replies to it arrive
            // here.
            sendClient.BeginReceive(new AsyncCallback(onUCReceiveCallback), new UdpState() { u = sendClient });
        }

        private SOLNOTECTimer autoSearch;

        /// <summary>
        /// Performs a search for other Projects on the network that might be running.
        /// Used to look for possible masters/slaves.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke(string.Format("Search({0})", retry));

            // Disposing the previous autoSearch first leaves only the newest timer calling Search.
            // One search goes out immediately, and the new timer's timeouts repeat it; retry is
            // only logged.
            autoSearch?.Dispose();
            Search();

            autoSearch = new SOLNOTECTimer(30, true);
            autoSearch.onTimedout += Search;
        }

        /// <summary>
        /// Performs a search for other Projects on the network that might be running.
        /// Used to look for possible masters/slaves.
        /// </summary>
        public void Search()
        {
            onConsole?.Invoke("Search()");

            // ST carries the search-target text, the same text the multicast callback filters on,
            // so instances using the same target recognise each other's searches.
            string header =
                "M-SEARCH * HTTP/1.1" + "\r" + "\n" +
                "Host: " + String.Format("{0}:{1}", datagram, port) + "\r" + "\n" +
                "Man: \"ssdp:discover\"\r\n" +
                "ST: " + message + "\r" + "\n" +
                "MX: 3" + "\r" + "\n";  // MX indicates the number of seconds to delay your response upon receiving this. Prevents all devices from simultaneously replying.

            Send(header);
        }

        public void Respond(string ip, int port)
        {
            onConsole?.Invoke(String.Format("Respond({0}, {1})", ip, port));
            
            // Although this is a response, Send delivers it to the multicast group rather than
            // back to the searcher's address.
            string header = "HTTP/1.1 200 OK\r\n" +
                "Content-Type: text/xml\r\n" +
                "Connection: close\r\n" +
                "Content-Length: 0\r\n" +
                String.Format("Location: http://{0}:{1}/devicedescription.xml\r\n\r\n", ip, port);

            onConsole?.Invoke("reply: " + header);
            Send(header);
        }

        /// <summary>
        /// Send a notification to all devices on the network. Devices receiving the notification can choose to respond if the filter type matches what they are looking for (if a filter is specified).
        /// </summary>
        /// <param name="filter">The type of notification e.g. bare Project, is Master, is Slave</param>
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke(String.Format("Notify({0}, {1}, {2})", ip, port, filter));
            
            // The port parameter shadows the field, so HOST uses this.port (the multicast port)
            // while LOCATION uses the caller's port.
            String header =
                "NOTIFY * HTTP/1.1" + "\r" + "\n" + // NOTIFY indicates this is an advertisement
                "HOST: " + String.Format("{0}:{1}", datagram, this.port) + "\r" + "\n" +
                "Man: \"ssdp:discover\"\r\n" +
                "NTS: ssdp:alive" + "\r" + "\n" +
                "NT: " + filter + "\r" + "\n" +
                "LOCATION: " + String.Format("http://{0}:{1}/devicedescription.xml", ip, port) + "\r" + "\n";

            onConsole?.Invoke(header ?? string.Empty);
            Send(header);
        }

        /// <summary>
        /// Send
        /// </summary>
        /// <param name="message"></param>
        public void Send(string message)
        {
            try
            {
                // Encodes as UTF-8 and sends from sendClient to the multicast group. Before Start,
                // sendClient is null, so the call throws and is reported through onException; the
                // returned byte count is only logged.
                Byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(message);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(datagram), port);
                int result = sendClient.Send(sendBytes, sendBytes.Length, ep);
                onConsole?.Invoke(String.Format("Result: {0}", result));
            }
            catch (Exception e)
            {
                onException?.Invoke("sendAnnouncement", e);
            }

        }

        /// <summary>
        /// Start listening for messages. 
        /// </summary>
        /// <param name="mc">multicast listening is enabled</param>
        /// <param name="uc">unicast listening is enabled</param>
        public void Start(bool mc = true, bool uc = false)
        {


            try
            {
                onConsole?.Invoke(String.Format("Start({0}, {1})", mc, uc));

                // The "ssdpPort" debug entry, if present, replaces the platform name as the
                // search-target text.
                message = devFlags.getParameter("ssdpPort", CrestronEnvironment.DevicePlatform.ToString());

                onConsole?.Invoke(String.Format("Join Group:  {0}:{1} - {2}", datagram, port, message));

                // A second Start without Stop tries to bind listenerPort and port again; if the
                // bind fails, the exception lands in the catch below and this call never sets
                // isRunning.
                sendClient = new UdpClient(listenerPort);
                sendClient.MulticastLoopback = true;
                receiveClient = new UdpClient(port);
                receiveClient.MulticastLoopback = true;
                receiveClient.JoinMulticastGroup(IPAddress.Parse(datagram));


                // Set before the listeners start, so their callbacks re-arm.
                isRunning = true;

                if (uc)
                {
                    startUCListener();
                }
                if (mc)
                {
                    startMCListener();
                }


            }
            catch (Exception e)
            {
                onException?.Invoke("Start", e);
            }
        }

        /// <summary>
        /// Stops the listening.
        /// </summary>
        public void Stop()
        {
            onConsole?.Invoke("Stop()");

            // Cleared before the clients close, so any callback that completes during shutdown
            // does not re-arm a receive.
            isRunning = false;
            autoSearch?.Dispose();

            sendClient?.Close();
            sendClient?.Dispose();

            receiveClient?.Close();
            receiveClient?.Dispose();

        }

        public void Dispose()
        {
            // Dispose only calls Stop; the callbacks and devFlags are left as they are.
            Stop();
        }
    }
}
