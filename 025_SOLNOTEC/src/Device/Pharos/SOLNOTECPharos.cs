/*
 * Talks to a Pharos lighting controller's REST API over HTTP through the SOLNOTECHttp client and
 * keeps local lists of its scenes, timelines and triggers. Link stores the address, forwards this
 * object's callbacks to the REST client, opens it and then calls Refresh. Refresh reads system,
 * controller, group, scene, timeline and trigger data in that order and stops at the first step
 * that fails. The scene, timeline and trigger lists are rebuilt on each refresh and linked into
 * rings through Next and Last, so a caller can step forward or back through them. The start,
 * release, pause, resume and trigger methods post an action by number and do not read a reply, and
 * failures become onException or onInvalidConnection calls and false returns rather than thrown
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

using SOLNOTEC.Support;

namespace SOLNOTEC.Device.Pharos
{
    /// <summary>
    /// One Pharos trigger as listed by the controller; Next and Last are positions in the owning
    /// list, not trigger numbers.
    /// </summary>
    public class Trigger
    {
        public Int32 Number { get; set; }
        public String Name { get; set; }

        public Int32 Next { get; set; }
        public Int32 Last { get; set; }

        /// <summary>
        /// Gives "Number:Name:Next:Last", e.g. "5:Intro:1:3", which is what the console log lines
        /// show.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}:{2}:{3}", Number, Name, Next, Last);
        }
    }

    /// <summary>
    /// Same shape as Trigger, for a scene; Number is the Pharos scene num that postScene sends
    /// back.
    /// </summary>
    public class Scene
    {
        public Int32 Number { get; set; }
        public String Name { get; set; }

        public Int32 Next { get; set; }
        public Int32 Last { get; set; }

        public override string ToString()
        {
            return String.Format("{0}:{1}:{2}:{3}", Number, Name, Next, Last);
        }
    }

    /// <summary>
    /// Same shape as Trigger, for a timeline; Number is the num that postTimeline sends.
    /// </summary>
    public class Timeline
    {
        public Int32 Number { get; set; }
        public String Name { get; set; }

        public Int32 Next { get; set; }
        public Int32 Last { get; set; }

        public override string ToString()
        {
            return String.Format("{0}:{1}:{2}:{3}", Number, Name, Next, Last);
        }
    }

    public class SOLNOTECPharos
    {
        /// <summary>
        /// Set by the owner before Link; Link adds the delegates these fields hold at that moment
        /// to the REST client, so a handler assigned here after Link is not seen by the REST
        /// client.
        /// </summary>
        public Action<String> onConsole;
        public Action<String, Exception> onException;
        public Action onInvalidUrl;
        public Action onInvalidConnection;
        public Action onBegin;
        public Action onEnd;

        /// <summary>
        /// Address given to Link; used only to build the REST base URL.
        /// </summary>
        private String _ip { get; set; }
        /// <summary>
        /// Name of the first controller returned by the last successful refresh.
        /// </summary>
        public String Controller { get; set; }

        /// <summary>
        /// One HttpClient held for the life of this object and handed to the REST client in Link.
        /// </summary>
        private HttpClient _client { get; set; } = new HttpClient();
        private SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();

        /// <summary>
        /// Rebuilt by each Refresh; the Int32 overloads of the start, release, pause and resume
        /// methods index into these lists, so an index only means something against the latest
        /// refresh.
        /// </summary>
        public List<Scene> Scenes { get; set; } = new List<Scene>();
        public List<Trigger> Triggers { get; set; } = new List<Trigger>();
        public List<Timeline> Timelines { get; set; } = new List<Timeline>();

        public SOLNOTECPharos()
        {

        }

        #region Public Methods

        public Boolean Link(String ip)
        {

            try
            {
                onConsole?.Invoke("Pharos Link " + ip);
                _ip = ip;
                onBegin?.Invoke();

                // Forwards the current callbacks so messages and errors from the REST layer reach
                // the same handlers as this class's own.
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;

                _restClient.onInvalidUri += onInvalidUrl;
                _restClient.onInvalidConnection += onInvalidConnection;

                // If the REST client cannot be linked, Link returns false without refreshing;
                // otherwise its result is the result of the first full Refresh.
                if (!_restClient.Link(_client, "http://" + _ip + "/api/", 180, "application/json"))
                    return false;

                return Refresh();

            }
            catch (Exception ex) { onException?.Invoke("Pharos Link", ex); }

            return false;
        }

        public Boolean Refresh()
        {
            try
            {
                onConsole?.Invoke("Pharos Refresh");

                // A list whose read fails has already been cleared, so it is left empty or partly
                // filled, while lists later in the chain keep their previous contents; onEnd fires
                // only when all six reads succeed.
                onBegin?.Invoke();
                if (!getSystem()) return false;
                if (!getControllers()) return false;
                if (!getGroups()) return false;
                if (!getScenes()) return false;
                if (!getTimelines()) return false;
                if (!getTriggers()) return false;

                onEnd?.Invoke();

                return true;

            }
            catch (Exception ex) { onException?.Invoke("Pharos Refresh", ex); }
            return false;
        }
        #endregion

        #region Pharos Methods

        private Boolean getSystem()
        {

            try
            {
                onConsole?.Invoke("Pharos getSystem");
                PharosJSONgetSystem response = _restClient.getJSON<PharosJSONgetSystem>("system",3);
              

                // The response body is not used; this only checks that the controller answers with
                // 200. Any status other than OK or NotFound returns false without a callback.
                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:

                        return true;
                    case HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos getSystem", e);
            }
            return false;
        }

        private Boolean getControllers()
        {

            try
            {
                onConsole?.Invoke("Pharos getControllers");
                PharosJSONgetControllers response = _restClient.getJSON<PharosJSONgetControllers>("controller", 3);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // Only the first controller's name is kept; an empty controllers list
                        // throws here, which the catch reports and turns into false.
                        this.Controller = response.controllers[0].name;
                        return true;
                    case HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos getControllers", e);
            }
            return false;
        }



        private Boolean getTimelines()
        {
            try
            {
                onConsole?.Invoke("Pharos getTimelines");
                // Cleared before the request, so a failed read leaves an empty list rather than
                // entries from an earlier refresh.
                Timelines.Clear();

                PharosJSONgetTimelines response = _restClient.getJSON<PharosJSONgetTimelines>("timeline", 3);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        foreach (var timeline in response.timelines)
                        {
                            // Entries with no name are dropped, so list positions and Pharos nums
                            // can differ: nums 1, 2 and 3 with num 2 unnamed give positions 0 and
                            // 1 holding nums 1 and 3.
                            if (String.IsNullOrEmpty(timeline.name))
                                continue;
                                                    Timelines.Add(new Timeline() { Name = timeline.name, Number = timeline.num });

                        }

                        // Links the list into a ring: with three entries, position 0 gets Next 1
                        // and Last 2, and position 2 gets Next 0 and Last 1; a single entry gets
                        // Next 0 and Last 0, pointing at itself.
                        for (Int32 i = 0; i < Timelines.Count; i++)
                        {
                            Timelines[i].Next = (i == (Timelines.Count - 1)) ? 0 : i + 1;
                            Timelines[i].Last = (i == 0) ? (Timelines.Count - 1) : i - 1;
                            onConsole?.Invoke(String.Format("TL:{0:00} {1}", i, Timelines[i]));
                        }
                        onConsole?.Invoke(String.Format("Pharos found timeslines {0}", Timelines.Count));



                        return true;
                    case HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos getTimelines", e);
            }

            return false;
        }


        /// <summary>
        /// The argument is a position in Timelines, not a Pharos timeline number; an index out of
        /// range throws ArgumentOutOfRangeException here, outside any catch.
        /// </summary>
        public void startTimeline(Int32 timeline)
        {

            startTimeline(Timelines[timeline]);
        }

        public void startTimeline(Timeline timeline)
        {

            postTimeline(timeline, "start");
        }

        public void releaseTimeline(Int32 timeline)
        {

            releaseTimeline(Timelines[timeline]);
        }

        public void releaseTimeline(Timeline timeline)
        {
            postTimeline(timeline, "release");
        }

        public void pauseTimeline(Int32 timeline)
        {

            pauseTimeline(Timelines[timeline]);
        }

        public void pauseTimeline(Timeline timeline)
        {
            postTimeline(timeline, "pause");
        }

        public void resumeTimeline(Int32 timeline)
        {

            resumeTimeline(Timelines[timeline]);
        }

        public void resumeTimeline(Timeline timeline)
        {
            postTimeline(timeline, "resume");
        }

        /// <summary>
        /// Sends {action, num} to the timeline endpoint without reading a reply; a null timeline
        /// throws on timeline.Number and is reported through onException.
        /// </summary>
        private void postTimeline(Timeline timeline, String action)
        {
            try
            {
                onConsole?.Invoke(String.Format("Pharos postTimeline {0}:{1}", timeline, action));

                _restClient.postNoResponse("timeline", new PharosJSONpostTimeline() { action = action, num = timeline.Number },3);

            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos postTimeline", e);
            }
        }

        private Boolean getScenes()
        {

            try
            {
                onConsole?.Invoke("Pharos getScenes");
                // Same rebuild as timelines: cleared first, unnamed scenes skipped, then linked
                // into a ring through Next and Last.
                Scenes.Clear();

                PharosJSONgetScenes response = _restClient.getJSON<PharosJSONgetScenes>("scene", 3);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        foreach (var scene in response.scenes)
                        {
                            if (String.IsNullOrEmpty(scene.name))
                                continue;

                            Scenes.Add(new Scene() { Name = scene.name, Number = scene.num });
                        }

                        for (Int32 i = 0; i < Scenes.Count; i++)
                        {
                            Scenes[i].Next = (i == (Scenes.Count - 1)) ? 0 : i + 1;
                            Scenes[i].Last = (i == 0) ? (Scenes.Count - 1) : i - 1;
                            onConsole?.Invoke(String.Format("SC:{0:00} {1}", i, Scenes[i]));
                        }
                        onConsole?.Invoke(String.Format("Pharos found scenes {0}", Scenes.Count));



                        return true;
                    case HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos getScenes", e);
            }
            return false;
        }


        /// <summary>
        /// Position in Scenes, not the Pharos scene number; out of range throws here.
        /// </summary>
        public void startScene(Int32 scene)
        {

            startScene(Scenes[scene]);
        }

        public void startScene(Scene scene)
        {

            postScene(scene, "start");
        }


        public void releaseScene(Int32 scene)
        {

            releaseScene(Scenes[scene]);
        }

        public void releaseScene(Scene scene)
        {

            postScene(scene, "release");
        }

        private void postScene(Scene scene, String action)
        {
            try
            {
                // A null scene returns quietly, without posting or logging.
                if (scene == null)
                    return;

                onConsole?.Invoke(String.Format("Pharos postScene {0}:{1}", scene, action));

                _restClient.postNoResponse("scene", new PharosJSONpostScene() { action = action, num = scene.Number },3);

            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos postScene", e);
            }
        }


        private Boolean getGroups()
        {

            try
            {
                onConsole?.Invoke("Pharos getGroups");

                // Groups are fetched only as a reachability step in Refresh; the response is not
                // stored.
                PharosJSONgetGroups response = _restClient.getJSON<PharosJSONgetGroups>("group", 3);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return true;
                    case HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos getGroups", e);
            }
            return false;
        }

        private Boolean getTriggers()
        {

            try
            {
                onConsole?.Invoke("Pharos getTriggers");

                // Same rebuild as scenes and timelines, for triggers.
                Triggers.Clear();

                PharosJSONgetTriggers response = _restClient.getJSON<PharosJSONgetTriggers>("trigger", 3);

                switch (_restClient.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        foreach (var trigger in response.triggers)
                        {
                            if (String.IsNullOrEmpty(trigger.name))
                                continue;
                            Triggers.Add(new Trigger() { Name = trigger.name, Number = trigger.num });
                        }

                        for (Int32 i = 0; i < Triggers.Count; i++)
                        {
                            Triggers[i].Next = (i == (Triggers.Count - 1)) ? 0 : i + 1;
                            Triggers[i].Last = (i == 0) ? (Triggers.Count - 1) : i - 1;
                            onConsole?.Invoke(String.Format("TR:{0:00} {1}", i, Triggers[i]));
                        }
                        onConsole?.Invoke(String.Format("Pharos found triggers {0}", Triggers.Count));


                        return true;
                    case HttpStatusCode.NotFound:
                        onInvalidConnection?.Invoke();
                        break;

                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos getTriggers", e);
            }
            return false;

        }


        /// <summary>
        /// Position in Triggers, not the Pharos trigger number; out of range throws here.
        /// </summary>
        public void startTrigger(Int32 trigger)
        {

            startTrigger(Triggers[trigger]);
        }

        public void startTrigger(Trigger trigger)
        {
            try
            {
                onConsole?.Invoke(String.Format("Pharos startTrigger {0}", trigger));

                // Posts only the trigger number, with no action; a null trigger ends in the catch.
                _restClient.postNoResponse("trigger", new PharosJSONpostTrigger() { num = trigger.Number },3);

            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos startTrigger", e);

            }
        }



        public void releaseAll()
        {
            try
            {
                onConsole?.Invoke("Pharos releaseAll");

                // Needs only a linked REST client, not any refreshed list, and posts the action
                // "release" to release_all.
                _restClient.postNoResponse("release_all", new PharosJSONreleaseAll() { action = "release" }, 3);

            }
            catch (Exception e)
            {
                onException?.Invoke("Pharos releaseAll", e);

            }

        }
        #endregion
    }
}
