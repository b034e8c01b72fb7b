using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What a device adapter calls on a relay (036's fireplace adapter): the device-taking form, named by the
    /// device's cover type, and the state set from the device (saved, without refreshing the UI or triggering).
    /// </summary>
    public partial class CPLLCSDKExtensionUIRelay
    {
        public CPLLCSDKExtensionUIRelay(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false, bool alwaysTrigger = false)
            : this(owner, device.coverType, on, off, id, isList, alwaysTrigger) { }

        public void setValue(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] setValue {state}");
            updateState(state);
        }
    }
}
