/*
 * Adds a slider to an owner entity: range, value, visibility and label properties plus get and set
 * actions, all keyed by names built from sliderType. The range is built only for T of long or
 * double; any other T leaves it at 0, 0, 0. The set action writes the value property before
 * calling the handler, while the get action only calls the handler, and either stores the
 * handler's result. initializeUI and updateUI cast properties that establishSliderProperties
 * created, so that call must come first.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// T is the slider value type, used for the value property, the set action and the handler.
    /// </summary>
    public class CPLLCSDKExtensionSlider<T>
    {
        #region Values: Delegates: Slider

        /// <summary>
        /// Optional trace sink, called with a null-conditional call.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Only Do_acSliderGet reports through this; Do_acSliderSet lets its exceptions propagate.
        /// </summary>
        public Action<string, Exception> onException;

        #endregion

        #region Values: Entity: Slider

        private ICPLLCOwner owner;
        private string sliderType;
        private handleSlider<T> handler;
        private bool needsSlider;

        /// <summary>
        /// Kept as T and converted to double only when the range is built.
        /// </summary>
        private T sliderMinimum;
        private T sliderMaximum;
        private T sliderStep;

        #endregion

        #region Values: UI: Slider

        public string prSliderRange { get; set; }
        public string prSliderValue { get; set; }
        public string prSliderVisible { get; set; }
        public string prSliderLabel { get; set; }

        #endregion

        #region Values: Action: Slider

        public string acSliderGet { get; set; }
        public string acSliderSet { get; set; }

        #endregion

        #region Method: Constructor: Slider

        /// <summary>
        /// Example: sliderType "Fan_Speed" gives "pr_fanspeed_SliderValue" and
        /// "ac_fanspeed_SliderSet"; names are built even when needsSlider is false.
        /// </summary>
        public CPLLCSDKExtensionSlider(ICPLLCOwner owner, string sliderType, bool needsSlider, handleSlider<T> func, T min, T max, T step)
        {
            this.owner = owner;
            this.sliderType = sliderType;
            this.handler = func;
            this.needsSlider = needsSlider;
            this.sliderMinimum = min;
            this.sliderMaximum = max;
            this.sliderStep = step;

            string propertyString = sliderType.Replace("_", String.Empty).ToLower();

            prSliderRange = "pr_" + propertyString + "_SliderRange";
            prSliderValue = "pr_" + propertyString + "_SliderValue";
            prSliderVisible = "pr_" + propertyString + "_SliderVisible";
            prSliderLabel = "pr_" + propertyString + "_SliderLabel";
            acSliderGet = "ac_" + propertyString + "_SliderGet";
            acSliderSet = "ac_" + propertyString + "_SliderSet";
        }

        #endregion

        #region Method: Core: Slider

        /// <summary>
        /// Stores the handler's return value from either action.
        /// </summary>
        private T sliderValueTarget { get; set; }

        public void establishSliderProperties()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionSlider -> Create Slider -> Min {sliderMinimum} -> Max {sliderMaximum} -> Step {sliderStep}");

            //assure func is assigned
            if (!needsSlider)
                return;

            //prepare slider range
            DriverEntityValueRange driverEntityValueRange = new DriverEntityValueRange(0d, 0d, 0d);

            // T must be cast through object before it can be unboxed to its exact type; example:
            // 0L, 100L, 1L give a range of 0, 100, 1.
            if (sliderMinimum is long)
                driverEntityValueRange = new DriverEntityValueRange((double)(long)(object)sliderMinimum, (double)(long)(object)sliderMaximum, (double)(long)(object)sliderStep);
            else if (sliderMinimum is double)
                driverEntityValueRange = new DriverEntityValueRange((double)(object)sliderMinimum, (double)(object)sliderMaximum, (double)(object)sliderStep);

            // The range property is created and filled first because the value property below
            // names prSliderRange as its third argument.
            owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, prSliderRange, null, null, null, null, false, true);
            ((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties[prSliderRange]).Value = driverEntityValueRange;
            owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(owner.Entity, prSliderValue, prSliderRange, null, null, null, false, true);
            owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(owner.Entity, prSliderVisible, null, null, null, null, false, true);
            owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(owner.Entity, prSliderLabel, null, null, null, null, false, true);
        }

        /// <summary>
        /// Each action is removed before it is recreated, so calling this again replaces the
        /// actions instead of adding duplicate handlers.
        /// </summary>
        public void establishSliderActions()
        {
            //log
            onConsole?.Invoke("SOLNOTECExtensionSlider -> Create Slider Actions");

            //assure func is assigned
            if (!needsSlider)
                return;

            //get action
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, acSliderGet);
            // The get action is typed long whatever T is, and its parameter is keyed by
            // sliderType, the key Do_acSliderGet reads.
            SOLNOTECAction.get<long>(owner.Entity, owner.Actions, acSliderGet, sliderType + "_SliderGet", sliderType, sliderType).onExecuted += Do_acSliderGet;

            //set action
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, acSliderSet);
            SOLNOTECAction.set<T>(owner.Entity, owner.Actions, acSliderSet).onExecuted += Do_acSliderSet;
        }

        public void establishSliderEvents()
        {
            //log
            onConsole?.Invoke("SOLNOTECExtensionSlider -> Create Slider Events");

            //assure func is assigned
            if (!needsSlider)
                return;
        }

        /// <summary>
        /// Sets only the label; visibility and value are left to updateUI.
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionSlider -> Initialize UI -> Slider -> Needed {needsSlider} -> Label {sliderLabel}");

            //assure func is assigned
            if (!needsSlider)
                return;

            ((SOLNOTECProperty<string>)owner.Properties[prSliderLabel]).Value = sliderLabel;
        }

        /// <summary>
        /// state drives slider visibility, and value is written as the displayed slider position.
        /// </summary>
        public void updateUI(T value, bool state)
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionSlider -> Update UI -> Slider -> Needed {needsSlider} -> Value {value} -> State {state}");

            //assure func is assigned
            if (!needsSlider)
                return;

            ((SOLNOTECProperty<bool>)owner.Properties[prSliderVisible]).Value = state;
            ((SOLNOTECProperty<T>)owner.Properties[prSliderValue]).Value = value;
        }

        #endregion

        #region Core: Behavior: Slider

        /// <summary>
        /// Reads the parameter keyed by sliderType as T; a missing key or failed conversion is
        /// caught and reported, and the value property is not updated.
        /// </summary>
        private void Do_acSliderGet(string a, IDictionary<string, DriverEntityValue> e)
        {
            // Exceptions go to onException.
            try 
            {
                //log
                onConsole?.Invoke("Core -> Do_acSliderGet");

                //index
                T value = e[sliderType].GetValue<T>();

                //assign
                sliderValueTarget = handler.Invoke(value);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Core -> Do_acSliderGet", ex);
            }
        }

        /// <summary>
        /// Writes the requested value to the property before the handler runs, so the UI shows it
        /// even if the handler later changes the device.
        /// </summary>
        private void Do_acSliderSet(string a, IDictionary<string, DriverEntityValue> e)
        {
            //get
            T value = e["value"].GetValue<T>();

            //assign
            ((SOLNOTECProperty<T>)owner.Properties[prSliderValue]).Value = value;

            //handle
            sliderValueTarget = handler.Invoke(value);
        }

        #endregion
    }
}
