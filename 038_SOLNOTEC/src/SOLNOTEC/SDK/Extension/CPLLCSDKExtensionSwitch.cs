using Crestron.DeviceDrivers.EntityModel.Data;
using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// manages a switch and provides common extension code.
    /// </summary>
    public class CPLLCSDKExtensionSwitch
    {
        /// <summary>
        /// delegate to send out a console 
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// delegate to throw an exception
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// private driver shortcut
        /// </summary>
        private ICPLLCOwner _owner { get; set; }

        /// <summary>
        /// private variable for passing information
        /// </summary>
        private string _switchType { get; set; }

        /// <summary>
        /// private variable for passing information
        /// </summary>
        private handleSwitch _func { get; set; }

        /// <summary>
        /// private variable for passing information
        /// </summary>
        private bool _needsSwitch { get; set; }

        /// <summary>
        /// switch UI icon for togging
        /// </summary>
        public string prIconToggle { get; set; }

        /// <summary>
        /// switch UI label for toggling
        /// </summary>
        public string prLabelToggle { get; set; }

        /// <summary>
        /// switch UI visibile for toggling
        /// </summary>
        public string prVisibleToggle { get; set; }

        /// <summary>
        /// to turn on the switch from a script
        /// </summary>
        public string acOn { get; set; }

        /// <summary>
        /// to turn off the switch from a script
        /// </summary>
        public string acOff { get; set; }

        /// <summary>
        /// to toggle the script
        /// </summary>
        public string acToggle { get; set; }

        /// <summary>
        /// to toggle via the UI
        /// </summary>
        public string acUiToggle { get; set; }

        /// <summary>
        /// event to turn on the switch
        /// </summary>
        public string evOn { get; set; }

        /// <summary>
        /// event to turn off the switch
        /// </summary>
        public string evOff { get; set; }

        /// <summary>
        /// standard contructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="switchType"></param>
        /// <param name="needsSwitch"></param>
        /// <param name="currentState"></param>
        /// <param name="func"></param>
        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, bool needsSwitch, bool currentState, handleSwitch func)
        {
            _owner = owner;
            _switchType = switchType;
            _func = func;
            _needsSwitch = needsSwitch;
            _currentState = currentState;

            // All names are derived from switchType; two switches with the same type on one owner
            // share every property, action and event.
            prIconToggle = "swI" + _switchType + "Tog";
            prLabelToggle = "swL" + _switchType + "Tog";
            prVisibleToggle = "swV" + _switchType + "Tog";
            acOn = "swac" + _switchType + "On";
            acOff = "swac" + _switchType + "Off";
            acToggle = "swac" + _switchType + "Tog";
            // UI action and event names are lowercased while the script names keep the original
            // case; a null switchType throws here.
            acUiToggle = "sw" + _switchType.ToLower() + "tog";
            evOn = "swev" + _switchType.ToLower() + "ison";
            evOff = "swev" + _switchType.ToLower() + "isoff";
        }

        /// <summary>
        /// creates the UI properties
        /// </summary>
        public void establishSwitchProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch establishSwitchProperties");
            // Without needsSwitch nothing is registered, and initializeUI then writes nothing.
            if (!_needsSwitch) return;
            _owner.Properties[prIconToggle] = new SOLNOTECProperty<string>(_owner.Entity, prIconToggle);
            _owner.Properties[prLabelToggle] = new SOLNOTECProperty<string>(_owner.Entity, prLabelToggle);
            _owner.Properties[prVisibleToggle] = new SOLNOTECProperty<bool>(_owner.Entity, prVisibleToggle);
        }

        /// <summary>
        /// private variable to track state of switch
        /// </summary>
        private bool _currentState { get; set; }

        /// <summary>
        /// creates the actions
        /// </summary>
        public void establishSwitchActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch establishSwitchActions");
            if (!_needsSwitch) return;
            // The check on acOn alone guards all three script actions, so they are added once
            // together and a second call adds no extra handlers.
            if (!_owner.Actions.ContainsKey(acOn))
            {
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acOn, _switchType + " On").onExecuted += (a, v) =>
                {
                    // The state becomes whatever the handler returns, not the requested value, so
                    // a failed switch keeps its actual state.
                    _currentState = _func(true);
                };
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acOff, _switchType + " Off").onExecuted += (a, v) =>
                {
                    _currentState = _func(false);
                };
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acToggle, _switchType + " Toggle").onExecuted += (a, v) =>
                {
                    _currentState = _func(!_currentState);
                };
            }
            if (!_owner.Actions.ContainsKey(acUiToggle))
            {
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions, acUiToggle).onExecuted += (a, v) =>
                {
                    _currentState = _func(!_currentState);
                };
            }
        }

        /// <summary>
        /// creates the events
        /// </summary>
        public void establishSwitchEvents()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionSwitch establishSwitchEvents {0}:{1}", _needsSwitch, _owner.Events.ContainsKey(evOff)));
            // Events are created once; their presence is tested through evOff only.
            if (!_needsSwitch || _owner.Events.ContainsKey(evOff)) return;
            if (_owner.Events.ContainsKey(evOff)) return;
            _owner.Events[evOff] = new SOLNOTECEvent(_owner.Entity, evOff, _switchType + " is Off", true);
            _owner.Events[evOn] = new SOLNOTECEvent(_owner.Entity, evOn, _switchType + " is On", true);
        }

        /// <summary>
        /// private for switch event handling
        /// </summary>
        private int _lastState { get; set; } = 0;

        /// <summary>
        /// Handle switch event on
        /// </summary>
        public void switchEventOn()
        {
            // Edge detection: the event fires only on a change of state. 0 means unknown, so the
            // first call always fires.
            if (_lastState != 1) _owner.Events[evOn].Trigger();
            _lastState = 1;
        }

        /// <summary>
        /// Handle switch event off
        /// </summary>
        public void switchEventOff()
        {
            if (_lastState != 2) _owner.Events[evOff].Trigger();
            _lastState = 2;
        }

        /// <summary>
        /// uiHandShake
        /// </summary>
        public void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch initializeUI " + _switchType);
            if (!_needsSwitch) return;
            ((SOLNOTECProperty<bool>)_owner.Properties[prVisibleToggle]).Value = _needsSwitch;
            ((SOLNOTECProperty<string>)_owner.Properties[prLabelToggle]).Value = _switchType ?? "";
        }

        /// <summary>
        /// uiChange
        /// </summary>
        public void updateUI()
        {
            onConsole?.Invoke(string.Format("CPLLCSDKExtensionSwitch updateUI {0}", _currentState));
            if (!_needsSwitch) return;
            ((SOLNOTECProperty<string>)_owner.Properties[prIconToggle]).Value = _currentState ? "icCheckboxOn" : "icCheckboxOff";
        }
    }
}
