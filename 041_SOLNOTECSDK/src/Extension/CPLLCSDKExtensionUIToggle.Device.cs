using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What a device's main toggle calls (036's fireplace adapter): the device-taking form, named by the device's
    /// cover type, the state set from the device without a press, the relay's label and feedback, and a UI reset
    /// (neither of the last raises onStateChanged, which the adapter answers with a command to the device).
    /// </summary>
    public partial class CPLLCSDKExtensionUIToggle
    {
        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false)
            : this(owner, device.coverType, on, off, id, isList) { }

        public string getLabel() { return _relay.getLabel(); }

        public string getFB() { return _relay.getFB(); }

        /// <summary>
        /// Sets and saves the state (from the device) without triggering the relay; turning off ends any countdown.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] setValue {state}");
            _relay?.setValue(state);
            Value = state;
            if (!state) _autoOff?.cancelTimer();
            resetUi();
        }

        /// <summary>
        /// Shows the state again on the tile (a device's main toggle), as its state changes show it, without a press.
        /// </summary>
        public void resetUi()
        {
            if (_isList) return;
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = _relay.getIcon();
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = _relay.getFB();
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _relay.getFB();
            }
        }
    }
}
