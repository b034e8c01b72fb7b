/*
 * Exposes a two-state toggle as an extension device tile, relying on helpers outside this class
 * for licensing, PIN handling, settings storage and console logging. The constructor declares the
 * user attributes and UI properties, and Connect then restores the saved PIN, toggle state and
 * enabled state. UI commands arrive in DoCommand, pass the license gate and the optional PIN gate,
 * and are routed to the same ToggleOn, ToggleOff and ToggleToggle operations that programming can
 * call. Each change to the shared _isToggled and _isEnabled flags is saved with SaveSetting and
 * then pushed to the UI by onUpdate, which maps the two flags onto icon, status and label
 * properties and commits them.
 */
using System;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro;

using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;


namespace SOLNOTEC.Extensions
{
    public class UITileToggleExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// These three constants are handed to the base constructor, so changing them changes the
        /// identity the base registers for this extension.
        /// </summary>
        const string en = "UITileToggle";
        const string ei = "uitoggle";
        const bool et = false;

        const string cDevice = "Indicates if the device's feedback is to be used to show toggle state.  If unchecked feedback will be based on the last ui button pushed or sequence option selected.";
        const string cShow = "Clicking the link on the right, take's you to Crestron Home's icon PDF document which can be used to determine icon text strings.";
        const string cPin = "Enter initial numeric PIN code.  Leave blank to disable PIN.";
        const string cIcons = "https://sdkcon78221.crestron.com/sdk/Crestron_Certified_Drivers_SDK/Content/Extension-Device-Icons.pdf";

        //----------------------------------------------------------------------------------------------------------------------------

        public UITileToggleExtension() : base(ei, en, et) {
            try {
                // Both setup steps run inside the try, so a failure in either is logged through
                // onException and the constructor still returns an object whose remaining setup
                // steps were skipped.
                onConsole($"Constructor");
                establishAttributes();
                establishProperties();
            } catch (Exception e) {
                onException("Constructor", e);
            }
        }

        //----------------------------------------------------------------------------------------------------------------------------
        // defines interface attributes

        private void establishAttributes() {
            // These base helpers configure the shared sections; the empty argument to
            // establishAttributesPinCode means no initial PIN is supplied from here.
            establishAttributesLicense("https://vendor.example/?product=ui-tile-toggle");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            establishAttributesFeedback(false);
            establishAttributesClick(true);
            establishAttributesTileOnly(false);

            // Each attribute id here must match a case in onStrings, because that is where the
            // entered value is copied into the backing field that onUpdate publishes; an id with
            // no matching case is stored by the base only.
            AddUserAttribute(UserAttributeType.SimpleTextbox, "title", "Controls Page Title", "Title to display on Controls Page", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "Lights");
            AddUserAttribute(UserAttributeType.SimpleTextbox, "iconOn", "On Icon", "Icon to display when toggle is on.", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "icLightsOnRegular");
            AddUserAttribute(UserAttributeType.SimpleTextbox, "labelOn", "On Button Text", "Text to display on the On Button", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "On");
            AddUserAttribute(UserAttributeType.SimpleTextbox, "feedbackOn", "On Feedback Text", "Feedback text to display when toggle is on.", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "On");
            AddUserAttribute(UserAttributeType.SimpleTextbox, "iconOff", "Off Icon", "Icon to display when toggle is off.", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "icLightsOffRegular");
            AddUserAttribute(UserAttributeType.SimpleTextbox, "labelOff", "Off Button Text", "Text to display on the Off Button.", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "Off");
            AddUserAttribute(UserAttributeType.SimpleTextbox, "feedbackOff", "Off Feedback Text", "Feedback text to display when toggle is off.", true, UserAttributeRequiredForConnectionType.ConnectDisconnect, UserAttributeDataType.String, "Off");
            // The Url attribute takes cIcons as its value and "CH Icons" as the text shown for the
            // link, with cShow as its description.
            AddUserAttribute(UserAttributeType.Url, "getIcons", "Show CH Icons", cShow, true, 
                UserAttributeRequiredForConnectionType.ConnectDisconnect, 
                UserAttributeDataType.String, cIcons, "CH Icons"
            );
        }

