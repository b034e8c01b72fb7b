/*
 * Binds one numeric slider value of type T to the owner's driver properties, actions and saved
 * configuration. The constructor derives every property, action and storage key from the id.
 * establishProperties then creates the range, value, enable, visible and label properties, which
 * setValue, initializeUI, updateUI and UpdateSlider later cast and write, so it has to run before
 * them. Changes arrive through the get action (SQSliderChange) or the set action (UIUpdated). Both
 * go through UpdateSlider, which stores the value, pushes it to the value property, saves it under
 * the save key and raises onSliderChanged. Only long and double are handled when building the
 * range or reloading a saved value.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUISlider<T>
    {
        /// <summary>
        /// Optional sinks. Every call site uses ?.Invoke, so leaving one null just drops the log
        /// line, exception report or change notice. onSliderChanged fires only after the new value
        /// has been published and saved.
        /// </summary>
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;
        public Action<T> onSliderChanged = null;

        private ICPLLCOwner _owner;
        private ICPLLCOwner Owner { get { return _owner; } set { _owner = value; } }

        /// <summary>
        /// Serves as the log prefix, as the parameter name of the get action, and as the key that
        /// SQSliderChange reads from that action's parameters.
        /// </summary>
        private string _qsType;
        private string QSType { get { return _qsType; } set { _qsType = value; } }

        private string _qsUnits;
        private string QSUnits { get { return _qsUnits; } set { _qsUnits = value; } }

        private int _qsId;
        private int QSid { get { return _qsId; } set { _qsId = value; } }

        private T _value;
        public T Value { get { return _value; } set { _value = value; } }

        private bool _units;
        public bool Units { get { return _units; } set { _units = value; } }

        /// <summary>
        /// Defaults to 1; nothing in this class reads it.
        /// </summary>
        private int _totalIDs = 1;
        public int totalIDs { get { return _totalIDs; } set { _totalIDs = value; } }

        private string _prSliderRange;
        public string prSliderRange { get { return _prSliderRange; } set { _prSliderRange = value; } }
        private string _prSliderValue;
        public string prSliderValue { get { return _prSliderValue; } set { _prSliderValue = value; } }

        private string _prSliderVisible;
        public string prSliderVisible { get { return _prSliderVisible; } set { _prSliderVisible = value; } }

        private string _prSliderLabel;
        public string prSliderLabel { get { return _prSliderLabel; } set { _prSliderLabel = value; } }

        private string _prSliderEnable;
        public string prSliderEnable { get { return _prSliderEnable; } set { _prSliderEnable = value; } }

        private string _ioSliderSave;
        public string ioSliderSave { get { return _ioSliderSave; } set { _ioSliderSave = value; } }

        private string _acSliderGet;
        public string acSliderGet { get { return _acSliderGet; } set { _acSliderGet = value; } }

        private string _acSliderSet;
        public string acSliderSet { get { return _acSliderSet; } set { _acSliderSet = value; } }

        public CPLLCSDKExtensionUISlider(ICPLLCOwner owner, string sliderType, string sliderUnits, int id)
        {
            Owner = owner;
            QSType = sliderType;
            QSUnits = sliderUnits;
            QSid = id;

            // Units is true only when the units text is exactly "%"; any other text, including
            // null, leaves it false.
            Units = QSUnits == "%";

            // For id 7 the keys become pr.7.range, pr.7.value, pr.7.visible, pr.7.label,
            // pr.7.enable, io.7.save, ac.7.get and ac.7.set. The id is not padded here, unlike the
            // element ids built in createUI.
            prSliderRange = string.Format("pr.{0}.range", QSid);
            prSliderValue = string.Format("pr.{0}.value", QSid);

            prSliderVisible = string.Format("pr.{0}.visible", QSid);
            prSliderLabel = string.Format("pr.{0}.label", QSid);

            prSliderEnable = string.Format("pr.{0}.enable", QSid);

            ioSliderSave = string.Format("io.{0}.save", QSid);

            acSliderGet = string.Format("ac.{0}.get", QSid);
            acSliderSet = string.Format("ac.{0}.set", QSid);
        }

        /// <summary>
        /// Sets the value without saving it or raising onSliderChanged, unlike UpdateSlider. The
        /// value entry must already hold the SOLNOTECProperty&lt;T&gt; created by
        /// establishProperties for the cast to succeed.
        /// </summary>
        public void setValue(T value)
        {
            Value = value;

            ((SOLNOTECProperty<T>)Owner.Properties[prSliderValue]).Value = Value;
        }

        /// <summary>
        /// Registers the save key with the given default; retrieveAttributes later reads it back
        /// under the same key.
        /// </summary>
        public void establishAttributes(T value)
        {
            Owner.nd.addData<T>(ioSliderSave, value);
        }

        public void retrieveAttributes()
        {
            onConsole?.Invoke("[" + QSType + "_RC] Retrieving Current Value");


            // The switch tests the boxed current Value. For T long or double it matches even at
            // the default 0 and reloads the saved number converted back to T. For any other T, or
            // a null reference value, no case matches and Value stays as it was.
            switch (Value)
            {
                case long _:
                    Value = (T)Convert.ChangeType(Owner.nd.getLong(ioSliderSave), typeof(T));
                    break;
                case double _:
                    Value = (T)Convert.ChangeType(Owner.nd.getDouble(ioSliderSave), typeof(T));
                    break;
            }
        }

        public void establishProperties(T min, T max, T step)
        {
            onConsole?.Invoke("[" + QSType + "_EPRO] Establishing Properties with min at " + min + "max at " + max + "step at " + step);

            // Starts as a 0/0/0 range, which is what gets published when T is neither long nor
            // double.
            var _range = new DriverEntityValueRange(0d, 0d, 0d);

            switch (min)
            {
                case long _:
                    // Each bound is unboxed through object before widening, because a generic T
                    // cannot be cast to long or double directly. For a long min 0, max 100 and
                    // step 5, the range becomes 0.0, 100.0, 5.0.
                    _range = new DriverEntityValueRange((double)(long)(object)min, (double)(long)(object)max, (double)(long)(object)step);
                    break;
                case double _:
                    _range = new DriverEntityValueRange((double)(object)min, (double)(object)max, (double)(object)step);
                    break;
            }

            // Establish the slider range read-only property.
            Owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(Owner.Entity, prSliderRange);
            ((SOLNOTECProperty<DriverEntityValueRange>)Owner.Properties[prSliderRange]).Value = _range;

            // Establish all the slider value bindings
            Owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(Owner.Entity, prSliderValue, prSliderRange);   // Accepts the range's values.

            Owner.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(Owner.Entity, prSliderEnable);
            Owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(Owner.Entity, prSliderVisible);

            Owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(Owner.Entity, prSliderLabel);
        }

        public void establishActions(bool useSQ = true)
        {
            onConsole?.Invoke("[" + QSType + "_EA] Establishing Actions");
            onConsole?.Invoke(acSliderGet + "/ " + acSliderSet);

            // Ensure that the create manually added action doesn't trigger the duplication error
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, acSliderGet);

            // The get action exists only when useSQ is true. When it is false, the Remove above
            // still deletes any action already registered under that name, so no get action
            // remains.
            if (useSQ)
            {
                SOLNOTECAction.get<T>(Owner.Entity, Owner.Actions, acSliderGet, QSType ?? string.Empty, QSType, QSUnits, prSliderRange, null).onExecuted += SQSliderChange;
            }


            // Ensure that the create manually added action doesn't trigger the duplication error
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, acSliderSet);

            // The set action is always created; UIUpdated reads its parameters under the value
            // property's key.
            var action = SOLNOTECAction.set<T>(Owner.Entity, Owner.Actions, acSliderSet);

            action.onExecuted += UIUpdated;
        }

        /// <summary>
        /// This is the common path for both actions: store, publish to the value property, persist
        /// as text (a long 40 saves as "40") and notify, in that order. A listener on
        /// onSliderChanged therefore sees the property and the saved value already updated.
        /// </summary>
        private void UpdateSlider(T b)
        {
            Value = b;

            ((SOLNOTECProperty<T>)Owner.Properties[prSliderValue]).Value = Value;

            CPLLCIO.SaveValue(Owner.Base.ConfigurationController, ioSliderSave, $"{Value}");

            onSliderChanged?.Invoke(Value);
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Device Driver Events for this device type
        // ---------------------------------------------------------------------------------------------
        public void establishEvents()
        {
            onConsole?.Invoke("[" + QSType + "_EE] Establishing Events");
        }

        /// <summary>
        /// The field line is always emitted, the slider line only when useSlider is true, and the
        /// group begin and end only when useGroup is true. Both lines sit at indent + 3 and share
        /// the label, value, visible and enable keys, so one property write updates both.
        /// </summary>
        public string createUI(int indent = 15, bool useSlider = false, bool useGroup = true)
        {
            onConsole?.Invoke("[" + QSType + "_CU] Creating User Interface");

            // The id is zero-padded to three digits after a prefix, so id 7 gives the slider
            // "sl007" and the field "fd007".
            var idSlider = string.Format("sl{0:000}", QSid);
            var idField = string.Format("fd{0:000}", QSid);

            var slider_visible = useSlider ? CPLLCSDKUIX.uiBeginOfLine("slider", indent + 3) + CPLLCSDKUIX.uiId(idSlider) + CPLLCSDKUIX.uiLabel(prSliderLabel) + CPLLCSDKUIX.uiValue(prSliderValue) + CPLLCSDKUIX.uiVisible(prSliderVisible) + CPLLCSDKUIX.uiEnabled(prSliderEnable) + CPLLCSDKUIX.uiEndofLine(true) : string.Empty;
            var field_visible = CPLLCSDKUIX.uiBeginOfLine("field", indent + 3) + CPLLCSDKUIX.uiId(idField) + CPLLCSDKUIX.uiLabel(prSliderLabel) + CPLLCSDKUIX.uiValue(prSliderValue) + CPLLCSDKUIX.uiVisible(prSliderVisible) + CPLLCSDKUIX.uiEnabled(prSliderEnable) + CPLLCSDKUIX.uiFormat("%4.1d") + CPLLCSDKUIX.uiEndofLine(true);

            return  (useGroup ? CPLLCSDKUIX.uiControlGroupBegin(indent) : string.Empty) +
                    slider_visible +
                    field_visible +
                    (useGroup ? CPLLCSDKUIX.uiControlGroupEnd(indent) : string.Empty);
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the initial values shown on the UI
        // ---------------------------------------------------------------------------------------------
        public void initializeUI(string sliderLabel)
        {
            // Needs the label and value properties from establishProperties. It pushes the current
            // Value, which after retrieveAttributes is the saved one.
            onConsole?.Invoke("[" + QSType + "_INIT] Establishing UI Initializations with Slider Label as " + sliderLabel);

            ((SOLNOTECProperty<string>)Owner.Properties[prSliderLabel]).Value = sliderLabel;
            ((SOLNOTECProperty<T>)Owner.Properties[prSliderValue]).Value = Value;
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To update the visibility and enabled state of the slider on the UI
        // ---------------------------------------------------------------------------------------------
        public void updateUI(bool visible = true, bool enabled = true)
        {
            // Only the enable and visible properties change here; the value property is left to
            // setValue and UpdateSlider.
            onConsole?.Invoke($"[_UP]Updating UI - Visible State: {visible} Enabled State: {enabled}");

            ((SOLNOTECProperty<bool>)Owner.Properties[prSliderEnable]).Value = enabled;
            ((SOLNOTECProperty<bool>)Owner.Properties[prSliderVisible]).Value = visible;
        }

        private void SQSliderChange(string btnID, IDictionary<string, DriverEntityValue> btnValue)
        {
            try
            {
                onConsole?.Invoke("[" + QSType + "_SQSC] Updating Slider Value");

                // Reads the parameter named after the slider type. A missing key or a failed
                // conversion is caught below and reported through onException rather than reaching
                // the caller.
                UpdateSlider(btnValue[QSType].GetValue<T>());
            }
            catch(Exception ex)
            {
                onException?.Invoke("[" + QSType + "_SQSC] Updating Slider Value", ex);
            }
        }

        private void UIUpdated(string btnID, IDictionary<string, DriverEntityValue> btnValue)
        {
            onConsole?.Invoke("[" + QSType + "_UU] Updating Slider Value");

            // Reads the parameter keyed by the value property's name, then takes the same
            // UpdateSlider path as the get action.
            UpdateSlider(btnValue[prSliderValue].GetValue<T>());
        }
    }
}
