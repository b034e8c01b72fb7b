using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;


using SOLNOTEC.Support;


namespace SOLNOTEC.License{
    public class SOLNOTECSsdp : IDisposable{
        public SOLNOTECSsdp(){ }
        
        public Boolean                  isRunning { get; set; } = false;
        
        public Action<String>           onMCMessageReceived;
        public Action<String>           onUCMessageReceived;
        
        public Action<String>           onConsole;
        public Action<String, Exception>onException;
        
        public Developing               devFlags { get; set; }
        
        /// <summary>
        /// The standard SSDP multicast address and port; the multicast socket binds to this port
        /// and joins this group.
        /// </summary>
        private String                  _mIp { get; set; } = "239.255.255.250";
        private Int32                   _mPort { get; set; } = 1900;
        private Int32                   _uPort { get; set; } = 57377;
        /// <summary>
        /// Start replaces this with the "filter" development setting when one exists.
        /// </summary>
        private String                  _filter { get; set; } = "solnotec-license-manager:device:license:1";
        
        private UdpClient               _mClient { get; set; }
        private UdpClient               _uClient { get; set; }
        
        /// <summary>
        /// Ends one multicast receive. After Stop closes the socket, a pending receive can end in
        /// ObjectDisposedException or SocketException, which are dropped silently.
        /// </summary>
        private void MCReceiverCB(IAsyncResult ar){
            try{
                this.onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                var client = ((UdpState)(ar.AsyncState)).u;
                var endpoint = ((UdpState)(ar.AsyncState)).e;
                
                // A closed client has no socket, so the receive is not ended.
                if(client?.Client != null){
                    var receiveBytes = client?.EndReceive(ar, ref endpoint);
                    var receiveString = Encoding.UTF8.GetString(receiveBytes);
                        this.onConsole?.Invoke("SOLNOTECSsdp e:" + endpoint.Address.ToString());
                    if(receiveString.Contains(this._filter)){ 
                        this.onMCMessageReceived?.Invoke(receiveString);
                    }
                }
                // Re-arming only while running keeps exactly one receive outstanding and lets Stop
                // end the loop.
                if(this.isRunning){ MCBegin(); }
            }
            catch(ObjectDisposedException){
            }
            catch(SocketException){
            }
            catch(Exception e){
                this.onException?.Invoke("SOLNOTECSsdp MCReceiverCB", e);
            }
        }
        private void MCBegin(){
            try{
                this.onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                
                var mcRemote = new IPEndPoint(IPAddress.Parse(this._mIp), this._mPort);
                // A null client, i.e. before Start, skips the receive without error.
                this._mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), 
                                            new UdpState { u = this._mClient });
            }
            catch(Exception e){
                this.onException?.Invoke("SOLNOTECSsdp MCBegin", e);
            }
        }
        
        private void UCReceiverCB(IAsyncResult ar){
            try{
                this.onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                var client = ((UdpState)(ar.AsyncState)).u;
                var endpoint = ((UdpState)(ar.AsyncState)).e;
                
                // Unlike the multicast path, this passes every message on with no filter check.
                if(client.Client != null){
                    var receiveBytes = client.EndReceive(ar, ref endpoint);
                    var receiveString = Encoding.UTF8.GetString(receiveBytes);
                    this.onUCMessageReceived?.Invoke(receiveString);
                }
                
                if(this.isRunning){ UCBegin(); }
            }
            catch(ObjectDisposedException){
            }
            catch(SocketException){
            }
            catch(Exception e){
                this.onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e);
            }
        }
        /// <summary>
        /// Has no try block, so a failure here reaches the caller's catch, in Start or in
        /// UCReceiverCB.
        /// </summary>
        private void UCBegin(){
            this.onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            var ucRemote = new IPEndPoint(IPAddress.Any, this._uPort);
            this._uClient.BeginReceive(new AsyncCallback(UCReceiverCB), 
                                        new UdpState{ u = this._uClient }); 
        }
        
        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends one search at once, then again on each tick of a 30-second repeating timer.
        /// Disposing the old timer first keeps only one repeat loop; retry is only logged.
        /// </summary>
        public void Search(Boolean retry){
            this.onConsole?.Invoke(String.Format("SOLNOTECSsdp Search {0}", retry));
            this._timer?.Dispose();
            
            Search();
            this._timer = new SOLNOTECTimer(30, true);
            this._timer.onTimedout += () => { 
                Search(); 
            };
        }
        public void Search(){
            this.onConsole?.Invoke("SOLNOTECSsdp Search");
            // The standard M-SEARCH request, asking devices of type urn:filter to answer within MX
            // = 1 second.
            var dta = "M-SEARCH * HTTP/1.1\r\n" +
                        String.Format("HOST: {0}:{1}", 
                                        this._mIp, this._mPort) +
                        "\r\n" + 
                            "MAN:   \"ssdp:discover\"\r\n" +
                            "MX:    1\r\n" +
                            "ST:    urn:" + 
                            this._filter + 
                        "\r\n\r\n";
            Send(dta);
        }
        
        public void Respond(String ip, Int32 port){
            this.onConsole?.Invoke(String.Format("SOLNOTECSsdp Response {0}:{1}", ip, port));
            var rsp = "HTTP/1.1 200 OK\r\n" + 
                      "CACHE-CONTROL: max-age=3600\r\n" +
                      "ST:        solnotec-license-manager\r\n" +
                      "USN:       solnotec-license-manager\r\n" +
                      "SERVER:    SOLNOTEC License Manager\r\n" +
                      String.Format("LOCATION:  http://{0}:{1}", ip, port) +
                      "\r\n\r\n";
            this.onConsole?.Invoke("Respond: " + rsp);
            Send(rsp);
        }
        public void Notify(String ip, Int32 port, String filter){
            this.onConsole?.Invoke(String.Format("SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));
            // The LOCATION here is a bare host:port, the form LicenseKey splits on ':'.
            var msg = "NOTIFY * HTTP/1.1\r\n" +
                        String.Format("HOST:      {0}:{1}", this._mIp, this._mPort) + "\r\n" +
                        "NT:        " + filter + "\r\n" +
                        "NTS:       ssdp:alive\n\r" +
                        "USN:       solnotec-license-manager\r\n" +
                        "SERVER:    SOLNOTEC License Manager\r\n" +
                        String.Format("LOCATION:  {0}:{1}", ip, port) +
                        "\r\n\r\n";
            this.onConsole?.Invoke(msg ?? "");
            Send(msg);
        }
        
        /// <summary>
        /// Every message goes from the unicast socket to the multicast group. Before Start the
        /// socket is null, and the resulting exception is reported through onException.
        /// </summary>
        public void Send(String message){
            try{
                var sendBytes = Encoding.UTF8.GetBytes(message);
                var mcRemote = new IPEndPoint(IPAddress.Parse(this._mIp), this._mPort);
                
                var n = this._uClient.Send(sendBytes, sendBytes.Length, mcRemote);
                this.onConsole?.Invoke(String.Format("SOLNOTECSsdp Send {0}", n));
            }
            catch(Exception e){
                this.onException?.Invoke("SOLNOTECSsdp Send", e);
            }
        }
        
        /// <summary>
        /// By default only the multicast loop runs. If either port cannot be bound, the catch
        /// reports it and isRunning stays false.
        /// </summary>
        public void Start(Boolean mc = true, Boolean uc = false){
            try{
                this.onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}", mc, uc));
                
                // Reading the flag file here lets a development setting redirect discovery to
                // another filter.
                this.devFlags = new Developing();
                this._filter = this.devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");
                
                this.onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}:{2}", 
                                    this._mIp, this._mPort, this._filter));
                
                this._uClient = new UdpClient(this._uPort);
                // Loopback lets multicast sent by this host also be received on it.
                this._uClient.MulticastLoopback = true;
                
                this._mClient = new UdpClient(this._mPort);
                this._mClient.MulticastLoopback = true;
                this._mClient.JoinMulticastGroup(IPAddress.Parse(this._mIp));
                
                this.isRunning = true;
                if(uc){ UCBegin(); }
                if(mc){ MCBegin(); }
            }
            catch(Exception e){
                this.onException?.Invoke("SOLNOTECSsdp Start", e);
            }
        }
        
        /// <summary>
        /// Clearing isRunning first stops the callbacks from re-arming when the closed sockets end
        /// their pending receives.
        /// </summary>
        public void Stop(){
            this.onConsole?.Invoke("SOLNOTECSsdp Stop");
            this.isRunning = false;
            
            this._timer?.Dispose();
            
            this._uClient?.Close();
            this._uClient?.Dispose();
            
            this._mClient?.Close();
            this._mClient?.Dispose();
        }
        
        public void Dispose(){
            Stop();
        }
    }
    /// <summary>
    /// Carried as the async state of each receive. e starts null and EndReceive fills it with the
    /// sender's endpoint.
    /// </summary>
    public class UdpState{
        public UdpClient u;
        public IPEndPoint e;
    }
}
