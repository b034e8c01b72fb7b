/*
 * Models a garage door as a dashboard tile whose open and close movements are simulated with
 * timers. There is no real door feedback. Commands from the tile or from programming call
 * GarageDoorOpen or GarageDoorClose. Each starts a one-shot timer and sets a moving flag, and the
 * timer's callback later records the final state, persists it and raises the matching event. An
 * optional auto-close timer and a per-second countdown work together to shut the door after a
 * delay. onUpdate turns the shared flags into icon and status properties. Connect restores the
 * saved opened and enabled state.
 */
#region ========== .NET REFERENCES ===============
using System; // for Object, Random, String, Math, etc...
using System.Collections.Generic; // List<T> Dictionary<T> etc...
using System.Threading.Tasks;  // .NET Framework Async Task support
#endregion
#region ========== CRESTRON REFERENCES ===========
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice; // IOperationResult, OperationResultCode
using Crestron.RAD.Common.Enums; // [JOIN|COMMAND]_[ATTRIBUTE|SCOPE|TYPE].[INPUT|OUTPUT|BIDIRECTIONAL]
using Crestron.RAD.Common.Attributes.Programming; // [ProgrammableOperation|Event]Attribute, [Join]Attribute, etc
using Crestron.RAD.DeviceTypes.ExtensionDevice; // ExtensionDeviceProperties, ExtensionDevicePropertiesFactory, OperationResult
#endregion
#region ========== SOLNOTEC REFERENCES ===============
using SOLNOTEC.Support; // useful solnotec Support Stuff
#endregion

namespace SOLNOTEC.Extensions {
    /// <summary>
    /// All door state lives in private flags and timers on this instance. Every public operation
    /// checks the license and enabled flag itself, so callers need not.
    /// </summary>
    public class UITileGarageDoorExtension : SOLNOTECExtensionCloud {
        private const string en = "UITileGarageDoor";
        private const string ei = "uigd";
        private const Boolean et = false;
        private const string _open = "icGarageOpen";
        private const string _close = "icGarageClosed";

        /// <summary>
        /// These two strings are the help text for the two user attributes registered in
        /// establishAttributes.
        /// </summary>
        private const string cMoving = "Number of seconds it takes the Garage Door to transition between fully opened and fully closed.";
        private const string cAuto = "Number of seconds to wait before automatically closing Garage Door.  Leave zero to not automatically close Garage Door.";
        public UITileGarageDoorExtension() : base(ei, en, et) {
            try {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            }
            //-----------------------------------------------------
            catch (Exception e) { onException("Constructor", e); }
        }

        private void establishAttributes() {
            establishAttributesLicense("https://vendor.example/product/logic-and/");
            establishAttributesScreen(false, true);

            // The keys "movingTime" and "autoClose" must match the cases in onUShorts, which copy
            // the values entered by the user into _movingTime and _autoClose.
            AddUserAttribute(UserAttributeType.Integer, "movingTime", "Seconds between Fully Open/Closed", cMoving, true, UserAttributeRequiredForConnectionType.Yes, UserAttributeDataType.Unsigned, "10");
            AddUserAttribute(UserAttributeType.Integer, "autoClose", "Auto Close Seconds", cAuto, true, UserAttributeRequiredForConnectionType.Yes, UserAttributeDataType.Unsigned, "0");
            
            _onClick = true;
            _onlyTile = true;
        }
        private void establishProperties() {
            establishPropertiesMain();
        }
        // === ProgramOperations ======================== ===
        protected override IOperationResult DoCommand(string command, string[] parameters) {
            // Only the first parameter is logged, and an empty string is used when none are given,
            // so an empty array does not throw here.
            onConsole(string.Format("DoCommand C:{0} P:{1}", command, parameters.Length > 0 ? parameters[0] : ""));
            // An unlicensed extension reports failure to the caller instead of silently doing
            // nothing, unlike the programmable operations below.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.OperationFailed, "License Expired");
            try {
                switch (command) {
                    case "toggle":
                        // A toggle that arrives mid-movement is ignored. Opening from a toggle
                        // uses the configured _autoClose, so a value of 0 means no auto-close.
                        if (!_isMoving) { if (_isOpened) GarageDoorClose(); else GarageDoorOpen(_autoClose); }
                        break;
                }
            }
            //-----------------------------------------------------
            catch (Exception e) { onException("DoCommand", e); }
            // OK is returned even when an exception was caught above, and also for unknown
            // commands.
            return new OperationResult(OperationResultCode.OK);
        }
        private Boolean _isMoving { get; set; } = false;
        private Boolean _isOpened { get; set; } = false;
        /// <summary>
        /// Holds the auto-close delay while the door opens, then the remaining seconds during the
        /// countdown. It is zero when no auto-close is pending.
        /// </summary>
        private Int32 _numSeconds { get; set; } = 0;

        // == Timers
        private SOLNOTECTimer _timerAutoClose { get; set; } = null;
        private SOLNOTECTimer _timerCountDown { get; set; } = null;
        private SOLNOTECTimer _timerOpen { get; set; } = null;
        private SOLNOTECTimer _timerClose { get; set; } = null;

