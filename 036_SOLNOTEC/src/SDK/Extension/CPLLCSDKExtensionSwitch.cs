/*
 * Connects one on/off switch to its owner's property, action and event tables, using keys built
 * from a numeric id. Call establishProperties, establishActions and establishEvents first, because
 * initializeUI, updateUI and the switch event methods look up those tables by key. The action
 * handlers and setValue both change _currentState, and only while the owner is licensed and
 * enabled. The handlers also pass the new state to onStateChanged, and updateUI turns that state
 * into an icon name. switchEventOn and switchEventOff fire owner events only when the state
 * actually changes.
 */
using System;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionSwitch : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUISwitch";

        public const int totalIDs = 2;

        private string _switchType { get; set; }
        private Func<bool, bool> _func { get; set; }

        private string prIconToggle { get; set; }
        private string prLabelToggle { get; set; }
        private string prVisibleToggle { get; set; }
        private string acOn { get; set; }
        private string acOff { get; set; }
        private string acToggle { get; set; }
        private string acUiToggle { get; set; }
        private string evOn { get; set; }
        private string evOff { get; set; }
        public Action<bool> onStateChanged;

        /// <summary>
        /// Each key pads the id to three digits, so id 7 gives "sw007I", "swac007On" and
        /// "swev007ison". Two switches on one owner need different ids, or the second one's entries
        /// overwrite the first's.
        /// </summary>
        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, int id)
        {
            _owner = owner;
            _switchType = switchType;
            _func = (state) => { return state; };
            prIconToggle = string.Format("sw{0:000}I", id);
            prLabelToggle = string.Format("sw{0:000}L", id);
            prVisibleToggle = string.Format("sw{0:000}V", id);
            acOn = string.Format("swac{0:000}On", id);
            acOff = string.Format("swac{0:000}Off", id);
            acToggle = string.Format("swac{0:000}Tog", id);
            acUiToggle = string.Format("sw{0:000}tog", id);
            evOn = string.Format("swev{0:000}ison", id);
            evOff = string.Format("swev{0:000}isoff", id);
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch establishProperties");
            _owner.Properties[prIconToggle] = new SOLNOTECProperty<string>(_owner, prIconToggle);
            _owner.Properties[prLabelToggle] = new SOLNOTECProperty<string>(_owner, prLabelToggle);
            _owner.Properties[prVisibleToggle] = new SOLNOTECProperty<bool>(_owner, prVisibleToggle);
        }

        private bool _currentState { get; set; }
        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch establishSwitchActions");
            // Checking acOn means a second call adds no duplicate actions or stacked handlers. The
            // UI toggle has its own check. Both toggle handlers read _currentState when they run,
            // not when they are registered.
            if (!_owner.Actions.ContainsKey(acOn))
            {
                SOLNOTECAction.SQ(_owner, acOn, _switchType + " On").onExecuted += (a, v) => { handleStateChanged(true); };
                SOLNOTECAction.SQ(_owner, acOff, _switchType + " Off").onExecuted += (a, v) => { handleStateChanged(false); };
                SOLNOTECAction.SQ(_owner, acToggle, _switchType + " Toggle").onExecuted += (a, v) => { handleStateChanged(!_currentState); };
            }
            if (!_owner.Actions.ContainsKey(acUiToggle))
            {
                SOLNOTECAction.UI(_owner, acUiToggle).onExecuted += (a, v) => { handleStateChanged(!_currentState); };
            }
        }

        private void handleStateChanged(bool state)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] handleStateChanged {2}", UIX, _switchType, state));
            // When the owner is unlicensed or disabled, the request is dropped: the state is
            // unchanged and onStateChanged is not called.
            if (!(_owner.isLicensed && _owner.isEnabled))
            {
                return;
            }
            _currentState = state;
            onStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Stores the state without calling onStateChanged, under the same licence and enable gate.
        /// A later toggle starts from this value.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] setValue {2}", UIX, _switchType, state));
            if (!(_owner.isLicensed && _owner.isEnabled))
            {
                return;
            }
            _currentState = state;
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionSwitch establishSwitchEvents {0}", _owner.Events.ContainsKey(evOff)));
            // Only evOff is checked because evOff and evOn are always added together below.
            if (_owner.Events.ContainsKey(evOff))
            {
                return;
            }
            _owner.Events[evOff] = new SOLNOTECEvent(_owner, evOff, _switchType + " is Off", true);
            _owner.Events[evOn] = new SOLNOTECEvent(_owner, evOn, _switchType + " is On", true);
        }

        /// <summary>
        /// Starts at 0, becomes 1 after switchEventOn and 2 after switchEventOff. Because of this,
        /// the calls On, On, Off trigger evOn once and then evOff once. The first call of either
        /// method always fires its event.
        /// </summary>
        private int _lastState { get; set; }
        public void switchEventOn()
        {
            if (_lastState != 1)
            {
                _owner.Events[evOn].Trigger();
            }
            _lastState = 1;
        }

        public void switchEventOff()
        {
            if (_lastState != 2)
            {
                _owner.Events[evOff].Trigger();
            }
            _lastState = 2;
        }

        /// <summary>
        /// Needs establishProperties to have stored a string property under prLabelToggle. A null
        /// switch type becomes an empty label.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch initializeUI " + _switchType);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabelToggle]).Value = _switchType != null ? _switchType : "";
        }

        /// <summary>
        /// Writes "icCheckboxOn" or "icCheckboxOff" to the icon property, based on the last state
        /// stored by a handler or by setValue.
        /// </summary>
        public void updateUI()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionSwitch updateUI {0}", _currentState));
          ((SOLNOTECProperty<string>)_owner.Properties[prIconToggle]).Value = _currentState ? "icCheckboxOn" : "icCheckboxOff";
        }
    }
}
