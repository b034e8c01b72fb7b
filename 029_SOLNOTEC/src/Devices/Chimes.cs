/*
 * Connects to a networked audio device over HTTPS, signs in with a form post, reads its list of
 * door-chime slots and plays one of them. Link must run first. getTrackID reads a TRACKID cookie
 * from the login page. logIn posts the credentials with that cookie and keeps the returned XSRF
 * token as a default header. getAllChimes then fills Chimes and the raw slot names in _chimeProps.
 * playChime depends on that state: it rejects any slot absent from _chimeProps, then posts a
 * configuration and a play request for the slot. Failures are reported through the base class
 * callbacks and a false result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Linq;
using System.Threading;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// One chime slot as read from the device: slot holds the key under DefaultChimes and name
    /// holds the Name value of that entry.
    /// </summary>
    public class CPLLCNAXChime
    {
        public string slot { get; set; }
        public string name { get; set; }
        public override string ToString()
        {
            // Example: slot DefaultSlot01 with name Bell gives S:[DefaultSlot01] N:[Bell].
            return $"S:[{slot}] N:[{name}]";
        }


    }
    public class CPLLCNAXChimes : BaseClass.SOLNOTECBaseActions
    {
        /// <summary>
        /// Prefix for every console and exception message from this class.
        /// </summary>
        private const string device = "CPLLCNAXChimes";
        /// <summary>
        /// Login page path: getTrackID reads it for the TRACKID cookie, logIn posts credentials to
        /// it, and it forms the Referer header.
        /// </summary>
        private const string cUserLogin = "/userlogin.html";

        #region Network Properties
        private string _ip { get; set; }
        private string _username { get; set; }
        private string _password { get; set; }
        private bool _isTesting { get; set; }

        /// <summary>
        /// Created anew on each Link call and released in Dispose.
        /// </summary>
        private SOLNOTECHttp _client { get; set; }
        #endregion

        #region Credentials
        private string _cookie { get; set; }
        private string _token { get; set; }
        /// <summary>
        /// Snapshot of the client cookies taken after an OK login post.
        /// </summary>
        private CookieCollection _cookies { get; set; }
        /// <summary>
        /// Set by getTrackID and sent as the Cookie header by logIn.
        /// </summary>
        private string _trackID { get; set; }
        #endregion
        /// <summary>
        /// Rebuilt as a new list on each getAllChimes read that gets an OK status, in the order the
        /// DefaultChimes dictionary yields its entries.
        /// </summary>
        public List<CPLLCNAXChime> Chimes { get; set; }
        /// <summary>
        /// Slot keys of DefaultChimes from the same read; playChime checks names against it, so
        /// until getAllChimes succeeds it is null and every play request fails.
        /// </summary>
        private List<JProperty> _chimeProps { get; set; }
        public CPLLCNAXChimes()
        {

        }


        public override void Dispose()
        {
            onConsole?.Invoke($"{device} Dispose");
            _client?.Dispose();

            base.Dispose();
        }
        /// <summary>
        /// Runs the HTTP link, TRACKID, login and chime read in that order and stops at the first
        /// step that returns false, so Chimes is refreshed only after all earlier steps succeed.
        /// Console output is forwarded to the client only when isTesting is true; exceptions are
        /// always forwarded.
        /// </summary>
        public bool Link(string ip, string username, string password, bool isTesting = false)
        {
            onConsole?.Invoke($"{device} Link {ip}:{username}");
            _ip = ip;
            _username = username;
            _password = password;
            _isTesting = isTesting;


            try
            {
                _client = new SOLNOTECHttp(true);
                if (_isTesting)
                {
                    _client.onConsole += onConsole;
                }

                _client.onException += onException;
                if (!_client.Link($"https://{_ip}", 180, "application/json"))
                {
                    return false;
                }

                if (!getTrackID())
                {
                    return false;
                }

                if (!logIn())
                {
                    return false;
                }

                if (!getAllChimes())
                {
                    return false;
                }

                return true;
            }
            catch (Exception E)
            {
                onException?.Invoke($"{device} Link", E);
            }

            return false;
        }

        /// <summary>
        /// Issues a GET to the login page and takes the TRACKID cookie from the client's cookies.
        /// Returns true only for an OK response with a non-empty cookie value. BadGateway raises
        /// onInvalidIP; any other status returns false without a callback.
        /// </summary>
        private bool getTrackID()
        {

            try
            {
                onConsole?.Invoke($"{device} getTrackID");
                _client.getNoResponse(cUserLogin,3);
                switch (_client.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            var RequestURI = _client.Response.RequestMessage.RequestUri;
                            var d = _client.GetCookies();
                            var trackID = d["TRACKID"];
                            if (trackID == null)
                            {
                                return false;
                            }

                            _trackID = trackID.Value;


                            onConsole?.Invoke($"{device} getTrackID [{_trackID}]");
                            return !string.IsNullOrEmpty(_trackID);
                        }
                    case HttpStatusCode.BadGateway:
                        {
                            onInvalidIP?.Invoke();
                            return false;
                        }

                }
            }
            catch (Exception E)
            {
                onException?.Invoke($"{device} getCookie", E);
            }

            return false;
        }
        /// <summary>
        /// Posts login and passwd to the login page with the TRACKID cookie plus Origin and Referer
        /// headers pointing at the device. On OK, the first CREST-XSRF-TOKEN header value, passed
        /// through stripSemiColonFirst, becomes the token. The token and X-Requested-With are then
        /// added as default headers, so every later request carries them. Forbidden raises
        /// onInvalidLogin, and other statuses return false.
        /// </summary>
        private bool logIn()
        {
            try
            {
                onConsole?.Invoke($"{device} logIn");
                // Clearing first keeps headers from an earlier session out of this login.
                _client.ClearDefaultHeaders();
                _client.AddDefaultHeader("Cookie", $"TRACKID={_trackID}");
                _client.AddDefaultHeader("Origin", $"https://{_ip}");
                _client.AddDefaultHeader("Referer", $"https://{_ip}{cUserLogin}");

                Dictionary<string, string> requestContent = new Dictionary<string, string>
                {
                  {"login", _username},
                  {"passwd", _password},
                };
                _client.postNoResponseContent(cUserLogin, requestContent,3);
                switch (_client.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            _client.Response.Headers.TryGetValues("CREST-XSRF-TOKEN", out var headerToken);
                            if (headerToken != null)
                            {
                                _token = SOLNOTECHttp.stripSemiColonFirst(headerToken.FirstOrDefault());
                            }

                            onConsole?.Invoke($"{device} logIn Token[{_token}]");
                            _cookies = _client.GetCookies();
                            // A missing or empty token fails the login even though the status was
                            // OK.
                            if (string.IsNullOrEmpty(_token))
                            {
                                return false;
                            }

                            _client.AddDefaultHeader("X-CREST-XSRF-TOKEN", _token);
                            _client.AddDefaultHeader("X-Requested-With", "XMLHttpRequest");

                            return !string.IsNullOrEmpty(_token);
                        }
                    case HttpStatusCode.Forbidden:
                        {
                            onInvalidLogin?.Invoke();
                            return false;
                        }
                }
            }
            catch (Exception E)
            {
                onException?.Invoke($"{device} login", E);
            }

            return false;
        }

        /// <summary>
        /// Reads /Device/DoorChimes once as typed objects to build Chimes. It also re-serializes
        /// the same result to take the DefaultChimes keys as JProperty names. A non-OK status
        /// returns false and leaves both lists as they were. If Device, DoorChimes or DefaultChimes
        /// is missing, the loop throws after both lists have been reset; the exception is reported
        /// and false is returned.
        /// </summary>
        private bool getAllChimes()
        {
            try
            {
                onConsole?.Invoke($"CPLLCNAX getChimes");

                var chime = _client.getJSON<NAXDoorChime>($"/Device/DoorChimes", 3);
                if (_client.Response.StatusCode == HttpStatusCode.OK)
                {
                    var d = _client.GetCookies();
                    // The round trip through a JSON string turns the typed result into a JObject.
                    // The ?. chain leaves _chimeProps null when any level is missing.
                    var json = JObject.Parse(JsonConvert.SerializeObject(chime));
                    JObject j = (JObject)json["Device"]?["DoorChimes"]?["DefaultChimes"];
                    _chimeProps = j?.Properties().ToList();
                    Chimes = new List<CPLLCNAXChime>();
                    foreach (var c in chime.Device.DoorChimes.DefaultChimes)
                    {
                        var slot = c.Key;
                        var name = c.Value.Name;
                        Chimes.Add(new CPLLCNAXChime()
                        {
                            name = name,
                            slot = slot,
                        });
                    }

                    return true;
                }
            }
            catch (Exception E)
            {
                onException?.Invoke($"CPLLCNAX getAllChimes", E);
            }


            return false;
        }

        /// <summary>
        /// Sends two posts to /Device/DoorChimes for one slot. The first sets RepeatCount and
        /// enables Zone1 to Zone8. The second repeats that body with Play true. Example:
        /// playChime("DefaultSlot01", 2) posts {DefaultSlot01: {RepeatCount: 2, PlaybackZones:
        /// Zone1..Zone8 IsEnabled true}} and then the same body with Play: true. Returns false for
        /// an unknown slot, a non-OK status on either post, or an exception.
        /// </summary>
        public bool playChime(string slot = "DefaultSlot01", int repeat = 1)
        {
            onConsole?.Invoke($"{device} playChime HTTP [{slot}]:[{repeat}]");
            try
            {
                // The slot must match a key read by getAllChimes; otherwise nothing is sent.
                if (_chimeProps == null || !_chimeProps.Any(p => p.Name == slot))
                {
                    onConsole?.Invoke($"{device} playChime invalid slot [{slot}]");
                    return false;
                }
                Dictionary<string, object> playbackZones = new Dictionary<string, object>();
                // Zone1 through Zone8 are all set enabled, and the same dictionary is reused in
                // both posts.
                for (int i = 1; i <= 8; i++)
                {
                    playbackZones[$"Zone{i}"] = new { IsEnabled = true };
                }

                var configure = new
                {
                    Device = new
                    {
                        DoorChimes = new
                        {
                            FilterType = "All",
                            DefaultChimes = new Dictionary<string, object>
                            {
                                { slot, new { RepeatCount = repeat, PlaybackZones = playbackZones } }
                            }
                        }
                    }
                };
                _client.postJSON<object>($"/Device/DoorChimes", configure, 3);
                if (_client.Response?.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                // Blocks the calling thread for one second between the accepted configuration post
                // and the play post.
                Thread.Sleep(1000);
                var play = new
                {
                    Device = new
                    {
                        DoorChimes = new
                        {
                            FilterType = "All",
                            DefaultChimes = new Dictionary<string, object>
                            {
                                { slot, new { Play = true, RepeatCount = repeat, PlaybackZones = playbackZones } }
                            }
                        }
                    }
                };

                _client.postJSON<object>($"/Device/DoorChimes", play, 3);
                if (_client.Response?.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                onConsole?.Invoke($"{device} playChime success Slot[{slot}] Repeat[{repeat}]");
                // True means the amplifier took both posts.
                return true;
            }
            catch (Exception E)
            {
                onException?.Invoke($"{device} playChime", E);
            }

            return false;
        }
    }

    /// <summary>
    /// Typed shape of the DoorChimes response: Device.DoorChimes.DefaultChimes maps slot keys to
    /// slot details.
    /// </summary>
    public class NAXDoorChime
    {
        public NAXDoorChimeDevice Device { get; set; }
    }

    public class NAXDoorChimeDevice
    {
        public NAXDoorChimes DoorChimes { get; set; }
    }

    public class NAXDoorChimes
    {
        public Dictionary<string, NAXDoorChimeSlot> DefaultChimes { get; set; }
        public string FilterType { get; set; }
        public string Version { get; set; }
    }

    public class NAXDoorChimeSlot
    {
        public int DurationInSeconds { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }

        public string Name { get; set; }

        public bool Play { get; set; }
        public bool PlaybackInProgress { get; set; }
        public string PlaybackMode { get; set; }
        public Dictionary<string, NAXPlaybackZone> PlaybackZones { get; set; }
        public string ProtectionLevel { get; set; }
        public int RepeatCount { get; set; }
    }

    public class NAXPlaybackZone
    {
        public bool IsEnabled { get; set; }
    }

    public class NAXPlayChime
    {
        public bool Play { get; set; }
        /// <summary>
        /// PlaybackMode starts as Count unless set otherwise.
        /// </summary>
        public string PlaybackMode { get; set; } = "Count";
        public int RepeatCount { get; set; }
    }
}
