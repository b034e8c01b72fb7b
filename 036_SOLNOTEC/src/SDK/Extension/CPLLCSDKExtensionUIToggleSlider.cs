/*
 * Drives one toggle-slider control: a level of type T, read as long or double, shown with a toggle
 * that is on whenever the level differs from its minimum. All property, action and save-point
 * names derive from the constructor's id. Levels come from the device through setValue, or from
 * the UI through the get, set and toggle actions. All of them pass through handleSliderValue,
 * which updates the bound properties in one batch, saves the level and, for UI changes, calls
 * onSliderChanged. establishProperties must run before those paths, because they cast properties
 * it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// This class is to created Slider with On/Off toggle button
    /// </summary>
    public class CPLLCSDKExtensionUIToggleSlider<T> : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIToggleSlider";

        public int totalIDs { get; set; } = 1;      // total Ids used for UI 

        /// <summary>
        /// Invoked only for changes from the UI actions; levels set through setValue are not passed
        /// here.
        /// </summary>
        public Action<T> onSliderChanged;           // Application method that is called when slider is changed

        // Slider attributes
        private string _sliderType { get; set; }
        private string _sliderUnits { get; set; }
        /// <summary>
        /// Suffix from getUnits, appended to the secondary label: "%" for percent units, otherwise
        /// empty.
        /// </summary>
        private string _unit { get; set; }

        // State of UI (used by 'toggle') - is not at the minimum
        public bool State { get { return !EqualityComparer<T>.Default.Equals(Value, _min); } }

        // Current value of fader
        public T Value { get; set; }

        // Slider Properties
        public string prSliderRange { get; set; }
        public string prSliderToggle { get; set; }
        public string prSliderValue { get; set; }
        public string prSliderVisible { get; set; }
        public string prSliderLabel { get; set; }
        public string prSliderSecondary { get; set; }
        public string prSliderEnable { get; set; }

        // IO Points
        public string ioSliderSave { get; set; }

        // Action points
        public string acSliderGet { get; set; }
        public string acSliderSet { get; set; }
        public string acSliderToggle { get; set; }

        // min , max and step values are converted to doubles for calculations
        private T _min { get; set; }
        /// <summary>
        /// Only establishProperties sets these, so before it runs State compares Value with
        /// default(T).
        /// </summary>
        private T _max { get; set; }
        private T _step { get; set; }

        /// <summary>
        /// With id 7 the properties become ts007R, ts007T, ts007N, ts007V, ts007L, ts007S and
        /// ts007E, the save point 007tsSave, and the actions ts007, setTs007N and setTs007T.
        /// </summary>
        public CPLLCSDKExtensionUIToggleSlider(ICPLLCOwner owner, string sliderType, string sliderUnits, int id)
        {
            _owner = owner;
            _sliderType = sliderType;
            _sliderUnits = sliderUnits;
            _type = _sliderType;
            _id = id;

            // create property names
            prSliderRange = string.Format("ts{0:000}R", _id);
            prSliderToggle = string.Format("ts{0:000}T", _id);
            prSliderValue = string.Format("ts{0:000}N", _id);
            prSliderVisible = string.Format("ts{0:000}V", _id);
            prSliderLabel = string.Format("ts{0:000}L", _id);
            prSliderSecondary = string.Format("ts{0:000}S", _id);
            prSliderEnable = string.Format("ts{0:000}E", _id);

            // IO Points
            ioSliderSave = string.Format("{0:000}tsSave", _id);

            // Action points
            acSliderGet = string.Format("ts{0:000}", _id);
            acSliderSet = string.Format("setTs{0:000}N", _id);
            acSliderToggle = string.Format("setTs{0:000}T", _id);

            // make a unit string out of the unit
            _unit = getUnits(_sliderUnits);
        }
        /// <summary>
        /// Only logs; the slider has no parts to dispose.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] Dispose", UIX, _sliderType));
        }

        public void establishAttributes(T start)
        {
            // Registers the save point with start as its default, which retrieveAttributes later
            // reads back.
            _owner.nd.addData(ioSliderSave, start);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] retrieveAttributes", UIX, _sliderType));


            // The runtime type of the current Value picks the reader. For T long or double, even
            // the default value boxes to that type, so the check works before any level is set.
            // Any other T, or a null Value, leaves Value unchanged.
            T t = Value;

            // do a cast here
            if (t is long) Value = (T)Convert.ChangeType(_owner.nd.getLong(ioSliderSave), typeof(T));
            else if (t is double) Value = (T)Convert.ChangeType(_owner.nd.getDouble(ioSliderSave), typeof(T));
        }

        // A level from the device: shown and saved, not sent back to it.
        public void setValue(T value)
        {
            // Passes call as false so onSliderChanged does not fire. The licensing and enable
            // checks still apply.
            handleSliderValue(value, false);
        }
        
        public void establishProperties(T min, T max, T step)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishProperties {2}:{3}:{4}", UIX, _sliderType, min, max, step));


            // Store values
            _min = min;
            _max = max;
            _step = step;

            // Stays a 0, 0, 0 range unless T is long or double. For example, min 0L, max 100L and
            // step 1L give a long range from 0 to 100.
            DriverEntityValueRange r = new DriverEntityValueRange(0, 0, 0);

            // do a cast here
            if (min is long) r = new DriverEntityValueRange((long)(object)min, (long)(object)max, (long)(object)step);
            else if (min is double) r = new DriverEntityValueRange((double)(object)min, (double)(object)max, (double)(object)step);

            // create range property
            _owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, prSliderRange, null, null, null, null, false, true);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[prSliderRange]).Value = r;

            // create other properties
            _owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(_owner.Entity, prSliderValue, prSliderRange, null, null, null, false, true);
            // The value property above names prSliderRange, so the range property is created
            // first. These four hold the toggle, enable, visibility, label and secondary text.
            _owner.Properties[prSliderToggle] = new SOLNOTECProperty<bool>(_owner.Entity, prSliderToggle, null, null, null, null, false, true);
            _owner.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(_owner.Entity, prSliderEnable, null, null, null, null, false, true);
            _owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prSliderVisible, null, null, null, null, false, true);
            _owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(_owner.Entity, prSliderLabel, null, null, null, null, false, true);
            _owner.Properties[prSliderSecondary] = new SOLNOTECProperty<string>(_owner.Entity, prSliderSecondary, null, null, null, null, false, true);
        }

        /// <summary>
        /// Each action is removed before being added again, so repeated calls replace handlers
        /// rather than stacking them. The get action exists only when useSQ is true.
        /// </summary>
        public override void establishActions(bool useSQ = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishActions", UIX, _sliderType));
            onConsole?.Invoke(acSliderGet + "  " + acSliderSet + "  " + acSliderToggle);

            // select a jvalue
            SOLNOTECAction.Remove(_owner, acSliderGet);
            if (useSQ == true)
            {
                SOLNOTECAction.get<T>(_owner, acSliderGet, _sliderType + " Level", _sliderUnits, "", prSliderRange).onExecuted += delegate (string a, IDictionary<string, DriverEntityValue> v)
                {
                    try
                    {
                        onConsole?.Invoke(string.Format("{0}[{1}] establishActions set", UIX, _sliderType));
                        // The get action's parameter is named after the slider's units ("Percent").
                        handleSliderValue(v[_sliderUnits].GetValue<T>());
                    }
                    catch (Exception e)
                    {
                        // A failure reading the parameter is reported through onException instead
                        // of escaping the action.
                        onException(string.Format("{0}[{1}] establishActions get", "CPLLCSDKExtensionUISlider", _sliderType), e);
                    }
                };
            }

            // Attempt at both using SQ and direct values...  fighting UI slider from resetting to default value

            SOLNOTECAction.Remove(_owner, acSliderSet);
            // The set action reads its level from the "value" key and calls handleSliderValue with
            // call true, so the application is told.
            SOLNOTECAction.set<T>(_owner, acSliderSet).onExecuted += delegate (string a, IDictionary<string, DriverEntityValue> v)
            {
                // To support SetCustomTemperatureSlider
                T t = v["value"].GetValue<T>();

                onConsole?.Invoke(string.Format("{0}[{1}] establishSliderActions set [{2}]", UIX, _sliderType, t));


                handleSliderValue(t);
            };

            SOLNOTECAction.Remove(_owner, acSliderToggle);
            // The toggle reads its bool from the "value" key as well.
            SOLNOTECAction.set<bool>(_owner, acSliderToggle).onExecuted += delegate (string a, IDictionary<string, DriverEntityValue> v)
            {
                // To support SetCustomTemperatureSliderToggle
                bool b = v["value"].GetValue<bool>();

                onConsole?.Invoke(string.Format("{0}[{1}] establishSliderActions set [{2}]", UIX, _sliderType, b));

                // The toggle sends the slider to its ends: on sets _max and off sets _min, so
                // State is false only when the value is at the min.
                handleSliderValue(b ? _max : _min);
            };
        }

        /// <summary>
        /// While the owner is unlicensed or disabled, the value is dropped without being stored.
        /// Otherwise Value changes first, then one batch writes the value, toggle, secondary text
        /// and saved level and makes the optional callback. Example with units "Percent" and min 0:
        /// value 40 gives toggle true, secondary "40%" and saved "40"; value 0 gives toggle false
        /// and "0%".
        /// </summary>
        private void handleSliderValue(T value, bool call = true)
        {
            if (_owner.isLicensed == false) return;
            if (_owner.isEnabled == false) return;

            Value = value;
                
            // Avoid pushing properties until all are set
            using (var pause = _owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                // Update properties
                ((SOLNOTECProperty<T>)_owner.Properties[prSliderValue]).Value = Value;
                ((SOLNOTECProperty<bool>)_owner.Properties[prSliderToggle]).Value = State;

                // Update UI
                ((SOLNOTECProperty<string>)_owner.Properties[prSliderSecondary]).Value = string.Format("{0}{1}", Value, _unit);

                // Save level here
                CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioSliderSave, string.Format("{0}", Value));

                // call any actions if we are supposed to
                if (call == true) onSliderChanged?.Invoke(value);
            }

        }

        // method to return unit string from units
        private string getUnits(string units)
        {
            // Only "percent", in any letter case, maps to "%"; other units such as "Degrees" give
            // an empty suffix.
            return units.ToLower() == "percent" ? "%" : "";
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishEvents", UIX, _sliderType));
        }

        /// <summary>
        /// Returns one toggleslider line at indent plus 3, binding the label, secondary, toggle,
        /// value, visible and enabled properties. The control id uses two digits, so id 7 gives
        /// sl07 while the properties keep ts007.
        /// </summary>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] createUi", UIX, _sliderType));

            // create UIx Id's
            string sl = string.Format("sl{0:00}", _id);
            string rl = string.Format("rl{0:00}", _id);  // used only if visibility property is required...

            // create toggleslider

            return CPLLCSDKUIX.uiBeginOfLine("toggleslider", indent + 3)  
                + CPLLCSDKUIX.uiId(sl)
                + CPLLCSDKUIX.uiLabel(prSliderLabel)
                + CPLLCSDKUIX.uiSecondaryLabel(prSliderSecondary)
                + CPLLCSDKUIX.uiToggleValue(prSliderToggle)
                + CPLLCSDKUIX.uiSliderValue(prSliderValue)
                + CPLLCSDKUIX.uiNewLine(40)
                + CPLLCSDKUIX.uiVisible(prSliderVisible)
                + CPLLCSDKUIX.uiEnabled(prSliderEnable)
                + CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// Pushes the label and the current level to the properties without batching, saving or
        /// calling onSliderChanged, and without the licensing checks.
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] initializeUI {2}", UIX, _sliderType, sliderLabel));

            ((SOLNOTECProperty<string>)_owner.Properties[prSliderLabel]).Value = sliderLabel;  
            ((SOLNOTECProperty<string>)_owner.Properties[prSliderSecondary]).Value = string.Format("{0}{1}", Value, _unit);
            ((SOLNOTECProperty<T>)_owner.Properties[prSliderValue]).Value = Value;
            ((SOLNOTECProperty<bool>)_owner.Properties[prSliderToggle]).Value = State;
        }

        /// <summary>
        /// Writes only enable and visibility. Value and label are left to initializeUI and
        /// handleSliderValue.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0} updateUI {1}:{2}", UIX, visible, enabled));

            ((SOLNOTECProperty<bool>)_owner.Properties[prSliderEnable]).Value = enabled;
            ((SOLNOTECProperty<bool>)_owner.Properties[prSliderVisible]).Value = visible;
        }
    }
}
