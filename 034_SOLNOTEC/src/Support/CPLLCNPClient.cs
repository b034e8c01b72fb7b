/*
 * Connects to the named pipe "serverpipe" on the local machine and exchanges newline-terminated
 * text lines with the server. Start connects, wraps the stream in a reader and writer, launches a
 * background read loop and only then sets isRunning. The read loop passes each received line to
 * onDataReceived until the pipe closes or a read fails; it never reconnects. broadcastToServer
 * depends on Start having created the stream, and Stop clears the flag before disposing.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    public class CPLLCNPClient : IDisposable
    {

        /// <summary>
        /// Every call site uses ?.Invoke, so leaving a callback null simply skips it.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Called once per complete line, without its terminator, on the background read task.
        /// </summary>
        public Action<string> onDataReceived;
        Thread connectThread;
        private bool _running = false;
        private NamedPipeClientStream clientStream;
        private StreamReader streamReader;
        private StreamWriter streamWriter;
        public CPLLCNPClient()
        {
            
        }
        public bool isRunning { get => _running; set => _running = value; }

        public void Dispose()
        {
            onConsole?.Invoke("[CPLLCNPClient] Disposing");
            try
            {
            clientStream?.Dispose();
            streamWriter?.Dispose();
            streamReader?.Dispose(); 
            connectThread?.Abort();
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                onException?.Invoke("[CPLLCNPClient] Dispose", ex);
            }
        }

        public async Task Start()
        {

            onConsole?.Invoke("[CPLLCNPClient] Start");
            try
            {

                // "." is the local machine; the pipe name must match the server's. The
                // Asynchronous option lets ConnectAsync and ReadLineAsync await without holding a
                // thread.
                clientStream = new NamedPipeClientStream(".", "serverpipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                // Waits up to 30000 ms; a timeout is swallowed below, so no callback fires and
                // isRunning stays false.
                await clientStream.ConnectAsync(30000);


                onConsole?.Invoke($"[CPLLCNPClient] Connected");
                streamReader = new StreamReader(clientStream);
                // AutoFlush pushes each written line to the pipe at once, so the server's ReadLine
                // sees it without an explicit flush.
                streamWriter = new StreamWriter(clientStream) { AutoFlush = true };

                // Not awaited: Start returns without waiting for any message.
                _ = Task.Run(receiveThread);

                isRunning = true;

               
            }
            catch (IOException) { }
            catch (TimeoutException) {  }
            catch (Exception ex)
            {
                onException?.Invoke($"CPLLCNPClient Start", ex);
            }
        }

        public void Stop()
        {
            // Cleared first so broadcastToServer stops writing before the streams are disposed.
            isRunning = false;
            Dispose();
           
        }





        private async Task receiveThread()
        {
            onConsole?.Invoke("[CPLLCNPClient] Listen for messages");
            try
            {
                string response;

                // Checked only between reads; a pending read ends on null when the server closes,
                // or with an exception on disposal.
                while (clientStream.IsConnected)
                {
                    try
                    {
                        response = await streamReader.ReadLineAsync();
                        // Null means the server closed its end, and the loop ends quietly.
                        if(response is null)
                        {
                            break;
                        }
                        onConsole?.Invoke($"[CPLLCNPCLIENT] Received: {response}");
                        onDataReceived?.Invoke(response);
                    }
                    catch(OperationCanceledException)
                    {
                        break;
                    }
                    catch(Exception ex)
                    {
                        // Any other read failure is reported once and ends the loop.
                        onException?.Invoke($"[CPLLCNPCLIENT]",ex);
                        break;
                    }
                }

            }catch (Exception ex)
            {
                onException?.Invoke($"[CPLLCNPCLIENT]", ex);
            }
        }

        public async Task broadcastToServer(string message)
        {
            onConsole?.Invoke(string.Format("[CPLLCNPClient] Sending message: {0} Working: {1}",message,clientStream.IsConnected));
            try
            {
                // When not connected or not running, the message is dropped without error.
                if (clientStream.IsConnected && isRunning)
                {
                    await streamWriter.WriteLineAsync(message);
                }
            }
            catch(Exception ex)
            {
                onException?.Invoke("[CPLLCNPClient] Broadcast a message",ex);
            }
        }



    }
}