        // == Garage Door Enable ========================== ===
        [ProgrammableOperation("Garage Door Enable")]
        public void GarageDoorEnable() {
            onConsole(string.Format("dEnable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Returning when already enabled means no event fires and nothing is saved on a repeat
            // call. Connect depends on this by flipping the flag first.
            if (!_license.isLicensed || _isEnabled) return;
            _isEnabled = true;
            onUpdate();
            GarageDoorEnabled?.Invoke();
            // The saved value is read back in Connect, where a missing setting defaults to
            // enabled.
            SaveSetting("isEnabled", true);
        }
        [ProgrammableEvent("Garage Door Enabled")]
        public event Action GarageDoorEnabled;

        // == Garage Door Disable ================================ ===
        [ProgrammableOperation("Garage Door Disable")]
        public void GarageDoorDisable() {
            onConsole(string.Format("doEnable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;
            _isEnabled = false;
            onUpdate();
            GarageDoorDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }
        [ProgrammableEvent("Garage Door Disabled")]
        public event Action GarageDoorDisabled;
        // == Garage Door Open ============================ ===
        [ProgrammableOperation("Garage Door Open")]
        public void GarageDoorOpen(Int32 seconds) {
            onConsole(string.Format("doOpen M:{0} E:{1} L:{2}", _isMoving, _isEnabled, _license.isLicensed));
            // Requests made while moving, disabled or unlicensed are dropped without any event, so
            // a close during an opening is lost rather than queued.
            if (_isMoving || !_isEnabled || !_license.isLicensed) return;
            _numSeconds = seconds;
            // Any earlier auto-close and countdown are cancelled, so a second open restarts the
            // delay instead of stacking timers.
            _timerAutoClose?.Dispose();
            _timerCountDown?.Dispose();
            // Opening a door that is already open takes only 0.1 s, just enough to re-run the
            // completion path. A movingTime of 0 is also raised to 0.1 s. For example, closed with
            // movingTime 10 gives a 10 s timer.
            Double tm = (_isOpened ? 0.1 : _movingTime);
            if (tm == 0) tm = 0.1;
            _isMoving = true;
            _timerOpen = new SOLNOTECTimer(doOpenTimer, tm, false);
            if (_numSeconds != 0) {
                onConsole(string.Format("establishing Auto Close {0}", _numSeconds));
                // The delay is counted from the open command, so the movement time is added. For
                // example, seconds 600 and movingTime 10 fire after 610 s, which is 600 s after
                // the door reports opened.
                _timerAutoClose = new SOLNOTECTimer(doAutoClose, _numSeconds + _movingTime, false);
            }
            onUpdate();
            GarageDoorOpening?.Invoke();
        }
        private void doOpenTimer() {
            onConsole("doOpenTimer");
            // _isOpened changes only here, on completion, so onUpdate shows "^Opening" during the
            // move because _isOpened is still false.
            _isMoving = false; _isOpened = true;
            _timerOpen?.Dispose();
            if (_numSeconds != 0) {
                onConsole(string.Format("autoCloseCountdown {0}", _numSeconds));
                // The countdown starts only once the door is open, and it decrements _numSeconds
                // on every tick of doUIUpdate.
                _timerCountDown = new SOLNOTECTimer(doUIUpdate, 1, true);
            }
            onUpdate();
            SaveSetting("isOpened", _isOpened);
            GarageDoorOpened?.Invoke();
        }
        [ProgrammableEvent("Garage Door Opening")]
        public event Action GarageDoorOpening;
        [ProgrammableEvent("Garage Door Opened")]
        public event Action GarageDoorOpened;

        // == Garage Door Close ============================= ===
        [ProgrammableOperation("Garage Door Close")]
        public void GarageDoorClose() {
            onConsole(string.Format("Close M:{0} E:{1} L:{2}", _isMoving, _isEnabled, _license.isLicensed));
            if (_isMoving || !_isEnabled || !_license.isLicensed) return;
            // Closing cancels a pending auto-close and its countdown, so a manual close does not
            // trigger a second close later.
            _timerCountDown?.Dispose();
            _timerAutoClose?.Dispose();
            // This mirrors open: a door that is already closed completes in 0.1 s, and an open one
            // takes the full movement time.
            Double tm = (_isOpened ? _movingTime : 0.1); 
            if (tm == 0) tm = 0.1;
            _isMoving = true;
            _timerClose = new SOLNOTECTimer(doCloseTimer, tm, false);
            _isMoving = true;
            onUpdate();
            GarageDoorClosing?.Invoke();
        }
        private void doCloseTimer() {
            onConsole("doCloseTimer");
            // Both flags are cleared together, so onUpdate goes straight from the spinner to the
            // closed icon.
            _isMoving = false; _isOpened = false;
            _timerClose?.Dispose();
            onUpdate();
            SaveSetting("isOpened", _isOpened);
            GarageDoorClosed?.Invoke();
        }
        [ProgrammableEvent("Garage Door Closing")]
        public event Action GarageDoorClosing;
        [ProgrammableEvent("Garage Door Closed")]
        public event Action GarageDoorClosed;

        // == garageDoorOpenAutoClose =========== ===
        [ProgrammableOperation("Garage Door Open w/Auto Close")]
        public void GarageDoorOpenAutoClose(
            [Display("Seconds")]
            [Unit(Unit.Seconds)]
            [Min(1)]
            [Max(86400)]
            [Default(600)] Int32 seconds) {
            // This differs from the toggle path only in taking the delay from the caller, limited
            // by its attributes to between 1 and 86400 seconds.
            GarageDoorOpen(seconds);
        }
        private void doAutoClose() {
            onConsole("doAutoClose");
            _timerCountDown.Dispose();
            // _numSeconds is zeroed before closing so that a later plain open does not restart a
            // countdown from a stale value.
            _numSeconds = 0;
            GarageDoorClose();
        }
        // == _timerSecond =========== ===
        private void doUIUpdate() {
            onConsole(string.Format("doUIUpdate {0}", _numSeconds));
            // The decrement happens before display. Starting at 600, the first tick shows "Closing
            // in 00:09:59" using the TimeSpan "c" format. Commit pushes the status without calling
            // onUpdate, so the icons stay as they are.
            _numSeconds--;
            TimeSpan ts = TimeSpan.FromSeconds(_numSeconds);
            ((PropertyValue<string>)_properties["mainStatus"]).Value = string.Format("Closing in {0:c}", ts);
            Commit();
        }
        // === used by DoCommand ======================== === ===
        private UInt16 _movingTime { get; set; } = 0;
        /// <summary>
        /// This is the default auto-close delay used only by the toggle command. Zero disables
        /// auto-close for toggles.
        /// </summary>
        private UInt16 _autoClose { get; set; } = 0;


        // == BASE Extension Overrides ================== ===
        protected override void onUShorts(string key, UInt16 value) {
            base.onUShorts(key, value);
            switch (key) {
                // Values arrive as unsigned 16-bit, so movingTime and autoClose cannot be negative
                // and are at most 65535 seconds.
                case "movingTime": _movingTime = value; break;
                case "autoClose": _autoClose = value; break;
            }
        }
        public override void Connect() {
            onConsole("Connect");
            try {
                Connected = true;
                _license.Link(_licenseKey);
                // _initializing is cleared before the state is restored so that the onUpdate calls
                // made below are not skipped.
                _initializing = false; _isInitialized = true;

                // The door position is restored by replaying an open or close. Because a matching
                // state completes in 0.1 s, the saved position is re-applied almost at once, and
                // open uses 0 so no auto-close is armed.
                _isOpened = this.getSetting<Boolean>("isOpened",false);
                if (_isOpened) GarageDoorOpen(0); else GarageDoorClose();
                // Enabled defaults to true when no setting has been saved. Enable and disable act
                // only on a change, so the opposite state is set first.
                Boolean savedEnabled = this.getSetting<Boolean>("isEnabled",true);
                _isEnabled = !savedEnabled;
                if (savedEnabled) GarageDoorEnable(); else GarageDoorDisable();
                _isEnabled = savedEnabled;
                onUpdate();
            }
            //-----------------------------------------------------
            catch (Exception e) { onException("Connect", e); }
        }
        public override void Dispose() {
            onConsole("Dispose");
            // All four timers are disposed before the base class, so no timer callback runs
            // against a disposed extension.
            _timerClose?.Dispose(); _timerOpen?.Dispose();
            _timerAutoClose?.Dispose(); _timerCountDown?.Dispose();
            base.Dispose();
        }
        protected override void onClear(String message) {
        }
        // == Update UI ================= ===
        protected override void onUpdate() {
            try {
                onConsole(string.Format("onUpdate {0}:{1}", _initializing, _hasError));
                // While initializing or in error the tile is left untouched. Commit is skipped as
                // well, so nothing is pushed.
                if (_hasError || _initializing) return;
                if (_isEnabled) {
                    ((PropertyValue<String>)_properties["secIcon"]).Value = "";

                    // During movement, _isOpened still holds the starting position, so an open
                    // door that is moving is shown as "^Closing".
                    if (_isMoving) {
                        ((PropertyValue<String>)_properties["mainIcon"]).Value = "icSpinner";
                        ((PropertyValue<String>)_properties["mainStatus"]).Value = (_isOpened ? "^Closing" : "^Opening");
                    } else {
                        ((PropertyValue<String>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                        ((PropertyValue<String>)_properties["mainStatus"]).Value = (_isOpened ? "^Opened" : "^Closed");
                    }
                } else {
                    ((PropertyValue<String>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<String>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                    ((PropertyValue<String>)_properties["mainStatus"]).Value = "^Disabled";
                }
                // One Commit publishes all the property changes above together.
                Commit();
            }
            //-----------------------------------------------------
            catch (Exception e) { onException("onUpdate", e); }
        }
    }
}
