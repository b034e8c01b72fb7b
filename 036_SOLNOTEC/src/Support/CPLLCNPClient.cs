/*
 * Connects to the local named pipe SOLNOTECLicense and exchanges newline-terminated text lines
 * with the server. Start waits up to 30 seconds for the connection, then launches a background
 * loop that raises onDataReceived for each line until the pipe closes or a read fails.
 * broadcastToServer writes one line, and only once Start has succeeded and while the pipe is still
 * connected. Dispose releases the pipe, reader and writer.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{

    public class CPLLCNPClient : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onDataReceived;
        private Thread _thread { get; set; }
        public bool isRunning { get; set; }
        private NamedPipeClientStream _client { get; set; }
        private StreamReader _reader { get; set; }
        private StreamWriter _writer { get; set; }

        public CPLLCNPClient()
        {
        }

        public void Dispose()
        {
            onConsole?.Invoke("CPLLCNPClient Dispose");
            try
            {
                _client?.Dispose();
                _writer?.Dispose();
                _reader?.Dispose();
                _thread?.Abort();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCNPServer Dispose", e);
            }
        }

        public async Task Start()
        {
            onConsole?.Invoke("CPLLCNPClient Start");
            try
            {
                _client = new NamedPipeClientStream(".", "SOLNOTECLicense", PipeDirection.InOut, PipeOptions.Asynchronous);
                // A timeout or IO failure is swallowed below and leaves isRunning false, so every
                // later broadcastToServer call returns without writing.
                await _client.ConnectAsync(30000);
                onConsole?.Invoke("CPLLCNPClient Connected");
                _reader = new StreamReader(_client);
                _writer = new StreamWriter(_client) { AutoFlush = true };
                // The read loop runs on the thread pool without being awaited, so Start completes
                // as soon as the connection exists.
                _ = Task.Run(async () => await receiveFromServer());

                // Set only after the reader and writer exist, because broadcastToServer checks
                // this flag before it uses _writer.
                isRunning = true;
            }
            catch (IOException)
            {
            }
            catch (TimeoutException)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCNPClient Link", e);
            }
        }

        public void Stop()
        {
            isRunning = false;
            Dispose();
        }

        private async Task receiveFromServer()
        {
            onConsole?.Invoke("CPLLCNPClient receiveFromServer");
            while (_client.IsConnected)
            {
                try
                {
                    string message = await _reader.ReadLineAsync();
                    // A null line means the server closed its end of the pipe.
                    if (message == null)
                        break;
                    onConsole?.Invoke("CPLLCNPClient receiveFromServer [" + message + "]");
                    onDataReceived?.Invoke(message);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    // Any other read failure is reported once and ends the loop for good;
                    // receiving does not resume without another Start.
                    onException?.Invoke("CPLLCNPClient receiveFromServer", e);
                    break;
                }
            }
        }

        public async Task broadcastToServer(string message)
        {
            onConsole?.Invoke($"CPLLCNPClient broadcastToServer [{message} {_client.IsConnected}]");
            try
            {
                // Writes nothing, without error, while the pipe is disconnected or Start has not
                // finished.
                if (!_client.IsConnected || !isRunning) return;
                await _writer.WriteLineAsync(message);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCNPClient broadcastToServer", e);
            }
        }
    }
}
