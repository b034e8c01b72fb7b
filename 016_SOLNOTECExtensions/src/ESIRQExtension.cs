/*
 * Exposes a Crestron extension device that drives a serial-controlled positioner, whose level is a
 * percentage from 1 to 99, and shows it as a tile with an icon, a status text and a percentage
 * property. The constructor hooks the license events, registers the user attributes and
 * properties, and commits their initial values. Initialize must run before any command: it builds
 * the serial transport that sendTx writes to, and a Protocol that routes user attribute changes
 * back to handleLicenseKey and handleIsVisible. Connect then links the license with whatever key
 * has arrived by then. UI commands and programmable operations both end in sendTx, usually after
 * updating the percentage property and committing it.
 */
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions.Helper;
using SOLNOTEC.License;
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Attributes.Programming;
using System.IO;
using Crestron.RAD.ProTransports;

namespace SOLNOTEC.Extensions
{
    public class ESIRQExtension: AExtensionDevice, ISerialComport
    {
        private const string _desc = "esirq";
        /// <summary>
        /// Each driver instance creates its own license object from the executing assembly, and its
        /// events are wired in the constructor.
        /// </summary>
        LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
        bool _isDebugging { get; set; } = false;
        bool _isOpened { get; set; } = false;
        bool _toggle { get; set; } = false;
        bool _isVisible { get; set; } = true;
        /// <summary>
        /// This is the last requested level, which the "move" command resends. It starts at 50 to
        /// match the initial percentage property.
        /// </summary>
        int _percentage { get; set; } = 50;
        /// <summary>
        /// The dictionary is keyed by the same names as the property definitions. Later casts
        /// assume the type each key was created with: ushort for "percentage" and string for the
        /// others.
        /// </summary>
        readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        /// <summary>
        /// These are default values for the user attributes and are read only when the attributes
        /// are registered.
        /// </summary>
        readonly AttributeValues _values = new AttributeValues();
        SimplTransport _transport;

