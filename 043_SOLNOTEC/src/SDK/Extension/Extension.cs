/*
 * Implements a driver extension that sends a PIN to a notification web service when its tile or
 * programmable command runs. The constructor registers the configuration steps.
 * ApplyConfigurationItems then, in order, rebuilds the actions and events, picks the enabled or
 * disabled page script, reads the settings and links a new HTTP client. getData and setPIN are
 * attached as action handlers, and both post the stored PIN through that client, but only while
 * the extension is enabled and licensed. onInitialize and onUpdate set the state property to ready
 * once the error, initializing and licence checks allow.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EventHandling;
using SOLNOTEC.BaseClass;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SOLNOTEC.Support;
namespace SOLNOTEC.SDK.Extension
{
    public class Extension : CPLLCSDKExtension
    {

        /// <summary>
        /// This field is static, so every instance of the class shares one descriptor.
        /// ApplyConfigurationItems writes hasHome and hasRoom into it, and ui_ok and ui_off read
        /// its flags. The def* values seed the missing-UI step, and hasClick, hasTileOnly and
        /// hasPin feed the five-flag header.
        /// </summary>
        private static SOLNOTECBaseDevice device = new SOLNOTECBaseDevice 
        {
            debugPrefix = "CPLLCSPLEX",
            licenseKey = "<license-key>",
            URL = "https://licensing.example/pnd.aspx",
            isSerial = false,
            isExtension = true,
            hasUi = true,
            promptScreen = true,
            promptClick = false,
            promptTileOnly = false,
            promptAuto = false,
            hasEnableDisable = true,
            promptFeedback = false,
            promptPin = false,
            promptIcons = false,
            defHome = false,
            defRoom = true,
            defFeedback = false,
            defClick = true,
            defTileOnly = true,
            hasClick = true,
            hasTileOnly = true,
            hasPin = false,
            ui = ""
        };

        // The label of the enable/disable commands and events, the tile's command (its tile sends "toggle") and the
        // programmable command; both commands send the PIN notification.
        const string ENABLE  = "PND";
        const string UI_DATA = "toggle";
        const string PIN     = "PIN";

        /// <summary>
        /// The licence client the ready state follows.
        /// </summary>
        private SOLNOTEC.License.LicenseKey cplBase() { return _license; }

        /// <summary>
        /// Steps are registered before properties are set up. Each helper catches and reports its
        /// own exceptions, so a failure in the first does not stop the second.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, device)
        {
            try
            {
                establishExtension();
                establishProperties();
            }
            catch (Exception e)
            {
                onException("Extension constructor", e);
            }
        }

        /// <summary>
        /// Everything between beginExtension and endExtension forms one registration, and
        /// ApplyConfigurationItems is passed to endExtension. The keys given to addString are the
        /// ones ApplyConfigurationItems reads back with nd.getString, so renaming one side breaks
        /// the other.
        /// </summary>
        private void establishExtension()
        {
            try
            {
                onConsole("CPLLCSPLEX.establishExtension");

                beginExtension();

                nd.establishIP("127.0.0.1", 80);
                nd.addStep(SOLNOTECOptionalStep.SCREEN);
                nd.addLM(device.URL);
                nd.addScreen(false, true, false);
                nd.addMissingUI(device.defHome, device.defRoom, device.defClick, device.defFeedback, device.defTileOnly);
                nd.addString("CPLLCapi", "API", "api01", string.Empty, true, false);
                nd.addString("CPLLCpin", "Secret PIN", string.Empty, string.Empty, true, false);
                // The notification service's address, the coded one unless pointed elsewhere.
                nd.addString("CPLLCurl", "Notification URL", "Address of the notification service", "https://api.notify.example/v2/", true, false);
                nd.addSaveEnabled();

                endExtension(ApplyConfigurationItems);
            }
            catch (Exception e)
            {
                onException("CPLLCSPLEX.establishExtension", e);
            }
        }

        private void establishProperties()
        {
            try
            {
                onConsole("CPLLCBASE.establishProperties");

                establishPropertiesMain();
            }
            catch (Exception e)
            {
                onException("CPLLCBASE.establishProperties", e);
            }

        }

        private bool _symbolCreated = false;
        private bool symbolCreated { get => _symbolCreated; set => _symbolCreated = value; }
        /// <summary>
        /// Runs on every full apply, in this order: the enable/disable actions under the ENABLE
        /// label, then the UI properties, then the toggle and PIN actions with their handlers.
        /// </summary>
        private void createSymbol()
        {
            onConsole("symbolCreated");

            establishActionsEnableDisable(ENABLE);

            establishPropertiesUI();

            // The earlier UI_DATA and PIN actions are removed before they are added again, so
            // repeated applies do not attach getData or setPIN twice.
            SOLNOTECAction.Remove(this, UI_DATA);
            SOLNOTECAction.UI(this, UI_DATA).onExecuted += getData;
            SOLNOTECAction.Remove(this, PIN);
            SOLNOTECAction.SQ(this, PIN, PIN).onExecuted += setPIN;
        }

        /// <summary>
        /// A null PIN is sent as an empty string, through whichever client the last apply linked.
        /// Failures go to onException instead of reaching the action handler that called this
        /// method.
        /// </summary>
        private void postPIN()
        {
            try
            {
                onConsole("postPIN");
                cplHttp.postNoResponse(cplPIN ?? string.Empty, 3);
            }
            catch (Exception e)
            {
                onException("postPIN", e);
            }
        }

        /// <summary>
        /// Called right after createSymbol on each apply, so the events pair with the ENABLE
        /// actions just created.
        /// </summary>
        private void establishEvents()
        {
            onConsole("establishEvents");

            establishEventsEnableDisable(ENABLE);
        }

        /// <summary>
        /// Settings are copied from the configuration on each full apply: cplApiId is appended to
        /// the service address, and cplApi becomes the PIN header.
        /// </summary>
        private string _cplApiId;
        private string cplApiId { get => _cplApiId; set => _cplApiId = value; }

        private long _cplDelay = 0;
        private long cplDelay { get => _cplDelay; set => _cplDelay = value; }

        private string _cplApi;
        private string cplApi { get => _cplApi; set => _cplApi = value; }
        private string _cplPIN;
        private string cplPIN { get => _cplPIN; set => _cplPIN = value; }
        /// <summary>
        /// Starts as a default client, so postPIN has an object before the first apply. Each full
        /// apply replaces it with a new client and subscribes the callbacks on that new one.
        /// </summary>
        private SOLNOTECHttp _cplHttp = new SOLNOTECHttp();

        private SOLNOTECHttp cplHttp { get => _cplHttp; set => _cplHttp = value; }

        private bool initializingExtension = true;

        /// <summary>
        /// Apart from the early returns and the base's own errors, the order below matters. The
        /// home and room flags are set before createSymbol. Actions and events exist before the
        /// enabled UI is chosen. Settings are read before the client is linked, and
        /// RaiseDefinitionChangedEvent comes only after all of that.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole(String.Format("ApplyConfigurationItems.{0}", action));
                // These early returns skip the base apply and all setup below; the licence step
                // applies nothing, as in the base.
                if (stepId == "ManuallyMapAdditionalUserSettings") return null;
                if (stepId == "LMRQ") return null;
                // An UpdateConfiguration action also returns before the base apply, so only the
                // other actions rebuild the extension.
                if (action == DataDrivenConfigurationController.ApplyConfigurationAction.UpdateConfiguration) return null;

                // Base errors stop the method before the shared descriptor or any action is
                // touched.
                var errors = base.ApplyConfigurationItems(action, stepId, values);
                if (errors != null) return errors;

                // These flags land on the static descriptor, so they change the header for every
                // instance.
                device.hasHome = nd.getBool("uiHome");
                device.hasRoom = nd.getBool("uiRoom");

                createSymbol();
                establishEvents();

                // The enabled state is settled first, so enableDisableUI receives the current
                // value.
                establishEnableDisableState();
                onConsole(String.Format("ApplyConfigurationItems.isEnabled:{0}", isEnabled));
                enableDisableUI(isEnabled);

                cplApiId = nd.getString("CPLLCid");
                cplDelay = nd.getLong("CPLLCdelay");
                cplPIN = nd.getString("CPLLCpin");
                cplApi = nd.getString("CPLLCapi");

                // Handlers attach only to this new client and are not carried over from the
                // previous one. Console output is forwarded only in testing, while exceptions,
                // invalid logins and invalid URIs are always forwarded.
                cplHttp = new SOLNOTECHttp(false);
                if (isTesting)
                {
                    cplHttp.onConsole += onConsole;
                }
                cplHttp.onException += onException;
                cplHttp.onInvalidConnection += onInvalidLogin;
                cplHttp.onInvalidUri += onInvalidURL;
                // If Link fails, the method returns null before RaiseDefinitionChangedEvent and
                // onEnd run, and initializingExtension stays true.
                // Each step is applied on its own, so the address is empty until its step is.
                string cplUrl = nd.getString("CPLLCurl");
                // The address is the configured URL, or the coded default when that is empty, with
                // cplApiId appended directly and no separator added. A base ending in '/v2/' and
                // id 'abc' give '.../v2/abc', and a null cplApiId appends nothing.
                if (!cplHttp.Link((string.IsNullOrEmpty(cplUrl) ? "https://api.notify.example/v2/" : cplUrl) + cplApiId + "", 180, "application/json"))
                {
                    return null;
                }

                // Clearing first leaves a single PIN header after repeated applies. That header
                // carries cplApi, the API setting; the PIN setting itself is what postPIN passes
                // to postNoResponse.
                cplHttp.ClearDefaultHeaders();
                cplHttp.AddDefaultHeader("PIN", cplApi);

                RaiseDefinitionChangedEvent();

                onEnd();
                initializingExtension = false;
            }
            catch (Exception e)
            {
                onException("ApplyConfigurationItems", e);
            }

            // Reached after a full apply and after any caught exception, but not after the early
            // returns or a failed Link, which return null.
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Both properties change inside one batched update, so listeners see the page script and
        /// the message switch together. Enabled gives the five-flag header and an empty message;
        /// disabled gives the two-flag header and the message 'auto'.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole(String.Format("Extension[{0}.{1}].enableDisableUI", this.Device, device.Name));

            string ui = state ? ui_ok() : ui_off();
            string message = state ? string.Empty : "auto";

            using (Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                Properties[PNDCConstants.PROP_PNDC_UI].Value = ui;
                Properties[PNDCConstants.PROP_PNDC_MSG].Value = message;
            }

            onConsole("return from enableDisableUI (" + ui + ")");
        }

        /// <summary>
        /// Passes click, tile-only and pin into the five-flag header, so the version line carries
        /// the Tile/Click suffix. The page is 'pnd_all', marked default, and its controls array is
        /// empty because the page is closed right after it opens.
        /// </summary>
        private string ui_ok()
        {
            onConsole(String.Format("SOLNOTECBase.ui_ok: symbol:{0} home:{1} room:{2} click:{3} tileOnly:{4} pin:{5}", this.Device, device.hasHome, device.hasRoom, device.hasClick, device.hasTileOnly, device.hasPin));

            return CPLLCSDKUIX.uiHeader(device.hasHome, device.hasRoom, device.hasClick, device.hasTileOnly, device.hasPin) +
                   CPLLCSDKUIX.uiPageBegin("pnd_all", true) +
                   CPLLCSDKUIX.uiPageEnd() +
                   CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Builds the same empty page as ui_ok, but with the two-flag header, which adds no suffix.
        /// </summary>
        private string ui_off()
        {
            onConsole(String.Format("SOLNOTECBase.ui_off: {0}", this.Device));
            return CPLLCSDKUIX.uiHeader(device.hasHome, device.hasRoom) +
                   CPLLCSDKUIX.uiPageBegin("pnd_all", true) +
                   CPLLCSDKUIX.uiPageEnd() +
                   CPLLCSDKUIX.uiFooter();
        }


        /// <summary>
        /// Does nothing while an error is flagged, during initialization, or before the licence
        /// reports licensed. Otherwise it sets the state to ready and marks the extension
        /// initialized, which onUpdate checks.
        /// </summary>
        public override void onInitialize()
        {
            onConsole(String.Format("onInitialize hasError:{0} initializing:{1} isLicensed:{2}", _hasError, initializing, cplBase().isLicensed));
            if (_hasError || initializing || !cplBase().isLicensed) return;

            using (PropertyChangeTracker.StartBatchedUpdate())
            {
                Properties[PNDCConstants.PROP_PNDC_STATE].Value = PNDCConstants.STR_READY;
            }

            isInitialized = true;

        }

        /// <summary>
        /// Uses the same guard as onInitialize, and the first update that passes it also runs
        /// onInitialize. The message mirrors enableDisableUI, empty when enabled and 'auto' when
        /// disabled, but is set outside a batched update.
        /// </summary>
        public override void onUpdate()
        {
            onConsole(String.Format("onUpdate hasError:{0} initializing:{1} isLicensed:{2} isEnabled:{3} symbolCreated:{4}", _hasError, initializing, cplBase().isLicensed, isEnabled, symbolCreated));
            if (_hasError || initializing || !cplBase().isLicensed) return;
            if (!isInitialized) onInitialize();

            Properties[PNDCConstants.PROP_PNDC_MSG].Value = isEnabled ? string.Empty : "auto";
        }

        /// <summary>
        /// Handler for the tile's toggle action: it ignores the call while disabled or unlicensed
        /// and otherwise posts the PIN.
        /// </summary>
        private void getData(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(String.Format("getData isEnabled:{0} isLicensed:{1}", isEnabled, isLicensed));

            if (!isEnabled || !isLicensed) return;

            postPIN();

        }

        /// <summary>
        /// Handler for the PIN command; it applies the same checks as getData, so both commands
        /// send the same post.
        /// </summary>
        private void setPIN(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(String.Format("setPIN isEnabled:{0} isLicensed:{1}", isEnabled, isLicensed));

            if (!isEnabled || !isLicensed) return;

            postPIN();
        }
    }
}
