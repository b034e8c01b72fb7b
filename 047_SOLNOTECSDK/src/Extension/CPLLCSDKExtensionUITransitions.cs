/*
 * Adds open and close transition-time prompts for devices that implement ICPLLCTransition and have
 * promptTransition set, and copies the entered values back into the device. Every other lifecycle
 * call only logs, except initializeUI, which also sets Updated. The block uses no IDs, since
 * totalIDs is 0, and the tri-state control hands the following block the same id.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.Utility;
using o = SOLNOTEC.Utility.SOLNOTECStrings;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITransitions : CPLLCSDKExtensionUIBase
    {
        public const int                totalIDs = 0;

        public CPLLCSDKExtensionUITransitions(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, bool isList = false) : base()
        {
            this.owner                              = owner;
            this.device                             = device;
            coverType                               = device.coverType;
            this.id                                 = id;
            this.isList                             = isList;
        }
        
        public override void Dispose()
        {
            onConsole?.Invoke(o.kLog_busy_transitions + name + o.kErrorDevDisposed);
        }
        
        public override void establishProperties()
        {
            onConsole?.Invoke(o.kLog_busy_transitions + name + o.kLog_busyEstablishProperties);
        }

        /// <summary>
        /// Both keys are built from subTitle, so establishAttributes and retrieveAttributes address
        /// the same entries as long as subTitle does not change between them.
        /// </summary>
        private string uiOpen => string.Format(SOLNOTECStringsUI.kUiDigitalOpen, subTitle);
        private string uiClose => string.Format(SOLNOTECStringsUI.kUiDigitalClose, subTitle);

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_transition, o.kLogTransitions, name, device.promptTransition));
            var t = device as ICPLLCTransition;
            if (t == null || !device.promptTransition) return;
            
            // The device's current times, cast to int, become the prompt defaults. When the device
            // lacks the interface or prompting is off, nothing is added.
            owner.nd.addNumber(uiClose, o.kArribute_Close_Transition_time, o.kArribute_Close_Transition_info, (int)t.transitionClose);
            owner.nd.addNumber(uiOpen, o.kArribute_Open_Transition_time, o.kArribute_Open_Transition_info, (int)t.transitionOpen);
        }
        
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_digitalEnd, o.kLogTransitions, name, device.promptTransition));

            var t = device as ICPLLCTransition;
            if (t == null || !device.promptTransition) return;
            
            // Overwrites both device times with whatever the prompts now hold, under the same
            // guard as establishAttributes.
            t.transitionOpen            = owner.nd.getLong(uiOpen);
            t.transitionClose           = owner.nd.getLong(uiClose);
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_digitalAction, o.kLogTransitions, name, hasUi));
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(o.kLogTransitions + name + o.kLog_busy_establishEvents);
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_createEmpty, o.kLogTransitions, name, indent));
            // Contributes no markup.
            return string.Empty;
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(o.kLog_busy_transitions + name + o.kLog_busyInitialize);
            Updated         = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {            
            onConsole?.Invoke(o.kLog_busy_transitions + name + o.kLog_busyUpdateUI);
            if (!Updated)
            {
                initializeUI();
            }
        }
    }
}
