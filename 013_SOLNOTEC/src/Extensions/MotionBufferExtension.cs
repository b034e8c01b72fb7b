/*
 * Passes Occupancy and Vacancy calls from programming on as Occupied and Vacant events, but only
 * while the extension is enabled and licensed. Enable, Disable and the "toggle" command set the
 * enabled flag, save it under "isEnabled", raise the matching event and refresh the display
 * through onUpdate. Each action path checks _license.isLicensed first. Connect reads the saved
 * flag back on start.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions
{
    public partial class MotionBufferExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// These three constants are passed to the base constructor in the order ei, en, et.
        /// </summary>
        private const string en = "MotionBuffer";
        private const string ei = "lmb";
        private const bool et = false;

        public MotionBufferExtension()
            : base(ei, en, et)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();

                // establishAttributes ends by clearing _onClick, so this assignment is what leaves
                // it true after construction.
                _onClick = true;
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }

        private void establishAttributes()
        {
            _onClick = true;

            establishAttributesLicense("https://licensing.example/product/logic-and/");
            establishAttributesScreen(false, true);

            //Settings
            AddUserAttribute(UserAttributeType.SettingGroup, "isInverted", "Invert Signal", "Checked if signal is to be inverted", true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.Boolean, "false");

            _onClick = false;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
        }

        /// <summary>
        /// Command worker method
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            try
            {
                onConsole(string.Format("DoCommand {0} {1}:{2} ", command, _isEnabled, _license.isLicensed));

                // When _license.isLicensed is false, every command returns Failed_LicenseExpired
                // before reaching the switch, so toggle cannot change state.
                if (!_license.isLicensed)
                    return new OperationResult(OperationResultCode.Failed_LicenseExpired, "License Expired");

                // Unknown commands are ignored and still report success. An exception goes to
                // onException and the method also returns success.
                switch (command.ToLower())
                {
                    case "toggle":
                        // Flipping first chooses the branch below; doEnable or doDisable then sets
                        // the same value again, saves it and raises the event. Example: false
                        // becomes true, so doEnable saves true and raises EnabledEvent.
                        _isEnabled = !_isEnabled;
                        onUpdate();

                        if (_isEnabled)
                            doEnable();
                        else
                            doDisable();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Succeeded);
        }

        #region Events from Programming

        [ProgrammableOperation("Occupancy")]
        public void Occupancy()
        {
            doOccupancy();
        }
        [ProgrammableOperation("Vacancy")]
        public void Vacancy()
        {
            doVacancy();
        }
        [ProgrammableOperation("Enable")]
        public void Enable()
        {
            doEnable();
        }
        [ProgrammableOperation("Disable")]
        public void Disable()
        {
            doDisable();
        }

        #endregion

        #region Action Methods

        private void doOccupancy()
        {
            onConsole(string.Format("Occupancy {0}:{1}", _isEnabled, _license.isLicensed));

            // Both conditions must hold; a disabled or unlicensed extension drops the call,
            // leaving only the console line.
            if (!_isEnabled || !_license.isLicensed) return;

            onConsole("Occupied");

            // The null-conditional call does nothing when the event has no subscribers.
            OccupiedEvent?.Invoke();
        }

        private void doVacancy()
        {
            onConsole(string.Format("Vacancy {0}:{1}", _isEnabled, _license.isLicensed));

            if (!_isEnabled || !_license.isLicensed) return;

            onConsole("Vacant");

            VacantEvent?.Invoke();
        }

        private void doEnable()
        {
            onConsole(string.Format("Enable {0}:{1}", _isEnabled, _license.isLicensed));

            // There is no check against the current value, so enabling an already enabled
            // extension saves the setting and raises EnabledEvent again.
            if (!_license.isLicensed) return;

            _isEnabled = true;

            SaveSetting("isEnabled", _isEnabled);

            onConsole("Enabled");

            EnabledEvent?.Invoke();

            onUpdate();
        }

        private void doDisable()
        {
            onConsole(string.Format("Disable {0}:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed) return;


            _isEnabled = false;

            SaveSetting("isEnabled", _isEnabled);

            onConsole("Disabled");

            DisabledEvent?.Invoke();

            onUpdate();
        }

        #endregion

        #region Events to Programming

        [ProgrammableEvent("Occupied")]
        public event Action OccupiedEvent;

        [ProgrammableEvent("Vacant")]
        public event Action VacantEvent;

        [ProgrammableEvent("Enabled")]
        public event Action EnabledEvent;

        [ProgrammableEvent("Disabled")]
        public event Action DisabledEvent;
        #endregion
    }
}
