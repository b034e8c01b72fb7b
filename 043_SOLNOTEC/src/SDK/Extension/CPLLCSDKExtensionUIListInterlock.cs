/*
 * Manages a fixed set of list buttons that act as an interlock. Selecting one makes its text the
 * current mode, saves it, and fires that button's press and reset events. The constructor builds
 * the buttons and the names used for attributes, properties and actions. establishAttributes
 * registers the text and icon fields, and retrieveAttributes reads them back, marks blank buttons
 * inactive, builds the selectable values list and restores the saved mode. establishEvents(bool,
 * bool) creates the events and switches on event firing. Button presses wired by Link, the list
 * action handled by OnList, and nextButton all end in setButton, which reports the icon and label
 * through onStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Receives the current icon first and then the label, from setButton, retrieveAttributes
        /// and resetUi.
        /// </summary>
        public Action<string, string> onStateChanged;
        /// <summary>
        /// Raised after a button press has already gone through setButton; nextButton and the list
        /// action do not raise it.
        /// </summary>
        public Action onButtonPressed;

        private List<CPLLCSDKExtensionUIButton> mButtons = new List<CPLLCSDKExtensionUIButton>();

        private string mSave;
        private string mValues;
        private string mList;
        private string mSelect;
        private string mSingular;
        /// <summary>
        /// Starts empty so that getLabel and getIcon return the defaults until a mode is set or
        /// restored.
        /// </summary>
        private string mCurrent = string.Empty;
        /// <summary>
        /// Text of the previously selected button; setButton triggers its reset event before it
        /// fires the new button's press event.
        /// </summary>
        private string mLast = string.Empty;
        /// <summary>
        /// Stays false until establishEvents(bool, bool) runs; while false, setButton saves the
        /// selection but fires no events and reports no state change.
        /// </summary>
        private bool mInterlockEnabled;

        /// <summary>
        /// Derives the saved-data key, the list property and action names and the select label from
        /// buiType, then creates number buttons with indexes 1 to number.
        /// </summary>
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string listType, int id, int number = 10)
        {
            // parameters
            buiOwner = owner;
            buiType = listType;
            uiIndex = id;
            buiCount = number;

            // construct
            string label = CPLLCSDKUIX.uiRemoveSpaces(buiType).ToLower();
            string display = CPLLCSDKUIX.uiSingular(buiType);

            // create ui list attributes
            ioSave = Constants.mR + label + Constants.sData;
            prList = label ?? string.Empty;
            prValues = label + Constants.sValues;
            prSelect = Constants.mE + display;
            prSingular = display.ToLower() ?? string.Empty;

            // create buttons
            for (int i = 1; i < buiCount + 1; i++)
            {
                // uiIndex++ advances the base's uiIndex, so with id 100 and number 10 the buttons
                // get ids 100 to 109 and uiIndex ends at 110; index i starts at 1 to match the
                // event tags built in establishEvents.
                Buttons.Add(new CPLLCSDKExtensionUIButton(buiOwner, buiDevice, new CPLLCSDKUIXButton { index = i }, uiIndex++)
                {
                    Name = string.Format(Constants.fmtButtonList, i),
                });
            }
        }

        public List<CPLLCSDKExtensionUIButton> Buttons
        {
            get { return mButtons; }
            set { mButtons = value; }
        }

        public string ioSave
        {
            get { return mSave; }
            set { mSave = value; }
        }

        public string prValues
        {
            get { return mValues; }
            set { mValues = value; }
        }

        public string prList
        {
            get { return mList; }
            set { mList = value; }
        }

        public string prSelect
        {
            get { return mSelect; }
            set { mSelect = value; }
        }

        public string prSingular
        {
            get { return mSingular; }
            set { mSingular = value; }
        }

        public string currentMode
        {
            get { return mCurrent; }
            set { mCurrent = value; }
        }

        public string lastMode
        {
            get { return mLast; }
            set { mLast = value; }
        }

        /// <summary>
        /// Returns currentMode itself when some button's text equals it, otherwise the default
        /// title, so a saved mode whose button text has since changed shows the default.
        /// </summary>
        public string getLabel()
        {
            // no script
            if (string.IsNullOrEmpty(currentMode))
            {
                return Defaults.sTitle;
            }
            CPLLCSDKExtensionUIButton button = Buttons.Find(x => x.Value.text == currentMode);
            if (button != null)
            {
                return button.Value.text;
            }
            return Defaults.sTitle;
        }

        /// <summary>
        /// Uses the same lookup as getLabel but returns the matching button's icon, or the default
        /// icon when the mode is empty or matches no button.
        /// </summary>
        public string getIcon()
        {
            // no script
            if (string.IsNullOrEmpty(currentMode))
            {
                return Defaults.sIcon;
            }
            CPLLCSDKExtensionUIButton button = Buttons.Find(x => x.Value.text == currentMode);
            if (button != null)
            {
                return button.Value.icon;
            }
            return Defaults.sIcon;
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format(Constants.fmtLinking, Constants.sInterlock, buiType, isTesting));

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                if (isTesting)
                {
                    button.onConsole += onConsole;
                }
                button.onException += onException;
                // The handler reads button.Value.text at press time, so the texts loaded later by
                // retrieveAttributes are the ones that get selected.
                button.onButtonPressed += delegate
                {
                    setButton(button.Value.text);
                    onButtonPressed?.Invoke();
                };
            }
        }

        /// <summary>
        /// Cycles through active buttons only. With active texts A, B, C and current B it selects
        /// C. With current C, or a current that matches nothing, the first loop posts nothing and
        /// the second selects A. Does nothing while the owner is disabled or unlicensed.
        /// </summary>
        public void nextButton()
        {
            onConsole?.Invoke(string.Format(Constants.fmtClickedButton, Constants.sInterlock, buiType, buiOwner.isEnabled));
            if (!buiOwner.isEnabled || !buiOwner.isLicensed)
            {
                return;
            }

            // scroll though buttons
            bool found = false;
            bool post = false;
            foreach (CPLLCSDKExtensionUIButton item in Buttons.Where(x => x.Value.active == true))
            {
                if (item.Value.text == currentMode)
                {
                    found = true;
                }
                else if (!found)
                {
                    continue;
                }
                else
                {
                    setButton(item.Value.text);
                    post = true;
                    break;
                }
            }

            // Reached without posting when the current mode was the last active button or matched
            // no active button.
            if (post)
            {
                return;
            }

            // select first button
            foreach (CPLLCSDKExtensionUIButton item in Buttons.Where(x => x.Value.active == true))
            {
                setButton(item.Value.text);
                break;
            }
        }

        /// <summary>
        /// Re-applies the current mode, which saves it again and fires its events again.
        /// </summary>
        public void setButton()
        {
            setButton(currentMode);
        }

        public void setButton(string button)
        {
            onConsole?.Invoke(string.Format(Constants.fmtSelectButton, Constants.sInterlock, buiType, button, interlockEnabled, buiOwner.isEnabled));
            // While the owner is disabled or unlicensed, the mode is neither stored nor saved and
            // no event fires.
            if (!buiOwner.isEnabled || !buiOwner.isLicensed)
            {
                return;
            }

            // set button
            currentMode = button;

            // save value
            CPLLCIO.SaveValue(buiOwner.Base.ConfigurationController, ioSave, button);

            // ignore if not enabled or select button
            if (!interlockEnabled || button == Defaults.sTitle)
            {
                // The mode is already saved at this point, so a selection made before
                // establishEvents(bool, bool) is kept and restored later but triggers nothing;
                // selecting the default title likewise only saves it.
                return;
            }

            // update ui
            onStateChanged?.Invoke(getIcon(), getLabel());

            // execute inactive off script
            if (!string.IsNullOrEmpty(lastMode))
            {
                // Find returns null if the last text no longer matches any button, for example
                // after the texts were changed, and then nothing is reset.
                CPLLCSDKExtensionUIButton lastButton = Buttons.Find(x => x.Value.text == lastMode);
                if (lastButton != null)
                {
                    string lastTag = GetInactiveEventTag(lastButton.Value.index);
                    // The tag is never created when the button was inactive or hasInactive was
                    // false.
                    if (buiOwner.Events.ContainsKey(lastTag))
                    {
                        buiOwner.Events[lastTag].Trigger();
                    }
                }
            }

            // save last mode
            lastMode = currentMode;

            // execute script
            CPLLCSDKExtensionUIButton currentButton = Buttons.Find(x => x.Value.text == currentMode);
            // lastMode is updated before this lookup, so reselecting the same button fires its
            // reset event first and then its press event.
            if (currentButton != null)
            {
                // Value.index was set to 1..buiCount in the constructor, which matches the tags
                // created in establishEvents.
                string tag = GetEventTag(currentButton.Value.index);
                if (buiOwner.Events.ContainsKey(tag))
                {
                    buiOwner.Events[tag].Trigger();
                }
            }
        }

        /// <summary>
        /// Registers the interlock values property on the owner, then lets each button register its
        /// own properties.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(Constants.sError + buiType + Constants.sPropertiesTriesAgain);

            // list
            buiOwner.Properties[Constants.prInterlockValues] = new SOLNOTECProperty<string>(owner: buiOwner, name: Constants.prInterlockValues);

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                button?.establishProperties();
            }
        }

        private static string GetTextAttribute(int num)
        {
            return string.Format(Constants.aTextFormat, num);
        }

        private static string GetIconAttribute(int num)
        {
            return string.Format(Constants.aIconFormat, num);
        }

        /// <summary>
        /// Registers a text field and an icon string field for each index 1..buiCount, plus the
        /// data entry under ioSave; retrieveAttributes reads the same keys through the same
        /// helpers.
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke(Constants.sError + buiType + Constants.sAttributesTriesAgain);

            // attribute fields
            for (int i = 1; i < buiCount + 1; i++)
            {
                buiOwner.nd.addString(GetTextAttribute(i), string.Format(Constants.aTextName, i), Constants.aTextDefault, string.Empty, false, false);
                buiOwner.nd.addString(GetIconAttribute(i), string.Format(Constants.aIconName, i), Constants.aIconDefault, string.Empty, false, false);
            }
            buiOwner.nd.addData(ioSave, string.Empty);
        }

        /// <summary>
        /// Rebuilds the values property on every call, removing the old prValues and prList entries
        /// first so that the new list replaces the previous one.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(Constants.sError + buiType + Constants.sAttributrsTriesAgain);

            // remove parts of list
            if (buiOwner.Properties.ContainsKey(prValues))
            {
                buiOwner.Properties[prValues].Remove();
            }
            if (buiOwner.Properties.ContainsKey(prList))
            {
                buiOwner.Properties[prList].Remove();
            }

            // create values list
            buiOwner.Properties[prValues] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(owner: buiOwner, name: prValues);
            // The cast holds because the line above stored exactly this type under prValues.
            SOLNOTECProperty < IEnumerable < DriverEntityAvailableValue >> valuesProperty = (SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)buiOwner.Properties[prValues];
            List<DriverEntityAvailableValue> newNameValues = new List<DriverEntityAvailableValue>();

            // update buttons
            for (int i = 1; i < buiCount + 1; i++)
            {
                string text = buiOwner.nd.getString(GetTextAttribute(i));
                string icon = buiOwner.nd.getString(GetIconAttribute(i));

                // exclude blank buttons
                bool active = string.IsNullOrEmpty(text) ? false : true;
                
                // Indexes Buttons by i - 1, so Buttons must hold at least buiCount entries, as the
                // constructor creates. A blank text hides and disables the button, keeps it out of
                // the values list, and makes nextButton, createUI and establishEvents skip it.
                Buttons[i - 1].Value.active = active;
                Buttons[i - 1].Value.text = text;
                Buttons[i - 1].Value.icon = icon;
                Buttons[i - 1].updateUI(
                    uiText: text,
                    uiIcon: icon,
                    visible: active,
                    enabled: active);

                // add parameter
                if (active)
                {
                    // Each entry uses the text as both value and label, so OnList receives the
                    // button text and setButton can match it.
                    newNameValues.Add(CPLLCIO.CreateAvailableValue(text, text));
                }
            }
            valuesProperty.Value = newNameValues;

            // retreive saved input number
            currentMode = buiOwner.nd.getString(ioSave);

            // need to update buttons
            if (string.IsNullOrEmpty(currentMode))
            {
                // With no saved mode, the first active button is selected through setButton, which
                // also saves it; if no button is active, nothing is selected and the defaults are
                // shown.
                onConsole?.Invoke(Constants.sError + buiType + Constants.sSelectButtonActive);

                // select first active button
                foreach (CPLLCSDKExtensionUIButton item in Buttons.Where(x => x.Value.active == true))
                {
                    setButton(item.Value.text);
                    break;
                }
            }

            // Publishes state even when a restored mode matches no button; getIcon and getLabel
            // then return the defaults.
            onStateChanged?.Invoke(getIcon(), getLabel());
        }

        /// <summary>
        /// Replaces the select action named prList, whose string parameter refers to prValues, the
        /// property that retrieveAttributes fills with active texts; executing the action calls
        /// OnList.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(Constants.sError + buiType + Constants.sActionsTriesAgain + buiType);

            // link buttons
            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                button.establishActions(false, false, false);
            }

            // select
            SOLNOTECAction.Remove(buiOwner, prList);
            buiOwner.Actions[prList] = new SOLNOTECAction(owner: buiOwner, name: prList, label: prSelect);
            buiOwner.Actions[prList].AddParameter<string>(prList, null, null, prValues);
            buiOwner.Actions[prList].Create(true, false);
            buiOwner.Actions[prList].onExecuted += OnList;
        }

        private bool interlockEnabled
        {
            get { return mInterlockEnabled; }
            set { mInterlockEnabled = value; }
        }

        private static string GetEventTag(int num)
        {
            return string.Format(Constants.tEventFormat, num);
        }

        private static string GetInactiveEventTag(int num)
        {
            return string.Format(Constants.tInactiveEventFormat, num);
        }

        /// <summary>
        /// The single-argument override does nothing; only the two-flag overload creates events.
        /// </summary>
        public override void establishEvents(bool usePress = true)
        {
        }

        /// <summary>
        /// Reads active and text, so it needs retrieveAttributes to run first. For index 2 the
        /// press tag is GetEventTag(2) and the reset tag is GetInactiveEventTag(2), the same tags
        /// setButton looks up through Value.index.
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke(Constants.sInterlock + buiType + Constants.sEventTriesAgain);

            // buiOwner.Events[] - Select Last Active Press - Name
            for (int i = 1; i < buiCount + 1; i++)
            {
                string tag = GetEventTag(i);
                string inactiveTag = GetInactiveEventTag(i);

                CPLLCSDKExtensionUIButton button = Buttons[i - 1];
                string text = button.Value.text + Constants.sPress;
                string inactivetext = button.Value.text + Constants.sReset;
                
                // Existing events are removed before the active check, so a button that has become
                // blank loses its old events rather than keeping them.
                SOLNOTECEvent.Remove(buiOwner, tag);
                if (button.Value.active & hasActive)
                {
                    buiOwner.Events[tag] = new SOLNOTECEvent(owner: buiOwner, name: tag, label: text, buttonHeldReady: true);
                }

                SOLNOTECEvent.Remove(buiOwner, inactiveTag);
                if (button.Value.active & hasInactive)
                {
                    buiOwner.Events[inactiveTag] = new SOLNOTECEvent(owner: buiOwner, name: inactiveTag, label: inactivetext, buttonHeldReady: true);
                }
            }
            // From here on, setButton reports state and fires events.
            interlockEnabled = true;
        }

        /// <summary>
        /// Only active buttons contribute to the returned UI script.
        /// </summary>
        public override string createUI(int indent)
        {
            // build config script
            StringBuilder sb = new StringBuilder();

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                if (button.Value.active)
                {
                    sb.Append(button.createUI(indent, true, true));
                }
            }

            return sb.ToString();
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(Constants.sError + buiType + Constants.sUserInterfaceTriesAgain);
            uiInitialized = true;
        }

        /// <summary>
        /// Initializes only on the first call; visible and enabled are not applied here.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(Constants.sError + buiType + Constants.sUserInterfaceUpdateTriesAgain);
            if (!uiInitialized)
            {
                initializeUI();
            }
        }

        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getLabel());
        }

        /// <summary>
        /// The parameter arrives under the prList key set in establishActions, and its value is a
        /// button text from the values list.
        /// </summary>
        private void OnList(string action, IDictionary<string, DriverEntityValue> param)
        {
            // getting value
            string input = param[prList].GetValue<string>();
            setButton(input);
        }
    }
}
