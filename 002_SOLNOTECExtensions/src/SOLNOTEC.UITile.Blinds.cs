/*
 * Simulates a motorized blinds tile without sending anything to a device. Opening or closing
 * starts a timer lasting the configured moving time, and when it fires the opened or closed state
 * flips, is saved and an event is raised. The flags _isMoving, _isOpened and _isEnabled gate every
 * operation and are turned into tile icons and status text by onUpdate. Opening with a seconds
 * value also arms an auto-close timer and, once the blinds are open, a one-second countdown that
 * rewrites the status text until BlindsClose runs.
 */
using System;
using System.Threading;

using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.ProTransports.TcpIpClient;
using Newtonsoft.Json;

using Crestron.SimplSharp;

using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions
{
    public class UITileBlindsExtension : SOLNOTECExtensionCloud
    {
        private const string Log = "UITileBlinds";
        private const string ExtensionName = "uiblinds";
        private const Boolean isDebugging = false;

        //Icons
        private const string _open = "icSheersTiltOpen";
        private const string _close = "icSheersTiltClose";

        //Constructor
        public UITileBlindsExtension() : base(ExtensionName, Log, isDebugging)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            }
            catch (Exception ex) { onException("Constructor", ex); }

        }

        //Attributes
        private void establishAttributes()
        {
            establishAttributesLicense("https://solnotec.example/product/ui-tile-blinds/");
            establishAttributesScreen(false, true);
            
            //CUSTOM - BEGIN
            const string cMoving = "Number of seconds it takes the blinds to transition between fully opened and fully closed.";
            // The value arrives as a UInt16 through onUShorts into _movingTime and sets how long
            // each open or close takes; the default is 5 seconds.
            AddUserAttribute(UserAttributeType.Text, "movingTime", "Seconds between Fully Opened/Closed", cMoving, true,
                            UserAttributeRequiredForConnectionType.Cloud, UserAttributeDataType.Number,
                            "5");

            _onClick = true;
            _onlyTile = false;
            //CUSTOM - END
        }

        //Properties
        private void establishProperties()
        {
            establishPropertiesMain();

            //CUSTOM - BEGIN
            //CUSTOM - END
        }

        //DoCommand - Called by Crestron UI
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($@"DoCommand C:{command} P:{(parameters.Length>0 ? parameters[0] : "")} O:{_isOpened} M:{_isMoving}");

            // An unlicensed extension rejects every command before any state is read.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                switch (command)
                {
                    //Special Logic
                    case "toggle":
                        // A toggle while moving is ignored, but the caller still gets Success.
                        if (_isMoving) break;

                        // The direction comes only from the last completed state; for example,
                        // blinds that are open close.
                        if (_isOpened)
                            BlindsClose();
                        else
                            BlindsOpen();
    
                        break;

                }
            }
            catch (Exception ex) { onException("DoCommand", ex); }
                
            // Success is returned even for unknown commands and after a caught exception.
            return new OperationResult(OperationResultCode.Success);
        }

        //CUSTOM - BEGIN

        //Custom Variables
        private Boolean _isMoving { get; set; }
        /// <summary>
        /// During motion this still holds the starting state, so opened plus moving means the
        /// blinds are closing.
        /// </summary>
        private Boolean _isOpened { get; set; }
        private SOLNOTECTimer _timerOpen { get; set; }
        /// <summary>
        /// Auto-close seconds left; 0 means no auto-close, and doOpenTimer starts the countdown
        /// only when this is non-zero.
        /// </summary>
        private Int32 _numSeconds { get; set; }
        private SOLNOTECTimer _timerAutoClose { get; set; }
        private SOLNOTECTimer _timerCountDown { get; set; }
        private SOLNOTECTimer _timerClose { get; set; }

        //SIMPL Events      
        [ProgrammableEvent("Blinds Enabled")] public event Action BlindsEnabled;
        [ProgrammableEvent("Blinds Disabled")] public event Action BlindsDisabled;
        [ProgrammableEvent("Blinds Opening")] public event Action BlindsOpening;
        [ProgrammableEvent("Blinds Opened")] public event Action BlindsOpened;
        [ProgrammableEvent("Blinds Closing")] public event Action BlindsClosing;
        [ProgrammableEvent("Blinds Closed")] public event Action BlindsClosed;

        //SIMPL Operations
        [ProgrammableOperation("Blinds Enable")]
        public void BlindsEnable()
        {
            onConsole($@"doEnable E:{_isEnabled} L:{_license.isLicensed}");
            // Returning early when already enabled means the event and the saved setting change
            // only on a real transition.
            if (!_license.isLicensed || _isEnabled) return;

            _isEnabled = true;
            onUpdate();
            BlindsEnabled?.Invoke();
            SaveSetting("isEnabled", true);
        }

        [ProgrammableOperation("Blinds Disable")]
        public void BlindsDisable()
        {
            onConsole($@"doDisable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            _isEnabled = false;
            onConsole("doDisabled");
            onUpdate();
            BlindsDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }

        [ProgrammableOperation("Blinds Open")]
        public void BlindsOpen(Int32 seconds = 0)
        {
            onConsole($@"doOpen M:{_isMoving} E:{_isEnabled} L:{_license.isLicensed} MT:{_movingTime}");
            if (_isMoving || !_isEnabled || !_license.isLicensed) return;

            // Disposing the old timers here lets a new open replace any auto-close armed earlier.
            _numSeconds = seconds;
            _timerAutoClose?.Dispose();
            _timerCountDown?.Dispose();

            double timerSeconds = 0.1;
            // Already-open blinds finish "opening" after 0.1 s, and so do blinds with a moving
            // time of 0; closed blinds with a moving time of 5 wait 5 s.
            if (!_isOpened && _movingTime != 0) timerSeconds = _movingTime;

            _isMoving = true;
            _timerOpen = new SOLNOTECTimer(doOpenTimer, timerSeconds, false);
            
            if (seconds != 0)
            {
                onConsole($@"establishing Auto Close {seconds}");
                // The delay includes the moving time, so the hold period is counted from the
                // moment opening ends: 600 s plus 5 s gives a close at 605 s.
                _timerAutoClose = new SOLNOTECTimer(doAutoClose, seconds + _movingTime, true);
            }

            onUpdate();
            BlindsOpening?.Invoke();
        }

        [ProgrammableOperation("Blinds Close")]
        public void BlindsClose()
        {
            onConsole($@"doClose M:{_isMoving} E:{_isEnabled} L:{_license.isLicensed} MT:{_movingTime}");
            if (_isMoving || !_isEnabled || !_license.isLicensed) return;

            // Stopping the countdown keeps it from overwriting the "^Closing" status.
            _timerCountDown?.Dispose();
            _timerAutoClose?.Dispose();

            double timerSeconds = 0.1;
            // Closing already-closed blinds completes after 0.1 s instead of the full moving time.
            if (_isOpened && _movingTime != 0) timerSeconds = _movingTime;

            _isMoving = true;
            _timerClose = new SOLNOTECTimer(doCloseTimer, timerSeconds, false);

            onUpdate();
            BlindsClosing?.Invoke();
        }

        [ProgrammableOperation("Blinds Open w/Auto Close")]
        public void BlindsOpenAutoClose([Display("Seconds")]
                                        [Unit(Unit.Number)]
                                        [Default(600)]
                                        [Min(1)]
                                        [Max(86400)]


                                        Int32 seconds)
        {
            // The attribute limits keep seconds between 1 and 86400, so this path always arms
            // auto-close.
            BlindsOpen(seconds);
        }

        //Timer to handle delay in toggling
        private void doOpenTimer()
        {
            onConsole("doOpenTimer");
            // This is the only place where _isOpened becomes true, and only once the moving time
            // has passed.
            _isMoving = false;
            _isOpened = true;

            onUpdate();

            BlindsOpened?.Invoke();
            SaveSetting("isOpened", true);

            // A plain open with seconds of 0 skips the countdown display.
            if(_numSeconds==0) return;
            onConsole($@"autoCloseCountdown {_numSeconds}");
            _timerCountDown = new SOLNOTECTimer(doUIUpdate, 1, true);
        }

        private void doAutoClose()
        {
            onConsole("doAutoClose");
            // Clearing _numSeconds stops a later doOpenTimer from starting a countdown.
            // BlindsClose still applies its guards, so if the tile is disabled or moving at this
            // moment the blinds stay open.
            _timerCountDown?.Dispose();
            _numSeconds = 0;
            BlindsClose();
        }

        //Timer to handle delay in toggling
        private void doCloseTimer()
        {
            onConsole("doCloseTimer");
            _isMoving = false;
            _isOpened = false;

            onUpdate();

            BlindsClosed?.Invoke();
            SaveSetting("isOpened", false);
        }

        //Handle UI CountDown Update
        private void doUIUpdate()
        {
            onConsole($@"doUIUpdate {_numSeconds}");
            // The count is decremented before it is shown, so 600 seconds first displays "Closing
            // in 00:09:59" in the "c" format, and 86400 first shows 23:59:59.
            _numSeconds--;

            TimeSpan t = TimeSpan.FromSeconds(_numSeconds);
            // This writes the status directly without going through onUpdate; the next onUpdate
            // call replaces it.
            _properties["mainStatus"].Value = $@"Closing in {t:c}";
            Commit();
        }

        //Housekeeping Requirements

        //Custom UserAttributes - MANDATORY
        private UInt16 _movingTime { get; set; }

        protected override void onUShorts(String key, UInt16 value)
        {
            // The base class handles its own keys first; only movingTime is picked up here.
            base.onUShorts(key, value);

            switch (key)
            {
                case "movingTime": _movingTime = value; break;
            }
        }

        //CUSTOM - END

        public override void Connect()
        {

            onConsole("Connect");
            try
            {
                Connected = true;
                // The license is linked during Connect, and every operation checks it afterwards.
                _license.Link(_licenseKey);
                _initializing = false;
                _isInitialized = true;

                //CUSTOM - BEGIN
                _isEnabled = getSetting<Boolean>("isEnabled", true);
                // With no saved setting, both enabled and opened default to true.
                _isOpened = getSetting<Boolean>("isOpened", true);
                //CUSTOM - END

                onUpdate();
            }
            catch (Exception ex) { onException("Connect", ex); }
        }

        public override void Dispose()
        {
            onConsole("Dispose");

            //CUSTOM - BEGIN
            _timerClose?.Dispose();
            // All four timers are stopped before the base class is disposed, so no callback
            // updates state afterward.
            _timerOpen?.Dispose();
            _timerAutoClose?.Dispose();
            _timerCountDown?.Dispose();
            //CUSTOM - END

            base.Dispose();
        }

        //This method handles disabled state - MANDATORY
        protected override void onClear(String message)
        {
        }

        //This method handles all status changes. MANDATORY
        protected override void onUpdate()
        {
            try
            {
                onConsole($@"onUpdate {_initializing}:{_hasError} M:{_isMoving} O:{_isOpened} E:{_isEnabled}");
                // Nothing is rendered while an error is flagged or initialization is still under
                // way.
                if (_hasError || _initializing) return;

                //CUSTOM - BEGIN
                if (_isEnabled)
                {
                    //Status Icon
                    _properties["secIcon"].Value = "";
                    
                    if (_isMoving)
                    {
                        _properties["mainIcon"].Value = "icSpinner";
                        // Because _isOpened keeps the starting state, opened blinds that are
                        // moving show "^Closing".
                        _properties["mainStatus"].Value = _isOpened ? "^Closing" : "^Opening";
                    }
                    else
                    {
                        _properties["mainIcon"].Value = _isOpened ? _open : _close;
                        _properties["mainStatus"].Value = _isOpened ? "^Opened" : "^Closed";
                    }
                }
                else
                {
                    _properties["secIcon"].Value = "icRemoteButtonYellow";
                    // A disabled tile still shows the icon for the last known position.
                    _properties["mainIcon"].Value = _isOpened ? _open : _close;
                    _properties["mainStatus"].Value = ("^Disabled");
                }     
                //CUSTOM - END

                Commit();
            }
            catch (Exception ex) { onException("onUpdate", ex); }
        }
    }
}
