/*
 * Turns one HVAC device record into a Crestron SDK extension by building helper objects for the
 * screen, the pin code, the HVAC controls and, when the device asks for it, enable/disable. Each
 * lifecycle call is passed on to those helpers. Link connects the helpers' callbacks to owner
 * properties such as "mainStatus" and "pinCode". The establish methods register attributes,
 * properties, actions and events with the owner. updateUI pushes current values into the owner,
 * but only after the owner is licensed, error-free and done initializing. Several handlers write
 * the same owner Properties entries, so those writes are grouped in batched updates.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Extension;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;
using Newtonsoft.Json.Linq;
using System;
using static Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Most entry points catch their own exceptions and report them through onException instead of
    /// throwing them to the caller.
    /// </summary>
    public class CPLLCSDKDeviceHVAC : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Prefix used in the console messages.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceHVAC";
        /// <summary>
        /// The device record's flags decide which helpers exist and which get wired:
        /// hasEnableDisable, isTesting, hasEvents, isDevice, and the
        /// hasHome/hasRoom/hasClick/hasTileOnly/hasPin header flags.
        /// </summary>
        internal CPLLCHVACDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// Diagnostics sink; it is passed on to the helpers only when the device isTesting.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Lets the caller add extra attributes after the helpers' own attributes and before
        /// endExtension closes the block.
        /// </summary>
        public Action addAttributes;

        private CPLLCSDKExtensionUIScreen _screen { get; set; }
        private CPLLCSDKExtensionUIPrompts _prompts { get; set; }
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
        private CPLLCSDKExtensionUIHVAC _hvac { get; set; }

        public CPLLCSDKDeviceHVAC(ICPLLCOwner owner, CPLLCHVACDevice device)
        {
            try
            {
                this._device = device;
                this._owner = owner;
                // Without enable/disable support, _enabled stays null. Every later use is
                // null-conditional, and Link builds the enabled UI right away instead.
                if (_device.hasEnableDisable)
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                _screen = new CPLLCSDKExtensionUIScreen(_owner, _device, 10);
                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, "Pin", 20);
                _hvac = new CPLLCSDKExtensionUIHVAC(_owner, _device, 100, false);
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "]  Constructor", ex);
            }
        }
        /// <summary>
        /// Each helper is disposed null-conditionally because _enabled may never have been created.
        /// </summary>
        public void Dispose()
        {
            _enabled?.Dispose();
            _screen?.Dispose();
            _prompts?.Dispose();
            _pinCode?.Dispose();
            _hvac?.Dispose();
        }

        bool _lastPressed { get; set; } = false;
        /// <summary>
        /// Subscribes handlers to every helper. For the pin and HVAC helpers, exception reporting
        /// is hooked before their Link call. _hvac is linked last, after all of its handlers are
        /// attached.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  Link {_device.isTesting} {_enabled}");
                if (_enabled != null)
                {
                    // The console handler is attached only while testing; the exception handler is
                    // always attached.
                    if (_device.isTesting) _enabled.onConsole += onConsole;
                    _enabled.onException += onException;

                    // Every enable/disable state change rebuilds the whole UI definition and its
                    // status through enableDisableUI.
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

                if (_device.isTesting) _screen.onConsole += onConsole;
                _screen.onException += onException;

                if (_device.isTesting) _pinCode.onConsole += onConsole;
                _pinCode.onException += onException;
                _pinCode.Link(_device.isTesting);
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "]  onPinLocked");
                    // hasPin follows the helper's hasPinCode; enableUI later passes it to the UI
                    // header.
                    _device.hasPin = _pinCode.hasPinCode;
                };
                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "]  onPinUnLocked");
                    ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _hvac.getLabel();
                    _device.hasPin = _pinCode.hasPinCode;
                };

                if (_device.isTesting) _hvac.onConsole += onConsole;
                _hvac.onException += onException;
                // Any HVAC button press extends the pin helper's timer.
                _hvac.onButtonPressed += () =>
                {
                    _pinCode?.timerExtend();
                };
                // i is the icon and s the status text. The pinCode property gets the same text as
                // mainStatus, and all three writes go out as one batch.
                _hvac.onStateChanged += (i, s) =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  toggle pmStateChanged {_device.isDevice}");
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = i;
                        ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = s;
                        ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = s;
                    }
                };

                _hvac.Link(_device.isTesting);
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "]  Link", ex);
            }
        }

        /// <summary>
        /// Writes a property that establishProperties creates, so that method must have run first.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }
        /// <summary>
        /// beginExtension and endExtension(func) bracket the attribute definitions. Screen, pin,
        /// HVAC, then enabled and finally addAttributes are added between them. If an exception is
        /// thrown partway, endExtension is skipped.
        /// </summary>
        public void establishAttributes(ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} {_device.hasUi} ");
                _owner.Base.beginExtension(true, false);
                _screen.establishAttributes();
                _pinCode.establishAttributes();
                _hvac.establishAttributes();
                _enabled?.establishAttributes("enabled");
                addAttributes?.Invoke();

                _owner.endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] establishAttributes", ex);
            }
        }
        /// <summary>
        /// Asks each helper to read back its stored attribute values.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "]  Retrieve Attributes");
            _pinCode?.retrieveAttributes();
            _screen?.retrieveAttributes();
            _hvac.retrieveAttributes();
            _enabled?.retrieveAttributes();
        }

        /// <summary>
        /// The base UI and main properties are created first. Then comes the online indicator,
        /// starting at true, and then the helpers' own properties.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] establishProperties");
                _owner.Base.establishPropertiesUI();
                _owner.Base.establishPropertiesMain();
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner.Entity, "onlineIndicator:isOnline", null, null, null, null, false, true, false) { Value = true };

                _enabled?.establishProperties();
                _pinCode?.establishProperties();
                _hvac?.establishProperties();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] establishProperties", ex);
            }
        }

        long _autoClose { get; set; } = 0;
        SOLNOTECTimer _timer { get; set; } = null;
        /// <summary>
        /// The enable/disable helper registers its actions under the "Extension" name; pin and HVAC
        /// use their defaults.
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] establishActions");
            _enabled?.establishActions("Extension");
            _pinCode?.establishActions();
            _hvac?.establishActions();
        }
        public void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] establishEvents");
            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents();
            // If the device has no events, only the HVAC events are skipped; enable/disable and
            // pin events are still registered.
            if (!_device.hasEvents) return;
            _hvac?.establishEvents();
        }

        /// <summary>
        /// Only logs; it does no initialization work.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] handleInitialization");
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] handleInitialization", ex);
            }
        }

        /// <summary>
        /// For example, with state false the UI is the empty disabled page, secIcon is
        /// "icRemoteButtonYellow" and the status is "^Disabled". With state true the UI is the full
        /// page, secIcon is empty and the status comes from _hvac.getFB().
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] enableDisableUI");
            var ui = state ? enableUI() : disableUI();
            var icon = state ? "" : "icRemoteButtonYellow";
            var status = state ? _hvac.getFB() : "^Disabled";

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["extension:uiDefinition"]).Value = ui;
                ((SOLNOTECProperty<string>)_owner.Properties["secIcon"]).Value = icon;
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = status;
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = status;
            }

            onConsole?.Invoke("****\n\n\r" + ui + "\n\n");
        }
        /// <summary>
        /// Builds the main page as header, then the pin UI, then a "controls" group holding the
        /// HVAC UI. A null helper gives null from ?. and C# string concatenation treats null as
        /// empty, so it adds nothing.
        /// </summary>
        private string enableUI()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] enableUI H:{_device.hasHome} R:{_device.hasRoom} C:{_device.hasClick} T:{_device.hasTileOnly} P:{_device.hasPin}");

            return
            CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
            CPLLCSDKUIX.uiPageBegin("MainPage") +

            _pinCode?.createUI() +

            CPLLCSDKUIX.uiControlGroupBegin("controls", 12) +
            _hvac?.createUI(15) +
            CPLLCSDKUIX.uiControlGroupEnd(12) +

            CPLLCSDKUIX.uiPageEnd() +

            CPLLCSDKUIX.uiFooter();
        }
        /// <summary>
        /// Only the home and room flags reach the header, and the main page holds no controls.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] disableUI");
            return
            CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
            CPLLCSDKUIX.uiPageBegin("MainPage") +
            CPLLCSDKUIX.uiPageEnd() +
            CPLLCSDKUIX.uiFooter();
        }
        /// <summary>
        /// Entry point for device changes; all the work happens in updateUI.
        /// </summary>
        public void update()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] update {_device.isOn}");
                updateUI();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] update", ex);
            }
        }
        /// <summary>
        /// Sets mainTitle from the device's coverType and initializes each helper in one batch. It
        /// then marks the owner initialized so updateUI calls this only once.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] handleUIInitialize");
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.coverType;
                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _hvac?.initializeUI();
            }
            _owner.isInitialized = true;
        }
        /// <summary>
        /// Called by update and by the owner's refresh path.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");
                // Nothing is pushed while the owner has an error, is still initializing or is
                // unlicensed. The first call that passes runs the one-time initialization.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) return;

                if (!_owner.isInitialized) updateUIInitialize();

                onConsole?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] onUpdate");
                // Only for a real device (isDevice) does the HVAC helper refresh its values from
                // the device before the UI update.
                if (_device.isDevice)
                {
                    _hvac?.updateDeviceValues();
                }
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // Pin and HVAC UI updates share one batch, so their property changes go out
                    // together.
                    _pinCode?.updateUI(true, true);
                    _hvac?.updateUI(true, true);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceHVAC[" + _device.Name + "] onUpdate", ex);
            }
        }
    }
}
