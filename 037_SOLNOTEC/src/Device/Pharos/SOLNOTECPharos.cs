/*
 * Drives the lighting controller whose JSON API sits under /pharos/api/v1/. It loads the
 * controller's fixtures, groups, scenes, timelines and triggers into dictionaries keyed by number,
 * and sends start, release, pause, resume, trigger and override commands. Link stores the address,
 * credentials and feature switches, wires this object's callbacks into the SOLNOTECHttp wrapper,
 * links the wrapper to the HttpClient and then runs Refresh. Refresh runs fixed steps in order,
 * and each step reads http.Response.StatusCode after its request. A 401 leads to
 * Step_Authentication, which installs a bearer token. Loaded items are announced through onAdd,
 * and the action methods look items up in the dictionaries that the last Refresh filled.
 */
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace SOLNOTEC.Device.Pharos
{
    /// <summary>
    /// The callbacks onConsole, onException, onBegin, onEnd, onAdd and onInvalidLogin are used here
    /// without being declared, so they come from the base class.
    /// </summary>
    public class SOLNOTECPharos : BaseClass.SOLNOTECBaseActions
    {
        public Action onInvalidUrl;
        public Action onInvalidConnection;
        private string _serverUrl;
        private string _username;
        private string _password;
        private bool _testing;
        private string _token;
        /// <summary>
        /// _useFixtures starts true while the other collections start false, which matches Link's
        /// parameter defaults.
        /// </summary>
        private bool _useFixtures = true;
        private bool _useGroups;
        private bool _useScenes;
        private bool _useTimelines;
        private bool _useTriggers;
        /// <summary>
        /// A single HttpClient lives as long as this object, and Dispose releases it after the http
        /// wrapper.
        /// </summary>
        private HttpClient _hc = new HttpClient();
        private SOLNOTECHttp _http = new SOLNOTECHttp();
        /// <summary>
        /// Each dictionary is keyed by the item's controller number. Its Refresh step clears it and
        /// then refills it.
        /// </summary>
        private Dictionary<int, PharosFixture> _fixtures = new Dictionary<int, PharosFixture>();
        private Dictionary<int, PharosGroup> _groups = new Dictionary<int, PharosGroup>();
        private Dictionary<int, PharosScene> _scenes = new Dictionary<int, PharosScene>();
        private Dictionary<int, PharosTrigger> _triggers = new Dictionary<int, PharosTrigger>();
        private Dictionary<int, PharosTimeline> _timelines = new Dictionary<int, PharosTimeline>();
        public Dictionary<int, PharosFixture> Fixtures
        {
            get { return _fixtures; }
            set { _fixtures = value; }
        }
        public Dictionary<int, PharosGroup> Groups
        {
            get { return _groups; }
            set { _groups = value; }
        }
        public Dictionary<int, PharosScene> Scenes
        {
            get { return _scenes; }
            set { _scenes = value; }
        }
        public Dictionary<int, PharosTrigger> Triggers
        {
            get { return _triggers; }
            set { _triggers = value; }
        }
        public Dictionary<int, PharosTimeline> Timelines
        {
            get { return _timelines; }
            set { _timelines = value; }
        }
        /// <summary>
        /// Set from the name of the first entry in the controllers reply during Refresh.
        /// </summary>
        private string _Controller;
        public string Controller
        {
            get { return _Controller; }
            set { _Controller = value; }
        }
        public SOLNOTECPharos() { }
        /// <summary>
        /// These are private shorthands over the fields. log maps to _testing and decides whether
        /// console output is forwarded.
        /// </summary>
        string serverUrl { get => _serverUrl; set => _serverUrl = value; }
        string username { get => _username; set => _username = value; }
        string password { get => _password; set => _password = value; }
        bool log { get => _testing; set => _testing = value; }
        string token { get => _token; set => _token = value; }
        bool usFixtures { get => _useFixtures; set => _useFixtures = value; }
        bool usGroups { get => _useGroups; set => _useGroups = value; }
        bool usScenes { get => _useScenes; set => _useScenes = value; }
        bool usTimelines { get => _useTimelines; set => _useTimelines = value; }
        bool usTriggers { get => _useTriggers; set => _useTriggers = value; }
        HttpClient hc { get => _hc; set => _hc = value; }
        SOLNOTECHttp http { get => _http; set => _http = value; }

        /// <summary>
        /// Disposes the http wrapper before the HttpClient it was linked to, then lets the base
        /// class finish.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(">>>> DISPOSED");
            http?.Dispose();
            hc?.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Returns true only if the wrapper links and the whole Refresh succeeds. Any exception is
        /// reported as "Link" and yields false. The ip is pasted into the URL, so a host name or a
        /// host:port string works as well as an address.
        /// </summary>
        public bool Link(string ip, string username, string password, bool testing = false, bool useFixtures = true, bool useGroups = false, bool useScenes = false, bool useTimelines = false, bool useTriggers = false)
        {
            try
            {
                onConsole?.Invoke("Pharos Linking: " + ip);
                this.serverUrl = ip;
                this.log = testing;
                this.username = username;
                this.password = password;
                this.usFixtures = useFixtures;
                this.usGroups = useGroups;
                this.usScenes = useScenes;
                this.usTimelines = useTimelines;
                this.usTriggers = useTriggers;
                onBegin?.Invoke();
                // Console output from the wrapper is forwarded only in testing mode, while
                // exceptions and connection callbacks are always forwarded.
                if (log)
                {
                    http.onConsole += onConsole;
                }
                // These lines combine the delegates held at this moment. Handlers attached to
                // onConsole, onException, onInvalidUrl or onInvalidConnection after Link are not
                // forwarded from http, and each further call to Link adds the current ones again.
                http.onException += onException;
                http.onInvalidUri += onInvalidUrl;
                http.onInvalidConnection += onInvalidConnection;
                // After this call, the steps pass only short relative paths such as "system" or
                // "timelines" to the wrapper.
                if (!http.Link(hc, "http://" + serverUrl + "/pharos/api/v1/", 180))
                {
                    return false;
                }
                // Credentials are not sent up front. Step_Ping inside Refresh authenticates only
                // when the controller answers 401.
                return Refresh();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Link", ex);
            }
            return false;
        }
        /// <summary>
        /// Stops at the first step that returns false. For example, a failure in Step_Scenes leaves
        /// fixtures and groups freshly loaded while timelines and triggers keep their previous
        /// contents. onBegin fires on every call, but onEnd fires only after every step has
        /// succeeded.
        /// </summary>
        public bool Refresh()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Refresh");
                onBegin?.Invoke();
                // Ping runs first because it is the only step that retries after authenticating.
                // Later steps that meet a 401 authenticate but still report failure, so Refresh
                // must be run again.
                if (!Step_Ping())
                {
                    return false;
                }
                if (!Step_Controller())
                {
                    return false;
                }
                if (!Step_API())
                {
                    return false;
                }
                if (!Step_Fixtures())
                {
                    return false;
                }
                // Every loaded fixture gets an add request. Step_FixtureAdd returns nothing, so a
                // failed add does not stop the refresh.
                foreach (var fixture in Fixtures)
                {
                    Step_FixtureAdd(fixture.Key);
                }
                if (!Step_Groups())
                {
                    return false;
                }
                if (!Step_Scenes())
                {
                    return false;
                }
                if (!Step_Timelines())
                {
                    return false;
                }
                if (!Step_Triggers())
                {
                    return false;
                }
                onEnd?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Running Pharos Refresh", ex);
            }
            return false;
        }
        /// <summary>
        /// Posts the stored username and password. On 200, the default headers are cleared and the
        /// returned token is added as bearer authentication. 404 raises onInvalidConnection, 401
        /// raises onInvalidLogin, and any other status returns false with no callback.
        /// </summary>
        private bool Step_Authentication()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Authentication");
                var obj = new PharosJSONpostToken { username = username, password = password };
                var resp = http.postJSON<PharosJSONToken>("authentication/user", obj, 3);
                if (http.Response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    token = resp.token;
                    http.ClearDefaultHeaders();
                    http.AddBearerAuthentication(token);
                    return true;
                }
                else if (http.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    onInvalidConnection?.Invoke();
                }
                else if (http.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    onInvalidLogin?.Invoke();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Running Pharos Authentication", ex);
            }
            return false;
        }
        /// <summary>
        /// Loops until the system request gets a final answer. 200 returns true, 404 or any
        /// unlisted status raises onInvalidConnection and returns false, and 401 authenticates and
        /// asks again. For example, 401 followed by 200 authenticates once and returns true, while
        /// a failed authentication ends the loop with false.
        /// </summary>
        private bool Step_Ping()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Ping");
                while (true)
                {
                    http.getJSON<PharosJSONgetSystem>("system", 3);
                    switch (http.Response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.NotFound:
                            onInvalidConnection?.Invoke();
                            return false;
                        case System.Net.HttpStatusCode.OK:
                            return true;
                        case System.Net.HttpStatusCode.Unauthorized:
                            if (!Step_Authentication()) { return false; }
                            break;
                        default:
                            onInvalidConnection?.Invoke();
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Running Pharos Ping", ex);
            }
            return false;
        }
        /// <summary>
        /// Keeps only the first controller's name. An empty list throws inside the try, is reported
        /// through onException, and the step returns false. Statuses other than 200 and 404 return
        /// false with no callback.
        /// </summary>
        private bool Step_Controller()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Controller Info");
                var obj = http.getJSON<PharosJSONgetControllers>("controllers", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        Controller = obj.controllers[0].name;
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Running Pharos Controller Info", ex);
            }
            return false;
        }
        /// <summary>
        /// The reply body is ignored, and 200 and 404 both count as success, so a controller
        /// without this endpoint still passes. A 401 authenticates for later calls, but this step
        /// still returns false.
        /// </summary>
        private bool Step_API()
        {
            try
            {
                onConsole?.Invoke("Running Pharos API");
                http.getJSON<PharosJSONgetAPI>("api", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        return true;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Running Pharos Controller Info", ex);
            }
            return false;
        }
        /// <summary>
        /// Fixtures is cleared even when fixtures are disabled, so switching them off and
        /// refreshing empties the dictionary. Here 404 counts as success with nothing loaded,
        /// unlike the group, scene, timeline and trigger steps.
        /// </summary>
        private bool Step_Fixtures()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Fixtures. ENABLED: " + usFixtures);
                Fixtures.Clear();
                if (!usFixtures)
                {
                    return true;
                }
                var obj = http.getJSON<List<PharosJSONgetFixture>>("furniture/fixtures", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        foreach (var fixture in obj)
                        {
                            // Entries numbered 0 are skipped. Any other number becomes the key,
                            // the ID and part of the name, so 12 gives "Pharos Fixture 12" with ID
                            // "12".
                            if (fixture.number != 0)
                            {
                                var newdevice = new PharosFixture
                                {
                                    Name = "Pharos Fixture " + fixture.number,
                                    Number = fixture.number,
                                    Category = BaseClass.SOLNOTECLightCat.colorHSV,
                                    Manufacturer = fixture.manufacturer,
                                    Model = "Intelligent Lighting",
                                    ID = "" + fixture.number,
                                    isDimmable = true,
                                    isCCT = false,
                                    isColor = true
                                };
                                // Only fixtures get the console and exception callbacks. Groups,
                                // scenes, timelines and triggers are created without them.
                                if (log)
                                {
                                    newdevice.onConsole += onConsole;
                                }
                                newdevice.onException += onException;
                                // Dictionary.Add throws on a repeated number. The exception is
                                // caught below, the step returns false, and fixtures added before
                                // it stay in place.
                                Fixtures.Add(fixture.number, newdevice);
                                onAdd?.Invoke(newdevice);
                            }
                        }
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        return true;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Fixtures", ex);
            }
            return false;
        }
        /// <summary>
        /// Requests the add path for one fixture number and discards the reply. 404 raises
        /// onInvalidConnection, and any other non-200 status passes silently.
        /// </summary>
        private void Step_FixtureAdd(int number)
        {
            try
            {
                onConsole?.Invoke("Adding Fixture: " + number);
                http.getJSON<PharosJSONgetFixAdd>("furniture/fixtures/" + number + "/add/", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        return;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Fixtures", ex);
            }
        }
        /// <summary>
        /// Loads groups when enabled. 404 raises onInvalidConnection and returns false, while 401
        /// authenticates and then returns false, so the caller must refresh again.
        /// </summary>
        private bool Step_Groups()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Groups. ENABLED: " + usGroups);
                Groups.Clear();
                if (!usGroups)
                {
                    return true;
                }
                var obj = http.getJSON<PharosJSONgetGroups>("groups", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        foreach (var group in obj.groups)
                        {
                            // Unnamed groups and group 0 are skipped. The group's level, cast to
                            // short, becomes the starting intensity I.
                            if (!String.IsNullOrEmpty(group.name) && group.num != 0)
                            {
                                var newgroup = new PharosGroup
                                {
                                    Name = "PHARUS " + group.name,
                                    Number = group.num,
                                    I = (short)group.level,
                                    Category = BaseClass.SOLNOTECLightCat.colorHSV,
                                    Manufacturer = "Example Controls",
                                    Model = "Pharos Group",
                                    ID = "group" + group.num,
                                    isDimmable = true,
                                    isCCT = false,
                                    isColor = true
                                };
                                Groups.Add(group.num, newgroup);
                                onAdd?.Invoke(newgroup);
                            }
                        }
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Fixtures", ex);
            }
            return false;
        }
        /// <summary>
        /// Scenes come from the cuestacks endpoint and are added as switched, non-dimmable,
        /// non-colour items.
        /// </summary>
        private bool Step_Scenes()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Scenes. ENABLED: " + usScenes);
                Scenes.Clear();
                if (!usScenes)
                {
                    return true;
                }
                var obj = http.getJSON<PharosJSONgetScenes>("cuestacks", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        foreach (var scene in obj.scenes)
                        {
                            // Uses the same filter as groups. Scene 5 named Lobby becomes "Scene 5
                            // Lobby" with ID "scene5".
                            if (!String.IsNullOrEmpty(scene.name) && scene.num != 0)
                            {
                                var newscene = new PharosScene
                                {
                                    Name = $"Scene {scene.num} {scene.name}",
                                    Number = scene.num,
                                    Category = BaseClass.SOLNOTECLightCat.switched,
                                    Manufacturer = "Example Controls",
                                    Model = "Pharos Scene",
                                    ID = "scene" + scene.num,
                                    isDimmable = false,
                                    isCCT = false,
                                    isColor = false,
                                };
                                Scenes.Add(scene.num, newscene);
                                onAdd?.Invoke(newscene);
                            }
                        }
                        onConsole?.Invoke("Running Pharos Scene End. Count: " + Scenes.Count);
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Scene", ex);
            }
            return false;
        }
        #region Timelines
        /// <summary>
        /// The number must be a key in Timelines from the last Refresh. Otherwise the indexer
        /// throws KeyNotFoundException to the caller, because this lookup sits outside the try in
        /// Step_TimelineAction.
        /// </summary>
        public void startTimeline(int timeline)
        {
            startTimeline(Timelines[timeline]);
        }
        public void startTimeline(IPharosDevice timeline)
        {
            Step_TimelineAction(timeline, "start");
        }
        public void releaseTimeline(int timeline)
        {
            releaseTimeline(Timelines[timeline]);
        }
        public void releaseTimeline(IPharosDevice timeline)
        {
            Step_TimelineAction(timeline, "release");
        }
        public void pauseTimeline(int timeline)
        {
            pauseTimeline(Timelines[timeline]);
        }
        public void pauseTimeline(IPharosDevice timeline)
        {
            Step_TimelineAction(timeline, "pause");
        }
        public void resumeTimeline(int timeline)
        {
            resumeTimeline(Timelines[timeline]);
        }
        public void resumeTimeline(IPharosDevice timeline)
        {
            Step_TimelineAction(timeline, "resume");
        }
        /// <summary>
        /// Posts the action word and the item's number to timelines. A 401 authenticates for the
        /// next call, but the action itself is not resent. A null timeline fails on timeline.Number
        /// inside the try and is reported through onException.
        /// </summary>
        private void Step_TimelineAction(IPharosDevice timeline, string action)
        {
            try
            {
                onConsole?.Invoke($"Running Pharos Timeline Action Timeline: {timeline} Action: {action}");
                http.postNoResponse("timelines", new PharosJSONpostTimeline
                {
                    action = action,
                    num = timeline.Number
                }, 3);
                if (http.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Step_Authentication();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Timeline Action", ex);
            }
        }
        #endregion
        /// <summary>
        /// Timelines are filtered by name only, so number 0 is kept here, unlike groups and scenes.
        /// </summary>
        private bool Step_Timelines()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Timelines. ENABLED: " + usTimelines);
                Timelines.Clear();
                if (!usTimelines)
                {
                    return true;
                }
                var rtimelines = http.getJSON<PharosJSONgetTimelines>("timelines", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        foreach (var timeline in rtimelines.timelines)
                        {
                            if (!String.IsNullOrEmpty(timeline.name))
                            {
                                var newtimeline = new PharosTimeline
                                {
                                    Name = "Timeline " + timeline.name,
                                    Number = timeline.num,
                                    Category = BaseClass.SOLNOTECLightCat.switched,
                                    Manufacturer = "Example Controls",
                                    Model = "Pharos Timeline",
                                    ID = "timeline" + timeline.num,
                                    isDimmable = false,
                                    isCCT = false,
                                    isColor = false,
                                };
                                Timelines.Add(timeline.num, newtimeline);
                                onAdd?.Invoke(newtimeline);
                            }
                        }
                        // Next and Last are the neighbouring items' numbers, in the order listed.
                        var items = new List<PharosTimeline>(Timelines.Values);
                        // The links wrap at both ends. With numbers 4, 7 and 9, Next becomes 7, 9,
                        // 4 and Last becomes 9, 4, 7. A single item points to itself both ways,
                        // and an empty dictionary skips the loop, so the modulo never divides by
                        // zero.
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].Next = items[(i + 1) % items.Count].Number;
                            items[i].Last = items[(i + items.Count - 1) % items.Count].Number;
                            onConsole?.Invoke($"Run: {i} : {items[i]}");
                        }
                        onConsole?.Invoke("Running Pharos Timelines End. Count: " + Timelines.Count);
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Timelines", ex);
            }
            return false;
        }
        /// <summary>
        /// As with timelines, the number must be a key in Scenes, or the indexer throws before any
        /// request is made.
        /// </summary>
        public void startScene(int scene)
        {
            startScene(Scenes[scene]);
        }
        public void startScene(IPharosDevice scene)
        {
            Step_SceneAction(scene, "start");
        }
        public void releaseScene(int scene)
        {
            releaseScene(Scenes[scene]);
        }
        public void releaseScene(IPharosDevice scene)
        {
            Step_SceneAction(scene, "release");
        }
        /// <summary>
        /// A null scene returns without a request or callback. Otherwise the action and scene
        /// number are posted to cuestacks, and a 401 authenticates without resending.
        /// </summary>
        private void Step_SceneAction(IPharosDevice scene, string action)
        {
            try
            {
                if (scene == null)
                {
                    return;
                }
                onConsole?.Invoke($"Pharos Scene: {scene} Action: {action}");
                http.postNoResponse("cuestacks", new PharosJSONpostScene
                {
                    action = action,
                    num = scene.Number
                }, 3);
                if (http.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Step_Authentication();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Scene Action", ex);
            }
        }
        /// <summary>
        /// Follows the same pattern as Step_Timelines for the triggers endpoint, including the
        /// name-only filter and the wrapping Next and Last links.
        /// </summary>
        private bool Step_Triggers()
        {
            try
            {
                onConsole?.Invoke("Running Pharos Triggers. ENABLED: " + usTriggers);
                Triggers.Clear();
                if (!usTriggers)
                {
                    return true;
                }
                var triggers = http.getJSON<PharosJSONgetTriggers>("triggers", 3);
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        foreach (var trigger in triggers.triggers)
                        {
                            if (!String.IsNullOrEmpty(trigger.name))
                            {
                                var newtrigger = new PharosTrigger
                                {
                                    Name = "Trigger " + trigger.name,
                                    Number = trigger.num,
                                    Category = BaseClass.SOLNOTECLightCat.switched,
                                    Manufacturer = "Example Controls",
                                    Model = "Pharos Trigger",
                                    ID = "trigger" + trigger.num,
                                    isDimmable = false,
                                    isCCT = false,
                                    isColor = false,
                                };
                                Triggers.Add(trigger.num, newtrigger);
                                onAdd?.Invoke(newtrigger);
                            }
                        }
                        // Next and Last are the neighbouring items' numbers, in the order listed.
                        var items = new List<PharosTrigger>(Triggers.Values);
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].Next = items[(i + 1) % items.Count].Number;
                            items[i].Last = items[(i + items.Count - 1) % items.Count].Number;
                            onConsole?.Invoke($"Run: {i} : {items[i]}");
                        }
                        onConsole?.Invoke("Running Pharos Triggers End. Count: " + Triggers.Count);
                        return true;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Triggers", ex);
            }
            return false;
        }
        public void startTrigger(int trigger)
        {
            startTrigger(Triggers[trigger]);
        }
        /// <summary>
        /// Posts only the trigger number. The reply status is not read, so a 401 here does not lead
        /// to authentication.
        /// </summary>
        public void startTrigger(IPharosDevice trigger)
        {
            try
            {
                onConsole?.Invoke($"Pharos Trigger: {trigger}");
                http.postNoResponse("triggers", new PharosJSONpostTrigger { num = trigger.Number }, 3);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Trigger Action", ex);
            }
        }

        /// <summary>
        /// Sends the device's target, number, hue, saturation, intensity and TT fade as one
        /// override. temperature is always 255 and path is empty.
        /// </summary>
        public void putOverride(IPharosDevice device)
        {
            onConsole?.Invoke("Running Pharos Channel Output PUT");
            try
            {
                var obj = new PharosJSONputOverride
                {
                    target = device.Target,
                    num = device.Number,
                    colour = new PharosJSONColor { hue = device.H, saturation = device.S },
                    intensity = device.I,
                    temperature = 255,
                    fade = device.TT,
                    path = String.Empty
                };
                http.putJSON("overrides", obj, 3);
                // 200 and 204 both mean done. 404 raises onInvalidConnection, and 401
                // authenticates without resending the override.
                switch (http.Response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                    case System.Net.HttpStatusCode.NoContent:
                        return;
                    case System.Net.HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;
                    case System.Net.HttpStatusCode.Unauthorized:
                        Step_Authentication();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Running Pharos Channel Output PUT", ex);
            }
        }
        /// <summary>
        /// Posts a release action to overrides/releaseAll. Errors go to onException, and the reply
        /// status is not checked.
        /// </summary>
        public void releaseAll()
        {
            try
            {
                onConsole?.Invoke("Resetting Overrides");
                http.postNoResponse("overrides/releaseAll", new PharosJSONreleaseAll { action = "release" }, 3);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Resetting Overrides", ex);
            }
        }
    }
}
