using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The flame up and down buttons of a fireplace that steps its flame (hasIncreaseFlame, hasDecreaseFlame), beside
    /// the flame height slider: a press steps the flame once (setFirePlaceFlameUp, setFirePlaceFlameDown).
    /// </summary>
    public partial class CPLLCSDKDeviceFirePlace
    {
        private CPLLCSDKExtensionUIButton _flameUp { get; set; }
        private CPLLCSDKExtensionUIButton _flameDown { get; set; }

        private void createFlameSteps()
        {
            // Each button exists only when its flag is set, so either may stay null. Both buttons
            // sit in the Flame group.
            if (_device.hasIncreaseFlame)
                _flameUp = new CPLLCSDKExtensionUIButton(_owner, "Flame",
                    new CPLLCSDKUIXButton { text = "Up", uiText = "Flame Up", uiFeedback = "Up", icon = "icArrowUp", noAttributes = true }, 36);
            if (_device.hasDecreaseFlame)
                _flameDown = new CPLLCSDKExtensionUIButton(_owner, "Flame",
                    new CPLLCSDKUIXButton { text = "Down", uiText = "Flame Down", uiFeedback = "Down", icon = "icArrowDown", noAttributes = true }, 37);
        }

        private void linkFlameSteps()
        {
            if (_flameUp != null)
            {
                _flameUp.onException += onException;
                // The PIN timer is extended on every press, even while the device is not ready. In
                // that case the step itself is dropped.
                _flameUp.onButtonPressed += () => { _pinCode?.timerExtend(); if (_device.isDevice) _device.setFirePlaceFlameUp(); };
            }
            if (_flameDown != null)
            {
                _flameDown.onException += onException;
                _flameDown.onButtonPressed += () => { _pinCode?.timerExtend(); if (_device.isDevice) _device.setFirePlaceFlameDown(); };
            }
        }

        private void establishPropertiesFlameSteps()
        {
            _flameUp?.establishProperties();
            _flameDown?.establishProperties();
        }

        private void establishActionsFlameSteps()
        {
            _flameUp?.establishActions();
            _flameDown?.establishActions();
        }

        private string createUIFlameSteps()
        {
            // This returns empty when there are no buttons, so no empty group is drawn. With one
            // button, the other's ?. gives null, which C# concatenation adds as nothing.
            if (_flameUp == null && _flameDown == null) return "";
            return CPLLCSDKUIX.uiButtonGroupBegin(15) + _flameUp?.createUI(18, false, false) + _flameDown?.createUI(18, false, false) +
                   CPLLCSDKUIX.uiButtonGroupEnd(15);
        }

        private void initializeFlameSteps()
        {
            _flameUp?.initializeUI();
            _flameDown?.initializeUI();
        }
    }
}
