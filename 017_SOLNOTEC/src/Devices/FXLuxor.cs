/*
 * Controls a lighting controller through JSON POSTs over HTTP and keeps a local cache of its
 * groups and themes. Link builds the base URL from an IP and runs Refresh, which reads the
 * controller name, then the group list, then each theme with its group levels. Every request goes
 * through restPost, which clears _badIp before sending and sets it when the reply status is not
 * OK; Refresh and the loaders check that flag to stop early. Groups and themes are held in
 * dictionaries keyed by the controller's index, and each entry's Next and Last point to its
 * neighbours in the controller's list order.
 */
using System;
using Crestron.SimplSharp;                          			// For Basic SIMPL# Classes
using Newtonsoft.Json;
using System.Collections.Generic;
using SOLNOTEC.Support;
using Newtonsoft.Json.Serialization;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Http;

namespace SOLNOTEC.Devices
{
    public class FXLuxor
    {

        /// <summary>
        /// Every callback is invoked with ?. so any of them may be left unassigned.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onInvalidIPAddress;
        public Action onBegin;
        public Action onEnd;

        /// <summary>
        /// Cached state of one group; Next and Last hold the group numbers of its neighbours in the
        /// controller's list, for stepping through groups in a loop.
        /// </summary>
        public class FXLGroup
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public int Intensity { get; set; }
            public int Next { get; set; }
            public int Last { get; set; }
            public override string ToString()
            {
                return string.Format("Group:{0} {1} {2}", Index, Name, Intensity);
            }
        }

