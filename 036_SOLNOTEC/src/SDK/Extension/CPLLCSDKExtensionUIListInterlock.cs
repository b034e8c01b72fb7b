/*
 * Runs a fixed set of list buttons as a mutually exclusive mode selector, in which one mode text
 * is current at a time. The constructor builds the buttons and derives the property, action and
 * save-key names from the list type. retrieveAttributes then fills each button's text and icon
 * from the configured strings, marks buttons with non-empty text active and restores the saved
 * mode. Button presses wired in Link, the select action, nextButton cycling and startup all select
 * through setButton. setButton stores the mode, reports icon and label through onStateChanged and
 * fires the per-mode inactive and active events once establishEvents has run.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIListButton";
        #region Declarations
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;
        #endregion
        #region Properties
        private const string unKnown = "Unknown";
        private const string unIcon = "icPlaceholder";

        public string ioSave { get; set; }
        public string prValues { get; set; }
        public string prList { get; set; }
        public string prSelect { get; set; }
        public string prSingular { get; set; }
        /// <summary>
        /// Returns currentMode only when some button's text equals it; an empty or unmatched mode
        /// yields "Unknown".
        /// </summary>
        public string getLabel()
        {
            if (string.IsNullOrEmpty(currentMode))
                return unKnown;

            var button = Buttons.Find(x => x.Value.text == currentMode);
            if (button != null)
                return button.Value.text;
            return unKnown;
        }
        /// <summary>
        /// Uses the same text lookup as getLabel but returns the matching button's icon, or the
        /// placeholder icon when nothing matches.
        /// </summary>
        public string getIcon()
        {
            if (string.IsNullOrEmpty(currentMode))
                return unIcon;

            var button = Buttons.Find(x => x.Value.text == currentMode);
            if (button != null)
                return button.Value.icon;
            return unIcon;
        }
        public List<CPLLCSDKExtensionUIButton> Buttons { get; set; } = new List<CPLLCSDKExtensionUIButton>();
        public string currentMode { get; set; } = "";
        /// <summary>
        /// Holds the mode whose inactive event fires on the next selection; setButton updates it
        /// after that event.
        /// </summary>
        public string lastMode { get; set; } = "";
        #endregion
        #region Constructor
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string listType, int id, int number = 10)
        {
            _owner = owner;
            _type = listType;
            _id = id;
            _number = number;

            // The lowercase key becomes prList and is the prefix of prValues and the save key, so
            // the property, action and saved value of one list share one name stem.
            var listKey = CPLLCSDKUIX.uiRemoveSpaces(_type).ToLower();
            var singular = CPLLCSDKUIX.uiSingular(_type);

            ioSave = "bl" + listKey + "Save";
            prList = listKey;
            prValues = listKey + "Values";
            prSelect = "Select " + singular;
            prSingular = singular.ToLower();

            // Creates _number buttons with one-based indexes and consecutive ids starting at id;
            // _id is advanced past them. For example, the third button gets index 3 and the name
            // "button03".
            for (int index = 1; index < _number + 1; index++)
                Buttons.Add(new CPLLCSDKExtensionUIButton(_owner, _device, new CPLLCSDKUIXButton()
                {
                    index = index
                }, _id++)
                {
                    Name = string.Format("button{0:00}", index)
                });
        }
        #endregion
        #region Methods
        /// <summary>
        /// Exceptions are always forwarded, and console output only when testing. Each press
        /// selects that button's own text; the foreach variable is captured fresh per iteration, so
        /// every handler refers to its own button.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] Link {isTesting}");
            var index = 0;
            foreach (var button in Buttons)
            {
                ++index;
                if (isTesting)
                    button.onConsole += onConsole;
                button.onException += onException;
                button.onButtonPressed += () =>
                {
                    setButton(button.Value.text);
                };
            }
        }

        /// <summary>
        /// Cycles through active buttons only. With active A, B and C, a current B moves to C. A
        /// current C has no later button, so selection falls through to A. A current mode not found
        /// among the active buttons also selects the first one. With no active buttons nothing
        /// changes.
        /// </summary>
        public void nextButton()
        {
            onConsole?.Invoke($"{UIX}[{_type}] nextButton {_owner.isEnabled}");
            if (!_owner.isEnabled || !_owner.isLicensed)
                return;

            bool bFound = false;
            bool bDone = false;
            var buttons = Buttons.Where(b => b.Value.active);
            foreach (var butt in buttons)
            {
                if (butt.Value.text == currentMode)
                    bFound = true;
                else if (bFound)
                {
                    setButton(butt.Value.text);
                    bDone = true;
                    break;
                }
            }

            if (bDone)
                return;

            // Only the first active button is used; the loop returns after one selection.
            foreach (var butt in buttons)
            {
                setButton(butt.Value.text);
                return;
            }
        }

        public void setButton()
        {
            setButton(currentMode);
        }
        /// <summary>
        /// The mode is stored and saved before the event checks, so a selection persists even
        /// before events exist or when the value is "Unknown".
        /// </summary>
        public void setButton(string button)
        {
            onConsole?.Invoke($"{UIX}[{_type}] setButton {button}:{_eventsExist}:{_owner.isEnabled}");
            if (!_owner.isEnabled || !_owner.isLicensed)
                return;
            currentMode = button;
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioSave, button);

            if (!_eventsExist)
                return;
            else if (button == unKnown)
                return;

            // Arguments are passed icon first, then label.
            onStateChanged?.Invoke(getIcon(), getLabel());

            // Triggers the inactive event for the previous mode before the active event for the
            // new one. Find returns null if no button has that text, and a text not matching a
            // button triggers no event. Selecting the mode that is already current fires its
            // inactive and then its active event.
            if(!string.IsNullOrEmpty(lastMode))
            {
                var lastButton = Buttons.Find(x => x.Value.text == lastMode);
                var newEventName = lastButton != null ? getInactive(lastButton.Value.index) : null;
                // The event is registered by establishEvents. It exists only if
                // hasInactive was true and that mode was active when the events were built.
                if (newEventName != null && _owner.Events.ContainsKey(newEventName))
                    _owner.Events[newEventName].Trigger();
            }
            lastMode = currentMode;

            // The new mode's active event only fires if establishEvents registered it, which needs
            // hasActive and an active button with this text.
            var currentButton = Buttons.Find(x => x.Value.text == currentMode);
            var eventName = currentButton != null ? getActive(currentButton.Value.index) : null;
            if (eventName != null && _owner.Events.ContainsKey(eventName))
                _owner.Events[eventName].Trigger();
        }
        
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] establishProperties");
            // The header string property is registered on the owner before each button registers
            // its own properties.
            _owner.Properties[cpHeader] = new SOLNOTECProperty<string>(_owner, cpHeader, null, null, null, null, false, true, false, null);

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
                button?.establishProperties();
        }

        #endregion
        #region Attributes
        private const string cpHeader = "header";
        private const string cText = "Descriptive mode text.  If mode is not being used, leave blank";
        private const string cIcon = "Icon associated with the mode.  If mode is not being used, leave blank";

        /// <summary>
        /// Builds two-digit attribute keys per index; for example, index 3 gives "icon03" and
        /// "mode03".
        /// </summary>
        private static string getIcon(int index) => $"icon{index:00}";
        private static string getMode(int index) => $"mode{index:00}";
        private static string getCommand(int index) => $"command{index:00}";

        public override void establishAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] establishAttributes");
            // Each mode gets a text setting and an icon setting, both defaulting to empty; the
            // ioSave entry holds the last selected mode across restarts.
            for (int i = 1; i < _number + 1; i++)
            {
                _owner.nd.addString(getMode(i), $"Mode {i:00} Descriptive Text", cText, "", false, false);
                _owner.nd.addString(getIcon(i), $"Mode {i:00} Icon Text", cIcon, "", false, false);
            }
            _owner.nd.addData<string>(ioSave, "");
        }

        /// <summary>
        /// The values property is removed and recreated, so the selectable values always match the
        /// current configuration. Configured entry i goes to Buttons[i - 1], and a button is active
        /// only when its text is non-empty.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] retrieveAttributes");
            if (_owner.Properties.ContainsKey(prValues))
                _owner.Properties[prValues].Remove();
            if (_owner.Properties.ContainsKey(prList))
                _owner.Properties[prList].Remove();

            _owner.Properties[prValues] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(_owner, prValues, null, null, null, null, false, true, false, null);
            var property = (SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)_owner.Properties[prValues];
            List<DriverEntityAvailableValue> values = new List<DriverEntityAvailableValue>();

            for (int i = 1; i < (_number + 1); i++)
            {
                var text = _owner.nd.getString(getMode(i));
                var icon = _owner.nd.getString(getIcon(i));
                var active = !string.IsNullOrEmpty(text);
                Buttons[i - 1].Value.active = active;
                Buttons[i - 1].Value.text = text;
                Buttons[i - 1].Value.icon = icon;
                Buttons[i - 1].updateUI(text, icon, active, active);
                if (active)
                    values.Add(CPLLCIO.CreateAvailableValue(text, text));
            }
            property.Value = values;

            //reset
            currentMode = _owner.nd.getString(ioSave);
            // When nothing is saved, the first active button is selected through setButton, which
            // also saves it. A saved value that no longer matches any button is kept as is, and
            // getLabel then reports "Unknown".
            if (string.IsNullOrEmpty(currentMode))
            {
                onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] retrieveAttributes startup***********");
                foreach (var button in Buttons.Where(b => b.Value.active))
                {
                    setButton(button.Value.text);
                    break;
                }
            }

            onStateChanged?.Invoke(getIcon(), getLabel());
        }

        /// <summary>
        /// Buttons get their actions first. The select action is then recreated with one string
        /// parameter named prList that references prValues, and the chosen string goes straight to
        /// setButton.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] establishActions " + _type);
            foreach (CPLLCSDKExtensionUIButton button in Buttons)
                button.establishActions(false, false, false);

            SOLNOTECAction.Remove(_owner, prList);
            _owner.Actions[prList] = new SOLNOTECAction(_owner, prList, prSelect);
            _owner.Actions[prList].AddParameter<string>(prList, null, null, prValues, false, false);
            _owner.Actions[prList].Create();
            _owner.Actions[prList].onExecuted += (s, parameters) =>
            {
                var ms = parameters[prList].GetValue<string>();
                setButton(ms);
            };
        }
        #endregion
        #region Events
        /// <summary>
        /// Stays false until the two-argument establishEvents runs; until then setButton stores the
        /// mode but reports and triggers nothing.
        /// </summary>
        private bool _eventsExist { get; set; }
        /// <summary>
        /// Event keys per index; for example, index 3 gives "e03A" for active and "e03I" for
        /// inactive.
        /// </summary>
        private static string getActive(int index) => $"e{index:00}A";
        private static string getInactive(int index) => $"e{index:00}I";
        /// <summary>
        /// Registers nothing; events come only from the two-argument overload.
        /// </summary>
        public override void establishEvents(bool usePress = true)
        {
        }
        /// <summary>
        /// Needs retrieveAttributes to have run, since it reads each button's active flag and text.
        /// Both keys are always removed first, then recreated only for active buttons and only when
        /// requested. A mode "Eco" gets the event names "Eco Active" and "Eco Inactive".
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke($"{UIX}{_type}] establishEvents");
            var length = this._number + 1;
            for (int index = 1; index < length; ++index)
            {
                var active = getActive(index);
                var inactive = getInactive(index);
                var button = Buttons[index - 1];

                var strActive = button.Value.text + " Active";
                var strInactive = button.Value.text + " Inactive";

                SOLNOTECEvent.Remove(_owner, active);
                if (button.Value.active & hasActive)
                    _owner.Events[active] = new SOLNOTECEvent(_owner, active, strActive);

                SOLNOTECEvent.Remove(_owner, inactive);
                if (button.Value.active & hasInactive)
                    _owner.Events[inactive] = new SOLNOTECEvent(_owner, inactive, strInactive);
            }
            _eventsExist = true;
        }
        #endregion
        #region UI

        /// <summary>
        /// Only active buttons contribute markup; inactive ones produce nothing.
        /// </summary>
        public override string createUI(int indent)
        {
            var buf = new StringBuilder();
            foreach (var b in Buttons)
                if (b.Value.active)
                    buf.Append(b.createUI(indent));
            return buf.ToString();
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] initializeUI");
            _isInitialized = true;
        }

        /// <summary>
        /// Initializes once on first call; the visible and enabled arguments are not used.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIListButton[" + _type + "] updateUI");
            if (!_isInitialized)
                initializeUI();
            return;
        }

        /// <summary>
        /// Re-sends the current icon and label without changing the mode, saving, or firing events.
        /// </summary>
        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getLabel());
        }

        #endregion
    }
}
