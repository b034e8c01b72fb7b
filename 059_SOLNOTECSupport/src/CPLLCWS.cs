using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A websocket client on the framework's ClientWebSocket: Link sets the address, Open connects and starts a reader
    /// that raises onMessageReceived for each text message, Send writes one text message. onClosed is raised when the
    /// far end closes or the connection fails; a Close(false) or Dispose asked for here raises nothing.
    /// </summary>
    public class CPLLCWS : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onOpened;
        public Action<string> onMessageReceived;
        public Action onClosed;
        /// <summary>Raised with the reason when an open connection fails (the reader's error).</summary>
        public Action<string> onError;

        private readonly object _sendLock = new object();
        private ClientWebSocket _socket;
        private Uri _uri;
        private bool _closing;

        public void Link(string url)
        {
            _uri = new Uri(url);
        }

        /// <summary>
        /// Connects, raises onOpened, then reads on a thread of its own; throws when the connection can't be made.
        /// </summary>
        public void Open()
        {
            onConsole?.Invoke($"CPLLCWS Open {_uri}");
            _closing = false;
            _socket = new ClientWebSocket();
            _socket.ConnectAsync(_uri, CancellationToken.None).GetAwaiter().GetResult();
            onOpened?.Invoke();
            new Thread(receive) { IsBackground = true }.Start(_socket);
        }

        public void Send(string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            lock (_sendLock)
                _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Close(bool notify)
        {
            _closing = true;
            try
            {
                if (_socket != null && _socket.State == WebSocketState.Open)
                    _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCWS Close", e);
            }
            if (notify) onClosed?.Invoke();
        }

        private void receive(object state)
        {
            var socket = (ClientWebSocket)state;
            var buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                            message.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        if (result.MessageType != WebSocketMessageType.Text) continue;
                        try { onMessageReceived?.Invoke(Encoding.UTF8.GetString(message.ToArray())); }
                        catch (Exception e) { onException?.Invoke("CPLLCWS onMessageReceived", e); }
                    }
                }
            }
            catch (Exception e)
            {
                if (!_closing) { onError?.Invoke(e.Message); onException?.Invoke("CPLLCWS receive", e); }
            }
            if (!_closing && socket == _socket) onClosed?.Invoke();
        }

        public void Dispose()
        {
            _closing = true;
            Close(false);
            _socket?.Dispose();
        }
    }
}
