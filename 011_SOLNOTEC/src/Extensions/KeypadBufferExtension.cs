/*
 * Exposes ten numbered press operations that each raise a matching Pressed event, but only while
 * the extension is both enabled and licensed. The enabled state changes through the "toggle"
 * command or the Enable and Disable operations. It is persisted with SaveSetting under "isEnabled"
 * and restored in Connect, which also links the license key. Each state change ends in onUpdate,
 * which sets the main icon and status text and commits them; the "isInverted" attribute swaps
 * which state shows which icon and text. _license, _properties, SaveSetting and the logging
 * helpers are inherited from SOLNOTECExtensionCloud.
 */
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System;

namespace SOLNOTEC.Extensions
{

    public class KeypadBufferExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// The id, name and flag are handed to the base constructor, and the name also labels
        /// constructor exceptions.
        /// </summary>
        const string en = "KeypadBuffer";
        const string ei = "lkb";
        const bool et = false; 

        public KeypadBufferExtension()
            : base(ei, en, et)
        {
            // Setup failures are reported through onException and not rethrown, so construction
            // always completes even if attributes or properties were only partly created.
            try
            {
                onConsole("KeypadBuffer Constructor");
                establishAttributes();
                establishProperties();
                _onClick = true;
            }
            catch (Exception e)
            {
                onException($"{en} Constructor", e);
            }
        }

        //#### BEGIN: Required UserAttributes

        private void establishAttributes()
        {
            _onClick = true;

            establishAttributesLicense("https://licensing.example/product/keypad-buffer/");
            establishAttributesScreen(false, true);

            // The checkbox defaults to "false"; its saved value reaches this class later through
            // onBools, which stores it in _isInverted.
            AddUserAttribute(UserAttributeType.CheckBox, "isInverted", "Invert Signal", "Checked if signal is to be inverted", true,
                UserAttributeRequiredForConnectionType.OptionalField, UserAttributeDataType.Bool, "false");

            _onClick = true;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
        }

