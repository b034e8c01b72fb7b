/*
 * Turns text handed over by an HTTP helper into up to twenty numbered programmable events. Connect
 * links the license, wires the helper's callbacks and binds the helper to a wildcard-host URL on
 * the listenerPort attribute's port. The string the helper passes to onUrl goes to handleEvents,
 * which parses numbers and ranges. triggerEvent raises the matching event and records it, and
 * onUpdate shows the last event number on the tile. A duplicate-port callback latches an error
 * through onError.
 */
#region USINGS
using System;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Newtonsoft.Json;
using Crestron.RAD.Common.ExtensionBase;
using Crestron.RAD.Common.Attributes.Programming;
using System.Security.Policy;
using Crestron.RAD.Common.Logging;
#endregion






namespace SOLNOTEC.Extensions
{
    public class WildcardHTTPGet : SOLNOTECExtensionCloud
    {
        private System.Net.HttpListener _client { get; set; } = new System.Net.HttpListener();
        private Support.SOLNOTECHttpCws _restClient { get; set; } = new Support.SOLNOTECHttpCws();
        private int _currentEvent { get; set; } = 0;
        private const string en = "HTTPListener";
        private const string ei = "whlistener";
        /// <summary>
        /// Feeds the base testing flag; false leaves debugging to the license's own flags.
        /// </summary>
        private const bool et = false;

        /// <summary>
        /// Failures while setting up attributes or properties are logged, not rethrown, so
        /// construction completes.
        /// </summary>
        public WildcardHTTPGet() : base(ei, en, et)
        {
            try
            {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            }
            catch(Exception e)
            {
                onException("Constructor", e);
            }
        }
        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/wildcard-http-listener/");
            establishAttributesScreen(home: false);


            // The default port comes from the fill-ins "port" parameter, or is empty; the chosen
            // value arrives through onUShorts.
            AddUserAttribute(UserAttributeType.Number, "listenerPort", "Listener Port", "Port number being listened to", true, UserAttributeRequiredForConnectionType.Initial, UserAttributeDataType.UShort, _fillIns.getParameter("port", ""));

            // Set after the attributes so that GetUiDefinition strips the main-page navigation;
            // this class registers no onClick or onlyTile attribute that could change them.
            _onClick = false;
            _onlyTile = true;
        }
        private void establishProperties()
        {
            establishPropertiesMain();
       }
        /// <summary>
        /// Parses a comma list of numbers or low-high ranges; for example, "1,3-5" fires 1, 3, 4
        /// and 5. Empty entries are skipped, an entry that fails to parse is dropped without
        /// logging, and a reversed range such as "5-3" fires nothing.
        /// </summary>
        private void handleEvents(string events)
        {
            try
            {
                onConsole($"handleEvents [{events}]");
                var elist = events.Split(',');

                foreach (var e in elist)
                {
                    if (string.IsNullOrEmpty(e)) continue;
                    var esub = e.Split('-');
                    try
                    {

                        // Convert.ToInt16 throws on non-numeric text or on values outside the
                        // short range, and the inner catch swallows that for this entry only.
                        var s = Convert.ToInt16(esub[0]);
                        var t = esub.Length > 1 ? Convert.ToInt16(esub[1]) : s;
                        // t + 1 makes the range inclusive; a single number gives s equal to t and
                        // fires once.
                        for (int x = s; x < t + 1; x++) triggerEvent(x);
                    } catch(Exception) { }
                }
            }
            catch(Exception ex)  {  onException("handleEvents", ex); }

        }
        /// <summary>
        /// Indexes outside 1 to 20 are ignored without updating the tile. A valid index is recorded
        /// in _currentEvent before the event is raised, so onUpdate shows it even when nothing is
        /// subscribed.
        /// </summary>
        private void triggerEvent(int index)
        {
            if (index <= 0 || index > 20) return;
            _currentEvent = index;
            switch (index)
            {
                case 1: Event01?.Invoke(); break;
                case 2: Event02?.Invoke(); break;
                case 3: Event03?.Invoke(); break;
                case 4: Event04?.Invoke(); break;
                case 5: Event05?.Invoke(); break;
                case 6: Event06?.Invoke(); break;
                case 7: Event07?.Invoke(); break;
                case 8: Event08?.Invoke(); break;
                case 9: Event09?.Invoke(); break;
                case 10: Event10?.Invoke(); break;
                case 11: Event11?.Invoke(); break;
                case 12: Event12?.Invoke(); break;
                case 13: Event13?.Invoke(); break;
                case 14: Event14?.Invoke(); break;
                case 15: Event15?.Invoke(); break;
                case 16: Event16?.Invoke(); break;
                case 17: Event17?.Invoke(); break;
                case 18: Event18?.Invoke(); break;
                case 19: Event19?.Invoke(); break;
                case 20: Event20?.Invoke(); break;
            }
            onUpdate();
        }
        /// <summary>
        /// Each event's attribute label is its programming name; adding an event needs a matching
        /// case in triggerEvent and a higher bound there.
        /// </summary>
        [ProgrammableEvent("Event 01")]
        public event Action Event01;

