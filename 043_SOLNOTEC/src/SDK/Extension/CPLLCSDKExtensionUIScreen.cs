/*
 * Adds screen options to a device using one id. When the control has a UI and prompts for screens,
 * establishAttributes registers two boolean fields, home and room, defaulting to Control.defHome
 * and Control.defRoom. retrieveAttributes then copies their stored values into Control.hasHome and
 * Control.hasRoom. The other lifecycle overrides only log, and createUI adds no markup.
 */
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIScreen : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
        {
            // Constructor

            OWNER = owner;
            DEVICE = device;
            coverType = Control.coverType;
            this.id = id;
        }

        public override void Dispose()
        {
            // Destructor

            onConsole?.Invoke(CFG.screenTYPE + Name + CFG.cfgFAIL);

        }


        public override void establishProperties()
        {
            // Establish Properties
            onConsole?.Invoke(CFG.screenTYPE + Name + CFG.edPR);

        }

        #region PROP

        /// <summary>
        /// Keys of the home and room fields, formatted with id.
        /// </summary>
        private string prHOME()
        {
            return string.Format(CFG.prHOME, id);
        }
        private string prROOM()
        {
            return string.Format(CFG.prROOM, id);
        }
        #endregion

        public override void establishAttributes()
        {
            // Establish Attributes

            onConsole?.Invoke(string.Format(CFG.erSCREENDF, CFG.screenTYPE, Name, Control.promptScreen, Control.hasUi));

            // Without a UI or a screen prompt, neither field is added.
            if (!Control.hasUi || !Control.promptScreen) { return; }

            OWNER.nd.addBoolean(prHOME(), CFG.screenHOME, CFG.screenHOMEX, Control.defHome, true, false);
            OWNER.nd.addBoolean(prROOM(), CFG.screenROOM, CFG.screenROOMX, Control.defRoom, true, false);

        }


        /// <summary>
        /// Reads both keys without the hasUi and promptScreen check that establishAttributes
        /// applies, so it also runs when those fields were never added.
        /// </summary>
        public override void retrieveAttributes()
        {
            // Retrieve stored attribute 

            onConsole?.Invoke(CFG.screenTYPE + Name + CFG.screenRETR);

            Control.hasHome = OWNER.nd.getBool(prHOME());
            Control.hasRoom = OWNER.nd.getBool(prROOM());
        }

        public override void establishActions()
        {
            // Establish Actions

            onConsole?.Invoke(string.Format(CFG.edSQ, CFG.screenTYPE, Name, useUiPageFB));

        }



        #region EVENTS
        public override void establishEvents()
        {

            onConsole?.Invoke(CFG.screenTYPE + Name + CFG.screenEST);

        }
        #endregion

        #region UI

        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format(CFG.screenCUI, CFG.screenTYPE, Name, indent));

            // Returns an empty string, so the screen adds nothing to the generated UI.
            return
                string.Empty;
        }

        public override void initializeUI()
        {
            // Initialize UI

            onConsole?.Invoke(CFG.screenTYPE + Name + CFG.erCH);

            doneInit = true;

        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            // Update UI

            onConsole?.Invoke(CFG.screenTYPE + Name + CFG.screenUPD);

            // Initializes lazily on the first update.
            if (!doneInit) { initializeUI(); }

        }

        #endregion

    }
}
