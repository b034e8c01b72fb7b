/*
 * Drives one thermostat control on a device UI for an owner, with setpoints of type T, where only
 * long and double get typed handling. The constructor builds every property, saved-value and
 * action name from the thermostat type. A typical order is: establishAttributes seeds the saved
 * values, establishProperties creates the owner's properties, retrieveAttributes reloads setpoints
 * and mode, establishActions wires the actions, createUI emits markup, and initializeUI and
 * updateUI push values. The three setpoints and the mode live in private fields and are copied to
 * the owner's configuration store and its properties. Setpoint changes that come in through
 * actions pass through the handle methods, which save the value, show it and raise a callback.
 */
using System;
using System.Collections.Generic;

using Crestron;
using Crestron.SimplSharp;

using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.SDK;

namespace SOLNOTEC.SDK.Extension {
    /// <summary>
    /// Long and double are the only T types with typed branches: for long the ranges are read as
    /// Fahrenheit and for double as Celsius. With any other T, retrieveAttributes loads no
    /// setpoints, establishProperties keeps zero ranges, and setAutoDual's double unboxing throws
    /// InvalidCastException.
    /// </summary>
    public class CPLLCSDKExtensionUIThermostat<T> {

        //--------------------------------------------------------------------------
        // CALLBACKS
        //--------------------------------------------------------------------------

        public Action<string> onConsole;
        /// <summary>
        /// Receives a message and the exception when the get action's handler throws.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Each of these three callbacks gets the new value after it has been stored, saved and
        /// shown. Only the handle methods raise them, so when setAutoDual changes cool,
        /// onCoolSetpointChanged is not raised.
        /// </summary>
        public Action<T> onHeatSetpointChanged;
        public Action<T> onCoolSetpointChanged;
        public Action<T> onAutoSetpointChanged;

        //--------------------------------------------------------------------------
        // PROPERTIES
        //--------------------------------------------------------------------------

        private ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// The type text is used in log lines and as the parameter key of the get action, and it is
        /// also the source of the name key.
        /// </summary>
        private string _thermoType { get; set; }
        /// <summary>
        /// When false, the establish and UI methods return early. retrieveAttributes still loads
        /// the saved values, but it skips setMode.
        /// </summary>
        private bool _needsThermo { get; set; }
        /// <summary>
        /// Set only by establishProperties and written literally into createUI's markup, so until
        /// then it is null and the markup gets an empty units attribute.
        /// </summary>
        private string _units { get; set; }

        private string _iconLeft { get; set; }
        /// <summary>
        /// The last mode icon chosen by enableMode. It is kept when a flag combination matches none
        /// of its rules.
        /// </summary>
        private string _iconCenter { get; set; }

        // configuration io names
        public string ioThermoSaveHeat { get; set; }
        public string ioThermoSaveCool { get; set; }
        public string ioThermoSaveAuto { get; set; }
        /// <summary>
        /// Saves the mode in lowercase form when it comes through setMode.
        /// </summary>
        public string ioThermoSaveMode { get; set; }

        public string ioThermoSaveHeatEnabled { get; set; }
        public string ioThermoSaveCoolEnabled { get; set; }
        public string ioThermoSaveAutoEnabled { get; set; }

        /// <summary>
        /// The heat range bounds the heat setpoint, the auto setpoint and the current-temperature
        /// value. The cool range bounds only the cool setpoint and is shifted up by one.
        /// </summary>
        public string prThermoRangeH { get; set; }
        public string prThermoRangeC { get; set; }

        /// <summary>
        /// Holds the current temperature shown on the control, written by setTemperature,
        /// initializeUI and updateUI.
        /// </summary>
        public string prThermoValue { get; set; }
        public string prThermoVisible { get; set; }
        public string prThermoLabel { get; set; }

        // thermostat names
        public string prThermoIconLeft { get; set; }
        public string prThermoIconMode { get; set; }
        public string prThermoTitle { get; set; }
        public string prThermoHeat { get; set; }
        public string prThermoCool { get; set; }
        public string prThermoAuto { get; set; }
        public string prThermoHeatEnabled { get; set; }
        public string prThermoCoolEnabled { get; set; }
        public string prThermoAutoEnabled { get; set; }

