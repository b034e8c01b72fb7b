/*
 * Provides shared helpers: a fixed data directory path with a routine that creates it, a loader
 * for per-assembly JSON key/value settings, a timer wrapper that counts in seconds by default, and
 * a UDP wrapper that receives on a dedicated thread. The UDP wrapper's thread hands each datagram
 * to its callbacks as bytes and as ASCII text, while sends go out through separate sockets.
 * Callers set callback fields after construction; for the UDP wrapper they call Start before
 * expecting data and Stop or Dispose to end the thread.
 */
using Crestron.SimplSharp;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{

    public class SOLNOTECFile
    {

        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        const string getTPDirectory = @"/user/Data/ThirdParty/";

        /// <summary>
        /// Creates the parent directory before the nested one, so both levels exist after a call on
        /// a fresh system.
        /// </summary>
        public static void checkDirectory()
        {
            DirectoryInfo tps = new DirectoryInfo(getSOLNOTECDirectory);
            if (tps.Exists == false)
            {
                DirectoryInfo tp = new DirectoryInfo(getTPDirectory);
                if (tp.Exists == false)
                {
                    tp.Create();
                }
                if (tps.Exists == false)
                {
                    tps.Create();
                }
            }
        }
    }


    public class FillIns
    {

        private List<FillInEntry> _values { get; set; } = new List<FillInEntry>();

        /// <summary>
        /// The file name is the directory, the assembly's simple name, '-' plus paired when given,
        /// and '.fillins'; e.g. 'MyModule' with paired 'A' gives 'MyModule-A.fillins'. A missing
        /// file leaves the list empty, and read or parse errors are logged to the Crestron error
        /// log and also leave it empty.
        /// </summary>
        public FillIns(Assembly sender, string paired = "")
        {
            try
            {
                string name = sender.FullName.Split(',')[0];
                string filename = SOLNOTECFile.getSOLNOTECDirectory + name + (String.IsNullOrEmpty(paired) ? @"" : @"-" + paired) + @".fillins";
                FileInfo tpf = new FileInfo(filename);
                if (tpf.Exists)
                {
                    // Unpack The JSON File
                    string json = System.IO.File.ReadAllText(filename);
                    // JSON 'null' deserializes to null, which is replaced by an empty list so
                    // getParameter never sees null.
                    _values = (List<FillInEntry>)JsonConvert.DeserializeObject(json, typeof(List<FillInEntry>)) ?? new List<FillInEntry>();
                }
            }
            catch (Exception e)
            {
                ErrorLog.Exception("SOLNOTEC Fillins", e);
            }
        }

        /// <summary>
        /// The first exact, case-sensitive key match wins; otherwise useInstead is returned.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            FillInEntry fillinEntry = _values.Find(x => x.key == key);
            if (fillinEntry != null)
            {
                return fillinEntry.value;
            }
            return useInstead;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }


    /// <summary>
    /// Wraps System.Timers.Timer. The interval is seconds times 1000 unless ms is true, e.g. 30
    /// gives 30000 ms and 30 with ms gives 30 ms. The timer starts at once, fires once when
    /// autoReset is false, and raises Elapsed on a thread-pool thread.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        private System.Timers.Timer _timer { get; set; }
        public Action onTimedout;
        public delegate void onElapsed();

        /// <summary>
        /// Callback form, where the handler is fixed at construction instead of read from
        /// onTimedout.
        /// </summary>
        public SOLNOTECTimer(onElapsed callback, int seconds, bool autoReset = false, bool ms = false)
        {
            _timer = ms ? new System.Timers.Timer(seconds) : new System.Timers.Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (s, a) => callback?.Invoke();
            _timer.Start();
        }

        public SOLNOTECTimer(int seconds, bool autoReset = false, bool ms = false)
        {
            _timer = ms ? new System.Timers.Timer(seconds) : new System.Timers.Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            // onTimedout is read when the timer fires, so a handler assigned after construction,
            // as in an object initializer, is used.
            _timer.Elapsed += (s, a) => onTimedout?.Invoke();
            _timer.Start();
        }

        public void Dispose()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }

    /// <summary>
    /// UDP endpoint wrapper. The configured ip and port form the default send target, and Start
    /// binds a client to the same port on all interfaces for receiving.
    /// </summary>
    public class SOLNOTECUdp : IDisposable
    {

        private string _ip { get; set; }
        private int _port { get; set; }
        private bool _multicast { get; set; }
        private bool _loopback { get; set; }
        private bool _broadcast { get; set; }
        private UdpClient _client { get; set; }
        private Thread _thread { get; set; }
        private IPEndPoint _receiveEP { get; set; }
        private IPEndPoint _sendEP { get; set; }
        public Action<string> onConsole;
        public Action<IPEndPoint, string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true)
        {
            _ip = ip;
            _port = port;
            _multicast = multicast;
            _loopback = loopback;
            _broadcast = broadcast;
            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            // IPAddress.Parse throws here for text that is not an IP address, so construction
            // fails before Start.
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        /// <summary>
        /// Creates the listening client, optionally joins ip as a multicast group with a
        /// time-to-live of 10, then starts the receive thread. Errors are reported and leave no
        /// thread running.
        /// </summary>
        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format($"SOLNOTECUdp Start {_ip}:{_port}"));
                _client = new UdpClient(_port) 
                { 
                    DontFragment = true,
                    MulticastLoopback = _loopback,
                    EnableBroadcast = _broadcast
                };
                if (_multicast)
                {
                    onConsole?.Invoke("SOLNOTECUdp Joined Multicast");
                    _client.JoinMulticastGroup(IPAddress.Parse(_ip), 10);
                };
                _thread = new Thread(onDataReceived);
                _thread.Start();
            }
            catch(Exception e)
            {
                onException?.Invoke("Network Listener Start", e);
            }
        }

        /// <summary>
        /// Aborts the receive thread before disposing the client.
        /// </summary>
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECUdp Stop");
            _thread?.Abort();
            _client?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Blocks on each receive, then delivers the datagram first as bytes and then as ASCII
        /// text, each with the sender's endpoint. An exception other than a thread abort is
        /// reported, and the outer loop starts receiving again.
        /// </summary>
        void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
            while (true)
            {
                try
                {
                    while(true)
                    {
                        var result = _client.ReceiveAsync().Result;
                        onConsole?.Invoke(string.Format($"SOLNOTECUdp onDataReceived {result.Buffer.Length}")); // Buffer is bytes
                        onDataBytes?.Invoke(result.RemoteEndPoint, result.Buffer);
                        // ASCII decoding maps bytes above 127 to '?', whereas the send methods
                        // encode with UTF-8.
                        string s = System.Text.Encoding.ASCII.GetString(result.Buffer);
                        onDataString?.Invoke(result.RemoteEndPoint, s);
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECUdp onDataReceived", e);
                }
            }
        }

        /// <summary>
        /// The default-target overloads send to the ip and port given at construction.
        /// </summary>
        public void Send(string data)
        {
            Send(data, _sendEP);
        }

        public void Send(string data, IPEndPoint ep)
        {
            onConsole?.Invoke("SOLNOTECUdp Send String " + data);
            try
            {
                Byte[] bytes = Encoding.UTF8.GetBytes(data);
                Send(bytes, ep);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }

        public void Send(byte[] data)
        {
            Send(data, _sendEP);
        }

        /// <summary>
        /// Each send opens a new socket and closes it afterwards, so datagrams leave from an
        /// ephemeral local port rather than the listening client's port. Errors are reported, not
        /// thrown.
        /// </summary>
        public void Send(byte[] data, IPEndPoint ep)
        {
            onConsole?.Invoke(string.Format($"SOLNOTECUdp Send Bytes {data.Length}"));
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.SendTo(data, ep);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }

        public void SendAsync(string data)
        {
            onConsole?.Invoke("SOLNOTECUdp Send String " + data);
            try
            {
                Byte[] bytes = Encoding.UTF8.GetBytes(data);
                SendAsync(bytes);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }

        /// <summary>
        /// Sends through the listening client, so the source port is the bound port. The returned
        /// task is not awaited, so failures after the send starts are not reported here; a call
        /// before Start throws into the catch.
        /// </summary>
        public void SendAsync(byte[] data)
        {
            onConsole?.Invoke(string.Format($"SOLNOTECUdp Send Bytes {data.Length}"));
            try
            {
                _client.SendAsync(data, data.Length, _sendEP);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }
    }
}
