/*
 * Builds a PIN lock panel on the owner's UI: a keypad, a group with change and check buttons, and
 * a group with cancel and save buttons, each group shown or hidden through a boolean entity
 * property. Link wires the children. Keypad input goes to _pinEntered. Check unlocks when the
 * entry matches _pinCurrent, change swaps to the cancel/save group, and save makes the entry the
 * new PIN. hidePinCode unlocks and starts a timer whose expiry calls timerStop, which locks again
 * through showPinCode. establishProperties and establishEvents must run before showPinCode or
 * hidePinCode, because those methods write the properties and trigger the events that the
 * establish methods create.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Class designed to handle Pin Code entry
    /// </summary>
    public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Prefix for some console messages; the other messages write the same text as a literal.
        /// </summary>
        private const string UIX = "CPLLCSDKXUIPinCode";

        #region Properties

        /// <summary>
        /// Defined by the client and is used to setup the fields for the config
        /// </summary>
        private string _pinType { get; set; }

        /// <summary>
        /// Action when the pin is unlocked
        /// </summary>
        public Action onPinUnLocked;

        /// <summary>
        /// Action when the pin is locked
        /// </summary>
        public Action onPinLocked;

        /// <summary>
        /// Id value pfor all the fields establishAttributes
        /// </summary>
        private int _id { get; set; }

        /// <summary>
        /// Lock-out countdown. timerStart and timerExtend replace it with a new timer, and Dispose
        /// and timerStop dispose it.
        /// </summary>
        protected SOLNOTEC.Support.SOLNOTECTimer _pinTimer { get; set; }

        /// <summary>
        /// Attribute for the save command
        /// </summary>
        public string ioPinSave { get; set; }

        /// <summary>
        /// The constructor gives the keypad the base id and gives the four buttons the next four
        /// ids.
        /// </summary>
        private CPLLCSDKExtensionUIKeypad _keypad { get; set; }
        private CPLLCSDKExtensionUIButton _change { get; set; }
        private CPLLCSDKExtensionUIButton _check { get; set; }
        private CPLLCSDKExtensionUIButton _cancel { get; set; }
        private CPLLCSDKExtensionUIButton _save { get; set; }

        /// <summary>
        /// The PIN that check and change compare against. It is loaded from the saved value, or
        /// from the initial PIN when nothing was saved, and save replaces it.
        /// </summary>
        private string _pinCurrent { get; set; }

        /// <summary>
        /// Initial PIN read from "uiInitialPin"; a non-empty value turns the whole lock feature on.
        /// </summary>
        private string _pinInitial { get; set; }

        /// <summary>
        /// Keypad text as last reported by the keypad; show and hide both clear it.
        /// </summary>
        private string _pinEntered { get; set; }

        /// <summary>
        /// Read from "uiPinSeconds" and passed to every new timer as its period.
        /// </summary>
        private long _pinSeconds { get; set; }

        /// <summary>
        /// Property name for the number key pad visible field,used to display the keypad
        /// </summary>
        public string prPCVisible { get; set; }

        /// <summary>
        /// Property name for the change/check key pad group visible field,used to display the keypad
        /// </summary>
        public string prPCCVisible { get; set; }

        /// <summary>
        /// Property name for the cancel/save key pad group visible field,used to display the keypad
        /// </summary>
        public string prPCUVisible { get; set; }

        /// <summary>
        /// Show/Hide the Pin Code
        /// </summary>
        public bool hasPinCode { get; set; }

        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">The driver</param>
        /// <param name="pinType">The type of pin sending to the driver</param>
        /// <param name="id">The id value</param>
        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, string pinType = "Pin", int id = 10)
        {
            _owner = owner;

            _pinType = pinType;
            _id = id;

            string pin = CPLLCSDKUIX.uiRemoveSpaces(_pinType);

            // The property names carry the id zero-padded to three digits, so id 10 gives pin010V,
            // pin010CV and pin010UV. They must be set before establishProperties registers them.
            prPCVisible = string.Format("pin{0:000}V", _id);
            prPCCVisible = string.Format("pin{0:000}CV", _id);
            prPCUVisible = string.Format("pin{0:000}UV", _id);
            // Configuration key for the saved PIN, built from pinType after uiRemoveSpaces.
            ioPinSave = "pin" + pin + "Save";

            _keypad = new CPLLCSDKExtensionUIKeypad(_owner, "pin", _id);
            // The pre-increment moves _id past the keypad's id, so with id 10 the buttons get 11,
            // 12, 13 and 14 and _id ends at 14.
            _change = new CPLLCSDKExtensionUIButton(_owner, "pinChange", new CPLLCSDKUIXButton(), ++_id);
            _check = new CPLLCSDKExtensionUIButton(_owner, "pinCheck", new CPLLCSDKUIXButton(), ++_id);
            _cancel = new CPLLCSDKExtensionUIButton(_owner, "pinCancel", new CPLLCSDKUIXButton(), ++_id);
            _save = new CPLLCSDKExtensionUIButton(_owner, "pinSave", new CPLLCSDKUIXButton(), ++_id);

            _isInitialized = false;
        }

        /// <summary>
        /// Remove Items
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] Dispose");

            // Null-conditional because the timer only exists once timerStart has run.
            _pinTimer?.Dispose();
        }

        /// <summary>
        /// Subscribes handlers to the child controls; each call adds them again. Console output
        /// from the children is forwarded only in testing mode.
        /// </summary>
        public override void Link(bool isTesting = false)
        {

            onConsole?.Invoke(String.Format("{0}[{1}] Link {2}", UIX, _pinType, isTesting));

            if (isTesting)
            {
                _keypad.onConsole += onConsole;
            }
            _keypad.onException += onException;
            _keypad.onValueChanged += (string s) =>
            {
                // Keeps the latest keypad text and mirrors it into the owner's "pinCode" property,
                // which this class does not create.
                _pinEntered = s;
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] change");
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _pinEntered;
            };

            if (isTesting)
            {
                _change.onConsole += onConsole;
            }
            _change.onException += onException;
            _change.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] change pressed");
                // The match ignores case under the current culture. On a match only the groups
                // swap; the keypad stays visible and keeps the entered text.
                if (string.Equals(_pinEntered, _pinCurrent, StringComparison.CurrentCultureIgnoreCase))
                {
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(usePropertyUpdateTimer: false))
                    {
                        ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = false;
                        ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = true;
                    }
                }
            };

            if (isTesting)
            {
                _check.onConsole += onConsole;
            }
            _check.onException += onException;
            _check.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] check pressed");
                // A match unlocks the panel; on a mismatch nothing changes and the entry stays.
                if (string.Equals(_pinEntered, _pinCurrent, StringComparison.CurrentCultureIgnoreCase))
                {
                    hidePinCode();
                }
            };

            if (isTesting)
            {
                _cancel.onConsole += onConsole;
            }
            _cancel.onException += onException;
            _cancel.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] cancel pressed");
                // Restores the change/check group without touching _pinCurrent.
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(usePropertyUpdateTimer: false))
                {
                    ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = true;
                    ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = false;
                }
            };

            if (isTesting)
            {
                _save.onConsole += onConsole;
            }
            _save.onException += onException;
            _save.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] save pressed");
                // Whatever the keypad holds when save is pressed becomes the PIN. It is persisted
                // under ioPinSave, then the panel unlocks and the timer starts.
                _pinCurrent = _pinEntered;
                CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioPinSave, _pinCurrent);
                hidePinCode();
            };
        }

        /// <summary>
        /// Locks the panel: clears the entry, shows the keypad and the change/check group, hides
        /// cancel/save and the owner's "controls".
        /// </summary>
        public void showPinCode()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] showPinCode", UIX, _pinTimer));

            // Both the field and the keypad are cleared, so a previous entry cannot be reused.
            _pinEntered = "";
            _keypad.Value = _pinEntered;
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(usePropertyUpdateTimer: false))
            {
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _pinEntered;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCVisible]).Value = true;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = true;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = false;
                ((SOLNOTECProperty<bool>)_owner.Properties["controls"]).Value = false;
                // onPinLocked runs inside the batch, so any property changes it makes go out with
                // these. The pinLocked event is triggered after the batch closes.
                onPinLocked?.Invoke();
            }
            _owner.Events["pinLocked"].Trigger();
        }

        /// <summary>
        /// Unlocks the panel: hides all three groups, shows "controls", then starts the re-lock
        /// countdown.
        /// </summary>
        public void hidePinCode()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] hidePinCode", UIX, _pinTimer));

            _pinEntered = "";
            _keypad.Value = _pinEntered;
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(usePropertyUpdateTimer: false))
            {
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _pinEntered;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCVisible]).Value = false;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = false;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = false;
                ((SOLNOTECProperty<bool>)_owner.Properties["controls"]).Value = true;
                onPinUnLocked?.Invoke();
            }
            _owner.Events["pinUnlocked"].Trigger();
            // timerStart returns at once when no initial PIN is configured, so the panel then
            // stays unlocked.
            timerStart();
        }

        #region Save/Load

        /// <summary>
        /// Registers the saved-PIN key with the given default value.
        /// </summary>
        public void establishAttributes(string value)
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] establishAttributes");

            _owner.nd.addData(ioPinSave, value);
        }

        public override void retrieveAttributes()
        {

            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] retrieveAttributes");

            // All three values are read before hasPinCode is derived.
            _pinCurrent = _owner.nd.getString(ioPinSave);
            _pinInitial = _owner.nd.getString("uiInitialPin");
            _pinSeconds = _owner.nd.getLong("uiPinSeconds");

            // Only an initial PIN enables the feature; a saved PIN with an empty initial PIN
            // leaves it off.
            hasPinCode = !string.IsNullOrEmpty(_pinInitial);

            // With nothing saved and "1234" as the initial PIN, _pinCurrent becomes "1234".
            if (string.IsNullOrEmpty(_pinCurrent))
            {
                _pinCurrent = _pinInitial;
            }

            onConsole?.Invoke(String.Format("{0}[{1}] retrieveAttributes {2}", UIX, _pinType, hasPinCode));
        }

        #endregion Save/Load

        #region Pin Menu Timer

        /// <summary>
        /// True from timerStart until timerStop; timerExtend checks it.
        /// </summary>
        private bool _running { get; set; }

        public void timerStart()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] timerStart {2}", UIX, _pinType, hasPinCode));

            if (!hasPinCode) return;

            // Disposes any previous timer so only one countdown is pending.
            _pinTimer?.Dispose();
            _pinTimer = new SOLNOTEC.Support.SOLNOTECTimer(timerStop, _pinSeconds, false, false);
            _running = true;
        }

        public void timerExtend()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] timerExtend {2}:{3}", UIX, _pinType, hasPinCode, _running));

            // Restarts only a countdown that is already running, so activity while locked does not
            // start one.
            if (!hasPinCode || !_running) return;

            _pinTimer?.Dispose();
            // A new timer restarts the full period instead of adding time to what is left.
            _pinTimer = new SOLNOTEC.Support.SOLNOTECTimer(timerStop, _pinSeconds, false, false);
        }

        public void timerStop()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] timerStop");

            // Clearing _running first stops a later timerExtend from restarting the countdown
            // after the lock.
            _running = false;
            _pinTimer?.Dispose();
            showPinCode();
        }
        #endregion Pin Menu Timer

        #region Create Entity Model Properties

        /// <summary>
        /// Creates only the three visibility properties, then has each child create its own;
        /// "pinCode" and "controls" must come from elsewhere.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] establishProperties");

            _owner.Properties[prPCVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prPCVisible, null, null, null, null, false, true, false);
            _owner.Properties[prPCCVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prPCCVisible, null, null, null, null, false, true, false);
            _owner.Properties[prPCUVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prPCUVisible, null, null, null, null, false, true, false);

            _keypad.establishProperties();
            _change.establishProperties();
            _check.establishProperties();
            _cancel.establishProperties();
            _save.establishProperties();
        }

        #endregion Create Entity Model Properties

        #region Create Entity Model Actions

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] establishActionsPinCode");

            _keypad.establishActions();
            // Each button receives false in its establishActions call.
            _change.establishActions(false);
            _check.establishActions(false);
            _cancel.establishActions(false);
            _save.establishActions(false);
        }

        #endregion Create Entity Model Actions

        #region Create Entity Model Events

        /// <summary>
        /// Copies the four flags onto the owner's Base; nothing in this class calls it.
        /// </summary>
        public virtual void displaySection(bool pin, bool check, bool save, bool controls)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIPinCode[{_pinType}] displaySection P:{pin} C:{check} S:{save} CTRLS:{controls}");
            _owner.Base.showPin = pin;
            _owner.Base.showCheck = check;
            _owner.Base.showSave = save;
            _owner.Base.showControls = controls;
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] establishEvents");

            // The events are keyed by owner, so a second instance reuses those made by the first,
            // and its _pinType does not appear in their labels.
            if (_owner.Events.ContainsKey("pinLocked"))
                return;

            _owner.Events["pinLocked"] = new SOLNOTECEvent(_owner.Entity, "pinLocked", _pinType + " Locked", true);
            _owner.Events["pinUnlocked"] = new SOLNOTECEvent(_owner.Entity, "pinUnlocked", _pinType + " UnLocked", true);
        }

        #endregion Create Entity Model Events

        #region Create UI

        public string createUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _pinType + "] createUi");

            // Nests the markup: an outer control group at indent 12, the keypad and two button
            // groups at 15, and buttons at 18. Each group is bound to its visibility property.
            return CPLLCSDKUIX.uiControlGroupBegin(prPCVisible, 12) +
                _keypad.createUI("^Clear", "^Back", 15) +
                CPLLCSDKUIX.uiButtonGroupBegin(prPCCVisible, 15) +
                _change.createUI(18, false, false) +
                _check.createUI(18, false, false) +
                CPLLCSDKUIX.uiButtonGroupEnd(15) +
                CPLLCSDKUIX.uiButtonGroupBegin(prPCUVisible, 15) +
                _cancel.createUI(18, false, false) +
                _save.createUI(18, false, false) +
                CPLLCSDKUIX.uiButtonGroupEnd(15) +
                CPLLCSDKUIX.uiControlGroupEnd(12);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] initializeUI {2} &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&", UIX, _pinType, hasPinCode));

            // The panel starts locked when the feature is on. Otherwise hidePinCode shows the
            // controls, and its timerStart does nothing.
            if (hasPinCode)
            {
                showPinCode();
            }
            else
            {
                hidePinCode();
            }

            _keypad.initializeUI();
            _change.initializeUI("^ChangePin", "icSettings");
            _check.initializeUI("^CheckPin", "icCheckmark");
            _cancel.initializeUI("^Cancel", "icCheckboxOff");
            _save.initializeUI("^Save", "icCheckboxOn");

            _isInitialized = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(String.Format("{0}[{1}] updateUI {2}:{3}:{4}", UIX, _pinTimer, visible, enabled, _isInitialized));

            // Initializes lazily on the first update, then refreshes every child.
            if (!_isInitialized)
            {
                initializeUI();
            }

            _keypad?.updateUI();
            _change?.updateUI();
            _check?.updateUI();
            _cancel?.updateUI();
            _save?.updateUI();
        }

        #endregion Create UI
    }
}
