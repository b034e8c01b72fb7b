/*
 * Backs one on/off toggle control on the owner's UI and keeps its state in three places: Value, a
 * saved configuration entry and the owner's properties. The constructor derives every property,
 * action and storage key from the numeric id. establishProperties must run before initializeUI,
 * updateUI or any state change, because those look up the owner's Properties by these keys and
 * cast them. UI actions and setValue both go through handleStateChanged, which updates the value,
 * the displayed properties and the saved entry in one batch.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggleSwitch : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIToggleSwitch";

        public bool Value { get; set; }
        /// <summary>
        /// Raised with the new state only for changes that arrive through actions. setValue
        /// suppresses it.
        /// </summary>
        public Action<bool> onStateChanged;

        public int totalIDs { get; set; } = 1;
        private string _switchType { get; set; }
        private string _switchOn { get; set; }
        private string _switchOff { get; set; }

        public string prSwitchID { get; set; }
        public string prSwitchValue { get; set; }
        public string prSwitchVisible { get; set; }
        public string prSwitchLabel { get; set; }
        public string prSwitchSecondary { get; set; }
        public string prSwitchEnable { get; set; }

        public string ioSwitchSave { get; set; }

        public string acSwitchGetOn { get; set; }
        public string acSwitchGetOff { get; set; }
        public string acSwitchToggle { get; set; }

        public CPLLCSDKExtensionUIToggleSwitch(
                ICPLLCOwner owner,
                string switchType,
                string switchOn,
                string switchOff,
                int id)
        {
            _owner = owner;
            _switchType = switchType;
            _switchOn = switchOn;
            _switchOff = switchOff;
            _id = id;

            Value = false;

            // Every key embeds the id padded to three digits: id 7 gives tw007, tw007L for the
            // label, tw007N for the value and so on. Two toggles on one owner therefore need
            // distinct ids, or their keys collide.
            prSwitchID = string.Format("tw{0:000}", _id);
            prSwitchLabel = string.Format("tw{0:000}L", _id);
            prSwitchValue = string.Format("tw{0:000}N", _id);
            prSwitchSecondary = string.Format("tw{0:000}S", _id);
            prSwitchVisible = string.Format("tw{0:000}V", _id);
            prSwitchEnable = string.Format("tw{0:000}E", _id);

            // The storage key puts the number first, as in 007twSave, unlike the tw-prefixed
            // property keys.
            ioSwitchSave = string.Format("{0:000}twSave", _id);

            acSwitchGetOn = string.Format("tw{0:000}On", _id);
            acSwitchGetOff = string.Format("tw{0:000}Off", _id);
            // The toggle action key differs from the value property key tw007N only by its setTw
            // prefix.
            acSwitchToggle = string.Format("setTw{0:000}N", _id);
        }
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType + "] Dispose");
        }
        public override void establishAttributes()
        {
            // Registers the saved entry with a default of false, so a switch that was never
            // configured reads as off.
            _owner.nd.addData(ioSwitchSave, false);
        }
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType + "] retrieveAttributes");

            // Restores the saved state into Value only. The properties are pushed from Value
            // later, by initializeUI.
            Value = _owner.nd.getBool(ioSwitchSave);
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType + "] establishProperties");
            _owner.Properties[prSwitchLabel] =
                new SOLNOTECProperty<string>(_owner.Entity, prSwitchLabel);
            _owner.Properties[prSwitchValue] =
                new SOLNOTECProperty<bool>(_owner.Entity, prSwitchValue);
            _owner.Properties[prSwitchSecondary] =
                new SOLNOTECProperty<string>(_owner.Entity, prSwitchSecondary);
            _owner.Properties[prSwitchEnable] =
                new SOLNOTECProperty<bool>(_owner.Entity, prSwitchEnable);
            _owner.Properties[prSwitchVisible] =
                new SOLNOTECProperty<bool>(_owner.Entity, prSwitchVisible);
        }

        public override void establishActions(bool useSQ = false)
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType + "] establishActions");
            // Removes earlier actions under these keys before adding them again.
            SOLNOTECAction.Remove(_owner, acSwitchGetOn);
            SOLNOTECAction.Remove(_owner, acSwitchGetOff);

            // The On and Off actions are registered only when useSQ is true. Each is labelled with
            // the switch type plus its on or off text, so type X with on text Y gives "X Y".
            if (useSQ)
            {
                SOLNOTECAction.SQ(_owner, acSwitchGetOn, _switchType
                        + " " + _switchOn).onExecuted
                         += (string a, IDictionary<string, DriverEntityValue> v) =>
                         {
                             onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType
                                     + "] establishActions " + _switchOn);
                             handleStateChanged(true);
                         };

                SOLNOTECAction.SQ(_owner, acSwitchGetOff, _switchType
                    + " " + _switchOff).onExecuted
                      += (string a, IDictionary<string, DriverEntityValue> v) =>
                      {
                          onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType
                                  + "] establishActions " + _switchOff);
                          handleStateChanged(false);
                      };
            }

            // The toggle action is registered whatever useSQ is.
            SOLNOTECAction.Remove(_owner, acSwitchToggle);

            SOLNOTECAction.set<bool>(_owner, acSwitchToggle).onExecuted
                 += (string a, IDictionary<string, DriverEntityValue> v) =>
                 {
                     // Reads the boolean under "value" in the action's arguments. A missing key
                     // throws from the dictionary indexer.
                     bool state = v["value"].GetValue<bool>();
                     onConsole?.Invoke(string.Format("{0}[{1}] establishActions toggle {2}",
                             UIX, _switchType, state));
                     handleStateChanged(state);
                 };
        }

        /// <summary>
        /// Changes nothing when the owner is unlicensed or disabled, including the stored value and
        /// the callback. setValue (a state from the device) passes triggerEvent false and raises no onStateChanged.
        /// </summary>
        private void handleStateChanged(bool state, bool triggerEvent = true)
        {
            if (!_owner.isLicensed || !_owner.isEnabled)
                return;

            Value = state;

            // Batches the property writes so the value and the secondary label change together.
            // The secondary label shows the on or off text that matches Value.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<bool>)_owner.Properties[prSwitchValue]).Value = Value;
                ((SOLNOTECProperty<string>)_owner.Properties[prSwitchSecondary])
                        .Value = Value ? _switchOn : _switchOff;

                // Saves the state as the text True or False, so later reads of the saved entry
                // return it.
                CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioSwitchSave,
                        string.Format("{0}", Value));

                // The callback fires after Value and the saved entry have already been updated.
                if (triggerEvent) onStateChanged?.Invoke(Value);
            }
        }

        /// <summary>
        /// Lets the device report its state without echoing it back through onStateChanged.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] setValue {2}", UIX, _switchType, state));

            handleStateChanged(state, false);
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType + "] establishEvents");
        }

        /// <summary>
        /// Emits one toggle line indented three more than the given indent, bound to the label,
        /// secondary, value, visible and enabled keys. The id uses the bare tw007 form, which has
        /// no property of its own.
        /// </summary>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch[" + _switchType + "] createUi");
            return CPLLCSDKUIX.uiBeginOfLine("toggle", indent + 3)
                    + CPLLCSDKUIX.uiId(prSwitchID)
                    + CPLLCSDKUIX.uiLabel(prSwitchLabel)
                    + CPLLCSDKUIX.uiSecondaryLabel(prSwitchSecondary)
                    + CPLLCSDKUIX.uiValue(prSwitchValue)
                    + CPLLCSDKUIX.uiVisible(prSwitchVisible)
                    + CPLLCSDKUIX.uiEnabled(prSwitchEnable)
                    + CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// The parameter is the label text shown for the toggle. The method also re-syncs the
        /// secondary text and value from the current Value, for example after retrieveAttributes.
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            onConsole?.Invoke("CPLLCSDKXUIToggleSwitch["
                    + _switchType + "] initializeUI " + sliderLabel);
            ((SOLNOTECProperty<string>)_owner.Properties[prSwitchLabel]).Value = sliderLabel;
            ((SOLNOTECProperty<string>)_owner.Properties[prSwitchSecondary])
                    .Value = Value ? _switchOn : _switchOff;
            ((SOLNOTECProperty<bool>)_owner.Properties[prSwitchValue]).Value = Value;
        }

        /// <summary>
        /// Changes only visibility and enablement; the value and labels are left as they are.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0} updateUI {1}:{2}", UIX, visible, enabled));

            ((SOLNOTECProperty<bool>)_owner.Properties[prSwitchEnable]).Value = enabled;
            ((SOLNOTECProperty<bool>)_owner.Properties[prSwitchVisible]).Value = visible;
        }
    }
}
