/*
 * Connects as a client to a named pipe on the local machine and exchanges newline-delimited text
 * with the server. Start connects, wraps the pipe in a reader and an auto-flushing writer, then
 * launches a background loop that passes each received line to onDataReceived, while
 * broadcastToServer writes lines back. Callers observe progress, errors and data only through the
 * three callbacks. Stop disposes the pipe and its streams.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support {
    public class CPLLCNPClient : IDisposable {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onDataReceived;
        private Thread communicationThread;
        /// <summary>
        /// Set true only after a successful connect; broadcastToServer checks it together with
        /// IsConnected before writing.
        /// </summary>
        public bool isRunning { get; set; } = false;
        private NamedPipeClientStream pipeClient;
        private StreamReader reader;
        private StreamWriter writer;
        public CPLLCNPClient() {
        }
        public void Dispose() {
            onConsole?.Invoke("C# Named Pipe Client Disposing ... ");
            try {
                pipeClient?.Dispose();
                writer?.Dispose();
                reader?.Dispose();
                communicationThread?.Abort();
            } catch (ThreadAbortException) {
            } catch (Exception ex) {
                onException?.Invoke("Error in Dispose", ex);
            }
        }
        public async Task Start() {
            onConsole?.Invoke("Request Start");
            try {
                pipeClient = new NamedPipeClientStream(".", "NamedPipeTest", PipeDirection.InOut, PipeOptions.Asynchronous);
                // Waits up to 30 seconds; a timeout or IO failure is caught below and ignored,
                // leaving isRunning false with no callback.
                await pipeClient.ConnectAsync(30000);// 30000 milliseconds
                onConsole?.Invoke("Client connected to server.");
                reader = new StreamReader(pipeClient);
                // AutoFlush sends each written line to the server at once instead of holding it in
                // the writer's buffer.
                writer = new StreamWriter(pipeClient) { AutoFlush = true };
                // The read loop is started without awaiting it, so Start returns as soon as the
                // client is connected.
                Task.Run(communication);
                isRunning = true;
            } catch (IOException) {
                // ignore
            } catch (TimeoutException) {
                // ignore
            } catch (Exception ex) {
                onException?.Invoke("Error in Request Start", ex);
            }
        }
        public void Stop() {
            // Cleared before disposing so broadcastToServer stops writing.
            isRunning = false;
            Dispose();
        }
        private async Task StartCommunication() {
            try {
                while (pipeClient.IsConnected) {
                    onConsole?.Invoke($"Requesting to read next line from server ... isConnected: {pipeClient.IsConnected}");
                    try {
                        // A null result means end of stream; it is skipped and the loop re-checks
                        // IsConnected.
                        var receivedMessage = await reader.ReadLineAsync();
                        if (receivedMessage != null) {
                            onConsole?.Invoke($"^^^Received from server: {receivedMessage}$");
                            onDataReceived?.Invoke(receivedMessage);
                        }
                    } catch (OperationCanceledException) {
                        // ignore
                        break;
                    } catch (Exception ex) {
                        // Any read error is reported and ends the loop, and nothing restarts it.
                        onException?.Invoke($"Error in StartCommunication", ex);
                        break;
                    }
                }
            } catch (Exception ex) {
                onException?.Invoke("Error in StartCommunication", ex);
            }
        }
        public async Task broadcastToServer(string message) {
            onConsole?.Invoke($"broadcastToServer sending to server: {message}, connected? {pipeClient.IsConnected}");
            try {
                if (pipeClient.IsConnected && isRunning) {
                    await writer.WriteLineAsync(message);
                }
            } catch (Exception ex) {
                onException?.Invoke("Error in broadcastToServer", ex);
            }
        }
        private async Task communication() {
            try {
                await StartCommunication();
            } catch (Exception ex) {
                onException?.Invoke("Error in communication", ex);
            }
        }
    }
}
