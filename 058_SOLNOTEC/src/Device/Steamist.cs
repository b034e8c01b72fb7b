/*
 * Talks to a steam generator over UDP and keeps its latest reported state in public properties.
 * Link opens the client, sends a discovery request and starts a 15-second timer. Each tick sends a
 * discovery request until a discovery reply has been parsed, and a status request after that.
 * Replies are parsed in handleDataReceived, which raises onEnd after discovery and onUpdate after
 * each status reply. Link must run before setMemory, which uses the client it creates.
 */
using System;
using Crestron.SimplSharp;

using SOLNOTEC.Networking;

using System.Timers;

using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net;


namespace SOLNOTEC.Device
{
    public class Steamist
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        
        public Action onUpdate;
        private int _tcpPort { get; set; } = 9761;
        /// <summary>
        /// Polling period in milliseconds. AutoReset is set in Link, so the timer keeps firing
        /// until Stop.
        /// </summary>
        private Timer _timer { get; set; } = new Timer(15000);
        /// <summary>
        /// Stays false until a discovery reply parses fully. It then switches both the poll command
        /// and the reply layout.
        /// </summary>
        private bool _discovered { get; set; } = false;
        public int Memory { get; set; } = 0;

        public Steamist() { }
        private string _tcpAddress { get; set; }
        private UDP _client { get; set; }
        public int Temperature { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }
        public string Units { get; set; }
        public string MAC { get; set; }
        public string Name { get; set; }
        public string Peripherals { get; set; }

        public Action onBegin;
        public Action onEnd;


        public Action onTCPError;
        public void Link(string tcpAddress, int tcpPort = 9761)
        {

            _tcpAddress = tcpAddress;
            _tcpPort = tcpPort;

            onConsole?.Invoke(string.Format("Link {0}:{1}", tcpAddress, _tcpPort));

            try
            {
                onBegin?.Invoke();

                // A new client is created on every call, and all of its events are wired to this
                // instance.
                _client = new UDP();

                _client.onConsole += (s) => { onConsole?.Invoke(s); };

                _client.onReceived += handleDataReceived;
                _client.onException += (s, ex) =>
                {
                    onConsole?.Invoke(s);
                    onConsole?.Invoke(ex.Message);
                    onConsole?.Invoke(ex.StackTrace);
                };

                _client.Start(_tcpAddress, _tcpPort);

                // This first discovery request goes out at once, so the first reply does not wait
                // for a timer tick.
                _client.Send("stdisc");

                // The handler is removed before it is added, so repeated Link calls leave a single
                // timer handler.
                _timer.Elapsed -= handleElapsedTimer;
                _timer.Elapsed += handleElapsedTimer;
                _timer.AutoReset = true;

                _timer.Start();
            }
            catch (Exception)
            {
                onTCPError?.Invoke();
            }
        }

        /// <summary>
        /// Values 0, 1 and 2 send a preset command. Any other value sends only the poll below.
        /// </summary>
        public void setMemory(int memory)
        {
            switch(memory)
            {
                case 0:
                    _client.Send("stb0");
                    break;
                case 1:
                    _client.Send("stb1");
                    break;
                case 2:
                    _client.Send("stb2");
                    break;
            }

            // The poll follows, so the device reports its state after the change.
            _client.Send(_discovered ? "stmaster" : "stdisc");

        }
        /// <summary>
        /// The null checks let this run before Link. Exceptions are swallowed.
        /// </summary>
        public void Stop()
        {
            try
            {
                onConsole?.Invoke("Stop");

                _timer?.Stop();
                _client?.Stop();
            }
            catch (Exception)
            {
            }
        }

        private void handleDataReceived(string data)
        {
            try
            {
                // Replies are parsed by fixed offsets; _discovered selects the layout. False means
                // only the discovery reply has been seen, true means later status replies are
                // expected.
                if (_discovered == true)
                {
                    if (!data.StartsWith("STM"))
                        return;

                    // Status layout: chars 4–6 temperature, 7 units, 8 memory, 9–10 minutes, 11–12
                    // seconds, 13 peripherals. A reply shorter than 14 chars throws, and the catch
                    // below reports it.
                    Temperature = Convert.ToInt16(data.Substring(4, 3));
                    Units = data.Substring(7, 1);
                    Memory = Convert.ToInt16(data.Substring(8, 1));

                    Minutes = Convert.ToInt16(data.Substring(9, 2));
                    Seconds = Convert.ToInt16(data.Substring(11, 2));

                    Peripherals = data.Substring(13, 1);


                    // _discovered is always true here, so only onUpdate is raised for status replies.
                    if (_discovered != true)
                        onEnd?.Invoke();
                    else
                        onUpdate?.Invoke();
                }
                else
                {
                    if (!data.StartsWith("STM"))
                        return;

                    // Discovery layout: the same fields start three chars later, at 7.
                    Temperature = Convert.ToInt16(data.Substring(7, 3));
                    Units = data.Substring(10, 1);
                    Memory = Convert.ToInt16(data.Substring(11, 1));

                    Minutes = Convert.ToInt16(data.Substring(12, 2));
                    Seconds = Convert.ToInt16(data.Substring(14, 2));

                    // The MAC takes 17 chars, 16–32. The name is everything from 33 on.
                    MAC = data.Substring(16, 17);
                    Name = data.Substring(33);

                    onEnd?.Invoke();

                    // The flag is set after onEnd, so onEnd handlers still see the discovery
                    // state. The next tick sends the status request.
                    _discovered = true;
                }
            }
            catch (Exception e)
            {
                // Fields assigned before a parse failure keep their new values.
                onException?.Invoke("Steamist HDR", e);
            }
        }
        private void handleElapsedTimer(object sender, ElapsedEventArgs args)
        {
            try
            {
                // System.Timers raises Elapsed on a thread-pool thread, so this can overlap reply
                // handling.
                _client.Send(_discovered ? "stmaster" : "stdisc");
            }
            catch (Exception e)
            {
                onException?.Invoke("Steamist handleElapsedTimer", e);
            }
        }
    }
}
