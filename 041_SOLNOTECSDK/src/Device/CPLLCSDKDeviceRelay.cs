/*
 * Drives one relay-type device tile. It builds the pin-code, relay, feedback and auto-close
 * extensions, plus an enable/disable extension only when the device has one, around a shared pair
 * of close and open buttons. It routes their events into one another and into the owner's
 * properties. Link wires those event paths, and the establish methods hand attribute, property,
 * action and event setup to the extensions. The owner's isInitialized flag is shared state:
 * handleFields and refreshButtons clear it, so the next updateUI runs updateUIInitialize, which
 * sets it again.
 */
using Crestron;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// All extensions are created against the same owner, and this class also reads and writes that
    /// owner's Properties, Actions and nd prompt values directly.
    /// </summary>
    public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {

        internal SOLNOTECRelayDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// Stays null when the device has no enable/disable setting, so every use goes through a
        /// null check; in that case Link shows the enabled UI at once.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
        private CPLLCSDKExtensionUIRelay _relay { get; set; }
        private CPLLCSDKExtensionUIFeedback _feedBack { get; set; }
        private CPLLCSDKExtensionUIAutoClose _autoOff { get; set; }
        /// <summary>
        /// Built from the device in the constructor and handed to the relay, feedback and
        /// auto-close extensions; on is the close button and off is the open button.
        /// </summary>
        private CPLLCSDKUIXButton _onB { get; set; }
        private CPLLCSDKUIXButton _offB { get; set; }

        private const string Device = "CPLLCSDKDeviceRelay";
        /// <summary>
        /// Logging hook; Link subscribes it on the extensions only when the device is in testing
        /// mode.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Error hook; each try/catch here reports the method and device name, and Link subscribes
        /// it on every extension it wires.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Invoked by establishAttributes after the built-in extensions have added theirs and
        /// before endExtension closes the owner's extension section.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Only builds the buttons and extensions; no event is wired until Link is called.
        /// </summary>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
        {
            try
            {
                _device = device;
                _owner = owner;
                _onB = CPLLCSDKUIX.closeButton(_device);
                _offB = CPLLCSDKUIX.openButton(_device);
                if (_device.hasEnableDisable)
                {
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                }
                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, "Pin", 10);
                _relay = new CPLLCSDKExtensionUIRelay(_owner, _device.coverType, _onB, _offB, 20, false, false);
                _feedBack = new CPLLCSDKExtensionUIFeedback(_owner, _device.coverType, _onB, _offB, 30);
                _autoOff = new CPLLCSDKExtensionUIAutoClose(_owner, _device.coverType, _onB, _offB, 40, true);
             }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceRelay[" + _device.Name + "]  Constructor", e);
            }
        }

        /// <summary>
        /// Disposes the extensions that exist, skipping the enable/disable one when it was never
        /// created.
        /// </summary>
        public void Dispose()
        {
            _enabled?.Dispose();
            _pinCode?.Dispose();
            _relay?.Dispose();
            _feedBack?.Dispose();
            _autoOff?.Dispose();
        }

        /// <summary>
        /// Set true by a relay press and false by an auto-close press. In feedback-only mode, a
        /// true feedback starts the auto-close timer only while this is false, which includes the
        /// case before any press.
        /// </summary>
        private bool _lastPressed { get; set; }
        /// <summary>
        /// Each call subscribes a fresh set of handlers with +=, so it is meant to run once per
        /// instance.
        /// </summary>
        public void Link()
        {
           try
            {
                onConsole?.Invoke($"{CPLLCSDKDeviceRelay.Device}[{_device.Name}]  Link {_device.isTesting}");
                if (_enabled != null)
                {
                    if (_device.isTesting)
                    {
                        _enabled.onConsole += onConsole;
                    }
                    _enabled.onException += onException;
                    _enabled.onStateChanged += (b) =>
                    {
                        onConsole?.Invoke($"{CPLLCSDKDeviceRelay.Device}[{_device.Name}] enableDisable  onStateChanged {b}");
                        enableDisableUI(b);
                    };
                }
                else
                {
                    // With no enable/disable extension the tile can never be disabled, so the full
                    // UI is written right away.
                    enableDisableUI(true);
                }
                if (_device.isTesting)
                {
                    _pinCode.onConsole += onConsole;
                }
                _pinCode.onException += onException;
                _pinCode.Link(_device.isTesting);
                // Lock and unlock both copy hasPinCode into the device and redraw the relay. For a
                // device with neither close nor open, locking sets the relay value on and
                // unlocking sets it off.
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  onPinLocked");
                    _device.hasPin = _pinCode.hasPinCode;
                    if (!_device.hasClose && !_device.hasOpen)
                    {
                        _relay.Value = true;
                    }
                    _relay.resetUi();
                };
                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  onPinUnLocked");
                    // The pinCode property takes the relay's current label before the relay value
                    // changes.
                    _owner.Properties["pinCode"].Value = _relay.getLabel();
                    _device.hasPin = _pinCode.hasPinCode;
                    if (!_device.hasClose && !_device.hasOpen)
                    {
                        _relay.Value = false;
                    }
                    _relay.resetUi();
                };
                if (_device.isTesting)
                {
                    _relay.onConsole += onConsole;
                }
                _relay.onException += onException;
                _relay.Link(_device.isTesting);
                // A press switches the device behind the relay too (a paired device's: isDevice) to the state pressed, not
                // the relay's value, which the device's feedback may change meanwhile; on is close.
                _relay.onButtonPressed += () =>
                {
                    if (!_device.isDevice || !_owner.isEnabled || !_owner.isLicensed) return;
                    if (_relay.Pressed) _device.setClose(); else _device.setOpen();
                };
                // Any relay press also counts as activity for the pin-code timer and marks the
                // relay as the last button used.
                _relay.onButtonPressed += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  Relay onButtonPressed");
                    _pinCode?.timerExtend();
                    _lastPressed = true;
                };
                // i and s are copied into the main icon and status properties, and s also into the
                // pinCode property.
                _relay.onStateChanged += (i, s) =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  Relay onStateChanged {i}:{s}");
                    // Example: with the timer running and the relay on, the handler returns and
                    // nothing is shown. With the relay off, the timer is cancelled and the update
                    // goes ahead.
                    if (_autoOff.isRunning && _relay.Value) return;
                    if (!_relay.Value)
                    {
                        _autoOff?.cancelTimer();
                    }
                    // Batched so the three property writes and both UI refreshes reach the tile as
                    // one change; auto-close gets hasAuto and whether the relay is off.
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        _owner.Properties["mainIcon"].Value = i;
                        _owner.Properties["mainStatus"].Value = s;
                        _owner.Properties["pinCode"].Value = s;
                        _relay?.updateUI(true, true);
                        _autoOff?.updateUI(_device.hasAuto, !_relay.Value);
                    }
                };
                if (_device.isTesting)
                {
                    _feedBack.onConsole += onConsole;
                }
                _feedBack.onException += onException;
                // Feedback always sets the relay, with true as the second argument, as the isOn
                // syncs do. In feedback-only mode, after an auto-close press (_lastPressed false)
                // a true report starts the countdown. After a relay press it does not.
                _feedBack.onFeedbackReceived += (s) =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  feedback  onFeedbackReceived");
                    _relay.setRelay(s, true);
                    if (_device.useOnlyFeedback)
                    {
                        if (s && !_lastPressed)
                        {
                            _autoOff?.startTimer();
                        }
                    }
                };
                if (_device.isTesting)
                {
                    _autoOff.onConsole += onConsole;
                }
                _autoOff.onException += onException;
                _autoOff.Link(_device.isTesting);
                // Turns the relay on with false as the second argument. Outside feedback-only mode
                // it starts the timer directly; in feedback-only mode the start waits for the true
                // feedback handled above.
                _autoOff.onButtonPressed += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  autoClose onButtonPressed");
                    _pinCode?.timerExtend();
                    _relay?.setRelay(true, false);
                    if (!_device.useOnlyFeedback)
                    {
                        _autoOff?.startTimer();
                    }
                    _lastPressed = false;
                };
                // When the countdown ends, the relay is switched off in the same way the
                // auto-close press switched it on.
                _autoOff.onTimerExpiration += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  autoClose onTimerExpiration");
                    _relay?.setRelay(false, false);
                };
                // Changing the auto-close value counts as activity and extends the pin-code timer.
                _autoOff.onValueChanged += () =>
                {
                    onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  autoClose onValueChanged");
                    _pinCode?.timerExtend();
                };
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceRelay[" + _device.Name + "]  Link", e);
            }
        }

        /// <summary>
        /// Feedback gets no retrieveAttributes call; the other extensions that exist read back
        /// their stored attributes.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  Retrieve Attributes");
            _enabled?.retrieveAttributes();
            _pinCode?.retrieveAttributes();
            _relay?.retrieveAttributes();
            _autoOff?.retrieveAttributes();

        }

        /// <summary>
        /// Only the online indicator follows the license here; updateUI separately stops refreshing
        /// while unlicensed.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            _owner.Properties["onlineIndicator:isOnline"].Value = state;
        }

        /// <summary>
        /// The order is fixed: beginExtension opens the section, then come the SOLNOTEC step and
        /// the standard prompts, then each extension's attributes, then the caller's addAttributes.
        /// endExtension(func) closes the section with the given apply function.
        /// </summary>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{CPLLCSDKDeviceRelay.Device}[{_device.Name}] establishAttributes {_owner.isTesting}");
                _owner.beginExtension();
                _owner.nd.addStep("SOLNOTEC");
                _owner.standardPromptsExtension();
                _enabled?.establishAttributes("enabled");
                _pinCode?.establishAttributes();
                _relay?.establishAttributes(true);
                _autoOff?.establishAttributes();
                addAttributes?.Invoke();
                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceRelay[" + _device.Name + "] establishAttributes", e);
            }
        }

        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] establishProperties");
                // Main properties are created first, then the online indicator starting at true,
                // then each extension's own properties; auto-close is given 600.
                _owner.Base.establishPropertiesMain();
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner.Entity, "onlineIndicator:isOnline") { Value = true };
                _enabled?.establishProperties();
                _pinCode?.establishProperties();
                _relay?.establishProperties();
                _feedBack?.establishProperties();
                _autoOff?.establishProperties(600);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceRelay[" + _device.Name + "] establishProperties", e);
            }
        }



        private long _autoClose { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Enable/disable and pin-code actions are always set up. With hasActions, the relay,
        /// feedback and auto-close actions and a toggle action are added. Without it, forceFeedback
        /// alone still adds the feedback actions.
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] establishActions");
            _enabled?.establishActions("Extension");
            _pinCode?.establishActions();
            if (_device.hasActions)
            {
                _relay?.establishActions();
                _feedBack?.establishActions();
                _autoOff?.establishActions();
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "toggle").onExecuted += (a, v) =>
                {
                    onConsole?.Invoke($"{CPLLCSDKDeviceRelay.Device}[{_device.Name}]  toggle {_device.hasClick}");
                    // hasClick is read at each execution, so the registered toggle does nothing
                    // while hasClick is false.
                    if (!_device.hasClick) return;
                    _relay.handleToggle();
                };
            }
            else if (_device.forceFeedback)
            {
                _feedBack?.establishActions();
            }
        }

        /// <summary>
        /// Same split as establishActions but keyed on hasEvents, with no forceFeedback case.
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] establishEvents");
            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents();
            if(_device.hasEvents)
            {
                _relay?.establishEvents();
                _feedBack?.establishEvents();
                _autoOff?.establishEvents();
            }
        }

        /// <summary>
        /// Reads the auto-close setting from the prompts into the device and keeps the saved
        /// auto-close value in _autoClose.
        /// </summary>
        public bool handleHasAuto()
        {
            _device.hasAuto = _owner.nd.getBool("uiAutoEnabled");
            _autoClose = _owner.nd.getLong("savedAutoClose");
            return _device.hasAuto;
        }

        /// <summary>
        /// Example: uiFeedback false with forceFeedback true still yields true, and both relay and
        /// auto-close receive that value.
        /// </summary>
        public bool handleUseFeedbackOnly()
        {
            _device.useOnlyFeedback = _owner.nd.getBool("uiFeedback") || _device.forceFeedback;
            _relay?.setFeedback(_device.useOnlyFeedback);
            _autoOff?.setFeedback(_device.useOnlyFeedback);
            return _device.useOnlyFeedback;
        }

        /// <summary>
        /// Does nothing unless promptFields is set. Otherwise it copies the prompt strings for the
        /// title and both buttons into the device and into the same button instances the extensions
        /// were given.
        /// </summary>
        public void handleFields()
        {
            onConsole?.Invoke($"{CPLLCSDKDeviceRelay.Device}[{_device.Name}] handleFields  {_device.promptFields}");
            if (!_device.promptFields) return;
            _device.coverType = _owner.nd.getString("uiControlsTitle");
            _device.iconClose = _owner.nd.getString("uiCloseIcon");
            _device.uiClose = _owner.nd.getString("uiCloseText");
            _device.uiCloseFeedback = _owner.nd.getString("uiCloseFeedback");
            _onB.icon = _device.iconClose;
            _onB.uiText = _device.uiClose;
            _onB.uiFeedback = _device.uiCloseFeedback;
            _device.iconOpen = _owner.nd.getString("uiOpenIcon");
            _device.uiOpen = _owner.nd.getString("uiOpenText");
            _device.uiOpenFeedback = _owner.nd.getString("uiOpenFeedback");
            _offB.icon = _device.iconOpen;
            _offB.uiText = _device.uiOpen;
            _offB.uiFeedback = _device.uiOpenFeedback;
            // Clearing the flag makes the next updateUI reinitialize the tile, including the new
            // title.
            _owner.isInitialized = false;
        }

        /// <summary>Takes the device's open/close icons and texts again into the tile's buttons (they are copied once when built).</summary>
        public void refreshButtons()
        {
            // Fresh buttons are built from the device, but only their fields are copied into _onB
            // and _offB. The extensions hold those instances, so reassigning the fields would not
            // reach them.
            foreach (var (b, d) in new[] { (_onB, CPLLCSDKUIX.closeButton(_device)), (_offB, CPLLCSDKUIX.openButton(_device)) })
            {
                b.icon = d.icon; b.text = d.text; b.uiText = d.uiText; b.uiFeedback = d.uiFeedback;
            }
            _owner.isInitialized = false;
        }

        /// <summary>
        /// Only logs; no initialization work happens here.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] handleInitialization");
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceRelay[" + _device.Name + "] handleInitialization", e);
            }
        }

        /// <summary>
        /// Receives the enable/disable extension's state, or true from Link when that extension is
        /// absent.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] enableDisableUI");
            // Feedback is ignored while the tile is disabled, so an enabled paired device's tile takes the state the device reports now.
            if (state && _device.isDevice && _relay != null && _relay.Value != _device.isOn) _relay.setRelay(_device.isOn, true);
            // Enabled shows the full UI, no secondary icon and the relay's feedback text. Disabled
            // shows an empty page, a yellow secondary icon and ^Disabled. Both status properties
            // get the same text.
            string ui = state ? enableUI() : disableUI();
            string sIcon = state ? "" : "icRemoteButtonYellow";
            string text = state ? _relay.getFB() : "^Disabled";
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["extension:uiDefinition"].Value = ui;
                _owner.Properties["secIcon"].Value = sIcon;
                _owner.Properties["mainStatus"].Value = text;
                _owner.Properties["pinCode"].Value = text;
            }
        }

        /// <summary>
        /// Joins header, pin-code UI, a control group with relay and auto-close, and footer. An
        /// extension left null drops out, because ?. yields null and string concatenation treats
        /// null as empty.
        /// </summary>
        private string enableUI()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] enableUI");

            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                   CPLLCSDKUIX.uiPageBegin("MainPage") +
                   _pinCode?.createUI() +
                   CPLLCSDKUIX.uiControlGroupBegin("controls", 12) +
                   _relay?.createUI(15) +
                   _autoOff?.createUI(12) +
                   CPLLCSDKUIX.uiControlGroupEnd(12) +
                   CPLLCSDKUIX.uiPageEnd() +
                   CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Only a header and an empty page, so no controls are shown while disabled.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] disableUI");

            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
                   CPLLCSDKUIX.uiPageBegin("MainPage") +
                   CPLLCSDKUIX.uiPageEnd() +
                   CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// isInitialized is set only after the title and every existing extension have been
        /// initialized inside the batch.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] handleUIInitialize {_device.iconClose}:{_device.uiClose}");
            onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] handleUIInitialize {_device.iconOpen}:{_device.uiOpen}");
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["mainTitle"].Value = _device.coverType;
                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _relay?.initializeUI();
                _autoOff?.initializeUI();
            }
            _owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{CPLLCSDKDeviceRelay.Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");
                // No refresh while the owner has an error, is initializing or is unlicensed; a
                // disabled tile still refreshes.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) return;
                // Whenever isInitialized is false, for example after handleFields or
                // refreshButtons, the full initialization runs first.
                if (!_owner.isInitialized) updateUIInitialize();
                onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}] onUpdate {_device.uiCloseFeedback}:{_device.uiOpenFeedback}");
                // A paired device's own report (isOn) reaches the relay as feedback.
                if (_device.isDevice && _relay != null && _relay.Value != _device.isOn) _relay.setRelay(_device.isOn, true);
                // Pin code and relay are refreshed in full; auto-close gets hasAuto and whether
                // the relay is off, as in the relay's onStateChanged handler.
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    _pinCode?.updateUI(true, true);
                    _relay?.updateUI(true, true);
                    _autoOff?.updateUI(_device.hasAuto, !_relay.Value);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceRelay[" + _device.Name + "] onUpdate", e);
            }
        }
    }
}
