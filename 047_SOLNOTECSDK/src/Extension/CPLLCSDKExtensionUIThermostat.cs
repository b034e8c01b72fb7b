/*
 * Bridges one HVAC device to a thermostat tile, generic over T so that setpoints are handled
 * either as whole numbers (long) or as decimals (double); any other T skips every numeric branch.
 * establishProperties creates the range, setpoint, enable, label and icon properties and sets
 * _deviceName, which establishActions and createUI later read, so it has to run before them.
 * Device readings enter through updateDeviceValues, or through retrieveAttributes from saved
 * state, into private setpoint fields, and updateUI then pushes those fields to the properties.
 * Panel commands arrive through the action handlers, pass a license and enable check, and are then
 * stored, saved, published and reported through the on*Changed callbacks. setMode is the hub: it
 * maps the mode string to labels, to the active setpoint in Value and to the setpoint controls
 * that are enabled. Every key carries an idString prefix, so several instances can share one
 * owner's property, action and event tables.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// T is the numeric type of every setpoint and temperature. Only long and double have branches,
    /// so with any other T the ranges stay zero, _deviceName stays unset and no setpoints are saved
    /// by establishAttributes.
    /// </summary>
    public class CPLLCSDKExtensionUIThermostat<T> : CPLLCSDKExtensionUIBase, IThermostat
    {
        /// <summary>
        /// Stores the device twice. BaseDevice serves the shared members used throughout
        /// (coverType, useSaveState), and HVACDevice serves the setpoints, mode list and
        /// single-setpoint flag.
        /// </summary>
        public CPLLCSDKExtensionUIThermostat(ICPLLCOwner owner, CPLLCHVACDevice device, int id)
        {
            // Required to establish the ui.
            SOLNOTECOwner = owner;
            BaseDevice = device;
            ID = id;
            HVACDevice = device;
        }

        /// <summary>
        /// Invoked only after a heat setpoint from the panel has been stored, saved and written to
        /// its property, inside the same batch scope. A null delegate is skipped.
        /// </summary>
        public Action onHeatSetpointChanged { get; set; }
        public Action onCoolSetpointChanged { get; set; }
        public Action onAutoSetpointChanged { get; set; }
        public Action onSetpointChanged { get; set; }
        /// <summary>
        /// Receives the lowercased mode from setMode, but only when its trigger argument is true.
        /// retrieveAttributes therefore reports the mode and updateDeviceValues does not.
        /// </summary>
        public Action<string> onModeChanged { get; set; }

        //
        //  Integration Specific Properties
        //
        private string _deviceName { get; set; }
        /// <summary>
        /// Set by setMode. _label is returned by getIcon and _secondarylabel by getLabel, and
        /// updateUI publishes both to the mode, label, icon and badge properties.
        /// </summary>
        private string _label { get; set; }
        private string _secondarylabel { get; set; }

        public T Min { get; set; }
        public T Max { get; set; }
        public T Step { get; set; }
        public int totalIDs { get; set; } = 1;
        /// <summary>
        /// Setpoint of the active mode, chosen in setMode and overwritten by each Update*Temp call.
        /// The off and fan modes leave it unchanged.
        /// </summary>
        public T Value { get; set; }
        /// <summary>
        /// Measured temperature. It is refreshed only in updateDeviceValues and shown through the
        /// current_temperature property by updateUI.
        /// </summary>
        public T currentTemp { get; set; }
        private CPLLCHVACDevice HVACDevice { get; set; }
        /// <summary>
        /// Cached heat, cool and auto setpoints. They are filled by retrieveAttributes,
        /// updateDeviceValues or panel actions, and pushed to their properties by initializeUI and
        /// updateUI.
        /// </summary>
        private T targetTempHeat { get; set; }
        private T targetTempCool { get; set; }
        private T targetTempAuto { get; set; }
        private string currentMode { get; set; }

        //
        //  Series 3 UI Hooks
        //
        public string getIcon()
        {
            return _label;
        }

        public string getLabel()
        {
            return _secondarylabel;
        }

        public double getDouble()
        {
            return Convert.ToDouble(Value);
        }

        public long getLong()
        {
            // For a double Value, Convert.ToInt64 rounds to the nearest integer with ties to even,
            // so 72.5 gives 72 and 73.5 gives 74.
            return Convert.ToInt64(Value);
        }

        public override void Dispose()
        {
            // Releases nothing; it only writes a log line.
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::Dispose(" + BaseDevice.coverType + "): Successful.");
        }

        //
        //  Save State Properties
        //
        private string keyStringTemp_seedString
        {
            get
            {
                // Keys under which establishAttributes stores, and retrieveAttributes reads, the
                // saved values. The auto setpoint uses the plain target_temp suffix, and the
                // Update*Temp methods and setMode save to these same key names through CPLLCIO.
                return string.Format("{0}:target_temp", idString);
            }
        }

        private string keyStringHeat_seedString
        {
            get
            {
                return string.Format("{0}:target_temp_heat", idString);
            }
        }

        private string keyStringCool_seedString
        {
            get
            {
                return string.Format("{0}:target_temp_cool", idString);
            }
        }

        private string keyStringMode_seedString
        {
            get
            {
                return string.Format("{0}:mode", idString);
            }
        }

        public override void establishAttributes()
        {
            // Takes a snapshot of the device's current heat, cool and auto setpoints and its mode,
            // and writes them to the owner's nd store. retrieveAttributes reads them back when
            // useSaveState is set.
            double heat = HVACDevice.targetTempHeat;
            double cool = HVACDevice.targetTempCool;
            double auto = HVACDevice.targetTempAuto;
            string _mode = HVACDevice.currentMode;
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::establishAttributes({0}): saved heat:{1}, saved cool:{2}, saved auto:{3}, saved mode:{4}.", BaseDevice.coverType, heat, cool, auto, _mode));
            // The cast to long drops the fraction toward zero, so a device setpoint of 72.9 is
            // stored as 72. The mode is stored for every T.
            if (typeof(T) == typeof(long))
            {
                onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::establishAttributes({0}): Saving temp as {1}, {2}, {3}.", BaseDevice.coverType, heat, cool, auto));
                SOLNOTECOwner.nd.addData(keyStringHeat_seedString, (long)heat);
                SOLNOTECOwner.nd.addData(keyStringCool_seedString, (long)cool);
                SOLNOTECOwner.nd.addData(keyStringTemp_seedString, (long)auto);
            }
            else if (typeof(T) == typeof(double))
            {
                onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::establishAttributes({0}): Saving temp as {1}, {2}, {3}.", BaseDevice.coverType, heat, cool, auto));
                SOLNOTECOwner.nd.addData(keyStringHeat_seedString, heat);
                SOLNOTECOwner.nd.addData(keyStringCool_seedString, cool);
                SOLNOTECOwner.nd.addData(keyStringTemp_seedString, auto);
            }
            SOLNOTECOwner.nd.addData(keyStringMode_seedString, _mode);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::retrieveAttributes({0})", BaseDevice.coverType));

            // useSaveState picks the source for every value: either the nd store written by
            // establishAttributes or the live HVACDevice fields.
            string _mode = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getString(keyStringMode_seedString) : HVACDevice?.currentMode);

            if (typeof(T) == typeof(long))
            {
                long savedValueHeat = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getLong(keyStringHeat_seedString) : (long)HVACDevice?.targetTempHeat);
                long savedValueCool = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getLong(keyStringCool_seedString) : (long)HVACDevice?.targetTempCool);
                long savedValueTemp = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getLong(keyStringTemp_seedString) : (long)HVACDevice?.targetTempAuto);
                // This branch runs only when T is long, so ChangeType turns the long back into a
                // boxed long and the cast to T unboxes it unchanged.
                targetTempHeat = (T)Convert.ChangeType(savedValueHeat, typeof(T));
                targetTempCool = (T)Convert.ChangeType(savedValueCool, typeof(T));
                targetTempAuto = (T)Convert.ChangeType(savedValueTemp, typeof(T));
            }
            else if (typeof(T) == typeof(double))
            {
                double? savedValueHeat = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getDouble(keyStringHeat_seedString) : HVACDevice?.targetTempHeat);
                double? savedValueCool = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getDouble(keyStringCool_seedString) : HVACDevice?.targetTempCool);
                double? savedValueTemp = (BaseDevice.useSaveState ? SOLNOTECOwner.nd.getDouble(keyStringTemp_seedString) : HVACDevice?.targetTempAuto);
                targetTempHeat = (T)Convert.ChangeType(savedValueHeat, typeof(T));
                targetTempCool = (T)Convert.ChangeType(savedValueCool, typeof(T));
                targetTempAuto = (T)Convert.ChangeType(savedValueTemp, typeof(T));
            }
            // Applying the mode afterward sets Value from the setpoints just restored and
            // refreshes the enable flags. With trigger true, it also reports the mode through
            // onModeChanged.
            setMode(_mode, true);
        }

        //
        //  Property Methods: to include    establishProperties
        //
        private string temperatureHeat_seedString
        {
            get
            {
                // Keys of the entity properties the panel binds to. createUI writes these names
                // into the UI description, and the setters below write values under the same
                // names.
                return string.Format("{0}:temperature_heat", idString);
            }
        }

        private string temperatureCool_seedString
        {
            get
            {
                return string.Format("{0}:temperature_cool", idString);
            }
        }

        private string heatSetpoint_seedString
        {
            get
            {
                return string.Format("{0}:heat_setpoint", idString);
            }
        }

        private string coolSetpoint_seedString
        {
            get
            {
                return string.Format("{0}:cool_setpoint", idString);
            }
        }

        private string temperatureAuto_seedString
        {
            get
            {
                return string.Format("{0}:temperature", idString);
            }
        }

        private string temperatureEnabled_seedString
        {
            get
            {
                return string.Format("{0}:temperature_enabled", idString);
            }
        }

        private string temperatureHeatEnabled_seedString
        {
            get
            {
                return string.Format("{0}:heat_temperature_enabled", idString);
            }
        }

        private string temperatureCoolEnabled_seedString
        {
            get
            {
                return string.Format("{0}:cool_temperature_enabled", idString);
            }
        }

        private string icon_seedString
        {
            get
            {
                return string.Format("{0}:icon", idString);
            }
        }

        private string label_seedString
        {
            get
            {
                return string.Format("{0}:label", idString);
            }
        }

        private string modeIcon_seedString
        {
            get
            {
                return string.Format("{0}:mode_icon", idString);
            }
        }

        private string modeLabel_seedString
        {
            get
            {
                return string.Format("{0}:mode_label", idString);
            }
        }

        private string visible_seedString
        {
            get
            {
                return string.Format("{0}:visible", idString);
            }
        }

        private string temperature_seedString
        {
            get
            {
                return string.Format("{0}:current_temperature", idString);
            }
        }

        public void establishProperties(double min, double max, double step)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::establishProperties({0}): {1},{2},{3}", BaseDevice.coverType, min, max, step));
            // The two range properties must exist before establishUIRange runs, because it casts
            // and assigns them by key.
            SOLNOTECOwner.Properties[temperatureHeat_seedString] = new SOLNOTECProperty<DriverEntityValueRange>(SOLNOTECOwner.Entity, temperatureHeat_seedString);
            SOLNOTECOwner.Properties[temperatureCool_seedString] = new SOLNOTECProperty<DriverEntityValueRange>(SOLNOTECOwner.Entity, temperatureCool_seedString);

            // I really just need to set heat and cool at this point.  Auto doesn't matter as much.
            establishUIRange(min, max, step);

            SOLNOTECOwner.Properties[modeIcon_seedString] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, modeIcon_seedString);
            SOLNOTECOwner.Properties[label_seedString] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, label_seedString);
            SOLNOTECOwner.Properties[modeLabel_seedString] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, modeLabel_seedString);
            // The setpoint properties take a third argument that names a range property. Heat and
            // cool use their own ranges, while auto and the current temperature reuse the heat
            // range.
            SOLNOTECOwner.Properties[heatSetpoint_seedString] = new SOLNOTECProperty<T>(SOLNOTECOwner.Entity, heatSetpoint_seedString, temperatureHeat_seedString);
            SOLNOTECOwner.Properties[coolSetpoint_seedString] = new SOLNOTECProperty<T>(SOLNOTECOwner.Entity, coolSetpoint_seedString, temperatureCool_seedString);
            SOLNOTECOwner.Properties[temperatureAuto_seedString] = new SOLNOTECProperty<T>(SOLNOTECOwner.Entity, temperatureAuto_seedString, temperatureHeat_seedString);
            SOLNOTECOwner.Properties[temperatureHeatEnabled_seedString] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, temperatureHeatEnabled_seedString);
            SOLNOTECOwner.Properties[temperatureCoolEnabled_seedString] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, temperatureCoolEnabled_seedString);
            SOLNOTECOwner.Properties[temperatureEnabled_seedString] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, temperatureEnabled_seedString);
            SOLNOTECOwner.Properties[temperature_seedString] = new SOLNOTECProperty<T>(SOLNOTECOwner.Entity, temperature_seedString, temperatureHeat_seedString);
            SOLNOTECOwner.Properties[visible_seedString] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, visible_seedString);
            SOLNOTECOwner.Properties[icon_seedString] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, icon_seedString);
        }

        private void establishUIRange(double min, double max, double step)
        {
            // Both ranges start at zero, and that is what gets published when T is neither long
            // nor double.
            DriverEntityValueRange heatRange = new DriverEntityValueRange(0.0d, 0.0d, 0.0d);
            DriverEntityValueRange coolRange = new DriverEntityValueRange(0.0d, 0.0d, 0.0d);

            if (typeof(T) == typeof(long))
            {
                // Casting truncates each bound, so min 60.4, max 85.9 and step 1 become 60, 85 and
                // 1 for an integer thermostat.
                long minIndexer = (long)min;
                long maxIndexer = (long)max;
                long stepIndexer = (long)step;
                heatRange = new DriverEntityValueRange(minIndexer, maxIndexer, stepIndexer);
                // heatRange is built before the pre-increments, so only the cool range moves up by
                // one. With min 60, max 85 and step 1, heat covers 60 to 85 and cool covers 61 to
                // 86.
                coolRange = new DriverEntityValueRange(++minIndexer, ++maxIndexer, stepIndexer);
                // _deviceName is assigned only here. establishActions passes it to each
                // temperature command and createUI writes it as the temperature type, so
                // establishProperties must run before both of them.
                _deviceName = "HVAC_Thermostat (Integer)";
            }
            else if (typeof(T) == typeof(double))
            {
                double minIndexer = min;
                double maxIndexer = max;
                double stepIndexer = step;
                heatRange = new DriverEntityValueRange(minIndexer, maxIndexer, stepIndexer);
                // The decimal branch applies the same one-degree shift. Min 16.5, max 30 and step
                // 0.5 give heat 16.5 to 30 and cool 17.5 to 31.
                coolRange = new DriverEntityValueRange(++minIndexer, ++maxIndexer, stepIndexer);
                _deviceName = "HVAC_Thermostat (Decimal)";
            }

            ((SOLNOTECProperty<DriverEntityValueRange>)SOLNOTECOwner.Properties[temperatureHeat_seedString]).Value = heatRange;
            ((SOLNOTECProperty<DriverEntityValueRange>)SOLNOTECOwner.Properties[temperatureCool_seedString]).Value = coolRange;
        }

        //
        //  Action Methods: to include      establishActions
        //                                  update setters
        //
        private string seedHeatTemp_callback
        {
            get
            {
                // Keys of the panel commands registered in establishActions. Each key is removed
                // before it is registered again, so a mode the device no longer lists also loses
                // its command.
                return string.Format("{0}:set_temperature_heat", idString);
            }
        }

        private string label_setlabel_seedString
        {
            get
            {
                return string.Format("{0}:label_value", idString);
            }
        }

        private string seedCoolTemp_callback
        {
            get
            {
                return string.Format("{0}:set_temperature_cool", idString);
            }
        }

        private string label_primarylabel_seedString
        {
            get
            {
                return string.Format("{0}:badge_primary_label", idString);
            }
        }

        private string seedAutoTemp_callback
        {
            get
            {
                return string.Format("{0}:set_temperature", idString);
            }
        }

        private string label_secondlabel_seedString
        {
            get
            {
                return string.Format("{0}:badge_secondary_label", idString);
            }
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::establishActions(" + BaseDevice.coverType + "): For Real");

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, seedHeatTemp_callback);
            // A separate heat command exists only when the device lists a heat mode and keeps
            // distinct setpoints. With a single setpoint, all temperature input goes through the
            // auto command below.
            if (HVACDevice.modes.ContainsKey("heat") && !HVACDevice.useSingleSetPoint)
            {
                SOLNOTECAction<T> seedHeatTemp = SOLNOTECAction.get<T>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, seedHeatTemp_callback, "heatTemp", "heatTemp", _deviceName, temperatureHeat_seedString);
                seedHeatTemp.onExecuted += SetHeatTemp_Action;
            }

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, seedCoolTemp_callback);
            if (HVACDevice.modes.ContainsKey("cool") && !HVACDevice.useSingleSetPoint)
            {
                SOLNOTECAction<T> seedCoolTemp = SOLNOTECAction.get<T>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, seedCoolTemp_callback, "coolTemp", "coolTemp", _deviceName, temperatureCool_seedString);
                seedCoolTemp.onExecuted += SetCoolTemp_Action;
            }

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, seedAutoTemp_callback);
            // Registered for an auto mode or for any single-setpoint device. Whenever
            // useSingleSetPoint is set, the title reads "HVAC_Thermostat ()"; otherwise it reads
            // "HVAC_Thermostat (auto)".
            if (HVACDevice.modes.ContainsKey("auto") || HVACDevice.useSingleSetPoint == true)
            {
                string autoString = "HVAC_Thermostat (" + (HVACDevice.useSingleSetPoint ? string.Empty : "auto") + ")";
                // The parameter name autoTemp must match the key that SetAutoTemp_Action reads.
                // This command binds to the heat range property.
                SOLNOTECAction<T> seedAutoTemp = SOLNOTECAction.get<T>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, seedAutoTemp_callback, autoString, "autoTemp", _deviceName, temperatureHeat_seedString);
                seedAutoTemp.onExecuted += SetAutoTemp_Action;
            }

            // These three commands are registered whatever the device's modes are, and their
            // handlers read a parameter named value.
            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, label_setlabel_seedString);
            SOLNOTECAction<T> label_setlabel = SOLNOTECAction.set<T>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, label_setlabel_seedString);
            label_setlabel.onExecuted += SetLabel_setlabel_Action;

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, label_primarylabel_seedString);
            SOLNOTECAction<T> label_primarylabel = SOLNOTECAction.set<T>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, label_primarylabel_seedString);
            label_primarylabel.onExecuted += SetLabel_primarylabel_Action;

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, label_secondlabel_seedString);
            SOLNOTECAction<T> label_secondlabel = SOLNOTECAction.set<T>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, label_secondlabel_seedString);
            label_secondlabel.onExecuted += SetLabel_secondlabel_Action;
        }

        private void UpdateHeatTemp(T b)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::UpdateHeatTemp({0}): Temperature: {1}", BaseDevice.coverType, b));

            // When the owner is unlicensed or disabled, the input is dropped after the log line,
            // and nothing is stored, saved or published.
            if (!SOLNOTECOwner.isLicensed || !SOLNOTECOwner.isEnabled)
            {
                return;
            }

            targetTempHeat = b;
            //   I just need to drop the val and the curr temp.  These will be different depending on the current Mode.
            Value = targetTempHeat;
            // The setpoint is saved in its default string form under the target_temp_heat key, so
            // restored state reflects the panel's last input.
            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, keyStringHeat_seedString, String.Format("{0}", targetTempHeat));
            // The property write and the callback run inside one batch scope, opened from the base
            // PropertyChangeTracker and closed when the using block ends.
            using (SOLNOTECOwner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[heatSetpoint_seedString]).Value = targetTempHeat;
                onHeatSetpointChanged?.Invoke();
            }
        }

        private void UpdateCoolTemp(T b)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::UpdateCoolTemp({0}): Temperature: {1}", BaseDevice.coverType, b));

            if (!SOLNOTECOwner.isLicensed || !SOLNOTECOwner.isEnabled)
            {
                return;
            }

            // Same sequence as UpdateHeatTemp: the license and enable check, then store, set
            // Value, save under target_temp_cool, and publish to the cool setpoint property.
            targetTempCool = b;
            Value = targetTempCool;
            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, keyStringCool_seedString, String.Format("{0}", targetTempCool));
            using (SOLNOTECOwner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[coolSetpoint_seedString]).Value = targetTempCool;
                onCoolSetpointChanged?.Invoke();
            }
        }

        private void UpdateAutoTemp(T b)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::UpdateAutoTemp({0}): Temperature: {1}", BaseDevice.coverType, b));
            if (!SOLNOTECOwner.isLicensed || !SOLNOTECOwner.isEnabled)
            {
                return;
            }
            targetTempAuto = b;
            Value = targetTempAuto;
            // Saved under the plain target_temp key and published to the temperature property,
            // which is the value the auto command and single-setpoint devices use.
            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, keyStringTemp_seedString, String.Format("{0}", targetTempAuto));
            using (SOLNOTECOwner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[temperatureAuto_seedString]).Value = targetTempAuto;
                onAutoSetpointChanged?.Invoke();
            }
        }

        //
        //  Event Methods: to include establishEvents
        //-
        private string OnHeatSetpointChanged_seedString
        {
            get
            {
                return string.Format("{0}:on_temperature_heat_changed", idString);
            }
        }

        private string OnCoolSetpointChanged_seedString
        {
            get
            {
                return string.Format("{0}:on_temperature_cool_changed", idString);
            }
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::establishEvents(" + BaseDevice.coverType + ")");

            // Each event is removed and then recreated, so a repeat call leaves exactly one event
            // per key.
            SOLNOTECEvent.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Events, OnHeatSetpointChanged_seedString);
            SOLNOTECOwner.Events[OnHeatSetpointChanged_seedString] = new SOLNOTECEvent(SOLNOTECOwner.Entity, OnHeatSetpointChanged_seedString, "OnHeatSetpointChanged", true);

            SOLNOTECEvent.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Events, OnCoolSetpointChanged_seedString);
            SOLNOTECOwner.Events[OnCoolSetpointChanged_seedString] = new SOLNOTECEvent(SOLNOTECOwner.Entity, OnCoolSetpointChanged_seedString, "OnCoolSetpointChanged", true);

            // Arms the two trigger methods below. Until this runs, setMode only records
            // coolTimeoutType and fires no event.
            coolTimeoutAllow = true;
        }

        //
        //  Specific Toggle Action Methods
        //
        private int coolTimeoutType { get; set; } = 0;
        /// <summary>
        /// coolTimeoutType holds the last direction seen by setMode: 0 before the first call, 2
        /// after off and 3 after any other mode.
        /// </summary>
        private bool coolTimeoutAllow { get; set; } = false;

        private void triggerCoolHeatTimeout()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::triggerCoolHeatTimeout(" + BaseDevice.coverType + "): PROBABLY DEPRECATED");
            // Fires OnHeatSetpointChanged only on entering off from a non-off state, and only once
            // establishEvents has run. For example, heat followed by off fires once, and a second
            // off fires nothing.
            if ((coolTimeoutType != 2) && (coolTimeoutAllow != false))
            {
                SOLNOTECOwner.Events[OnHeatSetpointChanged_seedString].Trigger();
            }
            coolTimeoutType = 2;
        }

        private void triggerCoolCoolTimeout()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::triggerCoolCoolTimeout(" + BaseDevice.coverType + "): PROBABLY DEPRECATED");
            // The mirror case for any mode other than off: OnCoolSetpointChanged fires once per
            // run of non-off modes. For example, off followed by heat fires, and a later cool does
            // not.
            if ((coolTimeoutType != 3) && (coolTimeoutAllow != false))
            {
                SOLNOTECOwner.Events[OnCoolSetpointChanged_seedString].Trigger();
            }
            coolTimeoutType = 3;
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::createUI(" + BaseDevice.coverType + "): icon:" + _deviceName + "\nCreating the MobileUI based on _deviceType:" + _deviceName);

            // Builds JSON-style text whose field values are property key names rather than current
            // values, so the panel binds each field to a property created in establishProperties.
            // The item id is hvac_thermostat_ followed by idString, and the trailing id uses
            // normalControlSlider_ with the same suffix.
            return CPLLCSDKUIX.uiBeginOfLine("{", indent) + CPLLCSDKUIX.uiId(string.Format("hvac_thermostat_{0}", idString)) +
                ",\"icon\":\"" + modeIcon_seedString + "\",\"label\":\"" + modeLabel_seedString + "\"" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 3) + "\"heat\":{\"value\":\"" + heatSetpoint_seedString + "\",\"enabled\":\"" + temperatureHeatEnabled_seedString + "\"}" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 3) + "\"cool\":{\"value\":\"" + coolSetpoint_seedString + "\",\"enabled\":\"" + temperatureCoolEnabled_seedString + "\"}" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 3) + "\"auto\":{\"value\":\"" + temperatureAuto_seedString + "\",\"enabled\":\"" + temperatureEnabled_seedString + "\"}" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 3) + "\"temperature\":{\"value\":\"" + temperature_seedString + "\",\"icon\":\"" + icon_seedString + "\",\"type\":\"" + _deviceName + "\"}" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 3) + "\"label\":{\"value\":\"" + label_seedString + "\",\"visible\":\"" + visible_seedString + "\"}" + CPLLCSDKUIX.uiEndofLine(true) +
                CPLLCSDKUIX.uiBeginOfLine("}", indent) + CPLLCSDKUIX.uiId(string.Format("normalControlSlider_{0}", idString)) + "}" + CPLLCSDKUIX.uiEndofLine(true);
        }

        //
        //  Mode Methods, including    setMode
        //
        public void setMode(string mode, bool trigger = true)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::setMode(" + BaseDevice.coverType + "): " + mode);
            // Lowercasing makes matching case-insensitive: "HEAT" and "Heat" both take the heat
            // case, and the lowered form is the one saved and reported.
            currentMode = mode.ToLower();
            switch (currentMode)
            {
                case "off":
                    _label = "Off";
                    _secondarylabel = string.Empty;
                    // Off leaves Value unchanged and disables all three setpoint controls. Fan
                    // does the same below.
                    setEnabled(false, false, false);
                    break;

                case "heat":
                    _label = "Heat";
                    _secondarylabel = "Set to heat";
                    // On a single-setpoint device the auto setpoint stands in for heat. The cool
                    // and dry cases make the same choice.
                    Value = (HVACDevice.useSingleSetPoint ? targetTempAuto : targetTempHeat);
                    setEnabled(true, false, false);
                    break;

                case "cool":
                    _label = "Cool";
                    _secondarylabel = "Set to cool";
                    Value = (HVACDevice.useSingleSetPoint ? targetTempAuto : targetTempCool);
                    setEnabled(false, true, false);
                    break;

                case "fan":
                    _label = "Fan";
                    _secondarylabel = string.Empty;
                    setEnabled(false, false, false);
                    break;

                case "dry":
                    _label = "Dry";
                    _secondarylabel = "Set to dry";
                    Value = (HVACDevice.useSingleSetPoint ? targetTempAuto : targetTempHeat);
                    // Dry is treated like heat: it uses the same setpoint and enables only the
                    // heat control.
                    setEnabled(true, false, false);
                    break;

                case "auto":
                    _label = "Other";
                    _secondarylabel = "auto";
                    // Auto shows the label Other with auto underneath and enables only the auto
                    // control.
                    Value = targetTempAuto;
                    setEnabled(false, false, true);
                    break;

                case "dual":
                    if (typeof(T) == typeof(long))
                    {
                        long heat = Convert.ToInt64(targetTempHeat);
                        long cool = Convert.ToInt64(targetTempCool);
                        // In dual mode a cool setpoint at or below the heat setpoint is set one
                        // degree above heat, then saved and pushed to the panel. For example,
                        // heat 72 and cool 72 gives cool 73; heat 72 and cool 70 gives cool 73.
                        if (heat >= cool)
                        {
                            cool = heat + 1;
                            targetTempCool = (T)Convert.ChangeType(cool, typeof(T));
                            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, keyStringCool_seedString, String.Format("{0}", targetTempCool));
                            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[coolSetpoint_seedString]).Value = targetTempCool;
                        }
                    }
                    else if (typeof(T) == typeof(double))
                    {
                        // This is the decimal version of the dual-mode adjustment and also sets
                        // cool 1.0 above heat. For example, heat 21.5 and cool 21.5 gives cool
                        // 22.5, whatever the step size.
                        double heat = Convert.ToDouble(targetTempHeat);
                        double cool = Convert.ToDouble(targetTempCool);
                        if (heat >= cool)
                        {
                            cool = heat + 1;
                            targetTempCool = (T)Convert.ChangeType(cool, typeof(T));
                            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, keyStringCool_seedString, String.Format("{0}", targetTempCool));
                            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[coolSetpoint_seedString]).Value = targetTempCool;
                        }
                    }
                    // Dual enables both the heat and cool controls and leaves Value unchanged.
                    _label = "Other";
                    _secondarylabel = "Heat/Cool";
                    setEnabled(true, true, false);
                    break;

                default:
                    // Unrecognised modes keep the caller's original casing in the secondary label,
                    // so "Eco" shows Other over Eco, and all controls are disabled.
                    _label = "Other";
                    _secondarylabel = mode;
                    setEnabled(false, false, false);
                    break;
            }
            // The mode is saved on every call, including calls from updateDeviceValues where
            // trigger is false.
            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, keyStringMode_seedString, currentMode ?? string.Empty);
            if (trigger == true)
            {
                onModeChanged?.Invoke(currentMode);
            }
            // This runs whatever the trigger argument is, so device refreshes can still fire the
            // setpoint events.
            if (currentMode == "off")
            {
                triggerCoolHeatTimeout();
            }
            else
            {
                triggerCoolCoolTimeout();
            }
        }

        private void setEnabled(bool heat, bool cool, bool auto)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::setEnabled({0}): {1},{2},{3}", BaseDevice.coverType, heat, cool, auto));
            // Single-setpoint devices never enable the separate heat or cool controls. The auto
            // control is enabled when any of the three is requested and either auto was requested
            // or the device has one setpoint. For example, heat mode on a single-setpoint device
            // gives heat false, cool false and auto true; dual mode on a two-setpoint device gives
            // true, true and false; off gives all false.
            bool heatIsEnabled = heat;
            if (HVACDevice.useSingleSetPoint)
            {
                heatIsEnabled = false;
            }
            bool coolIsEnabled = cool;
            if (HVACDevice.useSingleSetPoint)
            {
                coolIsEnabled = false;
            }
            bool autoIsEnabled = false;
            if (heat || cool || auto)
            {
                autoIsEnabled = (auto || HVACDevice.useSingleSetPoint);
            }
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[temperatureHeatEnabled_seedString]).Value = heatIsEnabled;
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[temperatureCoolEnabled_seedString]).Value = coolIsEnabled;
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[temperatureEnabled_seedString]).Value = autoIsEnabled;
        }

        //
        //  Initialization Methods, including initializeUI
        //
        public override void initializeUI()
        {
            // Writes _deviceName to the icon property and Value to the current-temperature
            // property. When called from updateUI, both are overwritten right afterwards.
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::initializeUI({0}): _icon:{1}, Value:{2}", BaseDevice.coverType, _deviceName, Value));
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[icon_seedString]).Value = _deviceName;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[temperature_seedString]).Value = Value;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[heatSetpoint_seedString]).Value = targetTempHeat;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[coolSetpoint_seedString]).Value = targetTempCool;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[temperatureAuto_seedString]).Value = targetTempAuto;
            // Once this flag is set, updateUI no longer calls this method.
            uiInitialized = true;
        }

        //
        //  Updating Methods, including updateDeviceValues
        //
        public override void updateDeviceValues()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::updateDeviceValues: Actual Values");
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::updateDeviceValues(" + BaseDevice.coverType + "): temp:" + HVACDevice.targetTempAuto);
            // When T is long, Convert.ChangeType rounds a fractional device value to the nearest
            // integer with ties to even, so 72.5 gives 72 and 72.6 gives 73. The cast in
            // establishAttributes instead truncates 72.6 to 72.
            currentTemp = (T)Convert.ChangeType(HVACDevice.currentTemp, typeof(T));
            targetTempAuto = (T)Convert.ChangeType(HVACDevice.targetTempAuto, typeof(T));
            targetTempHeat = (T)Convert.ChangeType(HVACDevice.targetTempHeat, typeof(T));
            targetTempCool = (T)Convert.ChangeType(HVACDevice.targetTempCool, typeof(T));
            // With trigger false, onModeChanged stays quiet on device-driven refreshes, while
            // Value, the labels, the enable flags and the saved mode are still updated.
            setMode(HVACDevice.currentMode, false);
        }

        //
        //  Update UI Method
        //
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionUIThermostat::updateUI({0}): value:{1},visible:{2}", BaseDevice.coverType, Value, visible));
            // Properties are initialized lazily on the first call.
            if (!uiInitialized)
            {
                initializeUI();
            }
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[visible_seedString]).Value = visible;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[temperature_seedString]).Value = currentTemp;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[heatSetpoint_seedString]).Value = targetTempHeat;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[coolSetpoint_seedString]).Value = targetTempCool;
            ((SOLNOTECProperty<T>)SOLNOTECOwner.Properties[temperatureAuto_seedString]).Value = targetTempAuto;
            // The mode-derived strings go to the tile's mode, label and icon properties and to the
            // badge entries. The badge keys carry no idString prefix, so every instance on one
            // owner writes the same three entries.
            string icon = getIcon();
            string label = getLabel();
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[modeIcon_seedString]).Value = icon;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[label_seedString]).Value = icon;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[icon_seedString]).Value = label;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[modeLabel_seedString]).Value = label;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties["badge_icon"]).Value = icon;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties["badge_secondary_label"]).Value = label;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties["badge_primary_label"]).Value = label;
        }

        //
        //  Local Action Methods
        //
        private void SetHeatTemp_Action(string id, IDictionary<string, DriverEntityValue> valueParameters)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::SetHeatTemp_Action(" + BaseDevice.coverType + ")");
            // The name heatTemp must match the one given when the command was registered in
            // establishActions. GetValue converts the parameter to T.
            T val = valueParameters["heatTemp"].GetValue<T>();
            UpdateHeatTemp(val);
        }

        private void SetCoolTemp_Action(string id, IDictionary<string, DriverEntityValue> valueParameters)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::SetCoolTemp_Action(" + BaseDevice.coverType + ")");
            // coolTemp matches the parameter name used when the cool command was registered.
            T val = valueParameters["coolTemp"].GetValue<T>();
            UpdateCoolTemp(val);
        }

        private void SetAutoTemp_Action(string id, IDictionary<string, DriverEntityValue> valueParameters)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIThermostat::SetAutoTemp_Action(" + BaseDevice.coverType + ")");
            // autoTemp matches the parameter name used when the auto command was registered.
            T val = valueParameters["autoTemp"].GetValue<T>();
            UpdateAutoTemp(val);
        }

        private void SetLabel_setlabel_Action(string id, IDictionary<string, DriverEntityValue> valueParameters)
        {
            // A value from the label_value command takes the full heat-setpoint path, including
            // the license check, the save and onHeatSetpointChanged.
            UpdateHeatTemp(valueParameters["value"].GetValue<T>());
        }

        private void SetLabel_primarylabel_Action(string id, IDictionary<string, DriverEntityValue> valueParameters)
        {
            // A value from the badge_primary_label command takes the full cool-setpoint path.
            UpdateCoolTemp(valueParameters["value"].GetValue<T>());
        }

        private void SetLabel_secondlabel_Action(string id, IDictionary<string, DriverEntityValue> valueParameters)
        {
            // A value from the badge_secondary_label command takes the full auto-setpoint path.
            UpdateAutoTemp(valueParameters["value"].GetValue<T>());
        }
    }
}