        //----------------------------------------------------------------------------------------------------------------------------
        // defines interface properties

        private void establishProperties() {  
            // The shared main and PIN properties are created first so that the keys used by
            // onUpdate, such as mainIcon, keypad and controls, already exist before this class
            // adds its own.
            establishPropertiesMain();
            establishPropertiesPincode();

            // Property keys differ from the attribute ids, for example the attribute "iconOn"
            // feeds the property "onIcon"; onUpdate does the mapping, so both names must be kept
            // in step.
            _properties["title"]            = CreateProperty<string>(new PropertyDefinition("title", "", DevicePropertyType.String));
            _properties["onIcon"]           = CreateProperty<string>(new PropertyDefinition("onIcon", "", DevicePropertyType.String));
            _properties["onLabel"]          = CreateProperty<string>(new PropertyDefinition("onLabel", "", DevicePropertyType.String));
            _properties["onFeedback"]       = CreateProperty<string>(new PropertyDefinition("onFeedback", "", DevicePropertyType.String));
            _properties["offIcon"]          = CreateProperty<string>(new PropertyDefinition("offIcon", "", DevicePropertyType.String));
            _properties["offLabel"]         = CreateProperty<string>(new PropertyDefinition("offLabel", "", DevicePropertyType.String));
            _properties["offFeedback"]      = CreateProperty<string>(new PropertyDefinition("offFeedback", "", DevicePropertyType.String));

            // eon and eoff are written in onUpdate as inverses of each other, so exactly one of
            // them is true at any time.
            _properties["eon"]           = CreateProperty<bool>(new PropertyDefinition("eon", "", DevicePropertyType.Boolean));
            _properties["eoff"]          = CreateProperty<bool>(new PropertyDefinition("eoff", "", DevicePropertyType.Boolean));
        }

        //----------------------------------------------------------------------------------------------------------------------------
        // standard method to handle commands

        protected override IOperationResult DoCommand(string command, string[] parameters) {
            // Only the first parameter is logged, and the length check keeps an empty array from
            // throwing here.
            onConsole($"DoCommand C:{command} P:[{(parameters.Length > 0 ? parameters[0] : "")}]:{_onlyTile}:{_enabledPin}");

            // The license check comes before the PIN check and the try, so an unlicensed device
            // rejects every command without touching PIN state.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try {
                // When a PIN is in use, processUiInputsPinCode decides whether the command may
                // continue; a false result stops it before the switch, so no toggle operation
                // runs.
                if (_enabledPin)
                    if (!processUiInputsPinCode(command, parameters))
                        return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                // Commands other than toggle, on and off fall through without action and still
                // reach the Success result below.
                switch (command)
                {
                    case "toggle": ToggleToggle(); break;
                    case "on": ToggleOn(); break;
                    case "off": ToggleOff(); break;

                }
            } catch (Exception e) {
                // An exception thrown by a handler is passed to onException, and control then
                // reaches the Success result.
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        //----------------------------------------------------------------------------------------------------------------------------

        bool _isToggled { get; set; }

        //----------------------------------------------------------------------------------------------------------------------------
        #region Opertaions and Events

        [ProgrammableOperation("Toggle Enable")]
        public void ToggleEnable() {
            // Acts only on a change: calling it while already enabled raises no event, saves
            // nothing and does not refresh the UI.
            onConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed) return;

            if (!_isEnabled) {
                _isEnabled = true;
                ToggleEnabled?.Invoke();
                SaveSetting("isEnabled", true);
                onUpdate();
            }
        }

        [ProgrammableOperation("Toggle Disable")]
        public void ToggleDisable() {
            onConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed) return;

