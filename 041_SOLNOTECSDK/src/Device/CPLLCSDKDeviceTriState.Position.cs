using System;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The position and tilt sliders and the favourite button of a cover that has them (003's Bond shades:
    /// hasPosition, hasTilt, hasFavorite), in percent of the device's 0.0 - 1.0 position and tilt, and the device's
    /// reported state set on the tile (update). A cover without them gets none of these controls.
    /// </summary>
    public partial class CPLLCSDKDeviceTriState
    {
        private CPLLCSDKExtensionUISlider<long> _position { get; set; }
        private CPLLCSDKExtensionUISlider<long> _tilt { get; set; }
        private CPLLCSDKExtensionUIButton _favorite { get; set; }

        private void createPosition()
        {
            if (_device.hasPosition) _position = new CPLLCSDKExtensionUISlider<long>(_owner, "Position", "Percent", 50);
            if (_device.hasTilt) _tilt = new CPLLCSDKExtensionUISlider<long>(_owner, "Tilt", "Percent", 55);
            if (_device.hasFavorite)
                _favorite = new CPLLCSDKExtensionUIButton(_owner, _device.coverType,
                    new CPLLCSDKUIXButton { text = "Favorite", uiText = "Favorite", uiFeedback = "Favorite", icon = "icStar", noAttributes = true }, 60);
        }

        private void linkPosition()
        {
            if (_position != null)
            {
                _position.onException += onException;
                _position.onSliderChanged += (v) => { _pinCode?.timerExtend(); if (_device.isDevice) _device.setPosition(v / 100.0); };
            }
            if (_tilt != null)
            {
                _tilt.onException += onException;
                _tilt.onSliderChanged += (v) => { _pinCode?.timerExtend(); if (_device.isDevice) _device.setTiltPosition(v / 100.0); };
            }
            if (_favorite != null)
            {
                _favorite.onException += onException;
                _favorite.onButtonPressed += () => { _pinCode?.timerExtend(); if (_device.isDevice) _device.setFavorite(); };
            }
        }

        private void establishPropertiesPosition()
        {
            _position?.establishProperties(0L, 100L, 1L);
            _tilt?.establishProperties(0L, 100L, 1L);
            _favorite?.establishProperties();
        }

        private void establishActionsPosition()
        {
            _position?.establishActions();
            _tilt?.establishActions();
            _favorite?.establishActions();
        }

        private string createUIPosition()
        {
            return _position?.createUI(12, true) + _tilt?.createUI(12, true) + _favorite?.createUI(15, false, false);
        }

        private void initializeUIPosition()
        {
            _position?.initializeUI("Position");
            _position?.updateUI();
            _tilt?.initializeUI("Tilt");
            _tilt?.updateUI();
            _favorite?.initializeUI();
            updatePosition();
        }

        private void updatePosition()
        {
            _position?.setValue((long)Math.Round(_device.position * 100));
            _tilt?.setValue((long)Math.Round(_device.tilt * 100));
        }

        /// <summary>
        /// A state the device reported (pushed or read): open (isOn) or closed as feedback on the tile, its position
        /// and tilt on the sliders.
        /// </summary>
        public void update()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] update " + _device.isOn);
            _triState?.setState(!_device.isOn, true);
            updatePosition();
            updateUI();
        }
    }
}
