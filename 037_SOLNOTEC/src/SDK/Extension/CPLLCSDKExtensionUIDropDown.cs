/*
 * Binds one drop-down list on the driver entity to a stored string choice. The constructor derives
 * every property, action and storage key from the space-stripped dropdown type, so all of these
 * names share one middle part. establishProperties registers the range, value, visibility, label
 * and enable properties, and establishActions wires a get action and a set action. initializeUI
 * and updateUI then write into those registered properties, so they depend on establishProperties
 * having run first. A choice that arrives through either action is kept in dropdownValue, saved
 * through the configuration controller and passed to onDropDownSelected.
 */
extern alias ext;
using ext;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using static ext.SOLNOTECEnum;

namespace SOLNOTEC.SDK.Extension
{
    // ===========================================================
    // CPLLCSDKExtensionUIDropDown
    // ===========================================================
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Raised with the chosen string after it has been saved, from both the get handler and the
        /// set handler; it may be null.
        /// </summary>
        public Action<string> onDropDownSelected;
        string dropdownType ;
        /// <summary>
        /// Last chosen value: retrieveAttributes fills it from stored data, and either action
        /// handler overwrites it.
        /// </summary>
        string dropdownValue;
        public string prDropDownRange { get; set; }
        public string prDropDownValue { get; set; }
        public string prDropDownVisible { get; set; }
        public string prDropDownEnable { get; set; }
        public string prDropDownLabel { get; set; }
        public string ioDropDownSave { get; set; }
        public string acDropDownGet { get; set; }
        public string acDropDownSet { get; set; }
        // ---------------------------------------------------------------
        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, string dropdownType, Boolean isNeeded = true)
        {
            Owner = owner;
            this.dropdownType = dropdownType;
            this.isNeeded = isNeeded;

            // ---------------------------------------------------------------
            string name = CPLLCSDKUIX.uiRemoveSpaces(this.dropdownType);
            // Every key below shares the space-free name; only the prefix and suffix constants
            // differ between them.
            prDropDownRange = kProp + name + kRange;
            prDropDownValue = kProp + name + kValue;
            prDropDownVisible = kProp + name + kVisible;
            prDropDownLabel = kProp + name + kLabel;
            prDropDownEnable = kProp + name + kEnable;
            // Storage key used by establishAttributes and retrieveAttributes and by the saves in
            // both action handlers.
            ioDropDownSave = kIo + name;
            acDropDownGet = kProp + name;
            acDropDownSet = kCommand + name;
        }
        // ---------------------------------------------------------------
        public void establishAttributes(string value)
        {
            // Seeds the stored selection with a starting value that retrieveAttributes later reads
            // back under the same key.
            Owner.nd.addData<string>(ioDropDownSave, value);
        }
        public override void retrieveAttributes()
        {
            dropdownValue = Owner.nd.getString(ioDropDownSave);
        }
        // ---------------------------------------------------------------
        public void establishProperties(List<string> values)
        {
            // A null list throws inside the try and is reported through onException. It throws at
            // values.Count when onConsole is set, and otherwise at the foreach, after the range
            // property is already registered.
            try
            {
                onConsole?.Invoke($"[{dropdownType}.establishProperties] Values={values.Count}");
                // When the drop-down is not needed, nothing is registered, and initializeUI and
                // updateUI return before they touch any property.
                if (!isNeeded) return;

                Owner.Properties[prDropDownRange] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(Owner.Entity, prDropDownRange);
                var prop = (SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)Owner.Properties[prDropDownRange];
                var availableValues = new List<DriverEntityAvailableValue>();
                foreach (var availableValue in values)
                {
                    // Each string supplies both arguments of its available value, so a list of
                    // three names yields a range of three entries built only from those names.
                    availableValues.Add(CPLLCIO.CreateAvailableValue(availableValue, availableValue));
                }
                prop.Value = availableValues;
                // The value property gets the range key as its last argument, which ties it to the
                // list just built.
                Owner.Properties[prDropDownValue] = new SOLNOTECProperty<string>(Owner.Entity, prDropDownValue, null, prDropDownRange);
                Owner.Properties[prDropDownVisible] = new SOLNOTECProperty<Boolean>(Owner.Entity, prDropDownVisible);
                Owner.Properties[prDropDownLabel] = new SOLNOTECProperty<string>(Owner.Entity, prDropDownLabel);
                Owner.Properties[prDropDownEnable] = new SOLNOTECProperty<Boolean>(Owner.Entity, prDropDownEnable);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"[SOLNOTECExtensionDropDown.establishProperties]", ex);
            }
        }
        // ---------------------------------------------------------------
        public override void establishActions()
        {
            onConsole?.Invoke($"[{dropdownType}] establishActions(");
            if (!isNeeded) return;
            //
            onConsole?.Invoke(acDropDownGet + "/" + acDropDownSet);
            // Any action already registered under this key is removed before the new one is
            // created and its handler is attached.
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, acDropDownGet);
            // dropdownGet reads its parameter under the dropdown type, so that name must match
            // what this action delivers.
            var action = SOLNOTECAction.get<string>(Owner.Entity, Owner.Actions, acDropDownGet, this.dropdownType ?? string.Empty, dropdownType, dropdownType, default, prDropDownRange);
            action.onExecuted += dropdownGet;
            // ------------------------------------------------
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, acDropDownSet);
            var aSet = SOLNOTECAction.set<string>(Owner.Entity, Owner.Actions, acDropDownSet);
            aSet.onExecuted += dropdownSet;
        }
        // ---------------------------------------------------------------
        public override void establishEvents()
        {
            onConsole?.Invoke($"[establishEvents]/{this.dropdownType}:{isNeeded}");
            if (!isNeeded) return;
        }
        // ---------------------------------------------------------------
        public override string createUI(int dropDown, int indent)
        {
            onConsole?.Invoke($"[createUI]/{this.dropdownType}:{isNeeded}");
            if (!isNeeded) return string.Empty;

            // Emits one static bean whose id carries the caller's number, with label, value,
            // visibility and enable state bound to the property names from establishProperties. A
            // drop-down that is not needed yields an empty string, so the surrounding layout gets
            // nothing for it.
            return
                (CPLLCSDKUIX.uiBeginOfLine("<bean:static width=\"140\" height=\"16\" labelPos=\"right\" ", indent) +
                    CPLLCSDKUIX.uiId($"SOLNOTECDropDown_{dropDown}") +
                    CPLLCSDKUIX.uiLabel(prDropDownLabel) +
                    CPLLCSDKUIX.uiValue(prDropDownValue) +
                    CPLLCSDKUIX.uiVisible(prDropDownVisible) +
                    CPLLCSDKUIX.uiEnabled(prDropDownEnable) +
                    CPLLCSDKUIX.uiEndofLine(true));
        }
        // ---------------------------------------------------------------
        public void initializeUI(string dropdownLabel)
        {
            onConsole?.Invoke($"[{this.dropdownType}.initializeUI] isNeeded={isNeeded}, dropdownLabel={dropdownLabel}");
            if (!isNeeded) return;
            // Reloads the stored selection before it is pushed into the value property, so the
            // list shows the last saved choice. Both casts expect the string properties created in
            // establishProperties.
            retrieveAttributes();
            ((SOLNOTECProperty<String>)Owner.Properties[prDropDownLabel]).Value = dropdownLabel;
            ((SOLNOTECProperty<String>)Owner.Properties[prDropDownValue]).Value = this.dropdownValue;
        }
        // ---------------------------------------------------------------
        public override void updateUI(Boolean visible = true, Boolean enabled = true)
        {
            onConsole?.Invoke($"[{this.dropdownType}.updateUI] isNeeded={isNeeded}");
            // Writes straight into the two boolean properties registered by establishProperties.
            if (!isNeeded) return;
            ((SOLNOTECProperty<Boolean>)Owner.Properties[prDropDownVisible]).Value = visible;
            ((SOLNOTECProperty<Boolean>)Owner.Properties[prDropDownEnable]).Value = enabled;
        }
        // ---------------------------------------------------------------
        void dropdownGet(string action, IDictionary<string, DriverEntityValue> pms)
        {
            try
            {
                onConsole?.Invoke($"[{this.dropdownType}(get)]");
                // Reads the parameter keyed by the dropdown type, not "Value" as dropdownSet does.
                // Unlike dropdownSet, it does not write the value property back.
                dropdownValue = pms[this.dropdownType].GetValue<String>();
                // A null choice is saved as an empty string.
                CPLLCIO.SaveValue(Owner.Base.ConfigurationController, ioDropDownSave, dropdownValue ?? string.Empty);
                onDropDownSelected?.Invoke(dropdownValue);
            }
            catch (Exception ex)
            {
                onException.Invoke($"[{this.dropdownType}(get)]", ex);
            }
        }
        // ---------------------------------------------------------------
        void dropdownSet(string action, IDictionary<string, DriverEntityValue> pms)
        {
            onConsole?.Invoke($"[{this.dropdownType}(set)] >>");
            // The chosen text is also mirrored into the value property, so the UI shows it before
            // it is saved and announced.
            dropdownValue = pms["Value"].GetValue<String>();
            ((SOLNOTECProperty<String>)Owner.Properties[prDropDownValue]).Value = this.dropdownValue;
            CPLLCIO.SaveValue(Owner.Base.ConfigurationController, ioDropDownSave, dropdownValue ?? string.Empty);
            onDropDownSelected?.Invoke(dropdownValue);
        }
    }
}
