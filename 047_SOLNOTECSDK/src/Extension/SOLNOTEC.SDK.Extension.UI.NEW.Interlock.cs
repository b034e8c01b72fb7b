/*
 * Manages a fixed set of numbered buttons as a single-choice interlock. One label at a time is
 * held in currentMode and saved under the ioSave attribute. The constructor builds prNumber
 * buttons and derives the attribute, property and action names. establishAttributes registers a
 * label and an icon attribute for each slot, retrieveAttributes reads them back to decide which
 * slots are active and restores the saved choice, and establishActions exposes a select action
 * whose choices come from the prValues property. Button presses, that action and nextButton all go
 * through setButton, which saves the choice and, once establishEvents(bool, bool) has run, reports
 * the new icon and label and fires the previous slot's inactive event before the new slot's active
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIBase
    {
        private List<CPLLCSDKExtensionUIButton> _Buttons = new List<CPLLCSDKExtensionUIButton>();
        public List<CPLLCSDKExtensionUIButton> Buttons
        {
            get { return _Buttons; }
            set { _Buttons = value; }
        }

        /// <summary>
        /// Receives (icon, label) from getIcon and getLabel in that order; raised by setButton once
        /// events are established, at the end of retrieveAttributes, and by resetUi.
        /// </summary>
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;

        /// <summary>
        /// Name of the attribute that holds the saved selection; set by the constructor, written by
        /// setButton and read back by retrieveAttributes.
        /// </summary>
        private string _ioSave;
        public string ioSave
        {
            get { return _ioSave; }
            set { _ioSave = value; }
        }

        private string _prValues;
        public string prValues
        {
            get { return _prValues; }
            set { _prValues = value; }
        }

        private string _prList;
        public string prList
        {
            get { return _prList; }
            set { _prList = value; }
        }

        private string _prSelect;
        public string prSelect
        {
            get { return _prSelect; }
            set { _prSelect = value; }
        }

        private string _prSingular;
        public string prSingular
        {
            get { return _prSingular; }
            set { _prSingular = value; }
        }

        /// <summary>
        /// Holds the selected button's label text, not its index; empty means nothing is selected,
        /// and labels are matched by exact string comparison.
        /// </summary>
        private string _currentMode = string.Empty;
        public string currentMode
        {
            get { return _currentMode; }
            set { _currentMode = value; }
        }

        /// <summary>
        /// Label whose inactive event fires on the next selection; it only advances after setButton
        /// passes its events check.
        /// </summary>
        private string _lastMode = string.Empty;
        public string lastMode
        {
            get { return _lastMode; }
            set { _lastMode = value; }
        }

        /// <summary>
        /// Becomes true only through establishEvents(bool, bool); until then setButton saves
        /// selections but raises neither onStateChanged nor any event.
        /// </summary>
        private bool eventsHasActive;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string listType, int id, int number = 10) : base()
        {
            this.owner = owner;
            this.prType = listType;
            this.idBase = id;
            this.prNumber = number;

            // Every derived name is built from t and s; for example, if t is "modes", ioSave
            // becomes "IOCurrentmodesMode", prValues "modesValues" and prList "modes".
            string t = SDK.CPLLCSDKUIX.uiRemoveSpaces(this.prName).ToLower();
            string s = SDK.CPLLCSDKUIX.uiSingular(this.prName);
            
            this.ioSave = "IOCurrent" + t + "Mode";
            this.prList = t ?? string.Empty;
            this.prValues = t + "Values";
            this.prSelect = "Select " + s;
            this.prSingular = s.ToLower() ?? string.Empty;

            // Buttons get 1-based indexes, which are the indexes used in event ids; idBase is
            // post-incremented per button, so id 100 with 10 buttons gives ids 100 to 109 and
            // leaves idBase at 110.
            for (int j = 1; j < this.prNumber + 1; j++)
            {
                this.Buttons.Add(new CPLLCSDKExtensionUIButton(this.owner, this.prdh, new SDK.CPLLCSDKUIXButton { index = j }, this.idBase++) { Name = string.Format("Button {0}", j) });
            }
        }
       
        /// <summary>
        /// Returns currentMode itself when some button's text equals it, otherwise "None", so a
        /// saved label that is no longer configured shows as "None"; Find takes the first match, so
        /// duplicate labels resolve to the lowest slot.
        /// </summary>
        public string getLabel()
        {
            if (string.IsNullOrEmpty(currentMode))
            {
                return "None";
            }

            var button = Buttons.Find(x => x.Value.text == currentMode);
            if (button != null)
            {
                return button.Value.text;
            }

            return "None";
        }

        /// <summary>
        /// Looks up the icon the same way as getLabel, falling back to "Blank_Button" when nothing
        /// is selected or no button text matches.
        /// </summary>
        public string getIcon()
        {
            if (string.IsNullOrEmpty(currentMode))
            {
                return "Blank_Button";
            }

            var button = Buttons.Find(x => x.Value.text == currentMode);
            if (button != null)
            {
                return button.Value.icon;
            }

            return "Blank_Button";
        }

        #region Overrides of CPLLCSDKExtensionUIBase

        /// <summary>
        /// The press handler reads button.Value.text at press time, so labels loaded later by
        /// retrieveAttributes are the ones used; += takes the current values of onConsole and
        /// onException, so assign them before calling Link.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0} {1} Link() with isTesting: {2}", "ListInterlock Info: ", this.prName, isTesting));

            foreach (var button in Buttons)
            {
                if (isTesting)
                {
                    button.onConsole += this.onConsole;
                }
                
                button.onException += this.onException;
                button.onButtonPressed += () => setButton(button.Value.text);
            }
        }

        /// <summary>
        /// Cycles through active buttons in list order: with active A, B and C, current B selects
        /// C, and current C finds nothing after it and wraps to A. A currentMode matching no active
        /// button also selects the first active one, and with no active buttons nothing happens.
        /// </summary>
        public void nextButton()
        {
            onConsole?.Invoke(string.Format("{0} {1} nextMode() Enabled: {2}", "ListInterlock Info: ", this.prName, owner.isEnabled));

            if (!owner.isEnabled || !owner.isLicensed)
            {
	            return;
            }

            bool foundIndex = false;
            bool executed = false;

            // Once the current label is matched, a later button with the same text hits the first
            // branch again and is skipped.
            foreach (var button in Buttons.Where(button => button.Value.active))
            {
                if (button.Value.text == currentMode)
                {
                    foundIndex = true;
                }
                else if (foundIndex)
                {
	                setButton(button.Value.text);
	                executed = true;
	                break;
                }
            }

            if (executed)
            {
	            return;
            }

            foreach (var button in Buttons.Where(button => button.Value.active))
            {
	            setButton(button.Value.text);
	            break;
            }
        }

        /// <summary>
        /// Re-applies the current selection, saving it again and re-raising the state change and
        /// events.
        /// </summary>
        public void setButton()
        {
            setButton(currentMode);
        }

        public void setButton(string button)
        {
            onConsole?.Invoke(string.Format("{0} {1} setButton() button:{2} hasActiveEvent:{3} Enabled:{4}", "ListInterlock Info: ", this.prName, button, hasEvents(), owner.isEnabled));

            if (!owner.isEnabled || !owner.isLicensed)
            {
	            return;
            }

            // currentMode and the saved value change before the events check, so a selection made
            // before establishEvents, or the literal "None", is still persisted.
            currentMode = button;
            SDK.CPLLCIO.SaveValue(owner.Base.ConfigurationController, this.ioSave, button);

            // Returning here leaves lastMode unchanged, so the next inactive event belongs to the
            // last selection that got past this check.
            if (!hasEvents() || button == "None")
            {
	            return;
            }

            onStateChanged?.Invoke(getIcon(), getLabel());

            // Fires the inactive event of the previous selection before the active event of the
            // new one. An event is raised only when the label matches a button and its event exists.
            if (!string.IsNullOrEmpty(lastMode))
            {
                var lastButton = Buttons.Find(x => x.Value.text == lastMode);
                string lastEvent = lastButton != null ? establishEventInactiveId(lastButton.Value.index) : null;
                if (lastEvent != null && owner.Events.ContainsKey(lastEvent))
	                owner.Events[lastEvent].Trigger();
            }

            // Advanced before the active event fires; re-selecting the current button fires its
            // own inactive event and then its active event, because lastMode equals the new label.
            lastMode = currentMode;

            {
                var currentButton = Buttons.Find(x => x.Value.text == currentMode);
                string currentEvent = currentButton != null ? establishEventActiveId(currentButton.Value.index) : null;
                if (currentEvent != null && owner.Events.ContainsKey(currentEvent))
	                owner.Events[currentEvent].Trigger();
            }
        }

        /// <summary>
        /// Registers the ProdValue property on the owner, then each button's own properties; null
        /// entries are skipped.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("ListInterlock: " + this.prName + " establishProperties()");

            owner.Properties["ProdValue"] = new SOLNOTECProperty<string>(owner.Entity, "ProdValue");

            foreach (var button in Buttons)
            {
                button?.establishProperties();
            }
        }
        #endregion
        #region Establish Types Functions
        #region Establish UI
        /// <summary>
        /// Key of slot i's icon attribute, e.g. i = 3 gives "attrSelectButtonIcon3"; slots are
        /// 1-based and map to Buttons[i - 1].
        /// </summary>
        private static string establishIconId(int i)
        {
            return string.Format("attrSelectButtonIcon{0}", i);
        }

        private static string establishLabelId(int i) 
        {
	        return string.Format("attrSelectButtonLabel{0}", i);
        }
        #endregion
        #region Establish Actions
        /// <summary>
        /// Registers a label and an icon string attribute for each slot 1 to prNumber, plus ioSave
        /// with an empty default, which retrieveAttributes reads back as the saved selection.
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke("ListInterlock: " + this.prName + " establishAttributes()");

            for (int i = 1; i < this.prNumber + 1; i++)
            {
                owner.Attributes.addString(establishLabelId(i), string.Format("{0} Interlock Label", i), "Text shown on the interlock button", string.Empty, false, false);
                owner.Attributes.addString(establishIconId(i), string.Format("{0} Interlock Icon", i), "Icon shown on the interlock button", string.Empty, false, false);
            }

            owner.Attributes.addData<string>(ioSave, string.Empty);
        }

        /// <summary>
        /// A slot counts as active only when its label is non-empty; an icon alone does not
        /// activate it.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("ListInterlock: " + this.prName + " retrieveAttributes()");

            if (owner.Properties.ContainsKey(prValues))
            {
                owner.Properties[prValues].Remove();
            }

            if (owner.Properties.ContainsKey(prList))
            {
                owner.Properties[prList].Remove();
            }

            // The property is recreated after any earlier one is removed, so it holds only the
            // current configuration.
            owner.Properties[prValues] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(owner.Entity, prValues);

            var propList = owner.Properties[prValues] as SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>;
            var listOfModes = new List<DriverEntityAvailableValue>();

            // Assumes Buttons holds at least prNumber entries, as the constructor creates.
            for (int i = 1; i < this.prNumber + 1; i++)
            {
                string label = owner.Attributes.getString(establishLabelId(i));
                string icon = owner.Attributes.getString(establishIconId(i));
                bool isActive = !string.IsNullOrEmpty(label);

                Buttons[i - 1].Value.active = isActive;
                Buttons[i - 1].Value.text = label;
                Buttons[i - 1].Value.icon = icon;
                Buttons[i - 1].updateUI(label, icon, isActive, isActive);

                if (isActive)
                {
                    // Only active labels become available values, with the label passed for both
                    // arguments, so the select action offers exactly the strings setButton matches
                    // against.
                    listOfModes.Add(SDK.CPLLCIO.CreateAvailableValue(label, label));
                }
            }

            propList.Value = listOfModes;

            // With no saved selection, the first active button is chosen, and that setButton call
            // saves it if the owner is enabled and licensed; onStateChanged then fires in either
            // case.
            currentMode = owner.Attributes.getString(ioSave);

            if (string.IsNullOrEmpty(currentMode))
            {
                onConsole?.Invoke("ListInterlock: " + this.prName + " chooseActiveButton()");

                foreach (var button in Buttons.Where(x => x.Value.active))
                {
                    setButton(button.Value.text);
                    break;
                }
            }

            onStateChanged?.Invoke(getIcon(), getLabel());
        }

        /// <summary>
        /// Any action under prList is removed before a new one is stored there. Its parameter is
        /// named prList and takes its choices from prValues; when executed, the chosen string goes
        /// unchanged to setButton.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke("ListInterlock: " + this.prName + " establishActions() &&  establishActionsProducts()-" + this.prName);

            foreach (var button in Buttons)
            {
                button.establishActions(false, false, false);
            }

            SOLNOTECAction.Remove(owner.Entity, owner.Actions, prList);

            owner.Actions[prList] = new SOLNOTECAction(owner.Entity, prList, prSelect);
            owner.Actions[prList].AddParameter<string>(prList, null, null, prValues, false, false, null, null);
            owner.Actions[prList].Create(true, false);
            owner.Actions[prList].onExecuted += (string an, IDictionary<string, DriverEntityValue> p) =>
            {
                var cmd = p[prList].GetValue<string>();
                setButton(cmd);
            };
        }
        #endregion
        #region Establish Events
        private bool hasEvents()
        {
            return eventsHasActive;
        }

        private void hasEvents(bool b)
        {
            eventsHasActive = b;
        }

        /// <summary>
        /// Event ids are 1-based, e.g. i = 2 gives "eventSelectButtonInterlock2Active"; setButton
        /// builds them from the button's Value.index.
        /// </summary>
        private static string establishEventActiveId(int i)
        {
            return string.Format("eventSelectButtonInterlock{0}Active", i);
        }

        private static string establishEventInactiveId(int i)
        {
            return string.Format("eventSelectButtonInterlock{0}Inactive", i);
        }

        /// <summary>
        /// Does nothing here; the two-flag overload is the one that creates events and enables
        /// firing in setButton.
        /// </summary>
        public override void establishEvents(bool usePress = true)
        {
        }

        /// <summary>
        /// For each slot, removes both events and recreates only those requested for active
        /// buttons, using the current label text, so call it after retrieveAttributes. The flag is
        /// set even when both arguments are false; setButton then still raises onStateChanged, but
        /// ContainsKey finds no events.
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke("ListInterlock Info: " + this.prName + " establishEvents()");

            for (int i = 1; i < this.prNumber + 1; i++)
            {
	            string eventActive = establishEventActiveId(i);
	            string eventInactive = establishEventInactiveId(i);
                var button = Buttons[i - 1];
	            string eTextActive = button.Value.text + " is Active";
	            string eTextInactive = button.Value.text + " is Inactive";

                SOLNOTECEvent.Remove(owner.Entity, owner.Events, eventActive);

                if ((button.Value.active) && (hasActive))
                {
                    owner.Events[eventActive] = new SOLNOTECEvent(owner.Entity, eventActive, eTextActive, true);
                }

                SOLNOTECEvent.Remove(owner.Entity, owner.Events, eventInactive);

                if ((button.Value.active) && (hasInactive))
                {
                    owner.Events[eventInactive] = new SOLNOTECEvent(owner.Entity, eventInactive, eTextInactive, true);
                }
            }

            hasEvents(true);
        }
        #endregion
        #region Establish UI
        /// <summary>
        /// Concatenates the markup of active buttons only, in slot order; returns an empty string
        /// when none are active.
        /// </summary>
        public override string createUI(int indent)
        {
            var sb = new StringBuilder();

            foreach (var button in Buttons)
            {
                if (button.Value.active)
                {
                    sb.Append(button.createUI(indent, true, true));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only marks the list initialized; the buttons are not initialized individually here.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("ListInterlock: " + this.prName + " initializeUI()");

            isInitialized(true);
        }

        /// <summary>
        /// Ignores its parameters and only runs initializeUI the first time.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("ListInterlock: " + this.prName + " updateUI()");

            /*
             * If not initialized, then move to initialization process
             */
            if (!isInitialized())
            {
                this.initializeUI();
            }
        }

        /// <summary>
        /// Republishes the icon and label without saving or firing events, whatever the enabled,
        /// licensed or event state.
        /// </summary>
        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getLabel());
        }
        #endregion
        #endregion
    }
}
