/*
 * Sends text messages as UDP datagrams to the local broadcast address, on one port fixed at
 * construction. Messages are ASCII-encoded, so characters outside ASCII become '?'. Send catches
 * every exception and reports only through the optional onConsole and onException callbacks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// UDP broadcast support class.
    /// </summary>
    public class SOLNOTECBroadcast : IDisposable
    {
        #region Variables

        private int _intPport;
        private UdpClient _udpSender;

        #endregion

        #region Constructor

        public SOLNOTECBroadcast(int port)
        {
            _intBport = port;

            // EnableBroadcast must be set, or sending to the broadcast address fails with a socket
            // error.
            _upcUdpSend = new UdpClient()
            {
                EnableBroadcast = true
            };
        }

        #endregion

        #region Properties

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        private int _intBport
        {
            get
            {
                return _intPport;
            }

            set
            {
                _intPport = value;
            }
        }

        private UdpClient _upcUdpSend
        {
            get
            {
                return _udpSender;
            }

            set
            {
                _udpSender = value;
            }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            onConsole?.Invoke(HardCodedStrings.Get(1787275781));

            _upcUdpSend?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke(string.Format(HardCodedStrings.Get(1787275898), _intBport, message));

                byte[] rmsgBytes = Encoding.ASCII.GetBytes(message);
                // IPAddress.Broadcast is 255.255.255.255. After Dispose, this call throws and the
                // exception goes to the catch block below.
                _upcUdpSend.Send(rmsgBytes, rmsgBytes.Length, new IPEndPoint(IPAddress.Broadcast, _intBport));

                onConsole?.Invoke(string.Format(HardCodedStrings.Get(1787275846), _intBport));

            }
            catch (Exception e)
            {
                onException?.Invoke(HardCodedStrings.Get(1787275926), e);

            }
        }

        #endregion
    }
}
