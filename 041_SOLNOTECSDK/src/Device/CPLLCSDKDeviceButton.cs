/*
 * Connects a button device to its owning entity and keeps the panel in step with it. The setup
 * methods register configuration steps, properties, actions and events with the owner. Every press
 * action goes through handleToggle, which drives the device only when the owner is enabled and
 * licensed, then asks the base to refresh. updateUI redraws the panel properties in one batch and
 * raises the pressed event. The _pressPending flag carries each accepted press from handleToggle
 * to updateUI. establishProperties must run before Link or updateUIInitialize, because those cast
 * Properties entries looked up by key.
 */
using System;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButton : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Prefix used in console messages from this class.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceButton";
        private const string cpIconPress = "iconPress";
        private const string cpIconRelease = "iconRelease";
        private const string cpLabelPress = "labelPress";
        private const string cpLabelRelease = "labelPress";

        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;
        /// <summary>
        /// Invoked inside establishAttributes after the standard prompts and polling steps and
        /// before endExtension(func), so a caller can add its own configuration items to the same
        /// extension.
        /// </summary>
        public Action addAttributes = null;

        internal SOLNOTECButtonDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// Set by handleToggle when a press is accepted and cleared by updateUI when it triggers
        /// cePressed. Two presses that arrive before one successful refresh therefore produce a
        /// single event.
        /// </summary>
        private bool _pressPending = false;

        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device)
        {
            try
            {
                _device = device;
                _owner = owner;
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "]  Constructor", e);
            }
        }
        /// <summary>
        /// Pushes the press icon and label first, then runs the full refresh.
        /// </summary>
        public void Link()
        {
            updateUIInitialize();
            updateUI();
        }
        /// <summary>
        /// Stops the polling that handleInitialization started on the owner.
        /// </summary>
        public void Dispose()
        {
            _owner.stopPolling();
        }
        public void RetrieveAttributes()
        { }

        public void licenseStateChanged(bool state)
        { }
        private const string caPressed = "buttonPress";
        private const string caUiPressed = "press";
        private const string caUiToggle = "toggle";
        private const string caReleased = "buttonReleas";

        private const string cePressed = "cePressed";
        private const string ceReleased = "ceReleased";
        /// <summary>
        /// The extension is built in a fixed order: beginExtension, the SOLNOTEC step, the standard
        /// prompts, polling, any caller attributes, and then endExtension(func) to apply the
        /// values.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} [{_device.Model}]:[{_device.ID}]  {_owner}");
                _owner.beginExtension();

                _owner.nd.addStep("SOLNOTEC");

                _owner.standardPromptsExtension();
                _owner.pollingExtension();

                addAttributes?.Invoke();
                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "] establishAttributes", e);
            }
        }
        /// <summary>
        /// Creates the icon, label and "cpress" properties. updateUI also writes "mainIcon",
        /// "secIcon", "mainStatus" and "pinCode", which are not created here, so those must already
        /// be in _owner.Properties when it runs.
        /// </summary>
        public void establishProperties()
        {
            try
            {

                _owner.beginProperties("");

                _owner.Properties[cpIconPress] = new SOLNOTECProperty<String>(_owner.Entity, cpIconPress);

                _owner.Properties[cpLabelPress] = new SOLNOTECProperty<String>(_owner.Entity, cpLabelPress);

                _owner.Properties["cpress"] = new SOLNOTECProperty<bool>(_owner.Entity, "cpress");
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "] establishProperties", e);
            }

        }
        /// <summary>
        /// beginActions runs before the hasActions check, so a device with no actions still gets
        /// that step.
        /// </summary>
        public void establishActions()
        {
            _owner.beginActions("");

            if (_device.hasActions == false) return;

            // Each action key is passed to Remove before it is added again under a condition. If
            // hasPress is now false, the device is left without that action.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caPressed);
            if (_device.hasPress)
            {
                // The sequence action and both UI actions all call handleToggle(true), so every
                // entry point counts as a press.
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, caPressed, $"{_device.coverType} Press").onExecuted += (a,v) => { handleToggle(true); };
            }
            
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caUiPressed);
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caUiToggle);
            if (_device.hasPress)
            {
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions, caUiPressed).onExecuted += (a, v) => { handleToggle(true); };
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions, caUiToggle).onExecuted += (a, v) => { handleToggle(true); };
            }
        }
        /// <summary>
        /// state true calls setPress and false calls setRelease, but only when the entity is a real
        /// device. Any press that passes the gate sets the pending flag and triggers a base refresh
        /// either way.
        /// </summary>
        private void handleToggle(bool state)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] handleToggle {state} E:{_owner.isEnabled} L:{_owner.isLicensed} O:{_device.isOn}");

                // Presses while disabled or unlicensed are dropped completely: no device call, no
                // pending flag and no refresh.
                if (_owner.isEnabled == false || _owner.isLicensed == false) return;

                if (_device.isDevice)
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}] {_device.isOn}");
                    if (state)
                    {
                        _device.setPress();
                    }
                    else
                    {
                        _device.setRelease();
                    }
                }
                // The base refresh runs even when the entity is not a device, so the panel is
                // redrawn after every accepted press, and that refresh raises the pressed event.
                if (state) _pressPending = true;
                _owner.Base.onUpdate();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "] handleToggle", e);
            }
        }
        /// <summary>
        /// cePressed exists only when hasPress is true and ceReleased only when hasRelease is true.
        /// Both descriptions use the cover type, for example "Gate is Pressed".
        /// </summary>
        public void establishEvents()
        {
            _owner.beginEvents("");
            SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, cePressed);
            if (_device.hasPress)
            {
                _owner.Events[cePressed] = new SOLNOTECEvent(_owner.Entity, cePressed, $"{_device.coverType} is Pressed", true);
            }
            
            SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, ceReleased);
            if (_device.hasRelease)
            {
                _owner.Events[ceReleased] = new SOLNOTECEvent(_owner.Entity, ceReleased, $"{_device.coverType} is Released", true);
            }
        }
        /// <summary>
        /// Starts owner polling; Dispose stops it again.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceButton[{_device.Name}] handleInitialization");
                _owner.startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "] handleInitialization", e);
            }
        }
        /// <summary>
        /// Marks the owner initialized so that updateUI does not repeat this step on later
        /// refreshes.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButton[{_device.Name}] handleUIInitialize");

            // Both property writes are grouped into one batched change that is closed when the
            // using block ends.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<String>)_owner.Properties[cpIconPress]).Value = _device.pressIcon;
                ((SOLNOTECProperty<String>)_owner.Properties[cpLabelPress]).Value = _device.pressUI;
            }
            
            _owner.isInitialized = true;
        }
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");

                // When the base has an error, is still initializing or is unlicensed, the method
                // returns before the event check. Any pending press stays set and fires on a later
                // successful refresh.
                if (_owner.Base._hasError || _owner.initializing || _owner.isLicensed == false) return;

                if (_owner.isInitialized == false) updateUIInitialize();
                
                // A disabled owner shows "^Disabled" with the yellow remote icon. An enabled owner
                // writes empty strings, which clears the status and the secondary icon.
                String UIStatus = _owner.isEnabled == false ? "^Disabled" : "";
                String UIStatusIcon = _owner.isEnabled == false ? "icRemoteButtonYellow" : "";


                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    _owner.Base.setSections();
                    ((SOLNOTECProperty<String>)_owner.Properties["mainIcon"]).Value = _device.pressIcon;
                    ((SOLNOTECProperty<String>)_owner.Properties["secIcon"]).Value = UIStatusIcon;
                    ((SOLNOTECProperty<String>)_owner.Properties["mainStatus"]).Value = UIStatus;
                    ((SOLNOTECProperty<String>)_owner.Properties["pinCode"]).Value = UIStatus;
                    ((SOLNOTECProperty<bool>)_owner.Properties["cpress"]).Value = _device.hasPress && _owner.Base.showControls;
                }
                // Without events the method returns here, and _pressPending remains true.
                if (_device.hasEvents == false) return;
                // The pressed event fires on the first successful refresh after a real press.
                if (_pressPending && _owner.Events.ContainsKey(cePressed))
                {
                    // The flag is cleared before Trigger, so an exception from Trigger does not
                    // cause the event to repeat on the next refresh.
                    _pressPending = false;
                    _owner.Events[cePressed].Trigger();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "] onUpdate", e);
            }
        }
    }
}
