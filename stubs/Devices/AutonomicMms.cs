// Stand-in for an Autonomic Mirage Media Server (006): its line-based TCP control protocol on 127.0.0.1 (commands end
// with a newline, answers with CRLF). It answers `BrowseInstances` (BeginInstances, one player a line, EndInstances),
// `BrowseFavorites <first> <count>` / `BrowsePlaylists <first> <count>` (BeginFavorites Total=N, `  Favorite {guid}
// "name"` lines, EndFavorites; the same for playlists), `SubscribeEvents` (the current FavoritesCount, PlaylistCount and
// PlayState as `ReportState <player> Name=Value`, then every change), `GetStatus` (GetStatus=Done), `Login <user>
// <password>` (`Login Error` for a wrong pair; with a login set, `Login required` until one is given), `RecallPreset
// <guid> Now` / `PlayPlaylist <guid> Now` (the player plays), `Play`, `Pause`, `Stop`; commands match in any case. Each
// answer goes out in one write. The lists and the play state are kept in memory, and every line received is recorded.
// `Devices.exe AutonomicMms [port]` serves it; tests start it in-process with AutonomicMms.Start(port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class AutonomicMms : IDisposable
    {
        public class Entry
        {
            public string Guid;
            public string Name;
        }

        public List<string> Instances { get; } = new List<string> { "Player_A", "Player_B" };
        public List<Entry> Favorites { get; } = new List<Entry>
        {
            new Entry { Guid = "2d7a5c1e-0001-4f6b-9a51-3c0e2f1a7b01", Name = "Jazz Classics" },
            new Entry { Guid = "2d7a5c1e-0002-4f6b-9a51-3c0e2f1a7b02", Name = "Morning News" },
            new Entry { Guid = "2d7a5c1e-0003-4f6b-9a51-3c0e2f1a7b03", Name = "Rock Radio" }
        };
        public List<Entry> Playlists { get; } = new List<Entry>
        {
            new Entry { Guid = "7f3e9b20-0001-4c2d-8e11-5a6b7c8d9e01", Name = "Dinner Party" },
            new Entry { Guid = "7f3e9b20-0002-4c2d-8e11-5a6b7c8d9e02", Name = "Workout" }
        };
        /// <summary>Empty: no login needed.</summary>
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string PlayState { get; private set; } = "Stopped";
        /// <summary>The guid last recalled or played.</summary>
        public string Playing { get; private set; }

        /// <summary>The lines received so far, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }
        readonly List<string> _received = new List<string>();

        public int Port { get; }
        readonly TcpListener _listener;
        readonly List<Client> _clients = new List<Client>();

        AutonomicMms(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        public static AutonomicMms Start(int port = 0) { return new AutonomicMms(port); }

        public static void Run(int port)
        {
            using (var mms = Start(port > 0 ? port : 5004))
            {
                Console.WriteLine("Autonomic MMS on 127.0.0.1:" + mms.Port + ", players " + string.Join(", ", mms.Instances)
                    + "; favorites " + string.Join(", ", mms.Favorites.Select(f => f.Name)) + "; playlists " + string.Join(", ", mms.Playlists.Select(p => p.Name)));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Adds a favorite and tells the subscribed clients that the favorites changed.</summary>
        public void AddFavorite(string name)
        {
            lock (this) Favorites.Add(new Entry { Guid = Guid.NewGuid().ToString(), Name = name });
            report(c => "ReportState " + c.Instance + " FavoritesCount=" + Favorites.Count + "\r\nReportState " + c.Instance + " FavoritesChanged=True\r\n");
        }

        public void Dispose()
        {
            try { _listener.Stop(); } catch (Exception) { }
            lock (_clients) foreach (var client in _clients) client.Close();
        }

        void accept()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                var client = new Client(this, tcp);
                lock (_clients) _clients.Add(client);
                new Thread(client.Serve) { IsBackground = true }.Start();
            }
        }

        void report(Func<Client, string> text)
        {
            lock (_clients) foreach (var client in _clients.Where(c => c.Subscribed)) client.Send(text(client));
        }

        void play(string state, string guid = null)
        {
            lock (this)
            {
                PlayState = state;
                if (guid != null) Playing = guid;
            }
            report(c => "ReportState " + c.Instance + " PlayState=" + state + "\r\n");
        }

        static string browse(string kind, List<Entry> entries, string[] words)
        {
            var first = words.Length > 1 ? int.Parse(words[1]) : 1;
            var count = words.Length > 2 ? int.Parse(words[2]) : entries.Count;
            var text = new StringBuilder("Begin" + kind + "s Total=" + entries.Count + "\r\n");
            foreach (var entry in entries.Skip(first - 1).Take(count))
                text.Append("  " + kind + " {" + entry.Guid + "} \"" + entry.Name + "\"\r\n");
            return text + "End" + kind + "s\r\n";
        }

        class Client
        {
            readonly AutonomicMms _mms;
            readonly TcpClient _tcp;
            public string Instance = "";
            public bool Subscribed;
            bool _loggedIn;

            public Client(AutonomicMms mms, TcpClient tcp) { _mms = mms; _tcp = tcp; }

            public void Close() { try { _tcp.Close(); } catch (Exception) { } }

            public void Send(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                try { lock (this) _tcp.GetStream().Write(bytes, 0, bytes.Length); } catch (Exception) { }
            }

            public void Serve()
            {
                try
                {
                    using (var reader = new StreamReader(_tcp.GetStream(), Encoding.UTF8))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            if (line.Length == 0) continue;
                            lock (_mms._received) _mms._received.Add(line);
                            var text = answer(line);
                            if (!string.IsNullOrEmpty(text)) Send(text);
                        }
                    }
                }
                catch (Exception) { }
                lock (_mms._clients) _mms._clients.Remove(this);
            }

            string answer(string line)
            {
                var words = line.Split(' ');
                var mms = _mms;
                bool needsLogin = !string.IsNullOrEmpty(mms.Username) && !_loggedIn;
                switch (words[0].ToLowerInvariant())
                {
                    case "browseinstances":
                        return "BeginInstances\r\n" + string.Join("", mms.Instances.Select(i => i + "\r\n")) + "EndInstances\r\n";
                    case "setinstance":
                        Instance = words.Length > 1 ? words[1] : "";
                        return null;
                    case "login":
                        _loggedIn = words.Length > 2 && words[1] == mms.Username && words[2] == mms.Password;
                        return _loggedIn ? null : "Login Error\r\n";
                }
                if (needsLogin && !words[0].StartsWith("Set", StringComparison.OrdinalIgnoreCase)) return "Login required\r\n";
                lock (mms)
                {
                    switch (words[0].ToLowerInvariant())
                    {
                        case "subscribeevents":
                            Subscribed = true;
                            return "ReportState " + Instance + " FavoritesCount=" + mms.Favorites.Count + "\r\nReportState " + Instance + " PlaylistCount="
                                + mms.Playlists.Count + "\r\nReportState " + Instance + " PlayState=" + mms.PlayState + "\r\n";
                        case "getstatus":
                            return "GetStatus=Done\r\n";
                        case "browsefavorites":
                            return browse("Favorite", mms.Favorites, words);
                        case "browseplaylists":
                            return browse("Playlist", mms.Playlists, words);
                    }
                }
                var guid = words.Length > 1 ? words[1].Trim('{', '}') : "";
                switch (words[0].ToLowerInvariant())
                {
                    case "recallpreset":
                        if (!mms.Favorites.Any(f => f.Guid == guid)) return "RecallPreset Error\r\n";
                        mms.play("Playing", guid);
                        return null;
                    case "playplaylist":
                        if (!mms.Playlists.Any(p => p.Guid == guid)) return "PlayPlaylist Error\r\n";
                        mms.play("Playing", guid);
                        return null;
                    case "play": mms.play("Playing"); return null;
                    case "pause": mms.play("Paused"); return null;
                    case "stop": mms.play("Stopped"); return null;
                }
                // The client type, version, host, XML mode and encoding are taken without an answer.
                return null;
            }
        }
    }
}
