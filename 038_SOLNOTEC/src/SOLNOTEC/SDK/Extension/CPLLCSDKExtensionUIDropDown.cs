/*
 * Binds one drop-down selector on an owner's entity to a saved choice. Every key it uses is built
 * from the id padded to three digits, so id 7 gives properties such as "007ddValue", the save key
 * "007ddSave" and the actions "dd007" and "set007ddValue". establishProperties must run before
 * retrieveAttributes, initializeUI or updateUI, because those cast the entries it adds to
 * _owner.Properties. Choices from the Value setter and from both actions go through
 * handleSelection, which saves the choice, refreshes the properties and raises the callbacks.
 * updateDeviceValues only records a value and does not touch the interface.
 */
namespace SOLNOTEC.SDK.Extension
{
    using System;
    using System.Collections.Generic;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;

    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIDropDown";
        /// <summary>
        /// Raised inside the batched property update for each accepted selection, with the selected
        /// string, which may be null.
        /// </summary>
        public System.Action<string> onDropDownSelected;
        /// <summary>
        /// Raised only when _device.isDevice is true, and only after the batched update has been
        /// closed.
        /// </summary>
        public System.Action<string> onDeviceUpdate;
        private string _dropdownType { get; set; }
        private string _dropdownValue { get; set; }
        /// <summary>
        /// True only when establishProperties received at least one choice; updateUI keeps the
        /// selector hidden otherwise.
        /// </summary>
        private bool _dropdownDisplay { get; set; }

        //
        // Public Properties
        //

        public string Value
        {
            get
            {
                return _dropdownValue;
            }
            set
            {
                // The field is set before the guard in handleSelection runs, so an unlicensed or
                // disabled owner still keeps this value locally even though nothing is saved or
                // shown.
                _dropdownValue = value;
                handleSelection(value);
            }
        }

        public int totalIDs { get; set; } = 1;