        public string prThermoTempLabel { get; set; }

        // action names
        public string acThermoGet { get; set; }
        public string acThermoSet { get; set; }
        public string acThermoSetHeat { get; set; }
        public string acThermoSetCool { get; set; }
        public string acThermoSetAuto { get; set; }

        // thermostat data
        private T _setPointHeat { get; set; }
        private T _setPointCool { get; set; }
        private T _setPointAuto { get; set; }
        /// <summary>
        /// Switched on by the get action to decide which setpoint an incoming value changes. It is
        /// lowercase after setMode, but retrieveAttributes first assigns the stored string as it
        /// is.
        /// </summary>
        private string _setPointMode { get; set; }

        //--------------------------------------------------------------------------
        // CONSTRUCTOR
        //--------------------------------------------------------------------------

        public CPLLCSDKExtensionUIThermostat(ICPLLCOwner owner, string thermoType, bool isNeeded = true) {
            _owner = owner;
            _thermoType = thermoType;
            _needsThermo = isNeeded;

            // Every name below is a prefix, this key and a suffix. For example, key K gives the
            // heat property thKSH, the saved heat name thKSTH and the action setThKSH. Two
            // thermostats on one owner whose types give the same key would therefore share
            // properties, saved values and actions.
            string key = CPLLCSDKUIX.uiRemoveSpaces(_thermoType);

            this.prThermoIconLeft = "th" + key + "IL";
            this.prThermoIconMode = "th" + key + "IM";
            this.prThermoTitle = "th" + key + "T";
            this.prThermoHeat = "th" + key + "SH";
            this.prThermoCool = "th" + key + "SC";
            this.prThermoAuto = "th" + key + "SA";
            this.prThermoHeatEnabled = "th" + key + "SHE";
            this.prThermoCoolEnabled = "th" + key + "SCE";
            this.prThermoAutoEnabled = "th" + key + "SAE";
            this.prThermoTempLabel = "th" + key + "LT";

            this.ioThermoSaveHeat = "th" + key + "STH";
            this.ioThermoSaveCool = "th" + key + "STC";
            this.ioThermoSaveAuto = "th" + key + "STA";
            this.ioThermoSaveMode = "th" + key + "SM";

            this.prThermoRangeH = "th" + key + "RH";
            this.prThermoRangeC = "th" + key + "RC";

            this.prThermoValue = "th" + key + "N";
            this.prThermoVisible = "th" + key + "V";
            this.prThermoLabel = "th" + key + "L";

            // Registered in establishActions as the get action, whose parameter is named by the
            // thermostat type.
            this.acThermoGet = "sl" + key;
            this.acThermoSet = "setTh" + key + "N";
            this.acThermoSetHeat = "setTh" + key + "SH";
            this.acThermoSetCool = "setTh" + key + "SC";
            this.acThermoSetAuto = "setTh" + key + "SA";
        }

        //--------------------------------------------------------------------------
        // Save to the device io file
        //--------------------------------------------------------------------------

        public void establishAttributes(T value) {
            // Seeds all three setpoints with the same default and the mode with "off" in the
            // owner's nd store, under the names that retrieveAttributes reads back.
            _owner.nd.addData(this.ioThermoSaveHeat, value);
            _owner.nd.addData(this.ioThermoSaveCool, value);
            _owner.nd.addData(this.ioThermoSaveAuto, value);
            _owner.nd.addData(this.ioThermoSaveMode, "off");
        }

