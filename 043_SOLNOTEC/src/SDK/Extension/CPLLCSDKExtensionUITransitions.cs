/*
 * Lets a device that supports transitions take its open and close travel times, in seconds, as
 * integer attributes, and reads them back into the device. Both attribute methods act only when
 * the device implements ICPLLCTransition and Device.promptTransition is set. They use the same
 * keys built from Name, so establishAttributes must run before retrieveAttributes while Name stays
 * the same. The remaining lifecycle methods only log, apart from setting the initialization flag,
 * and createUI adds no markup.
 */
using Crestron.SimplSharp;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITransitions : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Takes no IDs, so a parent that adds this count leaves its next child on the same ID as
        /// this one.
        /// </summary>
        public const int totalIDs = 0;

        public CPLLCSDKExtensionUITransitions(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, bool isList = false)
        {
            Owner = owner;
            Device = device;
            isProp = Device.coverType; 
            ID = id; 

            isProp = isList;
        }

        #region IGenericUI Implementation
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITransitions[" + Name + "]\t" + "Dispose");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITransitions[" + Name + "]\t" + "Establish Properties: Started");    
        }

        /// <summary>
        /// Keys are rebuilt from Name on every read, so a rename between establishAttributes and
        /// retrieveAttributes would read keys that were never added.
        /// </summary>
        private string _openKey => string.Format("solnotec.sdk.extension.{0}.transition.open", Name);
        private string _closeKey => string.Format("solnotec.sdk.extension.{0}.transition.close", Name);

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\tpromptTransition: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITransitions", Name, Device.promptTransition));

            ICPLLCTransition device = Device as ICPLLCTransition;

            if (device == null)
                return;

            if( !Device.promptTransition)
                return;

            // The device's current times become the defaults, narrowed from long to int by the
            // cast.
            Owner.nd.addNumber(_closeKey, "The seconds required for the device to fully close (0 - N)", NumberType.INT, (int)device.transitionClose);
            Owner.nd.addNumber(_openKey, "The seconds required for the device to fully open (0 - N)", NumberType.INT, (int)device.transitionOpen);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\tpromptTransition: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITransitions", Name, Device.promptTransition));

            ICPLLCTransition device = Device as ICPLLCTransition;

            if (device == null)
                return;

            if (!Device.promptTransition)
                return;

            // Values come back as long and overwrite both device times.
            device.transitionOpen   = Owner.nd.getLong(_openKey);
            device.transitionClose  = Owner.nd.getLong(_closeKey);
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\thasUI: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITransitions", Name, hasUI));
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITransitions[" + Name + "]\t" + "establishEvents: Started");
        }

        /// <summary>
        /// Contributes nothing to the generated UI markup.
        /// </summary>
        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\ttabs: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITransitions", Name, indent));

            return string.Empty;
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITransitions[" + Name + "]\t" + "initializeUI: Started");

            _initialized = true;
        }

        /// <summary>
        /// Only makes sure initializeUI has run.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITransitions[" + Name + "]\t" + "updateUI: Started");

            if (!_initialized)
            {
                initializeUI();
            }
        }
        #endregion
    }
}
