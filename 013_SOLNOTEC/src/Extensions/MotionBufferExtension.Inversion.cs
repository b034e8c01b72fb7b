/*
 * Adds an invert setting to the motion extension, along with its connect and display steps. The
 * bool settings handler stores the invert flag. Connect links the license and replays the stored
 * enable state. onUpdate writes the icon and status properties. Inversion only swaps what is
 * shown; the enabled flag that gates occupancy events stays as it is.
 */
using System;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    public partial class MotionBufferExtension : SOLNOTECExtensionCloud
    {
        private bool _isInverted { get; set; }

        protected override void onBools(string key, bool value)
        {
            base.onBools(key, value);

            switch (key)
            {
                case "isInverted":
                        _isInverted = value;
                    break;
                default:
                    break;
            };
        }

        public override void Connect()
        {
            try
            {
                Connected = true;

                _license.Link(_licenseKey);

                // This is cleared before the enable state is applied, because doEnable and
                // doDisable call onUpdate, which returns early while _initializing is true.
                _initializing = false;
                _isInitialized = true;

                _isEnabled = getSetting<bool>("isEnabled", true);

                if (_isEnabled)
                    doEnable();
                else
                    doDisable();
            }
            catch (Exception e)
            {
                onException("MotionBuffer Connect", e);
            }
        }

        protected override void onClear(string message)
        {
            //No transport, so no client to clear
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1}", _initializing, _hasError));

                if (_hasError || _initializing) return;

                // Example: enabled and not inverted shows the green icon and "^Enabled". With
                // inversion, the same enabled state shows the placeholder icon and "^Disabled".
                if (!_isInverted)
                {
                    _properties["mainIcon"].Value = _isEnabled ? "icRemoteButtonGreen" : "icPlaceholder";
                    _properties["mainStatus"].Value = _isEnabled ? "^Enabled" : "^Disabled";
                }
                else
                {
                    _properties["mainIcon"].Value = _isEnabled ? "icPlaceholder" : "icRemoteButtonGreen";
                    _properties["mainStatus"].Value = _isEnabled ? "^Disabled" : "^Enabled";
                }

                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
