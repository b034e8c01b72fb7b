/*
 * Exposes one named on/off switch on an owner object by deriving property, action and event keys
 * from the switch type, registering them in the owner's Properties, Actions and Events
 * dictionaries, and keeping the state in step with a callback. Every action handler passes the
 * requested state to _func and stores what it returns in _currentState, which updateUI later turns
 * into an icon. switchEventOn and switchEventOff fire the matching event only on a change of
 * state. The establish methods must run before initializeUI, updateUI and the event triggers,
 * since those index the registered entries directly. When needsSwitch is false, every establish
 * method and both UI methods return early.
 */
using System;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionSwitch
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private ICPLLCOwner _owner { get; set; }

        private string _switchType { get; set; }
        private handleSwitch _func { get; set; }
        /// <summary>
        /// When false, the establish and UI methods do nothing, so none of the keys below are
        /// registered.
        /// </summary>
        private bool _needsSwitch { get; set; }

        public string prIconToggle { get; set; }
        public string prLabelToggle { get; set; }
        public string prVisibleToggle { get; set; }

        public string acOn { get; set; }
        public string acOff { get; set; }
        public string acToggle { get; set; }

        public string acUiToggle { get; set; }

        public string evOn { get; set; }
        public string evOff { get; set; }

        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner,
            string switchType,
            bool needsSwitch,
            bool currentState, //set to current state when initializing driver
            handleSwitch func)
        {
            _owner = owner;
            _switchType = switchType;
            _func = func;
            _needsSwitch = needsSwitch;

            _currentState = currentState;

            // For switchType "Power" these give "swIPowerTog", "swLPowerTog" and "swVPowerTog",
            // and the actions below give "swacPowerOn" and so on; the UI toggle and event keys use
            // the lowercased type instead, e.g. "swpowertog" and "swevpowerison".
            prIconToggle = "swI" + _switchType + "Tog";
            prLabelToggle = "swL" + _switchType + "Tog";
            prVisibleToggle = "swV" + _switchType + "Tog";

            acOn = "swac" + _switchType + "On";
            acOff = "swac" + _switchType + "Off";
            acToggle = "swac" + _switchType + "Tog";
            acUiToggle = "sw" + _switchType.ToLower() + "tog";

            evOn = "swev" + _switchType.ToLower() + "ison";
            evOff = "swev" + _switchType.ToLower() + "isoff";
        }

        public void establishSwitchProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch establishSwitchProperties");

            if (!_needsSwitch) return;

            // add device properties
            //
            _owner.Properties[prIconToggle] = new SOLNOTECProperty<string>(_owner.Entity, prIconToggle);
            _owner.Properties[prLabelToggle] = new SOLNOTECProperty<string>(_owner.Entity, prLabelToggle);
            _owner.Properties[prVisibleToggle] = new SOLNOTECProperty<bool>(_owner.Entity, prVisibleToggle);
        }

        /// <summary>
        /// Last state returned by _func; the toggle actions invert it, so it must match the real
        /// state at construction for the first toggle to go the right way.
        /// </summary>
        private bool _currentState { get; set; }

        public void establishSwitchActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch establishSwitchActions");

            if (!_needsSwitch) return;

            // add device actions
            //
            if (_owner.Actions.ContainsKey(acOn)==false)
            {
                // Only acOn is checked, because the three device actions are always added
                // together; a second call therefore adds no handlers twice. The callback's return
                // value, not the requested state, becomes the new state.
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acOn, _switchType + " On").onExecuted += (a, v) => {
                    _currentState = _func(true);
                };
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acOff, _switchType + " Off").onExecuted += (a, v) =>
                {
                    _currentState = _func(false);
                };
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acToggle, _switchType + " Toggle").onExecuted += (a, v) =>
                {
                    // Toggle flips the stored state rather than reading the state back from the
                    // device.
                    _currentState = _func(!_currentState);
                };
            }

            // add local actions - these are device actions but presented as UI actions.
            //
            if (_owner.Actions.ContainsKey(acUiToggle) == false)
            {

                SOLNOTECAction.UI(_owner.Entity, _owner.Actions, acUiToggle).onExecuted += (a, v) =>
                {
                    _currentState = _func(!_currentState);
                };
            }

        }

        /*
         * add events
         */
        public void establishSwitchEvents()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionSwitch establishSwitchEvents {0}:{1}", _needsSwitch, _owner.Events.ContainsKey(evOff)));

            if (!_needsSwitch) return; // no switch requested
            // evOn and evOff are always added together, so checking evOff alone detects an earlier
            // call.
            if (_owner.Events.ContainsKey(evOff)) return; // skip duplicate establish call

            _owner.Events[evOff] = new SOLNOTECEvent(_owner.Entity, evOff, _switchType + " is Off", true);
            _owner.Events[evOn] = new SOLNOTECEvent(_owner.Entity, evOn, _switchType + " is On", true);
        }

        /// <summary>
        /// 0 until the first trigger, then 1 after on and 2 after off; because it starts at 0, the
        /// first call of either method always fires its event.
        /// </summary>
        private int _lastState { get; set; }

        public void switchEventOn()
        {
            if (_lastState != 1)
            {
                _owner.Events[evOn].Trigger(); //turn on events
            }
            _lastState = 1;
        }

        public void switchEventOff()
        {
            if (_lastState != 2)
            {
                _owner.Events[evOff].Trigger(); //turn off events
            }
            _lastState = 2;
        }

        /*
         * @brief Initialize controls with default switchLabel from config
         */
        public void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch initializeUI " + _switchType);
            if (!_needsSwitch) return;

            (_owner.Properties[prVisibleToggle] as SOLNOTECProperty<bool>).Value = _needsSwitch;
            (_owner.Properties[prLabelToggle] as SOLNOTECProperty<string>).Value = _switchType??"";
        }


        /*
         * @brief update UI properties
         */
        public void updateUI()
        {
            // Maps the stored state to a checkbox icon name; the label and visibility set in
            // initializeUI are left as they are.
            onConsole?.Invoke(string.Format(@"CPLLCSDKExtensionSwitch updateUI {0}", _currentState));
            if (!_needsSwitch) return;
            (_owner.Properties[prIconToggle] as SOLNOTECProperty<string>).Value = _currentState ? "icCheckboxOn" : "icCheckboxOff";
        }
    }

}
