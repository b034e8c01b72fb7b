/*
 * Drives one drop-down selector whose keys all derive from ceDeviceType. It publishes a list of
 * choices and the current selection as properties, persists the selection, and accepts changes
 * through a get action and a set action. establishProperties must run first, because updateUI,
 * initializeUI and retrieveAttributes write into the properties it creates. Every change from an
 * action or from the Value setter passes through establish, which checks licence and enabled
 * state, saves the value, refreshes the UI in one batched update and then notifies listeners.
 * updateDeviceValues differs in that it only stores the value.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Raised inside the batched update after a selection is accepted. onDeviceUpdate follows
        /// outside the batch, and only when the device reports isDevice.
        /// </summary>
        public Action<string> onDropDownSelected;
        public Action<string> onDeviceUpdate;
        private string _dropdownType;
        private string _value;
        /// <summary>
        /// Stays false until establishProperties sees a non-empty choice list. While it is false,
        /// updateUI keeps the control hidden whatever visible argument it is given.
        /// </summary>
        private bool _hasVisible = false;
        private int _totalIDs = 1;

        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, SOLNOTECBaseDevice device, string dropdownType, int id)
        {
            SOLNOTECOwner = owner;
            SOLNOTECDevice = device;
            dropdown = dropdownType;
            ceID = id;
        }

        private string dropdown
        {
            get { return _dropdownType; }
            set { _dropdownType = value; }
        }
        private string value
        {
            get { return _value; }
            set { _value = value; }
        }
        private bool hasVisible
        {
            get { return _hasVisible; }
            set { _hasVisible = value; }
        }
        /// <summary>
        /// Reading returns the stored selection. Writing goes through establish instead of
        /// assigning directly, so a set while unlicensed or disabled is ignored and the getter
        /// keeps returning the old value.
        /// </summary>
        public string Value
        {
            get { return value; }
            set
            {
                // Here value is the setter's incoming argument, while in the getter above the same
                // word names the private property.
                establish(value);
            }
        }
        public int totalIDs
        {
            get { return _totalIDs; }
            set { _totalIDs = value; }
        }
        /// <summary>
        /// Same string as _prValueKey, for example input::value for ceDeviceType input, so the
        /// saved attribute and the value property share a key.
        /// </summary>
        private string ndKey
        {
            get
            {
                return string.Format(@"{0}::value", ceDeviceType);
            }
        }
        /// <summary>
        /// Registers the persisted selection, with off as its default.
        /// </summary>
        public void establishAttributes(string value = @"off")
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"] establishAttributes , value [" + value);
            SOLNOTECOwner.nd.addData(ndKey, value);
        }

        /// <summary>
        /// With useSaveState the saved selection wins and the argument is ignored; otherwise the
        /// argument is used and nothing is read. The refresh that follows needs the properties from
        /// establishProperties.
        /// </summary>
        public override void retrieveAttributes(string value)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::SDK::UX::UIX::establishProperties::{2}::{3}", consoleTag(), dropdown, value, SOLNOTECDevice.useSaveState));
            this.value = SOLNOTECDevice.useSaveState ? SOLNOTECOwner.nd.getString(ndKey) : value;
            updateUI(true, true);
        }

        private string _prListKey
        {
            get
            {
                return string.Format(@"{0}::list", ceDeviceType);
            }
        }
        private string _prValueKey
        {
            get
            {
                return string.Format(@"{0}::value", ceDeviceType);
            }
        }
        private string _prVisibleKey
        {
            get
            {
                return string.Format(@"{0}::visible", ceDeviceType);
            }
        }
        private string _prLabelKey
        {
            get
            {
                return string.Format(@"{0}::label", ceDeviceType);
            }
        }
        private string _prEnableKey
        {
            get
            {
                return string.Format(@"{0}::enable", ceDeviceType);
            }
        }

        /// <summary>
        /// Builds the choice list with each string serving as both key and label; an empty list
        /// sets hasVisible false. Any exception is reported through onException and ends the
        /// method, so properties after the failing step are not created.
        /// </summary>
        public void establishProperties(List<string> values)
        {
            try
            {
                onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::establishProperties");
                SOLNOTECOwner.Properties[_prListKey] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(SOLNOTECOwner.Entity, _prListKey);
                List<DriverEntityAvailableValue> list = new List<DriverEntityAvailableValue>();
                foreach (string s in values)
                {
                    list.Add(CPLLCIO.CreateAvailableValue(s, s));
                }
                ((SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)SOLNOTECOwner.Properties[_prListKey]).Value = list;
                hasVisible = (list.Count != 0);

                SOLNOTECOwner.Properties[_prValueKey] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, _prValueKey, null, _prListKey);
                SOLNOTECOwner.Properties[_prVisibleKey] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, _prVisibleKey);
                SOLNOTECOwner.Properties[_prLabelKey] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, _prLabelKey);
                SOLNOTECOwner.Properties[_prEnableKey] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, _prEnableKey);
            }
            catch (Exception e)
            {
                onException?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::establishProperties", e);
            }
        }
        private string _caKey
        {
            get { return string.Format(@"{0}::get", ceDeviceType); }
        }
        private string _caSetKey
        {
            get { return string.Format(@"{0}::set", ceDeviceType); }
        }
        /// <summary>
        /// With ceDeviceType input, the get action is input::get and the set action is input::set.
        /// The get action carries one parameter named after the dropdown type, which dropdownGet
        /// reads back by that same name. useSet only prefixes set:: to its description.
        /// </summary>
        public override void establishActions(bool useSet = false)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::establishActions");
            onConsole?.Invoke(_caKey + @"::" + _caSetKey);

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, _caKey);
            string description = (useSet ? @"set::" : string.Empty) + dropdown;
            SOLNOTECAction.get<string>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, _caKey, description, dropdown, null, null, _prListKey).onExecuted += dropdownGet;

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, _caSetKey);
            SOLNOTECAction.set<string>(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, _caSetKey).onExecuted += dropdownSet;
        }

        /// <summary>
        /// Single entry point for accepted changes. A null selection stays null in memory but is
        /// saved as an empty string. The UI refresh and onDropDownSelected share one batched
        /// property update, and onDeviceUpdate runs after the batch has closed.
        /// </summary>
        private void establish(string _value)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::establishActions::myFunc::" + _value);
            if (!SOLNOTECOwner.isLicensed || !SOLNOTECOwner.isEnabled) return;
            value = _value;
            CPLLCIO.SaveValue(SOLNOTECOwner.Base.ConfigurationController, ndKey, _value ?? string.Empty);
            using (SOLNOTECOwner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                updateUI(true, true);
                if (onDropDownSelected != null)
                    onDropDownSelected(_value);
            }

            if (SOLNOTECDevice.isDevice && onDeviceUpdate != null)
            {
                onDeviceUpdate(_value);
            }
        }
        /// <summary>
        /// Registers no events; it only logs.
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::establishEvents");
        }
        /// <summary>
        /// The id is the get action's key. Label, value, visible and enabled are bound to property
        /// keys rather than to values.
        /// </summary>
        public override string createUI(int indent)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::createUI");
            return
                CPLLCSDKUIX.uiBeginOfLine(@"select", indent) +
                CPLLCSDKUIX.uiId(string.Format(@"{0}::get", ceDeviceType)) +
                CPLLCSDKUIX.uiLabel(_prLabelKey) +
                CPLLCSDKUIX.uiValue(_prValueKey) +
                CPLLCSDKUIX.uiVisible(_prVisibleKey) +
                CPLLCSDKUIX.uiEnabled(_prEnableKey) +
                CPLLCSDKUIX.uiEndofLine();
        }
        /// <summary>
        /// Shows the dropdown type string as the label and the current selection as the value.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::initializeUI::" + dropdown + @"::" + value);
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[_prLabelKey]).Value = dropdown;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[_prValueKey]).Value = value;
        }
        /// <summary>
        /// Only stores the selection. It is not saved, and no property changes or callback runs
        /// until the next updateUI or initializeUI.
        /// </summary>
        public override void updateDeviceValues(string selector)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::updateDevice::" + selector);
            value = selector;
        }
        /// <summary>
        /// The control is visible only when both the argument and hasVisible are true; for example,
        /// visible true with an empty choice list gives false.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::SDK::UX::UIX::updateUI::{2}::{3}::{4}", consoleTag(), dropdown, visible, enabled, value));
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[_prValueKey]).Value = value;
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[_prVisibleKey]).Value = visible && hasVisible;
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[_prEnableKey]).Value = enabled;
        }

        /// <summary>
        /// Reads the parameter named after the dropdown type. A missing key or a failed conversion
        /// is reported through onException instead of being thrown.
        /// </summary>
        private void dropdownGet(string u, IDictionary<string, DriverEntityValue> d)
        {
            try
            {
                onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::rng::MySelect");
                string _value = d[dropdown].GetValue<string>();
                establish(_value);
            }
            catch (Exception e)
            {
                onException?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::rng::MySelect ", e);
            }
        }
        /// <summary>
        /// Reads the set action's value parameter; exceptions from this lookup are not caught here.
        /// </summary>
        private void dropdownSet(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIDropDown [" + dropdown + @"::set::myFunc");
            string _value = u[@"value"].GetValue<string>();
            establish(_value);
        }
    }
}
