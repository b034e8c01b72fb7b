using System;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The controls of the fuller version of this adapter (036's copy; 003's is the same) that this one lacked: the
    /// direction switch, the breeze speed slider's range and commands, and the light, up-light and down-light
    /// controls (a dimmer where the light dims, else a switch), each made only where the fan has it. The device's
    /// state is shown on them at each update, without being sent back.
    /// </summary>
    public partial class CPLLCSDKDeviceFan
    {
        private CPLLCSDKExtensionUIToggleSwitch _direction { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLight { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLight { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLightUp { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLightUp { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLightDown { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLightDown { get; set; }

        /// <summary>
        /// Each light gets a slider or a switch, never both, so at most one of each pair is
        /// non-null. The later steps rely on ?. to skip the other.
        /// </summary>
        private void createControls()
        {
            if (_device.hasDirection) _direction = new CPLLCSDKExtensionUIToggleSwitch(_owner, "Fan Direction", "Reverse", "Forward", 45);
            if (_device.hasLight)
            {
                if (_device.hasLightLevel) _toggleLight = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, "Light", "Percent", 70);
                else _switchLight = new CPLLCSDKExtensionUIToggleSwitch(_owner, "Light", "On", "Off", 70);
            }
            if (_device.hasUpLight)
            {
                if (_device.hasUpLightLevel) _toggleLightUp = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, "Light Up", "Percent", 80);
                else _switchLightUp = new CPLLCSDKExtensionUIToggleSwitch(_owner, "Light Up", "On", "Off", 80);
            }
            if (_device.hasDownLight)
            {
                if (_device.hasDownLightLevel) _toggleLightDown = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, "Light Down", "Percent", 90);
                else _switchLightDown = new CPLLCSDKExtensionUIToggleSwitch(_owner, "Light Down", "On", "Off", 90);
            }
        }

        private void linkControls()
        {
            if (_direction != null)
            {
                _direction.onException += onException;
                // A change is ignored while _device.isDevice is false, and nothing is kept for
                // later.
                _direction.onStateChanged += (s) => { if (_device.isDevice) _device.setFanDirection(s); };
            }
            // Both controls of a light are passed in, and inside the method the one left null is
            // skipped.
            linkLight(_toggleLight, _switchLight, _device.setLightOn, _device.setLightOff, _device.setLightLevel);
            linkLight(_toggleLightUp, _switchLightUp, _device.setLightUpOn, _device.setLightUpOff, _device.setLightUpLevel);
            linkLight(_toggleLightDown, _switchLightDown, _device.setLightDownOn, _device.setLightDownOff, _device.setLightDownLevel);
        }

        // A level of 0 turns the light off, any other turns it on, then sets the level.
        private void linkLight(CPLLCSDKExtensionUIToggleSlider<long> level, CPLLCSDKExtensionUIToggleSwitch onOff, Action on, Action off, Action<long> set)
        {
            if (level != null)
            {
                level.onException += onException;
                level.onSliderChanged += (v) =>
                {
                    if (!_device.isDevice) return;
                    // off() runs only for 0, yet set(v) follows in both cases, so 0 is also sent
                    // as the level.
                    if (v != 0) on();
                    else off();
                    set(v);
                };
            }
            if (onOff != null)
            {
                onOff.onException += onException;
                // The switch only turns the light on or off and never sets a level.
                onOff.onStateChanged += (s) => { if (!_device.isDevice) return; if (s) on(); else off(); };
            }
        }

        private void establishAttributesControls()
        {
            _direction?.establishAttributes();
            // _breezeSpeed has no null check here or in the steps below, so it must exist whenever
            // hasBreezeSpeed is true.
            if (_device.hasBreezeSpeed) _breezeSpeed.establishAttributes(_device.breezeMin);
            _toggleLight?.establishAttributes();
            _switchLight?.establishAttributes();
            _toggleLightUp?.establishAttributes();
            _switchLightUp?.establishAttributes();
            _toggleLightDown?.establishAttributes();
            _switchLightDown?.establishAttributes();
        }

        private void establishPropertiesControls()
        {
            _direction?.establishProperties();
            // The breeze range comes from the device. The light sliders are fixed at 0 to 100 in
            // steps of 1, which matches their Percent label.
            if (_device.hasBreezeSpeed) _breezeSpeed.establishProperties(_device.breezeMin, _device.breezeMax, _device.breezeStep);
            _toggleLight?.establishProperties(0, 100, 1);
            _switchLight?.establishProperties();
            _toggleLightUp?.establishProperties(0, 100, 1);
            _switchLightUp?.establishProperties();
            _toggleLightDown?.establishProperties(0, 100, 1);
            _switchLightDown?.establishProperties();
        }

        private void establishActionsControls()
        {
            _direction?.establishActions(true);
            if (_device.hasBreezeSpeed) _breezeSpeed.establishActions(true);
            _toggleLight?.establishActions(true);
            _switchLight?.establishActions(true);
            _toggleLightUp?.establishActions(true);
            _switchLightUp?.establishActions(true);
            _toggleLightDown?.establishActions(true);
            _switchLightDown?.establishActions(true);
        }

        private void initializeControls()
        {
            _direction?.initializeUI("Fan Direction");
            // These labels match the ones given when the controls were made.
            if (_device.hasBreezeSpeed) _breezeSpeed.initializeUI("Breeze Speed");
            _toggleLight?.initializeUI("Light");
            _switchLight?.initializeUI("Light");
            _toggleLightUp?.initializeUI("Light Up");
            _switchLightUp?.initializeUI("Light Up");
            _toggleLightDown?.initializeUI("Light Down");
            _switchLightDown?.initializeUI("Light Down");
        }

        // Shown as the fan speed is: in the controls group, which the PIN block shows or hides.
        private void updateControls()
        {
            _direction?.setValue(_device.speedDirection);
            _direction?.updateUI(true, true);
            if (_device.hasBreezeSpeed)
            {
                _breezeSpeed.setValue(_device.breezeSpeed);
                _breezeSpeed.updateUI(true, true);
            }
            _toggleLight?.setValue(_device.lightBrightness);
            _toggleLight?.updateUI(true, true);
            _switchLight?.setValue(_device.lightIsOn);
            _switchLight?.updateUI(true, true);
            _toggleLightUp?.setValue(_device.upLightBrightness);
            _toggleLightUp?.updateUI(true, true);
            _switchLightUp?.setValue(_device.upLightIsOn);
            _switchLightUp?.updateUI(true, true);
            _toggleLightDown?.setValue(_device.downLightBrightness);
            _toggleLightDown?.updateUI(true, true);
            _switchLightDown?.setValue(_device.downLightIsOn);
            _switchLightDown?.updateUI(true, true);
        }
    }
}
