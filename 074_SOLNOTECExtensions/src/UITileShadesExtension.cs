/*
 * Drives a shade tile whose open/closed state changes on timers rather than on device feedback. A
 * toggle command or a programmable operation sets _isMoving and starts a one-shot timer; its
 * callback flips _isOpened, raises the matching event and saves the state, and onUpdate turns the
 * enabled, moving and opened flags into the tile's icon and status. An optional auto close adds a
 * timer that calls ShadesClose and a per-second countdown shown in the status. Connect must run
 * before updates show, because it clears _initializing and restores the saved enabled and opened
 * flags.
 */
using System;
using System.Linq;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Attributes.Programming;
using SOLNOTEC.Extensions;
using Newtonsoft.Json;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions
{
    public class UITileShadesExtension : SOLNOTECExtensionCloud
    {
        #region Constants

        private const string en = "UITileShades";
        private const string ei = "uishades";
        private const bool et = false;
        private const string _open = "icShadesOpen";
        private const string _close = "icShadesClosed";
        /// <summary>
        /// Help text for the movingTime user attribute added in establishAttributes.
        /// </summary>
        private const string cMoving = "Number of seconds it takes the Shades to transition between fully opened and fully closed.";
        #endregion

        #region Constructor

        public UITileShadesExtension() : base(ei, en, et)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            }
            catch (Exception e) { onException("Constructor", e); }
        }

        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/ui-tile-shade/");
            establishAttributesScreen(false, true);

            // Defaults to 5 seconds; the value set by the user reaches _movingTime through
            // onUShorts under the same "movingTime" key.
            AddUserAttribute(UserAttributeType.Numeric, "movingTime", "Seconds between Fully Opened/Closed", cMoving, true, UserAttributeRequiredForConnectionType.NotRequired, UserAttributeDataType.Numeric, "5");
            _onClick = true;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
        }

        #endregion
        #region Command Events

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
                onConsole(string.Format("DoCommand C:{0} P:{1} O:{2} M:{3}", command, (parameters.Length > 0) ? parameters[0] : "", _isOpened, _isMoving));

            // An unlicensed extension refuses every command before any state is read or changed.
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Fail, "License Expired");

            try
            {
                switch (command)
                {
                    case "toggle":
                        // A toggle during a transition is ignored, and ShadesOpen is called with
                        // its default 0, so a toggle never arms an auto close.
                        if (!_isMoving)
                        {
                            if (_isOpened)
                                ShadesClose();
                            else
                                ShadesOpen();
                        }
                        break;
                }
            }
            catch (Exception e) { onException("DoCommand", e); }
            // Success is returned for unknown commands and for commands whose exception was
            // caught.
            return new OperationResult(OperationResultCode.Success);
        }
        #endregion
        #region Variables
        /// <summary>
        /// True from the moment ShadesOpen or ShadesClose starts its timer until that timer's
        /// callback runs; while it is set, both operations return without doing anything.
        /// </summary>
        private bool _isMoving { get; set; }
        private bool _isOpened { get; set; }
        private SOLNOTECTimer _timerOpen { get; set; }
        /// <summary>
        /// Auto close seconds from the last ShadesOpen; 0 means no countdown, and doUIUpdate
        /// decrements it once per tick.
        /// </summary>
        private int _numSeconds { get; set; }
        private SOLNOTECTimer _timerAutoClose { get; set; }
        private SOLNOTECTimer _timerCountDown { get; set; }
        private SOLNOTECTimer _timerClose { get; set; }

        #endregion
        #region Programmable Events

        [ProgrammableOperation("Shades Enable")]
        public void ShadesEnable()
        {
                onConsole(string.Format("doEnable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Enabling an already enabled extension does nothing, so the event and the save happen
            // only on a real change.
            if (!_license.isLicensed || _isEnabled)
                return;

            _isEnabled = true;
            onUpdate();
            ShadesEnabled?.Invoke();
            SaveSetting("isEnabled", true);

        }

        [ProgrammableOperation("Shades Disable")]
        public void ShadesDisable()
        {
                onConsole(string.Format("doEnable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled)
                return;

            _isEnabled = false;
            onConsole("doDisabled");
            onUpdate();
            ShadesDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }
        [ProgrammableOperation("Shades Open")]
        public void ShadesOpen(int seconds=0)
        {
            onConsole(string.Format("doOpen M:{0} E:{1} L:{2} MT:{3}", _isMoving, _isEnabled, _license.isLicensed, _movingTime));
            if (_isMoving || !_isEnabled || !_license.isLicensed)
                return;

            // Kept so that doOpenTimer can decide, after the open delay, whether to start the
            // countdown.
            _numSeconds = seconds;

            // Disposing the previous auto close and countdown lets a new open replace them instead
            // of running alongside them.
            _timerAutoClose?.Dispose();
            _timerCountDown?.Dispose();

            // Only a real change of state waits the full moving time: closed with movingTime 5
            // gives a 5 s delay, while already open or movingTime 0 gives 0.1 s.
            double delay = (!_isOpened && _movingTime != 0) ? _movingTime : 0.1;

            _isMoving = true;
            _timerOpen = new SOLNOTECTimer(doOpenTimer, delay, false);
            if (seconds != 0)
            {
                onConsole(string.Format("establishing Auto Close {0}", seconds));
                // Timed from this call, so with seconds 600 and movingTime 5 it fires 605 s later,
                // about 600 s after the shade reports opened.
                _timerAutoClose = new SOLNOTECTimer(doAutoClose, seconds + _movingTime, true);
            }
            onUpdate();
            ShadesOpening?.Invoke();
        }

        [ProgrammableOperation("Shades Close")]
        public void ShadesClose()
        {
            onConsole(string.Format("doClose M:{0} E:{1} L:{2} MT:{3}", _isMoving, _isEnabled, _license.isLicensed, _movingTime));
            if (_isMoving || !_isEnabled || !_license.isLicensed)
                return;


            _timerCountDown?.Dispose();
            _timerAutoClose?.Dispose();

            // Same rule as opening: only an open shade with a nonzero moving time waits the full
            // time, otherwise 0.1 s.
            double delay = (_isOpened && _movingTime != 0) ? _movingTime : 0.1;

            _isMoving = true;
            _timerClose = new SOLNOTECTimer(doCloseTimer, delay, false);
            onUpdate();
            ShadesClosing?.Invoke();
        }
        /// <summary>
        /// Min 1 keeps seconds nonzero, so this operation always arms an auto close.
        /// </summary>
        [ProgrammableOperation("Shades Open w/Auto Close")]
        public void ShadesOpenAutoClose(
    [Display("Seconds")]
        [Unit(Unit.Seconds), Default(600), Min(1), Max(86400)]
            int seconds
            )
        {
            ShadesOpen(seconds);
        }
        private void doOpenTimer()
        {
            onConsole("doOpenTimer");
            _isMoving = false;
            // The state flips only now, after the delay, so onUpdate showed "^Opening" or
            // "^Closing" during the move.
            _isOpened = true;
            onUpdate();
            ShadesOpened?.Invoke();
            SaveSetting("isOpened", true);
            // The countdown starts after the move finishes, while the auto close was timed from
            // the call. With 600 s the first tick shows 599.
            if (_numSeconds != 0)
            {
                onConsole(string.Format("autoCloseCountdown {0}", _numSeconds));
                // Ticks once a second until the auto close disposes it.
                _timerCountDown = new SOLNOTECTimer(doUIUpdate, 1, true);
            }

        }
        /// <summary>
        /// Stops the countdown and clears _numSeconds before closing. ShadesClose then disposes the
        /// auto close timer itself.
        /// </summary>
        private void doAutoClose()
        {
            onConsole("doAutoClose");
            _timerCountDown?.Dispose();
            _numSeconds = 0;
            ShadesClose();
        }
        private void doCloseTimer()
        {
            onConsole("doCloseTimer");
            _isMoving = false;
            _isOpened = false;

            onUpdate();

            ShadesClosed?.Invoke();
            SaveSetting("isOpened", false);
        }

        /// <summary>
        /// Writes mainStatus directly and commits it, bypassing onUpdate. A count of 600 becomes
        /// 599 and shows "Closing in 00:09:59". Any later onUpdate replaces this text.
        /// </summary>
        private void doUIUpdate()
        {
            onConsole(string.Format("doUIUpdate {0}", _numSeconds));

            _numSeconds = _numSeconds - 1;
            TimeSpan ts = TimeSpan.FromSeconds(_numSeconds);
            ((PropertyValue<string>)_properties["mainStatus"]).Value = string.Format("Closing in {0:c}", ts);
            Commit();
        }

        [ProgrammableEvent("Shades Enabled")]
        public event Action ShadesEnabled;

        [ProgrammableEvent("Shades Disabled")]
        public event Action ShadesDisabled;

        [ProgrammableEvent("Shades Opening")]
        public event Action ShadesOpening;

        [ProgrammableEvent("Shades Opened")]
        public event Action ShadesOpened;

        [ProgrammableEvent("Shades Closing")]
        public event Action ShadesClosing;

        [ProgrammableEvent("Shades Closed")]
        public event Action ShadesClosed;

#endregion
        #region Processing Data from Crestron OS

        /// <summary>
        /// Seconds for a full transition. 0 makes every open and close use the 0.1 s delay.
        /// </summary>
        ushort _movingTime { get; set; }
        #endregion
        #region Processing data from UI

        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);

            switch (key)
            {
                case "movingTime":
                    _movingTime = value;
                    break;
            }
        }
        #endregion
        #region BasicDriver

        /// <summary>
        /// Both saved flags default to true when no setting exists. _initializing is cleared before
        /// onUpdate because onUpdate returns early while it is set.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;

                _license.Link(_licenseKey);

                _initializing = false;
                _isInitialized = true;

                _isEnabled = this.getSetting<bool>("isEnabled", true);
                _isOpened = this.getSetting<bool>("isOpened", true);
                onUpdate();
            }
            catch (Exception e) { onException("Connect", e); }
        }
        /// <summary>
        /// Every timer is disposed before the base, so no callback fires on a disposed extension.
        /// </summary>
        public override void Dispose()
        {
            onConsole("Dispose");
            _timerClose?.Dispose();
            _timerOpen?.Dispose();
            _timerAutoClose?.Dispose();
            _timerCountDown?.Dispose();
            base.Dispose();
        }
        #endregion
#region SOLNOTECExtensionCloud

        protected override void onClear(string message)
        {
            //nothing to do
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1} M:{2} O:{3} E:{4}",
                    _initializing,
                    _hasError,
                    _isMoving,
                    _isOpened,
                    _isEnabled
                    ));
                // Nothing is written while the extension has an error or is still initializing, so
                // the tile keeps its previous values.
                if (_hasError || _initializing)
                    return;

                if (_isEnabled)
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "";
                    // While moving, _isOpened still holds the old state, so opened plus moving
                    // means the shade is closing.
                    if (_isMoving)
                    {
                        ((PropertyValue<string>)_properties["mainIcon"]).Value = "icSpinner";
                        ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOpened ? "^Closing" : "^Opening";
                    }
                    else
                    {
                        ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                        ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOpened ? "^Opened" : "^Closed";
                    }
                }
                else
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Disabled";
                }
                // Sends the property values set above to the UI in one step.
                Commit();
            }
            catch (Exception e) { onException("onUpdate", e); }
        }
#endregion
    }
}