            if (_isEnabled) {
                _isEnabled = false;
                ToggleDisabled?.Invoke();
                SaveSetting("isEnabled", false);
                onUpdate();
            }
        }

        [ProgrammableOperation("Toggle On")]
        public void ToggleOn() {
            // ToggleIsOn is raised even in feedback-only mode; in that mode _isToggled is left for
            // ToggleFeedbackOn and ToggleFeedbackOff to change, so the tile shows the device's
            // reported state rather than the button pressed.
            onConsole($"On E:{_isEnabled} L:{_license.isLicensed}:{_onlyFeedback}");
            if (!_isEnabled || !_license.isLicensed) return;

            ToggleIsOn?.Invoke();
            if (!_onlyFeedback) {
                _isToggled = true;
                SaveSetting("toggleState", _isToggled);
                onUpdate();
            }
        }

        [ProgrammableOperation("Toggle Off")]
        public void ToggleOff() {
            // Mirrors ToggleOn: ToggleIsOff is always raised once the gates pass, and the stored
            // state only changes when _onlyFeedback is false.
            onConsole($"Off E:{_isEnabled} L:{_license.isLicensed}:{_onlyFeedback}");
            if (!_isEnabled || !_license.isLicensed) return;

            ToggleIsOff?.Invoke();
            if (!_onlyFeedback) {
                _isToggled = false;
                SaveSetting("toggleState", _isToggled);
                onUpdate();
            }
        }

        [ProgrammableOperation("Toggle Toggle")]
        public void ToggleToggle() {
            onConsole($"Toggle E:{_isEnabled} L:{_license.isLicensed}");
            if (!_isEnabled || !_license.isLicensed) return;

            if (_isToggled) ToggleOff(); else ToggleOn();
        }

        [ProgrammableOperation("Toggle Feedback On")]
        public void ToggleFeedbackOn() {
            onConsole($"Feedback On E:{_isEnabled} L:{_license.isLicensed}");
            if (!_isEnabled || !_license.isLicensed) return;

            _isToggled = true;
            SaveSetting("toggleState", _isToggled);
            onUpdate();
        }

        [ProgrammableOperation("Toggle Feedback Off")]
        public void ToggleFeedbackOff() {
            onConsole($"Feedback Off E:{_isEnabled} L:{_license.isLicensed}");
            if (!_isEnabled || !_license.isLicensed) return;

            _isToggled = false;
            SaveSetting("toggleState", _isToggled);
            onUpdate();
        }

        [ProgrammableEvent("Toggle Enabled")]
        public event Action ToggleEnabled;

        [ProgrammableEvent("Toggle Disabled")]
        public event Action ToggleDisabled;

        [ProgrammableEvent("Toggle Is On")]
        public event Action ToggleIsOn;

        [ProgrammableEvent("Toggle Is Off")]
        public event Action ToggleIsOff;

        #endregion

        //----------------------------------------------------------------------------------------------------------------------------

        #region Attributes and Properties

        string _iconOn { get; set; }
        string _labelOn { get; set; }
        string _iconOff { get; set; }
        string _labelOff { get; set; }
        string _feedbackOff { get; set; }
        string _feedbackOn { get; set; }
        string _title { get; set; }

        /// <summary>
        /// The base handles its own keys first; the switch then caches this class's strings, and
        /// unknown keys are ignored here.
        /// </summary>
        protected override void onStrings(string key, string value) {
            base.onStrings(key, value);
            switch (key) {
                case "iconOn": _iconOn = value; break;
                case "labelOn": _labelOn = value; break;
                case "iconOff": _iconOff = value; break;
                case "labelOff": _labelOff = value; break;
                case "feedbackOff": _feedbackOff = value; break;
                case "feedbackOn": _feedbackOn = value; break;
                case "title": _title = value; break;
            }
        }

        /// <summary>
        /// No boolean attributes of this class need handling, so only the base behaviour applies.
        /// </summary>
        protected override void onBools(string key, bool value) {  
            base.onBools(key, value);
        }
        #endregion

        //----------------------------------------------------------------------------------------------------------------------------

        #region Connect-Disconnect

        public override void Connect() {
            onConsole($"Connect");
            try {
                // Connected and _isInitialized are set before any restore step, so the calls below
                // run with the device already marked connected.
                Connected = true;

                _isInitialized = true;

                // The license is linked before the restore calls below, because ToggleOn,
                // ToggleOff, ToggleEnable and ToggleDisable all return early while unlicensed.
                _license.Link(_licenseKey);

                // pincode setup
                _currentPin = this.getSetting<string>("currentPin", _initialPin);

                // toggle state setup                
                _isToggled = this.getSetting<bool>("toggleState", false);
                // The replay raises ToggleIsOn or ToggleIsOff and saves the state again, but it
                // runs before the enabled state is restored below, so it only takes effect if
                // _isEnabled is already true here; _isToggled itself is already set from settings
                // either way.
                if (_isToggled) ToggleOn(); else ToggleOff();

                // enabled setup: ToggleEnable/ToggleDisable act only on a change, so the opposite state is set first
                bool savedEnabled = this.getSetting<bool>("isEnabled", true);
                // Example: a saved value of true sets _isEnabled to false, so ToggleEnable sees a
                // change, sets it to true, raises ToggleEnabled and saves it.
                _isEnabled = !savedEnabled;
                if (savedEnabled) ToggleEnable(); else ToggleDisable();
                // Reassigning the saved value keeps _isEnabled correct even when the call above
                // returned early, for instance while unlicensed.
                _isEnabled = savedEnabled;

                onConsole($"E:{_isEnabled} T:{_isToggled} H:{_onHome} R:{_onRoom} CP:{_currentPin}");
                // A PIN is in force exactly when the restored PIN is non-empty, and the section
                // layout passed to displaySections depends only on that flag.
                _enabledPin = !String.IsNullOrEmpty(_currentPin);
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);

                // A final refresh publishes the restored state even if neither ToggleEnable nor
                // ToggleDisable reached their own onUpdate.
                onUpdate();  
            } catch (Exception e) {
                onException("Connect", e);
            }
        }
        #endregion

        //---------------------------------------------------------------------------------------------------------------------------

        #region Update 
        protected override void onClear(String message) {
            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
        }

        /// <summary>
        /// Publishes the whole UI state on every call, not just what changed. mainStatus shows
        /// "^Disabled" whenever the device is disabled and otherwise the on or off feedback text,
        /// while mainIcon follows _isToggled regardless of the enabled flag. The secIcon is empty
        /// when enabled. The pinCode property also receives the feedback text here, whereas onClear
        /// writes its message into it.
        /// </summary>
        protected override void onUpdate() {
            try {
                onConsole($"onUpdate {_initializing}:{_hasError}");

                // Nothing is written while the base reports an error or is still initializing, so
                // property values set during that time stay as they were until the next call.
                if (_hasError || _initializing) return;

                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;

                ((PropertyValue<string>)_properties["mainIcon"]).Value = (_isToggled) ? _iconOn : _iconOff;
                ((PropertyValue<string>)_properties["secIcon"]).Value = (_isEnabled) ? "" : "icRemoteButtonYellow";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = (!_isEnabled) ? "^Disabled" : (_isToggled) ? _feedbackOn : _feedbackOff;
                ((PropertyValue<string>)_properties["pinCode"]).Value = (_isToggled) ? _feedbackOn : _feedbackOff;

                ((PropertyValue<string>)_properties["title"]).Value = _title;
                ((PropertyValue<string>)_properties["onIcon"]).Value = _iconOn;
                ((PropertyValue<string>)_properties["onLabel"]).Value = _labelOn;
                ((PropertyValue<string>)_properties["onFeedback"]).Value = _feedbackOn;
                ((PropertyValue<string>)_properties["offIcon"]).Value = _iconOff;
                ((PropertyValue<string>)_properties["offLabel"]).Value = _labelOff;
                ((PropertyValue<string>)_properties["offFeedback"]).Value = _feedbackOff;

                ((PropertyValue<bool>)_properties["eoff"]).Value = _isToggled;
                ((PropertyValue<bool>)_properties["eon"]).Value = !_isToggled;

                // Commit sends all the values set above together, so a property assignment made
                // after this line would not reach the UI until the next onUpdate.
                Commit();

            } catch (Exception e) {
                // A missing property key or failed cast ends the update here and is logged, with
                // no Commit for that call.
                onException("onUpdate", e);
            }
        }
        #endregion
    }
}