        public class FXLTheme
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
            /// <summary>
            /// Filled by getThemes with one entry per group the theme sets, named from the Groups
            /// cache.
            /// </summary>
            public List<FXLThemeGroup> Groups { get; set; } = new List<FXLThemeGroup>();
            public int Next { get; set; }
            public int Last { get; set; }
            public override string ToString()
            {
                return string.Format("Theme:{0} {1} {2}", Index, Name, Active);
            }
        }
        /// <summary>
        /// Inside FXLuxor this nested name hides the namespace-level FXLThemeGroup below, so code
        /// here builds this Index/Name/Intensity form while FXLThemeGroups.Groups holds the
        /// GroupNumber/Intensity/Color form.
        /// </summary>
        public class FXLThemeGroup
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public int Intensity { get; set; }
        }


        public Dictionary<int, FXLGroup> Groups { get; set; } = new Dictionary<int, FXLGroup>();

        public Dictionary<int, FXLTheme> Themes { get; set; } = new Dictionary<int, FXLTheme>();

        HttpClient _client { get; set; } = new HttpClient();
        SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();

        public string Controller { get; set; }
        public int Intensity { get; set; }

        string _ip { get; set; }

        /// <summary>
        /// Reflects only the latest request: restPost clears it before each call and sets it on a
        /// non-OK status, and the invalid-connection handler added in Link also sets it.
        /// </summary>
        bool _badIp { get; set; } = false;
        public void Link(string ip)
        {
            try
            {
                onConsole?.Invoke("FXL Link " + ip);
                _ip = ip;
                if (string.IsNullOrEmpty(_ip))
                {
                    onInvalidIPAddress?.Invoke();
                    return;
                }
                // += copies the delegate values held at this moment, so handlers assigned to these
                // callbacks after Link never reach _restClient; each further Link without UnLink
                // adds them again.
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;
                _restClient.onInvalidUri += onInvalidIPAddress;
                _restClient.onInvalidConnection += delegate
                {
                    onConsole?.Invoke("Invalid Connection encountered");
                    onInvalidIPAddress?.Invoke();
                    _badIp = true;
                };
                _restClient.Link(_client, "http://" + _ip + "/", 180, "application/json");
                Refresh();
            }
            catch (Exception e)
            {
                onException?.Invoke("FXL Link", e);
            }
        }
        /// <summary>
        /// Drops both clients together with the handlers Link attached to them; Link must run again
        /// before any request can succeed.
        /// </summary>
        public void UnLink()
        {
            onConsole?.Invoke("FXL UnLink");
            _restClient?.Dispose();
            _restClient = new SOLNOTECHttp();
            _client?.Dispose();
            _client = new HttpClient();
        }

        /// <summary>
        /// getController runs first and doubles as a connection check: if it flagged _badIp, groups
        /// and themes keep their old contents and onEnd is not raised. getThemes must follow
        /// getGroups because it looks up group names in Groups.
        /// </summary>
        public void Refresh()
        {
            try
            {
                onConsole?.Invoke("FXL Refresh");
                onBegin?.Invoke();
                getController();
                if (_badIp)
                    return;
                getGroups();
                getThemes();
                onEnd?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("FXL Refresh", e);
            }
        }
        void getController()
        {
            try
            {
                onConsole?.Invoke("FXL getController");
                var x = restPost<FXLControllerName>("ControllerName");
                // On a failed request the name is blanked instead of being read from x, which may
                // hold no reply.
                Controller = (!_badIp) ? x.Controller : "";
            }
            catch (Exception e)
            {
                onException?.Invoke("FXL getController", e);
            }
        }
        void getGroups()
        {
            onConsole?.Invoke("FXL getGroups");
            try
            {
                var groups = restPost<FXLGroupList>("GroupListGet");
                if (_badIp)
                    return;
                // The cache is rebuilt from scratch; a group number repeated in the reply reuses
                // one entry and the later row's values win.
                Groups.Clear();
                for (int i = 0; i < groups.GroupList.Count; i++)
                {
                    var gl = groups.GroupList[i];
                    if (!Groups.ContainsKey(gl.Grp))
                        Groups.Add(gl.Grp, new FXLGroup());
                    Groups[gl.Grp].Index = gl.Grp;
                    Groups[gl.Grp].Name = gl.Name;
                    Groups[gl.Grp].Intensity = gl.Inten;
                    // Neighbours wrap around the reply order. Example: list 3, 7, 9 gives group 3
                    // Next 7 Last 9, and group 9 Next 3 Last 7; a one-entry list points to itself
                    // both ways.
                    Groups[gl.Grp].Next = (i == groups.GroupList.Count - 1) ? groups.GroupList[0].Grp : groups.GroupList[i + 1].Grp;
                    Groups[gl.Grp].Last = (i == 0) ? groups.GroupList[groups.GroupList.Count - 1].Grp : groups.GroupList[i - 1].Grp;
                    onConsole?.Invoke(string.Format("{0:000}:{1}:{2}:{3}", gl.Grp, gl.Name, Groups[gl.Grp].Last, Groups[gl.Grp].Next));
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("FXL getGroups", e);
            }
        }

        void getThemes()
        {
            try
            {
                onConsole?.Invoke("FXL getThemes");
                var themes = restPost<FXLThemeList>("ThemeListGet");
                if (_badIp)
                    return;
                // Each theme costs one more ThemeGet request, so n themes take n + 1 requests;
                // neighbour links wrap the same way as in getGroups.
                Themes.Clear();
                for (int i = 0; i < themes.ThemeList.Count; i++)
                {
                    var t = themes.ThemeList[i];
                    if (!Themes.ContainsKey(t.ThemeIndex))
                        Themes.Add(t.ThemeIndex, new FXLTheme());
                    Themes[t.ThemeIndex].Active = (t.OnOff != 0);
                    Themes[t.ThemeIndex].Index = t.ThemeIndex;
                    Themes[t.ThemeIndex].Name = t.Name;
                    Themes[t.ThemeIndex].Next = (i == themes.ThemeList.Count - 1) ? themes.ThemeList[0].ThemeIndex : themes.ThemeList[i + 1].ThemeIndex;
                    Themes[t.ThemeIndex].Last = (i == 0) ? themes.ThemeList[themes.ThemeList.Count - 1].ThemeIndex : themes.ThemeList[i - 1].ThemeIndex;
                    onConsole?.Invoke(string.Format("{0:00}:{1}:{2}:{3}:{4}", t.ThemeIndex, t.OnOff, t.Name, Themes[t.ThemeIndex].Last, Themes[t.ThemeIndex].Next));
                    var tg = restPost<FXLThemeGroups>("ThemeGet", new FXLThemeGet() { ThemeIndex = t.ThemeIndex });
                    foreach (var g in tg.Groups)
                    {
                        onConsole?.Invoke(string.Format("    {0:000}:{1}", g.GroupNumber, g.Intensity));
                        // Groups[...] throws KeyNotFoundException when a theme names a group
                        // absent from the group list; the catch below then ends the loop, so later
                        // themes are not loaded.
                        Themes[t.ThemeIndex].Groups.Add(new FXLThemeGroup() { Index = g.GroupNumber, Name = Groups[g.GroupNumber].Name, Intensity = g.Intensity });
                    }
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("FXL getThemes", e);
            }
        }

        /// <summary>
        /// Only records the value in Intensity; no request is sent.
        /// </summary>
        public void setIntensity(int intensity)
        {
            onConsole?.Invoke(string.Format("setIntensity {0}", intensity));
            Intensity = intensity;
        }
        /// <summary>
        /// Sends one group's level, defaulting to 0; unlike allOn and allOff it leaves the Groups
        /// cache unchanged.
        /// </summary>
        public void setGroup(int group, int intensity = 0)
        {
            onConsole?.Invoke(string.Format("setGroup {0}:{1}", group, intensity));
            restPost<FXLStatus>("IlluminateGroup", new FXLGroupSet() { GroupNumber = group, Intensity = intensity });
        }

        /// <summary>
        /// Maps state to OnOff 1 or 0; Themes[theme].Active is not updated here.
        /// </summary>
        public void setTheme(int theme, bool state)
        {
            onConsole?.Invoke(string.Format("setTheme {0}:{1}", theme, state));
            restPost<FXLStatus>("IlluminateTheme", new FXLThemeSet() { OnOff = state ? 1 : 0, ThemeIndex = theme });
        }

        /// <summary>
        /// Cached intensities become 100 whatever status the controller returned; allOff does the
        /// same with 0.
        /// </summary>
        public void allOn()
        {
            onConsole?.Invoke("allOn");
            restPost<FXLStatus>("IlluminateAll");
            foreach (var g in Groups.Values)
            {
                g.Intensity = 100;
            }
        }

        public void allOff()
        {
            onConsole?.Invoke("allOff");
            restPost<FXLStatus>("ExtinguishAll");
            foreach (var g in Groups.Values)
            {
                g.Intensity = 0;
            }
        }


        /// <summary>
        /// Posts json, or an empty object when null so a body is always sent, to endpoint plus
        /// ".json". On OK the reply is returned at once; any other status, 404 included, raises
        /// onInvalidIPAddress and sets _badIp but still returns x. If the call throws, the
        /// exception is reported and default(T) comes back, which is null for the reply classes
        /// here.
        /// </summary>
        T restPost<T>(string endpoint, object json = null)
        {
            onConsole?.Invoke("restPost " + endpoint);
            _badIp = false;
            T x = default(T);
            try
            {
                var p = json ?? new object();

                x = _restClient.postJSON<T>(endpoint + ".json", p, 3);
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return x;
                    case HttpStatusCode.NotFound:
                        onInvalidIPAddress?.Invoke();
                        _badIp = true;
                        break;
                    default:
                        onInvalidIPAddress?.Invoke();
                        _badIp = true;
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("restPost", e);
            }
            return x;
        }
    }
    /// <summary>
    /// Reply type that setGroup, setTheme, allOn and allOff all pass to restPost.
    /// </summary>
    public class FXLStatus
    {
        public int Status { get; set; }
    }
    public class FXLControllerName
    {
        public int Status { get; set; }
        public string Controller { get; set; }
        public string ConnType { get; set; }
        public int RSSI { get; set; }
    }
    public class FXLGroupList
    {
        public int S0tatus { get; set; }

        public List<FXLGroupEntry> GroupList {get;set;}
    }
    /// <summary>
    /// One row of the GroupListGet reply; getGroups reads Grp, Name and Inten.
    /// </summary>
    public class FXLGroupEntry
    {
        public string Name { get; set; }
        public int Grp { get; set; }
        public int Inten { get; set; }
        public int Colr { get; set; }
        public override string ToString()
        {
            return string.Format("{0:000}:{1}", Grp, Name);
        }
    }
    public class FXLThemeList
    {
        public int Status { get; set; }
        public int Restricted { get; set; }
        public List<FXLThemeEntry> ThemeList { get; set; }
    }
    public class FXLThemeEntry
    {
        public string Name { get; set; }
        public int ThemeIndex { get; set; }
        public int OnOff { get; set; }
        public override string ToString()
        {
            return string.Format("{0:00}:{1}", ThemeIndex, Name);
        }
    }
    public class FXLThemeGroups
    {
        public int Status { get; set; }
        public List<FXLThemeGroup> Groups{ get; set; }
    }
    /// <summary>
    /// Namespace-level group entry of a ThemeGet reply, distinct from the nested
    /// FXLuxor.FXLThemeGroup; getThemes reads GroupNumber and Intensity.
    /// </summary>
    public class FXLThemeGroup
    {
        public int GroupNumber { get; set; }
        public int Intensity { get; set; }

        public int Color { get; set; }
    }
    public class FXLThemeGet
    {
        public int ThemeIndex { get; set; }
    }

    /// <summary>
    /// Body for IlluminateGroup, built by setGroup.
    /// </summary>
    public class FXLGroupSet
    {
        public int GroupNumber { get; set; }
        public int Intensity { get; set; }
    }
    /// <summary>
    /// Body for IlluminateTheme; OnOff is 1 for on and 0 for off.
    /// </summary>
    public class FXLThemeSet
    {
        public int ThemeIndex { get; set; }
        public int OnOff { get; set; }
    }
}