        public void retrieveAttributes() {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{_thermoType}] retrieveAttributes {_needsThermo}");
            // The check works before any value is loaded because for a value type the field holds
            // default(T), for example 0L for long or 0.0 for double, whose runtime type matches T.
            // Convert.ChangeType then turns the stored number into T.
            if (_setPointHeat is long) {
                _setPointHeat = (T)Convert.ChangeType(_owner.nd.getLong(this.ioThermoSaveHeat), typeof(T));
                _setPointCool = (T)Convert.ChangeType(_owner.nd.getLong(this.ioThermoSaveCool), typeof(T));
                _setPointAuto = (T)Convert.ChangeType(_owner.nd.getLong(this.ioThermoSaveAuto), typeof(T));
            } else if (_setPointHeat is double) {
                _setPointHeat = (T)Convert.ChangeType(_owner.nd.getDouble(this.ioThermoSaveHeat), typeof(T));
                _setPointCool = (T)Convert.ChangeType(_owner.nd.getDouble(this.ioThermoSaveCool), typeof(T));
                _setPointAuto = (T)Convert.ChangeType(_owner.nd.getDouble(this.ioThermoSaveAuto), typeof(T));
            }
            // The mode is read as a string for every T, even when neither numeric branch ran.
            _setPointMode = _owner.nd.getString(this.ioThermoSaveMode);
            // setMode writes the enable flags and icon into the owner's properties, so
            // establishProperties must already have run. It also saves the lowercased mode back.
            if (_needsThermo) {
                this.setMode(_setPointMode);
            }
        }

        //--------------------------------------------------------------------------
        // Establish Thermostat properties on initialization
        //--------------------------------------------------------------------------

