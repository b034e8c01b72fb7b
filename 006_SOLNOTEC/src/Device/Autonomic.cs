/*
 * Runs a client session over TCP with a server that holds favorites and playlists. Link wires two
 * PCQueue workers and a SOLNOTECTcp client, then Establish sends the setup and subscription
 * commands. Outgoing text goes sendCommand → _Tx queue → sendTx → socket, so writes happen in
 * order on one thread. Incoming text goes onRxTrim → _Rx queue → parseRx, which updates the
 * instance list, favorites, playlists and play state, and asks for a browse when a count changes.
 * Each finished browse rebuilds the sorted Display list that Next, Prev and Recall step through.
 * Link must run before any command, because sendCommand reads the client.
 */
extern alias SOLNOTECSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLNOTECSupport::SOLNOTEC.Support;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Picks the command Recall sends for an entry: RecallPreset for favorites, Playplaylist for
    /// playlists.
    /// </summary>
    public enum entryType
    {
        favorite = 0,
        playlist = 1
    }

    /// <summary>
    /// Set by parseRx from the value part of a PlayState line; it starts as stopped.
    /// </summary>
    public enum playState
    {
        playing = 0,
        stopped = 1,
        paused = 2
    }

    /// <summary>
    /// One favorite or playlist parsed from a browse reply: Guid is the text between the braces and
    /// Name is the first quoted text on that line.
    /// </summary>
    public class AutonomicEntry
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public entryType Type { get; set; }
    }

    public class Autonomics
    {
        /// <summary>
        /// Incoming text chunks, each parsed on this queue's own thread, so parseRx handles one
        /// chunk at a time and in arrival order.
        /// </summary>
        private PCQueue<string> _Rx { get; set; } = new PCQueue<string>("Rx");
        /// <summary>
        /// Outgoing commands, written to the socket by sendTx on this queue's thread in the order
        /// they were queued.
        /// </summary>
        private PCQueue<string> _Tx { get; set; } = new PCQueue<string>("Tx");
        public List<AutonomicEntry> Favorites { get; set; } = new List<AutonomicEntry>();
        public List<AutonomicEntry> Playlists { get; set; } = new List<AutonomicEntry>();
        /// <summary>
        /// Favorites and playlists merged and sorted by Name. createDisplay rebuilds it after each
        /// completed browse, and Next and Prev index into it.
        /// </summary>
        public List<AutonomicEntry> Display { get; set; } = new List<AutonomicEntry>();
        /// <summary>
        /// Instance names read between the last BeginInstances and EndInstances lines; at
        /// EndInstances the configured instance is checked against them.
        /// </summary>
        private List<string> _instances { get; set; } = new List<string>();
        public playState playState { get; set; } = playState.stopped;

        /// <summary>
        /// Guid of the last recalled entry, used by Next and Prev to find the current position in
        /// Display; it stays empty until the first Recall.
        /// </summary>
        public string CurrentGuid { get; set; } = "";

        private bool _connected { get; set; } = false;

        private SOLNOTECTcp _client { get; set; }

        private string _instance { get; set; }
        private string _username { get; set; }
        private string _password { get; set; }
        private string _host { get; set; }
        private string _ipAddress { get; set; }
        private int _ipPort { get; set; }

        /// <summary>
        /// Upper bound for the next BrowseFavorites request. FavoritesCount lines set it, and so
        /// does the number of Favorite lines parsed.
        /// </summary>
        private int _favCount { get; set; }

        private int _pllCount { get; set; }

        private string _lookFor { get; set; }

        /// <summary>
        /// Separator that splits a received chunk into lines; empty entries are removed, so blank
        /// lines and doubled breaks disappear.
        /// </summary>
        private string[] EOL = { "\r\n" };

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onBegin;
        public Action onEnd;
        public Action onUpdate;
        public Action onInvalidIPAddress;
        public Action onInvalidInstance;
        public Action onInvalidLogin;
        public Action onDisconnected;
        public Action onConnected;
        public Action onReconnecting;
        public Action onReconnected;

        public Autonomics()
        {
        }

        /// <summary>
        /// Stores the settings, wires the queues and a fresh client, connects, and queues the setup
        /// sequence. It returns false when the client isn't connected after its attempt or when any
        /// step throws. The port defaults to 5004.
        /// </summary>
        public bool Link(string instance, string username, string password, string host, string ipAddress,
            int ipPort = 5004)
        {
            onConsole?.Invoke($"Link {ipAddress}:{ipPort} {username}");
            try
            {
                // onBegin pairs with onEnd, which parseRx raises when the GetStatus=Done reply
                // arrives after Establish.
                onBegin?.Invoke();
                // The handlers are set, not added, so a second Link (after a failed connect) still
                // handles each received or sent item once.
                _Rx.onDequeued = parseRx;
                _Rx.onException = onException;
                _Tx.onDequeued = sendTx;
                _Tx.onException = onException;
                _instance = instance;
                _username = username;
                _password = password;
                _host = host;
                _ipAddress = ipAddress;
                _ipPort = ipPort;
                // A client left by an earlier Link is unlinked, so it keeps neither its socket nor
                // its reconnect.
                _client?.UnLink();
                // With autoReconnect set, the client starts a background reconnect when the link
                // drops, rather than only raising onDisconnected.
                _client = new SOLNOTECTcp
                {
                    autoReconnect = true
                };
                _client.onConnected += () =>
                {
                    onConsole?.Invoke("Connected");
                    onConnected?.Invoke();
                };
                _client.onDisconnected += () =>
                {
                    onConsole?.Invoke("Disconnected");
                    onDisconnected?.Invoke();
                };
                _client.onReconnecting += () =>
                {
                    onConsole?.Invoke("Reconnecting");
                    onReconnecting?.Invoke();
                };
                _client.onReconnected += () =>
                 {
                     onConsole?.Invoke("Reconnected");
                     onReconnected?.Invoke();
                     // The setup sequence is queued again on the new socket, so the instance,
                     // login and event subscriptions are re-sent after every reconnect.
                     Establish();
                 };
                _client.onConsole += onConsole;
                _client.onException += onException;
                // A SocketException while connecting or sending is reported as an invalid address,
                // not as a general exception.
                _client.onInvalidAddress += (Exception e) =>
                {
                    onInvalidIPAddress?.Invoke();
                };
                // Received text is only queued here, so parsing runs on the Rx queue thread and
                // doesn't hold up the socket reader. Text that arrives while the socket reports
                // not connected is dropped.
                _client.onRxTrim += (string l) =>
                {
                    if (!_client.isConnected)
                        return;
                    _Rx.Enqueue(l);
                };
                // On failure Establish is skipped, since sendTx discards every command while the
                // socket is unconnected.
                if (!_client.Link(_ipAddress, _ipPort))
                    return false;
                Establish();
                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Link", ex);
            }
            return false;
        }

        /// <summary>
        /// Builds a new list instead of sorting Display in place, so Display is swapped in whole.
        /// OrderBy is stable, so equal names keep favorites ahead of playlists; favorite "B" and
        /// playlist "A" give Display [A, B].
        /// </summary>
        public void createDisplay()
        {
            List<AutonomicEntry> l = new List<AutonomicEntry>();
            l.AddRange(Favorites);
            l.AddRange(Playlists);
            Display = l.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Queues the session setup in a fixed order, ending with SubscribeEvents and GetStatus,
        /// whose replies drive parseRx. The commands reach the socket through the Tx queue, not
        /// directly. Runs after the first connect and after each reconnect.
        /// </summary>
        private void Establish()
        {
            try
            {
                // An empty command goes out through sendTx as a bare newline.
                sendCommand("");
                sendCommand("BrowseInstances");
                sendCommand("SetClientType CHFavorites");
                sendCommand("SetClientVersion 1.0.1.2");
                sendCommand($"SetHost {_host}");
                sendCommand("SetXmlMode None");
                sendCommand("SetEncoding 65001");
                // parseRx looks for this instance name in the reply to BrowseInstances.
                sendCommand($"SetInstance {_instance}");
                // Login is sent only when a username is set; parseRx turns Login Error or Login
                // required lines into onInvalidLogin.
                if (!string.IsNullOrEmpty(_username))
                {
                    onConsole?.Invoke("logging in");
                    sendCommand($"Login {_username} {_password}");
                }
                // parseRx has a branch for each of these event names: count lines and changed
                // lines lead to browse requests, and PlayState lines update playState.
                sendCommand("SubscribeEvents FavoritesCount,FavoritesChanged,PlaylistCount,PlaylistsChanged,PlayState");
                sendCommand("GetStatus");
            }
            catch (Exception ex)
            {
                onException?.Invoke("Establish", ex);
            }
        }

        /// <summary>
        /// Disposing the queues aborts their threads, so no further received text is parsed and no
        /// queued command is sent after UnLink.
        /// </summary>
        public void UnLink()
        {
            onConsole?.Invoke("UnLink");
            _client?.UnLink();
            _Rx.Dispose();
            _Tx.Dispose();
        }

        /// <summary>
        /// Goes through the same Tx queue as the internal commands, so it keeps its order relative
        /// to them.
        /// </summary>
        public void Command(string command)
        {
            onConsole?.Invoke($"Command: {command}");
            sendCommand(command);
        }

        public void Next()
        {
            onConsole?.Invoke("Next");
            // With nothing recalled yet, or when the current guid isn't found (FindIndex gives -1),
            // Next starts at index 0. With an empty Display there is nothing to step to.
            if (Display.Count == 0) return;
            int i = string.IsNullOrEmpty(CurrentGuid) ? -1 : Display.FindIndex(x => x.Guid == CurrentGuid);
            // Wraps from the last entry to the first: with 3 entries, i = 2 gives n = 0 and i = 0
            // gives n = 1.
            int n = (i == Display.Count - 1) ? 0 : i + 1;
            Recall(Display[n]);
        }

        public void Prev()
        {
            onConsole?.Invoke("Prev");
            if (Display.Count == 0) return;
            // An empty CurrentGuid maps to 0 so that Prev lands on the last entry; an unknown guid
            // gives -1 and lands there too.
            int i = string.IsNullOrEmpty(CurrentGuid) ? 0 : Display.FindIndex(x => x.Guid == CurrentGuid);
            // With 3 entries, i = 0 or -1 gives n = 2, and i = 2 gives n = 1.
            int n = (i <= 0) ? Display.Count - 1 : i - 1;
            Recall(Display[n]);
        }

        /// <summary>
        /// CurrentGuid is set before the command is queued, so Next and Prev move on from this
        /// entry even if the send later fails. Each entryType value has its own command, and both
        /// commands end with Now.
        /// </summary>
        public void Recall(AutonomicEntry entry)
        {
            onConsole?.Invoke($"Recall {entry.Type}:{entry.Guid}");
            try
            {
                CurrentGuid = entry.Guid;
                switch (entry.Type)
                {
                    case entryType.favorite:
                        sendCommand($"RecallPreset {entry.Guid} Now");
                        break;

                    case entryType.playlist:
                        sendCommand($"Playplaylist {entry.Guid} Now");
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Recall", ex);
            }
        }

        private bool _parsingInstances { get; set; }

        /// <summary>
        /// Parses one received chunk line by line, and the order of the branches matters. The
        /// instance markers and _parsingInstances come first, so instance names aren't read as
        /// other lines. Entry lines are matched by StartsWith before the Contains checks for event
        /// lines. Count and changed events only set flags, so at most one BrowseFavorites and one
        /// BrowsePlaylists go out per chunk, using the latest counts.
        /// </summary>
        private void parseRx(string s)
        {
            try
            {
                onConsole?.Invoke($"DeQueued Rx:[{s}]");
                string[] carr = s.Split(EOL, StringSplitOptions.RemoveEmptyEntries);
                bool browseFavs = false;
                bool browsePlls = false;
                foreach (string c in carr)
                {
                    if (string.IsNullOrEmpty(c))
                        continue;
                    onConsole?.Invoke($"Rx:[{c}]");
                    // A line starting with Autonomic stops parsing of the rest of this chunk;
                    // browse flags already set are still acted on after the loop.
                    if (c.StartsWith("Autonomic"))
                        break;
                    else if (c.StartsWith("EndInstances"))
                    {
                        // EndInstances is tested before _parsingInstances, so the end marker isn't
                        // stored as an instance name.
                        _parsingInstances = false;
                        // When the configured instance isn't listed, onInvalidInstance is raised
                        // and the remaining lines of the chunk are skipped.
                        if (!_instances.Contains(_instance))
                        {
                            onInvalidInstance?.Invoke();
                            break;
                        }
                    }
                    else if (c.StartsWith("BeginInstances"))
                    {
                        // Clearing here keeps only the latest reply. The flag is a field, so a
                        // reply split across chunks keeps collecting.
                        _instances.Clear();
                        _parsingInstances = true;
                        continue;
                    }
                    else if (_parsingInstances)
                    {
                        // While the flag is set, each line other than the markers becomes one
                        // instance name, trimmed of surrounding spaces.
                        string inst = c.Trim();
                        onConsole?.Invoke($"Instance: {inst}");
                        _instances.Add(inst);
                    }
                    else if (c.StartsWith("BeginFavorites"))
                    {
                        onConsole?.Invoke("Begin Favorites");
                        string[] a = c.Split(' ');
                        string[] x = a[1].Split('=');
                        int hi = Convert.ToInt32(x[1]);
                        // Clearing here makes the Favorite lines that follow replace the list
                        // rather than add to it.
                        Favorites.Clear();
                    }
                    else if (c.StartsWith("  Favorite"))
                    {
                        // The guid lies between the braces before the first quote, and the name is
                        // the first quoted part. For '  Favorite {abc} "Jazz"', d[0] is '
                        // Favorite {abc} ', the guid is abc and the name is Jazz.
                        string[] d = c.Split('"');
                        int l = d[0].IndexOf('{');
                        int r = d[0].IndexOf('}');
                        string guid = d[0].Substring(l + 1, r - l - 1);
                        string name = d[1];
                        Favorites.Add(new AutonomicEntry
                        {
                            Name = name,
                            Guid = guid,
                            Type = entryType.favorite
                        });
                        // The count follows the entries parsed so far, so the next BrowseFavorites
                        // asks for this many unless a FavoritesCount line changes it.
                        _favCount = Favorites.Count;
                        onConsole?.Invoke($"Add Favorite {guid} : {name}");
                    }
                    else if (c.StartsWith("EndFavorites"))
                    {
                        onConsole?.Invoke("End Favorites");
                        // Display is rebuilt at the end of each list, so it mixes the new
                        // favorites with the playlists currently held.
                        createDisplay();
                        onUpdate?.Invoke();
                    }
                    else if (c.Contains("FavoritesCount"))
                    {
                        // Takes the text after the first '='. For a line ending FavoritesCount=12
                        // the count becomes 12, and after the loop BrowseFavorites 1 12 is sent.
                        browseFavs = true;
                        string[] a = c.Split('=');
                        onConsole?.Invoke($"FavoritesCount {a[1]}");
                        _favCount = Convert.ToInt32(a[1]);
                    }
                    else if (c.Contains("FavoritesChanged"))
                    {
                        // The value part of the third space-separated word must contain True, as
                        // in FavoritesChanged=True; any other value skips the line without a
                        // browse.
                        string[] a = c.Split(' ');
                        string[] x = a[2].Split('=');
                        if (!x[1].Contains("True"))
                            continue;
                        browseFavs = true;
                    }
                    else if (c.StartsWith("BeginPlaylists"))
                    {
                        onConsole?.Invoke("Begin Playlists");
                        string[] a = c.Split(' ');
                        string[] x = a[1].Split('=');
                        int hi = Convert.ToInt32(x[1]);
                        // As with favorites, clearing here lets the Playlist lines that follow
                        // replace the list.
                        Playlists.Clear();
                    }
                    else if (c.StartsWith("  Playlist"))
                    {
                        // Same layout as a Favorite line: the guid sits between the braces and the
                        // name in the first quotes.
                        string[] d = c.Split('"');
                        int l = d[0].IndexOf('{');
                        int r = d[0].IndexOf('}');
                        string guid = d[0].Substring(l + 1, r - l - 1);
                        string name = d[1];
                        Playlists.Add(new AutonomicEntry
                        {
                            Name = name,
                            Guid = guid,
                            Type = entryType.playlist
                        });
                        // Keeps the parsed count for the next BrowsePlaylists request.
                        _pllCount = Playlists.Count;
                        onConsole?.Invoke($"Add Playlist {guid} : {name}");
                    }
                    else if (c.StartsWith("EndPlaylists"))
                    {
                        onConsole?.Invoke("End Playlists");
                        // Rebuilds Display with the new playlists and the favorites currently
                        // held.
                        createDisplay();
                        onUpdate?.Invoke();
                    }
                    else if (c.Contains("PlaylistCount"))
                    {
                        // For a line ending PlaylistCount=5 the count becomes 5, and after the
                        // loop BrowsePlaylists 1 5 is sent.
                        browsePlls = true;
                        string[] a = c.Split('=');
                        onConsole?.Invoke($"PlaylistCount {a[1]}");
                        _pllCount = Convert.ToInt32(a[1]);
                    }
                    else if (c.Contains("PlaylistsChanged"))
                    {
                        // As with FavoritesChanged, only a third word whose value contains True
                        // leads to a browse.
                        string[] a = c.Split(' ');
                        string[] x = a[2].Split('=');
                        if (!x[1].Contains("True"))
                            continue;
                        browsePlls = true;
                    }
                    else if (c.Contains("PlayState"))
                    {
                        // The state is the value part of the third word, as in PlayState=Paused.
                        // An unrecognised value leaves playState as it was, but onUpdate is still
                        // raised.
                        string[] x = c.Split(' ');
                        string[] y = x[2].Split('=');
                        switch (y[1])
                        {
                            case "Playing":
                                playState = playState.playing;
                                break;

                            case "Stopped":
                                playState = playState.stopped;
                                break;

                            case "Paused":
                                playState = playState.paused;
                                break;

                            default:
                                break;
                        }
                        onUpdate?.Invoke();
                    }
                    else if (c.Contains("Login Error") || c.Contains("Login required"))
                    {
                        // A login failure stops parsing of the rest of the chunk; browses already
                        // flagged still go out after the loop.
                        onInvalidLogin?.Invoke();
                        break;
                    }
                    else if (c.Contains("GetStatus=Done"))
                    {
                        // GetStatus=Done answers the last command Establish queues, and it closes
                        // the onBegin raised in Link.
                        onEnd?.Invoke();
                    }
                }
                // Browses are sent once per chunk, after every line is read, so several count or
                // changed lines in one chunk give a single request with the last count.
                if (browseFavs)
                {
                    onConsole?.Invoke("BrowseFavorites Thread");
                    sendCommand($"BrowseFavorites 1 {_favCount}");
                }
                if (browsePlls)
                {
                    onConsole?.Invoke("BrowsePlaylists Thread");
                    sendCommand($"BrowsePlaylists 1 {_pllCount}");
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                onException?.Invoke("parseRx", ex);
            }
        }

        /// <summary>
        /// Only queues the command; the write happens later on the Tx thread. A null command is
        /// queued as an empty one. The log line reads _client, so Link must have created it first.
        /// </summary>
        private void sendCommand(string command)
        {
            onConsole?.Invoke($"Tx:[{command}] C:{_client.isConnected}");
            onConsole?.Invoke($"sendTx {command}");
            try
            {
                _Tx.Enqueue(command ?? "");
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                onException?.Invoke("sendCommand", ex);
            }
        }

        /// <summary>
        /// Runs on the Tx queue thread for each dequeued command and adds the newline. A command
        /// dequeued while the socket isn't connected is discarded, not held for a reconnect.
        /// </summary>
        private void sendTx(string command)
        {
            if (!_client.isConnected)
                return;
            try
            {
                _client.Tx($"{command}\n");
            }
            catch (Exception ex)
            {
                onException?.Invoke("sendTX", ex);
            }
        }
    }
}
