/*
 * Adapts a list-button device to a Crestron driver SDK owner by combining three UI extensions: an
 * optional enable/disable switch, a pin code lock and an interlocking button list. The constructor
 * creates the extensions, and Link subscribes to their events. The establish* methods register
 * attributes, properties, actions and events with the owner, and updateUI pushes state to it.
 * Extension callbacks and the owner's methods all write into the shared owner.Properties entries
 * such as mainIcon, mainStatus, pinCode and extension:uiDefinition. Writes that land together go
 * through a batched update.
 */
using System;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;


namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Coordinates the extensions for one device. Each establish* and update method fans out to the
    /// extensions in a fixed order: enable/disable, then pin code, then list.
    /// </summary>
    public class CPLLCSDKDeviceListInterlock : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Log prefix used by some of the console messages.
        /// </summary>
        const string Device = "CPLLCSDKDeviceListButtons";
        public Action<string>              onConsole;
        public Action<string, Exception>   onException;
        /// <summary>
        /// Invoked inside establishAttributes after the list's attributes and before endExtension,
        /// so any extra attributes go into the same extension block.
        /// </summary>
        public Action                      addAttributes; 

        internal SOLNOTECListButtonsDevice     _device      { get; set; }
        internal ICPLLCOwner                _owner       { get; set; }

        /// <summary>
        /// Null when the device has no enable/disable support. Every use is null-conditional, and
        /// Link then builds the enabled UI directly.
        /// </summary>
        CPLLCSDKExtensionUIEnableDisable    _enabled     { get; set; }
        CPLLCSDKExtensionUIPinCode          _pinCode     { get; set; }
        CPLLCSDKExtensionUIListInterlock    _list      { get; set; }

        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device)
        {
            try
            {
                _device = device;
                _owner = owner;

                if (_device.hasEnableDisable) { _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner); }
                _pinCode = new CPLLCSDKExtensionUIPinCode(owner, _device, 10);
                _list = new CPLLCSDKExtensionUIListInterlock(_owner, _device.coverType, 21, 10);
            }
            catch (Exception e)
            {
                onException?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}]  Constructor", e);
            }
        }

        /// <summary>
        /// Disposes the enable/disable and list extensions. The null-conditional calls tolerate an
        /// enable/disable extension that was never created.
        /// </summary>
        public void Dispose()
        {
            _enabled?.Dispose();
            _list?.Dispose();
        }

        bool                _lastPressed { get; set; }

        public void Link()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  Link {_device.isTesting}");                
                
                // With the enable/disable extension, the UI is rebuilt whenever its state changes.
                // Without it, the enabled UI is built once here.
                if (_enabled != null)
                {
                    // Console output from extensions is forwarded only in testing mode, while
                    // exceptions are always forwarded.
                    if (_device.isTesting) _enabled.onConsole += onConsole;
                    _enabled.onException += onException;
                    _enabled.onStateChanged += (b) =>
                    {
                        onConsole?.Invoke($"{Device}[{_device.Name}] enableDisable  onStateChanged {b}");
                        enableDisableUI(b);
                    };
                }
                else
                {
                    enableDisableUI(true);
                }                

                if (_device.isTesting) _pinCode.onConsole += onConsole;                
                _pinCode.onException += onException;
                _pinCode.Link(_device.isTesting);
                // On lock, the device's hasPin is refreshed from the extension so the next
                // enableUI header reflects it. The list UI is then reset.
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}]  onPinLocked");
                    _device.hasPin = _pinCode.hasPinCode;
                    _list?.resetUi();
                };
                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}]  onPinUnLocked");
                    // On unlock, the pinCode property is set to the list's current label before
                    // the list UI resets.
                    _owner.Properties["pinCode"].Value = _list?.getLabel();
                    _device.hasPin = _pinCode.hasPinCode;
                    _list?.resetUi();
                };

                if (_device.isTesting)      { _list.onConsole += onConsole; }
                _list.onException += onException;                
                _list.Link(_device.isTesting);
                // Each list press extends the pin timer, so an unlocked session stays open while
                // the user keeps interacting.
                _list.onButtonPressed += () =>
                {
                    _pinCode?.timerExtend();
                };

                // The handler receives i as the icon and m as the status text. The pinCode
                // property mirrors the same status text.
                _list.onStateChanged += (i, m) =>
                { 
                    onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}]  List onStateChanged {i}:{m}");

                    // The three property writes are grouped into one batched update.
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        _owner.Properties["mainIcon"].Value = i;
                        _owner.Properties["mainStatus"].Value = m;
                        _owner.Properties["pinCode"].Value = m;
                    }    
                };
            }
            catch (Exception e)
            {
                onException?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}]  Link", e);
            }
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}]  Retrieve Attributes");

            _list?.retrieveAttributes();
            _enabled?.retrieveAttributes();
            _pinCode?.retrieveAttributes();
        }

        public void licenseStateChanged(bool state)
        {
            // Writes the entry that establishProperties creates with an initial value of true.
            _owner.Properties["onlineIndicator:isOnline"].Value = state;
        }

        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting}");

                // beginExtension and endExtension(func) bracket every attribute registration, so
                // all extension attributes must be added between them.
                _owner.beginExtension(false, true);
                _owner.nd.addStep("SOLNOTEC");

                _owner.standardPromptsExtension();
                _enabled?.establishAttributes("enabled");
                _pinCode?.establishAttributes();
                _list?.establishAttributes();
                addAttributes?.Invoke();

                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] establishAttributes", e);
            }
        }

        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] establishProperties");

                _owner.Base.establishPropertiesMain();
                // Replaces any existing entry with a new property set to true, so the device reads
                // as online until licenseStateChanged reports otherwise.
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline") { Value = true };
                _enabled?.establishProperties();
                _pinCode?.establishProperties();
                _list?.establishProperties();
            }
            catch (Exception e)
            {
                onException?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] establishProperties", e);
            }
        }

        /// <summary>
        /// Filled by handleHasAuto from the saved "savedAutoClose" value.
        /// </summary>
        long                _autoClose { get; set; }
        SOLNOTECTimer          _timer { get; set; }

        public void establishActions()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] establishActions");

            _enabled?.establishActions("Extension");
            _pinCode?.establishActions();
            _list?.establishActions();
            // The toggle action advances the list to its next button only when the device has
            // click enabled. Otherwise the action just logs and returns.
            SOLNOTECAction.UI(_owner, "toggle").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  toggle {_device.hasClick}");
                if (!_device.hasClick) { return; }
                _list?.nextButton();
            };
        }

        public void establishEvents()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] establishEvents");

            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents("Pin");
            // A press-style device uses the parameterless event set. Otherwise the list registers
            // events according to the active and inactive flags.
            if (_device.usePress) { _list?.establishEvents(); }
            else { _list?.establishEvents(_device.hasActive, _device.hasInactive); }
        }

        public bool handleHasAuto()
        {
            // Reads the owner's stored settings and caches them on the device and in _autoClose.
            // The method returns the resulting hasAuto flag.
            _device.hasAuto = _owner.nd.getBool("uiAutoEnabled");
            _autoClose = _owner.nd.getLong("savedAutoClose");
            return _device.hasAuto;
        }

        public bool handleUseFeedbackOnly()
        {
            // forceFeedback overrides the setting: feedback-only is true if either flag is true.
            _device.useOnlyFeedback = _owner.nd.getBool("uiFeedback") || _device.forceFeedback;
            return _device.useOnlyFeedback;
        }

        public void handleFields()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] handleFields  {_device.promptFields}");
            if (!_device.promptFields) { return; }
            // Clearing isInitialized makes the next updateUI run updateUIInitialize again.
            _owner.isInitialized = false;
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] handleInitialization");
                // Reapplies the list's current label as the selected button.
                _list.setButton(_list.getLabel());
            }
            catch(Exception e)
            {
                onException?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] handleInitialization", e);
            }
        }

        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] enableDisableUI");

            // For example, state false gives the disabled UI, the yellow secondary icon and the
            // status "^Disabled". State true gives the full UI, an empty icon and the list's label
            // as status.
            string ui = state ? enableUI() : disableUI();
            string icon = state ? "" : "icRemoteButtonYellow";
            string status = state ? _list.getLabel() : "^Disabled";

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["extension:uiDefinition"].Value = ui;
                _owner.Properties["secIcon"].Value = icon;
                _owner.Properties["mainStatus"].Value = status;
                _owner.Properties["pinCode"].Value = status;
        }

    }

        string enableUI()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] enableUI");   

            // The null-conditional parts yield null when an extension is missing, and string
            // concatenation treats null as empty, so that section is simply left out.
            return
                CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                _pinCode?.createUI() +
                CPLLCSDKUIX.uiControlGroupBegin("controls", 12) +
                _list?.createUI(15) +
                CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        string disableUI()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] disableUI");

            // The disabled layout keeps only the home and room header options and an empty
            // MainPage.
            return
                CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        public void update()
        {
        }

        public void updateUIInitialize()
        {
            // Sets the title from coverType and initializes every extension in one batch.
            // isInitialized is set only after that batch closes.
            onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] handleUIInitialize");

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["mainTitle"].Value = _device.coverType;                
                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _list?.initializeUI();
            }
            _owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");

                // Nothing is written while the base reports an error, initialization is in
                // progress or the owner is unlicensed.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) { return; }
                // The first update that passes the guard performs initialization lazily before the
                // regular refresh.
                if (!_owner.isInitialized) { updateUIInitialize(); }

                onConsole?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] onUpdate");
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // The pin code UI and then the list UI refresh in one batch, each called with
                    // both flags set to true.
                    _pinCode?.updateUI(true, true);
                    _list?.updateUI(true, true);
                }

            }
            catch (Exception e)
            {
                onException?.Invoke($"CPLLCSDKDeviceListButtons[{_device.Name}] onUpdate", e);
            }
        }
    }
}
