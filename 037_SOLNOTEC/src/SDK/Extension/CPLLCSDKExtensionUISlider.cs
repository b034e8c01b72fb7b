/*
 * Exposes a numeric slider of type T as driver properties plus get/set actions. The constructor
 * builds every property and action name from the slider type. establishProperties registers the
 * range, value, enable, visible and label properties, and establishActions registers a set action
 * and, if asked, a get action. Both actions end in SliderChanged, which stores the value, updates
 * the value property, persists it to configuration and raises onSliderChanged. Only long and
 * double get typed handling; any other T skips the stored-value load and gets a zero range.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// SOLNOTEC SDK API Extension UI of a Generic Slider accessible over SIMPL,CEVIO and IP Automation
    /// </summary>
    public partial class CPLLCSDKExtensionUISlider<T>
    {
        #region Events

        public Action<string> onConsole;

        public Action<string, Exception> onException;

        /// <summary>
        /// Raised last in SliderChanged, after the property update and the save.
        /// </summary>
        public Action<T> onSliderChanged;

        #endregion Events

        #region Variables

        private ICPLLCOwner owner { get; set; }

        private string sliderType { get; set; }

        private string sliderUnits { get; set; }

        private bool access { get; set; }

        #endregion Variables

        /// <summary>
        /// Current slider value; retrieveAttributes checks its runtime type to choose the loader.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// True only when sliderUnits equals "CFM" exactly, case-sensitive.
        /// </summary>
        public bool Units { get; set; }

        #region Properties

        public string prSliderRange { get; set; }

        public string prSliderValue { get; set; }

        public string prSliderVisible { get; set; }

        public string prSliderLabel { get; set; }

        public string prSliderEnable { get; set; }

        /// <summary>
        /// Key used both for owner.nd data and for configuration saves.
        /// </summary>
        public string ioSliderSave { get; set; }

        /// <summary>
        /// The get action name is the bare prefix plus the slider name; the set action below uses
        /// sCommand and a "Value" suffix.
        /// </summary>
        public string acSliderGet { get; set; }

        public string acSliderSet { get; set; }

        #endregion Properties

        public CPLLCSDKExtensionUISlider(ICPLLCOwner owner, string sliderType, string sliderUnits, bool isNeeded = true)
        {
            this.owner = owner;
            this.sliderType = sliderType;
            this.sliderUnits = sliderUnits;
            access = isNeeded;
            this.Units = this.sliderUnits == "CFM";
            var sliderName = CPLLCSDKUIX.uiRemoveSpaces(this.sliderType);

            prSliderRange = sPropName + sliderName + "Range";
            prSliderValue = sPropName + sliderName + "Value";
            prSliderVisible = sPropName + sliderName + "Visible";
            prSliderLabel = sPropName + sliderName + "Label";
            prSliderEnable = sPropName + sliderName + "Enable";
            ioSliderSave = sPropName + sliderName + "Save";
            acSliderGet = sPropName + sliderName;
            acSliderSet = sCommand + sliderName + "Value";
        }

        #region Attributes

        /// <summary>
        /// Establishes the SQ Attributes from the value passed
        /// </summary>
        /// <param name="value"> attribute value</param>
        public void establishAttributes(T value)
        {
            // Stores the value in owner.nd under ioSliderSave, where retrieveAttributes reads it
            // back.
            owner.nd.addData<T>(ioSliderSave, value);
        }

        /// <summary>
        /// retrieveAttributes associated with this class
        /// </summary>
        public void retrieveAttributes()
        {
            // The check uses the current boxed Value: for T long or double the default of zero
            // already matches, but a reference-type T with a null Value, or T int, loads nothing.
            if (Value is long)
                this.Value =
                    (T) Convert.ChangeType(this.owner.nd.getLong(ioSliderSave),
                        typeof(T));
            else if (Value is double)
                this.Value =
                    (T) Convert.ChangeType(this.owner.nd.getDouble(ioSliderSave),
                        typeof(T));
        }

        /// <summary>
        /// Establishes the Action Properties from the extension
        /// </summary>
        /// <param name="min"> range minimum range value </param>
        /// <param name="max"> range maximum range value </param>
        /// <param name="step"> range steps per increment / decrement command </param>
        public void establishProperties(T min, T max, T step)
        {
            onConsole?.Invoke($"{message} establish Properties {this.sliderType} {min}, {max}, {step}");

            if (access == false) return;
            // The zero range stays in place when T is neither long nor double.
            DriverEntityValueRange driverEntityValueRange = new DriverEntityValueRange(0, 0, 0);
            // Casting through object unboxes the generic value before widening: long 0, 100, 5
            // becomes the range 0.0, 100.0, 5.0.
            if (min is long)
                driverEntityValueRange = new DriverEntityValueRange((double)(long)(object)min,
                    (double)(long)(object)max, (double)(long)(object)step);
            else if (min is double)
                driverEntityValueRange = new DriverEntityValueRange((double)(object)min,
                    (double)(object)max, (double)(object)step);

            // The range property is registered and filled before the value property, which refers
            // to it by prSliderRange.
            owner.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, prSliderRange, null, null, null, null, false, true);
            ((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties[prSliderRange]).Value = driverEntityValueRange;
            owner.Properties[prSliderValue] = new SOLNOTECProperty<T>(owner.Entity, prSliderValue, prSliderRange, null, null, null, false, true);
            owner.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(owner.Entity, prSliderEnable, null, null, null, null, false, true);
            owner.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(owner.Entity, prSliderVisible, null, null, null, null, false, true);
            owner.Properties[prSliderLabel] = new SOLNOTECProperty<string>(owner.Entity, prSliderLabel, null, null, null, null, false, true);
        }

        #endregion Attributes

        #region Actions

        /// <summary>
        /// Establishes the Action Actions from the extension
        /// </summary>
        public void establishActions(bool useSQ = true)
        {
            onConsole?.Invoke(sConsoleLine + sliderType + " establish Actions");
            if (access == false)
                return;

            onConsole?.Invoke(acSliderGet + " and " + acSliderSet);
            // Each action name goes to Remove before it is registered, so repeated calls re-create
            // the action rather than stacking handlers.
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, acSliderGet);
            // With useSQ false only the set action exists, so the value changes only through sets.
            if (useSQ == true)
            {
                var actionGet = SOLNOTECAction.get<T>(owner.Entity, owner.Actions, acSliderGet, sliderType ?? string.Empty, sliderType, sliderUnits, prSliderRange);
                actionGet.onExecuted += sliderGetExecuted;
            }

            SOLNOTECAction.Remove(owner.Entity, owner.Actions, acSliderSet);
            SOLNOTECAction.set<T>(owner.Entity, owner.Actions, acSliderSet).onExecuted += sliderSetExecuted;
        }

        /// <summary>
        /// Event to Handle Gain Change notification
        /// </summary>
        /// <param name="value"> Gain Value to be set props and UI </param>
        private void SliderChanged(T value)
        {
            // Order matters: the field, then the property, then the persisted string, then
            // listeners, so subscribers see the saved value.
            this.Value = value;
            ((SOLNOTECProperty<T>)owner.Properties[prSliderValue]).Value = this.Value;
            // Saved as text via string.Format, so a double such as 2.5 is written in
            // current-culture format.
            CPLLCIO.SaveValue(owner.Base.ConfigurationController, ioSliderSave, string.Format("{0}", this.Value));
            onSliderChanged?.Invoke(this.Value);
        }

        #endregion Actions

        #region Events

        /// <summary>
        /// Establishes the Action Events from the extension
        /// </summary>
        public void establishEvents()
        {
            // Nothing is registered here beyond the access check.
            onConsole?.Invoke(sConsoleLine + sliderType + " establish Events");
            if (access == false)
                return;
        }

        #endregion Events

        #region UI

        /// <summary>
        /// createUi associated with this class
        /// </summary>
        /// <param name="sliderNumber"> slider number used in the control ids </param>
        /// <param name="useSlider"> true to add the range line </param>
        /// <returns> xml text value </returns>
        public string createUI(int sliderNumber, bool useSlider = false)
        {
            onConsole?.Invoke(string.Format("{0}{1} create UI access {2}", message, sliderType, access));

            // Without access the slider adds no markup.
            if (access == false)
                return string.Empty;

            // Control ids come from the slider number: 3 gives Slider_Get_3 and Slider_Set_3.
            string idGetName = string.Format("Slider_Get_{0}", sliderNumber);
            string idSetName = string.Format("Slider_Set_{0}", sliderNumber);
            // The optional range line and the entry line bind the same label, value, visible and
            // enable properties; only the entry line adds the "u" format.
            string htmlRange = useSlider == true ? CPLLCSDKUIX.uiBeginOfLine("Range", 15) + CPLLCSDKUIX.uiId(idGetName) + CPLLCSDKUIX.uiLabel(prSliderLabel) + CPLLCSDKUIX.uiValue(prSliderValue) + CPLLCSDKUIX.uiVisible(prSliderVisible) + CPLLCSDKUIX.uiEnabled(prSliderEnable) + CPLLCSDKUIX.uiEndofLine(true) : string.Empty;
            string htmlEntry = CPLLCSDKUIX.uiBeginOfLine("Entry", 15) + CPLLCSDKUIX.uiId(idSetName) + CPLLCSDKUIX.uiLabel(prSliderLabel) + CPLLCSDKUIX.uiValue(prSliderValue) + CPLLCSDKUIX.uiVisible(prSliderVisible) + CPLLCSDKUIX.uiEnabled(prSliderEnable) + CPLLCSDKUIX.uiFormat("u") + CPLLCSDKUIX.uiEndofLine(true);
            // The control group wrapper is added only when the range line is present.
            return (useSlider == true ? CPLLCSDKUIX.uiControlGroupBegin(12) : string.Empty) + htmlRange + htmlEntry + (useSlider == true ? CPLLCSDKUIX.uiControlGroupEnd(12) : string.Empty);
        }

        /// <summary>
        /// Initializes the Value of the UI interface
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            onConsole?.Invoke($"{message}{this.sliderType} initialize UI {this.access} {sliderLabel}");

            if (access == false)
                return;

            // Loads the stored value first, then publishes the label and that value to the UI
            // properties.
            retrieveAttributes();
            ((SOLNOTECProperty<string>)owner.Properties[prSliderLabel]).Value = sliderLabel;
            ((SOLNOTECProperty<T>)owner.Properties[prSliderValue]).Value = Value;
        }

        /// <summary>
        /// updateUI associated with this class
        /// </summary>
        /// <param name="visible"> true if visible on console</param>
        /// <param name="enabled"> true if enabled on console </param>
        public void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{message} update UI {this.access} visible {visible} enabled {enabled}");

            if (access == false)
                return;

            ((SOLNOTECProperty<bool>)owner.Properties[prSliderEnable]).Value = enabled;
            ((SOLNOTECProperty<bool>)owner.Properties[prSliderVisible]).Value = visible;
        }

        #endregion UI

        /// <summary>
        /// action executed when the get action returns a value
        /// </summary>
        private void sliderGetExecuted(string exeGetAction, IDictionary<string, DriverEntityValue> exeGetResponse)
        {
            try
            {
                onConsole?.Invoke(sConsoleLine + sliderType + " get attribute value");
                // Reads the response entry named by sliderType; a missing key or failed conversion
                // goes to the catch and onException.
                SliderChanged(exeGetResponse[sliderType].GetValue<T>());
            }
            catch (Exception e)
            {
                onException.Invoke(sConsoleLine + sliderType + " get attribute value", e);
            }
        }

        /// <summary>
        /// action executed when the set action is received
        /// </summary>
        private void sliderSetExecuted(string exeSetAction, IDictionary<string, DriverEntityValue> exeSetResponse)
        {
            onConsole?.Invoke(sConsoleLine + sliderType + " changed");
            // The set response is read under the key "s", with no try block, so any error goes
            // back to the caller.
            SliderChanged(exeSetResponse["s"].GetValue<T>());
        }
    }
}
