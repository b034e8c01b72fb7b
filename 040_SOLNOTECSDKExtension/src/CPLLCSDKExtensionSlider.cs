/*
 * Exposes a slider of value type T on an owning entity under names derived from a slider type:
 * range, value, visibility and label properties, plus get and set actions. Values arriving through
 * either action go to the handleSlider callback, and its result is stored in the value field.
 * establishSliderProperties must run before initializeUI, updateUI or the set action, because each
 * casts entries it creates. When needsSlider is false, every establish and UI method returns after
 * logging.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Toolbox.Core.SDK;
using SOLNOTEC.BaseClass;
using Toolbox.Core.UI;
using Toolbox.SDK.Common;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionSlider<T>
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private ICPLLCOwner owner;
        private string sliderType;
        private handleSlider<T> onFunc;
        private bool hasSlider;
        /// <summary>
        /// Bounds and step passed to the constructor; only establishSliderProperties uses them, to
        /// build the range.
        /// </summary>
        private T minimum;
        private T maximum;
        private T step;
        /// <summary>
        /// Last result returned by the callback from either action handler; nothing in this class
        /// reads it.
        /// </summary>
        private T value;

        public string prSliderRange { get; set; }
        public string prSliderValue { get; set; }
        public string prSliderVisible { get; set; }
        public string prSliderLabel { get; set; }
        public string acSliderGet { get; set; }
        public string acSliderSet { get; set; }

        public CPLLCSDKExtensionSlider(ICPLLCOwner owner, string sliderType, bool needsSlider, handleSlider<T> func, T min, T max, T step)
        {
            this.owner = owner;
            this.sliderType = sliderType;
            onFunc = func;
            hasSlider = needsSlider;
            minimum = min;
            maximum = max;
            this.step = step;
            // For example, a sliderType of "Level" without EXSTR.PROP_ text gives "level", so
            // prSliderValue is PR.slide + "level". Unlike the relay, there is no default naming
            // and no open or close suffix.
            var text = this.sliderType.Replace(EXSTR.PROP_, string.Empty).ToLower();

            prSliderRange = $"{PR.slideRange}{text}";
            prSliderValue = $"{PR.slide}{text}";
            prSliderVisible = $"{PR.visible}{text}";
            prSliderLabel = $"{PR.labels}{text}";
            acSliderGet = $"{AC.getSlide}{text}";
            acSliderSet = $"{AC.slide}{text}";
        }

        public void establishSliderProperties()
        {
            onConsole?.Invoke(string.Format("{{\"func\":\"establishSliderProperties\",\"kind\":\"message\",\"min\":{0},\"max\":{1},\"step\":{2}}}",
                minimum, maximum, step));

            if (!hasSlider)
                return;
            // Stays 0, 0, 0 unless the boxed minimum is a long or a double; any other T produces
            // an empty range.
            var range = new DriverEntityValueRange(0, 0, 0);
            // Both branches convert to double, so long 0, 100, 1 becomes the range 0.0, 100.0,
            // 1.0.
            if (minimum is long)
                range = new
                    DriverEntityValueRange(Convert.ToDouble(minimum), Convert.ToDouble(maximum), Convert.ToDouble(step));
            else if (minimum is double)
                range = new
                    DriverEntityValueRange(Convert.ToDouble(minimum), Convert.ToDouble(maximum), Convert.ToDouble(step));
            owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, prSliderRange, null, null, null, null, false, true, false);
            ((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties[prSliderRange]).Value = range;
            // The value property names prSliderRange, which is why the range is created and filled
            // first; it is declared with the type for T, which updateUI casts it to.
            owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(owner.Entity, prSliderValue, prSliderRange, null, null, null, false, true, false);
            owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(owner.Entity, prSliderVisible, null, null, null, null, false, true, false);
            owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(owner.Entity, prSliderLabel, null, null, null, null, false, true, false);
        }

        public void establishSliderActions()
        {
            onConsole?.Invoke("{\"func\":\"establishSliderActions\",\"kind\":\"message\"}");
            if (!hasSlider)
                return;
            // Removing before re-adding lets a repeat call replace each action rather than attach
            // a second handler.
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, acSliderGet);
            // The get action reads its argument by the sliderType key, which
            // sliderGetActionExecuted expects.
            SOLNOTECAction.get<long>(owner.Entity, owner.Actions, acSliderGet, sliderType + "Cont", sliderType, sliderType, null).onExecuted += sliderGetActionExecuted;

            SOLNOTECAction.Remove(owner.Entity, owner.Actions, acSliderSet);
            // The set action carries its argument under "value", which sliderSetActionExecuted
            // reads.
            SOLNOTECAction.set<T>(owner.Entity, owner.Actions, acSliderSet).onExecuted += sliderSetActionExecuted;
        }
        public void establishSliderEvents()
        {
            onConsole?.Invoke("{\"func\":\"establishSliderEvents\",\"kind\":\"message\"}");
            if (!hasSlider)
                return;
        }

        /// <summary>
        /// Writes the label through a cast that needs establishSliderProperties to have run first.
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            onConsole?.Invoke(string.Format("{{\"func\":\"initializeUI\",\"kind\":\"message\",\"hasSlider\":{0},\"sliderLabel\":\"{1}\"}}",
                hasSlider, sliderLabel));
            if (!hasSlider)
                return;
            ((SOLNOTECProperty<string>)owner.Properties[prSliderLabel]).Value = sliderLabel;
        }

        /// <summary>
        /// Sets visibility from state and writes the value with no check against the range.
        /// </summary>
        public void updateUI(T value, bool state)
        {
            onConsole?.Invoke(string.Format("{{\"func\":\"updateUI\",\"kind\":\"message\",\"hasSlider\":{0},\"value\":{1},\"state\":{2}}}",
                hasSlider, value, state));
            if (!hasSlider)
                return;
            ((SOLNOTECProperty<bool>)owner.Properties[prSliderVisible]).Value = state;
            ((SOLNOTECProperty<T>)owner.Properties[prSliderValue]).Value = value;
        }

        #region General internal event methods
        void sliderGetActionExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            try
            {
                onConsole?.Invoke("{\"func\":\"sliderSetEventExecuted\",\"kind\":\"message\"}");
                // A missing key, a failed conversion or an exception in the callback is passed to
                // onException and not rethrown, so value keeps its previous result.
                var value = data[sliderType].GetValue<T>();
                this.value = onFunc(value);
            }
            catch (Exception ex)
            {
                onException?.Invoke("sliderSetEventExecuted", ex);
            }
        }

        /// <summary>
        /// Unlike the get handler, this one has no try block, so exceptions reach the caller of the
        /// action.
        /// </summary>
        void sliderSetActionExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            var value = data["value"].GetValue<T>();
            ((SOLNOTECProperty<T>)owner.Properties[prSliderValue]).Value = value;
            this.value = onFunc(value);
        }
        #endregion
    }
}