        public void establishProperties(T min, T max, T step) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{_thermoType}] establishProperties {_needsThermo} {min}:{max}:{step}");
            if (!_needsThermo) {
                return;
            }
            // These zero ranges stay in place when T is neither long nor double.
            var limitsH = new DriverEntityValueRange(0d, 0d, 0d);
            var limitsC = new DriverEntityValueRange(0d, 0d, 0d);
            if(min is long) {
                limitsH = new DriverEntityValueRange((long)(object)min, (long)(object)max, (long)(object)step);
                // The cool range is the heat range moved up by one degree, for example min 60, max
                // 90 and step 1 give heat 60..90 and cool 61..91. This leaves room for setAutoDual
                // to place cool one above heat.
                limitsC = new DriverEntityValueRange((long)(object)min + 1, (long)(object)max + 1, (long)(object)step);
                _units = "Fahrenheit";
            } else if (min is double) {
                limitsH = new DriverEntityValueRange((double)(object)min, (double)(object)max, (double)(object)step);
                limitsC = new DriverEntityValueRange((double)(object)min + 1, (double)(object)max + 1, (double)(object)step);
                _units = "Celsius";
            }
            // Each range property is given a value as soon as it is created, because the setpoint
            // and value properties below name these ranges by their property name.
            _owner.Properties[this.prThermoRangeH] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, this.prThermoRangeH, null, null, null, null, false, true, false);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[this.prThermoRangeH]).Value = limitsH;
            _owner.Properties[this.prThermoRangeC] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, this.prThermoRangeC, null, null, null, null, false, true, false);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[this.prThermoRangeC]).Value = limitsC;
            _owner.Properties[this.prThermoIconLeft] = new SOLNOTECProperty<string>(_owner.Entity, this.prThermoIconLeft, null, null, null, null, false, true, false);
            _owner.Properties[this.prThermoIconMode] = new SOLNOTECProperty<string>(_owner.Entity, this.prThermoIconMode, null, null, null, null, false, true, false);
            _owner.Properties[this.prThermoTitle] = new SOLNOTECProperty<string>(_owner.Entity, this.prThermoTitle, null, null, null, null, false, true, false);
            // Heat, auto and the current value are bound to the heat range, and cool to the cool
            // range.
            _owner.Properties[this.prThermoHeat] = new SOLNOTECProperty<T>(_owner.Entity, this.prThermoHeat, this.prThermoRangeH, null, null, null, false, true, false);
            _owner.Properties[this.prThermoCool] = new SOLNOTECProperty<T>(_owner.Entity, this.prThermoCool, this.prThermoRangeC, null, null, null, false, true, false);
            _owner.Properties[this.prThermoAuto] = new SOLNOTECProperty<T>(_owner.Entity, this.prThermoAuto, this.prThermoRangeH, null, null, null, false, true, false);
            _owner.Properties[this.prThermoHeatEnabled] = new SOLNOTECProperty<bool>(_owner.Entity, this.prThermoHeatEnabled, null, null, null, null, false, true, false);
            _owner.Properties[this.prThermoCoolEnabled] = new SOLNOTECProperty<bool>(_owner.Entity, this.prThermoCoolEnabled, null, null, null, null, false, true, false);
            _owner.Properties[this.prThermoAutoEnabled] = new SOLNOTECProperty<bool>(_owner.Entity, this.prThermoAutoEnabled, null, null, null, null, false, true, false);
            _owner.Properties[this.prThermoValue] = new SOLNOTECProperty<T>(_owner.Entity, this.prThermoValue, this.prThermoRangeH, null, null, null, false, true, false);
            _owner.Properties[this.prThermoVisible] = new SOLNOTECProperty<bool>(_owner.Entity, this.prThermoVisible, null, null, null, null, false, true, false);
            _owner.Properties[this.prThermoLabel] = new SOLNOTECProperty<string>(_owner.Entity, this.prThermoLabel, null, null, null, null, false, true, false);
        }

        //--------------------------------------------------------------------------
        // ESTABLISH ACTIONS
        //--------------------------------------------------------------------------

        public void establishActions() {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] establishActions");
            if (!_needsThermo) {
                return;
            }
            onConsole?.Invoke($"{this.acThermoGet}  {this.acThermoSet}");
            // Each action name is removed from the owner's actions before it is added again, so
            // calling this method again registers new actions instead of adding more handlers to
            // old ones.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.acThermoGet);
            // The get action takes one value in degrees within the heat range, keyed by the
            // thermostat type, and sends it to the setpoint that matches the current mode.
            SOLNOTECAction.get<T>(_owner.Entity, _owner.Actions, this.acThermoGet,  $"{_thermoType}",  $"{_thermoType}", "Degrees", this.prThermoRangeH).onExecuted += (n, v) => {
                try {
                    onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] establishActions get");
                    T value = v[_thermoType].GetValue<T>();
                	// In "off" the value is dropped. Any mode with no case, "autod" included, also
                	// leaves every setpoint unchanged.
                	switch (_setPointMode) {
                	    case "off":
                	        break;
                	    case "heat":
                	        handleHeatSetpoint(value);
                	        break;
                	    case "cool":
                	        handleCoolSetpoint(value);
                	        break;
                	    case "autos":
                	        handleAutoSetpoint(value);
                	        break;
                	}
                } catch (Exception e) {
                    // Failures in reading the parameter or in the setpoint handler end up here
                    // instead of leaving the handler.
                    onException.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] establishActions get", e);
                }
            };
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.acThermoSetHeat);
            // The three set actions read the parameter named "value" and pass it directly to their
            // setpoint handler, with no mode check and no try block.
            SOLNOTECAction.set<T>(_owner.Entity, _owner.Actions, this.acThermoSetHeat).onExecuted += (n, v) => {
                handleHeatSetpoint(v["value"].GetValue<T>());
            };
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.acThermoSetCool);
            SOLNOTECAction.set<T>(_owner.Entity, _owner.Actions, this.acThermoSetCool).onExecuted += (n, v) => {
                handleCoolSetpoint(v["value"].GetValue<T>());
            };
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.acThermoSetAuto);
            SOLNOTECAction.set<T>(_owner.Entity, _owner.Actions, this.acThermoSetAuto).onExecuted += (n, v) => {
                handleAutoSetpoint(v["value"].GetValue<T>());
            };
        }

        //--------------------------------------------------------------------------
        // setting the setpoint values, by UI or by programming
        //--------------------------------------------------------------------------

        private void handleHeatSetpoint(T value) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] setHeat {value}");
            // The order is: store the field, save it as text in the configuration controller, show
            // it on the property, then notify. A long 72 is saved as "72".
            _setPointHeat = value;
            // Saved under the same name that retrieveAttributes reads, so the value survives a
            // reload.
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.ioThermoSaveHeat, $"{_setPointHeat}");
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoHeat]).Value = _setPointHeat;
            onHeatSetpointChanged?.Invoke(_setPointHeat);
        }

        private void handleCoolSetpoint(T value) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] setCool {value}");
            _setPointCool = value;
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.ioThermoSaveCool, $"{_setPointCool}");
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoCool]).Value = _setPointCool;
            onCoolSetpointChanged?.Invoke(_setPointCool);
        }

        private void handleAutoSetpoint(T value) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] setAuto {value}");
            _setPointAuto = value;
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.ioThermoSaveAuto, $"{_setPointAuto}");
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoAuto]).Value = _setPointAuto;
            onAutoSetpointChanged?.Invoke(_setPointAuto);
        }
        
        //--------------------------------------------------------------------------
        // Establish Events
        //--------------------------------------------------------------------------

        public void establishEvents() {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] establishEvents");
            if (!_needsThermo) {
                return;
            }
        }

        //--------------------------------------------------------------------------
        // create the UI strings
        //--------------------------------------------------------------------------

        public string createUI(int thermoNumber) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] createUi {_needsThermo}");
            if (!_needsThermo) {
                return "";
            }
            // The format "00" pads the number to at least two digits: 3 gives thermo03, while 123
            // stays thermo123.
            string id = $"thermo{thermoNumber:00}";
            // The triple braces produce a literal {name} around each property name, for example
            // {thKSH}. Each line ends with "\n\r", and its padding is 15 or 20 spaces. When the
            // control is not needed, an empty string is returned, so callers can concatenate the
            // results.
            return
                   $"{" ",15}<thermostat id=\"{id}\"  toplefticon=\"{{{this.prThermoIconLeft}}}\" title=\"{{{this.prThermoTitle}}}\"\n\r" +
                   $"{" ",20}setpointheat=\"{{{this.prThermoHeat}}}\" setpointcool=\"{{{this.prThermoCool}}}\" setpointauto=\"{{{this.prThermoAuto}}}\"\n\r" +
                   $"{" ",20}heatmodeenabled=\"{{{this.prThermoHeatEnabled}}}\" coolmodeenabled=\"{{{this.prThermoCoolEnabled}}}\" automodeenabled=\"{{{this.prThermoAutoEnabled}}}\"\n\r" +
                   $"{" ",20}currenttemperature=\"{{{this.prThermoValue}}}\" currenttemperaturelabel=\"{{{this.prThermoLabel}}}\" temperatureunits=\"{_units}\"\n\r" +
                   $"{" ",20}modeicon=\"{{{this.prThermoIconMode}}}\"  visible=\"{{{this.prThermoVisible}}}\" />\n\r";
        }

        public void setMode(string mode) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] setMode [{mode}]");
            // Mode must not be null. Matching is case-insensitive, for example "Heat" becomes
            // "heat". An unknown mode changes no flags or icon, but it is still stored and saved.
            _setPointMode = mode.ToLower();
            switch (_setPointMode) {
                case "off":
                    this.setOff();
                    break;
                case "heat":
                    this.setHeat();
                    break;
                case "cool":
                    this.setCool();
                    break;
                case "autod":
                    this.setAutoDual();
                    break;
                case "autos":
                    this.setAutoSingle();
                    break;
            }
            // The mode is saved after the flags are applied, for every input, including ones that
            // matched no case.
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.ioThermoSaveMode, _setPointMode);
        }

        /// <summary>
        /// The wrappers pass heat, cool and auto flags to enableMode: one flag for each single mode
        /// and none for off.
        /// </summary>
        public void setOff() {
            this.enableMode(false, false, false);
        }

        public void setHeat() {
            this.enableMode(true, false, false);
        }

        public void setCool() {
            this.enableMode(false, true, false);
        }

        public void setAutoSingle() {
            this.enableMode(false, false, true);
        }

        /// <summary>
        /// Dual auto turns on both the heat and cool setpoints. If heat is not below cool, cool is
        /// set one above heat, saved and shown. For example, heat 72 and cool 70 gives cool 73.
        /// </summary>
        public void setAutoDual() {
            // Branches on the field's runtime type the same way as retrieveAttributes. The else
            // branch unboxes the values as double. Heat is never changed here, and no change
            // callback is raised.
            if (_setPointHeat is long) {
                var sh = (long)(object)_setPointHeat;
                var sc = (long)(object)_setPointCool;
                if (sh >= sc) {
                    sc = sh + 1;
                    _setPointCool = (T)Convert.ChangeType(sc, typeof(T));
                    CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.ioThermoSaveCool, $"{_setPointCool}");
                    ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoCool]).Value = _setPointCool;
                }
            } else {
                var sh = (double)(object)_setPointHeat;
                var sc = (double)(object)_setPointCool;
                if (sh >= sc) {
                    sc = sh + 1;
                    _setPointCool = (T)Convert.ChangeType(sc, typeof(T));
                    CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.ioThermoSaveCool, $"{_setPointCool}");
                    ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoCool]).Value = _setPointCool;
                }
            }
            // Dual auto enables heat and cool but not the single auto setpoint, which enableMode
            // shows with the generic-on icon.
            this.enableMode(true, true, false);
        }

        private void enableMode(bool heat, bool cool, bool auto) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] enableMode {heat}:{cool}:{auto}");
            // The three flags and the icon are written inside one batched-update scope from the
            // owner's PropertyChangeTracker, and the scope closes when the using block ends.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate()) {
                ((SOLNOTECProperty<bool>)_owner.Properties[this.prThermoHeatEnabled]).Value = heat;
                // Icon rules: heat alone shows heating, cool alone shows cooling, auto alone or
                // heat with cool shows generic-on, and no flags shows close. For example,
                // setAutoDual's flags (true, true, false) give icGenericDeviceOn.
                if (heat && !cool && !auto) _iconCenter = "icHeatingRegular";
                ((SOLNOTECProperty<bool>)_owner.Properties[this.prThermoCoolEnabled]).Value = cool;
                if (!heat && cool && !auto) _iconCenter = "icCoolingRegular";
                ((SOLNOTECProperty<bool>)_owner.Properties[this.prThermoAutoEnabled]).Value = auto;
                if (!heat && !cool && auto) _iconCenter = "icGenericDeviceOn";
                if (heat && cool && !auto) _iconCenter = "icGenericDeviceOn";
                if (!heat && !cool && !auto) _iconCenter = "icClose";
                ((SOLNOTECProperty<string>)_owner.Properties[this.prThermoIconMode]).Value = _iconCenter;
            }
        }

        /// <summary>
        /// Unlike updateUI, this method writes the current temperature without checking whether the
        /// control is needed, so the property must exist.
        /// </summary>
        public void setTemperature(T temperature) {
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoValue]).Value = temperature;
        }
        
        //--------------------------------------------------------------------------
        // initialization and updates
        //--------------------------------------------------------------------------

        public void initializeUI(string thermoLabel, T value) {
            // The setpoints shown come from the fields, so retrieveAttributes should run first.
            // Otherwise the control shows default(T). Mode flags and visibility are not set here.
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{this._thermoType}] initializeUI {_needsThermo}:{thermoLabel} {value}");
            if (!_needsThermo) {
                return;
            }
            ((SOLNOTECProperty<string>)_owner.Properties[this.prThermoLabel]).Value = thermoLabel;
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoValue]).Value = value;
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoHeat]).Value = _setPointHeat;
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoCool]).Value = _setPointCool;
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoAuto]).Value = _setPointAuto;
        }

        /// <summary>
        /// Sets visibility and the current temperature together.
        /// </summary>
        public void updateUI(T value, bool visible = true, bool enabled = true) {
            onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat updateUI {_needsThermo}:{value}:{visible}");
            if (!_needsThermo) {
                return;
            }
            ((SOLNOTECProperty<bool>)_owner.Properties[this.prThermoVisible]).Value = visible;
            ((SOLNOTECProperty<T>)_owner.Properties[this.prThermoValue]).Value = value;
        }

    }
}
