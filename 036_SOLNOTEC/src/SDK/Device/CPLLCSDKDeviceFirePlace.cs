/*
 * Builds and drives the control page for a fireplace by composing reusable UI widgets. It always
 * creates a main on/off toggle, a pin code lock and a screen, and optionally an enable/disable
 * switch. Depending on the device's feature flags it adds flame and fan sliders, a fan relay, and
 * a slider or switch for each of three lights. The constructor only creates the widgets; Link then
 * wires each widget's events so user changes call the matching command on the device, and seeds
 * every widget from the device's current state. The establish methods register each widget's
 * attributes, properties, actions and events with the owner in turn. Device state comes back
 * through update, which pushes readings into the widgets and calls updateUI, while enableDisableUI
 * swaps the whole UI definition between the full control page and an empty disabled page.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    public partial class CPLLCSDKDeviceFirePlace : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Prefix for every console and exception message, followed by the device name in brackets.
        /// </summary>
        const string Device = "CPLLCSDKDeviceFirePlace";
        /// <summary>
        /// Widget titles; the same constant is passed at construction and again to initializeUI, so
        /// the label is identical in both places.
        /// </summary>
        private const string cFlameHeight = "Flame Height";
        private const string cFanSpeed = "Fan Speed";
        private const string cFan = "Fan";
        private const string cLight = "Light";
        private const string cPercent = "Percent";
        private const string cLightUp = "Light Up";
        private const string cLightDown = "Light Down";
        /// <summary>
        /// Logging hooks set by the owner. Link copies their current value into each widget with
        /// +=, so they must be assigned before Link; a later reassignment still reaches the lambdas
        /// in this class, which read the field at call time, but not the widgets.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Invoked inside establishAttributes after every widget has added its attributes and
        /// before the owner closes the extension, so the caller can append its own attributes.
        /// </summary>
        public Action addAttributes;
        /// <summary>
        /// The screen, pin code and main toggle are always created; every other widget stays null
        /// unless the matching feature flag on the device is set, which is why nearly all calls on
        /// them use ?.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
        private CPLLCSDKExtensionUIScreen _screen { get; set; }
        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
        private CPLLCSDKExtensionUIToggle _toggle { get; set; }
        private CPLLCSDKExtensionUISlider<long> _flameHeight { get; set; }
        private CPLLCSDKExtensionUIRelay _fanToggle { get; set; }
        private CPLLCSDKExtensionUISlider<long> _fanSlider { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLight { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLight { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLightUp { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLightUp { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLightDown { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLightDown { get; set; }
        private SOLNOTECFirePlaceDevice _device { get; set; }
        private ICPLLCOwner _owner { get; set; }




        /// <summary>
        /// Creates widgets only; no handler is attached and no device state is read until Link.
        /// Each light gets either a level slider or an on/off switch depending on its level flag,
        /// never both.
        /// </summary>
        public CPLLCSDKDeviceFirePlace(ICPLLCOwner owner, SOLNOTECFirePlaceDevice device)
        {
            try
            {

                _device = device;
                _owner = owner;
                
                // Without an enable/disable widget, Link treats the device as permanently enabled.
                if (_device.hasEnableDisable)
                {
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                }

                _screen = new CPLLCSDKExtensionUIScreen(_owner, _device, 10);

                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, "Pin", 20);

                _toggle = new CPLLCSDKExtensionUIToggle(_owner, _device, CPLLCSDKUIX.closeButton(_device), CPLLCSDKUIX.openButton(_device), 30, false);

                if (_device.hasSetFlame)
                {
                    _flameHeight = new CPLLCSDKExtensionUISlider<long>(_owner, cFlameHeight, "", 35);
                }
                // Runs whether or not hasSetFlame is set.
                createFlameSteps();

                if (_device.hasFan)
                {
                    // The fan buttons start from the same templates as the main toggle and are
                    // then relabelled; fanOn is built from the close template and fanOff from the
                    // open one.
                    var fanOn = CPLLCSDKUIX.closeButton(_device);
                    fanOn.icon = "icFanOn";
                    fanOn.text = "Fan On";
                    fanOn.uiText = "Fan On";
                    fanOn.active = true;
                    fanOn.hasAction = true;

                    var fanOff = CPLLCSDKUIX.openButton(_device);
                    fanOff.icon = "icFanOff";
                    fanOff.text = "Fan Off";
                    fanOff.active = true;
                    fanOff.hasAction = true;
                    fanOff.uiText = "Fan Off";

                    // A relay descriptor is built locally so the fan can reuse the relay widget;
                    // its coverType and uiTitle both read Fan.
                    SOLNOTECRelayDevice relay = new SOLNOTECRelayDevice() { coverType = cFan,uiTitle = cFan, hasActions = true, promptFields = false };
                    _fanToggle = new CPLLCSDKExtensionUIRelay(_owner, relay, fanOn, fanOff, 40, false, false);
                    // The speed slider exists only when the fan itself does, so hasSetFan on its
                    // own creates nothing.
                    if (_device.hasSetFan)
                    {
                        _fanSlider = new CPLLCSDKExtensionUISlider<long>(_owner, cFanSpeed, "", 45);
                    }
                }

                if (_device.hasLight)
                {
                    if(_device.hasLightLevel)
                    {
                        _toggleLight = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, cLight, cPercent, 70);
                    }
                    else
                    {
                        _switchLight = new CPLLCSDKExtensionUIToggleSwitch(_owner, cLight, "On", "Off", 75);
                    }
                }

                if (_device.hasUpLight)
                {
                    if (_device.hasUpLightLevel)
                    {
                        _toggleLightUp = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, cLightUp, cPercent, 80);
                    }
                    else
                    {
                        _switchLightUp = new CPLLCSDKExtensionUIToggleSwitch(_owner, cLightUp, "On", "Off", 85);
                    }
                }

                if (_device.hasDownLight)
                {
                    if (_device.hasDownLightLevel)
                    {
                        _toggleLightDown = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, cLightDown, cPercent, 90);
                    }
                    else
                    {
                        _switchLightDown = new CPLLCSDKExtensionUIToggleSwitch(_owner, cLightDown, "On", "Off", 95);
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}]  Constructor", ex);
            }
        }
        /// <summary>
        /// Every widget is released through ?., so widgets that were never created for this device
        /// are skipped.
        /// </summary>
        public void Dispose()
        {
            _enabled?.Dispose();
            _screen?.Dispose();
            _pinCode?.Dispose();
            _toggle?.Dispose();
            _fanToggle?.Dispose();
            _fanSlider?.Dispose();
            _toggleLight?.Dispose();
            _switchLight?.Dispose();
            _toggleLightUp?.Dispose();
            _switchLightUp?.Dispose();
            _toggleLightDown?.Dispose();
            _switchLightDown?.Dispose();
        }
        /// <summary>
        /// Must run after the constructor and after onConsole and onException are assigned. It
        /// attaches handlers before pushing the device's current values with setValue, so they are
        /// in place for any change raised while seeding. It ends by initializing and refreshing the
        /// UI.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  Link");

                // Only the console hookup depends on isTesting; the exception hookup and the state
                // handler inside the braces are always attached. Each reported state rebuilds the
                // whole UI definition through enableDisableUI.
                if (_enabled != null)
                { if(_device.isTesting) _enabled.onConsole += onConsole; _enabled.onException += onException; _enabled.onStateChanged += (s) => { onConsole?.Invoke($"{Device}[{_device.Name}] enableDisable  onStateChanged {s}"); enableDisableUI(s); }; }
                else enableDisableUI(true);

                
                // The if covers only the first statement; onException is subscribed in every case.
                // The pin code and toggle lines below follow the same pattern.
                if (_device.isTesting) _screen.onConsole += onConsole; _screen.onException += onException;
                
                if (_device.isTesting) _pinCode.onConsole += onConsole; _pinCode.onException += onException;
                // The pin code widget is linked before its lock and unlock handlers are added.
                _pinCode.Link(_device.isTesting);

                // On lock, hasPin is refreshed from the widget. A device with neither close nor
                // open commands has its toggle forced on, and resetUi is then called on the
                // toggle.
                _pinCode.onPinLocked += () => {

                   onConsole?.Invoke($"{Device}[{_device.Name}]  onPinLocked");

                    _device.hasPin = _pinCode.hasPinCode;
                    if (!_device.hasClose && !_device.hasOpen) _toggle.Value = true;
                    _toggle?.resetUi();
                };
                
                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  onPinUnLocked");

                    // On unlock the pinCode property is overwritten with the toggle's label before
                    // hasPin is refreshed. For devices without close or open commands the toggle
                    // is forced off.
                    _owner.Properties["pinCode"].Value = _toggle.getLabel();
                    _device.hasPin = _pinCode.hasPinCode;
                    if(!_device.hasClose && !_device.hasOpen) _toggle.Value = false;          
                    _toggle.resetUi();
                };

                if (_device.isTesting) _toggle.onConsole += onConsole; _toggle.onException += onException;
                // Any press on the main toggle extends the pin code timer.
                _toggle.onButtonPressed += () =>  { _pinCode?.timerExtend(); };
                // Mirrors the new icon and status text into the owner's properties in one batch.
                // Only when isDevice is set does it turn the fireplace on or off to match the
                // toggle value; otherwise just the UI changes.
                _toggle.onStateChanged += (i, s) =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  toggle onStateChanged {_device.isDevice} {_toggle.Value}");

                   using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                   {
                        _owner.Properties["mainIcon"].Value = i;
                        _owner.Properties["mainStatus"].Value = s;
                        _owner.Properties["pinCode"].Value = s;
                    }
                    if (_device.isDevice)
                    {
                        if (_toggle.Value) _device.setFirePlaceOn();
                        else _device.setFirePlaceOff();
                    }
                };
                // Linked after its handlers are attached, then seeded with isOn.
                _toggle.Link(_device.isTesting);
                _toggle.setValue(_device.isOn);

                if (_device.hasSetFlame)
                {
                    // The flame, fan and light widgets take their testing flag from the owner, not
                    // from the device as the widgets above do.
                    if (_owner.isTesting)
                    {
                        _flameHeight.onConsole += onConsole;
                    }
                    _flameHeight.onException += onException;
                    // Each slider value goes straight to setFirePlaceFlame; the slider starts at
                    // the device's currentFlame.
                    _flameHeight.onSliderChanged += (s) =>
                    {
                        onConsole?.Invoke($"{Device}[{_device.Name}]  flameHeight onSliderChanged:[{s}] {_device.isDevice}");
                        _device.setFirePlaceFlame(s);
                    };
                    _flameHeight.setValue(_device.currentFlame);
                }
                // Called whatever the value of hasSetFlame, like createFlameSteps in the
                // constructor.
                linkFlameSteps();




                if (_device.hasFan)
                {
                    if (_owner.isTesting)
                    {
                        _fanToggle.onConsole += onConsole;
                    }
                    _fanToggle.onException += onException;
                    // The relay reports on or off; with isDevice set, the fan is switched to match
                    // _fanToggle.Value.
                    _fanToggle.onStateChanged += (i, s) =>
                    {
                        onConsole?.Invoke($"{Device}[{_device.Name}]  fanSpeed onStateChanged:[{_fanToggle.Value}] {_device.isDevice}");
                        if ( _device.isDevice)
                        {
                            if (_fanToggle.Value) _device.setFanOn();
                            else _device.setFanOff();
                        }
                    };
                    _fanToggle.Link(_owner.isTesting);
                    _fanToggle.setValue(_device.fanIsOn);


                    if (_device.hasSetFan)
                    {
                        if (_owner.isTesting)
                        {
                            _fanSlider.onConsole += onConsole;
                        }
                        _fanSlider.onException += onException;
                        // Speed changes reach the device only when isDevice is set.
                        _fanSlider.onSliderChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  fanSpeed onSliderChanged:[{s}] {_device.isDevice}");
                            if ( _device.isDevice) _device.setFanSpeed(s);
                        };
                        _fanSlider.setValue(_device.currentFanSpeed);

                    }
                }


                if (_device.hasLight)
                {

                    if (_device.hasLightLevel)
                    {

                        if (_owner.isTesting)
                        {
                            _toggleLight.onConsole += onConsole;
                        }
                        _toggleLight.onException += onException;
                        // A level of zero switches the light off and any other level switches it
                        // on, and the level is sent in both cases. For example, 40 calls
                        // setLightOn then setLightLevel(40), while 0 calls setLightOff then
                        // setLightLevel(0).
                        _toggleLight.onSliderChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  toggleLight onSliderChanged:[{s}]");

                            if (_device.isDevice)
                            {

                                if (s != 0) _device.setLightOn();
                                else _device.setLightOff();

                                _device.setLightLevel(s);
                            }
                        };

                        // The slider is seeded here only when the light is on, and then at 100;
                        // when the light is off, setValue is not called. The actual
                        // lightBrightness is pushed later by update.
                        if (_device.lightIsOn) _toggleLight.setValue(100);
                    }
                    else
                    {
                        if (_owner.isTesting)
                        {
                            _switchLight.onConsole += onConsole;
                        }
                        _switchLight.onException += onException;
                        // Switch-only light: true turns it on and false turns it off, and no level
                        // is sent.
                        _switchLight.onStateChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  switchLight onStateChanged:[{s}]");
                            if (_device.isDevice)
                            {
                                if (s) _device.setLightOn();
                                else _device.setLightOff();
                            }
                        };

                        _switchLight.setValue(_device.lightIsOn);
                    }

                    
                }

                if (_device.hasUpLight)
                {

                    if (_device.hasUpLightLevel)
                    {

                        if (_owner.isTesting)
                        {
                            _toggleLightUp.onConsole += onConsole;
                        }
                        _toggleLightUp.onException += onException;
                        // Same off-at-zero, on-otherwise, then-level rule as the main light,
                        // applied to the up light.
                        _toggleLightUp.onSliderChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  toggleLightUp onSliderChanged:[{s}]");

                            if ( _device.isDevice)
                            {
                                if (s != 0) _device.setLightUpOn();
                                else _device.setLightUpOff();

                                _device.setLightUpLevel(s);
                            }
                        };

                        // Unlike the main and down lights, the up-light slider is seeded with the
                        // actual brightness.
                        _toggleLightUp.setValue(_device.upLightBrightness);
                    }
                    else
                    {
                        if (_owner.isTesting)
                        {
                            _switchLightUp.onConsole += onConsole;
                        }
                        _switchLightUp.onException += onException;
                        _switchLightUp.onStateChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  switchLightUp onStateChanged:[{s}]");
                            if ( _device.isDevice)
                            {
                                if (s) _device.setLightUpOn();
                                else _device.setLightUpOff();
                            }
                        };

                        _switchLightUp.setValue(_device.upLightIsOn);
                    }
                }

                if (_device.hasDownLight)
                {

                    if (_device.hasDownLightLevel)
                    {

                        if (_owner.isTesting)
                        {
                            _toggleLightDown.onConsole += onConsole;
                        }
                        _toggleLightDown.onException += onException;
                        // Same rule for the down light: zero means off, any other value means on,
                        // and the level is sent afterwards.
                        _toggleLightDown.onSliderChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  toggleLightDown onSliderChanged:[{s}]");

                            if ( _device.isDevice)
                            {
                                if (s != 0) _device.setLightDownOn();
                                else _device.setLightDownOff();

                                _device.setLightDownLevel(s);
                            }
                        };

                        // Seeded at 100 only when the down light is on, as with the main light.
                        if (_device.downLightIsOn) _toggleLightDown.setValue(100);
                    }
                    else
                    {
                        if (_owner.isTesting)
                        {
                            _switchLightDown.onConsole += onConsole;
                        }
                        _switchLightDown.onException += onException;
                        _switchLightDown.onStateChanged += (s) =>
                        {
                            onConsole?.Invoke($"{Device}[{_device.Name}]  switchLightDown onStateChanged:[{s}]");
                            if ( _device.isDevice)
                            {
                                if (s) _device.setLightDownOn();
                                else _device.setLightDownOff();
                            }
                        };

                        _switchLightDown.setValue(_device.downLightIsOn);
                    }
                }

                // Gives the widgets their labels and marks the owner initialized, then refreshes
                // all widgets; updateUI would otherwise call updateUIInitialize itself on first
                // use.
                updateUIInitialize();
                updateUI();
            }
            catch(Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}]  Link", ex);
            }
        }
        public void licenseStateChanged(bool state)
        {
        }
        /// <summary>
        /// Widgets register their attributes between the owner's beginExtension and endExtension
        /// calls, and func is handed to endExtension. The flame and fan sliders receive the
        /// device's minimum, flameMin or fanMin.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {

                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} [{_device.Model}]:[{_device.ID}]  {_owner}");
                _owner.Base.beginExtension(true, false);

                _screen?.establishAttributes();
                _pinCode?.establishAttributes();
                _toggle?.establishAttributes();
                _enabled?.establishAttributes("enabled");
                _flameHeight?.establishAttributes(_device.flameMin);

                _fanToggle?.establishAttributes();
                _fanSlider?.establishAttributes(_device.fanMin);
                _toggleLight?.establishAttributes();
                _switchLight?.establishAttributes();
                _toggleLightUp?.establishAttributes();
                _switchLightUp?.establishAttributes();
                _toggleLightDown?.establishAttributes();
                _switchLightDown?.establishAttributes();

                addAttributes?.Invoke();
                _owner.endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", ex);
            }
        }
        /// <summary>
        /// Reloads stored attribute values into every widget that exists.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Attributes");

            _pinCode?.retrieveAttributes();
            _screen?.retrieveAttributes();
            _toggle.retrieveAttributes();
            _flameHeight?.retrieveAttributes();
            _fanToggle?.retrieveAttributes();
            _fanSlider?.retrieveAttributes();
            _enabled?.retrieveAttributes();
            _toggleLight?.retrieveAttributes();
            _switchLight?.retrieveAttributes();
            _toggleLightUp?.retrieveAttributes();
            _switchLightUp?.retrieveAttributes();
            _toggleLightDown?.retrieveAttributes();
            _switchLightDown?.retrieveAttributes();

        }
        /// <summary>
        /// The owner's shared UI, main and auto-close properties are set up first, then each
        /// widget's. The flame and fan sliders take their range and step from the device, while the
        /// three light sliders are fixed at 0 to 100 in steps of 1.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Properties");

                _owner.Base.establishPropertiesUI();
                _owner.Base.establishPropertiesMain();
                _owner.Base.establishPropertiesAutoClose();

                _enabled?.establishProperties();
                _pinCode?.establishProperties();
                _toggle?.establishProperties();
                _flameHeight?.establishProperties(_device.flameMin, _device.flameMax, _device.flameStep);
                establishPropertiesFlameSteps();
                _fanToggle?.establishProperties();
                _fanSlider?.establishProperties(_device.fanMin, _device.fanMax, _device.fanStep);
                _toggleLight?.establishProperties(0, 100, 1);
                _switchLight?.establishProperties();
                _toggleLightUp?.establishProperties(0, 100, 1);
                _switchLightUp?.establishProperties();
                _toggleLightDown?.establishProperties(0, 100, 1);
                _switchLightDown?.establishProperties();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishProperties", ex);
            }
        }
        /// <summary>
        /// Actions are registered after beginActions. All six light widgets are called with true,
        /// and the main light's slider or switch is then called a second time with no argument.
        /// </summary>
        public void establishActions()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  establishActions");
                _owner.beginActions();

                _enabled?.establishActions();
                _pinCode?.establishActions();
                _toggle?.establishActions();
                _flameHeight?.establishActions();
                establishActionsFlameSteps();
                _fanToggle?.establishActions();
                _fanSlider?.establishActions();
                _toggleLight?.establishActions(true);
                _switchLight?.establishActions(true);
                _toggleLightUp?.establishActions(true);
                _switchLightUp?.establishActions(true);
                _toggleLightDown?.establishActions(true);
                _switchLightDown?.establishActions(true);

                _toggleLight?.establishActions();
                _switchLight?.establishActions();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishActions", ex);
            }

        }
        /// <summary>
        /// Events are registered after beginEvents, in the same widget order as the other establish
        /// methods.
        /// </summary>
        public void establishEvents()
        {
            try
            {
                
                onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Events");
                _owner.beginEvents();

                _enabled?.establishEvents();
                _pinCode?.establishEvents();
                _toggle.establishEvents();
                _flameHeight?.establishEvents();
                _fanToggle?.establishEvents();
                _fanSlider?.establishEvents();

                _toggleLight?.establishEvents();
                _switchLight?.establishEvents();
                _toggleLightUp?.establishEvents();
                _switchLightUp?.establishEvents();
                _toggleLightDown?.establishEvents();
                _switchLightDown?.establishEvents();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishEvents", ex);
            }

        }
        /// <summary>
        /// Asks the owner to refresh its state first and only then to start polling.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] handleInitialization");

                _owner.updateState();
                _owner.startPolling();

            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] handleInitialization", ex);
            }

        }

        /// <summary>
        /// Rebuilds the whole UI definition. With state true it uses the full page, shows no
        /// secondary icon and takes the status from the toggle's feedback. With false it uses an
        /// empty page, sets the yellow remote icon and shows the status ^Disabled. The pinCode
        /// property receives the same status text.
        /// </summary>
        public  void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] enableDisableUI");

            string ui = state ? enableUI() : disableUI();
            string iconSec = state ? "" : "icRemoteButtonYellow";
            string status = state ? _toggle.getFB() : "^Disabled";
     
            // The four property writes share one batched update.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["extension:uiDefinition"].Value = ui;
                _owner.Properties["secIcon"].Value = iconSec;
                _owner.Properties["mainStatus"].Value = status;
                _owner.Properties["pinCode"].Value = status;
            }
            // Writes the generated definition to the console.
            onConsole?.Invoke("****\n\n\r" + ui + "\n\n");
        }
        /// <summary>
        /// Builds the full page by concatenating fragments in display order: header, pin code, then
        /// a control group holding the toggle, flame, fan and light widgets. A null widget yields
        /// null through ?., and C# string concatenation treats null as empty, so absent features
        /// add nothing.
        /// </summary>
        private string enableUI()
        {

            onConsole?.Invoke($"{Device}[{_device.Name}] enableUI H:{_device.hasHome} R:{_device.hasRoom} C:{_device.hasClick} T:{_device.hasTileOnly} P:{_device.hasPin}");

            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                   CPLLCSDKUIX.uiPageBegin("MainPage") +
                   _pinCode?.createUI() +
                   CPLLCSDKUIX.uiControlGroupBegin("controls", 12) +
                      _toggle?.createUI(15) +
                      _flameHeight?.createUI(12, true) +
                      createUIFlameSteps() +
                      _fanToggle?.createUI(15) +
                      _fanSlider?.createUI(12) +
                      _toggleLight?.createUI(12) +
                      _switchLight?.createUI(12) +
                      _toggleLightUp?.createUI(12) +
                      _switchLightUp?.createUI(12) +
                      _toggleLightDown?.createUI(12) +
                      _switchLightDown?.createUI(12) +
                   CPLLCSDKUIX.uiControlGroupEnd(12) +
                   CPLLCSDKUIX.uiPageEnd() +
                   CPLLCSDKUIX.uiFooter();
        }



        /// <summary>
        /// The disabled page passes only the home and room flags to the header and has an empty
        /// main page, so no controls are offered.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] disableUI");
            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("MainPage") +
                CPLLCSDKUIX.uiPageEnd() +
                 CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Called when the device reports new state. Each existing widget is given the device's
        /// current value, and then updateUI redraws them; here the main and down light sliders
        /// receive their real brightness rather than 100.
        /// </summary>
        public  void update()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] update {_device.isOn}");

                _toggle?.setValue(_device.isOn);
                _flameHeight?.setValue(_device.currentFlame);
                _fanToggle?.setValue(_device.fanIsOn);
                _fanSlider?.setValue(_device.currentFanSpeed);
                _toggleLight?.setValue(_device.lightBrightness);
                _switchLight?.setValue(_device.lightIsOn);
                _toggleLightUp?.setValue(_device.upLightBrightness);
                _switchLightUp?.setValue(_device.upLightIsOn);
                _toggleLightDown?.setValue(_device.downLightBrightness);
                _switchLightDown?.setValue(_device.downLightIsOn);

                updateUI();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] update", ex);
            }

        }


        /// <summary>
        /// Sets the title from coverType and gives each widget its label, all in one batch, then
        /// marks the owner initialized so updateUI does not repeat this step.
        /// </summary>
        public void updateUIInitialize()
        {

            onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize {_device.iconClose}:{_device.uiClose}");
            onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize {_device.iconOpen}:{_device.uiOpen}");
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["mainTitle"].Value = _device.coverType;
                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _toggle?.initializeUI();
                _flameHeight?.initializeUI(cFlameHeight);
                initializeFlameSteps();
                _fanToggle?.initializeUI();
                _fanSlider?.initializeUI(cFanSpeed);
                _toggleLight?.initializeUI(cLight);
                _switchLight?.initializeUI(cLight);
                _toggleLightUp?.initializeUI(cLightUp);
                _switchLightUp?.initializeUI(cLightUp);
                _toggleLightDown?.initializeUI(cLightDown);
                _switchLightDown?.initializeUI(cLightDown);
            }
            _owner.isInitialized = true;
        }
        /// <summary>
        /// Does nothing while the owner has an error, is still initializing or is unlicensed.
        /// Otherwise it runs updateUIInitialize once if needed, then refreshes the UI of every
        /// existing widget in one batch.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");

                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) return;

                if (!_owner.isInitialized) updateUIInitialize();
                
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate {_device.uiCloseFeedback}:{_device.uiOpenFeedback}");
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    _pinCode?.updateUI();
                    _toggle?.updateUI();
                    _flameHeight?.updateUI();
                    _fanToggle?.updateUI();
                    _fanSlider?.updateUI();
                    _toggleLight?.updateUI();
                    _switchLight?.updateUI();
                    _toggleLightUp?.updateUI();
                    _switchLightUp?.updateUI();
                    _toggleLightDown?.updateUI();
                    _switchLightDown?.updateUI();
        }
}
            catch(Exception ex)
            {
                onException?.Invoke($"{Device}[{_device.Name}] onUpdate", ex);
            }

        }

    }
}
