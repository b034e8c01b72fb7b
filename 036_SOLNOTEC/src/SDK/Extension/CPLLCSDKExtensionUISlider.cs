/*
 * Presents a value of type T as a raise/lower control, optionally paired with a segmented slider.
 * The constructor builds the property, save and action keys from the id. establishProperties
 * creates the properties in the owner, and setValue, handleSliderValue, initializeUI and updateUI
 * later cast them back, so it must run before those calls. Incoming get and set actions go through
 * handleSliderValue, which updates the property, saves the value and raises onSliderChanged. Only
 * long and double get a real range and a saved value restored.
 */
using SOLNOTEC.BaseClass;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUISlider<T> : CPLLCSDKExtensionUIBase, IDisposable
    {
        #region Constructor
        private const string UIX = "CPLLCSDKXUISlider";
        /// <summary>
        /// Raised with the new value after it has been shown and saved, for values arriving through
        /// actions.
        /// </summary>
        public Action<T> onSliderChanged;
        private string _sliderType { get; set; }
        private string _sliderUnits { get; set; }
        public T Value { get ; set; }
        /// <summary>
        /// True only when the units string is exactly "Minutes".
        /// </summary>
        public bool Units { get; set; }
        public string prSliderRange { get; set; }
        public string prSliderValue { get; set; }
        public string prSliderVisible { get; set; }
        public string prSliderLabel { get; set; }
        public string prSliderEnable { get; set; }
        public string ioSliderSave { get; set; }
        public string acSliderGet { get; set; }
        public string acSliderSet { get; set; }

        public int totalIDs { get; set; } = 1;

        public CPLLCSDKExtensionUISlider(ICPLLCOwner owner, string sliderType, string sliderUnits, int id)
        {
            _owner = owner;
            _sliderType = sliderType;
            _sliderUnits = sliderUnits;
            _id = id;
            Units = (_sliderUnits == "Minutes");
            // With id 4 the keys are "sl004R", "sl004N", "sl004V", "sl004L", "sl004E",
            // "004slSave", "sl004" and "setSl004N".
            prSliderRange = string.Format("sl{0:000}R", _id);
            prSliderValue = string.Format("sl{0:000}N", _id);
            prSliderVisible = string.Format("sl{0:000}V", _id);
            prSliderLabel = string.Format("sl{0:000}L", _id);
            prSliderEnable = string.Format("sl{0:000}E", _id);
            ioSliderSave = string.Format("{0:000}slSave", _id);
            acSliderGet = string.Format("sl{0:000}", _id);
            acSliderSet = string.Format("setSl{0:000}N", _id);
        }

        public override void Dispose()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "Dispose");
        }
        #endregion

        public void initialize()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "initialize");
        }

        /// <summary>
        /// Shows the value without saving it and without raising onSliderChanged.
        /// </summary>
        public void setValue(T value)
        {
            Value = value;
            ((SOLNOTECProperty<T>)_owner.Properties[prSliderValue]).Value = Value;
        }

        #region UI Establishment
        public void establishAttributes(T value)
        {
            // Registers the save slot with the given value as its default; retrieveAttributes
            // reads it back.
            _owner.nd.addData<T>(ioSliderSave, value);
        }
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "retrieveAttributes");
            // The branch is chosen by the runtime type of the current Value, so a T other than
            // long or double leaves Value unchanged. Convert.ChangeType converts the stored number
            // back to T.
            if (Value is long) Value = (T)Convert.ChangeType(_owner.nd.getLong(ioSliderSave), typeof(T));
            if (Value is double) Value = (T)Convert.ChangeType(_owner.nd.getDouble(ioSliderSave), typeof(T));
        }
        public void establishProperties(T min, T max, T step)
        {
            onConsole?.Invoke($"{UIX}[{_sliderType}] establishProperties {min}:{max}:{step}");
            // Starts with a zero range, which stays in place when T is neither long nor double.
            // The casts through object unbox min, max and step, for example 0, 100 and 5 as longs.
            DriverEntityValueRange range = new DriverEntityValueRange(0, 0, 0);
            if (min is long) range = new DriverEntityValueRange((long)(object)min, (long)(object)max, (long)(object)step);
            if (min is double) range = new DriverEntityValueRange((double)(object)min, (double)(object)max, (double)(object)step);
            _owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(_owner, prSliderRange);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[prSliderRange]).Value = range;
            // The value property is tied to the range property by its key.
            _owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(_owner, prSliderValue, prSliderRange);
            _owner.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(_owner, prSliderEnable);
            _owner.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(_owner, prSliderEnable);
            _owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(_owner, prSliderVisible);
            _owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(_owner, prSliderLabel);
        }

        public override void establishActions(bool useSQ = true)
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "establishActions");
            onConsole?.Invoke(acSliderGet + "  " + acSliderSet);
            // Each action name is passed to SOLNOTECAction.Remove before being registered again.
            SOLNOTECAction.Remove(_owner , acSliderGet);
            if (useSQ)
            {
                // The get action exists only when useSQ is true and reads its argument under the
                // slider type name; exceptions from it go to onException.
                SOLNOTECAction.get<T>(_owner, acSliderGet, _sliderType ?? "" , _sliderType, _sliderUnits, prSliderRange).onExecuted += (a, v) =>
                {
                    try
                    {
                        onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "establishActions get");
                        handleSliderValue(v[_sliderType].GetValue<T>());
                    } 
                    catch (Exception e) { onException?.Invoke("CPLLCSDKExtensionUISlider[" + _sliderType + "] "+"establishActions get", e); }
                };
            }
            SOLNOTECAction.Remove(_owner, acSliderSet);
            // The set action reads its argument under "value", and exceptions from it are not
            // caught here.
            SOLNOTECAction.set<T>(_owner, acSliderSet).onExecuted += (a, v) =>
            {
                onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "establishSliderActions set");
                handleSliderValue(v["value"].GetValue<T>());
            };
        }
        private void handleSliderValue(T value)
        {
            Value = value;
            ((SOLNOTECProperty<T>)_owner.Properties[prSliderValue]).Value = Value;
            // The value is saved as text through string concatenation under the same key
            // establishAttributes registered.
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioSliderSave, Value + "");
            onSliderChanged?.Invoke(Value);
        }
        public override void establishEvents()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "establishEvents");
        }
        #endregion

        #region UI Creation
        public string createUI(int indent = 15, bool useSlider = false, bool useGroup = true)
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "createUi");
            // These control ids use two digits, unlike the three-digit property keys; with id 4
            // they are "sl04" and "rl04".
            string sliderID = string.Format("sl{0:00}", _id);
            string raiseLowerID = string.Format("rl{0:00}", _id);
            // The segmented slider line is emitted only when useSlider is true. Both controls bind
            // to the same label, value, visible and enabled properties, so they always show the
            // same state.
            string s = (!useSlider) ? "" :
                CPLLCSDKUIX.uiBeginOfLine("segmentedslider   ", indent + 3)
                + CPLLCSDKUIX.uiId(sliderID)
                + CPLLCSDKUIX.uiLabel(prSliderLabel)
                + CPLLCSDKUIX.uiValue(prSliderValue)
                + CPLLCSDKUIX.uiVisible(prSliderVisible)
                + CPLLCSDKUIX.uiEnabled(prSliderEnable)
                + CPLLCSDKUIX.uiEndofLine(true);
            string r = CPLLCSDKUIX.uiBeginOfLine("raiselowerwithtext", indent + 3)
                + CPLLCSDKUIX.uiId(raiseLowerID)
                + CPLLCSDKUIX.uiLabel(prSliderLabel)
                + CPLLCSDKUIX.uiValue(prSliderValue)
                + CPLLCSDKUIX.uiVisible(prSliderVisible)
                + CPLLCSDKUIX.uiEnabled(prSliderEnable)
                + CPLLCSDKUIX.uiFormat("%s")
                + CPLLCSDKUIX.uiEndofLine(true);
            // Without useGroup the controls are returned bare, so the caller can place them inside
            // a group of its own.
            return (((useGroup) ? CPLLCSDKUIX.uiControlGroupBegin(indent) : "")
                + s + r
                + ((useGroup) ? CPLLCSDKUIX.uiControlGroupEnd(indent) : ""));
        }

        public void initializeUI(string sliderLabel)
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] " + "initializeUI " + sliderLabel);
            ((SOLNOTECProperty<string>)_owner.Properties[prSliderLabel]).Value = sliderLabel;
            ((SOLNOTECProperty<T>)_owner.Properties[prSliderValue]).Value = Value;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(UIX + " updateUI " + visible + ":" + enabled);
            ((SOLNOTECProperty<bool>)_owner.Properties[prSliderEnable]).Value = enabled;
            ((SOLNOTECProperty<bool>)_owner.Properties[prSliderVisible]).Value = visible;
        }
        #endregion
    }
}
