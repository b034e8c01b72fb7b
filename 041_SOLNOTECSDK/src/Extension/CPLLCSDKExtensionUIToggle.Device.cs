using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What a device's main toggle calls (036's fireplace adapter): the device-taking form, named by the device's
    /// cover type, the state set from the device without a press, the relay's label and feedback, and a UI reset.
    /// </summary>
    public partial class CPLLCSDKExtensionUIToggle
    {
        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false)
            : this(owner, device.coverType, on, off, id, isList) { }

        public string getLabel() { return _relay.getLabel(); }

        public string getFB() { return _relay.getFB(); }

        /// <summary>
        /// Sets and saves the state (from the device) without triggering the relay; turning off ends any countdown. A
        /// device's main toggle (not a list's) shows it on the tile.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] setValue {state}");
            _relay?.setValue(state);
            Value = state;
            if (!state) _autoOff?.cancelTimer();
            if (_isList) return;
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = _relay.getIcon();
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = _relay.getFB();
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _relay.getFB();
            }
        }

        public void resetUi()
        {
            onStateChanged?.Invoke(_relay?.getIcon(), _relay?.getFB());
        }
    }
}