        [ProgrammableEvent("Event 02")]
        public event Action Event02;

        [ProgrammableEvent("Event 03")]
        public event Action Event03;

        [ProgrammableEvent("Event 04")]
        public event Action Event04;

        [ProgrammableEvent("Event 05")]
        public event Action Event05;

        [ProgrammableEvent("Event 06")]
        public event Action Event06;

        [ProgrammableEvent("Event 07")]
        public event Action Event07;

        [ProgrammableEvent("Event 08")]
        public event Action Event08;

        [ProgrammableEvent("Event 09")]
        public event Action Event09;

        [ProgrammableEvent("Event 10")]
        public event Action Event10;

        [ProgrammableEvent("Event 11")]
        public event Action Event11;

        [ProgrammableEvent("Event 12")]
        public event Action Event12;

        [ProgrammableEvent("Event 13")]
        public event Action Event13;

        [ProgrammableEvent("Event 14")]
        public event Action Event14;

        [ProgrammableEvent("Event 15")]
        public event Action Event15;

        [ProgrammableEvent("Event 16")]
        public event Action Event16;

        [ProgrammableEvent("Event 17")]
        public event Action Event17;

        [ProgrammableEvent("Event 18")]
        public event Action Event18;

        [ProgrammableEvent("Event 19")]
        public event Action Event19;

        [ProgrammableEvent("Event 20")]
        public event Action Event20;

        private ushort  _listenerPort { get; set; }
        /// <summary>
        /// Calls base first so that pinTimeout is still handled.
        /// </summary>
        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);

            switch (key)
            {
                case "listenerPort": _listenerPort = value; break;
            }
        }
        /// <summary>
        /// Connected is set before linking, and the callbacks are assigned before Link is called.
        /// If Link returns false, onEnd never runs, so _isInitialized stays false and license
        /// changes are ignored.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");

            try
            {
                Connected = true;
                _license.Link(_licenseKey);

                _restClient.onConsole = onConsole;
                _restClient.onException = onException;
                _restClient.onDuplicate = handleDuplicate;

                _restClient.RemoveCRLF = false;
                _restClient.onUrl = handleEvents;
                var url = $"http://*:{_listenerPort}/";
                onConsole($"URL: {url}");
                if (!_restClient.Link(url)) return;
                onEnd();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        public override void Dispose()
        {
            _restClient?.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Latches a red error that stays until onEnd(true) clears the latch.
        /// </summary>
        private void handleDuplicate()
        {
            onError("^DuplicatePort", "icRemoteButtonRed");
        }
        /// <summary>
        /// Puts the error message in the title; onError also writes it to mainStatus.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<string>)_properties["mainTitle"]).Value = message;
        }
        /// <summary>
        /// Nothing repaints while an error is latched or initialization runs. The status keeps its
        /// previous text until the first event fires, and then shows, for example, "Event 7".
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError} {_currentEvent}");
                if (_hasError || _initializing) return;
                ((PropertyValue<string>)_properties["mainIcon"]).Value = "icQuestionmark";
                ((PropertyValue<string>)_properties["secIcon"]).Value = "";

                if (_currentEvent != 0) ((PropertyValue<string>)_properties["mainStatus"]).Value = $"Event {_currentEvent}";

                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
