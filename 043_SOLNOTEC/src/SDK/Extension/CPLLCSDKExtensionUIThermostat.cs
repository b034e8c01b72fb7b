/*
 * Connects one HVAC device to a driver UI thermostat whose numeric type T picks long or double
 * handling at run time. The establish methods register the pieces it uses: stored attributes, UI
 * properties keyed by this instance's ID, get and set actions, and mode events. createUI then
 * emits a layout script that refers to those property keys. Device readings enter through
 * updateDeviceValues or retrieveAttributes, and user input comes through the action handlers into
 * the apply methods. setMode recomputes icon, label, the displayed Value and button visibility,
 * and the setpoints, mode string and value format are shared state read by every later update.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{

    /// <summary>
    /// Only long and double T get the typed steps. Each type switch tests the runtime type of the
    /// heat setpoint, which for those value types is a boxed default(T) even before any value is
    /// set. Any other T matches no case, so those steps are left out.
    /// </summary>
    public class CPLLCSDKExtensionUIThermostat<T> : CPLLCSDKExtensionUIBase, IThermostat
    {
        /// <summary>
        /// initId has to run before any key is built, since every attribute, property, action and
        /// event key ends with getID(). The device is also kept in the private field that
        /// getDevice() reads throughout the class.
        /// </summary>
        public CPLLCSDKExtensionUIThermostat(ICPLLCOwner owner, CPLLCHVACDevice device, int id)
        {
            initProperties(owner);
            initBaseClass(device);
            initId(id);
            setDevice(device);
        }

        #region Delegates
        /// <summary>
        /// Invoked by applyHeatSetpoint inside the batched property update, after the new setpoint
        /// is stored, persisted and pushed to its property. It is not raised when
        /// updateDeviceValues or retrieveAttributes changes the heat setpoint.
        /// </summary>
        public Action onHeatSetpointChanged { get; set; }

        public Action onCoolSetpointChanged { get; set; }

        public Action onAutoSetpointChanged { get; set; }

        public Action onSetpointChanged { get; set; }

        /// <summary>
        /// Receives the lower-cased mode string from setMode only when its trigger argument is
        /// true, so retrieveAttributes raises it while updateDeviceValues does not.
        /// </summary>
        public Action<string> onModeChanged { get; set; }
        #endregion

        #region Attributes
        /// <summary>
        /// Set to "mm" for long or "mm.m" for double by establishConfigProperties, and null before
        /// that. The get actions and createUI both pass it on, so establishProperties has to run
        /// before establishActions and createUI for the format to reach them.
        /// </summary>
        private string valueFormat;
        private string getValueFormat() => this.valueFormat;
        private void setValueFormat(string value) => this.valueFormat = value;
        /// <summary>
        /// Icon and label are written only by setMode and read through getIcon and getLabel when
        /// updateUI pushes them to the properties.
        /// </summary>
        private string attrIcon;
        private string getAttrIcon() => this.attrIcon;
        private void setAttrIcon(string value) => this.attrIcon = value;
        private string attrLabel;
        private string getAttrLabel() => this.attrLabel;
        private void setAttrLabel(string value) => this.attrLabel = value;
        #endregion

        #region Properties
        public T Min { get; set; }
        public T Max { get; set; }
        public T Step { get; set; }
        public int totalIDs { get; set; } = 1;
        /// <summary>
        /// Holds the setpoint for the current mode: setMode picks it per mode, and each apply
        /// method overwrites it with the value just applied. initializeUI shows it as the
        /// temperature until updateUI replaces that with currentTemp.
        /// </summary>
        public T Value { get; set; }
        /// <summary>
        /// Filled only by updateDeviceValues from the device reading; updateUI publishes it as the
        /// temperature property.
        /// </summary>
        public T currentTemp { get; set; }
        #endregion

        #region Private
        private CPLLCHVACDevice device;
        private CPLLCHVACDevice getDevice() => this.device;
        private void setDevice(CPLLCHVACDevice value) => this.device = value;
        /// <summary>
        /// Setpoints for the three modes, kept in T. The heat setpoint's runtime type also drives
        /// every long/double switch in this class.
        /// </summary>
        private T heatSetpoint;
        private T getHeatSetpoint() => this.heatSetpoint;
        private void setHeatSetpoint(T value) => this.heatSetpoint = value;
        private T coolSetpoint;
        private T getCoolSetpoint() => this.coolSetpoint;
        private void setCoolSetpoint(T value) => this.coolSetpoint = value;
        private T autoSetpoint;
        private T getAutoSetpoint() => this.autoSetpoint;
        private void setAutoSetpoint(T value) => this.autoSetpoint = value;
        /// <summary>
        /// Lower case once setMode has run. It is compared against the mode names in setMode and
        /// persisted under the temperature attribute key.
        /// </summary>
        private string strMode;
        private string getStrMode() => this.strMode;
        private void setStrMode(string value) => this.strMode = value;
        #endregion

        public string getIcon() { return getAttrIcon(); }
        public string getLabel() { return getAttrLabel(); }
        public double getDouble() { return Convert.ToDouble(Value); }
        public long getLong() { return Convert.ToInt64(Value); }

        /// <summary>
        /// Only logs; nothing registered by the establish methods is removed here.
        /// </summary>
        public override void Dispose()
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> Disposed");
        }

        /// <summary>
        /// Attribute keys name values in the owner's nd store and the configuration controller.
        /// With ID 3 this yields "tlp-heat-setpoint-3", so two thermostats on one owner stay apart
        /// only while their IDs differ.
        /// </summary>
        private string getIdAttrHeatingSetpoint()
        {
            return $"tlp-heat-setpoint-{this.getID()}";
        }

        private string getIdAttrCoolingSetpoint()
        {
            return $"tlp-cool-setpoint-{this.getID()}";
        }

        private string getIdAttrAutoSetpoint()
        {
            return $"tlp-auto-setpoint-{this.getID()}";
        }

        /// <summary>
        /// The value kept under this key is the mode string. establishAttributes and setMode write
        /// it, and retrieveAttributes reads it back with getString.
        /// </summary>
        private string getIdAttrTemperature()
        {
            return $"tlp-temperature-{this.getID()}";
        }

        /// <summary>
        /// Seeds the owner's nd store from the device's current targets and mode, giving
        /// retrieveAttributes stored entries to read when the base class uses saved state.
        /// </summary>
        public override void establishAttributes()
        {
            var tempHeat = this.getDevice().targetTempHeat;
            var tempCool = this.getDevice().targetTempCool;
            var tempAuto = this.getDevice().targetTempAuto;
            var mode = this.getDevice().currentMode;

            this.onConsole?.Invoke(string.Format("{0} -> {1} -> Temp Heat: {2}, Temp Cool: {3}, Temp Auto: {4}, Mode: {5}", methodName, this.getBaseClass().coverType, tempHeat, tempCool, tempAuto, mode));

            // The heat setpoint is read here only for its runtime type. With T long the device
            // targets go through an explicit long cast, which drops any fraction, so a target of
            // 21.7 is stored as 21.
            var val = this.getHeatSetpoint();
            switch (val)
            {
                case long _:
                    this.onConsole?.Invoke(string.Format("{0} -> {1} -> Temp Heat: {2}, Temp Cool: {3}, Temp Auto: {4}", methodName, this.getBaseClass().coverType, tempHeat, tempCool, tempAuto));
                    this.getOwner().nd.addData(this.getIdAttrHeatingSetpoint(), (long)tempHeat);
                    this.getOwner().nd.addData(this.getIdAttrCoolingSetpoint(), (long)tempCool);
                    this.getOwner().nd.addData(this.getIdAttrAutoSetpoint(), (long)tempAuto);
                    break;

                case double _:
                    this.onConsole?.Invoke(string.Format("{0} -> {1} -> Temp Heat: {2}, Temp Cool: {3}, Temp Auto: {4}", methodName, this.getBaseClass().coverType, tempHeat, tempCool, tempAuto));
                    this.getOwner().nd.addData(this.getIdAttrHeatingSetpoint(), tempHeat);
                    this.getOwner().nd.addData(this.getIdAttrCoolingSetpoint(), tempCool);
                    this.getOwner().nd.addData(this.getIdAttrAutoSetpoint(), tempAuto);
                    break;
            }

            // Written for every T, including one that matched neither case above.
            this.getOwner().nd.addData(this.getIdAttrTemperature(), mode);
        }

        /// <summary>
        /// Picks the source for each value: with useSaveState set, the setpoints and mode come from
        /// the nd store; otherwise they come straight from the device. setMode then runs, which
        /// saves the mode again and recomputes icon, label and flags.
        /// </summary>
        public override void retrieveAttributes()
        {
            this.onConsole?.Invoke($"{methodName} -> {this.getBaseClass().coverType}");
            var newMode = this.getBaseClass().useSaveState ? this.getOwner().nd.getString(this.getIdAttrTemperature()) : this.getDevice()?.currentMode;

            var val = this.getHeatSetpoint();
            switch (val)
            {
                case long _:
                    long newTempHeat = this.getBaseClass().useSaveState ? this.getOwner().nd.getLong(this.getIdAttrHeatingSetpoint()) : (long)this.getDevice()?.targetTempHeat;
                    long newTempCool = this.getBaseClass().useSaveState ? this.getOwner().nd.getLong(this.getIdAttrCoolingSetpoint()) : (long)this.getDevice()?.targetTempCool;
                    long newTempAuto = this.getBaseClass().useSaveState ? this.getOwner().nd.getLong(this.getIdAttrAutoSetpoint()) : (long)this.getDevice()?.targetTempAuto;
                    
                    // Convert.ChangeType returns an object whose runtime type is typeof(T), so the
                    // cast to T unboxes it. This branch is reached only once T has matched long.
                    setHeatSetpoint((T)Convert.ChangeType(newTempHeat, typeof(T)));
                    setCoolSetpoint((T)Convert.ChangeType(newTempCool, typeof(T)));
                    setAutoSetpoint((T)Convert.ChangeType(newTempAuto, typeof(T)));
                    break;

                case double _:
                    double? newTempHeat2 = this.getBaseClass().useSaveState ? this.getOwner().nd.getDouble(this.getIdAttrHeatingSetpoint()) : this.getDevice()?.targetTempHeat;
                    double? newTempCool2 = this.getBaseClass().useSaveState ? this.getOwner().nd.getDouble(this.getIdAttrCoolingSetpoint()) : this.getDevice()?.targetTempCool;
                    double? newTempAuto2 = this.getBaseClass().useSaveState ? this.getOwner().nd.getDouble(this.getIdAttrAutoSetpoint()) : this.getDevice()?.targetTempAuto;

                    setHeatSetpoint((T)Convert.ChangeType(newTempHeat2, typeof(T)));
                    setCoolSetpoint((T)Convert.ChangeType(newTempCool2, typeof(T)));
                    setAutoSetpoint((T)Convert.ChangeType(newTempAuto2, typeof(T)));
                    break;
            }

            // With true, onModeChanged receives the restored mode. The mode events do not depend
            // on this flag, only on useEvents and the last mode state.
            this.setMode(newMode, true);
        }

        /// <summary>
        /// Each property key method feeds both the registration in establishProperties and the
        /// script in createUI, which keeps the two in step for this ID.
        /// </summary>
        private string getIdPropTempRange()
        {
            return $"tlp-prop-temp-range-{this.getID()}";
        }

        private string getIdPropTempStep()
        {
            return $"tlp-prop-temp-step-{this.getID()}";
        }

        private string getIdPropHeatSetpoint()
        {
            return $"tlp-prop-heat-setpoint-{this.getID()}";
        }

        private string getIdPropCoolSetpoint()
        {
            return $"tlp-prop-cool-setpoint-{this.getID()}";
        }

        private string getIdPropAutoSetpoint()
        {
            return $"tlp-prop-auto-setpoint-{this.getID()}";
        }

        private string getIdPropTemperature()
        {
            return $"tlp-prop-temperature-{this.getID()}";
        }

        private string getIdPropUIVis()
        {
            return $"tlp-prop-visible-{this.getID()}";
        }

        private string getIdPropModeVis()
        {
            return $"tlp-prop-visible-mode-{this.getID()}";
        }

        private string getIdPropHeatButtonVisible()
        {
            return $"tlp-prop-heat-btn-vis-{this.getID()}";
        }

        private string getIdPropCoolButtonVisible()
        {
            return $"tlp-prop-cool-btn-vis-{this.getID()}";
        }

        private string getIdPropAutoEnabled()
        {
            return $"tlp-prop-enable-auto-{this.getID()}";
        }

        private string getIdPropIcon()
        {
            return $"tlp-prop-icon-{this.getID()}";
        }

        private string getIdPropIconVis()
        {
            return $"tlp-prop-visible-icon-{this.getID()}";
        }

        private string getIdPropLabel()
        {
            return $"tlp-prop-label-{this.getID()}";
        }

        /// <summary>
        /// Registers every UI property before any value is given. Each setpoint and the temperature
        /// property name a range property key as their third constructor argument, so the range
        /// entries are created first.
        /// </summary>
        public void establishProperties(double min, double max, double step)
        {
            this.onConsole?.Invoke(string.Format("{0} -> {1} -> Min: {2}, Max: {3}, Step: {4}", methodName, this.getBaseClass().coverType, min, max, step));

            this.getOwner().Properties[this.getIdPropTempRange()] = new SOLNOTECProperty<DriverEntityValueRange>(this.getOwner(), this.getIdPropTempRange(), null, null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropTempStep()] = new SOLNOTECProperty<DriverEntityValueRange>(this.getOwner(), this.getIdPropTempStep(), null, null, null, null, false, true, false);

            // Must follow the two range registrations above, since it casts those entries and
            // writes into them. It also sets the value format used later by establishActions and
            // createUI.
            this.establishConfigProperties(min, max, step);

            this.getOwner().Properties[this.getIdPropIcon()] = new SOLNOTECProperty<string>(this.getOwner(), this.getIdPropIcon(), null, null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropIconVis()] = new SOLNOTECProperty<string>(this.getOwner(), this.getIdPropIconVis(), null, null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropLabel()] = new SOLNOTECProperty<string>(this.getOwner(), this.getIdPropLabel(), null, null, null, null, false, true, false);

            this.getOwner().Properties[this.getIdPropHeatSetpoint()] = new SOLNOTECProperty<T>(this.getOwner(), this.getIdPropHeatSetpoint(), this.getIdPropTempRange(), null, null, null, false, true, false);
            // The cool setpoint names the step range key, while heat, auto and temperature name
            // the temperature range. Its bounds therefore come from rangeStep, which
            // establishConfigProperties shifts up by one.
            this.getOwner().Properties[this.getIdPropCoolSetpoint()] = new SOLNOTECProperty<T>(this.getOwner(), this.getIdPropCoolSetpoint(), this.getIdPropTempStep(), null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropAutoSetpoint()] = new SOLNOTECProperty<T>(this.getOwner(), this.getIdPropAutoSetpoint(), this.getIdPropTempRange(), null, null, null, false, true, false);

            this.getOwner().Properties[this.getIdPropHeatButtonVisible()] = new SOLNOTECProperty<bool>(this.getOwner(), this.getIdPropHeatButtonVisible(), null, null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropCoolButtonVisible()] = new SOLNOTECProperty<bool>(this.getOwner(), this.getIdPropCoolButtonVisible(), null, null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropAutoEnabled()] = new SOLNOTECProperty<bool>(this.getOwner(), this.getIdPropAutoEnabled(), null, null, null, null, false, true, false);

            this.getOwner().Properties[this.getIdPropTemperature()] = new SOLNOTECProperty<T>(this.getOwner(), this.getIdPropTemperature(), this.getIdPropTempRange(), null, null, null, false, true, false);
            this.getOwner().Properties[this.getIdPropUIVis()] = new SOLNOTECProperty<bool>(this.getOwner(), this.getIdPropUIVis(), null, null, null, null, false, true, false);

            // Registered as a string. initializeUI writes the value format into it, and updateUI
            // later writes the mode label.
            this.getOwner().Properties[this.getIdPropModeVis()] = new SOLNOTECProperty<string>(this.getOwner(), this.getIdPropModeVis(), null, null, null, null, false, true, false);
        }

        /// <summary>
        /// Builds the two ranges for this T. For a T that is neither long nor double, both ranges
        /// stay at (0, 0, 0) and the value format stays null.
        /// </summary>
        private void establishConfigProperties(double min, double max, double step)
        {
            DriverEntityValueRange rangeTemp = new DriverEntityValueRange(0, 0, 0);
            DriverEntityValueRange rangeStep = new DriverEntityValueRange(0, 0, 0);

            switch (this.getHeatSetpoint())
            {
                case long _:
                    // The long casts truncate toward zero, so min 16.5, max 30.9 and step 0.5
                    // become 16, 30 and 0.
                    var valMin = (long)min;
                    var valMax = (long)max;
                    var valStep = (long)step;

                    rangeTemp = new DriverEntityValueRange(valMin, valMax, valStep);
                    // The second range is the first shifted up by one at both ends, with the same
                    // step. For example, 16..30 becomes 17..31, and it is the range the cool
                    // setpoint property names.
                    rangeStep = new DriverEntityValueRange(valMin + 1, valMax + 1, valStep);

                    this.setValueFormat("mm");
                    break;

                case double _:
                    var valMin2 = min;
                    var valMax2 = max;
                    var valStep2 = step;

                    rangeTemp = new DriverEntityValueRange(valMin2, valMax2, valStep2);
                    rangeStep = new DriverEntityValueRange(valMin2 + 1, valMax2 + 1, valStep2);

                    this.setValueFormat("mm.m");
                    break;
            }

            ((SOLNOTECProperty<DriverEntityValueRange>)this.getOwner().Properties[this.getIdPropTempRange()]).Value = rangeTemp;
            ((SOLNOTECProperty<DriverEntityValueRange>)this.getOwner().Properties[this.getIdPropTempStep()]).Value = rangeStep;
        }

        /// <summary>
        /// Action keys use short get- and set- prefixes plus the ID, so each thermostat instance
        /// has its own six action keys.
        /// </summary>
        private string getIdActGetHeatSetpoint()
        {
            return $"get-heat-{this.getID()}";
        }

        private string getIdActSetTemperatureForHeat()
        {
            return $"set-heat-{this.getID()}";
        }

        private string getIdActGetCoolSetpoint()
        {
            return $"get-cool-{this.getID()}";
        }

        private string getIdActSetTemperatureForCool()
        {
            return $"set-cool-{this.getID()}";
        }

        private string getIdActGetAutoSetpoint()
        {
            return $"get-auto-{this.getID()}";
        }

        private string getIdActSetTemperatureForAuto()
        {
            return $"set-auto-{this.getID()}";
        }

        /// <summary>
        /// Every action key is passed to Remove before it is registered again. Get actions follow
        /// the device's mode list: heat and cool require a device without a single setpoint, while
        /// auto is registered when the device lists auto or uses a single setpoint. All three set
        /// actions are requested in every case.
        /// </summary>
        public override void establishActions()
        {
            this.onConsole?.Invoke($"{this.methodName} -> {this.getBaseClass().coverType} -> Start...");

            SOLNOTECAction.Remove(this.getOwner(), this.getIdActGetHeatSetpoint());
            if (this.getDevice().modes.ContainsKey("heat") && !this.getDevice().useSingleSetPoint)
            {
                var act = SOLNOTECAction.get<T>(this.getOwner(), this.getIdActGetHeatSetpoint(), "XGEN-Get-Temp-Heat", "XGEN-Get-Temp-Heat", this.getValueFormat(), this.getIdPropTempRange(), null);
                act.onExecuted += getHeatSetpoint;
            }

            SOLNOTECAction.Remove(this.getOwner(), this.getIdActGetCoolSetpoint());
            if (this.getDevice().modes.ContainsKey("cool") && !this.getDevice().useSingleSetPoint)
            {
                var act = SOLNOTECAction.get<T>(this.getOwner(), this.getIdActGetCoolSetpoint(), "XGEN-Get-Temp-Cool", "XGEN-Get-Temp-Cool", this.getValueFormat(), this.getIdPropTempStep(), null);
                act.onExecuted += getCoolSetpoint;
            }

            SOLNOTECAction.Remove(this.getOwner(), this.getIdActGetAutoSetpoint());
            // With a single setpoint, this one get action serves every mode. Its description drops
            // the "-Auto" suffix to become "XGEN-Get-Temp", while the fourth argument stays
            // "XGEN-Get-Temp-Auto", the key getAutoSetpoint reads.
            if (this.getDevice().modes.ContainsKey("auto") || this.getDevice().useSingleSetPoint)
            {
                string desc = string.Format("XGEN-Get-Temp{0}", (this.getDevice().useSingleSetPoint ? "" : "-Auto"));
                var act = SOLNOTECAction.get<T>(this.getOwner(), this.getIdActGetAutoSetpoint(), desc, "XGEN-Get-Temp-Auto", this.getValueFormat(), this.getIdPropTempRange(), null);
                act.onExecuted += getAutoSetpoint;
            }

            SOLNOTECAction.Remove(this.getOwner(), this.getIdActSetTemperatureForHeat());
            // The null check means a set action that was not created gets no handler. The attached
            // handlers read the parameter named "value".
            var actSetHeat = SOLNOTECAction.set<T>(this.getOwner(), this.getIdActSetTemperatureForHeat());
            if (null != actSetHeat)
            {
                actSetHeat.onExecuted += onSetTemperatureForHeat;
            }

            SOLNOTECAction.Remove(this.getOwner(), this.getIdActSetTemperatureForCool());
            var actSetCool = SOLNOTECAction.set<T>(this.getOwner(), this.getIdActSetTemperatureForCool());
            if (null != actSetCool)
            {
                actSetCool.onExecuted += onSetTemperatureForCool;
            }

            SOLNOTECAction.Remove(this.getOwner(), this.getIdActSetTemperatureForAuto());
            var actSetAuto = SOLNOTECAction.set<T>(this.getOwner(), this.getIdActSetTemperatureForAuto());
            if (null != actSetAuto)
            {
                actSetAuto.onExecuted += onSetTemperatureForAuto;
            }
        }

        /// <summary>
        /// Shared path for the heat get and set actions. When the owner is unlicensed or disabled
        /// it returns after logging, and the setpoint and property keep their previous values.
        /// Otherwise it stores the setpoint, makes it the current Value, persists its text under
        /// the heating attribute key and pushes it inside a batched property update.
        /// </summary>
        private void applyHeatSetpoint(T val)
        {
            this.onConsole?.Invoke(string.Format("{0} -> {1} -> New Heat Setpoint {2}", methodName, this.getBaseClass().coverType, val));

            if (!this.getOwner().isLicensed || !this.getOwner().isEnabled)
            {
                return;
            }

            this.setHeatSetpoint(val);
            // Value follows the last applied setpoint whatever the current mode is. For example,
            // applying cool 24 while in heat mode leaves Value at 24 until setMode runs again.
            this.Value = this.getHeatSetpoint();

            // The interpolated string uses the current culture's number format when the setpoint
            // is turned into text.
            CPLLCIO.SaveValue(this.getOwner().Base.ConfigurationController, this.getIdAttrHeatingSetpoint(), $"{this.getHeatSetpoint()}");

            // The callback runs inside the using block, so any property change made by
            // onHeatSetpointChanged handlers happens before the batch is disposed.
            using (var propertiesBatch = this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropHeatSetpoint()]).Value = this.getHeatSetpoint();

                onHeatSetpointChanged?.Invoke();
            }
        }

        /// <summary>
        /// Same sequence as applyHeatSetpoint for the cool setpoint, with the same licence and
        /// enable guard.
        /// </summary>
        private void applyCoolSetpoint(T val)
        {
            this.onConsole?.Invoke(string.Format("{0} -> {1} -> New Cool Setpoint {2}", methodName, this.getBaseClass().coverType, val));

            if (!this.getOwner().isLicensed || !this.getOwner().isEnabled)
            {
                return;
            }

            this.setCoolSetpoint(val);
            this.Value = this.getCoolSetpoint();

            CPLLCIO.SaveValue(this.getOwner().Base.ConfigurationController, this.getIdAttrCoolingSetpoint(), $"{this.getCoolSetpoint()}");

            using (var propertiesBatch = this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropCoolSetpoint()]).Value = this.getCoolSetpoint();

                onCoolSetpointChanged?.Invoke();
            }
        }

        /// <summary>
        /// Same sequence for the auto setpoint, which is also the value setMode shows for heat and
        /// cool on a single-setpoint device.
        /// </summary>
        private void applyAutoSetpoint(T val)
        {
            this.onConsole?.Invoke(string.Format("{0} -> {1} -> New Auto Setpoint {2}", methodName, this.getBaseClass().coverType, val));

            if (!this.getOwner().isLicensed || !this.getOwner().isEnabled)
            {
                return;
            }

            this.setAutoSetpoint(val);
            this.Value = this.getAutoSetpoint();

            CPLLCIO.SaveValue(this.getOwner().Base.ConfigurationController, this.getIdAttrAutoSetpoint(), $"{this.getAutoSetpoint()}");

            using (var propertiesBatch = this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropAutoSetpoint()]).Value = this.getAutoSetpoint();

                onAutoSetpointChanged?.Invoke();
            }
        }

        private string getIdEvTempModeChanged()
        {
            return $"temp-mode-changed-{this.getID()}";
        }

        private string getIdEvTempModeChanging()
        {
            return $"temp-mode-changing-{this.getID()}";
        }

        /// <summary>
        /// Recreates both mode events for this ID and only then turns on useEvents. Until this has
        /// run, the two trigger methods update the mode state without firing anything.
        /// </summary>
        public override void establishEvents()
        {
            this.onConsole?.Invoke($"{this.methodName} -> {this.getBaseClass().coverType} -> Start...");

            SOLNOTECEvent.Remove(this.getOwner(), this.getIdEvTempModeChanged());
            this.getOwner().Events[this.getIdEvTempModeChanged()] = new SOLNOTECEvent(this.getOwner(), this.getIdEvTempModeChanged(), "When Temperature Mode Changing Is Completed", true);

            SOLNOTECEvent.Remove(this.getOwner(), this.getIdEvTempModeChanging());
            this.getOwner().Events[this.getIdEvTempModeChanging()] = new SOLNOTECEvent(this.getOwner(), this.getIdEvTempModeChanging(), "When Temperature Mode Changing Begins", true);

            this.setUseEvents(true);
        }

        /// <summary>
        /// Last mode state for event edge detection: 0 at start, 2 after "off", and 3 after any
        /// other mode.
        /// </summary>
        private int mode { get; set; }
        private int getMode() => this.mode;
        private void setMode(int val) => this.mode = val;

        private bool useEvents { get; set; } = false;
        private bool getUseEvents() => this.useEvents;
        private void setUseEvents(bool val) => this.useEvents = val;


        /// <summary>
        /// Fires the changed event only on entry into the off state, so setMode("heat") followed by
        /// setMode("off") twice fires it once. The state is updated even while events are off, so
        /// an off set before establishEvents fires nothing on a later repeated off.
        /// </summary>
        private void triggerModeChanged()
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> Trigger Mode Changed...");

            if (this.getMode() != 2 && this.getUseEvents())
            {
                this.getOwner().Events[this.getIdEvTempModeChanged()].Trigger();
            }

            this.setMode(2);
        }

        /// <summary>
        /// Mirror of triggerModeChanged for every non-off mode. Switching from heat to cool fires
        /// nothing, because both count as state 3; only a change from off or from the initial state
        /// fires the changing event.
        /// </summary>
        private void triggerModeChanging()
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> Trigger Mode Changing...");

            if (this.getMode() != 3 && this.getUseEvents())
            {
                this.getOwner().Events[this.getIdEvTempModeChanging()].Trigger();
            }

            this.setMode(3);
        }

        /// <summary>
        /// Builds the layout text for this instance. It is a uiCellList entry whose fields hold
        /// property key names rather than values, followed by a spacer uiCell.
        /// </summary>
        public override string createUI(int indent)
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> {this.methodName} -> Creating [{this.getValueFormat()}] UI...");

            var script = "";

            script += CPLLCSDKUIX.uiBeginOfLine("uiCellList {", indent);
            script += CPLLCSDKUIX.uiId(string.Format("thermostat-{0}", this.getID()));
            // Icon and label are written into the line as bare key names next to the id field.
            script += ", icon: " + this.getIdPropIcon() + ", label: " + this.getIdPropLabel() + ",";
            script += CPLLCSDKUIX.uiEndofLine(false);

            script += CPLLCSDKUIX.uiBeginOfLine(indent + 3);
            script += "heat: { value: " + this.getIdPropHeatSetpoint() + ", visible: " + this.getIdPropHeatButtonVisible() + " }";
            script += CPLLCSDKUIX.uiEndofLine(false);

            script += CPLLCSDKUIX.uiBeginOfLine(indent + 3);
            script += "cool: { value: " + this.getIdPropCoolSetpoint() + ", visible: " + this.getIdPropCoolButtonVisible() + " }";
            script += CPLLCSDKUIX.uiEndofLine(false);

            script += CPLLCSDKUIX.uiBeginOfLine(indent + 3);
            script += "auto: { value: " + this.getIdPropAutoSetpoint() + ", visible: " + this.getIdPropAutoEnabled() + " }";
            script += CPLLCSDKUIX.uiEndofLine(false);

            script += CPLLCSDKUIX.uiBeginOfLine(indent + 3);
            // The value format is the one literal value in the script. If establishProperties has
            // not run, it is null and concatenates as an empty string.
            script += "temperature: { value: " + this.getIdPropTemperature() + ", mode: " + this.getIdPropModeVis() + ", format: " + this.getValueFormat() + " }";
            script += CPLLCSDKUIX.uiEndofLine(false);

            script += CPLLCSDKUIX.uiBeginOfLine(indent + 3);
            script += "visibility: { icon: " + this.getIdPropIconVis() + ", visible: " + this.getIdPropUIVis() + " }";
            // Only this last field line and the spacer line pass true to uiEndofLine; the lines
            // before pass false.
            script += CPLLCSDKUIX.uiEndofLine(true);

            script += CPLLCSDKUIX.uiBeginOfLine("uiCell {", indent);
            script += CPLLCSDKUIX.uiId(string.Format("thermostat-spacer-{0}", this.getID()));
            script += " }";
            script += CPLLCSDKUIX.uiEndofLine(true);

            return script;
        }


        /// <summary>
        /// Public mode handler, also called by retrieveAttributes and updateDeviceValues. It
        /// lower-cases the mode and picks icon, label and, for the setpoint modes, the displayed
        /// Value. It then sets the button flags and persists the mode. Finally it optionally
        /// notifies onModeChanged and always updates the mode-event state.
        /// </summary>
        public void setMode(string mode, bool trigger = true)
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> {this.methodName} -> Mode: {mode}...");

            this.setStrMode(mode.ToLower());

            switch (this.getStrMode())
            {
                case "off":
                    this.setAttrIcon("mdi:power");
                    this.setAttrLabel("Off");
                    this.setFlagValues(false, false, false);
                    break;

                case "heat":
                    this.setAttrIcon("mdi:fire");
                    this.setAttrLabel("Heat");
                    // On a single-setpoint device, heat and cool show the auto setpoint, since
                    // establishActions registers only the auto get action then.
                    this.Value = (this.getDevice().useSingleSetPoint ? this.getAutoSetpoint() : this.getHeatSetpoint());
                    this.setFlagValues(true, false, false);
                    break;

                case "cool":
                    this.setAttrIcon("mdi:snowflake");
                    this.setAttrLabel("Cool");
                    this.Value = (this.getDevice().useSingleSetPoint ? this.getAutoSetpoint() : this.getCoolSetpoint());
                    this.setFlagValues(false, true, false);
                    break;

                // Modes without a setpoint, such as off and decool, hide every button and leave
                // Value as it was.
                case "decool":
                    this.setAttrIcon("mdi:snowflake-check");
                    this.setAttrLabel("Decool");
                    this.setFlagValues(false, false, false);
                    break;

                case "auto":
                    this.setAttrIcon("mdi:car-defrost-front");
                    this.setAttrLabel("Auto");
                    this.Value = this.getAutoSetpoint();
                    this.setFlagValues(false, false, true);
                    break;

                // Handled exactly like heat, including the same icon and label.
                case "heatie":
                    this.setAttrIcon("mdi:fire");
                    this.setAttrLabel("Heat");
                    this.Value = (this.getDevice().useSingleSetPoint ? this.getAutoSetpoint() : this.getHeatSetpoint());
                    this.setFlagValues(true, false, false);
                    break;

                // Keeps cool above heat by setting it to heat + 1. With heat 22 and cool 20, cool
                // becomes 23. Value is left unchanged in this mode.
                case "deautoie":
                    switch (this.getHeatSetpoint())
                    {
                        case long _:
                            // The casts go through object because a generic T cannot be converted
                            // to long directly; the unboxing succeeds because this case matched
                            // long.
                            var tH = (long)(object)this.getHeatSetpoint();
                            var tC = (long)(object)this.getCoolSetpoint();
                            if (tH >= tC)
                            {
                                tC = tH + 1;
                                this.setCoolSetpoint((T)Convert.ChangeType(tC, typeof(T)));

                                CPLLCIO.SaveValue(this.getOwner().Base.ConfigurationController, this.getIdAttrCoolingSetpoint(), $"{this.getCoolSetpoint()}");

                                ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropCoolSetpoint()]).Value = this.getCoolSetpoint();
                            }
                            break;

                        case double _:
                            var tH2 = (double)(object)this.getHeatSetpoint();
                            var tC2 = (double)(object)this.getCoolSetpoint();
                            if (tH2 >= tC2)
                            {
                                tC2 = tH2 + 1;
                                this.setCoolSetpoint((T)Convert.ChangeType(tC2, typeof(T)));

                                CPLLCIO.SaveValue(this.getOwner().Base.ConfigurationController, this.getIdAttrCoolingSetpoint(), $"{this.getCoolSetpoint()}");

                                ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropCoolSetpoint()]).Value = this.getCoolSetpoint();
                            }
                            break;
                    }

                    // Both heat and cool flags are set after the adjustment. Without a single
                    // setpoint, both buttons show and auto stays disabled; with one, both are
                    // hidden and auto is enabled.
                    this.setAttrIcon("mdi:fire");
                    this.setAttrLabel("Gat-Baas");
                    this.setFlagValues(true, true, false);
                    break;

                default:
                    this.setAttrIcon("mdi:car-defrost-front");
                    // Unknown modes keep the caller's original casing in the label: "Fan" gives
                    // the label "Fan", while the stored mode is "fan".
                    this.setAttrLabel(mode);
                    this.setFlagValues(false, false, false);
                    break;
            }

            // The mode is saved on every call, including calls from updateDeviceValues with
            // trigger false.
            CPLLCIO.SaveValue(this.getOwner().Base.ConfigurationController, this.getIdAttrTemperature(), $"{this.getStrMode()}");

            if (trigger)
            {
                this.onModeChanged?.Invoke(this.getStrMode());
            }

            // Off goes to the changed event and returns early. Every other mode, known or not,
            // goes to the changing event.
            if (this.getStrMode() == "off")
            {
                this.triggerModeChanged();
                return;
            }

            this.triggerModeChanging();
        }

        /// <summary>
        /// Turns mode flags into the three visibility properties. A single-setpoint device never
        /// shows separate heat or cool buttons. Auto is enabled for auto mode, or for any heating
        /// or cooling mode on a single-setpoint device, and never when all flags are false; heat on
        /// a single-setpoint device gives false, false, true.
        /// </summary>
        private void setFlagValues(bool heatFlag, bool coolFlag, bool autoFlag)
        {
            this.onConsole?.Invoke(string.Format("{0} -> {1} -> Flags Heat: {2}, Cool: {3}, Auto: {4}", methodName, this.getBaseClass().coverType, heatFlag, coolFlag, autoFlag));

            var heatSetButtonVisible = heatFlag;
            if (this.getDevice().useSingleSetPoint)
            {
                heatSetButtonVisible = false;
            }

            var coolSetButtonVisible = coolFlag;
            if (this.getDevice().useSingleSetPoint)
            {
                coolSetButtonVisible = false;
            }

            var autoEnabled = false;
            if (heatFlag || coolFlag || autoFlag)
            {
                autoEnabled = autoFlag || this.getDevice().useSingleSetPoint;
            }

            ((SOLNOTECProperty<bool>)this.getOwner().Properties[this.getIdPropHeatButtonVisible()]).Value = heatSetButtonVisible;
            ((SOLNOTECProperty<bool>)this.getOwner().Properties[this.getIdPropCoolButtonVisible()]).Value = coolSetButtonVisible;
            ((SOLNOTECProperty<bool>)this.getOwner().Properties[this.getIdPropAutoEnabled()]).Value = autoEnabled;
        }

        /// <summary>
        /// Seeds the properties before updateUI's first writes. Here the mode property gets the
        /// value format and the temperature property the current Value, and updateUI then replaces
        /// these with the label and currentTemp.
        /// </summary>
        public override void initializeUI()
        {
            this.onConsole?.Invoke($"{this.methodName} -> {this.getBaseClass().coverType} -> Initialize: Mode: {this.getValueFormat()}, Value: {this.Value}...");

            ((SOLNOTECProperty<string>)this.getOwner().Properties[this.getIdPropModeVis()]).Value = this.getValueFormat();
            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropTemperature()]).Value = this.Value;

            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropHeatSetpoint()]).Value = this.getHeatSetpoint();
            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropCoolSetpoint()]).Value = this.getCoolSetpoint();
            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropAutoSetpoint()]).Value = this.getAutoSetpoint();

            // Once set, updateUI skips this seeding on later calls.
            this.setUICreated(true);
        }

        /// <summary>
        /// Copies the latest device readings into the fields and reapplies the device's mode
        /// without notifying onModeChanged. The setpoint and temperature properties are written by
        /// updateUI, while setMode still updates the button properties.
        /// </summary>
        public override void updateDeviceValues()
        {
            this.onConsole?.Invoke($"{this.methodName} -> {this.getBaseClass().coverType} -> Auto: {this.getDevice().targetTempAuto}...");

            // If the device supplies a double and T is long, Convert.ChangeType rounds halves to
            // even, so 21.5 becomes 22. This differs from the truncating casts in
            // establishAttributes.
            this.currentTemp = (T)Convert.ChangeType(this.getDevice().currentTemp, typeof(T));
            
            this.setAutoSetpoint((T)Convert.ChangeType(this.getDevice().targetTempAuto, typeof(T)));
            this.setHeatSetpoint((T)Convert.ChangeType(this.getDevice().targetTempHeat, typeof(T)));
            this.setCoolSetpoint((T)Convert.ChangeType(this.getDevice().targetTempCool, typeof(T)));

            // Runs after the setpoints are copied, so setMode picks the fresh value for Value and,
            // in "deautoie", compares the fresh heat and cool setpoints.
            this.setMode(this.getDevice().currentMode, false);
        }

        /// <summary>
        /// Pushes visibility, temperature, setpoints, icon and label to their properties, running
        /// initializeUI first on the first call.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            this.onConsole?.Invoke($"{this.methodName} -> {this.getBaseClass().coverType} -> Value: {this.Value}, Visible: {visible}...");

            if (!this.getUICreated())
            {
                this.initializeUI();
            }

            ((SOLNOTECProperty<bool>)this.getOwner().Properties[this.getIdPropUIVis()]).Value = visible;

            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropTemperature()]).Value = this.currentTemp;
            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropHeatSetpoint()]).Value = this.getHeatSetpoint();
            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropCoolSetpoint()]).Value = this.getCoolSetpoint();
            ((SOLNOTECProperty<T>)this.getOwner().Properties[this.getIdPropAutoSetpoint()]).Value = this.getAutoSetpoint();

            // Icon and label go both to this instance's keys and to three owner-wide keys without
            // an ID suffix. With several thermostats on one owner, those shared properties show
            // whichever instance updated last.
            var icon = this.getIcon();
            var label = this.getLabel();

            ((SOLNOTECProperty<string>)this.getOwner().Properties[this.getIdPropIcon()]).Value = icon;
            ((SOLNOTECProperty<string>)this.getOwner().Properties[this.getIdPropIconVis()]).Value = icon;

            ((SOLNOTECProperty<string>)this.getOwner().Properties[this.getIdPropModeVis()]).Value = label;
            ((SOLNOTECProperty<string>)this.getOwner().Properties[this.getIdPropLabel()]).Value = label;

            ((SOLNOTECProperty<string>)this.getOwner().Properties["tlp-prop-icon"]).Value = icon;
            ((SOLNOTECProperty<string>)this.getOwner().Properties["tlp-prop-label"]).Value = label;
            ((SOLNOTECProperty<string>)this.getOwner().Properties["tlp-prop-visible-label"]).Value = label;
        }

        #region Action Handlers

        /// <summary>
        /// Handler for the heat get action. The parameter key must match the one passed to
        /// SOLNOTECAction.get, and a missing key throws from the dictionary indexer.
        /// </summary>
        private void getHeatSetpoint(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> {this.methodName} -> Getting...");

            T val = parameters["XGEN-Get-Temp-Heat"].GetValue<T>();

            // Goes through the licence and enable guard in applyHeatSetpoint, so with an
            // unlicensed or disabled owner the received value is only logged.
            applyHeatSetpoint(val);
        }

        /// <summary>
        /// Handler for the cool get action, reading the parameter named "XGEN-Get-Temp-Cool" as
        /// registered in establishActions.
        /// </summary>
        private void getCoolSetpoint(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> {this.methodName} -> Getting...");

            T val = parameters["XGEN-Get-Temp-Cool"].GetValue<T>();
            
            applyCoolSetpoint(val);
        }

        /// <summary>
        /// Handler for the auto get action, the only get action on single-setpoint devices. It
        /// reads "XGEN-Get-Temp-Auto" even when the action's description is "XGEN-Get-Temp".
        /// </summary>
        private void getAutoSetpoint(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke($"{this.getBaseClass().coverType} -> {this.methodName} -> Getting...");

            T val = parameters["XGEN-Get-Temp-Auto"].GetValue<T>();
            
            applyAutoSetpoint(val);
        }

        /// <summary>
        /// Set handlers read the parameter named "value" and share the apply path with the get
        /// handlers, so both kinds of action end in the same stored, persisted and published
        /// setpoint.
        /// </summary>
        private void onSetTemperatureForHeat(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            applyHeatSetpoint(parameters["value"].GetValue<T>());
        }

        private void onSetTemperatureForCool(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            applyCoolSetpoint(parameters["value"].GetValue<T>());
        }

        private void onSetTemperatureForAuto(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            applyAutoSetpoint(parameters["value"].GetValue<T>());
        }

        #endregion
    }
}
