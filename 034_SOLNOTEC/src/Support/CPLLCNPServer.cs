/*
 * Hosts the named pipe "serverpipe" for any number of local clients and exchanges
 * newline-terminated text lines with them. Start resets the client table and counter, then runs an
 * accept loop on the thread pool. Each accepted connection gets the next sequence number, goes
 * into connectedObjects, and gets its own read task that forwards lines to onDataReceived.
 * broadcastMessage writes a line to every connected client and removes those found disconnected.
 * Stop clears _running, then disposes the waiting instance and every connected pipe, which ends
 * the pending wait and the reads.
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
        Thread connectThread;
        /// <summary>
        /// Read by the accept loop and read tasks to tell a shutdown disposal apart from a real
        /// error.
        /// </summary>
        bool _running = false;
        /// <summary>
        /// The instance currently waiting for a client; Dispose disposes it to end the pending
        /// WaitForConnection.
        /// </summary>
        NamedPipeServerStream waitingPipe;
        /// <summary>
        /// Pre-incremented, so the first client gets 1 and the third gets 3; Start resets it to 0.
        /// </summary>
        int _sequenceNumber;
        /// <summary>
        /// Keyed by sequence number and created by Start; broadcastMessage relies on Start having
        /// run.
        /// </summary>
        private ConcurrentDictionary<int, NamedPipeServerStream> connectedObjects;
        public CPLLCNPServer()
        {

        }

        public void Dispose()
        {
            onConsole?.Invoke("[CPLLCNPServer] Disposing");

            try
            {

            connectThread?.Abort();
            waitingPipe?.Dispose();
            // Null when Start never ran.
            if (connectedObjects != null)
            {
                foreach (NamedPipeServerStream pipe in connectedObjects.Values)
                    pipe.Dispose();
                // Emptied after disposal, so a later broadcast finds no clients.
                connectedObjects.Clear();
            }
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                onException?.Invoke("[CPLLCNPServer] Dispose", ex);
            }
        }

        public void Start()
        {
            onConsole?.Invoke("[CPLLCNPServer] Starting...");
            try
            {
                // A fresh table on each Start drops entries from an earlier run.
                connectedObjects = new ConcurrentDictionary<int, NamedPipeServerStream>();
                _sequenceNumber = 0;
                _running = true;

                _ = Task.Run(connectNew);
            }
            catch (Exception ex)
            {
                onException?.Invoke("[CPLLCNPServer] Start", ex);
            }
        }

        /// <summary>
        /// _running is cleared before Dispose, so the accept loop does not begin another
        /// wait after Stop.
        /// </summary>
        public void Stop()
        {
            _running = false;
            Dispose();
        }


        public void broadcastMessage(string message)
        {
            onConsole?.Invoke("[CPLLCNPSERVER] broadcast: " + message);
            List<int> keysToRemove = new List<int>();

            // Enumerating a ConcurrentDictionary tolerates clients added meanwhile by the accept
            // loop; removals wait until after the loop.
            foreach (KeyValuePair<int, NamedPipeServerStream> kvp in connectedObjects)
            {
                onConsole?.Invoke($"[CPLLCNPSERVER] sending to {kvp.Key} {!kvp.Value.IsConnected}");
                try
                {
                    NamedPipeServerStream pipeServerStream = kvp.Value;

                    // A disconnected client is queued for removal instead of written to.
                    if (!kvp.Value.IsConnected)
                    {
                        keysToRemove.Add(kvp.Key);
                    }
                    else
                    {
                        // AutoFlush sends the line at once. A write IOException is ignored below,
                        // and that client stays in the table until a later broadcast sees
                        // IsConnected false.
                        StreamWriter writer = new StreamWriter(pipeServerStream) { AutoFlush = true };
                        writer.WriteLine(message);
                    }
                }
                catch(IOException)
                {

                }
                catch(Exception ex)
                {
                    onException?.Invoke("[CPLLCNPSERVER] 218", ex);
                }
            }

            //c# 7.3.0 compatibliility
            foreach (int k in keysToRemove)
            {
                NamedPipeServerStream removedStream;
                // TryRemove just returns false if the key is already gone.
                connectedObjects.TryRemove(k, out removedStream);
            }
        }



        private async Task connectNew()
        {
            onConsole?.Invoke($"[CPLLCNPServer] wait for new pipe.");
            try
            {
                // Each pass creates one server instance and waits for exactly one client on it.
                while (_running)
                {
                    // -1 allows as many instances of the same pipe name as the system permits;
                    // byte mode suits the line-based text.
                    NamedPipeServerStream pipeServerStream = new NamedPipeServerStream(
                            "serverpipe",
                            PipeDirection.InOut,
                            -1,
                            PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous);
                    waitingPipe = pipeServerStream;
                    // If Stop ran while the instance was being created, it is discarded instead of
                    // waiting.
                    if (!_running)
                    {
                        pipeServerStream.Dispose();
                        break;
                    }
                    // WaitForConnection blocks a pool thread; disposing waitingPipe makes it throw
                    // ObjectDisposedException, which is silent once _running is false.
                    await Task.Run(pipeServerStream.WaitForConnection);

                    onConsole?.Invoke("[CPLLCNPServer] new pipe connected");
                    // Only this loop increments the counter, so IDs are unique and increasing.
                    int seq = ++_sequenceNumber;
                    connectedObjects.TryAdd(seq, pipeServerStream);

                    // Not awaited, so the loop returns at once to accept the next client.
                    _ = Task.Run(() => readData(seq, pipeServerStream));
                }

            }
            catch (ObjectDisposedException) when (!_running)
            {
            }
            catch (Exception ex)
            {
                // Other failures are reported and end the accept loop, and no further clients are
                // accepted.
                onException?.Invoke($"[CPLLCNPServer]", ex);
            }
        }

        private async Task readData(int seq, NamedPipeServerStream stream)
        {
            onConsole?.Invoke($"[CPLLCNPServer] reading data from: {seq}");
            // The reader is not disposed here; the stream stays in the table and is disposed by
            // Dispose.
            StreamReader reader = new StreamReader(stream);
            try
            {

                while (stream.IsConnected)
                {
                    string data = await reader.ReadLineAsync();
                    if (data != null)
                    {
                        onConsole?.Invoke($"[CPLLCNPSERVER] readData: {data}");
                        onDataReceived?.Invoke(data);
                    }
                    else
                    {
                        // Null means the client closed its end; its entry stays until
                        // broadcastMessage removes it.
                        break;
                    }
                }

                
            }
            catch(IOException)
            {

            }
            catch(ObjectDisposedException) when (!_running)
            {
            }
            catch(Exception ex)
            {
                onException?.Invoke("[CPLLCNPSERVER] readData", ex);
            }
            finally
            {
                // Logged on every exit path, normal or failed.
                onConsole?.Invoke($"[CPLLCNPServer] readData ended: {seq}");
            }
        }
    }
}
