/*
 * Provides a countdown timer device that can be started, stopped, cancelled, enabled and disabled
 * through text commands or programmable operations, each gated by the licence and, for timer
 * actions, by the enabled flag. Starting creates two SOLNOTECTimer objects: one is built with
 * doExpired and the full duration, and the other fires every second to lower the remaining count
 * shown on the tile. doReset disposes both and clears _isExecuting, and every state change ends in
 * onUpdate, which publishes the icon and status text and commits them. The enabled flag is saved
 * with SaveSetting and restored in Connect. The default duration and the auto-restart option come
 * from configuration callbacks.
 */
using System;
using Crestron.RAD.DeviceSupport.ComSpecs;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions {
    public class TimerExtension : SOLNOTECExtensionCloud {
        // Extension Details
        private const string en = "Timer";
        private const string ei = "timer";
        private const bool et = false;

        // Internal Variables
        private bool _isExecuting { get; set; } = false;

        // Primary Methods
        public TimerExtension() : base (ei, en, et) {
            // Setup exceptions are reported through onException rather than thrown, so the object
            // is still created even if attribute or property setup fails.
            try {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            } catch (Exception e) {
                onException("Constructor", e);
            }
        }

        private void establishAttributes() {
            // Establish Standard Attributes
            _onClick = true;
            establishAttributesLicense("https://vendor.example/product/logic-and/");
            establishAttributesScreen(false, true);

            // Add any additional attributes
            AddUserAttribute(UserAttributeType.CONNECTION_DATA,"defaultSeconds","Default Timer in Seconds","Default Number of Seconds",true,UserAttributeRequiredForConnectionType.REQUIRED_FOR_DEVICE_ADDITION_THROUGH_SCRIPT,UserAttributeDataType.UINT,"10");
            // This key is matched in onBools. When it is true, expiry restarts the countdown with
            // the duration it last started with instead of stopping.
            AddUserAttribute(UserAttributeType.CONNECTION_DATA,"autoReset","Automatically Restart","Automatically Restart Upon Expiration",true,UserAttributeRequiredForConnectionType.REQUIRED_FOR_DEVICE_ADDITION_THROUGH_SCRIPT,UserAttributeDataType.BOOL,"false");

            // Update for License
            _onClick = true;
            _onlyTile = false;
        }

        private void establishProperties() {
            // Establish Properties
            establishPropertiesMain();
        }

        /// <summary>
        /// Commands are matched case-insensitively. Unknown commands do nothing and, like known
        /// ones, still return SUCCESS once the licence check passes, even if the enabled check
        /// inside the handler ignores the request.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters) {
            onConsole("DoCommand " + command);

            // Check Licensing
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.ERROR, "License Expired");

            // Manage Command
            switch (command.ToLower()) {
                case "toggle":
                    // Toggle decides by _isExecuting: a running countdown is stopped, otherwise a
                    // new one starts with the configured default seconds.
                    if (_isExecuting)
                        doStop();
                    else
                        doStart(_defaultSeconds);
                    break;
                case "start":
                    // The text command always uses _defaultSeconds; a specific duration can only
                    // be given through StartTimer.
                    doStart(_defaultSeconds);
                    break;
                case "stop":
                    doStop();
                    break;
                case "cancel":
                    doCancel();
                    break;
                case "enable":
                    doEnable();
                    break;
                case "disable":
                    doDisable();
                    break;
            }

            return new OperationResult(OperationResultCode.SUCCESS);
        }

        // Internal Variables
        private SOLNOTECTimer _clockTimer { get; set; }
        /// <summary>
        /// The tick timer only drives the once-per-second display countdown, separate from the
        /// clock timer that carries doExpired.
        /// </summary>
        private SOLNOTECTimer _tickTimer { get; set; }
        /// <summary>
        /// _numSeconds is the remaining count shown on the tile and drops on each tick, while
        /// _currentSeconds keeps the starting duration unchanged for auto restart.
        /// </summary>
        private int _numSeconds { get; set; }
        private int _currentSeconds { get; set; }

        // Timer Management Methods
        private void doStart(int seconds) {
            onConsole($"Start E:{_isEnabled} L:{_license.isLicensed}");

            // Check Licensing
            if (!_isEnabled || !_license.isLicensed)
                return;

            // Both counters start equal. For example, a start of 90 sets both to 90; after 30
            // ticks _numSeconds is 60 while _currentSeconds is still 90, so an auto restart runs
            // for 90 again.
            _numSeconds = seconds;
            _currentSeconds = seconds;

            // Starting while already running disposes the existing clock and tick timers before
            // new ones are assigned.
            _clockTimer?.Dispose();
            _clockTimer = new SOLNOTECTimer(doExpired,seconds,_autoReset);
            _isExecuting = true;

            _tickTimer?.Dispose();
            _tickTimer = new SOLNOTECTimer(1.0,true);
            // Each tick lowers the displayed remaining seconds by one and republishes the tile;
            // _currentSeconds is not touched here.
            _tickTimer.onTimedout += () => {
                _numSeconds--;
                onUpdate();
            };

            onUpdate();
            onConsole("Started");

            // This event is raised for both a first start and a restart, matching its
            // "(Re)Started" label.
            StartTimerEvent?.Invoke();
        }
        private void doStop() {
            onConsole($"Stop E:{_isEnabled} L:{_license.isLicensed}");

            // Check Licensing
            if (!_isEnabled || !_license.isLicensed)
                return;

            // Stop and Cancel perform the same teardown and differ only in the event they raise.
            doReset();
            onUpdate();
            onConsole("Stopped");

            StopTimerEvent?.Invoke();
        }
        private void doExpired() {
            onConsole($"Expire E:{_isEnabled} L:{_license.isLicensed}");

            // Check Licensing
            if (!_isEnabled || !_license.isLicensed)
                return;

            // With auto reset, doStart is called with _currentSeconds, so StartTimerEvent is
            // raised before ExpiredTimerEvent below.
            if (_autoReset)
                doStart(_currentSeconds);
            else
                doReset();
            onUpdate();
            onConsole("Expired");

            ExpiredTimerEvent?.Invoke();
        }
        private void doCancel() {
            onConsole($"Cancel E:{_isEnabled} L:{_license.isLicensed}");

            // Check Licensing
            if (!_isEnabled || !_license.isLicensed)
                return;

            doReset();
            onUpdate();
            onConsole("Canceled");

            CancelTimerEvent?.Invoke();
        }
        /// <summary>
        /// doReset has no licence or enabled check, so Enable, Disable, Stop, Cancel and expiry can
        /// all use it to clear both timers and the executing flag.
        /// </summary>
        private void doReset() {
            _clockTimer?.Dispose();
            _tickTimer?.Dispose();
            _isExecuting = false;
        }
        private void doEnable() {
            onConsole($"Enable L:{_license.isLicensed}");

            // Check Licensing
            if (!_license.isLicensed)
                return;

            // Enabling also clears any running countdown. The new flag is saved so Connect can
            // restore it later.
            doReset();
            _isEnabled = true;
            onUpdate();
            onConsole("Enabled");
            SaveSetting("isEnabled",_isEnabled);

            EnabledTimerEvent?.Invoke();
        }
        private void doDisable() {
            onConsole($"Disable L:{_license.isLicensed}");

            // The timers are disposed and the countdown cleared before the licence check, so they
            // stop even when the licence is no longer valid.
            doReset();

            // Check Licensing
            if (!_license.isLicensed)
                return;

            _isEnabled = false;
            onUpdate();
            // The flag is stored under the same key that Connect reads, where a missing value
            // counts as enabled.
            SaveSetting("isEnabled",_isEnabled);
            onConsole("Disabled");

            DisabledTimerEvent?.Invoke();
        }

        // Programmable Methods
        [ProgrammableOperation("(Re)Start")]
        public void StartTimer([Display("Seconds")][Unit(Unit.Seconds)][Default(600)][Min(1)][Max(86400)] int seconds) {
            // The parameter attributes limit seconds to the range 1 to 86400, which is at most one
            // day.
            doStart(seconds);
        }
        [ProgrammableOperation("Stop")]
        public void StopTimer() {
            doStop();
        }
        [ProgrammableOperation("Cancel")]
        public void CancelTimer() {
            doCancel();
        }
        [ProgrammableOperation("Enable")]
        public void EnableTimer() {
            doEnable();
        }
        [ProgrammableOperation("Disable")]
        public void DisableTimer() {
            doDisable();
        }

        // Programmable Events
        [ProgrammableEvent("(Re)Started")]
        public event Action StartTimerEvent;
        [ProgrammableEvent("Stopped")]
        public event Action StopTimerEvent;
        [ProgrammableEvent("Cancelled")]
        public event Action CancelTimerEvent;
        [ProgrammableEvent("Expired")]
        public event Action ExpiredTimerEvent;
        [ProgrammableEvent("Enabled")]
        public event Action EnabledTimerEvent;
        [ProgrammableEvent("Disabled")]
        public event Action DisabledTimerEvent;

        // Configuration
        private ushort _defaultSeconds { get; set; }
        /// <summary>
        /// The base handler runs first, then defaultSeconds is captured. Because it is a ushort,
        /// the configured default can be at most 65535 seconds.
        /// </summary>
        protected override void onUShorts(string key,ushort value) {
            base.onUShorts(key,value);
            switch(key) {
                case "defaultSeconds":
                    _defaultSeconds = value;
                    break;
            }
        }

        private bool _autoReset { get; set; }
        /// <summary>
        /// As with onUShorts, the base handler runs before autoReset is captured from its key.
        /// </summary>
        protected override void onBools(string key,bool value) {
            base.onBools(key,value);
            switch(key) {
                case "autoReset":
                    _autoReset = value;
                    break;
            }
        }

        // Connect, Clear, Update, and Override
        public override void Connect() {
            // The initialization flags are cleared before doEnable or doDisable runs, so their
            // onUpdate calls are not blocked by the _initializing check.
            onConsole("Connect");
            try {
                // Commit Properties
                Connected = true;
                _initializing = false;
                _isInitialized = true;

                // Check License
                _license.Link(_licenseKey);

                // Set State
                _isEnabled = getSetting<bool>("isEnabled",true);
                // The saved flag defaults to true when nothing has been stored. Either branch
                // resets the timers, publishes the tile and saves the flag again.
                if (_isEnabled)
                    doEnable();
                else
                    doDisable();
            } catch (Exception e) {
                onException("Connect",e);
            }
        }

        /// <summary>
        /// Clearing hides the controls by setting the "controls" property to false; the next
        /// successful onUpdate sets it back to true.
        /// </summary>
        protected override void onClear(string message) {
            // Clear Controls
            (_properties["controls"] as PropertyValue<bool>).Value = false;
        }

        /// <summary>
        /// Nothing is published while initializing or after an error, so updates before Connect
        /// leave the tile unchanged.
        /// </summary>
        protected override void onUpdate() {
            try {
                onConsole($"onUpdate {_initializing}:{_hasError}");

                // Only continue if Initialized or No Errors
                if (_hasError || _initializing)
                    return;

                // Publish Controls
                (_properties["controls"] as PropertyValue<bool>).Value = true;

                // Update Display
                if (_isExecuting) {
                    (_properties["mainIcon"] as PropertyValue<string>).Value = "icSpinner";
                    // The remaining time uses the TimeSpan "c" format. For example, 90 seconds
                    // shows as 00:01:30, and 86400 seconds shows as 1.00:00:00.
                    TimeSpan ts = TimeSpan.FromSeconds(_numSeconds);
                    (_properties["mainStatus"] as PropertyValue<string>).Value = String.Format("{0:c}", ts);
                }
                else {
                    (_properties["mainIcon"] as PropertyValue<string>).Value = _isEnabled ? "icTimer" : "icTimeDisabled";
                    (_properties["mainStatus"] as PropertyValue<string>).Value = _isEnabled ? "^CurrentState" : "^DisabledState";
                }

                // Commit to System
                Commit();
            } catch(Exception e) {
                // A failure while publishing is reported rather than thrown, so a timer tick that
                // triggers onUpdate does not raise an exception.
                onException("onUpdate",e);
            }
        }
    }
}
