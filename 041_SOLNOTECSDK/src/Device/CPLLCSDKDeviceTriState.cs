/*
 * Presents a tri-state device (close, open and stop) as a driver tile, built from up to five UI
 * blocks that all share the owner: enable/disable (optional), pin code, tri-state buttons,
 * feedback and auto-close. The constructor creates the blocks from the device's settings. The
 * establish* methods register each block's attributes, properties, actions and events on the
 * owner. Link wires the blocks' events together, so presses, feedback and timers update owner
 * properties and each other. updateUI first makes the tile follow a paired device's reported
 * state, then pushes the current state to every block. Link only adds handlers, so calling it
 * twice would attach each one twice.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Device;
using System.Runtime.ExceptionServices;

using System;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device
{
    public partial class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Settings object whose flags (isTesting, isDevice, useOnlyFeedback, hasAuto, hasStop and
        /// others) decide which blocks react and how. The handle* methods write configuration
        /// values back into it.
        /// </summary>
        internal SOLNOTECTriStateDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }

        /// <summary>
        /// Stays null unless the device has enable/disable, so every use of it goes through a null
        /// check or ?.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
        private CPLLCSDKExtensionUITriState _triState { get; set; }
        private CPLLCSDKExtensionUIFeedback _feedBack { get; set; }
        private CPLLCSDKExtensionUIAutoClose _autoOff { get; set; }

        #region ICPLLCDevice
        /// <summary>
        /// Prefix used in every console and exception message, followed by the device name in
        /// brackets.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceTriState";
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Called inside establishAttributes after the blocks' own attributes and before
        /// endExtension, so the caller can add extra configuration items to the same step.
        /// </summary>
        public Action addAttributes;

        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
        {
            try
            {
                _device = device;
                _owner = owner;

                // The button definitions are shared between blocks: the tri-state block gets all
                // three, while the feedback and auto-close blocks get only close and open.
                CPLLCSDKUIXButton closeButton = CPLLCSDKUIX.closeButton(_device);
                CPLLCSDKUIXButton openButton = CPLLCSDKUIX.openButton(_device);
                CPLLCSDKUIXButton stopButton = CPLLCSDKUIX.stopButton(_device);

                if (_device.hasEnableDisable)
                {
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                }

                // Every block is constructed with the owner and the device's cover type, so all of
                // them add their properties and actions to the same owner.
                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, _device.coverType, 10);
                _triState = new CPLLCSDKExtensionUITriState(_owner, _device.coverType, closeButton, openButton, stopButton, 20);
                _feedBack = new CPLLCSDKExtensionUIFeedback(_owner, _device.coverType, closeButton, openButton, 30);
                _autoOff = new CPLLCSDKExtensionUIAutoClose(_owner, _device.coverType, closeButton, openButton, 40, false);
                createPosition();
            }
            catch (Exception e)
            {

                onException?.Invoke(Device + "[" + _device.Name + "]  Constructor", e);
            }
        }

        

        /// <summary>
        /// Reads back the configured values of the enable/disable, pin, tri-state and auto-close
        /// blocks; the feedback block has no attribute step here.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "]  Retrieve Attributes");

            _enabled?.retrieveAttributes();
            _pinCode?.retrieveAttributes();
            _triState?.retrieveAttributes();
            _autoOff?.retrieveAttributes();
        }

        /// <summary>
        /// Disposes only the blocks that exist; a block that was never created is skipped by ?.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "]  Dispose");
            _enabled?.Dispose();
            _pinCode?.Dispose();
            _triState?.Dispose();
            _feedBack?.Dispose();
            _autoOff?.Dispose();
        }
        
        /// <summary>
        /// Set true by a tri-state or stop press and false by the auto-close button. While it is
        /// true, neither stopping while opening nor an open feedback report starts the auto-close
        /// timer.
        /// </summary>
        private bool _lastPressed { get; set; }
        public void Link()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "]  Link " + _device.isTesting);
                // enableDisable
                if (_enabled != null)
                {
                    // Console output is forwarded only in testing mode, while exceptions are
                    // always forwarded.
                    if (_device.isTesting)
                    {
                        _enabled.onConsole += onConsole;
                    }
                    _enabled.onException += onException;
                    _enabled.onStateChanged += (b) =>
                    {
                        onConsole?.Invoke(Device + "[" + _device.Name + "]  enableDisable onStateChanged " + b);
                        enableDisableUI(b);
                    };
                }
                else
                {
                    // Without an enable/disable block the tile is built enabled straight away, and
                    // the tile also takes the paired device's current state.
                    enableDisableUI(true);
                }

                // pinCode
                if (_device.isTesting)
                {
                    _pinCode.onConsole += onConsole;
                }
                _pinCode.onException += onException;
                // The pin block is linked before its lock handlers are attached below.
                _pinCode.Link(_device.isTesting);


                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  onPinLocked");
                    // hasPin mirrors the pin block's state, so the next enableUI header is built
                    // with the current pin flag.
                    _device.hasPin = _pinCode.hasPinCode;
                    _triState?.resetUi();
                };
                // On unlock, the pinCode property is set to the tri-state block's current feedback
                // text before the buttons are reset.
                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  onPinUnLocked");

                    ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _triState.getFB();
                    _device.hasPin = _pinCode.hasPinCode;
                    _triState?.resetUi();
                };


                // TriState
                if (_device.isTesting)
                {
                    _triState.onConsole += onConsole;
                }
                _triState.onException += onException;
                _triState.Link(_device.isTesting);
                // A press moves the device behind the tile too (a paired device's: isDevice): the state the press
                // leaves, closed (Value) or open, and stop.
                var pressed = false;
                // Local flag captured by the handlers below: a press raises it and the next state
                // change consumes it.
                _triState.onButtonPressed += () => pressed = true;
                _triState.onStateChanged += (i, s) =>
                {
                    // The device is driven only for a state change that follows a press, never
                    // while followDevice applies a reported state, and only for a paired device.
                    // Example: a press sets pressed, then the change arrives with Value true, so
                    // pressed is cleared and setClose is sent.
                    if (!pressed || _following || !_device.isDevice) return;
                    pressed = false;
                    if (_triState.Value) _device.setClose(); else _device.setOpen();
                };
                _triState.onStopButtonPressed += () =>
                {
                    // Clears the pending press so that a later change which did not come from a
                    // press sends nothing to the device.
                    pressed = false;
                    if (_device.isDevice) _device.setStop();
                };

                _triState.onButtonPressed += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState onButtonPressed");
                    _pinCode?.timerExtend();
                    _lastPressed = true;
                };
                _triState.onStateChanged += (i, s) =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState onStateChanged " + i + ":"+ s + ":" + _triState.Value + ":" + _autoOff.isRunning);
                    // While the auto-close countdown runs and the state is open, this handler
                    // returns before touching any property.
                    if(_autoOff.isRunning && !_triState.Value)
                    {
                        return;
                    }
                    // Reaching the closed state cancels any pending auto-close countdown.
                    if(_triState.Value)
                    {
                        _autoOff?.cancelTimer();
                    }
                    // Groups the property writes below into one batched update that ends when the
                    // using block is disposed.
                    using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate())
                    {
                        ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = i;

                        // Status and pinCode keep their values while the countdown runs; only the
                        // icon changes.
                        if(!_autoOff.isRunning)
                        {
                            ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = s;
                            ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = s;
                        }

                        _triState?.updateUI(true, true);

                        onConsole?.Invoke("************* " + _triState.isMoving + "  " + _triState.Value + " ***********************");
                        // The auto-close control is given hasAuto, plus a flag that is true only
                        // when the state is closed and not moving.
                        _autoOff?.updateUI(_device.hasAuto, _triState.Value && !_triState.isMoving);
                    }
                };
                // A stop press counts as a user action, so it also cancels the countdown and stops
                // a later stop-while-opening from restarting it.
                _triState.onStopButtonPressed += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState onTransitionStarted");
                    _lastPressed = true;
                    _autoOff?.cancelTimer();
                };
                _triState.onTransitionStarted += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState onTransitionStarted");
                };
                _triState.onTransitionStoppedOpening += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState onTransitionStoppedOpening");
                    // Example: the auto-close button sets _lastPressed to false and opens, so when
                    // opening stops the timer starts. An open reached through a tri-state press
                    // leaves _lastPressed true, and no timer starts.
                    if(!_lastPressed)
                    {
                        _autoOff?.startTimer();
                    }
                };
                _triState.onTransitionStoppedClosing += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState onTransitionStoppedClosing");
                };


                // feedback
                if (_device.isTesting)
                {
                    _feedBack.onConsole += onConsole;
                }
                _feedBack.onException += onException;

                _feedBack.onFeedbackReceived += (s) =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  TriState Feedback " + s);
                    // Incoming feedback sets the tri-state value directly; false is the open side,
                    // as the handler above sends setOpen when Value is false.
                    _triState.setState(s, true);

                    // In feedback-only mode, an open report starts the countdown unless the last
                    // action was a tri-state or stop press.
                    if(_device.useOnlyFeedback && !s && !_lastPressed)
                    {
                        _autoOff?.startTimer();
                    }
                };

                // autoClose
                if (_device.isTesting)
                {
                    _autoOff.onConsole += onConsole;
                }
                _autoOff.onException += onException;
                _autoOff.Link(_device.isTesting);

                _autoOff.onButtonPressed += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  autoClose onButtonPressed");
                    _pinCode?.timerExtend();
                    _lastPressed = false;
                    // Clears _lastPressed before opening, so the stop-while-opening and feedback
                    // handlers are allowed to start the countdown.
                    _triState?.setState(false);
                };
                _autoOff.onTimerStarted += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  autoClose onTimerStarted");
                };
                _autoOff.onTimerExpiration += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  autoClose onTimerExpiration");

                    // When the countdown expires the tile is set closed. That state change cancels
                    // the timer and, for a paired device, sends nothing, because no press is
                    // pending.
                    _triState?.setState(true);
                };
                _autoOff.onValueChanged += () =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  autoClose onValueChanged");
                    _pinCode?.timerExtend();
                };
                linkPosition();
            }
            catch (Exception e)
            {

                onException?.Invoke(Device + "[" + _device.Name + "]  Link", e);
            }
        }

        /// <summary>
        /// The online indicator mirrors the license state.
        /// </summary>
        public void licenseStateChanged(Boolean state)
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] licenseStateChanged " + state);
            ((SOLNOTECProperty<Boolean>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }

        #endregion ICPLLCDevice

        #region ICPLLCDeviceExtension
        /// <summary>
        /// The order of calls matters: begin the extension, add the step and standard prompts, then
        /// each block's items, then the caller's extras, and finally endExtension with the apply
        /// callback.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "] establishAttributes " + _owner.isTesting);
                _owner.beginExtension();
                _owner.nd.addStep("SOLNOTEC");
                _owner.standardPromptsExtension();

                // The enable/disable block registers under the key "enabled"; the pin block is
                // given an empty key.
                _enabled?.establishAttributes("enabled");
                _pinCode?.establishAttributes("");
                _triState?.establishAttributes();
                _autoOff?.establishAttributes();

                addAttributes?.Invoke();

                _owner.endExtension(func);
            }
            catch (Exception e)
            {

                onException?.Invoke(Device + "[" + _device.Name + "] establishAttributes", e);
            }
        }

        /// <summary>
        /// The owner's main properties are created first; the online indicator starts as true until
        /// licenseStateChanged changes it.
        /// </summary>
        public void establishProperties()
        {
            try
            {

                _owner.Base.establishPropertiesMain();

                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<Boolean>(_owner.Entity,"onlineIndicator:isOnline", null,null,null,null,false,true,false) { Value=true};

                _enabled?.establishProperties();
                _pinCode?.establishProperties();
                _triState?.establishProperties();
                _feedBack?.establishProperties();
                _autoOff?.establishProperties(600);
                establishPropertiesPosition();
            }
            catch (Exception e)
            {

                onException?.Invoke(Device + "[" + _device.Name + "] establishProperties", e);
            }
        }

        /// <summary>
        /// Holds the savedAutoClose value that handleHasAuto reads.
        /// </summary>
        private long _autoClose { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        public void establishActions()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] establishActions");

            _owner.beginActions("");

            _enabled?.establishActions("Extension");
            _pinCode?.establishActions();
            _triState?.establishActions();
            _feedBack?.establishActions();
            _autoOff?.establishActions();
            establishActionsPosition();

            // A toggle action is registered after the blocks' actions and passes straight to the
            // tri-state block's own toggle handling.
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "toggle").onExecuted += (id, p) =>
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "]  toggle " + _device.hasClick + " " + _triState.isMoving);
                _triState.handleToggle();
            };
        }

        public void establishEvents()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] establishEvents");

            _owner.beginEvents("");

            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents(true);
            _triState?.establishEvents();
            _feedBack?.establishEvents();
            _autoOff?.establishEvents();
        }

        /// <summary>
        /// Each handle* method reads a configuration value from the owner's nd store, stores it on
        /// the device, passes it to the relevant blocks and returns the result.
        /// </summary>
        public Boolean handleHasAuto()
        {
            _device.hasAuto = _owner.nd.getBool("uiAutoEnabled");
            _autoClose = _owner.nd.getLong("savedAutoClose");
            return(_device.hasAuto);    
        }

        public Boolean handleHasStop()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] handleHasStop");
            // forceStop turns stop on even when the configuration leaves it off.
            _device.hasStop = _owner.nd.getBool("uiStopEnabled") || _device.forceStop;
            _triState?.hasStop(_device.hasStop);
            return(_device.hasStop);
        }

        public void handleTransitionTimes()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] handleTransistionTimes &&&&&&&&&&&&&&&&&&&&&&&&&");
            _device.closeTime = _owner.nd.getLong("uiTimeClosing");
            _device.openTime = _owner.nd.getLong("uiTimeOpening");
            // The times are read closing first, but they are passed to the block opening first.
            _triState?.setTransitionTimes(_device.openTime, _device.closeTime);
        }
        public Boolean handleUseFeedbackOnly()
        {
            // forceFeedback forces feedback-only mode, and the tri-state and auto-close blocks are
            // both told the result.
            _device.useOnlyFeedback = _owner.nd.getBool("uiFeedback") || _device.forceFeedback;
            _triState?.setFeedback(_device.useOnlyFeedback);
            _autoOff?.setFeedback(_device.useOnlyFeedback);
            return (_device.useOnlyFeedback);
        }

        public void handleFields()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] handleFields  " + _device.promptFields);
            // Custom titles and icons are read only when the device prompts for them. Clearing
            // isInitialized makes the next updateUI run updateUIInitialize again, so the new cover
            // type reaches the title.
            if(!_device.promptFields)
            {
                return;
            }

            _device.coverType = _owner.nd.getString("uiControlsTitle");
            _device.iconClose = _owner.nd.getString("uiCloseIcon");
            _device.uiClose = _owner.nd.getString("uiCloseText");
            _device.uiCloseFeedback = _owner.nd.getString("uiCloseFeedback");
            _device.iconOpen = _owner.nd.getString("uiOpenIcon");
            _device.uiOpen = _owner.nd.getString("uiOpenText");
            _device.uiOpenFeedback = _owner.nd.getString("uiOpenFeedback");
            _owner.isInitialized = false;
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "] handleInitialization");
            }
            catch (Exception e)
            {

                onException?.Invoke(Device + "[" + _device.Name + "] handleInitialization", e);
            }
        }
        /// <summary>
        /// Builds either the full page or an empty page, and sets the status and pinCode properties
        /// in the same batched update.
        /// </summary>
        public void enableDisableUI(Boolean state)
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] enableDisableUI");
            // Feedback is ignored while the tile is disabled, so an enabled paired device's tile takes the state the device reports now.
            if (state) followDevice();
            // When disabled, the tile shows a yellow secondary icon and the status "^Disabled";
            // when enabled, it shows the tri-state feedback text and a blank secondary icon.
            string ui = state ? enableUI() : disableUI();
            string status = state ? "" : "icRemoteButtonYellow";
            string mode = state ? _triState.getFB() : "^Disabled";

            using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["extension:uiDefinition"]).Value = ui;
                ((SOLNOTECProperty<string>)_owner.Properties["secIcon"]).Value = status;
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = mode;
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = mode;
            }
        }

        /// <summary>
        /// The order of concatenation is the order of the layout: header, page, pin, then a control
        /// group holding the tri-state, position and auto-close parts. A missing block adds null,
        /// which C# concatenation treats as an empty string.
        /// </summary>
        private string enableUI()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] enableUI");
            return (CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                _pinCode?.createUI() +
                CPLLCSDKUIX.uiControlGroupBegin("controls", 12) +
                _triState?.createUi(15) +
                createUIPosition() +
                _autoOff?.createUI(12, false) +
                CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter());
        }
        /// <summary>
        /// The disabled page keeps only the header's home and room flags and an empty main page.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] disableUI");
            return (CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter());
        }
        /// <summary>
        /// A paired device's reported state reaches the tile as feedback: a lock's isOn (locked) is the closed side, any
        /// other's isOn the open side (as update() reads a shade's). It takes turns with a press (the tri-state block's
        /// lock, which its manageState holds), and the report's own state change sends the device nothing: a press
        /// meanwhile still sends the state it set.
        /// </summary>
        private bool _following { get; set; }
        /// <summary>
        /// Example: a non-lock device reports isOn true, so closed is false; if the tile's Value is
        /// true, setState(false, true) runs while _following is set.
        /// </summary>
        private void followDevice()
        {
            bool closed = _device is SOLNOTECLockDevice ? _device.isOn : !_device.isOn;
            if (!_device.isDevice || _triState == null) return;
            // Locks on the tri-state block itself, so this update and a press take turns on the
            // same object.
            lock (_triState)
            {
                _following = true;
                if (_triState.Value != closed) _triState.setState(closed, true);
                _following = false;
            }
        }
        /// <summary>
        /// Sets the title from the cover type and initializes each block inside one batch, then
        /// marks the owner initialized so updateUI does not repeat this step.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] handleUIInitialize " + _device.iconClose + ":" + _device.uiClose);
            onConsole?.Invoke(Device + "[" + _device.Name + "] handleUIInitialize " + _device.iconOpen + ":" + _device.uiOpen);
            using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.coverType;

                _triState?.initializeUI();
                _pinCode?.initializeUI();
                _autoOff?.initializeUI();
                initializeUIPosition();
            }
            _owner.isInitialized = true;
        }
        /// <summary>
        /// Does nothing while the base has an error, while the owner is initializing or while it is
        /// unlicensed. Otherwise it initializes once if needed, follows the paired device, and then
        /// refreshes every block in one batch.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "] onUpdate HE:"+_owner.Base._hasError + " INZG:" + _owner.initializing + "  L:" + _owner.isLicensed + "  E:" + _owner.isEnabled + "  O:" + _device.isOn);
                
                if (_owner.Base._hasError  || _owner.initializing || !_owner.isLicensed)
                {
                    return;
                }
                if (!_owner.isInitialized)
                {
                    updateUIInitialize();
                }
                followDevice();

                onConsole?.Invoke(Device + "[" + _device.Name + "] onUpdate " + _device.uiCloseFeedback + ":" + _device.uiOpenFeedback);
                using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate())
                {
                    _pinCode?.updateUI(true, true);
                    _triState?.updateUI(true, true);
                    // Here the auto-close control is shown from Value alone, whereas the
                    // state-change handler also requires that the tile is not moving.
                    _autoOff?.updateUI(_device.hasAuto, _triState.Value);
                    // Button highlighting is reset last, after the blocks have been updated.
                    _triState?.resetUi();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + _device.Name + "] onUpdate", e);
            }
        }

        #endregion ICPLLCDeviceExtension
    }

}
