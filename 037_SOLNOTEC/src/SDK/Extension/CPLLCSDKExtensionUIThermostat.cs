/*
 * Drives one thermostat panel on a driver entity, with setpoints of type T handled as long or
 * double. The constructor derives every attribute, property and action name from the space-free
 * thermo type. establishAttributes, establishProperties and establishActions then register stored
 * values, read-only properties and actions on the owner. The heat, cool and auto set actions, and
 * the get action according to the mode, pass through proc_HeatSave, proc_CoolSave or
 * proc_AutoSave, which store, persist, publish and announce a setpoint. setMode and proc_Icons
 * keep the enabled flags and mode icon in step. They need establishProperties to have run first,
 * as do initializeUI, updateUI and setTemperature.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{

    // https://help.crestron.com/uiBuilder/UI_Builder_Profile.html

    public class CPLLCSDKExtensionUIThermostat <T>
    {
        // Public

        public Action<string> onConsole;
        /// <summary>
        /// Receives a message and the exception when eventThermoGet fails. It is invoked without a
        /// null check, so it must be assigned before the get action can fire.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Raised last in each save path, after the setpoint has been stored, persisted and written
        /// to its property, so a handler reading the property sees the new value. The cool and auto
        /// callbacks follow the same order.
        /// </summary>
        public Action<T> onHeatSetpointChanged;
        public Action<T> onCoolSetpointChanged;
        public Action<T> onAutoSetpointChanged;

        // Private

        ICPLLCOwner _owner;
        /// <summary>
        /// Kept with its spaces: it labels the get action and is the dictionary key eventThermoGet
        /// reads. Property and action names use the space-free form instead.
        /// </summary>
        string      _thermoType;
        /// <summary>
        /// When false, the establish methods, createUI, initializeUI, updateUI and
        /// retrieveAttributes' call to setMode only log and return, so no properties or actions
        /// exist for this panel.
        /// </summary>
        bool        _isNeeded;
        /// <summary>
        /// Holds "long" or "double" once establishProperties has matched T. createUI copies it into
        /// the value row's format; before that it is null and string.Format writes nothing there.
        /// </summary>
        string      _valueType;
        /// <summary>
        /// Icon name chosen by proc_Icons from the enabled-flag combination and then written to the
        /// mode icon property.
        /// </summary>
        string      _thermoIcon;
        /// <summary>
        /// The runtime type of these values decides which attribute getter retrieveAttributes uses
        /// and which branch setAutoDual takes.
        /// </summary>
        T           _heat,
                    _cool,
                    _auto;
        /// <summary>
        /// Set raw by retrieveAttributes and lowercased by setMode. eventThermoGet compares it
        /// against lowercase names, so the casing matters there.
        /// </summary>
        string      _mode;

        // Constructor

        public CPLLCSDKExtensionUIThermostat (ICPLLCOwner owner, string thermoType, bool isNeeded = true)
        {
            // Owner and type are stored before any name is built, because the derivation below
            // reads the type back through API_GetThermoType.
            API_SetOwner (owner);
            API_SetThermoType (thermoType);
            API_SetIsNeeded (isNeeded);

            // For a thermo type of "Living Room" this gives "LivingRoom", so the names below
            // become, for example, prLivingRoomHeat and acSetLivingRoomCool. A null thermo type
            // makes Replace throw here.
            string thermoType_ = CPLLCSDKUIX.uiRemoveSpaces (API_GetThermoType ());

            prThermoIconLeft   = "pr" + thermoType_ + "IconLeft";
            prThermoIconMode   = "pr" + thermoType_ + "IconMode";
            prThermoTitle      = "pr" + thermoType_ + "Title";

            prThermoHeat       = "pr" + thermoType_ + "Heat";
            prThermoCool       = "pr" + thermoType_ + "Cool";
            prThermoAuto       = "pr" + thermoType_ + "Auto";

            prThermoHeatEnabled = "pr" + thermoType_ + "HeatEnabled";
            prThermoCoolEnabled = "pr" + thermoType_ + "CoolEnabled";
            prThermoAutoEnabled = "pr" + thermoType_ + "AutoEnabled";

            prThermoTempLabel  = "pr" + thermoType_ + "TempLabel";

            // These attribute keys also start with "pr", for example prLivingRoomSaveHeat. The
            // same keys are used for seeding, for reading back and for CPLLCIO.SaveValue.
            ioThermoSaveHeat    = "pr" + thermoType_ + "SaveHeat";
            ioThermoSaveCool    = "pr" + thermoType_ + "SaveCool";
            ioThermoSaveAuto    = "pr" + thermoType_ + "SaveAuto";
            ioThermoSaveMode    = "pr" + thermoType_ + "SaveMode";
            prThermoRangeH      = "pr" + thermoType_ + "RangeH";
            prThermoRangeC      = "pr" + thermoType_ + "RangeC";
            prThermoValue       = "pr" + thermoType_ + "Value";
            prThermoVisible     = "pr" + thermoType_ + "Visible";
            prThermoLabel       = "pr" + thermoType_ + "Label";
            // The get action is named acGet plus the type, while each set action puts the setpoint
            // name after the type, as in acSetLivingRoomAuto.
            acThermoGet         = "acGet" + thermoType_;
            acThermoSet         = "acSet" + thermoType_ + "Value";
            acThermoSetHeat     = "acSet" + thermoType_ + "Heat";
            acThermoSetCool     = "acSet" + thermoType_ + "Cool";
            acThermoSetAuto     = "acSet" + thermoType_ + "Auto";
        }

        // Methods

        ICPLLCOwner API_GetOwner ()
        {
            return _owner;
        }

        void API_SetOwner (ICPLLCOwner owner)
        {
            _owner = owner;
        }

        string API_GetThermoType ()
        {
            return _thermoType;
        }

        void API_SetThermoType (string type)
        {
            _thermoType = type;
        }

        bool API_GetIsNeeded ()
        {
            return _isNeeded;
        }

        void API_SetIsNeeded (bool value)
        {
            _isNeeded = value;
        }

        string API_GetValueType ()
        {
            return _valueType;
        }

        void API_SetValueType (string type)
        {
            _valueType = type;
        }

        string API_GetThermoIcon ()
        {
            return _thermoIcon;
        }

        void API_SetThermoIcon (string icon)
        {
            _thermoIcon = icon;
        }

        /// <summary>
        /// All names are public and settable, but each is read when its attribute, property or
        /// action is registered. Changing one after the establish methods leaves the registered
        /// entry under the old name.
        /// </summary>
        public string ioThermoSaveHeat      { get; set; }
        public string ioThermoSaveCool      { get; set; }
        public string ioThermoSaveAuto      { get; set; }
        public string ioThermoSaveMode      { get; set; }
        public string ioThermoSaveHeatEnabled { get; set; }
        public string ioThermoSaveCoolEnabled { get; set; }
        public string ioThermoSaveAutoEnabled { get; set; }
        public string prThermoRangeH        { get; set; }
        public string prThermoRangeC        { get; set; }
        public string prThermoValue         { get; set; }
        public string prThermoVisible       { get; set; }
        public string prThermoLabel         { get; set; }
        public string prThermoIconLeft      { get; set; }
        public string prThermoIconMode      { get; set; }
        public string prThermoTitle         { get; set; }
        public string prThermoHeat          { get; set; }
        public string prThermoCool          { get; set; }
        public string prThermoAuto          { get; set; }
        public string prThermoHeatEnabled   { get; set; }
        public string prThermoCoolEnabled   { get; set; }
        public string prThermoAutoEnabled   { get; set; }
        public string prThermoTempLabel     { get; set; }
        public string acThermoGet           { get; set; }
        public string acThermoSet           { get; set; }
        public string acThermoSetHeat       { get; set; }
        public string acThermoSetCool       { get; set; }
        public string acThermoSetAuto       { get; set; }

        T API_GetHeat()
        {
            return _heat;
        }

        void API_SetHeat(T value)
        {
            _heat = value;
        }

        T API_GetCool()
        {
            return _cool;
        }

        void API_SetCool(T value)
        {
            _cool = value;
        }

        T API_GetAuto()
        {
            return _auto;
        }

        void API_SetAuto(T value)
        {
            _auto = value;
        }


        string API_GetMode()
        {
            return _mode;
        }

        void API_SetMode(string mode)
        {
            _mode = mode;
        }

        /// <summary>
        /// Seeds all three setpoints with the same value and the mode with "off".
        /// retrieveAttributes later reads these back under the same keys.
        /// </summary>
        public void establishAttributes (T value)
        {
            API_GetOwner().Attributes.addData<T> (ioThermoSaveHeat, value);
            API_GetOwner().Attributes.addData<T> (ioThermoSaveCool, value);
            API_GetOwner().Attributes.addData<T> (ioThermoSaveAuto, value);
            API_GetOwner().Attributes.addData<string> (ioThermoSaveMode, "off");
        }

        /// <summary>
        /// Loads the persisted setpoints and mode into the fields and, when the panel is needed,
        /// replays the mode through setMode so flags and icon match it.
        /// </summary>
        public void retrieveAttributes ()
        {
            onConsole?.Invoke (string.Format("\r\nvoid retrieveAttributes () {0} {1}", API_GetThermoType (), API_GetIsNeeded ()));

            // Tests the current heat value's runtime type, so for T long the default 0L selects
            // getLong. For any other T neither branch runs and the setpoints keep their in-memory
            // values.
            if (API_GetHeat() is long)
            {
                // Convert.ChangeType turns the boxed long back into T; for T long this is the same
                // value.
                API_SetHeat((T)Convert.ChangeType(API_GetOwner().Attributes.getLong(ioThermoSaveHeat), typeof(T)));
                API_SetCool((T)Convert.ChangeType(API_GetOwner().Attributes.getLong(ioThermoSaveCool), typeof(T)));
                API_SetAuto((T)Convert.ChangeType(API_GetOwner().Attributes.getLong(ioThermoSaveAuto), typeof(T)));
            }
            else if (API_GetHeat() is double)
            {
                API_SetHeat((T)Convert.ChangeType(API_GetOwner().Attributes.getDouble(ioThermoSaveHeat), typeof(T)));
                API_SetCool((T)Convert.ChangeType(API_GetOwner().Attributes.getDouble(ioThermoSaveCool), typeof(T)));
                API_SetAuto((T)Convert.ChangeType(API_GetOwner().Attributes.getDouble(ioThermoSaveAuto), typeof(T)));
            }

            // The mode is read regardless of T, and setMode below both lowercases it and saves it
            // again.
            API_SetMode(API_GetOwner().Attributes.getString(ioThermoSaveMode));

            // setMode lowercases its argument, so a null saved mode throws here. Its mode flags
            // and icon exist only when the panel is needed.
            if (API_GetIsNeeded ())
                setMode(API_GetMode());
        }

        /// <summary>
        /// Builds the value ranges and registers every read-only property the UI binds to. min, max
        /// and step must match T's runtime type to give a non-zero range.
        /// </summary>
        public void establishProperties (T min, T max, T step)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid establishProperties ({0} {1} {2} {3} {4})", API_GetThermoType (), API_GetIsNeeded (), min, max, step));

            if (API_GetIsNeeded () == false) 
                return;

            // Set up Driver and Test Entities

            DriverEntityValueRange range_h = new DriverEntityValueRange (0.0, 0.0, 0.0);
            DriverEntityValueRange range_c = new DriverEntityValueRange (0.0, 0.0, 0.0);

            // If T is neither long nor double, both ranges stay at 0, 0, 0 and the value type
            // stays unset.
            if (min is long)
            {
                range_h = new DriverEntityValueRange ((long)(object)min, (long)(object)max, (long)(object)step);
                // The cool range is the heat range shifted up by one, for example min 60, max 90,
                // step 1 gives heat 60 to 90 and cool 61 to 91. This keeps room for cool to sit
                // above heat.
                range_c = new DriverEntityValueRange ((long)(object)min + 1, (long)(object)max + 1, (long)(object)step);
                API_SetValueType ("long");
            }
            else if (min is double)
            {
                // Same shift for doubles: min 15.0 and max 30.0 give a cool range of 16.0 to 31.0.
                range_h = new DriverEntityValueRange ((double)(object)min, (double)(object)max, (double)(object)step);
                range_c = new DriverEntityValueRange ((double)(object)min + 1.0, (double)(object)max + 1.0, (double)(object)step);
                API_SetValueType ("double");
            }

            // Create Properties

            API_GetOwner ().Properties [prThermoRangeH] = new SOLNOTECProperty<DriverEntityValueRange> (API_GetOwner ().Entity, prThermoRangeH, null, null, null, null, false, readOnly: true);
            ((SOLNOTECProperty<DriverEntityValueRange>)API_GetOwner ().Properties [prThermoRangeH]).Value = range_h;
            API_GetOwner ().Properties [prThermoRangeC] = new SOLNOTECProperty<DriverEntityValueRange> (API_GetOwner ().Entity, prThermoRangeC, null, null, null, null, false, readOnly: true);
            ((SOLNOTECProperty<DriverEntityValueRange>)API_GetOwner ().Properties [prThermoRangeC]).Value = range_c;
            API_GetOwner ().Properties [prThermoIconLeft] = new SOLNOTECProperty<string> (API_GetOwner ().Entity, prThermoIconLeft, null, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoIconMode] = new SOLNOTECProperty<string> (API_GetOwner ().Entity, prThermoIconMode, null, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoTitle] = new SOLNOTECProperty<string> (API_GetOwner ().Entity, prThermoTitle, null, null, null, null, false, readOnly: true);
            // Heat, auto and the current value are tied to the heat range property by name, while
            // cool alone uses the shifted cool range.
            API_GetOwner ().Properties [prThermoHeat] = new SOLNOTECProperty<T> (API_GetOwner ().Entity, prThermoHeat, prThermoRangeH, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoCool] = new SOLNOTECProperty<T> (API_GetOwner ().Entity, prThermoCool, prThermoRangeC, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoAuto] = new SOLNOTECProperty<T> (API_GetOwner ().Entity, prThermoAuto, prThermoRangeH, null, null, null, false, readOnly: true);
            // The three enabled flags start unset and are filled by proc_Icons when a mode is
            // applied.
            API_GetOwner ().Properties [prThermoHeatEnabled] = new SOLNOTECProperty<bool> (API_GetOwner ().Entity, prThermoHeatEnabled, null, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoCoolEnabled] = new SOLNOTECProperty<bool> (API_GetOwner ().Entity, prThermoCoolEnabled, null, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoAutoEnabled] = new SOLNOTECProperty<bool> (API_GetOwner ().Entity, prThermoAutoEnabled, null, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoValue] = new SOLNOTECProperty<T> (API_GetOwner ().Entity, prThermoValue, prThermoRangeH, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoVisible] = new SOLNOTECProperty<bool> (API_GetOwner ().Entity, prThermoVisible, null, null, null, null, false, readOnly: true);
            API_GetOwner ().Properties [prThermoLabel] = new SOLNOTECProperty<string> (API_GetOwner ().Entity, prThermoLabel, null, null, null, null, false, readOnly: true);
        }

        /// <summary>
        /// Registers the get action and the three set actions and attaches their handlers. Each
        /// name is removed from the owner's actions before it is recreated.
        /// </summary>
        public void establishActions ()
        {
            onConsole?.Invoke ("\r\nCPLLCSDKExtensionUIThermostat " + API_GetThermoType () + " establishActions () !!!!!!!!!!!!!!!!!!!!!!\r\n");

            if (API_GetIsNeeded () == false)
                return;

            onConsole?.Invoke (acThermoGet + " / " + acThermoSet);
 
            SOLNOTECAction.Remove (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoGet);
            // The get action is labelled with the thermo type and bound to the heat range. The
            // thermo type also serves as the key eventThermoGet reads from the incoming values.
            SOLNOTECAction.get<T> (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoGet, API_GetThermoType () ?? String.Empty, API_GetThermoType (), "", prThermoRangeH, null).onExecuted += eventThermoGet;

            SOLNOTECAction.Remove (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoSetHeat);
            // Set actions are created with only a name. Their handlers read the incoming setpoint
            // under the key "value".
            SOLNOTECAction.set<T> (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoSetHeat).onExecuted += eventThermoSetHeat;

            SOLNOTECAction.Remove (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoSetCool);
            SOLNOTECAction.set<T> (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoSetCool).onExecuted += eventThermoSetCool;

            SOLNOTECAction.Remove (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoSetAuto);
            SOLNOTECAction.set<T> (API_GetOwner ().Entity, API_GetOwner ().Actions, acThermoSetAuto).onExecuted += eventThermoSetAuto;
        }

        /// <summary>
        /// Shared save path for the heat setpoint: the field is updated first, because the
        /// persisted text, the property value and the callback all read it back through
        /// API_GetHeat.
        /// </summary>
        void proc_HeatSave (T value)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid proc_HeatSave <{0}> ({1})", API_GetThermoType(), value));

            API_SetHeat(value);

            // The setpoint is persisted as its interpolated string form, so a double is written in
            // the current culture's number format.
            CPLLCIO.SaveValue (API_GetOwner ().Base.ConfigurationController, ioThermoSaveHeat, $"{API_GetHeat()}");

            ((SOLNOTECProperty<T>)API_GetOwner().Properties[prThermoHeat]).Value = API_GetHeat();

            onHeatSetpointChanged?.Invoke(API_GetHeat());
        }

        /// <summary>
        /// Same four steps as proc_HeatSave, applied to the cool setpoint, its key and its
        /// property.
        /// </summary>
        void proc_CoolSave (T value)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid proc_CoolSave <{0}> ({1})", API_GetThermoType(), value));

            API_SetCool(value);

            CPLLCIO.SaveValue (API_GetOwner ().Base.ConfigurationController, ioThermoSaveCool, $"{API_GetCool()}");

            ((SOLNOTECProperty<T>)API_GetOwner ().Properties [prThermoCool]).Value = API_GetCool ();

            onCoolSetpointChanged?.Invoke(API_GetCool());
        }

        /// <summary>
        /// Same four steps as proc_HeatSave, applied to the auto setpoint, its key and its
        /// property.
        /// </summary>
        void proc_AutoSave (T value)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid proc_AutoSave <{0}> ({1})", API_GetThermoType(), value));

            API_SetAuto(value);

            CPLLCIO.SaveValue (API_GetOwner ().Base.ConfigurationController, ioThermoSaveAuto, $"{API_GetAuto()}");

            ((SOLNOTECProperty<T>)API_GetOwner ().Properties [prThermoAuto]).Value = API_GetAuto ();

            onAutoSetpointChanged?.Invoke(API_GetAuto());
        }

        /// <summary>
        /// Only logs. No events are attached here for either value of isNeeded.
        /// </summary>
        public void establishEvents ()
        {
            onConsole?.Invoke ("\r\nCPLLCSDKExtensionUIThermostat " + API_GetThermoType () + " establishEvents () !!!!!!!!!!!!!!!!!!!!!!\r\n");

            if (API_GetIsNeeded () == false)
                return;
        }

        /// <summary>
        /// Returns a text fragment of UI profile entries for one thermostat. It contains an icon
        /// and title row, three setpoint value buttons, three hold-down buttons tied to the enabled
        /// flags, a value and label row, and the mode icon with its visibility. Doubled braces
        /// become single braces in the output, and {0} in each template inserts a space.
        /// </summary>
        public string createUI (int thermoNumber)
        {
            onConsole?.Invoke (string.Format ("\r\nstring createUI <{0} {1}>()", API_GetThermoType (), API_GetIsNeeded()));

            if (API_GetIsNeeded () == false) 
                return string.Empty;

            // The number keeps the icon id unique per thermostat, so thermoNumber 2 yields
            // svgThermo2.
            string svgThermo   = string.Format ("svgThermo{0}", thermoNumber);

            // https://icons.getbootstrap.com/icons/thermometer-half/

            return 
            string.Format (
                "      [\r\n" +
                "        {{ \"type\": \"{1}\"{0}\"icon\": {{ \"type\": \"{2}\"}}\r\n}},\r\n" +
                "        {{ \"type\": \"lblThermoTitle\"{0}\"label\": {{ \"type\": \"{3}\", \"format\": \"{{0:0}}\" }}\r\n}},\r\n" +
                "\r\n}},\r\n",
                " ", svgThermo, prThermoIconLeft, prThermoTitle) +

            string.Format (
                "      {{ \"props\": [\r\n" +
                "        {{ \"type\": \"btnDiv\"{0}\"value\": {{ \"type\": \"{1}\", \"format\": \"{{0:0}}\" }}\r\n}},\r\n" +
                "        {{ \"type\": \"btnDiv\"{0}\"value\": {{ \"type\": \"{2}\", \"format\": \"{{0:0}}\" }}\r\n}},\r\n" +
                "        {{ \"type\": \"btnDiv\"{0}\"value\": {{ \"type\": \"{3}\", \"format\": \"{{0:0}}\" }}\r\n}},\r\n" +
                "      ]}},\r\n",
                " ", prThermoHeat, prThermoCool, prThermoAuto) +

            string.Format (
                "      {{ \"props\": [\r\n" +
                "        {{ \"type\": \"btnDiv\"{0}\"format\": {{ \"type\": \"hh:down:{{0}}\" }}\"enabled\": {{ \"type\": \"{1}\", \"format\": \"{{0:0}}\" }}\"action\": {{ \"type\": \"fbThermoSetHeat\" }}\r\n}},\r\n" +
                "        {{ \"type\": \"btnDiv\"{0}\"format\": {{ \"type\": \"hh:down:{{0}}\" }}\"enabled\": {{ \"type\": \"{2}\", \"format\": \"{{0:0}}\" }}\"action\": {{ \"type\": \"fbThermoSetCool\" }}\r\n}},\r\n" +
                "        {{ \"type\": \"btnDiv\"{0}\"format\": {{ \"type\": \"hh:down:{{0}}\" }}\"enabled\": {{ \"type\": \"{3}\", \"format\": \"{{0:0}}\" }}\"action\": {{ \"type\": \"fbThermoSetAuto\" }}\r\n}},\r\n" +
                "      ]}},\r\n",
                " ", prThermoHeatEnabled, prThermoCoolEnabled, prThermoAutoEnabled) +

            string.Format (
                "        {{ \"props\": [\r\n" +
                "          {{ \"type\": \"btnLblDiv\"{0}\"value\": {{ \"type\": \"{1}\", \"format\": \"{{0:0}}\" }}\"action\": {{ \"type\": \"\" }}}},\r\n\"format\": {{ \"type\": \"{{0:000}}'F;{{1:0.0}}'C\", \"value\": \"{3}\" }}\r\n}},\r\n" +
                "          {{ \"type\": \"btnLblDiv\"{0}\"label\": {{ \"type\": \"{2}\", \"format\": \"{{0:0}}\" }}\"action\": {{ \"type\": \"\" }}}},\r\n\r\n}},\r\n" +
                "        ]}},\r\n",
                " ", prThermoValue, prThermoLabel, API_GetValueType ()) +

            string.Format (
                "          {{ \"type\": \"svgThermoMode\"{0}\"icon\": {{ \"type\": \"{1}\"}}\"visible\": {{ \"type\": \"{2}\", \"format\": \"{{0:0}}\" }}\r\n}},\r\n",
                " ", prThermoIconMode, prThermoVisible);
        }

        /// <summary>
        /// Lowercases the mode, applies the matching flag and icon set, and saves the lowercased
        /// mode. A null mode throws at ToLower.
        /// </summary>
        public void setMode (string mode)
        {
            onConsole?.Invoke ("\r\nCPLLCSDKExtensionUIThermostat " + API_GetThermoType () + " setMode () " + mode + " !!!!!!!!!!!!!!!!!!!!!!");

            // "Heat" and "HEAT" both become "heat", so the switch below and eventThermoGet only
            // ever see lowercase names.
            API_SetMode(mode.ToLower ());

            switch (API_GetMode())
            {
                case "off":
                {
                    setOff ();
                    break;
                }

                case "heat":
                {
                    setHeat ();
                    break;
                }

                case "cool":
                {
                    setCool ();
                    break;
                }

                case "auto-dual":
                {
                    setAutoDual ();
                    break;
                }

                case "auto":
                {
                    setAutoSingle ();
                    break;
                }
            }
            // Saving runs after the switch whatever the mode. A name with no case is stored
            // without changing any flag or icon.
            CPLLCIO.SaveValue (API_GetOwner ().Base.ConfigurationController, ioThermoSaveMode, API_GetMode() ?? String.Empty);
        }

        /// <summary>
        /// Off clears all three enabled flags, which selects the off icon.
        /// </summary>
        public void setOff ()
        {
            proc_Icons (false, false, false);
        }

        public void setHeat ()
        {
            proc_Icons (true, false, false);
        }

        public void setCool ()
        {
            proc_Icons (false, true, false);
        }

        /// <summary>
        /// Single auto enables only the auto flag and, unlike setAutoDual, leaves the setpoints as
        /// they are.
        /// </summary>
        public void setAutoSingle ()
        {
            proc_Icons (false, false, true);
        }

        public void setAutoDual ()
        {
            // Make sure Cool is 1 higher than Heat

            // Add 1

            if (API_GetHeat() is long)
            {
                // Casting through object is needed because a generic T cannot be converted to long
                // directly. The unboxing succeeds only when T is long.
                long heat = (long)(object) API_GetHeat();
                long cool = (long)(object) API_GetCool();

                // Dual auto needs cool above heat; if heat is 72 and cool is 72 or lower, cool is
                // set to one above heat, e.g. 73, then saved and pushed to the panel.
                if (heat >= cool) 
                {
                    cool = heat + 1;

                    API_SetCool((T)Convert.ChangeType(cool, typeof(T)));
                    
                    CPLLCIO.SaveValue(API_GetOwner().Base.ConfigurationController, ioThermoSaveCool, $"{API_GetCool()}");
                    ((SOLNOTECProperty<T>) API_GetOwner().Properties[prThermoCool]).Value = API_GetCool();
                }
            }
            else
            {
                // Any T other than long reaches this branch. Unboxing throws InvalidCastException
                // unless the value is really a double.
                double heat = (double)(object) API_GetHeat();
                double cool = (double)(object) API_GetCool();

                // Same rule for double setpoints: heat 21.5 with cool 21.0 gives cool 22.5, which
                // is one above heat.
                if (heat >= cool) 
                {
                    cool = heat + 1.0;

                    API_SetCool((T)Convert.ChangeType(cool, typeof(T)));
                    
                    CPLLCIO.SaveValue(API_GetOwner().Base.ConfigurationController, ioThermoSaveCool, $"{API_GetCool()}");
                    ((SOLNOTECProperty<T>) API_GetOwner().Properties[prThermoCool]).Value = API_GetCool();
                }
            }

            // Dual auto enables both heat and cool, which proc_Icons maps to the same icon as
            // single auto.
            proc_Icons (true, true, false);
        }

        /// <summary>
        /// Writes the three enabled flags and the mode icon. The icon is chosen only for the five
        /// combinations tested below, so any other combination leaves the previous icon in place.
        /// </summary>
        void proc_Icons (bool heat, bool cool, bool auto)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid proc_Icons () {0} {1} {2} {3}", API_GetThermoType (), heat, cool, auto));

            // All four property writes happen inside one batched update scope from the owner's
            // change tracker. The using block disposes it even if a cast throws.
            using (API_GetOwner ().Base.PropertyChangeTracker.StartBatchedUpdate (false)) 
            {
                ((SOLNOTECProperty<bool>)API_GetOwner ().Properties [prThermoHeatEnabled]).Value = heat;

                // Each icon test looks at all three flags, so at most one of them matches any
                // call.
                if (heat == true && cool == false && auto == false) API_SetThermoIcon ("heatso");
                     
                ((SOLNOTECProperty<bool>)API_GetOwner ().Properties [prThermoCoolEnabled]).Value = cool;

                if (heat == false && cool == true && auto == false) API_SetThermoIcon ("coolso");
                       
                ((SOLNOTECProperty<bool>)API_GetOwner ().Properties [prThermoAutoEnabled]).Value = auto;

                if (heat == false && cool == false && auto == true) API_SetThermoIcon ("autoso");
                
                // Heat and cool together, as sent by setAutoDual, share the icon of single auto.
                if (heat == true && cool == true && auto == false) API_SetThermoIcon ("autoso");
                
                // All false, as sent by setOff, selects the off icon.
                if (heat == false && cool == false && auto == false) API_SetThermoIcon ("offso");
                
                ((SOLNOTECProperty<string>)API_GetOwner ().Properties [prThermoIconMode]).Value = API_GetThermoIcon ();
            }
        }

        /// <summary>
        /// Writes the shown temperature without logging or checking isNeeded, so the value property
        /// must already exist.
        /// </summary>
        public void setTemperature (T temperature)
        {
            ((SOLNOTECProperty<T>)API_GetOwner ().Properties[prThermoValue]).Value = temperature;
        }

        /// <summary>
        /// Loads persisted state and pushes the label, current value and all three setpoints to
        /// their properties.
        /// </summary>
        public void initializeUI (string thermoLabel, T value)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid initializeProperties ({0} {1} {2} {3})", API_GetThermoType (), API_GetIsNeeded (), thermoLabel, value));

            if (API_GetIsNeeded () == false) 
                return;

            // This runs first so the heat, cool and auto fields hold the stored values before they
            // are written below. It also re-applies the saved mode.
            retrieveAttributes ();

            ((SOLNOTECProperty<string>)API_GetOwner ().Properties[prThermoLabel]).Value = thermoLabel;
            ((SOLNOTECProperty<T>)API_GetOwner ().Properties[prThermoValue]).Value = value;

            ((SOLNOTECProperty<T>)API_GetOwner ().Properties[prThermoHeat]).Value = API_GetHeat();
            ((SOLNOTECProperty<T>)API_GetOwner ().Properties[prThermoCool]).Value = API_GetCool();
            ((SOLNOTECProperty<T>)API_GetOwner ().Properties[prThermoAuto]).Value = API_GetAuto();
        }

        /// <summary>
        /// Updates visibility and the shown value. The enabled argument is not read.
        /// </summary>
        public void updateUI (T value, bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke (string.Format ("\r\nvoid updateUI ({0} {1})", API_GetIsNeeded (), value, visible));

            if (API_GetIsNeeded () == false) 
                return;

            ((SOLNOTECProperty<bool>)API_GetOwner ().Properties[prThermoVisible]).Value = visible;

            ((SOLNOTECProperty<T>)API_GetOwner ().Properties[prThermoValue]).Value = value;
        }

        /// <summary>
        /// Handles the get action by treating the received value as the setpoint of the current
        /// mode. Off, or any mode without a case, changes nothing.
        /// </summary>
        void eventThermoGet (String resourceKey, IDictionary <string, DriverEntityValue> value)
        {
            try
            {
                onConsole?.Invoke ("\r\nCPLLCSDKExtensionUIThermostat " + API_GetThermoType () + " eventOnThermoExecuted !!!!!!!!!!!");

                // The key is the thermo type with its spaces, matching the label given when the
                // action was created. A missing key or failed conversion is caught below.
                T thermo = value [API_GetThermoType ()].GetValue <T> ();

                switch (API_GetMode())
                {
                    case "off":
                    {
                        break;
                    }
                    case "heat":
                    {
                        proc_HeatSave (thermo);
                        break;
                    }
                    case "cool":
                    {
                        proc_CoolSave (thermo);
                        break;
                    }
                    case "auto":
                    {
                        proc_AutoSave (thermo);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup, the conversion or the save path are passed on with
                // the thermo type rather than rethrown.
                onException.Invoke ("\r\nCPLLCSDKExtensionUIThermostat " + API_GetThermoType () + " eventOnThermoExecuted !!!!!!!!!!!", ex);
            }
        }

        /// <summary>
        /// The set handlers have no try block, so a missing "value" entry or failed conversion
        /// propagates to the caller of the action.
        /// </summary>
        void eventThermoSetHeat (String resourceKey, IDictionary <string, DriverEntityValue> value)
        {
            proc_HeatSave (value ["value"].GetValue <T> ());
        }

        void eventThermoSetCool (String resourceKey, IDictionary <string, DriverEntityValue> value)
        {
            proc_CoolSave (value ["value"].GetValue <T> ());
        }

        void eventThermoSetAuto (String resourceKey, IDictionary <string, DriverEntityValue> value)
        {
            proc_AutoSave (value ["value"].GetValue <T> ());
        }
    }
}
