/*
 * Wraps one drop-down list on a parent device. establishProperties publishes the list of choices
 * and the value, visible, text and enable properties. Two actions are registered: one that selects
 * a value and one that returns a value. A selection is stored and saved to configuration, the UI
 * is refreshed in a batch, and callbacks are raised, but only while the parent is licensed and
 * enabled. createUI writes the JSON line for the list. All keys are derived from the numeric id
 * with two digits.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        public Action<string> onDropDownSelected = null;
        public Action<string> onDeviceUpdate = null;

        /// <summary>
        /// The drop-down type is used as the label text, as the action command and as the key read
        /// from incoming driver values.
        /// </summary>
        string _dropdownType = string.Empty;
        string _value = string.Empty;
        /// <summary>
        /// True only when the choices list passed to establishProperties was non-empty; updateUI
        /// keeps the list hidden otherwise.
        /// </summary>
        bool _UIActive = false;
        int _totalIDs = 1;

        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, string dropdownType , int id)
        {
            parent(owner);
            parent(device);
            this.dropdownType(dropdownType);

            parent(id);
        }

        string dropdownType()
        {
            return _dropdownType;
        }

        void dropdownType(string b)
        {
            _dropdownType = b;
        }

        /// <summary>
        /// Raw backing value; writing it skips the licence check, saving and callbacks that the
        /// public Value setter goes through.
        /// </summary>
        string _Value
        {
            get { return _value; }
            set { _value = value; }
        }

        Boolean _isUIActive()
        {
            return _UIActive;
        }

        void isUIActive(Boolean b)
        {
            _UIActive = b;
        }

        public String Value 
        {
            get { return _Value; }
            // Assigning goes through onValueChanged, so on an unlicensed or disabled parent the
            // assignment is dropped.
            set { onValueChanged(value); }
        }

        public int totalIDs
        {
            get { return _totalIDs; }
            set { _totalIDs = value; }
        }  

        /// <summary>
        /// Configuration key of the saved selection, for example "dropdown07Value" for id 7.
        /// </summary>
        string dropdownValue()
        {
            return string.Format("dropdown{0:00}Value", id());
        }

        #region Core

        /// <summary>
        /// Adds the data entry that holds the saved selection, with "off" as the default.
        /// </summary>
        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down attributes created (value: " + value + ")");
            parent().nd.addData(dropdownValue(), value);
        }

        public override void retrieveAttributes(string value)
        {
            onConsole?.Invoke(string.Format("[{0}] {1} dropDown .. drop down attributes retrieved (value: {2}, useSaveState: {3})", "retrieveAttributes", dropdownType(), value, owner().useSaveState));

            // With useSaveState the saved selection is used and the argument is ignored; otherwise
            // the argument is used. Either way the UI is pushed as visible and enabled.
            _Value = owner().useSaveState ? parent().nd.getString(dropdownValue()) : value;
            updateUI(true, true);
        }

        string prDropdownValues()
        {
            return string.Format("pr{0:00}DrpDwnVlvs", id());
        }

        string prValue()
        {
            return string.Format("pr{0:00}Value", id());
        }

        string prVisible()
        {
            return string.Format("pr{0:00}Visible", id());
        }

        string prText()
        {
            return string.Format("pr{0:00}Text", id());
        }

        string prEnable()
        {
            return string.Format("pr{0:00}Enable", id());
        }

        public void establishProperties(List<string> values)
        {
            try
            {
                onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down properties created");

                // Each choice becomes an available value whose key and label are the same string.
                parent().Properties[prDropdownValues()] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(parent(), prDropdownValues(), null);

                List<DriverEntityAvailableValue> items = new List<DriverEntityAvailableValue>();
                foreach (string item in values)
                {
                    items.Add(CPLLCIO.CreateAvailableValue(item, item));
                }

                ((SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)parent().Properties[prDropdownValues()]).Value = items;

                isUIActive(items.Count > 0);

                // The value property is created with the choices key, which ties it to the
                // published list.
                parent().Properties[prValue()]    = new SOLNOTECProperty<string>(parent(), prValue(), null, prDropdownValues());
                parent().Properties[prVisible()]  = new SOLNOTECProperty<bool>(parent(), prVisible(), null);
                parent().Properties[prText()]     = new SOLNOTECProperty<string>(parent(), prText(), null);
                parent().Properties[prEnable()]   = new SOLNOTECProperty<bool>(parent(), prEnable(), null);
            }
            catch (Exception e)
            {
                // A failure part way leaves the properties created so far in place and is reported
                // through onException.
                onException?.Invoke("[" + baseName() + "] " + dropdownType() + " .. exception", e);
            }
        }

        string caCall()
        {
            return string.Format("ca{0:00}Action", id());
        }

        string caReturn()
        {
            return string.Format("ca{0:00}Return", id());
        }

        public override void establishActions(bool useSet = false)
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down actions created");
            onConsole?.Invoke(caCall() + " & " + caReturn());
            SOLNOTECAction.Remove(parent(), caCall());

            // For example, type "Mode" gives command "setMode" with useSet and "Mode" without it.
            // The action reads its string argument under the type name and offers the published
            // choices.
            string commandStr = (useSet ? "set" : string.Empty) + dropdownType();
            SOLNOTECAction.get<string>(parent(), caCall(), commandStr, dropdownType(), null, null, prDropdownValues()).onExecuted += command;

            SOLNOTECAction.Remove(parent(), caReturn());
            SOLNOTECAction.set<string>(parent(), caReturn()).onExecuted += returnCommand;
        }

        void onValueChanged(string value)
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down value changed (value: " + value + ")");

            // Nothing is stored or saved on an unlicensed or disabled parent.
            if (!parent().isLicensed || !parent().isEnabled)
                return;
            _Value = value;
            // A null value is saved as an empty string, but the null itself is kept in memory and
            // passed to callbacks.
            CPLLCIO.SaveValue(parent().Base.ConfigurationController, this.dropdownValue(), value ?? string.Empty);

            // The property writes and the selection callback are grouped into one batched update.
            // The device callback runs after the batch closes, and only when the owner is a
            // device.
            using (parent().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                updateUI(true, true);
                onDropDownSelected?.Invoke(value);
            }

            if (owner().isDevice)
                onDeviceUpdate?.Invoke(value);
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. not used by drop down feature");
        }
        #endregion

        #region Client UI (User Interface)
        public override string createUI(int indent)
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down UI created");
            return CPLLCSDKUIX.uiBeginOfLine("dropdown", indent) + CPLLCSDKUIX.uiId(caCall()) + CPLLCSDKUIX.uiLabel(prText()) + CPLLCSDKUIX.uiValue(prValue()) + CPLLCSDKUIX.uiVisible(prVisible()) + CPLLCSDKUIX.uiEnabled(prEnable()) + CPLLCSDKUIX.uiEndofLine(true);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down initialized (value: " + dropdownType() + ", value:" + _Value + ")");

            ((SOLNOTECProperty<string>)parent().Properties[prText()]).Value = dropdownType();
            ((SOLNOTECProperty<string>)parent().Properties[prValue()]).Value = _Value;
        }

        /// <summary>
        /// Stores the selector without saving it, without pushing it to the UI and without raising
        /// callbacks.
        /// </summary>
        public override void updateDeviceValues(string selector)
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. drop down update (selector: " + selector + ")");
            _Value = selector;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            // The list is shown only when visibility is requested and the list has at least one
            // choice.
            onConsole?.Invoke(string.Format("[{0}] {1} dropDown .. drop down updated (visible: {2}, enabled: {3}, dropDownSelected: {4})", "updateUI", dropdownType(), visible, enabled, _Value));
            ((SOLNOTECProperty<string>)parent().Properties[prValue()]).Value = _Value;
            ((SOLNOTECProperty<bool>)parent().Properties[prVisible()]).Value = visible && _isUIActive();
            ((SOLNOTECProperty<bool>)parent().Properties[prEnable()]).Value = enabled;
        }

        void command(string action, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> driverValue)
        {
            try
            {
                onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. command called");

                // The selected value is read under the drop-down type, the argument name that
                // establishActions registered.
                onValueChanged(driverValue[dropdownType()].GetValue<string>());
            }
            catch (Exception e)
            {

                onException.Invoke("[" + baseName() + "] " + dropdownType() + " .. command exception", e);
            }
        }

        void returnCommand(string action, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> driverValue)
        {
            onConsole?.Invoke("[" + baseName() + "] " + dropdownType() + " .. return called with invalid command");

            // The return action's value is read under its own action key and then goes through the
            // same path as a selection.
            onValueChanged(driverValue[caReturn()].GetValue<string>());
        }

        #endregion
    }
}
