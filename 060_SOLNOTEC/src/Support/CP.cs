/*
 * Small helpers shared by the drivers. They create the SOLNOTEC data folder, run a
 * producer-consumer queue that hands items to a callback on one background thread, time intervals
 * in seconds, and run a UDP endpoint. The endpoint listens on a port on its own thread and sends
 * datagrams to a fixed address. Worker-thread failures go to optional onException callbacks
 * instead of escaping the thread.
 */
using System;
using System.IO;
using System.Linq;

namespace SOLNOTEC.Support
{
        public class SOLNOTECFile
        {
                public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
                private const string getTPDirectory = @"/user/Data/ThirdParty/";
                
                /// <summary>
                /// Creates the third-party parent folder if needed, then the SOLNOTEC folder under
                /// it. Returns at once when that folder already exists.
                /// </summary>
                public static void checkDirectory()
                {
                        var dir = new DirectoryInfo(getSOLNOTECDirectory);
                        if (dir.Exists) return;

                        var pdir = new DirectoryInfo(getTPDirectory);
                        if (!pdir.Exists) pdir.Create();

                        if (!dir.Exists) dir.Create();
                }
        }

        /// <summary>
        /// One background thread, started by the constructor, takes items in the order they were
        /// added, so onDequeued sees one item at a time. onDequeued must be assigned before items
        /// arrive, or they are taken and dropped.
        /// </summary>
        public class PCQueue<T>
        {
                private readonly System.Collections.Concurrent.BlockingCollection<T> _queue = new System.Collections.Concurrent.BlockingCollection<T>();

                private System.Threading.Thread _thread { get; set; }
                private string _name { get; set; }

                public Action<T> onDequeued;
                public Action<string> onConsole;
                public Action<string, Exception> onException;

                public PCQueue(string name)
                {
                        _name = name;
                        _thread = new System.Threading.Thread(new System.Threading.ThreadStart(handleDequeue));
                        _thread.IsBackground = true;
                        _thread.Start();
                }

                public void Stop()
                {
                        // Stop and Dispose both abort the thread and swallow any failure. Items
                        // still queued are not processed.
                        try { _thread?.Abort(); }
                        catch (Exception) { }
                }

                public void Enqueue(T item)
                {
                        onConsole?.Invoke(string.Format("PCqueue {0} item added {1}", _name, item));
                        _queue.Add(item);
                }

                private void handleDequeue()
                {
                        onConsole?.Invoke("Dequeue spun up");
                        for (; ; )
                        {
                                // Take blocks until an item is added. An exception from onDequeued
                                // is reported, and the loop goes on with the next item.
                                try { onDequeued?.Invoke(_queue.Take()); }
                                catch (System.Threading.ThreadAbortException) { }
                                catch (Exception ex) { onException?.Invoke("PCQueue " + _name + " handleDequeue", ex); }
                        }
                }

                public void Dispose()
                {
                        try { _thread.Abort(); }
                        catch (Exception) { }
                }
        }

        /// <summary>
        /// Wraps System.Timers.Timer with the interval in seconds, so 2.5 becomes 2500 ms. Elapsed
        /// runs on a thread-pool thread and, without autoReset, fires once.
        /// </summary>
        public class SOLNOTECTimer: IDisposable
        {
                public delegate void onElapsed();
                public Action onTimedout;

                private System.Timers.Timer _timer { get; set; }

                /// <summary>
                /// Calls the given callback. The other constructor raises onTimedout instead, which
                /// must be assigned before the interval passes.
                /// </summary>
                public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false)
                {
                        _timer = new System.Timers.Timer(seconds * 1000);
                        _timer.Enabled = true;
                        _timer.AutoReset = autoReset;
                        _timer.Elapsed += (s, a) => { callback?.Invoke(); };
                        _timer.Start();
                }

                public SOLNOTECTimer(double seconds, bool autoReset = false)
                {
                        _timer = new System.Timers.Timer(seconds * 1000);
                        _timer.Enabled = true;
                        _timer.AutoReset = autoReset;
                        _timer.Elapsed += (s, a) => { onTimedout?.Invoke(); };
                        _timer.Start();
                }

