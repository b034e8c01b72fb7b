/*
 * Presents every device of a Tekmar gateway on one extension screen: a list of up to 100 rows,
 * plus a detail panel with mode, fan and setpoint feedback for whichever device was last selected.
 * The constructor stores the gateway and its device dictionary, hooks the gateway's debug and
 * license events, and creates every property, so it must run before onUpdate or onUpdateSelected
 * write by key. DoCommand turns UI commands into a selection change or a mode or fan call on the
 * gateway, then redraws the detail panel. onUpdate fills the list rows from the dictionary; each
 * drawing method ends with Commit so the batch of writes is published together.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System.Linq;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using SOLNOTEC.Gateway;
using SOLNOTEC.Platform;
using SOLNOTEC.Devices;
using Crestron.RAD.Common.BasicDriver;
using Newtonsoft.Json;

namespace SOLNOTEC.Tekmar.Devices
{
    /// <summary>
    /// Screen-level extension for the whole gateway, as opposed to one thermostat; it receives the
    /// ITekmarExtension callbacks but redraws only on onTekmarUpdate.
    /// </summary>
    public class TekmarDeviceOverview : SOLNOTECGatewayExtension, ITekmarExtension, IPlatformExtension
    {
        /// <summary>
        /// Gateway that receives setDeviceMode and setDeviceFanMode; the constructor also assigns
        /// the same object to the base's _platform.
        /// </summary>
        private TekmarPlatformGateway _owner { get; set; }
        private Boolean isLicensed => _isLicensed;
        /// <summary>
        /// Read once from owner.isFahrenheit in the constructor; it fixes whether heatS, coolS and
        /// slabS are created as ushort or double properties.
        /// </summary>
        private Boolean _scale { get; set; }
        /// <summary>
        /// Device table keyed by int; the "select" command's parameter is converted and used
        /// directly as a key here.
        /// </summary>
        private Dictionary<int, TekmarPlatformDevice> _devices { get; set; }

        /// <summary>
        /// Order matters: the identity fields and event handlers are set before establishAttributes
        /// and establishProperties, and oMode must exist before establishProperties puts it into
        /// the modes and fanModes lists.
        /// </summary>
        public TekmarDeviceOverview(TekmarPlatformGateway owner, Dictionary<int, TekmarPlatformDevice> devices)
        {
            _owner = owner;
            _devices = devices;
            _scale = owner.isFahrenheit;
            ID = "Overview";
            Name = "Tekmar 482 Gateway";
            Desc = "Tekmar 482 Gateway Overview";
            Manuf = "Tekmar";
            Model = "482";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = owner;
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            // Single available value, "Off", used as the whole choice list for both the modes and
            // fanModes properties.
            oMode = new PropertyAvailableValue<String>("Off", DevicePropertyType.String, "Off", "Off");
            establishAttributes();
            establishProperties();
        }

        public void onTekmarUpdate()
        {
            onUpdate();
        }

        public void onTekmarTemperature()
        {
            return;
        }

        public void onTekmarDemand()
        {
            return;
        }

        private void establishAttributes()
        {
            establishAttributesScreen(true, false);
            establishAttributesPinCode("");
            _onClick = false;
            _onlyTile = false;

            // Names the screen layout used for this extension.
            xmlVersion = "Overview.xml";

        }

        /// <summary>
        /// Backing value for the list built in establishProperties; both selector properties share
        /// it.
        /// </summary>
        PropertyAvailableValue<String> oMode { get; set; }

        private void establishProperties()
        {
            onConsole("Overview establishProperties");

            establishPropertiesMain();
            establishPropertiesPincode();

            // Creates 100 list rows, suffixed with two digits: i = 7 gives "DL07", "DS07" and so
            // on. Each row has a label, status text, button text, ushort parameter, icon and
            // visibility flag, and starts hidden with DV false. onUpdate writes one row per
            // device, so the table holds at most 100 devices; row index 100 would need "DL100",
            // which is never created.
            for (int i=0; i<100; i++) {
                _properties[String.Format("DL{0:00}", i)] = CreateProperty<String>(new PropertyDefinition(String.Format("DL{0:00}", i), "", DevicePropertyType.Feedback));
                _properties[String.Format("DS{0:00}", i)] = CreateProperty<String>(new PropertyDefinition(String.Format("DS{0:00}", i), "", DevicePropertyType.Feedback));
                _properties[String.Format("DB{0:00}", i)] = CreateProperty<String>(new PropertyDefinition(String.Format("DB{0:00}", i), "", DevicePropertyType.Feedback));
                ((PropertyValue<String>)(_properties[String.Format("DB{0:00}", i)])).Value = "^Select";
                // Starts as the row index; onUpdate replaces it with the device's ID.
                _properties[String.Format("DP{0:00}", i)] = CreateProperty<ushort>(new PropertyDefinition(String.Format("DP{0:00}", i), "", DevicePropertyType.UShort));
                ((PropertyValue<ushort>)(_properties[String.Format("DP{0:00}", i)])).Value = (ushort)i;
                _properties[String.Format("DI{0:00}", i)] = CreateProperty<String>(new PropertyDefinition(String.Format("DI{0:00}", i), "", DevicePropertyType.Feedback));
                _properties[String.Format("DV{0:00}", i)] = CreateProperty<Boolean>(new PropertyDefinition(String.Format("DV{0:00}", i), "", DevicePropertyType.Boolean));
                ((PropertyValue<Boolean>)(_properties[String.Format("DV{0:00}", i)])).Value = false;
            }

            // With _scale true the setpoints step by whole units; otherwise they are doubles
            // stepping by 0.5. Both cover 1 to 100. onUpdateSelected must write them with the
            // matching type.
            if (_scale)
            {
                _properties["heatS"] = CreateProperty<ushort>(new PropertyDefinition("heatS", "", DevicePropertyType.UShort, 1, 100, 1));
                _properties["coolS"] = CreateProperty<ushort>(new PropertyDefinition("coolS", "", DevicePropertyType.UShort, 1, 100, 1));
                _properties["slabS"] = CreateProperty<ushort>(new PropertyDefinition("slabS", "", DevicePropertyType.UShort, 1, 100, 1));
            }
            else
            {
                _properties["heatS"] = CreateProperty<double>(new PropertyDefinition("heatS", "", DevicePropertyType.Double, 1, 100, 0.5));
                _properties["coolS"] = CreateProperty<double>(new PropertyDefinition("coolS", "", DevicePropertyType.Double, 1, 100, 0.5));
                _properties["slabS"] = CreateProperty<double>(new PropertyDefinition("slabS", "", DevicePropertyType.Double, 1, 100, 0.5));
            }

            _properties["offV"] = CreateProperty<Boolean>(new PropertyDefinition("offV", "", DevicePropertyType.Boolean));
            _properties["offI"] = CreateProperty<String>(new PropertyDefinition("offI", "", DevicePropertyType.Feedback));
            _properties["heatV"] = CreateProperty<Boolean>(new PropertyDefinition("heatV", "", DevicePropertyType.Boolean));
            _properties["heatI"] = CreateProperty<String>(new PropertyDefinition("heatI", "", DevicePropertyType.Feedback));
            _properties["coolV"] = CreateProperty<Boolean>(new PropertyDefinition("coolV", "", DevicePropertyType.Boolean));
            _properties["coolI"] = CreateProperty<String>(new PropertyDefinition("coolI", "", DevicePropertyType.Feedback));
            _properties["slabV"] = CreateProperty<Boolean>(new PropertyDefinition("slabV", "", DevicePropertyType.Boolean));
            _properties["slabI"] = CreateProperty<String>(new PropertyDefinition("slabI", "", DevicePropertyType.Feedback));
            _properties["fanAutoV"] = CreateProperty<Boolean>(new PropertyDefinition("fanAutoV", "", DevicePropertyType.Boolean));
            _properties["fanAutoI"] = CreateProperty<String>(new PropertyDefinition("fanAutoI", "", DevicePropertyType.Feedback));
            _properties["fanOnV"] = CreateProperty<Boolean>(new PropertyDefinition("fanOnV", "", DevicePropertyType.Boolean));
            _properties["fanOnI"] = CreateProperty<String>(new PropertyDefinition("fanOnI", "", DevicePropertyType.Feedback));
            _properties["heatenabled"] = CreateProperty<Boolean>(new PropertyDefinition("heatenabled", "", DevicePropertyType.Boolean));
            _properties["coolenabled"] = CreateProperty<Boolean>(new PropertyDefinition("coolenabled", "", DevicePropertyType.Boolean));
            _properties["autoenabled"] = CreateProperty<Boolean>(new PropertyDefinition("autoenabled", "", DevicePropertyType.Boolean));

            // Stored under the key "thV" though its definition name is "thFV"; onClear and
            // onUpdateSelected use the key "thV".
            _properties["thV"] = CreateProperty<Boolean>(new PropertyDefinition("thFV", "", DevicePropertyType.Boolean));
            _properties["controlsMode"] = CreateProperty<Boolean>(new PropertyDefinition("controlsMode", "", DevicePropertyType.Boolean));
            _properties["controlsFan"] = CreateProperty<Boolean>(new PropertyDefinition("controlsFan", "", DevicePropertyType.Boolean));
            _properties["controlsHum"] = CreateProperty<Boolean>(new PropertyDefinition("controlsHum", "", DevicePropertyType.Boolean));

            _properties["humidity"] = CreateProperty<String>(new PropertyDefinition("humidity", "", DevicePropertyType.Feedback));
            _properties["topLeftIcon"] = CreateProperty<String>(new PropertyDefinition("topLeftIcon", "", DevicePropertyType.Feedback));
            _properties["tempTitle"] = CreateProperty<String>(new PropertyDefinition("tempTitle", "", DevicePropertyType.Feedback));
            _properties["modeIcon"] = CreateProperty<String>(new PropertyDefinition("modeIcon", "", DevicePropertyType.Feedback));
            _properties["currentTemp"] = CreateProperty<Double>(new PropertyDefinition("currentTemp", "", DevicePropertyType.Double));
            _properties["tempLabel"] = CreateProperty<String>(new PropertyDefinition("tempLabel", "", DevicePropertyType.Feedback));
            _properties["tempUnits"] = CreateProperty<String>(new PropertyDefinition("tempUnits", "", DevicePropertyType.Feedback));

            // One list object serves both selector properties below.
            var mVal = new List<IPropertyAvailableValue>() { oMode };

            _properties["modes"] = CreateProperty<String>(new PropertyDefinition("modes", "", DevicePropertyType.Feedback, mVal));

            _properties["fanModes"] = CreateProperty<String>(new PropertyDefinition("fanModes", "", DevicePropertyType.Feedback, mVal));

        }

        /// <summary>
        /// Key of the device shown in the detail panel, set only by the "select" command. Until
        /// then it is 0, so "off", "heat", "cool", "auto" and "on" act on key 0 if it exists.
        /// </summary>
        int _currentDevice { get;  set; }

        /// <summary>
        /// Refuses everything with an Error result while unlicensed, and, when a PIN is enabled,
        /// refuses commands that processUiInputsPinCode rejects. Any command not matched below does
        /// nothing and still returns Success. Exceptions inside the try are passed to onException,
        /// and the result is still Success.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("Tekmar TH DoCommand C:"+command+" P:"+(parameters.Length>0?parameters[0]:""));

            if (!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                if (_enabledPin) if (!processUiInputsPinCode(command, parameters)) return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                switch (command)
                {
                    case "select":
                        // "12" gives 12. Text that is not a number, or a value beyond the Int16
                        // range, throws and is caught below. The field is assigned before the
                        // lookup, so an unknown key stays selected and later mode and fan commands
                        // fail in the same way until a valid select.
                        _currentDevice = Convert.ToInt16(parameters[0]);
                        onUpdateSelected();
                        break;
                    case "off":
                        updateMode("off");
                        break;
                    case "heat":
                        updateMode("heat");
                        break;
                    case "cool":
                        updateMode("cool");
                        break;
                    // "auto" and "on" are fan commands, while "off", "heat" and "cool" are modes.
                    case "auto":
                        updateFan("auto");
                        break;
                    case "on":
                        updateFan("on");
                        break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Sends the mode for the selected device through the gateway, then redraws the detail
        /// panel from that device's properties.
        /// </summary>
        private void updateMode(String mode)
        {
            _owner.setDeviceMode(_devices[_currentDevice].Device, mode);
            onUpdateSelected();
        }

        /// <summary>
        /// Same pattern as updateMode, for the fan setting.
        /// </summary>
        private void updateFan(String fan)
        {
            _owner.setDeviceFanMode(_devices[_currentDevice].Device, fan);
            onUpdateSelected();
        }

        /// <summary>
        /// Opens with only the fourth display section enabled, then draws. Connected becomes true
        /// only if both calls finish without throwing.
        /// </summary>
        public override void Connect()
        {
            onConsole("Overview Connect");

            try
            {
                // onEnd passes _enabledPin to the first two flags and its negation to the fourth;
                // here the first three flags are false.
                displaySections(false, false, false, true);

                onUpdate();
                Connected = true;
            }
            catch (Exception e)
            {
                onException("Overview Connect", e);
            }
        }

        public override void Dispose()
        {
            onConsole("Overview Dispose");
            base.Dispose();
        }

        public override void Disconnect()
        {
            onConsole("Overview Disconnect");
            base.Disconnect();
        }

        /// <summary>
        /// Hides the detail controls and all 100 list rows, then shows message in the pinCode
        /// property. It does not call Commit.
        /// </summary>
        protected override void onClear(String message)
        {
            ((PropertyValue<Boolean>)(_properties["controlsMode"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["controlsFan"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["controlsHum"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["thV"])).Value = false;
            // Clears every row slot regardless of how many devices exist.
            for (int i=0; i<100; i++) ((PropertyValue<Boolean>)(_properties[String.Format("DV{0:00}", i)])).Value = false;
            ((PropertyValue<Boolean>)(_properties["offV"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["heatV"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["coolV"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["fanAutoV"])).Value = false;
            ((PropertyValue<Boolean>)(_properties["fanOnV"])).Value = false;
            ((PropertyValue<String>)(_properties["pinCode"])).Value = message;
        }

        /// <summary>
        /// Rebuilds the sections from the PIN setting, then redraws the list. With a PIN enabled,
        /// the first two flags are set and the fourth is not; without one, only the fourth is set.
        /// </summary>
        protected override void onEnd()
        {
            onConsole("Overview handleEnd");
            displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
            onUpdate();
        }

        /// <summary>
        /// Copies the section flags into the keypad, pin, save and controls properties before
        /// anything else, so they are published even when the list is skipped.
        /// </summary>
        protected override void onUpdate()
        {
            ((PropertyValue<Boolean>)(_properties["keypad"])).Value = _showPin;
            ((PropertyValue<Boolean>)(_properties["pin"])).Value = _showCheck;
            ((PropertyValue<Boolean>)(_properties["save"])).Value = _showSave;
            ((PropertyValue<Boolean>)(_properties["controls"])).Value = _showControls;

            // With controls hidden, only the section flags are committed and no device data is
            // written.
            if (!_showControls) { Commit(); return; }

            ((PropertyValue<String>)(_properties["mainIcon"])).Value = "icClimateRegular";
            ((PropertyValue<String>)(_properties["mainStatus"])).Value = "Tekmar 482 Gateway";
            ((PropertyValue<String>)(_properties["mainTitle"])).Value = "Tekmar 482 Gateway";

            // Row index, assigned in the dictionary's enumeration order. With three devices, rows
            // 00 to 02 become visible and rows 03 onward keep whatever they held before.
            int count = 0;

            // Iterates the TekmarDevice inside each entry rather than the dictionary entries
            // themselves.
            foreach (TekmarDevice item in _devices.Values.Select(e => e.Device))
            {
                ((PropertyValue<String>)(_properties[String.Format("DL{0:00}", count)])).Value = item.Name;
                ((PropertyValue<String>)(_properties[String.Format("DS{0:00}", count)])).Value = item.displayFeedback;
                ((PropertyValue<String>)(_properties[String.Format("DB{0:00}", count)])).Value = "SELECT";
                ((PropertyValue<String>)(_properties[String.Format("DI{0:00}", count)])).Value = item.displayIcon;
                ((PropertyValue<Boolean>)(_properties[String.Format("DV{0:00}", count)])).Value = true;
                ((PropertyValue<ushort>)(_properties[String.Format("DP{0:00}", count)])).Value = (ushort)item.ID;
                count++;
            }

            // Publishes the flag and row writes made above in one batch.
            Commit();
        }

        /// <summary>
        /// Redraws the detail panel from _devices[_currentDevice]. A missing key throws before any
        /// property is written.
        /// </summary>
        void onUpdateSelected()
        {

            onConsole(String.Format("Overview onUpdateSelected {0}", _currentDevice));

            TekmarDevice item = _devices[_currentDevice].Device;

            onConsole(String.Format("Overview onUpdateSelected F:{0} SL{1} SF:{2}", item.hasFanP, item.hasSlab, item.showFan));

            // Fan controls show only when the device has a fan, has no slab, allows showing the
            // fan, and controls are visible. For example, hasFanP true with hasSlab true gives
            // false.
            var controlsFan = item.hasFanP && !item.hasSlab && item.showFan && _showControls;

            ((PropertyValue<Boolean>)(_properties["controlsMode"])).Value = _showControls;
            ((PropertyValue<Boolean>)(_properties["controlsFan"])).Value = controlsFan;
            ((PropertyValue<Boolean>)(_properties["controlsHum"])).Value = item.hasHum && item.showHumidity && _showControls;
            ((PropertyValue<Boolean>)(_properties["thV"])).Value = _showControls;

            ((PropertyValue<String>)(_properties["mainIcon"])).Value = item.displayIcon;
            ((PropertyValue<String>)(_properties["mainStatus"])).Value = item.displayFeedback;
            ((PropertyValue<String>)(_properties["mainTitle"])).Value = item.Name;
            ((PropertyValue<String>)(_properties["pinCode"])).Value = _showPin?_pinCode:item.Type.ToString();

            ((PropertyValue<Boolean>)(_properties["heatenabled"])).Value = item.isHeat;
            ((PropertyValue<Boolean>)(_properties["coolenabled"])).Value = item.isCool;
            ((PropertyValue<Boolean>)(_properties["autoenabled"])).Value = item.isAuto;

            ((PropertyValue<Boolean>)(_properties["offV"])).Value = _showControls;
            ((PropertyValue<String>)(_properties["offI"])).Value = (item.Mode == tkmMode.Off) ? "icCheckboxOn" : "icCheckboxOff";
            ((PropertyValue<Boolean>)(_properties["heatV"])).Value = ((item.hasHeat || item.hasSlab) && _showControls);
            ((PropertyValue<String>)(_properties["heatI"])).Value = (item.Mode == tkmMode.Heat) ? "icCheckboxOn" : "icCheckboxOff";

            ((PropertyValue<Boolean>)(_properties["coolV"])).Value = item.hasCool && _showControls;
            ((PropertyValue<String>)(_properties["coolI"])).Value = (item.Mode == tkmMode.Cool) ? "icCheckboxOn" : "icCheckboxOff";

            ((PropertyValue<Boolean>)(_properties["fanAutoV"])).Value = controlsFan;
            ((PropertyValue<String>)(_properties["fanAutoI"])).Value = (item.Fan == 0) ? "icCheckboxOn" : "icCheckboxOff";
            ((PropertyValue<Boolean>)(_properties["fanOnV"])).Value = controlsFan;
            ((PropertyValue<String>)(_properties["fanOnI"])).Value = (item.Fan != 0) ? "icCheckboxOn" : "icCheckboxOff";

            // These three values are only written to the console below.
            var hMin = item.displayHeat.MinValue;
            var hMax = item.displayHeat.MaxValue;
            var hStep = item.displayHeat.StepSize;

            onConsole(String.Format("********* {0} {1} {2} {3}", hMin, hMax, hStep, item.Scale));

            // The cast only succeeds when item.Scale matches the _scale the setpoint properties
            // were created with: true needs ushort, false needs double. slabS is not written here.
            if (item.Scale)
            {
                ((PropertyValue<ushort>)(_properties["heatS"])).Value = (ushort)item.Heat;
                ((PropertyValue<ushort>)(_properties["coolS"])).Value = (ushort)item.Cool;
            }
            else
            {
                ((PropertyValue<Double>)(_properties["heatS"])).Value = item.Heat;
                ((PropertyValue<Double>)(_properties["coolS"])).Value = item.Cool;
            }

            ((PropertyValue<String>)(_properties["humidity"])).Value = String.Format("{0}%", item.HumRel);

            ((PropertyValue<String>)(_properties["topLeftIcon"])).Value = item.displayIcon;
            ((PropertyValue<String>)(_properties["tempTitle"])).Value = item.displayMessage;

            ((PropertyValue<String>)(_properties["modeIcon"])).Value = item.displayIcon;
            ((PropertyValue<Double>)(_properties["currentTemp"])).Value = item.currentTemp;
            ((PropertyValue<String>)(_properties["tempLabel"])).Value = "^CurrentTemp";
            ((PropertyValue<String>)(_properties["tempUnits"])).Value = item.Scale?"Fahrenheit":"Celsius";

            // Publishes all detail-panel writes in one batch.
            Commit();
        }
    }
}
