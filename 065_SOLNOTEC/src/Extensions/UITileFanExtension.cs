/*
 * Keeps a tile's icon and status properties in step with a fan's running and enabled flags. A
 * "toggle" command from the tile, or the programmable Start and Stop operations, flips the running
 * flag; Enable and Disable decide whether the fan may be driven at all. Connect restores both
 * flags from saved settings and clears the initializing state so onUpdate may write the tile.
 * Every change follows the same order: set the flag, refresh the tile, raise the matching event,
 * then save the flag. The four fan operations and the toggle command are refused while the licence
 * reports unlicensed.
 */
using System;
using SOLNOTEC.License;
using SOLNOTEC.Support;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    public class UITileFanExtension : SOLNOTECExtensionCloud
    {
        private const string en = "UITileFan";
        private const string ei = "uifan";
        private const bool et = false;

        /// <summary>
        /// Icon names written to mainIcon: _open while the fan runs, _close while it is stopped,
        /// whether or not the fan is enabled.
        /// </summary>
        private const string _open = "icFanOn";
        private const string _close = "icFanOff";

        /// <summary>
        /// True while the fan runs; Connect loads it from the isOpened setting, and after that only
        /// FanStart and FanStop change it.
        /// </summary>
        private bool _isOpened { get; set; }

        /// <summary>
        /// Passes ei and en to the base constructor; any exception during setup is reported through
        /// onException rather than thrown, so the extension is still created.
        /// </summary>
        public UITileFanExtension()
            : base(ei, en, false)
        {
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

        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/logic-and/");
            establishAttributesScreen(false, true);
            // _onClick gates the toggle command in DoCommand; with it true, tile presses start and
            // stop the fan.
            _onClick = true;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
        }

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // parameters must be non-null, since its Length is read before the try block; only the
            // first parameter is logged, or an empty string when there is none.
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            // An unlicensed driver answers every command with an Error result before the command
            // is looked at.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                // Only "toggle" is handled, and any other command still returns Success. The
                // toggle reads _isOpened, so a running fan is stopped and a stopped one started;
                // both calls do nothing while the fan is disabled.
                switch (command)
                {
                    case "toggle":
                        if (_onClick)
                        {
                            if (_isOpened) FanStop(); else FanStart();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            // Also reached after an exception has been caught and reported, so the caller gets
            // Success in that case too.
            return new OperationResult(OperationResultCode.Success);
        }

        [ProgrammableOperation("Fan Enable")]
        public void FanEnable()
        {
            onConsole(string.Format("Enable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Returns early when unlicensed or already enabled, so FanEnabled is raised and the
            // setting written only when the state actually changes.
            if (!_license.isLicensed || _isEnabled) return;

            _isEnabled = true;
            onUpdate();
            FanEnabled?.Invoke();
            SaveSetting("isEnabled", _isEnabled);
        }

        [ProgrammableOperation("Fan Disable")]
        public void FanDisable()
        {
            onConsole(string.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;

            _isEnabled = false;
            onUpdate();
            FanDisabled?.Invoke();
            SaveSetting("isEnabled", _isEnabled);
        }

        [ProgrammableOperation("Fan Start")]
        public void FanStart()
        {
            onConsole(string.Format("Start E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Unlike Enable and Disable, there is no check for the fan already running, so two
            // calls raise FanStarted twice.
            if (!_isEnabled || !_license.isLicensed) return;

            _isOpened = true;
            onUpdate();
            FanStarted?.Invoke();
            SaveSetting("isOpened", _isOpened);
        }

        [ProgrammableOperation("Fan Stop")]
        public void FanStop()
        {
            onConsole(string.Format("Stop E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_isEnabled || !_license.isLicensed) return;

            _isOpened = false;
            onUpdate();
            FanStopped?.Invoke();
            SaveSetting("isOpened", _isOpened);
        }

        [ProgrammableEvent("Fan Enabled")]
        public event Action FanEnabled;

        [ProgrammableEvent("Fan Disabled")]
        public event Action FanDisabled;

        [ProgrammableEvent("Fan Started")]
        public event Action FanStarted;

        [ProgrammableEvent("Fan Stopped")]
        public event Action FanStopped;

        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                // _initializing must be cleared before the onUpdate at the end, or its
                // initializing guard would skip the first tile refresh.
                Connected = true;
                _license.Link(_licenseKey);
                _initializing = false;
                _isInitialized = true;

                // On first run the defaults apply: enabled and stopped. No licence check is made
                // here, so a saved state is shown even when unlicensed.
                _isEnabled = getSetting("isEnabled", true);
                _isOpened = getSetting("isOpened", false);

                onUpdate();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        protected override void onClear(string message)
        {
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1} E:{2} O:{3}", _initializing, _hasError, _isEnabled, _isOpened));
                // Nothing is written while an error is flagged or Connect has not finished, so
                // calls made during construction leave the properties untouched.
                if (_hasError || _initializing) return;

                // Enabled: secIcon is cleared and the status follows _isOpened. Disabled: secIcon
                // shows a marker icon and the status reads ^Disabled, while mainIcon still follows
                // _isOpened. For example, a disabled running fan gets mainIcon icFanOn with status
                // ^Disabled.
                if (_isEnabled)
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOpened ? "^Opened" : "^Closed";
                }
                else
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Disabled";
                }

                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
