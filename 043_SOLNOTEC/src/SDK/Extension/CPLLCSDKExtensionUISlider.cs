/*
 * Wraps one numeric slider as a set of owner properties and two actions, all named from id; its
 * value type T is handled for long and double. establishProperties creates the range, value,
 * enable, visible and label properties that later calls cast and write. establishAttributes and
 * retrieveAttributes keep the value in the owner's stored data. establishActions registers get and
 * set actions whose handlers pass the incoming value through handleSliderValue, which updates the
 * value property, saves the value and raises onSliderChanged. createUI emits markup bound to those
 * same property names.
 */
using System;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Newtonsoft.Json;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUISlider<T>
    {
        // A generic slider

        // Exception handler
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Raised with the new value after the get or set action changes it; setValue does not
        /// raise it.
        /// </summary>
        public Action<T> onSliderChanged;

        // NOTE: Uses default UI Type Properties

        private ICPLLCOwner OWNER { get; set; }

        private string sliderType { get; set; }

        private string sliderUnits { get; set; }

        private int id { get; set; }

        /// <summary>
        /// Settable id count, 1 by default; the constructor itself uses only id.
        /// </summary>
        private int _totalIDs = 1;
        public int totalIDs
        {
            get { return _totalIDs; }
            set { _totalIDs = value; }
        }

        private T _Value = default(T);
        public T Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        private bool _Units = false;
        public bool Units
        {
            get { return _Units; }
            set { _Units = value; }
        }

        // OUTPUT PROPERTIES
        public string prSliderRange { get; set; }
        public string prSliderValue { get; set; }
        public string prSliderVisible { get; set; }
        public string prSliderLabel { get; set; }
        public string prSliderEnable { get; set; }

        // INPUT PROPERTIES
        public string ioSliderSave { get; set; }
        // OUTPUT ACTIONS
        public string acSliderGet { get; set; }
        public string acSliderSet { get; set; }

        public CPLLCSDKExtensionUISlider(ICPLLCOwner owner, string sliderType, string sliderUnits, int id)
        {
            // Constructor

            OWNER = owner;
            this.sliderType = sliderType;
            this.sliderUnits = sliderUnits;
            this.id = id;
            // True only when the units string is exactly "%".
            Units = sliderUnits == "%";

            // Every name is the id-specific CFG.prSLREC prefix plus a suffix, so two sliders with
            // the same id would share properties and actions.
            prSliderRange = string.Format(CFG.prSLREC, id) + CFG.prRECRNG;
            prSliderValue = string.Format(CFG.prSLREC, id) + CFG.prRECVAL;
            prSliderVisible = string.Format(CFG.prSLREC, id) + CFG.prRECVIS;
            prSliderLabel = string.Format(CFG.prSLREC, id) + CFG.prRECLBL;
            prSliderEnable = string.Format(CFG.prSLREC, id) + CFG.prRECENS;
            ioSliderSave = string.Format(CFG.prSLREC, id) + CFG.ioRECSVD;
            acSliderGet = string.Format(CFG.prSLREC, id) + CFG.scGET;
            acSliderSet = string.Format(CFG.prSLREC, id) + CFG.scSET;

        }

        #region SET VALUE
        /// <summary>
        /// Updates the value and its property without saving or raising onSliderChanged; the
        /// property must already exist from establishProperties.
        /// </summary>
        public void setValue(T value)
        {
            // Set the value
            Value = value;
            ((SOLNOTECProperty<T>)OWNER.Properties[prSliderValue]).Value = Value;

        }
        /// <summary>
        /// Registers the stored value, using value as its default.
        /// </summary>
        public void establishAttributes(T value)
        {
            // Establish stored

            OWNER.nd.addData<T>(ioSliderSave, value);

        }

        public void retrieveAttributes()
        {
            // Retrieve stored attribute 
            onConsole?.Invoke(CFG.cfgType + sliderType + CFG.erRA);

            // The boxed current Value picks the reader. default(T) is 0L for long and 0.0 for
            // double, so T decides the case. For any other T, or a null reference value, nothing
            // is read.
            switch (Value)
            {
                case long l:
                    Value = (T)Convert.ChangeType(OWNER.nd.getLong(ioSliderSave), typeof(T));
                    return;
                case double d:
                    Value = (T)Convert.ChangeType(OWNER.nd.getDouble(ioSliderSave), typeof(T));
                    return;
            }
        }
        #endregion

        public void establishProperties(T min, T max, T step)
        {
            // Establish Properties

            onConsole?.Invoke(string.Format(CFG.prSL, CFG.cfgType, sliderType , min, max, step));

            // The range stays (0, 0, 0) when T is neither long nor double.
            DriverEntityValueRange range = new DriverEntityValueRange(0, 0, 0);
            switch (min)
            {
                case long bot:
                    // The (object) casts convert a generic T to long or double.
                    range = new DriverEntityValueRange((long)(object)min, (long)(object)max, (long)(object)step);
                    break;
                case double bot:
                    range = new DriverEntityValueRange((double)(object)min, (double)(object)max, (double)(object)step);
                    break;
            }
            // The range property is created anew on each call. The value property is created with
            // prSliderRange passed in; the enable, visible and label properties are created
            // without it.
            OWNER.Properties[prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(OWNER, prSliderRange, null, null, null, null, false, true);
            ((SOLNOTECProperty<DriverEntityValueRange>)OWNER.Properties[prSliderRange]).Value = range;

            OWNER.Properties[prSliderValue] = new SOLNOTECProperty<T>(OWNER, prSliderValue, prSliderRange, null, null, null, false, true);
            OWNER.Properties[prSliderEnable] = new SOLNOTECProperty<bool>(OWNER, prSliderEnable, null, null, null, null, false, true);
            OWNER.Properties[prSliderVisible] = new SOLNOTECProperty<bool>(OWNER, prSliderVisible, null, null, null, null, false, true);
            OWNER.Properties[prSliderLabel] = new SOLNOTECProperty<string>(OWNER, prSliderLabel, null, null, null, null, false, true);

        }

        public void establishActions(bool useSQ = true)
        {
            // Establish Actions

            onConsole?.Invoke(CFG.cfgType + sliderType + CFG.edAC);

            onConsole?.Invoke(acSliderGet + CFG.compareX + acSliderSet);
            // Each action name goes through SOLNOTECAction.Remove before it is registered again.
            // The get action is registered only when useSQ is true, while the set action always
            // is.
            SOLNOTECAction.Remove(OWNER, acSliderGet);
            if (useSQ) { SOLNOTECAction.get<T>(OWNER, acSliderGet, sliderType ?? string.Empty, sliderType, sliderUnits, prSliderRange).onExecuted += getActionExecuted; }

            SOLNOTECAction.Remove(OWNER, acSliderSet);
            SOLNOTECAction.set<T>(OWNER, acSliderSet).onExecuted += setActionExecuted;

        }

        private void handleSliderValue(T value)
        {
            // Show value in console and save in NVRAM

            Value = value;
            ((SOLNOTECProperty<T>)OWNER.Properties[prSliderValue]).Value = Value;
            // Saves the value as text formatted with CFG.cFBCHAN, whereas retrieveAttributes reads
            // the stored entry back with getLong or getDouble.
            CPLLCIO.SaveValue(OWNER.Base.ConfigurationController, ioSliderSave, string.Format(CFG.cFBCHAN, Value));
            onSliderChanged?.Invoke(Value);
        }

        public void establishEvents()
        {
            // Establish Events

            onConsole?.Invoke(CFG.cfgType + sliderType + CFG.edEV);
        }

        /// <summary>
        /// The interactive slider line is emitted only when useSlider is true; the feedback line
        /// always is. Both bind to the same label, value, visible and enabled properties and differ
        /// in their ids (prSLREC and prSLRECFB). With the defaults, the result is group begin,
        /// feedback line, group end.
        /// </summary>
        public string createUI(int indent = 15, bool useSlider = false, bool useGroup = true)
        {
            onConsole?.Invoke(CFG.cfgType + sliderType + CFG.erCH2);
            string recID = string.Format(CFG.prSLREC, id);
            string recFB = string.Format(CFG.prSLRECFB, id);
            string slider = 
                useSlider ?
                CPLLCSDKUIX.uiBeginOfLine(CFG.UblI7, indent + 3) +
                                                          CPLLCSDKUIX.uiId(recID) +
                                                          CPLLCSDKUIX.uiLabel(prSliderLabel) +
                                                          CPLLCSDKUIX.uiValue(prSliderValue) +
                                                          CPLLCSDKUIX.uiVisible(prSliderVisible) + 
                                                          CPLLCSDKUIX.uiEnabled(prSliderEnable) +
                                                          CPLLCSDKUIX.uiEndofLine(true) : string.Empty;

            string fb = CPLLCSDKUIX.uiBeginOfLine(CFG.UblP7, indent + 3) +
                                                             CPLLCSDKUIX.uiId(recFB) +
                                                             CPLLCSDKUIX.uiLabel(prSliderLabel) +
                                                             CPLLCSDKUIX.uiValue(prSliderValue) +
                                                             CPLLCSDKUIX.uiVisible(prSliderVisible) +
                                                             CPLLCSDKUIX.uiEnabled(prSliderEnable) +
                                                             CPLLCSDKUIX.uiFormat("Value") +
                                                             CPLLCSDKUIX.uiEndofLine(true);

            return
                      (useGroup ? CPLLCSDKUIX.uiControlGroupBegin(indent) : string.Empty ) +
                       slider +
                       fb +
                      (useGroup ? CPLLCSDKUIX.uiControlGroupEnd(indent) : string.Empty );
        }

        /// <summary>
        /// Sets the label and pushes the current Value, such as the one loaded by
        /// retrieveAttributes, into the value property.
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            onConsole?.Invoke(CFG.cfgType + sliderType + CFG.erCH + sliderLabel);
            
            ((SOLNOTECProperty<string>)OWNER.Properties[prSliderLabel]).Value = sliderLabel;
            ((SOLNOTECProperty<T>)OWNER.Properties[prSliderValue]).Value = Value;

        }
        /// <summary>
        /// Writes only the enable and visible properties; label and value are left to initializeUI,
        /// setValue and the action handlers.
        /// </summary>
        public void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format(CFG.prBR, CFG.cfgType, visible, enabled));
            
            ((SOLNOTECProperty<bool>)OWNER.Properties[prSliderEnable]).Value = enabled;
            ((SOLNOTECProperty<bool>)OWNER.Properties[prSliderVisible]).Value = visible;
        }

        private void getActionExecuted(string id, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> values)
        {
            // Got an SQ 

            try
            {
                onConsole?.Invoke(CFG.cfgType + sliderType + CFG.erGI);
                // The value is looked up under the sliderType key. A missing key throws before
                // handleSliderValue runs and is reported through onException.
                handleSliderValue(values[sliderType].GetValue<T>());
            }
            catch (Exception ex)
            { onException?.Invoke(CFG.cfgType + sliderType + CFG.erGIX, ex); }

        }

        private void setActionExecuted(string id, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> values)
        {
            // Button action

            onConsole?.Invoke(CFG.cfgType + sliderType + CFG.erSIX);
            // Unlike getActionExecuted, a missing signal or bad value is not caught here and propagates to
            // the caller.
            handleSliderValue(values[CFG.sqSET_SIGNAL].GetValue<T>());
        }

    }
}
