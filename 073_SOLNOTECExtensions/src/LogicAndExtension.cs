/*
 * Simulates a pool cover using timers alone. Open and Close mark the cover as moving and start a
 * SOLNOTECTimer, and its callback records the end position, raises the matching programmable event
 * and saves isOpened. Travel times come from two UInt16 user attributes delivered through
 * onUShorts. Every state change goes through onUpdate, which maps the enabled, moving and opened
 * flags onto UI properties and commits them. Connect must run before the UI shows anything: it
 * links the license, restores the pin, the saved position and the enabled state, and clears
 * _initializing. DoCommand routes the panel's open, stop and close commands into the same public
 * operations after license and pin checks.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.ConfigurationLib;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.BaseClass;
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Enums.DiagnosticMonitoring;
using Crestron.RAD.ConfigurationLib.Settings;
using SOLNOTEC.Extensions;

namespace SOLNOTEC.Extensions
{
    public class LogicAndExtension : SOLNOTECExtensionCloud
    {
        #region Globals
        /// <summary>
        /// These three constants are passed to the base constructor as they stand, and no other
        /// code here reads them.
        /// </summary>
        private const string en = "UIPoolCover";
        private const string ei = "uipool";
        private const bool et = false;

        /// <summary>
        /// Icon names used as mainIcon when the cover rests open or closed, both while enabled and
        /// while disabled.
        /// </summary>
        private String _open = "icShadesOpen";
        private String _close = "icShadesClosed";

        /// <summary>
        /// Help texts for the two travel-time attributes: cOpen goes with movingOpen and cClose
        /// with movingClose.
        /// </summary>
        private const String cClose = "Number of seconds it takes the gate to transition between fully opened and fully closed.";
        private const String cOpen = "Number of seconds it takes the gate to transition between fully closed and fully open.";
        #endregion

        #region Constructor
        public LogicAndExtension()
            : base(ei, en, et)
        {
            // A failure while setting up attributes or properties is logged through onException,
            // so construction itself does not throw.
            try
            {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }
        #endregion

        #region Method Overrides
        private void establishAttributes()
        {
            establishAttributesLicense("https://products.example/product/logic-and/");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");

            // Both attributes default to 10 seconds, and their values reach this class through
            // onUShorts under the same keys, movingOpen and movingClose.
            AddUserAttribute(UserAttributeType.Uint16, "movingOpen", "Seconds between Fully Closed/Opened", cOpen, true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.UInt16, "10");
            AddUserAttribute(UserAttributeType.Uint16, "movingClose", "Seconds between Fully Opened/Closed", cClose, true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.UInt16, "10");

            _onClick = false;
            _onlyTile = false;
        }
        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();
            // eopen and eclose are the read-only flags that onUpdate uses to tell the panel which
            // of Open and Close may be pressed.
            _properties["eopen"] = CreateProperty<Boolean>(new PropertyDefinition("eopen", "", DevicePropertyType.ReadOnly));
            _properties["eclose"] = CreateProperty<Boolean>(new PropertyDefinition("eclose", "", DevicePropertyType.ReadOnly));
        }
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
            // The license check sits outside the try and answers AccessDenied before the pin is
            // checked. A command not listed below, or one that throws, still returns Success.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.AccessDenied, "License Expired");
            try
            {
                // When a pin is in force, the input goes through processUiInputsPinCode first, and
                // a false result stops the command with AccessDenied.
                if (_enabledPin) if (!processUiInputsPinCode(command, parameters)) return new OperationResult(OperationResultCode.AccessDenied, "Invalid Pin Code");
                switch (command)
                {
                    case "open":
                        PoolCoverOpen();
                        break;
                    case "stop":
                        PoolCoverStop();
                        break;
                    case "close":
                        PoolCoverClose();
                        break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }
            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// _isMoving is true from Open or Close until the timer callback or Stop. _isOpened changes
        /// only when a move ends, so during travel it still holds the starting position.
        /// </summary>
        private bool _isMoving { get; set; }
        private bool _isOpened { get; set; }
        /// <summary>
        /// A new timer is created for each move, and Stop disposes whichever ones exist.
        /// </summary>
        private SOLNOTECTimer _timerOpen { get; set; }
        private SOLNOTECTimer _timerClose { get; set; }

        [ProgrammableOperation("Pool Cover Enable")]
        public void PoolCoverEnable()
        {
            onConsole(String.Format("Enable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Returns when unlicensed or already enabled, so the event and the saved setting
            // follow only a real change.
            if (!_license.isLicensed || _isEnabled) return;
            _isEnabled = true;
            onUpdate();
            PoolCoverEnabled?.Invoke();
            SaveSetting("isEnabled", true);
        }

        [ProgrammableOperation("Pool Cover Disable")]
        public void PoolCoverDisable()
        {
            onConsole(String.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Same guard as Enable, inverted, so an already disabled cover raises no second
            // Disabled event.
            if (!_license.isLicensed || !_isEnabled) return;
            _isEnabled = false;
            onUpdate();
            PoolCoverDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }

        [ProgrammableOperation("Pool Cover Open")]
        public void PoolCoverOpen()
        {
            onConsole(String.Format("Open E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_isEnabled || !_license.isLicensed) return;
            // Open and Close are ignored during travel, as the panel's disabled buttons show; Stop
            // ends the travel.
            if (_isMoving) return;

            // When the cover is already open, or movingOpen is 0, the timer still runs, for a tenth
            // of a second, so the Opening then Opened sequence and its save always happen. Otherwise
            // it waits the configured travel time, e.g. movingOpen of 10 gives a 10 second timer.
            double useTime = _isOpened == true || _movingOpen == 0 ? 0.1 : _movingOpen;
            _isMoving = true;
            _timerOpen = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(this.PoolCoverIsOpened), useTime, false);
            onUpdate();
            PoolCoverOpening?.Invoke();
            timerStart();
        }

        /// <summary>
        /// Callback of the open timer, also called directly by Connect to replay a saved open
        /// position. It clears _isMoving, marks the cover open, raises Opened and saves isOpened.
        /// </summary>
        private void PoolCoverIsOpened()
        {
            onConsole(String.Format("Opened E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_isEnabled || !_license.isLicensed) return;
            _isMoving = false;
            _isOpened = true;
            onUpdate();
            PoolCoverOpened?.Invoke();
            SaveSetting("isOpened", _isOpened);
        }

        [ProgrammableOperation("Pool Cover Stop")]
        public void PoolCoverStop()
        {
            onConsole(String.Format("Stop M:{0} E:{1} L:{2}", _isMoving, _isEnabled, _license.isLicensed));
            if (!_isEnabled || !_license.isLicensed) return;
            if (!_isMoving) return;
            // Both timers are disposed because Stop does not track which direction is under way.
            _timerOpen?.Dispose();
            _timerClose?.Dispose();

            PoolCoverStopped?.Invoke();
            // A cover halted midway is recorded and saved as opened, so onUpdate then enables
            // Close and disables Open.
            _isOpened = true;
            _isMoving = false;
            onUpdate();
            SaveSetting("isOpened", true);
            timerStart();
        }

        [ProgrammableOperation("Pool Cover Close")]
        public void PoolCoverClose()
        {
            onConsole(String.Format("Close E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_isEnabled || !_license.isLicensed) return;
            if (_isMoving) return;
            // Mirrors the open case: if the cover is already closed, or movingClose is 0, the timer
            // runs for 0.1 seconds instead of the movingClose travel time.
            double useTime = _isOpened == false || _movingClose == 0 ? 0.1 : _movingClose;
            _isMoving = true;
            _timerClose = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(this.PoolCoverIsClosed), useTime, false);
            onUpdate();
            PoolCoverClosing?.Invoke();
            timerStart();
        }

        /// <summary>
        /// Counterpart of PoolCoverIsOpened: the close timer's callback, and Connect's replay of a
        /// saved closed position.
        /// </summary>
        private void PoolCoverIsClosed()
        {
            onConsole(String.Format("Closed E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_isEnabled || !_license.isLicensed) return;
            _isMoving = false;
            _isOpened = false;
            onUpdate();
            PoolCoverClosed?.Invoke();
            SaveSetting("isOpened", _isOpened);
        }
        #endregion
        #region Events
        [ProgrammableEvent("Pool Cover Enabled")]
        public event Action PoolCoverEnabled;
        [ProgrammableEvent("Pool Cover Disabled")]
        public event Action PoolCoverDisabled;
        [ProgrammableEvent("Pool Cover Opening")]
        public event Action PoolCoverOpening;
        [ProgrammableEvent("Pool Cover Opened")]
        public event Action PoolCoverOpened;
        [ProgrammableEvent("Pool Cover Stopped")]
        public event Action PoolCoverStopped;
        [ProgrammableEvent("Pool Cover Closing")]
        public event Action PoolCoverClosing;
        [ProgrammableEvent("Pool Cover Closed")]
        public event Action PoolCoverClosed;
        #endregion

        #region Overrides
        /// <summary>
        /// Travel times in seconds, zero until onUShorts delivers the attribute values. A zero
        /// value makes Open or Close use the 0.1 second timer.
        /// </summary>
        private ushort _movingClose { get; set; }
        private ushort _movingOpen { get; set; }

        protected override void onUShorts(string key, ushort value)
        {
            // The base handler runs first, then only the two travel-time keys are cached here and
            // other keys are ignored.
            base.onUShorts(key, value);
            switch (key)
            {
                case "movingClose":
                    _movingClose = value;
                    break;
                case "movingOpen":
                    _movingOpen = value;
                    break;

            }
        }

        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;
                // _initializing is cleared before the state replay below, because onUpdate returns
                // early while it is set.
                _initializing = false;
                _isInitialized = true;
                _license.Link(_licenseKey);
                onConsole("initialPin " + _initialPin);
                _currentPin = getSetting("currentPin", _initialPin);

                // _isOpened is assigned before the replay, so the saved position holds even if
                // PoolCoverIsOpened or PoolCoverIsClosed returns early because the cover is not
                // yet enabled.
                _isOpened = getSetting("isOpened", false);
                if (_isOpened) PoolCoverIsOpened();
                else PoolCoverIsClosed();

                // Enable and Disable each return at once when the flag already matches, so the
                // opposite state is set first and the saved state is replayed with its event.
                bool savedEnabled = getSetting("isEnabled", true);
                _isEnabled = !savedEnabled;
                if (savedEnabled) PoolCoverEnable();
                else PoolCoverDisable();
                // Setting the flag directly keeps it equal to the saved value even when Enable or
                // Disable returned early without a license. For example, a saved true with no
                // license leaves Enable returning at once, and this line still sets _isEnabled to
                // true.
                _isEnabled = savedEnabled;

                onConsole(String.Format("O:{0} CP:{1}", _isOpened, _currentPin));
                // Pin entry is switched on only when a current pin is stored. displaySections
                // receives that flag as its first two arguments and its inverse as the last.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
                onUpdate();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }
        /// <summary>
        /// Hides the keypad, pin, save and controls sections and writes the message into pinCode.
        /// onUpdate calls it with ^Disabled.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<Boolean>)_properties["keypad"]).Value = false;
            ((PropertyValue<Boolean>)_properties["pin"]).Value = false;
            ((PropertyValue<Boolean>)_properties["save"]).Value = false;
            ((PropertyValue<Boolean>)_properties["controls"]).Value = false;
            ((PropertyValue<String>)_properties["pinCode"]).Value = message;
        }
        protected override void onUpdate()
        {
            try
            {
                onConsole(String.Format("onUpdate {0}:{1} M:{2} O:{3} E:{4}", _initializing, _hasError, _isMoving, _isOpened, _isEnabled));
                // Nothing is pushed while an error is flagged or before Connect clears
                // _initializing.
                if (_hasError || _initializing) return;

                if (_isEnabled)
                {

                    ((PropertyValue<Boolean>)_properties["keypad"]).Value = _showPin;
                    ((PropertyValue<Boolean>)_properties["pin"]).Value = _showCheck;
                    ((PropertyValue<Boolean>)_properties["save"]).Value = _showSave;
                    ((PropertyValue<Boolean>)_properties["controls"]).Value = _showControls;
                    ((PropertyValue<String>)_properties["secIcon"]).Value = "";

                    // During travel the main icon is a spinner and eopen and eclose are both
                    // false, so neither direction can be pressed until the move ends or Stop is
                    // used. The label is taken from _isOpened, which still holds the starting
                    // position, so a closed cover that is opening shows ^Opening.
                    if (_isMoving)
                    {

                        ((PropertyValue<String>)_properties["mainIcon"]).Value = "icSpinner";
                        ((PropertyValue<String>)_properties["mainStatus"]).Value = _isOpened ? "^Closing" : "^Opening";
                        ((PropertyValue<String>)_properties["pinCode"]).Value = _isOpened ? "^Closing" : "^Opening";
                        ((PropertyValue<Boolean>)_properties["eopen"]).Value = false;
                        ((PropertyValue<Boolean>)_properties["eclose"]).Value = false;
                    }
                    else
                    {
                        ((PropertyValue<String>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                        ((PropertyValue<String>)_properties["mainStatus"]).Value = _isOpened ? "^Opened" : "^Closed";
                        ((PropertyValue<String>)_properties["pinCode"]).Value = _isOpened ? "^Opened" : "^Closed";
                        ((PropertyValue<Boolean>)_properties["eopen"]).Value = !_isOpened;
                        ((PropertyValue<Boolean>)_properties["eclose"]).Value = _isOpened;
                    }
                }
                else
                {
                    ((PropertyValue<String>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<String>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                    ((PropertyValue<String>)_properties["mainStatus"]).Value = "^Disabled";
                    // A disabled cover keeps showing the icon for its last position, with a yellow
                    // secondary icon, and onClear hides its sections.
                    onClear("^Disabled");
                }
                // Commit runs once after all properties are set, on both the enabled and the
                // disabled path.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }

        }
        #endregion
    }
}
