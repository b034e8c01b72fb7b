/*
 * Presents a cover device (shade, curtain, door, gate, garage door) through the entity's entry
 * model. The constructor picks a display label from the device category. Open and close actions
 * from the UI or from sequences go through updateState, which stores the target in _device.isOn
 * and then calls Update. Update maps isAvailable, isMoving and isOn onto the online indicator,
 * entry:state and the owner's state events. In this mapping isOn true means closed or closing.
 * Polling is started by Link and by handleInitialization and stopped by Dispose.
 */
using System;
using System.Timers;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceCover : ICPLLCDevice
    {
        private const string Device = "CPLLCSDKDeviceCover";
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;
        public Action<bool> onStateChanged = null;
        public Action<bool> onMoving = null;

        internal SOLNOTECCoverDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        private SOLNOTECTimer _timer { get; set; }

        public CPLLCSDKDeviceCover(ICPLLCOwner owner, SOLNOTECCoverDevice device)
        {
            _owner = owner;
            _device = device;
            // "Gate" is set before the switch, so a category with no matching case keeps "Gate" as
            // its label.
            _device.coverType = "Gate";
            switch (_device.Category)
            {
                case SOLNOTEC.BaseClass.SOLNOTECCoverCat.unknown: _device.coverType = "Unknown"; break;
                case SOLNOTEC.BaseClass.SOLNOTECCoverCat.shade: _device.coverType = "Shade"; break;
                case SOLNOTEC.BaseClass.SOLNOTECCoverCat.curtin: _device.coverType = "Curtain"; break;
                case SOLNOTEC.BaseClass.SOLNOTECCoverCat.garagedoor: _device.coverType = "Garage Door"; break;
                case SOLNOTEC.BaseClass.SOLNOTECCoverCat.door: _device.coverType = "Door"; break;
                case SOLNOTEC.BaseClass.SOLNOTECCoverCat.gate: _device.coverType = "Gate"; break;
            }
        }
        /// <summary>
        /// Raises the definition-changed event before Update, so the entity's definition is
        /// refreshed before state values are pushed. Polling starts afterwards.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceCover[{_device.Name}] Link ");
            try
            {
                _owner.Entity.RaiseDefinitionChangedEvent();
                Update();
                _owner.startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKCover[" + _device.Name + "] Link", e);
            }
        }
        /// <summary>
        /// Writes the online indicator directly, so establishProperties must have created it first.
        /// updateState checks this value.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }

        public void RetrieveAttributes()
        { }

        public void Dispose()
        {
            _owner.stopPolling();
        }

        /// <summary>
        /// Unlike the button device, no polling extension is added here, only the SOLNOTEC step and
        /// the standard prompts.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} [{_device.Model}]:[{_device.ID}]  {_owner}");
                _owner.beginExtension();
                
                _owner.nd.addStep("SOLNOTEC");
                _owner.standardPromptsExtension();
                
                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceCover[" + _device.Name + "] establishAttributes", e);
            }
        }
        /// <summary>
        /// readyIndicator starts as true and is not changed in this class. onlineIndicator starts
        /// false until Update or licenseStateChanged writes it.
        /// </summary>
        public void establishProperties()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishProperties  {_owner}");
            _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner.Entity, "onlineIndicator:isOnline") ;
            _owner.Properties["readyIndicator:isReady"] = new SOLNOTECProperty<bool>(_owner.Entity, "readyIndicator:isReady") { Value = true };

            _owner.Properties["entry:state"] = new SOLNOTECProperty<Definitions.EntryState>(_owner.Entity, "entry:state");
            _owner.Properties["entry:error"] = new SOLNOTECProperty<Definitions.EntryError?>(_owner.Entity, "entry:error");
        }

        public void establishActions()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishActions  {_owner}");

            // These texts are set before the sequence actions are built, because they are part of
            // the action names, for example "Garage Door Open".
            _device.textOpen = "Open";
            _device.textClose = "Close";

            // Open passes false and close passes true, which matches the mapping in Update where
            // isOn means closed.
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "entry:open").onExecuted += (a, v) => { updateState(false); };
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "entry:close").onExecuted += (a, v) => { updateState(true); };

            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, "deviceOpen", $"{_device.coverType} {_device.textOpen}")
                .onExecuted += (a, v) => { updateState(false); };
            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, "deviceClose", $"{_device.coverType} {_device.textClose}")
                .onExecuted += (a, v) => { updateState(true); };
        }
        /// <summary>
        /// The command is ignored while the online indicator is false or the owner is unlicensed.
        /// Otherwise the target is stored, the owner checks for a transition, and Update
        /// republishes the state.
        /// </summary>
        private void updateState(bool state)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceCover[{_device.Name}] {_device.isOn}:{_device.isMoving} S:{state} LCN:{_owner.isLicensed}");
            if (((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value == false) return;
            if (_owner.isLicensed == false) return;
            
            _device.isOn = state;
            _owner.checkForTransition(state);

            Update();
        }
        /// <summary>
        /// All open, close and stop events come from the owner's shared helper.
        /// </summary>
        public void establishEvents() {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents  {_owner}");
            _owner.establishEventsOpenCloseStop();
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceCover[" + _device.Name + "] handleInitialization");
                _owner.startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceCover[" + _device.Name + "] handleInitialization", e);
            }
        }
        /// <summary>
        /// Example: with isAvailable true, isMoving true and isOn false, error is cleared,
        /// entry:state becomes Opening and stateEventOpening runs. With isMoving false and isOn
        /// true, the state becomes Closed and stateEventClosed runs.
        /// </summary>
        public void Update()
		{
            onConsole?.Invoke($"{Device}[{_device.Name}] Update C:[{_device.Category}]  L:[{_owner.isLicensed}] isON:[{_device.isOn}:{_device.isMoving}] isAv:[{_device.isAvailable}]");
			// This check sits outside the try block, so when unlicensed none of the properties,
			// including the online indicator, are touched.
			if (_owner.isLicensed == false) return;

            try
            {
                ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = _device.isAvailable;
                // An unavailable device is marked offline, and its last entry state and error are
                // left as they were.
                if (_device.isAvailable == false) return ;
                ((SOLNOTECProperty<Definitions.EntryError?>)_owner.Properties["entry:error"]).Value = null;
                if (_device.isMoving)
                {
                    if (_device.isOn)
                    {
                        ((SOLNOTECProperty<Definitions.EntryState>)_owner.Properties["entry:state"]).Value = Definitions.EntryState.Closing;
                        _owner.stateEventClosing();
                    }
                    else
                    {
                        ((SOLNOTECProperty<Definitions.EntryState>)_owner.Properties["entry:state"]).Value = Definitions.EntryState.Opening;
                        _owner.stateEventOpening();
                    }
                }
                else if (_device.isOn)
                {
                    ((SOLNOTECProperty<Definitions.EntryState>)_owner.Properties["entry:state"]).Value = Definitions.EntryState.Closed;
                    _owner.stateEventClosed();
                }
                else
                {
                    ((SOLNOTECProperty<Definitions.EntryState>)_owner.Properties["entry:state"]).Value = Definitions.EntryState.Open;
                    _owner.stateEventOpened();
                }
                
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceCover[" + _device.Name + "] Update", e);
            }
        }
    }
}