        /// <summary>
        /// Returns Error only when unlicensed. Every other command returns Success, whether it is
        /// known, unknown or threw. ToLower makes "Toggle" and "TOGGLE" match too.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            try
            {
                onConsole($"DoCommand {command} {_isEnabled}:{_license.isLicensed} ");

                if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

                switch (command.ToLower())
                {
                    case "toggle":
                        // The flag is flipped and rendered first. doEnable or doDisable then set
                        // it to the same value again, persist it, raise EnabledEvent or
                        // DisabledEvent and call onUpdate a second time. While unlicensed,
                        // execution never reaches this point because of the check above.
                        _isEnabled = !_isEnabled;
                        onUpdate();

                        if (_isEnabled)
                        {
                            doEnable();

                        }
                        else
                        {
                            doDisable();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        //#### Enregion

        //#### Common

        [ProgrammableOperation("Press 01")]
        public void Press01()
        {
            // Each Press operation forwards its fixed number to doPress, which maps it to the
            // matching PressedNN event.
            doPress(1);
        }

        [ProgrammableOperation("Press 02")]
        public void Press02()
        {
            doPress(2);
        }

        [ProgrammableOperation("Press 03")]
        public void Press03()
        {
            doPress(3);
        }

        [ProgrammableOperation("Press 04")]
        public void Press04()
        {
            doPress(4);
        }

        [ProgrammableOperation("Press 05")]
        public void Press05()
        {
            doPress(5);
        }

        [ProgrammableOperation("Press 06")]
        public void Press06()
        {
            doPress(6);
        }

        [ProgrammableOperation("Press 07")]
        public void Press07()
        {
            doPress(7);
        }

        [ProgrammableOperation("Press 08")]
        public void Press08()
        {
            doPress(8);
        }

        [ProgrammableOperation("Press 09")]
        public void Press09()
        {
            doPress(9);
        }

        [ProgrammableOperation("Press 10")]
        public void Press10()
        {
            doPress(10);
        }

        [ProgrammableOperation("Enable")]
        public void Enable()
        {
            doEnable();
        }

        [ProgrammableOperation("Disable")]
        public void Disable()
        {
            doDisable();
        }


        /// <summary>
        /// Presses are dropped silently unless the extension is enabled and licensed. The :00
        /// format pads to two digits, so press 3 logs "Pressed 03". Numbers outside 1–10 are logged
        /// but raise no event.
        /// </summary>
        private void doPress(int press)
        {
            onConsole($"Press {press:00} {_isEnabled}:{_license.isLicensed}");
            if (!_isEnabled || !_license.isLicensed) return;

            onConsole($"Pressed {press:00}");
            
            switch (press) {
                case 1:
                    Pressed01Event?.Invoke();
                    break;
                case 2:
                    Pressed02Event?.Invoke();
                    break;
                case 3:
                    Pressed03Event?.Invoke();
                    break;
                case 4:
                    Pressed04Event?.Invoke();
                    break;
                case 5:
                    Pressed05Event?.Invoke();
                    break;
                case 6:
                    Pressed06Event?.Invoke();
                    break;
                case 7:
                    Pressed07Event?.Invoke();
                    break;
                case 8:
                    Pressed08Event?.Invoke();
                    break;
                case 9:
                    Pressed09Event?.Invoke();
                    break;
                case 10:
                    Pressed10Event?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Does nothing while unlicensed, so the saved setting and the display are left as they
        /// were. Otherwise it saves isEnabled=true before raising EnabledEvent and refreshing the
        /// display.
        /// </summary>
        private void doEnable()
        {
            onConsole($"Enable {_isEnabled}:{_license.isLicensed}");
            if (!_license.isLicensed) return;

            _isEnabled = true;
            SaveSetting("isEnabled", _isEnabled);

            onConsole("Enabled");
            
            EnabledEvent?.Invoke();
            onUpdate();
        }

        /// <summary>
        /// Mirror of doEnable: it saves false, raises DisabledEvent and refreshes, again only while
        /// licensed.
        /// </summary>
        private void doDisable()
        {
            onConsole($"Disable {_isEnabled}:{_license.isLicensed}");
            if (!_license.isLicensed) return;

            _isEnabled = false;
            SaveSetting("isEnabled", _isEnabled);

            onConsole("Disabled");

            DisabledEvent?.Invoke();
            onUpdate();
        }

        //#### Events

        [ProgrammableEvent("Pressed 01")]
        public event Action Pressed01Event;

        [ProgrammableEvent("Pressed 02")]
        public event Action Pressed02Event;

        [ProgrammableEvent("Pressed 03")]
        public event Action Pressed03Event;

        [ProgrammableEvent("Pressed 04")]
        public event Action Pressed04Event;

        [ProgrammableEvent("Pressed 05")]
        public event Action Pressed05Event;

        [ProgrammableEvent("Pressed 06")]
        public event Action Pressed06Event;

        [ProgrammableEvent("Pressed 07")]
        public event Action Pressed07Event;

        [ProgrammableEvent("Pressed 08")]
        public event Action Pressed08Event;

        [ProgrammableEvent("Pressed 09")]
        public event Action Pressed09Event;

        [ProgrammableEvent("Pressed 10")]
        public event Action Pressed10Event;

        [ProgrammableEvent("Enabled")]
        public event Action EnabledEvent;

        [ProgrammableEvent("Disabled")]
        public event Action DisabledEvent;

        //#### Properties

        private bool _isInverted { get; set; }

        /// <summary>
        /// Base handling runs first; only the "isInverted" key is captured here.
        /// </summary>
        protected override void onBools(string key, bool value)
        {
            base.onBools(key, value);

            switch (key)
            {
                case "isInverted":
                    _isInverted = value;
                    break;
                default: break;
            }
        }

        //#### Region: Required

        public override void Connect()
        {
            // The license key is linked before the saved state is read. The saved state defaults
            // to true when nothing was stored, and doEnable or doDisable then re-save it, raise
            // the matching event and refresh the display. Exceptions are reported, not thrown.
            try
            {
                Connected = true;

                _license.Link(_licenseKey);

                _initializing = false;
                _isInitialized = true;

                _isEnabled = this.getSetting<bool>("isEnabled", true);

                if (_isEnabled) doEnable(); else doDisable();
            }
            catch (Exception e)
            {
                onException("KeypadBuffer Connect", e);
            }
        }

        protected override void onClear(string message)
        {
        }

        /// <summary>
        /// Skips rendering while unlicensed, so the tile keeps its last icon and status. Example:
        /// when enabled with isInverted false, it shows icRemoteButtonGreen and "^Enabled"; when
        /// enabled with isInverted true, it shows icPlaceholder and "^Disabled".
        /// </summary>
        protected override void onUpdate()
        {
            onConsole($"onUpdate E:{_isEnabled} L:{_license.isLicensed}\tI:{_isInverted} ");
            if (!_license.isLicensed) return;

            if (_isInverted)
            {
                ((PropertyValue<string>)_properties["mainIcon"]).Value = _isEnabled ? "icPlaceholder" : "icRemoteButtonGreen";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _isEnabled ? "^Disabled" : "^Enabled";
            }
            else
            {
                ((PropertyValue<string>)_properties["mainIcon"]).Value = _isEnabled ? "icRemoteButtonGreen" : "icPlaceholder";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _isEnabled ? "^Enabled" : "^Disabled";
            }

            Commit();
        }
    }
}
