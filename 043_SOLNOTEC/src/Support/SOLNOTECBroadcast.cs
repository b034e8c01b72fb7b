/*
 * Sends text messages as UDP broadcasts to one port. The constructor creates a broadcast-enabled
 * UdpClient that Send reuses for every message until Dispose releases it. Progress goes to
 * onConsole and failures to onException. Both are optional public delegates, invoked only when
 * set, so a failure with no onException handler goes unreported.
 */
using Crestron.DeviceDrivers.SDK;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Net;
using System.Net.Sockets;


namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;
        private int _port;

        public SOLNOTECBroadcast(int port)
        {
            _port = port;
            _udpClient = new UdpClient()
            {
                EnableBroadcast = true
            };
        }


        int port { get => _port; set => _port = value; }
        private UdpClient _udpClient;

        UdpClient udpClient { get => _udpClient; set => _udpClient = value; }

        public void Dispose()
        {
            onConsole?.Invoke("Disposed");
            udpClient?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke($"Preparing broadcast {port} {message}");
                byte[] sendbuf = Encoding.ASCII.GetBytes(message);
                udpClient.Send(sendbuf, sendbuf.Length, new IPEndPoint(IPAddress.Broadcast, port));
                onConsole?.Invoke($"broadcast process is complete (EnergenieEP.Broadcast.olPC {port})");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECBroadcast.Send.olPC", e);
            }
        }

    }
}
