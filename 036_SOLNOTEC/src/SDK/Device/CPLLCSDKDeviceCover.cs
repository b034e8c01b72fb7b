/*
 * Adapts a cover device (shade, curtain, door, garage door or gate) to an entity-model owner. It
 * fills the owner's property map with online, ready, entry-state and entry-error values and wires
 * the open and close actions. It then turns the device's isOn and isMoving flags into entry states
 * and owner state events. Update and updateState cast entries that establishProperties creates, so
 * establishProperties has to run before either of them. The owner supplies licensing, polling,
 * configuration extensions and events. Link and handleInitialization start the owner's polling,
 * and Dispose stops it.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Protocol.EntityModel.Script;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Extensions.Extensions;
using SOLNOTEC.Support;
using static SOLNOTEC.Definitions;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceCover : ICPLLCDevice
    {
        /// <summary>
        /// Prefix for the console messages written by establishAttributes, establishProperties,
        /// establishActions, establishEvents and both update methods.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceCover";
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public Action<bool> onStateChanged;
        public Action<bool> onMoving;

        internal BaseClass.SOLNOTECCoverDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }

        const string ceOpen = "entry:open";
        const string ceClose = "entry:close";
        const string ceToggle = "entry:toggle";
        const string ceHoldOpen = "entry:holdOpen";

        const string ceState = "entry:state";
        const string ceError = "entry:error";

        const string ceEnumState = "entry:State";
        const string ceEnumError = "entry:Error";

        private SOLNOTECTimer _timer { get; set; }
        public CPLLCSDKDeviceCover( ICPLLCOwner owner, BaseClass.SOLNOTECCoverDevice device)
        {
            _owner = owner;
            _device = device;
            // Preset to "Gate", so any category not matched by the switch below keeps that label.
            _device.coverType = "Gate";

            // Maps the category to a display label, for example curtin gives "Curtain" and
            // garagedoor gives "Garage Door".
            switch (_device.Category)
            {
                case BaseClass.SOLNOTECCoverCat.unknown: _device.coverType = "Unknown"; break;
                case BaseClass.SOLNOTECCoverCat.shade: _device.coverType = "Shade"; break;
                case BaseClass.SOLNOTECCoverCat.curtin: _device.coverType = "Curtain"; break;
                case BaseClass.SOLNOTECCoverCat.garagedoor: _device.coverType = "Garage Door"; break;
                case BaseClass.SOLNOTECCoverCat.door: _device.coverType = "Door"; break;
                case BaseClass.SOLNOTECCoverCat.gate: _device.coverType = "Gate"; break;
             }
        }
        /// <summary>
        /// Raises a definition change so the owner's entity republishes, pushes the current device
        /// state through Update, and only then starts polling; a failure in any step is reported
        /// through onException and skips the steps after it.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] Link ", _device.Name));
            try
            {
                ((BaseDriverEntity)_owner.Entity).RaiseDefinitionChangedEvent();

                Update();
                _owner.startPolling();
            }
            catch (Exception e) { onException?.Invoke(string.Format("CPLLCSDKCover[{0}] Link", _device.Name), e); }
        }

        /// <summary>
        /// Writes the license state straight into the online indicator; when licensed, the next
        /// Update overwrites it with the device's availability.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }
        public void RetrieveAttributes()
        {
        }
        /// <summary>
        /// Only stops the owner's polling.
        /// </summary>
        public void Dispose()
        {
            _owner.stopPolling();
        }
        /// <summary>
        /// The configuration step and standard prompts must be added between beginExtension and
        /// endExtension, which hands the collected items to func.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes {2} [{3}]:[{4}]  {5}", Device, _device.Name, _owner.isTesting, _device.Model, _device.ID, _owner));
                _owner.beginExtension(false, true);
                _owner.nd.addStep("SOLNOTEC");
                _owner.standardPromptsExtension();

                _owner.endExtension(func);
            }
            catch (Exception e) { onException?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] establishAttributes", _device.Name), e); }
        }


        public void establishProperties()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishProperties  {2}", Device, _device.Name, _owner));
            _owner.Base.establishPropertiesUI();
            _owner.Base.establishPropertiesMain();

            // Online starts false until Update or licenseStateChanged sets it, while ready is
            // created already true.
            _owner.Properties["onlineIndicator:isOnline"]
                = new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline", null, null, null, null, false, true, false, null);

            _owner.Properties["readyIndicator:isReady"]
                = new SOLNOTECProperty<bool>(_owner, "readyIndicator:isReady", null, null, null, null, false, true, false, null) { Value = true };

            _owner.Properties[ceState]
                = new SOLNOTECProperty<EntryState>(_owner, ceState, null, null, null, null, false, true, false, null);

            // The error is nullable so Update can clear it to null while the device is available.
            _owner.Properties[ceError]
                = new SOLNOTECProperty<EntryError?>(_owner, ceError, null, null, null, null, false, true, false, null);
        }
        public void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishActions  {2}", Device, _device.Name, _owner));
            // Button labels stored on the device for the open and close actions registered below.
            _device.textOpen = "Open";
            _device.textClose = "Close";

            // Open stores isOn false and close stores isOn true, so isOn means closed; Update
            // reads the flag the same way.
            SOLNOTECAction.UI(_owner, ceOpen).onExecuted += (a, v) => { updateState(false); };
            SOLNOTECAction.UI(_owner, ceClose).onExecuted += (a, v) => { updateState(true); };
        }

        /// <summary>
        /// Ignored unless the online indicator is true and the owner is licensed; otherwise it
        /// stores the flag, lets the owner check the transition, and republishes through Update.
        /// </summary>
        void updateState(bool state)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] {1}:{2} S:{3} LCN:{4}", _device.Name, _device.isOn, _device.isMoving, state, _owner.isLicensed));

            if (!((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value || !_owner.isLicensed)
                return;

            _device.isOn = state;
            _owner.checkForTransition(state);
            Update();
        }


        public void establishEvents()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishEvents  {2}", Device, _device.Name, _owner));
            // The open, close and stop events come from the owner.
            _owner.establishEventsOpenCloseStop();
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] handleInitialization", _device.Name));
                _owner.startPolling();
            }
            catch (Exception e) { onException?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] handleInitialization", _device.Name), e); }
        }

        /// <summary>
        /// Only logs the current isOn value; state publishing happens in Update.
        /// </summary>
        public void update()
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] update {2}", Device, _device.Name, _device.isOn));
            }
            catch (Exception e) { onException?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] update", _device.Name), e); }
        }

        /// <summary>
        /// Does nothing while unlicensed. Otherwise it mirrors availability into the online
        /// indicator. An unavailable device returns before the state is touched, so the last entry
        /// state is kept.
        /// </summary>
        public void Update()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] Update C:[{2}]  L:[{3}] isON:[{4}:{5}] isAv:[{6}]", Device, _device.Name, _device.Category, _owner.isLicensed, _device.isOn, _device.isMoving, _device.isAvailable));

            if (!_owner.isLicensed)
                return;

            try
            {
                ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = _device.isAvailable;

                if (!_device.isAvailable)
                    return;

                ((SOLNOTECProperty<EntryError?>)_owner.Properties[ceError]).Value = null;

                // Two flags give four states. For example, isMoving true with isOn false gives
                // Opening and stateEventOpening, and isMoving false with isOn true gives Closed
                // and stateEventClosed.
                if (_device.isMoving)
                {
                    if (_device.isOn)
                    {
                        ((SOLNOTECProperty<EntryState>)_owner.Properties[ceState]).Value = EntryState.Closing;
                        _owner.stateEventClosing();
                    }
                    else
                    {
                        ((SOLNOTECProperty<EntryState>)_owner.Properties[ceState]).Value = EntryState.Opening;
                        _owner.stateEventOpening();
                    }
                }
                else
                {
                    if (_device.isOn)
                    {
                        ((SOLNOTECProperty<EntryState>)_owner.Properties[ceState]).Value = EntryState.Closed;
                        _owner.stateEventClosed();
                    }
                    else
                    {
                        ((SOLNOTECProperty<EntryState>)_owner.Properties[ceState]).Value = EntryState.Open;
                        _owner.stateEventOpened();
                    }
                }
            }
            catch (Exception e) { onException?.Invoke(string.Format("CPLLCSDKDeviceCover[{0}] Update", _device.Name), e); }
        }
    }
}