        //
        // Contructors
        //

        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, SOLNOTECBaseDevice device, string dropdownType, int id)
        {
            _owner = owner;
            _device = device;
            _dropdownType = dropdownType;
            _id = id;
        }

        //
        // Establish Attributes
        //

        private string ddSave()
        {
            // Save key; for example, id 12 gives "012ddSave". Ids above 999 simply print more
            // digits, so 1234 gives "1234ddSave".
            return String.Format("{0:000}ddSave", _id);
        }

        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishAttributes " + value);
            // Seeds the stored value under the save key, using "off" unless another default is
            // passed.
            _owner.nd.addData(ddSave(), value);
        }

        //
        // Retrieve Attributes
        //

        public override void retrieveAttributes(string value)
        {
            onConsole?.Invoke($"{UIX}[{_dropdownType}] retrieveAttributes [{value}]:{_device.useSaveState}");
            // With save state on, the stored value wins and the argument is ignored; otherwise the
            // argument is taken as is. All three properties are then rewritten with visible and
            // enabled both true.
            _dropdownValue = (_device.useSaveState) ? _owner.nd.getString(ddSave()) : value;
            updateUI(true);
        }

        //
        // Establish Properties
        //

        private string ddAvail()
        {
            return String.Format("{0:000}ddAvail", _id);
        }

        private string ddValue()
        {
            return String.Format("{0:000}ddValue", _id);
        }

        private string ddVisible()
        {
            return String.Format("{0:000}ddVisible", _id);
        }

        private string ddLabel()
        {
            return String.Format("{0:000}ddLabel", _id);
        }

        private string ddEnable()
        {
            return String.Format("{0:000}ddEnable", _id);
        }

        public void establishProperties(List<string> values)
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishProperties");
                _owner.Properties[ddAvail()] = new SOLNOTECProperty<IEnumerable<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>>(_owner.Entity, ddAvail());
                List<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue> ddavail = new List<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>();
                foreach (string s in values)
                {
                    // Each choice serves as both its key and its display text.
                    ddavail.Add(CPLLCIO.CreateAvailableValue(s, s));
                }
                ((SOLNOTECProperty<IEnumerable<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>>)_owner.Properties[ddAvail()]).Value = ddavail;
                _dropdownDisplay = ddavail.Count != 0;
                // The value property is tied to the available-values key, so its allowed choices
                // come from the list built above.
                _owner.Properties[ddValue()] = new SOLNOTECProperty<string>(_owner.Entity, ddValue(), null, ddAvail());
                _owner.Properties[ddVisible()] = new SOLNOTECProperty<bool>(_owner.Entity, ddVisible());
                _owner.Properties[ddLabel()] = new SOLNOTECProperty<string>(_owner.Entity, ddLabel());
                _owner.Properties[ddEnable()] = new SOLNOTECProperty<bool>(_owner.Entity, ddEnable());
            }
            catch (Exception ex)
            {
                // A failure is reported instead of thrown, and any properties after the failing
                // step are then not created.
                onException?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishDropDownProperties", ex);
            }
        }

        //
        // Establish Actions
        //

        private string getAction()
        {
            // This is the same "dd012"-style id that createUI gives the selector, so the action
            // and the UI element share one name.
            return String.Format("dd{0:000}", _id);
        }

        private string setAction()
        {
            return String.Format("set{0:000}ddValue", _id);
        }

        public override void establishActions(bool useSet = false)
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishActions");
            onConsole?.Invoke($"{getAction()}  {setAction()}");
            // Each action is removed before it is registered, so a repeated call registers it
            // afresh.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, getAction());
            string description = (useSet) ? "Set " + _dropdownType : _dropdownType;
            SOLNOTECAction.get<string>(_owner.Entity, _owner.Actions, getAction(), description, _dropdownType, null, null, ddAvail()).onExecuted += (a, v) =>
            {
                try
                {
                    onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "]  establisActions get");
                    // The get action's parameter is named after the drop-down type, while the set
                    // action reads a parameter named "value".
                    String s = (v[_dropdownType]).GetValue<String>();
                    handleSelection(s);
                }
                catch (Exception ex)
                {
                    onException("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishActions get", ex);
                }
            };

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, setAction());
            SOLNOTECAction.set<string>(_owner.Entity, _owner.Actions, setAction()).onExecuted += (a, v) =>
            {
                onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishActions set");
                string selected = (v["value"]).GetValue<String>();
                handleSelection(selected);
            };
        }

        private void handleSelection(string selected)
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] handleSelection " + selected);
            // Selections are dropped entirely while the owner is unlicensed or disabled: nothing
            // is saved, shown or raised.
            if (!_owner.isLicensed || !_owner.isEnabled)
                return;
            _dropdownValue = selected;
            // A null selection is saved as an empty string.
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ddSave(), (selected == null) ? "" : selected);
            // Groups the property writes from updateUI with any changes made by onDropDownSelected
            // handlers into one batch.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                updateUI();
                onDropDownSelected?.Invoke(selected);
            }
            if (_device.isDevice)
                onDeviceUpdate?.Invoke(selected);
        }

        //
        // Establish Events
        //

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishEvents ");
        }

        //
        // Build User Interface
        //

        public override string createUI(int indent)
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] createUi");
            // Builds one selector-button line whose label, value, visibility and enabled state
            // refer to the property keys created in establishProperties.
            return
                CPLLCSDKUIX.uiBeginOfLine("selectorbutton", indent)
                + CPLLCSDKUIX.uiId((string.Format("dd{0:000}", _id)))
                + CPLLCSDKUIX.uiLabel(ddLabel())
                + CPLLCSDKUIX.uiValue(ddValue())
                + CPLLCSDKUIX.uiVisible(ddVisible())
                + CPLLCSDKUIX.uiEnabled(ddEnable())
                + CPLLCSDKUIX.uiEndofLine(true);
        }

        //
        // InitializeUI
        //

        public override void initializeUI()
        {
            // Sets the label to the drop-down type and shows the current value; visibility and the
            // enabled state are left to updateUI.
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] initializeUI " + _dropdownType + ":" + _dropdownValue);
            ((SOLNOTECProperty<string>)_owner.Properties[ddLabel()]).Value = _dropdownType;
            ((SOLNOTECProperty<string>)_owner.Properties[ddValue()]).Value = _dropdownValue;
        }

        //
        // Device Updates
        //

        public override void updateDeviceValues(string selector)
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] updateDeviceValues " + selector);
            // Only records the value. Nothing is saved, and the properties keep their old value
            // until updateUI or initializeUI runs.
            _dropdownValue = selector;
        }

        /// <summary>
        /// Writes the value, the visibility and the enabled flag.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            // Visibility needs both the argument and a non-empty choice list, so updateUI(true)
            // still hides a selector with no choices.
            onConsole?.Invoke($"{UIX}[{_dropdownType}] updateUI {visible}:{enabled}:{_dropdownValue}");
            ((SOLNOTECProperty<string>)_owner.Properties[ddValue()]).Value = _dropdownValue;
            ((SOLNOTECProperty<bool>)_owner.Properties[ddVisible()]).Value = visible && _dropdownDisplay;
            ((SOLNOTECProperty<bool>)_owner.Properties[ddEnable()]).Value = enabled;
        }
    }
}
