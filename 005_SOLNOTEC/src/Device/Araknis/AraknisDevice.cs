/*
 * Drives a network switch's PoE ports over SSH with SSH.NET. Each operation opens a new client and
 * interactive shell, logs in through the shell prompts, sends CLI commands and then closes the
 * session. Refresh takes the model from the login prompt and derives the port count from it, then
 * fills Ports by parsing fixed-column text from the port-status and PoE tables, and finally marks
 * which ports to display. setPort and setName each run their own session to change PoE state or a
 * port description; a power cycle is driven by two timers. All traffic goes through TxRx, which
 * uses recursion over shared fields to handle login prompts, paging and failure detection, while
 * optional callbacks report progress, errors and UI changes.
 */
using SOLNOTEC.Support;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace SOLNOTEC.Device.Araknis
{
    public class AraknisDevice : IDisposable
    {
        #region Delegates
        /// <summary>
        /// Every callback is optional and is invoked with ?., so one left null is simply skipped.
        /// onException receives a short context label together with the exception.
        /// </summary>
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;
        public Action onBegin = null;
        public Action onEnd = null;
        public Action onInvalidIPAddress = null;
        public Action onInvalidLogin = null;
        public Action onUpdateUI = null;
        public Action<Port> onCycleOn = null;
        public Action<Port> onCycleOff = null;
        public Action<Port> onPortChanged = null;
        #endregion

        #region Properties
        ShellStream _stream { get; set; } = null;
        /// <summary>
        /// The command that was being sent when a login prompt appeared; it is replayed once the
        /// command prompt is reached.
        /// </summary>
        string _original { get; set; } = null;
        /// <summary>
        /// Text gathered from earlier --More-- pages. Recursive TxRx calls append to it so that the
        /// outermost call can return every page joined together.
        /// </summary>
        string _partial { get; set; } = null;
        /// <summary>
        /// Port and seconds of the current power cycle, read later by the timer callbacks.
        /// </summary>
        Cycle _cycle { get; set; } = null;

        public List<Port> Ports { get; set; } = new List<Port>();
        bool _failed { get; set; } = false; 
        bool _loggingIn { get; set; } = false; 
        bool _loggedIn { get; set; } = false; 
        /// <summary>
        /// Raw text of the most recent stream read. Because it is a field, a nested TxRx call
        /// overwrites it, and its callers then work on the last read rather than their own.
        /// </summary>
        string _response { get; set; } = ""; 
        #endregion

        public AraknisDevice()
        {
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Model) ? "No Name" : Model;
        }

        #region Properties
        SshClient _client { get; set; }
        string _ip { get; set; }
        string _username { get; set; }
        string _password { get; set; }
        SOLNOTECTimer _cycleBegin { get; set; }
        SOLNOTECTimer _cycleEnd { get; set; }

        public string Model { get; set; } = null;
        public int numPorts { get; set; } = 0;
        /// <summary>
        /// Port names, leaving out any port whose name equals the model string.
        /// </summary>
        public List<string> Names { get { return Ports.FindAll(y => y.Name != Model).Select(x => x.Name).ToList(); } }
        public string Filter { get; set; } = null;
        #endregion

        #region Public Methods
        /// <summary>
        /// Stores the address and credentials and then refreshes. The address must be non-empty,
        /// and both username and password must be non-empty; otherwise only the matching invalid
        /// callback fires and nothing is contacted.
        /// </summary>
        public void Link(string ip, string username, string password)
        {
            try
            {
                onConsole?.Invoke("Araknis Link " + ip + ":" + username);

                _ip = ip;
                _username = username;
                _password = password;

                if (string.IsNullOrEmpty(_ip))
                {
                    onInvalidIPAddress?.Invoke();
                    return;
                }

                if(string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
                {
                    onInvalidLogin?.Invoke();
                    return;
                }

                Refresh();
            }
            catch (Exception e)
            {
                onException?.Invoke("Araknis Link", e);
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        public void Disconnect()
        {
            onConsole?.Invoke("Araknis Disconnect");

            try
            {
                _stream?.Close();
                _stream?.Dispose();
                _client?.Dispose();
            }
            catch(Exception ex)
            {
                onException?.Invoke("Araknis UnLink", ex);
            }
        }

        void Reconnect()
        {
            try
            {
                onConsole?.Invoke("Araknis Reconnect");

                // Each session starts afresh, so a login that failed before is tried again.
                _failed = false;

                // The address may carry the SSH port as host:port; otherwise port 22.
                var address = _ip.Split(':');
                _client = address.Length > 1 ? new SshClient(address[0], Convert.ToInt32(address[1]), _username, _password) : new SshClient(_ip, _username, _password);

                _client.ErrorOccurred  += (cl, a) =>
                {
                    onException?.Invoke("Araknis Client", a.Exception);
                };

                // Keep-alives every 45 seconds hold the SSH connection open between commands
                // within a session.
                _client.KeepAliveInterval = TimeSpan.FromSeconds(45);

                onConsole?.Invoke("Araknis connecting...");
                _client.Connect();

                onConsole?.Invoke("Araknis Create shell...");
                // Interactive shell sized 90 columns by 80 rows with a 10000-byte buffer; command
                // echo and prompts are read back from this stream.
                _stream = _client.CreateShellStream("CC", 90, 80, 800, 600, 10000);
                _stream.ErrorOccurred += (st, a) =>
                {
                    onException?.Invoke("Araknis Stream", a.Exception);
                };

                onConsole?.Invoke("Araknis Wake up client...");
                // Sending an empty line prompts the switch to reply. If the reply is a login
                // prompt, TxRx completes the whole username/password exchange inside this call and
                // sets Model from the first command prompt.
                var first = TxRx("", false);

                if (_failed) return;

                // Sends a paging command; TxRx still joins any --More-- pages that arrive.
                var pagingReply = TxRx("terminal length 0", false);
            }
            catch (SocketException se)
            {
                _failed = true;
                onInvalidIPAddress?.Invoke();
                onException?.Invoke("Araknis Reconnect", se);
            }
            catch (SshAuthenticationException ae)
            {
                _failed = true;
                onInvalidLogin?.Invoke();
                onException?.Invoke("Araknis Reconnect", ae);
            }
            catch (Exception ex)
            {
                // Any other failure is reported as an invalid address, not as an invalid login.
                _failed = true;
                onInvalidIPAddress?.Invoke();
                onException?.Invoke("Araknis Reconnection", ex);
            }
        }

        /// <summary>
        /// Runs one full read of the switch in a single session. If Reconnect fails it returns
        /// immediately, so neither Disconnect nor onEnd runs for that refresh.
        /// </summary>
        public void Refresh()
        {
            onConsole?.Invoke("Araknis Refresh");

            onBegin?.Invoke();

            Reconnect();

            if (_failed) return;

            initializePorts();
            getPortNames();
            getOperatingStatus();
            filterPorts();

            Disconnect();

            onEnd?.Invoke();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Takes the port count from the fourth dash-separated part of Model; for a model of the
        /// form A-B-C-24 this gives 24 ports named "Port 01" to "Port 24". A model with fewer
        /// parts, or a non-numeric fourth part, throws; the error is reported and Ports and
        /// numPorts keep their previous values.
        /// </summary>
        void initializePorts()
        {
            onConsole?.Invoke("Araknis initializePorts");

            try
            {
                var nms = Model.Split('-');
                numPorts = Convert.ToInt16(nms[3]);
                Ports = new List<Port>();
                for (int i = 0; i < numPorts; i++) Ports.Add(new Port { Number = i + 1, Name = string.Format("Port {0:00}", i + 1) });
            }
            catch (Exception ex)
            {
                onException?.Invoke("Araknis initializePorts", ex);
            }
        }

        void getPortNames()
        {
            onConsole?.Invoke(string.Format("Araknis getPortNames {0}", numPorts));

            if (numPorts == 0) return;

            try
            {
                onConsole?.Invoke("");

                var result = TxRx(string.Format("show int giga 1-{0} status", numPorts), false);

                var lines = result.Split('\n');

                var p = 0;
                for (int i = 1; i < 1 + numPorts; i++) Ports[p++].Name = lines[i].Substring(5, 19).Trim();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Araknis getStatus", ex);
            }
        }

        void getOperatingStatus()
        {
            onConsole?.Invoke(string.Format("Araknis getOperatingStatus {0}", numPorts));

            try
            {
                var result = TxRx("show poe", false);

                var lines = result.Split('\n');
                var p = 0;
                for (int i = 4; i < 4 + numPorts; i++)
                {
                    var rval = lines[i].Substring(12, 9).Trim();
                    Ports[p++].Powered = rval == "enable";
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Araknis getOperatingStatus", ex);
            }
        }

        string TxRx(string command, bool append = false)
        {
            // Once a connection or login failure sets _failed, every later exchange of that session
            // returns empty; the next Reconnect clears the flag.
            if(_failed) return "";

            try
            {
                // A fresh call clears the gathered pages. Recursive --More-- calls pass
                // append=true so the earlier pages are kept.
                if (!append) _partial = "";

                if (command != null)
                {
                    onConsole?.Invoke("Tx$[" + command + "]");

                    _stream.Write(command + "\n");

                    // Waits 400 ms so the reply has time to arrive before the single Read that
                    // follows.
                    Thread.Sleep(400);
                }

                _response = _stream.Read();

                if (_response.Length == 0) return "";

                // Stores this page without the marker and sends an empty line to fetch the next
                // one. The nested call leaves the last page in _response, which this call then
                // prefixes with _partial further down.
                if (_response.EndsWith("--More--"))
                {
                    _partial += _response.Replace("--More--", "");

                    TxRx("", true);
                }

                if (_response.Contains("Close after"))
                {
                    _failed = true;
                    onConsole?.Invoke("Araknis Unable to make a connection");
                    onInvalidLogin?.Invoke();
                    return "";
                }

                if (_response.Contains("Authentication Failed") && _loggingIn)
                {
                    _failed = true;
                    onConsole?.Invoke("Araknis Authentication Failed");
                    onInvalidLogin?.Invoke();
                    return "";
                }

                // A username prompt starts the login chain. Each nested call answers the next
                // prompt: username, then password, and on the "# " prompt it records the model and
                // replays _original. For the first wake-up call _original is "", so the replay
                // sends just a newline.
                if (!_loggingIn && _response.EndsWith("Username: "))
                {
                    _loggingIn = true;
                    _loggedIn = false;

                    _original = command;

                    TxRx(_username, false);
                }

                if (_loggingIn && _response.EndsWith("Password: ")) TxRx(_password, false);

                if (_loggingIn && _response.EndsWith("# "))
                {
                    if (string.IsNullOrEmpty(Model))
                    {
                        // Strips stars, newlines, '#' and spaces from both ends of the prompt
                        // text; for example "\r\nabc-1# " becomes "abc-1". This happens only while
                        // Model is empty, so the first model seen is the one kept.
                        Model = _response.Trim('*', '\n', '\r', '#', ' ');
                        onConsole?.Invoke("M[" + Model + "]");
                    }

                    _loggingIn = false;
                    _loggedIn = true;

                    TxRx(_original, false);
                }

                if (!_loggingIn && _response.Contains("Press <Enter> to continue...")) TxRx("", false);

                // Removes every occurrence of the echoed command from the reply, then puts earlier
                // pages in front and trims framing characters from both ends.
                var withoutEcho = string.IsNullOrEmpty(command) ? _response : _response.Replace(command, "");

                var withPages = string.IsNullOrEmpty(_partial) ? withoutEcho : _partial + withoutEcho;

                var trimmed = string.IsNullOrEmpty(withPages) ? withPages : withPages.Trim('*', '\n', '\r', ' ');

                onConsole?.Invoke("Araknis Rx$[" + trimmed + "]");

                return trimmed;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Araknis TxRx Shell Exception", ex);

                // Before login completes, an error simply yields "". After login, a new shell is
                // opened on the same client and the command is sent again; the result of that
                // retry is not used, and the raw _response it left behind is returned instead.
                if(!_loggedIn)
                {
                    return "";
                }
                else
                {
                    _stream = _client.CreateShellStream("NEXT", 100, 40, 150, 150, 1000);
                    TxRx(command);
                }
            }

            return _response;
        }

        public void setPort(int port, eAraknisAction action, int seconds = 0)
        {
            onConsole?.Invoke(string.Format("Araknis setPort:{0}:{1}:{2}", port, action, seconds));

            // port is 1-based. A value outside 1 to Ports.Count throws here, since this method has
            // no exception handling.
            var p = Ports[port - 1];

            switch (action)
            {
                case eAraknisAction.on:
                    handlePortSet(p, true);
                    break;

                case eAraknisAction.off:
                    handlePortSet(p, false);
                    break;

                case eAraknisAction.cycle:
                    _cycle = new Cycle(p, seconds);
                    // A cycle uses two timers: off at once (a timer cannot run for 0 seconds, so
                    // a tenth of one), then, once the off has been sent, back on after the given
                    // seconds. Starting a new cycle replaces _cycle, so an earlier pending end
                    // timer will act on the new port.
                    _cycleBegin = new SOLNOTECTimer(handleCycleBegin, 0.1, false);
                    break;
            }
        }

        public void setName(int port, string name)
        {
            onConsole?.Invoke(string.Format("Araknis setName {0} {1}", port, name));

            // handleNameSet opens and closes its own session.
            handleNameSet(port, name);
        }

        void handleCycleBegin()
        {
            onConsole?.Invoke("Araknis handleCycleBegin");

            // onCycleOn fires as the cycle starts, just before the port is powered off.
            onCycleOn?.Invoke(_cycle.Outlet);

            handlePortSet(_cycle.Outlet, false, true);

            // The power-on is scheduled only after the off command has finished, so the off time
            // is roughly Seconds plus the length of the off session.
            _cycleEnd = new SOLNOTECTimer(handleCycleEnd, _cycle.Seconds, false);
        }

        void handleCycleEnd()
        {
            onConsole?.Invoke("Araknis handleCycleEnd");

            handlePortSet(_cycle.Outlet, true);

            onCycleOff?.Invoke(_cycle.Outlet);
        }

        /// <summary>
        /// Blocking form of a cycle: off, sleep Seconds times 1000 ms, on, then a further 1 s pause
        /// before onCycleOff, all on the calling thread.
        /// </summary>
        void handleCycle()
        {
            onConsole?.Invoke(string.Format("Araknis handleCycle:{0}:{1}", _cycle.Outlet, _cycle.Seconds));

            onCycleOn?.Invoke(_cycle.Outlet);

            handlePortSet(_cycle.Outlet, false);
            Thread.Sleep(_cycle.Seconds * 1000);
            handlePortSet(_cycle.Outlet, true);

            Thread.Sleep(1000);

            onCycleOff?.Invoke(_cycle.Outlet);
        }

        /// <summary>
        /// Powered and Changed are set before the switch is contacted, so the UI shows the
        /// requested state straight away. If Reconnect fails, every TxRx below returns "" and
        /// Powered keeps the requested value anyway; Changed is cleared once the session ends in
        /// every case. The update flag only appears in the log line.
        /// </summary>
        void handlePortSet(Port port, bool state, bool update = false)
        {
            onConsole?.Invoke(string.Format("Araknis handlePortSet {0} {1} {2}", port.Number, state, update));

            port.Powered = state;
            port.Changed = true;

            onUpdateUI?.Invoke();

            Reconnect();

            try
            {
                // Order matters: enter config mode, select the interface by port number, set the
                // PoE state, then leave config mode.
                var configReply = TxRx("config");
                var interfaceReply = TxRx(string.Format("int giga {0}", port.Number));
                var poeReply = TxRx("poe state " + (state ? "enable" : "disable"));
                var endReply = TxRx("end");
            }
            catch (Exception ex)
            {
                onException?.Invoke("Araknis handlePortSet", ex);
            }

            Disconnect();
            port.Changed = false;
        }

        /// <summary>
        /// port is 1-based, the same as in setPort.
        /// </summary>
        void handleNameSet(int port, string name)
        {
            handleNameSet(Ports[port - 1], name);
        }

        void handleNameSet(Port port, string name)
        {
            onConsole?.Invoke(string.Format("Araknis handleNameSet {0}:{1}", port.Number, name));

            Reconnect();
            // The local name and the UI events are updated before the description is sent. The
            // name is passed to the switch exactly as given, spaces included.
            port.Name = name;

            onUpdateUI?.Invoke();
            onPortChanged?.Invoke(port);

            var configReply = TxRx("config");
            var interfaceReply = TxRx(string.Format("int giga {0}", port.Number));
            var descReply = TxRx("desc " + port.Name);
            var endReply = TxRx("end");

            Disconnect();
        }

        /// <summary>
        /// Filter is a comma-separated list of 1-based port numbers; for example "1,3" shows ports
        /// 1 and 3 and hides the rest. Entries must match exactly, so " 3" with a leading space
        /// matches nothing. An empty Filter leaves every Display value unchanged.
        /// </summary>
        void filterPorts()
        {
            onConsole?.Invoke("Araknis handlePortFilter: " + Filter);

            if (string.IsNullOrEmpty(Filter)) return;

            var indices = Filter.Split(',');
            for (int i = 0; i < numPorts; i++) Ports[i].Display = string.IsNullOrEmpty(Filter) || indices.Contains(string.Format("{0}", i + 1));
        }
        #endregion
    }
}