                public void Dispose()
                {
                        _timer?.Stop();
                        _timer?.Dispose();
                }
        }

        /// <summary>
        /// Receives on the given port from any address and sends to ip on that same port. With
        /// multicast the client joins ip as a group, so ip must then be a multicast address.
        /// </summary>
        public class SOLNOTECUdp: IDisposable
        {
                public Action<string> onConsole;
                public Action<string> onDataString;
                public Action<byte[]> onDataBytes;
                public Action<string,Exception> onException;

                private string _ip { get; set; }
                private int _port { get; set; }
                private bool _multicast { get; set; }
                private System.Net.Sockets.UdpClient _client { get; set; }
                private System.Threading.Thread _thread { get; set; }
                private System.Net.IPEndPoint _receiveEP { get; set; }
                private System.Net.IPEndPoint _sendEP { get; set; }

                public SOLNOTECUdp(string ip, int port, bool multicast = false)
                {
                        _ip = ip;
                        _port = port;
                        _multicast = multicast;
                        _receiveEP = new System.Net.IPEndPoint(System.Net.IPAddress.Any, _port);
                        // IPAddress.Parse throws here, in the constructor, for text that is not an
                        // IP address.
                        _sendEP = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(_ip), _port);
                }

                public void Start()
                {
                        try
                        {
                                onConsole?.Invoke(string.Format("SOLNOTECUdp Start {0}:{1}", _ip, _port));
                                // The port is bound here. A bind failure is reported through
                                // onException, and no listener thread starts.
                                _client = new System.Net.Sockets.UdpClient(_port) { DontFragment = true, MulticastLoopback = false };
                                if (_multicast) _client.JoinMulticastGroup(System.Net.IPAddress.Parse(_ip));
                                _thread = new System.Threading.Thread(new System.Threading.ThreadStart(onDataReceived));
                                _thread.IsBackground = true;
                                _thread.Start();
                        }
                        catch (Exception e) { onException?.Invoke("Network Listener Start", e); }
                }

                public void Stop()
                {
                        onConsole?.Invoke("SOLNOTECUdp Stop");
                        _thread?.Abort();
                        _client?.Dispose();
                }

                public void Dispose() { Stop(); }

                private void onDataReceived()
                {
                        onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
                        var _receiveEP = new System.Net.IPEndPoint(System.Net.IPAddress.Any, _port);
                        // Each datagram is passed first as bytes and then as ASCII text. An
                        // exception leaves the inner loop, is reported, and the outer loop resumes
                        // receiving.
                        for (; ; )
                        {
                                try
                                {
                                        for (; ; )
                                        {
                                                var receivedData = _client.Receive(ref _receiveEP);
                                                onConsole?.Invoke(string.Format("SOLNOTECUdp onDataReceived {0}", receivedData.Length));
                                                onDataBytes?.Invoke(receivedData);
                                                var receivedString = System.Text.Encoding.ASCII.GetString(receivedData);
                                                onDataString?.Invoke(receivedString);
                                        }
                                }
                                catch (System.Threading.ThreadAbortException) { }
                                catch (Exception e) { onException?.Invoke("SOLNOTECUdp onDataReceived", e); }
                        }
                }

                public void Send(string data)
                {
                        onConsole?.Invoke("SOLNOTECUdp Send String " + data);
                        try
                        {
                                // Outgoing text is encoded as UTF-8, while received data is
                                // decoded as ASCII.
                                Send(System.Text.Encoding.UTF8.GetBytes(data));
                        }
                        catch (Exception e) { onException?.Invoke("SOLNOTECUdp Send String", e); }
                }

                public void Send(byte[] data)
                {
                        onConsole?.Invoke(string.Format("SOLNOTECUdp Send Bytes {0}",data.Length));
                        try
                        {
                                // Each send uses a new socket rather than the listening client,
                                // and that socket is disposed after one datagram.
                                var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                                var sent = socket.SendTo(data, _sendEP);
                                socket.Dispose();
                        }
                        catch (Exception e) { onException?.Invoke("SOLNOTECUdp Send Bytes ", e); }
                }
        }
}
