/*
 * Runs a five-button keypad tile. Configured labels and a license key arrive as user attributes,
 * are shown as device properties, and button presses are reported to programs as events.
 * Initialize creates the protocol whose events feed handleStrings, which only stores the values.
 * Connect later links the license with the stored key, restores the saved enabled flag and
 * publishes labels, visibility flags and icons through Commit. A press raises its event only while
 * the driver is licensed and enabled; Enable and Disable switch the secondary icon and save the
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SOLNOTEC.Extensions.Helper;
using SOLNOTEC.License;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;

namespace SOLNOTEC.UITiles
{
    public class UITilesKeypad5 : AExtensionDevice, ICloudConnected, ISerial
    {
        private const string _desc = "uibt";

        /// <summary>
        /// Property objects keyed by name. Each entry must be read back as the
        /// PropertyValue&lt;T&gt; of the type it was created with: string for labels and icons,
        /// bool for the V visibility flags.
        /// </summary>
        private readonly Dictionary<string, IPropertyValue> _properties =
            new Dictionary<string, IPropertyValue>();

        private readonly AttributeValues _values = new AttributeValues();

        #region P R I V A T E

        private LicenseKey _license { get; set; } =
            new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);

        /// <summary>
        /// Controls whether handleConsole prints. It is updated from the license at construction,
        /// in Connect and through onDebugChanged.
        /// </summary>
        private bool _isDebugging { get; set; } = false;
        private bool _isEnabled { get; set; } = true;

        #region Attributes

        /// <summary>
        /// Label values set by handleStrings; they reach the B and V properties only when Connect
        /// runs.
        /// </summary>
        private string _button1 { get; set; } = "";
        private string _button2 { get; set; } = "";
        private string _button3 { get; set; } = "";
        private string _button4 { get; set; } = "";
        private string _button5 { get; set; } = "";
        private string _licenseKey { get; set; } = "";

        #endregion

        public UITilesKeypad5()
        {
            try
            {
                handleConsole("CONSTRUCTOR");
                _license.onLicenseExpired += handleLicenseExpired;
                _license.onDebugChanged += handleLicenseDebug;
                _license.onCommand += handleLicenseCommand;
                _isDebugging = _license.isDebugging;

                // The license key attribute is required for connection and the labels are not, so
                // a label may be left blank.
                AddUserAttribute(UserAttributeType.Property, "licenseKey", "Enter License Key", "License key for this processor", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");
                // The 00 format pads the number, giving keys button01 to button05, which are
                // exactly the keys handleStrings matches.
                for (var i = 1; i < 6; i++)
                    AddUserAttribute(UserAttributeType.Property, $"button{i:00}", $"Button {i} Label", "Label of the button; leave blank to hide it", true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.String, "");

                _properties["mainIcon"] = CreateProperty<string>(
                    new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
                _properties["secIcon"] = CreateProperty<string>(
                    new PropertyDefinition("secIcon", "", DevicePropertyType.String));
                _properties["mainStatus"] = CreateProperty<string>(
                    new PropertyDefinition("mainStatus", "", DevicePropertyType.String));

                for (var i = 1; i < 6; i++)
                {
                    _properties[$"B{i:00}"] = CreateProperty<string>(
                        new PropertyDefinition($"B{i:00}", "", DevicePropertyType.String));
                    _properties[$"V{i:00}"] = CreateProperty<bool>(
                        new PropertyDefinition($"V{i:00}", "", DevicePropertyType.Boolean));
                }
            }
            catch (Exception e)
            {
                // Failures are logged regardless of the debug flag, and construction continues
                // with whatever was set up before the throw.
                CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + e.Message);
                CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + e.StackTrace);
            }
        }

        #endregion

        #region License

        private void handleLicenseDebug(bool state)
        {
            handleConsole($"handleLicenseDebug {state}");
            _isDebugging = state;
        }

        private void handleLicenseCommand(string[] command)
        {
        }

        #endregion


        #region DRIVER OVERIDES

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            handleConsole(string.Format("DoCommand {0} L:{1}", command, _license.isLicensed));
            try
            {
                // Command names here are button1 to button5, without the padding used by the
                // attribute keys; any other command is ignored and still reported as success.
                switch (command)
                {
                    case "button1": Button1Press(); break;
                    case "button2": Button2Press(); break;
                    case "button3": Button3Press(); break;
                    case "button4": Button4Press(); break;
                    case "button5": Button5Press(); break;
                }
            }
            catch (Exception e)
            {
                // An exception is only logged; the result below is Success in every case.
                CrestronConsole.PrintLine("DOCommand Exception " + e.Message);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Property writes from outside are accepted and reported as success without changing any
        /// stored value.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey,
            T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        [ProgrammableOperation("Buttons Enable")]
        public void ButtonsEnable()
        {
            handleConsole(string.Format("Enable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Does nothing when unlicensed or already enabled, so the event fires and the setting
            // is saved only on a real change.
            if (!_license.isLicensed || _isEnabled) return;
            // Clearing secIcon removes the disabled marker; mainStatus is cleared too, which also
            // removes any text shown there, such as the expiry message.
            _isEnabled = true;
            ((PropertyValue<string>)
                _properties["secIcon"]).Value = "";
            ((PropertyValue<string>)
                _properties["mainStatus"]).Value = "";
            Commit();

            ButtonEnabled?.Invoke();
            // Saved so that Connect restores the enabled state through getSetting.
            SaveSetting("isEnabled", true);
        }

        [ProgrammableOperation("Buttons Disable")]
        public void ButtonsDisable()
        {
            handleConsole(string.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Mirror of ButtonsEnable: it acts only when licensed and currently enabled, sets the
            // yellow secondary icon and leaves mainStatus unchanged.
            if (!_license.isLicensed || !_isEnabled) return;
            _isEnabled = false;
            ((PropertyValue<string>)
                _properties["secIcon"]).Value = "icRemoteButtonYellow";
            Commit();

            ButtonDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }

        [ProgrammableOperation("Button 1 Press")]
        public void Button1Press()
        {
            handleConsole(string.Format("Button 1 E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // When unlicensed or disabled, the press is dropped with only a debug log line; every
            // button uses this same check.
            if (!_license.isLicensed || !_isEnabled) return;
            Button1Pressed?.Invoke();
        }

        [ProgrammableOperation("Button 2 Press")]
        public void Button2Press()
        {
            handleConsole(string.Format("Button 2 E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;
            Button2Pressed?.Invoke();
        }

        [ProgrammableOperation("Button 3 Press")]
        public void Button3Press()
        {
            handleConsole(string.Format("Button 3 E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;
            Button3Pressed?.Invoke();
        }

        [ProgrammableOperation("Button 4 Press")]
        public void Button4Press()
        {
            handleConsole(string.Format("Button 4 E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;
            Button4Pressed?.Invoke();
        }

        [ProgrammableOperation("Button 5 Press")]
        public void Button5Press()
        {
            handleConsole(string.Format("Button 5 E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;
            Button5Pressed?.Invoke();
        }


        [ProgrammableEvent("Buttons Enabled")] public event Action ButtonEnabled;
        [ProgrammableEvent("Buttons Disabled")] public event Action ButtonDisabled;
        [ProgrammableEvent("Button 1 Pressed")] public event Action Button1Pressed;
        [ProgrammableEvent("Button 2 Pressed")] public event Action Button2Pressed;
        [ProgrammableEvent("Button 3 Pressed")] public event Action Button3Pressed;
        [ProgrammableEvent("Button 4 Pressed")] public event Action Button4Pressed;
        [ProgrammableEvent("Button 5 Pressed")] public event Action Button5Pressed;

        #endregion

        #region DRIVER

        public void Initialize()
        {
            try
            {
                handleConsole("*** INITIALIZE");
                // DriverData is passed to the protocol before the attribute events below are
                // subscribed.
                ConnectionTransport = new Transport();
                DeviceProtocol = new Protocol(ConnectionTransport, 1);
                DeviceProtocol.Initialize(DriverData);

                var protocol = (Protocol)DeviceProtocol;
                protocol.onStringChanged += handleStrings;
                protocol.onBoolChanged += handleBools;
                protocol.onUShortChanged += handleUShorts;
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.StackTrace + "]");
            }
        }

        private void handleStrings(string key, string value)
        {
            handleConsole("handleStrings " + key + ":" + value);
            // Keys not listed here are ignored; stored values reach the UI only when Connect runs.
            switch (key)
            {
                case "licenseKey": _licenseKey = value; break;
                case "button01": _button1 = value; break;
                case "button02": _button2 = value; break;
                case "button03": _button3 = value; break;
                case "button04": _button4 = value; break;
                case "button05": _button5 = value; break;
            }
        }

        /// <summary>
        /// The constructor declares only string attributes, so this handler and handleUShorts just
        /// log what they receive.
        /// </summary>
        private void handleBools(string key, bool value)
        {
            handleConsole(string.Format("handleStrings {0}:{1}", key, value));
        }

        private void handleUShorts(string key, ushort value)
        {
            handleConsole(string.Format("handleStrings {0}:{1}", key, value));
        }

        public override void Connect()
        {
            handleConsole("*** CONNECT");
            try
            {
                // Set first, so the device counts as connected even if a later step throws into
                // the catch below.
                Connected = true;


                // Uses the key most recently stored by handleStrings; if the licenseKey attribute
                // has not arrived yet, the empty default is passed.
                _license.Link(_licenseKey);
                _isDebugging = _license.isDebugging;

                // Example: on the first connect no isEnabled setting exists, so getSetting saves
                // true and returns it; after ButtonsDisable has saved false, later connects
                // restore false.
                _isEnabled = this.getSetting("isEnabled", true);

                ((PropertyValue<string>)
                    _properties["B01"]).Value = _button1;
                ((PropertyValue<bool>)
                    _properties["V01"]).Value = !string.IsNullOrEmpty(_button1);
                ((PropertyValue<string>)
                    _properties["B02"]).Value = _button2;
                ((PropertyValue<bool>)
                    _properties["V02"]).Value = !string.IsNullOrEmpty(_button2);
                ((PropertyValue<string>)
                    _properties["B03"]).Value = _button3;
                ((PropertyValue<bool>)
                    _properties["V03"]).Value = !string.IsNullOrEmpty(_button3);
                ((PropertyValue<string>)
                    _properties["B04"]).Value = _button4;
                ((PropertyValue<bool>)
                    _properties["V04"]).Value = !string.IsNullOrEmpty(_button4);
                ((PropertyValue<string>)
                    _properties["B05"]).Value = _button5;
                ((PropertyValue<bool>)
                    _properties["V05"]).Value = !string.IsNullOrEmpty(_button5);

                ((PropertyValue<string>)
                    _properties["mainIcon"]).Value = "icSheersTiltClose";
                ((PropertyValue<string>)
                    _properties["secIcon"]).Value = _isEnabled ? "" : "icRemoteButtonYellow";
                ((PropertyValue<string>)
                    _properties["mainStatus"]).Value = "";

                // Publishes all values set above at once. Each V flag is true only for a non-empty
                // label, so with button 3 left blank V03 is false and that button is hidden.
                // secIcon shows the yellow icon if the tile was restored as disabled.
                Commit();
            }
            catch (Exception e)
            {
                // Any failure, including a saved setting that cannot be converted, is logged here
                // and skips the remaining steps.
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// Reads a saved setting and converts it to T using the invariant culture. When nothing is
        /// saved, the default is saved and returned, so the next read finds it. A saved value that
        /// cannot be converted to T throws to the caller.
        /// </summary>
        private T getSetting<T>(string key, T original)
        {
            var rVal = original;
            var settingValue = GetSetting(key);
            if (settingValue != null)
            {
                rVal = (T)Convert.ChangeType(settingValue, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                SaveSetting(key, original);
            }

            return rVal;
        }

        /// <summary>
        /// Shows the red icon and an expiry message without changing the enabled flag; a real
        /// enable through ButtonsEnable later clears that message.
        /// </summary>
        private void handleLicenseExpired()
        {
            ((PropertyValue<string>)
                _properties["mainIcon"]).Value = "icRemoteButtonRed";
            ((PropertyValue<string>)
                _properties["mainStatus"]).Value = "License Expired";
            Commit();
        }

        private void handleConsole(string line)
        {
            // Debug output goes through here; exception messages elsewhere bypass this check and
            // always print.
            if (_isDebugging) CrestronConsole.PrintLine(line);
        }

        #endregion
    }
}
