using System;
using Newtonsoft.Json;
using Crestron.SimplSharp;
using System.Threading;
using System.Collections.Generic;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.YeeLightPro
{
    /// <summary>
    /// Gateway driver: links over TCP, requests the node list, builds a light device for each
    /// supported node and forwards status notices to those devices.
    /// </summary>
    public class CPLLCYLPro : SOLNOTEC.BaseClass.SOLNOTECBaseActions
    {
        #region Private Variables
        private string _ipAddress;
        private bool _testing = false;

        /// <summary>
        /// Running counter for request ids; it is incremented before each use, so the first id sent
        /// is 1.
        /// </summary>
        private long _Request = 0;

        private SOLNOTECTcp tcpClient = new SOLNOTECTcp { autoReconnect = true };
        private PCQueue<string> receiveHandler = new PCQueue<string>("receiveHandler", ThreadPriority.Normal);
        private PCQueue<string> sendHandler = new PCQueue<string>("sendHandler", ThreadPriority.Normal);
        /// <summary>
        /// Two participants: Link waits here until onBrowse has added every device, so Link returns
        /// only after discovery has finished, or gives up after 10 seconds.
        /// </summary>
        private Barrier syncAdd = new Barrier(2);
        private List<IYLPro> _devices = new List<IYLPro>();
        #endregion

        #region Properties
        public List<IYLPro> Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }
        public long Request
        {
            get { return _Request; }
            set { _Request = value; }
        }
        #endregion

        #region Constructor
        public CPLLCYLPro() : base() { }
        #endregion

        #region Connection Methods
        /// <summary>
        /// Returns false if the TCP link fails, no browse reply is handled within 10 seconds, or
        /// something throws. Every call adds the handlers again, so calling it twice delivers each
        /// event twice.
        /// </summary>
        public bool Link(string ipAddress, bool testing = false)
        {
            try
            {
                this.onConsole?.Invoke("LINK->Device: " + ipAddress + " | Testing: " + testing);
                this._ipAddress = ipAddress;
                this._testing = testing;

                /* TCP EVENTS */
                this.tcpClient.onException += this.onException;
                this.tcpClient.onInvalidAddress += this.TcpClientOnInvalidAddress;

                // The gateway listens on the fixed port 65443; an address "host:port" names another.
                int colon = this._ipAddress.LastIndexOf(':');
                if (!this.tcpClient.Link(colon < 0 ? this._ipAddress : this._ipAddress.Substring(0, colon), colon < 0 ? 65443 : int.Parse(this._ipAddress.Substring(colon + 1))))
                    return false;

                /* TCP RX */
                this.tcpClient.onRxTrim += this.TcpClientOnRxTrim;

                /* QUEUE EVENTS*/
                this.receiveHandler.onDequeued += this.ReceiveHandlerOnDequeued;
                this.sendHandler.onDequeued += this.SendHandlerOnDequeued;

                /* REQUEST BROWSE*/
                YLPRequest browse = new YLPRequest();
                browse.id = ++Request;
                browse.method = "browse";
                this.sendTx(browse);
                // Blocks until the browse reply has been processed, or 10 seconds without one.
                if (!this.syncAdd.SignalAndWait(10000)) return false;

                return true;
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("LINK DEVICE ERROR", ex);
            }
            return false;
        }
        private void TcpClientOnInvalidAddress(System.Exception ex) { this.onInvalidIP?.Invoke(); }
        #endregion
        #region Transmit
        private void SendAppend(string tx) { this.sendHandler.Enqueue(tx); }
        public void sendTx(object command)
        {
            // Serialize the command into a JSON string
            string tx = JsonConvert.SerializeObject(command);

            // Enqueue the command into the sendHandler
            SendAppend(tx);
        }
        private void SendHandlerOnDequeued(string tx)
        {
            this.onConsole?.Invoke("TX->Device: " + tx);
            // Each JSON command goes out as its own line ending in CR LF.
            try { this.tcpClient.TxAppend(tx, "\r\n"); }
            catch (Exception ex) { this.onException?.Invoke("TCP CLIENT TRANSMIT ERROR", ex); }
        }
        #endregion
        #region Receive
        private string lastRX = string.Empty;
        private void ReceiveHandlerOnDequeued(string rx)
        {
            try
            {
                this.onConsole?.Invoke("RX->Device: " + rx + "\r\n");
                // A message identical to the one just before it is dropped, so a repeated notice
                // with the same values reaches no device.
                if (rx == lastRX) return;
                lastRX = rx;
                YLPResponse response = JsonConvert.DeserializeObject<YLPResponse>(rx);
                // Only messages without a result field are dispatched by method; replies that
                // carry a result are logged and go no further.
                if (response.result == null)
                {
                    switch (response.method)
                    {
                        case "browse":
                            this.onBrowse(response);
                            break;
                        case "notice":
                            this.onNotice(response);
                            break;
                        case "capture":
                            this.onCapture(response);
                            break;
                        default: break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("Parsing Error", ex);
            }
        }
        private void onBrowse(YLPResponse response)
        {
            this.onConsole?.Invoke("RESPONSE->Device: Browse");
            // Only nodes with nt 2 and type 1 to 4 become lights. Other known node kinds are
            // skipped with continue.
            foreach (var device in response.nodes)
            {
                IYLPro newdevice = null;

                switch (device.nt)
                {
                    case 2:
                        switch (device.type)
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                                newdevice = new YLPLight(this);
                                break;
                            case 6:
                            case 7:
                            case 10:
                            case 13:
                            case 14:
                            case 15:
                            case 128:
                            case 129:
                            case 130:
                            case 132:
                                continue;
                            default: break;
                        }
                        break;
                    case 1:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        continue;

                }

                // Unknown nt or type values leave newdevice null: that node is passed over.
                if (newdevice == null)
                    continue;
                newdevice.initializeDevice(device);

                this.onConsole?.Invoke(newdevice?.Name ?? string.Empty);
                Devices.Add(newdevice);
                this.onAdd?.Invoke((SOLNOTECBaseDevice)newdevice);
            }
            this.onEnd?.Invoke();
            // Releases the Link call waiting at the barrier. This runs on the receive queue
            // thread, so no other message is handled until Link has also reached the barrier (or
            // for 10 seconds, once Link has given up).
            this.syncAdd.SignalAndWait(10000);
            this.onConsole?.Invoke($"End Instanciate: {Devices.Count}");
        }
        private void onNotice(YLPResponse response)
        {
            this.onConsole?.Invoke($"RESPONSE->Device: Update");
            foreach (var device in response.nodes)
            {
                // Notices are matched by key; nodes that were never added during browse are
                // skipped.
                IYLPro aDevice = Devices.Find(input => input != null && input.Key.Equals(device.key));
                if (aDevice == null) continue;
                aDevice.updateDevice(device);
                this.onUpdate?.Invoke((SOLNOTECBaseDevice)aDevice);
            }
        }
        private void onCapture(YLPResponse response)
        {
        }
        #endregion

        #region Event Handler
        private void TcpClientOnRxTrim(string rx)
        {
            // Frames split on CR; the LF left at the start of the next piece stays in place, and
            // empty pieces are dropped.
            string[] messageSplit = rx.Split('\r');
            foreach (string message in messageSplit)
                if (!string.IsNullOrEmpty(message))
                    this.receiveHandler.Enqueue(message);
        }
        #endregion
    }
}
