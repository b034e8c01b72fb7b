using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Base;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// This UI extension is just a dropdown
    /// It includes the clean function creation and main parts of the UI
    /// No interface between it and the device - this is done with a virtual...just like UDP
    /// It does not support "options" - if a device need to provide a semi-custom set, then create the UI by hand and install as a virtual
    /// Used carefully - will tremendously reduce UI building time!
    /// </summary>
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIDropDown";

        private string _dropdownType { get; set; }
        private string _dropdownValue { get; set; }
        private bool _dropdownDisplay { get; set; } = false;

        // save state control

        private string ddSave() { return $"{_id:000}ddSave"; }
        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] establishAttributes {value}");
            _owner.nd.addData<string>(ddSave(), value);
        }

        public override void retrieveAttributes(string value)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] retrieveAttributes [{value}]:{_device.useSaveState}");
            // With save state on, the stored value wins over the value passed in.
            _dropdownValue = _device.useSaveState ? _owner.nd.getString(ddSave()) : value;
            updateUI(true, true);
        }

        public string Value
        {
            get { return _dropdownValue; } 
            // Setting Value runs the full selection path, which saves the value, updates the UI
            // and fires the callbacks.
            set { _dropdownValue= value; handleSelection(value);}
        }

        // Entity model admin

        private string ddAvail() { return $"{_id:000}ddAvail"; }
        private string ddValue() { return $"{_id:000}ddValue"; }
        private string ddVisible() { return $"{_id:000}ddVisible"; }
        private string ddLabel() { return $"{_id:000}ddLabel"; }
        private string ddEnable() { return $"{_id:000}ddEnable"; }

        /// <summary>
        /// The available-values property is created first because the value property names it as
        /// its list of allowed values. If an exception is thrown it is only reported, and any
        /// properties after the failing step stay unset.
        /// </summary>
        public void establishProperties(List<string> values)
        {
            try
            {
                onConsole?.Invoke($"{UIX}[{_dropdownType}] establishProperties");

                // these all update at once! so they will happen at the same time! One Super fast
                _owner.Properties[ddAvail()] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(_owner, ddAvail());

                List<DriverEntityAvailableValue> dListAvail = new List<DriverEntityAvailableValue>();
                foreach (string item in values)
                {
                    dListAvail.Add(CPLLCIO.CreateAvailableValue(item, item));
                }
                (_owner.Properties[ddAvail()] as SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>).Value = dListAvail;

                // is it even needed to display this? if no items - then no!
                _dropdownDisplay = dListAvail.Count == 0 ? false : true;

                _owner.Properties[ddValue()] = new SOLNOTECProperty<string>(_owner, ddValue(), null, ddAvail());
                _owner.Properties[ddVisible()] = new SOLNOTECProperty<bool>(_owner, ddVisible());
                _owner.Properties[ddLabel()] = new SOLNOTECProperty<string>(_owner, ddLabel());
                _owner.Properties[ddEnable()] = new SOLNOTECProperty<bool>(_owner, ddEnable());

            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}[{_dropdownType}] establishDropDownProperties", e);
            }
        }

        // Entity model action

        private string getAction() { return $"dd{_id:000}"; }
        private string setAction() { return $"set{_id:000}ddValue"; }

        public override void establishActions( bool useSet = false)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] establishActions");
            onConsole?.Invoke($"{getAction()}  {setAction()}");

            // get - eg., getTestDropDownValue
            SOLNOTECAction.Remove(_owner, getAction());
            // With useSet on, the action description gets a "Set " prefix. The parameter key is
            // always the dropdown type.
            string friendlyName = (useSet ? "Set " : "") + $"{_dropdownType}";
            SOLNOTECAction.get<string>(_owner, getAction(), friendlyName, _dropdownType, null, null, ddAvail()).onExecuted += (a, v) =>
           {
               try
               {
                   onConsole?.Invoke($"{UIX}[{_dropdownType}]  establisActions get");
                   string value = v[_dropdownType].GetValue<string>();
                   handleSelection(value);
               }
               catch (Exception e)
               { onException($"{UIX}[{_dropdownType}] establishActions get", e); }
           };

            // set = eg., setTestDropDownValue = could be 0,1,2,3 or RED,BLUE,GREEN,ORANGE
            SOLNOTECAction.Remove(_owner, setAction());
            SOLNOTECAction.set<string>(_owner, setAction()).onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{UIX}[{_dropdownType}] establishActions set");
                // The set action reads its choice from the "value" parameter.
                string value = v["value"].GetValue<string>();
                handleSelection(value);
            };

        }

        public System.Action<string> onDropDownSelected;
        public System.Action<string> onDeviceUpdate;

        /// <summary>
        /// When the owner is unlicensed or disabled, nothing is stored, saved, shown or forwarded.
        /// </summary>
        private void handleSelection( string selected)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] handleSelection {selected}");

            if (!_owner.isLicensed || !_owner.isEnabled) { return; };

            _dropdownValue = selected;

            // System 20 states don't have the issue with the this.Notification being null, even if the room is
            // Running - as long as it's not an issue this is FASTER!
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ddSave(), selected ??"");

            // Batching sends the UI property changes and the selection callback as one update.
            using(_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                updateUI(true, true);
                onDropDownSelected?.Invoke(selected);
            }
            // let the device know they've made a selection - super easy for the device...
            if (_device.isDevice) { onDeviceUpdate?.Invoke(selected); }
        }


        // Entity model event -None!

        public override void establishEvents()
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] establishEvents ");
            // nothing needed - this isn't a fault tool

        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] createUi");

            return (
            CPLLCSDKUIX.uiBeginOfLine("selectorbutton", indent) +                   // any type of device - currently supported
            CPLLCSDKUIX.uiId($"dd{_id:000}") +
            CPLLCSDKUIX.uiLabel(ddLabel()) + CPLLCSDKUIX.uiValue(ddValue()) +
            CPLLCSDKUIX.uiVisible(ddVisible()) + CPLLCSDKUIX.uiEnabled(ddEnable()) +
            CPLLCSDKUIX.uiEndofLine()
            );
        }

        public override void initializeUI()
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] initializeUI {_dropdownType}:{_dropdownValue}");

            (_owner.Properties[ddLabel()] as SOLNOTECProperty<string>).Value = _dropdownType;
            (_owner.Properties[ddValue()] as SOLNOTECProperty<string>).Value = _dropdownValue;
        }

        /// <summary>
        /// Only stores the value. The panel does not change until updateUI runs.
        /// </summary>
        public override void updateDeviceValues(string selector)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] updateDeviceValues {selector}");

            // just in case the device tells us what it is!
            _dropdownValue = selector;
        }

        /// <summary>
        /// The label is set only in initializeUI. Here only the value, visibility and enabled state change.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] updateUI {visible}:{enabled}:{_dropdownValue}");

            (_owner.Properties[ddValue()] as SOLNOTECProperty<string>).Value = _dropdownValue;
            (_owner.Properties[ddVisible()] as SOLNOTECProperty<bool>).Value = visible && _dropdownDisplay;
            (_owner.Properties[ddEnable()] as SOLNOTECProperty<bool>).Value = enabled;
        }

        public int totalIDs { get; set; } = 1;

        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, SOLNOTECBaseDevice device, string dropdownType, int id)
        {
            _owner = owner;
            _device = device;
            _dropdownType = dropdownType;
            _id = id;
        }
    }
}
