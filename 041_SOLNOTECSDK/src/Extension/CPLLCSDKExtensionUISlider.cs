/*
 * Manages one slider setting of generic numeric type T on an owner object, keyed by a numeric id
 * from which all property, action and storage names are formatted. establishProperties registers
 * the range, value, enable, visible and label properties, and establishActions adds a get and a
 * set action whose handlers both go through handleSliderValue, which updates Value and its
 * property, saves it through CPLLCIO and raises onSliderChanged. retrieveAttributes reloads a
 * saved value from _owner.nd, and createUI emits UI markup bound to the same property keys.
 * setValue, initializeUI, updateUI and handleSliderValue cast entries that establishProperties
 * creates, so it must run first.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUISlider<T>
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private const string UIX = "CPLLCSDKXUISlider";

        private ICPLLCOwner _owner { get; set; }

        private string _sliderType { get; set; }
        private string _sliderUnits { get; set; }

        private int _id { get; set; }

        public T Value { get; set; }
        public bool Units { get; set; }

        public int totalIDs { get; set; } = 1;

        public string prSliderRange { get; set; }
        public string prSliderValue { get; set; }
        public string prSliderVisible { get; set; }
        public string prSliderLabel { get; set; }
        public string prSliderEnable { get; set; }

        public string ioSliderSave { get; set; }

        public string acSliderGet { get; set; }
        public string acSliderSet { get; set; }

        /// <summary>
        /// Raised with the new value after it has been applied and saved, whether it came from the
        /// get or the set action.
        /// </summary>
        public Action<T> onSliderChanged;

        public CPLLCSDKExtensionUISlider(
            ICPLLCOwner owner,
            string sliderType,
            string sliderUnits, //units used for display purposes
            int id
            )
        {
            _owner = owner;
            _sliderType = sliderType;
            _sliderUnits = sliderUnits;
            _id = id;
            // True only when the units string is exactly "Minutes"; the comparison is
            // case-sensitive.
            Units = _sliderUnits == "Minutes";

            // Ids are padded to three digits: id 7 gives "sl007R", "sl007N" and "setSl007N", while
            // the get action key is plain "sl007". Ids above 999 simply widen, e.g. "sl1234R".
            prSliderRange = string.Format("sl{0:000}R", _id);
            prSliderValue = string.Format("sl{0:000}N", _id);
            prSliderVisible = string.Format("sl{0:000}V", _id);
            prSliderLabel = string.Format("sl{0:000}L", _id);
            prSliderEnable = string.Format("sl{0:000}E", _id);
            ioSliderSave = string.Format("sl{0:000}S", _id);
            acSliderGet = string.Format("sl{0:000}", _id);
            acSliderSet = string.Format("setSl{0:000}N", _id);
        }

        /// <summary>
        /// Updates Value and its property without saving it or raising onSliderChanged, unlike
        /// handleSliderValue.
        /// </summary>
        public void setValue(T value)
        {
            Value = value;
            (_owner.Properties[prSliderValue] as SOLNOTECProperty<T>).Value = Value;
        }

        /// <summary>
        /// Hands the initial value to the owner's store under the same key that retrieveAttributes
        /// reads back and handleSliderValue saves to.
        /// </summary>
        public void establishAttributes(T value)
        {
            _owner.nd.addData(ioSliderSave, value);
        }

        /*
         * @brief retrieve persisted values
         */
        public void retrieveAttributes()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] retrieveAttributes");

            // Works only when T is long or double: the type test checks the current Value, which
            // for those value types is never null, so for any other T the method leaves Value
            // unchanged. For T = long the stored long is converted back through
            // Convert.ChangeType.
            if (Value is long) { Value = (T)Convert.ChangeType(_owner.nd.getLong(ioSliderSave), typeof(T)); return; }
            if (Value is double) { Value = (T)Convert.ChangeType(_owner.nd.getDouble(ioSliderSave), typeof(T)); return; }

            return;
        }

        /*
         * @brief establish range properties
         */
        public void establishProperties(T min, T max, T step)
        {
            onConsole?.Invoke(string.Format(@"{0}[{1}] establishProperties {2}:{3}:{4}", UIX, _sliderType, min, max, step));
            
            // If T is neither long nor double, the range stays 0 to 0 with step 0.
            var range = new DriverEntityValueRange(0, 0, 0);
            if (min is long) range = new DriverEntityValueRange(Convert.ToInt64(min), Convert.ToInt64(max), Convert.ToInt64(step));
            if (min is double) range = new DriverEntityValueRange(Convert.ToDouble(min), Convert.ToDouble(max), Convert.ToDouble(step));

            // The range property is created and filled first because the value property is
            // registered with its key as an extra argument.
            _owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, prSliderRange);
            (_owner.Properties[prSliderRange] as SOLNOTECProperty<DriverEntityValueRange>).Value = range;

            _owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(_owner.Entity, prSliderValue, prSliderRange);
            _owner.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(_owner.Entity, prSliderEnable);
            _owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prSliderVisible);
            _owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(_owner.Entity, prSliderLabel);
        }

        /*
         * @brief actions
         */
        public void establishActions(bool useSQ = true)
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] establishActions");
            onConsole?.Invoke(acSliderGet+"  "+acSliderSet);

            // Both actions are removed before being re-added, so repeated calls do not stack
            // handlers; with useSQ false the get action is removed and not re-created.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, acSliderGet); //remove existing action
            if (useSQ) SOLNOTECAction.get<T>(_owner.Entity, _owner.Actions, acSliderGet, _sliderType ?? "", _sliderType, _sliderUnits, prSliderRange).onExecuted += (a, v) => {
                try
                {
                    onConsole?.Invoke(UIX + "[" + _sliderType + "] establishActions get");
                    // The get action reads its parameter under the slider type name, while the set
                    // action reads it under "value"; failures in this handler go to onException
                    // instead of propagating.
                    handleSliderValue(v[_sliderType].GetValue<T>());
                }
                catch (Exception ex)
                {
                    onException?.Invoke("CPLLCSDKExtensionUISlider[" + _sliderType + "] establishActions get", ex);
                }
            };

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, acSliderSet); //remove existing action
            SOLNOTECAction.set<T>(_owner.Entity, _owner.Actions, acSliderSet).onExecuted += (a, v) =>
            {
                onConsole?.Invoke(UIX + "[" + _sliderType + "] establishSliderActions set");
                handleSliderValue(v["value"].GetValue<T>());
            };

        }

        /*
         * @brief apply, persist and report a new slider value
         */
        private void handleSliderValue(T value)
        {
            // Value and its property are updated before the text form is saved under ioSliderSave,
            // and listeners are called last, so they see the stored state.
            Value = value;
            (_owner.Properties[prSliderValue] as SOLNOTECProperty<T>).Value = Value;
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioSliderSave, string.Format("{0}", Value));
            if (onSliderChanged != null) onSliderChanged(value);
        }

        public void establishEvents()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] establishEvents");

            // none.
        }

        /*
         * @brief Initialize controls with default sliderLabel from config
         */
        public void initializeUI(string sliderLabel)
        {
            // Pushes the current Value, such as one loaded by retrieveAttributes, together with
            // the label.
            onConsole?.Invoke(UIX + "[" + _sliderType + "] initializeUI " + sliderLabel);

            (_owner.Properties[prSliderLabel] as SOLNOTECProperty<string>).Value = sliderLabel;
            (_owner.Properties[prSliderValue] as SOLNOTECProperty<T>).Value = Value;
        }

        /// <summary>
        /// Both flags default to true, so a call without arguments shows and enables the slider.
        /// </summary>
        public void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format(@"{0} updateUI {1}:{2}", UIX, visible, enabled));
            (_owner.Properties[prSliderEnable] as SOLNOTECProperty<bool>).Value = enabled;
            (_owner.Properties[prSliderVisible] as SOLNOTECProperty<bool>).Value = visible;
        }

        /*
         * @brief Creates UI controls
         */
        public string createUI(int indent = 15, bool useSlider = false, bool useGroup = true)
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] createUi");

            // UI ids use two-digit padding, unlike the three-digit property keys: id 7 gives
            // "sl07" and "rl07".
            var slId = string.Format("sl{0:00}", _id); //identifier of slider
            var rlId = string.Format("rl{0:00}", _id); //identifier of raiselower

            // The segmented slider is emitted only when useSlider is true; it shares the label,
            // value, visible and enabled bindings with the raise/lower control, and both lines are
            // indented three past the group.
            var ui_sl = useSlider ?
                CPLLCSDKUIX.uiBeginOfLine("segmentedslider   ", indent+3) + //control type
                CPLLCSDKUIX.uiId(slId) + //identify ui control we want to edit
                CPLLCSDKUIX.uiLabel(prSliderLabel) + //link to entity label property
                CPLLCSDKUIX.uiValue(prSliderValue) + //link to entity value property
                CPLLCSDKUIX.uiVisible(prSliderVisible) + //link to entity visibility property
                CPLLCSDKUIX.uiEnabled(prSliderEnable) + //link to entity enabled property
                CPLLCSDKUIX.uiEndofLine(true)
                : "";
            var ui_rl = CPLLCSDKUIX.uiBeginOfLine("raiselowerwithtext", indent+3) +
                CPLLCSDKUIX.uiId(rlId) +
                CPLLCSDKUIX.uiLabel(prSliderLabel) +
                CPLLCSDKUIX.uiValue(prSliderValue) +
                CPLLCSDKUIX.uiVisible(prSliderVisible) +
                CPLLCSDKUIX.uiEnabled(prSliderEnable) +
                CPLLCSDKUIX.uiFormat("%s")+
                CPLLCSDKUIX.uiEndofLine(true);

            // With useGroup false the controls are returned without the group begin and end
            // markers around them.
            return
                (useGroup? CPLLCSDKUIX.uiControlGroupBegin(indent) : "") +
                ui_sl    +
                ui_rl    +
                (useGroup ? CPLLCSDKUIX.uiControlGroupEnd(indent) : "");
        }
    }
}