        public ESIRQExtension()
        {
            try
            {
                _license.onLicenseExpired += handleLicenseExpired;
                _license.onDebugChanged += handleLicenseDebug;
                _license.onCommand += handleLicenseCommand;
               // The debug flag is read before the first handleConsole so that the constructor
               // trace follows the license setting.
               _isDebugging = _license.isDebugging;
                
                handleConsole("CONSTRUCTOR");

                _values.Add("licenseKey", "");
                _values.Add("isVisible", true);
                AddUserAttribute(UserAttributeType.Property, "licenseKey", "License Key", "License key for this processor", true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.String, _values.Value<string>("licenseKey"));
                // The boolean default is passed as the lowercase string "true".
                AddUserAttribute(UserAttributeType.Property, "isVisible", "Show in Room", "Checked to show the tile on the room page", true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.Boolean, _values.Value<bool>("isVisible").ToString().ToLower());

                _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.STRING));
                _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.STRING));
                // The range is 1 to 99 in steps of 1, the same bounds AllMove declares.
                _properties["percentage"] = CreateProperty<ushort>(new PropertyDefinition("percentage", "", DevicePropertyType.USHORT, 1, 99, 1));

                ((PropertyValue<ushort>)_properties["percentage"]).Value = 50;

                ((PropertyValue<string>)_properties["mainIcon"]).Value = "icFireplaceOff";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = "Theater Screen Masking";

                Commit();
            }

            catch (Exception ex)
            {
                // Exceptions are only printed. The object still exists, but properties added after
                // the failure point are missing.
                CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + ex.Message);
                CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + ex.StackTrace);
            }
        }

        private void handleLicenseDebug(bool state)
        {
            handleConsole(string.Format("handleLicenseDebug {0}", state));
            // handleConsole runs before the flag changes, so turning debugging off prints this
            // line and turning it on does not.
            _isDebugging = state;
        }

        private void handleLicenseCommand(string[] command)
        {

        }


        /// <summary>
        /// Unknown commands fall through without effect, and the result is Success even when an
        /// operation throws.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            handleConsole(string.Format("DoCommand {0} L:{1}", command, _license.isLicensed));
            try
            {
                switch (command)
                {
                    case "open":
                        AllOpen();
                        break;

                    case "close":
                        AllClose();
                        break;

                    case "stop":
                        AllStop();
                        break;

                    case "calibrate":
                        Calibrate();
                        break;

                    case "move":
                        // This resends the stored level, which comes from the last AllMove or the
                        // last "percentage" property set.
                        AllMove(_percentage);
                        break;

                    case "preset1":
                        Preset1();
                        break;

                    case "preset2":
                        Preset2();
                        break;

                    case "preset3":
                        Preset3();
                        break;

                    case "preset4":
                        Preset4();
                        break;
                }
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("DOCommand Exception " + e.Message);
            }
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            // The value is converted to ushort before the key is checked. Only "percentage" acts;
            // any other key is ignored but still reports Success.
            ushort val = Convert.ToUInt16(value);
            switch (propertyKey)
            {
                case "percentage":
                    AllMove(val);
                    _percentage = val;
                    break;

            }
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Property sets addressed to an object id are accepted and ignored.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        [ProgrammableOperation("All Open")]
        public void AllOpen()
        {
            ((PropertyValue<ushort>)_properties["percentage"]).Value = 99;
            // The position shown is set immediately and never read back, because the Protocol does
            // not parse received data.
            Commit();
            // AllOpen does not change _percentage or the saved setting, so a later "move" returns
            // to the earlier level.
            sendTx("!000o;");
        }

        [ProgrammableOperation("All Close")]
        public void AllClose()
        {
            ((PropertyValue<ushort>)_properties["percentage"]).Value = 1;
            Commit();
            sendTx("!000c;");
        }

        [ProgrammableOperation("All Stop")]
        public void AllStop()
        {
            // Stop and Calibrate only send their commands and leave the percentage property
            // unchanged.
            sendTx("!000s;");
        }

        [ProgrammableOperation("Calibrate")]
        public void Calibrate()
        {
            sendTx("!000pTC;");
        }

        /// <summary>
        /// The level is cast to ushort without clamping. The Min and Max attributes declare the 1
        /// to 99 range for the programming interface only.
        /// </summary>
        [ProgrammableOperation("All Move")]
        public void AllMove([Display("Percentage")][Unit(Unit.PERCENTAGE)][Default(50)][Min(1)][Max(99)] int level)
        {
            ((PropertyValue<ushort>)_properties["percentage"]).Value = (ushort)level;
            Commit();
            _percentage = level;
            // The level is persisted under the key "percentage".
            SaveSetting("percentage", level);
            // The level is padded to three digits. For example, 91 gives "!000m091;" and 5 gives
            // "!000m005;".
            sendTx(String.Format("!000m{0:000};", level) );
        }

        [ProgrammableOperation("2.37:1")]
        public void Preset1()
        {
            // The presets are fixed levels that go through AllMove: 91, 88, 40 and 14.
            AllMove(91);
        }

        [ProgrammableOperation("2.35:1")]
        public void Preset2()
        {
            AllMove(88);
        }

        [ProgrammableOperation("2.00:1")]
        public void Preset3()
        {
            AllMove(40);
        }

        [ProgrammableOperation("1.85:1")]
        public void Preset4()
        {
            AllMove(14);
        }

        /// <summary>
        /// This must run before any command, because sendTx uses the ConnectionTransport created
        /// here.
        /// </summary>
        public void Initialize(IComPort comPort)
        {
            try
            {
                handleConsole("*** INITIALIZE");

                // The serial transport copies the driver's internal logging and RX/TX debug flags.
                ConnectionTransport =
                new CommonSerialComport(comPort)
                {
                    EnableLogging = InternalEnableLogging,
                    CustomLogger = InternalCustomLogger,
                    EnableRxDebug = InternalEnableRxDebug,
                    EnableTxDebug = InternalEnableTxDebug
                };

                DeviceProtocol =
                new Protocol(ConnectionTransport, 1);
                ((Protocol)DeviceProtocol).onStringChanged += handleLicenseKey;
                ((Protocol)DeviceProtocol).onBoolChanged += handleIsVisible;

                DeviceProtocol.Initialize(DriverData);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// The key stays null until the framework delivers the licenseKey attribute. Connect links
        /// with whatever value is present at that moment.
        /// </summary>
        string _licenseKey {get;set;}
        void handleLicenseKey(string key, string value)
        {
            handleConsole("handleLicensekey " + key);
            _licenseKey = value;
        }
        void handleIsVisible(string key, bool value)
        {
            handleConsole(string.Format("handleIsVisible {0}:{1}", key, value));
            // The new value takes effect the next time GetUiDefinition is called.
            _isVisible = value;
        }
        public override void Connect()
        {
            handleConsole("*** CONNECT");
            try
            {
                // The connection is marked as up without contacting the device.
                Connected = true;

                EnableRxOut = true;

                _license.Link(_licenseKey);

                // The debug flag is re-read after linking, since Link can change it.
                _isDebugging = _license.isDebugging;
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.StackTrace + "]");
            }
        }

        void sendTx(string command)
        {
            handleConsole("sendTx:" + command);
            ConnectionTransport.Send(command, null);
        }

        /// <summary>
        /// This returns the stored setting if there is one; otherwise it saves the given default
        /// and returns it. The unboxing cast succeeds only if the stored object is a boxed ushort.
        /// </summary>
        ushort establishUShort(string key, ushort original)
        {
            ushort val = original;
            object temp = GetSetting(key);
            if (temp != null)
            {
                val = (ushort)temp;
            }
            else
            {
                SaveSetting(key, val);
            }
            return val;
        }

        bool establishBool(string key, bool original)
        {
            // This follows the same pattern as establishUShort, but for bool settings.
            bool val = false;
            object temp = GetSetting(key);
            if (temp != null)
            {
                val = (bool)temp;
            }
            else
            {
                val = original;
                SaveSetting(key, val);
            }
            return val;
        }

        /// <summary>
        /// Expiry replaces the tile icon and status. Nothing in this class restores them.
        /// </summary>
        void handleLicenseExpired()
        {
            ((PropertyValue<string>)_properties["mainIcon"]).Value = "icRemoteButtonRed";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = "License Expired";
            Commit();
        }

        void handleConsole(string line)
        {
            if (_isDebugging) CrestronConsole.PrintLine(line);
        }

        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                string filename = uiFolderPath + "/UiDefinition.xml";
                handleConsole(String.Format("getUIDefinition {0}:{1}", _isVisible, filename));
                // A missing or unreadable file ends in the catch block, which returns an empty
                // string.
                string uiDefinition = File.ReadAllText(filename);
                if (_isVisible) return uiDefinition;
                // Hiding the tile is a plain text replacement, so it only matches the exact
                // attribute text showinroompage="#true".
                string visibility = uiDefinition.Replace("showinroompage=\"#true\"", "showinroompage=\"#false\"");
                handleConsole(visibility);
                return visibility;

            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("getUIDefinition Exception " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// This explicit interface member exposes the base class ComSpec through ISerialComport.
        /// </summary>
        ComPortSpec ISerialComport.ComSpec { get => base.ComSpec; }

    }
}
