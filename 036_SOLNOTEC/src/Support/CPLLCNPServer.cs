/*
 * Serves the named pipe SOLNOTECLicense to any number of local clients. Start launches an accept
 * loop that creates a new pipe instance for each connection, stores it under an increasing id and
 * starts a reader that raises onDataReceived for each received line. broadcastMessage writes a
 * line to every stored pipe that is still connected and removes the ones that are not. Dispose
 * clears the running flag and cancels the token, which ends a pending wait for a connection; pipes
 * already accepted are not closed by it. Start must run before broadcastMessage, which iterates
 * the dictionary that Start creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{

    public class CPLLCNPServer : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onDataReceived;

        private Thread _thread { get; set; }
        private bool _running { get; set; }
        /// <summary>
        /// Counts accepted connections since the last Start, so ids begin at 1 and are not reused
        /// within that run.
        /// </summary>
        private int _currentClient { get; set; }
        /// <summary>
        /// Concurrent because the accept loop adds entries on the thread pool while
        /// broadcastMessage enumerates and removes them on the caller's thread.
        /// </summary>
        private ConcurrentDictionary<int, NamedPipeServerStream> _clients { get; set; }
        private CancellationTokenSource _cts { get; set; }

        public CPLLCNPServer()
        {
        }

        public void Dispose()
        {
            onConsole?.Invoke("CPLLCNPServer Dispose");
            try
            {
                _running = false;
                // Cancelling runs the server.Dispose registered in getClients, which breaks a
                // pending WaitForConnectionAsync.
                _cts?.Cancel();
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

        public void Start()
        {
            onConsole?.Invoke("CPLLCNPServer Start");
            try
            {
                _clients = new ConcurrentDictionary<int, NamedPipeServerStream>();
                _currentClient = 0;
                _cts = new CancellationTokenSource();
                _running = true;
                _ = Task.Run(() => getClients());
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCNPServer Start", e);
            }

        }

        public void Stop()
        {
            Dispose();
        }

        public void broadcastMessage(string message)
        {
            onConsole?.Invoke("CPLLCNPServer broadcastMessage [" + message + "]");
            List<int> dead = new List<int>();
            foreach (KeyValuePair<int, NamedPipeServerStream> client in _clients)
            {
                onConsole?.Invoke($"CPLLCNPServer broadcastMessage {client.Key} {!client.Value.IsConnected}");
                NamedPipeServerStream c = client.Value;
                if (!client.Value.IsConnected)
                {
                    dead.Add(client.Key);
                }
                else
                {
                    try
                    {
                        // A new writer with AutoFlush sends the line at once. It is not disposed,
                        // since disposing a StreamWriter also closes the pipe beneath it.
                        StreamWriter writer = new StreamWriter(c) { AutoFlush = true };
                        writer.WriteLine(message);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    catch (Exception e)
                    {
                        onException?.Invoke("CPLLCNPServer broadcastMessage", e);
                    }
                }
            }
            // Pipes found disconnected in this pass are removed from the set; they are not
            // disposed here.
            foreach (int id in dead)
            {
                _clients.TryRemove(id, out _);
            }
        }

        private async Task getClients()
        {
            onConsole?.Invoke("CPLLCNPServer getClients Starting Up");
            CancellationToken token = _cts.Token;
            try
            {
                // The loop ends only through an exception: after cancellation the filtered catch
                // below ends it silently, and any other failure is reported through onException
                // and also stops accepting.
                while (_running)
                {
                    // MaxAllowedServerInstances lets a new instance wait for the next client while
                    // earlier instances stay connected.
                    NamedPipeServerStream server = new NamedPipeServerStream("SOLNOTECLicense",
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);
                    try
                    {
                        // Mono's wait ignores the token: disposing the pipe on cancel ends it, and a
                        // client it still accepts after the cancel is dropped.
                        using (token.Register(server.Dispose))
                            await server.WaitForConnectionAsync(token);
                        token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        // Disposes the unconnected or late-connected instance on any failure
                        // before rethrowing to the outer handlers.
                        server.Dispose();
                        throw;
                    }
                    onConsole?.Invoke("CPLLCMPServer getClients Connection ");
                    int id = ++_currentClient;

                    _clients.TryAdd(id, server);
                    // Each client's reader runs on its own pool task, so the loop goes straight
                    // back to waiting for the next connection.
                    _ = Task.Run(() => getClient(id, server));
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCNPServer getClients", e);
            }
        }

        /// <summary>
        /// Reads lines until the client closes its end (null line) or the pipe breaks (IOException,
        /// swallowed). The pipe stays in _clients until a later broadcast sees it disconnected.
        /// </summary>
        private async Task getClient(int id, NamedPipeServerStream server)
        {
            onConsole?.Invoke($"CPLLCNPServer getClient {id}");
            StreamReader reader = new StreamReader(server);
            try
            {
                while (server.IsConnected)
                {
                    string message = await reader.ReadLineAsync();
                    if (message == null)
                        break;

                    onConsole?.Invoke("CPLLCNPServer getClient [" + message + "]");
                    onDataReceived?.Invoke(message);
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCNPServer getClient", e);
            }
            finally
            {
                onConsole?.Invoke($"CPLLCNPServer getClient {id} Disconnected");
            }
        }
    }
}
