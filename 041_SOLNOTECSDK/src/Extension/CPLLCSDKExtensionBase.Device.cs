using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
    /// <summary>
    /// More steps of building an extension in the form 035's extension calls them (beside beginExtension and
    /// endExtension with the device): each takes the device that describes the extension and runs the step on it.
    /// </summary>
    public partial class CPLLCSDKExtensionBase {
        public void standardPromptsExtension(SOLNOTECBaseDevice device) {
            Device = device;
            standardPromptsExtension();

            // 035's copy of the base keeps the saved enabled state, state and PIN of every extension it builds as
            // hidden items; its saved PIN starts empty, so the starting PIN is taken until a PIN is saved.
            nd.addSaveEnabled();
            nd.addSaveState();
            nd.addData("savedPincode", "");
        }

        public void beginProperties(SOLNOTECBaseDevice device, string item = "") {
            beginProperties(item);
        }

        public void beginActions(SOLNOTECBaseDevice device, string item = "") {
            beginActions(item);

            // These calls go through Base, which must be set before this runs.
            Base.establishActionsEnableDisable();
            Base.establishActionsPinCode();
        }

        public void beginEvents(SOLNOTECBaseDevice device, string item = "") {
            beginEvents(item);
        }
    }
}
