/*
 * Builds a Crestron SDK extension tile that drives a cloud-connected water shutoff valve, opening
 * or closing it and switching its home or away mode. The constructor hooks the enable/disable and
 * screen helpers, declares the sign-in, MAC, polling and service-address settings, then sets up
 * properties. When settings are applied, ApplyConfigurationItems reads them back and builds a
 * fresh SOLNOTECFloByBelratia keeper. Once the keeper's Link succeeds, it registers the actions
 * and events and enables the tile. Actions forward to the keeper and fire matching events, while
 * the keeper's onUpdate callback repaints the icon and status from its State, pressure and
 * temperature.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.Device.FlobyBelratia;

namespace SOLNOTEC.SDK.Extension
{
    #region Classes

    public class Extension : CPLLCSDKExtension
    {
        #region Variables

        /// <summary>
        /// A structure containing details about this device.
        /// </summary>
        static SOLNOTEC.BaseClass.SOLNOTECBaseDevice _device = new SOLNOTEC.BaseClass.SOLNOTECBaseDevice()
        {
            debugPrefix = "FlobyBelratia",
            licenseKey = "fbm",
            Name = "Flo by Belratia",
            ui = "Modes",
            URL = "https://vendor.example/product/flo-by-belratia-water-shutoff/",
            coverType = "Flo by Belratia",

            isExtension = true, isSerial = false,

            promptScreen = true,
            promptPin = false,
            promptClick = false,
            promptTileOnly = false,
            promptTransition = false,
            promptAuto = false,
            promptStop = false,
            promptFields = false,
            promptFeedback = false,
            promptIcons = false,
            promptPolling = false,
            defClick = true,
            defFeedback = false,
            defHome = false,
            defRoom = true,
            defTileOnly = true,
            hasClick = true,
            hasTileOnly = true,
        };

        /// <summary>
        /// Help texts shown beside each setting in the configuration step, paired with the ci* item
        /// ids below.
        /// </summary>
        const string cUsername = "Username used to log into the mobile Flo by Belratia app";
        const string cPassword = "Password used to log into the mobile Flo by Belratia app";
        const string cMAC = "MAC address of the Flo by Mone device being controlled";
        const string cPolling = "Number of seconds between polling requests to keep the extension in sync with the actual hardware. Set it to 0 if you wish to disable polling.";

        /// <summary>
        /// Configuration item ids; the same ids are used to declare each item in
        /// establishAttributes and to read it back in ApplyConfigurationItems, so a rename must
        /// change both uses together.
        /// </summary>
        const string ciUsername = "iotUsername";
        const string ciPassword = "iotPassword";
        const string ciMAC = "iotMac";
        const string ciPolling = "iotPolling";
        const string ciAuthUrl = "authUrl";
        const string ciApiUrl = "apiUrl";

        /// <summary>
        /// Action id for a tap on the tile itself, as opposed to the ca* actions offered to
        /// programming.
        /// </summary>
        static string toggle = "toggle";
        static string caToggle = "catoggle";
        static string caOpen = "caopen";
        static string caClose = "caclose";
        static string caHome = "cahome";
        static string caAway = "caaway";

        /// <summary>
        /// Event ids; each action that changes the valve or mode triggers the matching one through
        /// the Events table.
        /// </summary>
        static string ceOpen = "ceopen";
        static string ceClose = "ceclose";
        static string ceHome = "cehome";
        static string ceAway = "ceaway";

        /// <summary>
        /// Helpers created in the constructor and consulted with null checks throughout, so an
        /// exception before their creation leaves them null rather than breaking later calls.
        /// </summary>
        CPLLCSDKExtensionUIEnableDisable _enable { get; set; } = null;
        CPLLCSDKExtensionUIScreen        _screen { get; set; } = null;

        /// <summary>
        /// Talks to the cloud service and holds the valve State, pressure and temperature; it stays
        /// null until the first successful apply, and the action handlers read whichever instance
        /// is current when they run.
        /// </summary>
        SOLNOTECFloByBelratia                   _keeper { get; set; } = null;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public Extension(Crestron.DeviceDrivers.EntityModel.DriverControllerCreationArgs args, Crestron.DeviceDrivers.SDK.DriverImplementationResources resources)
            : base(args, resources, _device)
        {
            try
            {
                onConsole("Constructor");

                // _device is static, so every Extension instance in the process shares it; the
                // hasClick and hasTileOnly changes made by enable and disable are seen by all of
                // them.
                Device = _device;

                _enable = new CPLLCSDKExtensionUIEnableDisable(this);
                _screen = new CPLLCSDKExtensionUIScreen(this, _device, 10);

                // Handlers are attached before the helpers' own establish calls run, so messages,
                // exceptions and enable-state changes they raise from then on already reach this
                // class.
                Link();

                // Attributes are declared before properties; establishProperties then lets the
                // screen helper add its properties after beginProperties.
                establishAttributes();

                establishProperties();
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so construction completes and the tile exists even
                // when setup threw partway.
                onException("Constructor", ex);
            }
        }

        #endregion

        #region Methods

        private void establishAttributes()
        {
            try
            {
                onConsole($"{Device}[{_device.Name}] establishAttributes {isTesting}");

                // Everything added to nd between beginExtension and endExtension forms one
                // configuration step, and endExtension registers ApplyConfigurationItems as the
                // method that receives its values.
                beginExtension(false, isTesting);

                nd.addStep("SOLNOTEC");
                nd.addLM(_device.URL);

                _enable?.establishAttributes("enabled");

                _screen?.establishAttributes();

                // The password item differs from the others only in its last flag being true.
                nd.addString(ciUsername, "Flo by Belratia Username", cUsername, "", true, false);
                nd.addString(ciPassword, "Flo by Belratia Password", cPassword, "", true, true);
                nd.addString(ciMAC, "Flo by Belratia MAC Address", cMAC, "", true, false);
                // Polling defaults to 30 seconds; 0 turns polling off, as the help text says.
                nd.addNumber(ciPolling, "Polling Seconds", cPolling, 30);
                // The cloud's sign-in and device hosts, the coded ones unless pointed elsewhere.
                nd.addString(ciAuthUrl, "Flo by Belratia Login URL", "Address of the Flo by Belratia sign-in service", "https://api.meetflo.com/api/", true, false);
                nd.addString(ciApiUrl, "Flo by Belratia Device URL", "Address of the Flo by Belratia device service", "https://api-gw.meetflo.com/api/", true, false);

                endExtension(ApplyConfigurationItems);
            }
            catch (Exception ex)
            {
                onException("establishAttributes", ex);
            }
        }

        /// <summary>
        /// Pulls the applied enable and screen choices back into the helpers; it runs only after
        /// the keeper has linked.
        /// </summary>
        private void retrieveAttributes()
        {
            _enable?.retrieveAttributes();
            _screen?.retrieveAttributes();
        }

        /// <summary>
        /// Only the screen helper adds properties, yet enableDisableUI and onUpdate also write
        /// uiDefinition, secIcon, mainIcon, mainStatus, mainTitle and pinCode by name.
        /// </summary>
        private void establishProperties()
        {
            try
            {
                onConsole("establishProperties");

                beginProperties("");

                _screen?.establishProperties();
            }
            catch (Exception ex)
            {
                onException("establishProperties", ex);
            }
        }
        /// <summary>
        /// Testing builds forward helper console output here, while exceptions are forwarded in
        /// every build.
        /// </summary>
        private void Link()
        {
            try
            {
                onConsole($"Link {isTesting}");

                if (_enable != null)
                {
                    if (isTesting) _enable.onConsole += onConsole;
                    _enable.onException += onException;

                    // Turning the enable setting on or off rebuilds the tile definition at once
                    // through enableDisableUI.
                    _enable.onStateChanged += state =>
                    {
                        onConsole($"{_device.debugPrefix} enableDisable  onStateChanged {state}");

                        enableDisableUI(state);
                    };
                }

                if (_screen != null)
                {
                    if (isTesting) _screen.onConsole += onConsole;
                    _screen.onException += onException;
                }
            }
            catch (Exception ex)
            {
                onException("Link", ex);
            }
        }

        /// <summary>
        /// Runs on every successful apply, so each action is removed before being added again;
        /// without the removals a second apply would register duplicates.
        /// </summary>
        private void establishActions()
        {
            beginActions(_device.debugPrefix);

            _screen?.establishActions();

            SOLNOTECAction.Remove(this, caToggle);
            SOLNOTECAction.Remove(this, caOpen);
            SOLNOTECAction.Remove(this, caClose);
            SOLNOTECAction.Remove(this, caHome);
            SOLNOTECAction.Remove(this, caAway);

            // SQ actions are offered to programming, and each one both drives the keeper and
            // triggers the matching event.
            SOLNOTECAction.SQ(this, caToggle, "Valve Toggle").onExecuted += (a, v) =>
            {
                onConsole($"{_device.debugPrefix} Valve Toggle");

                handleToggle();
            };

            SOLNOTECAction.SQ(this, caOpen,   "Valve Open").onExecuted += (a, v) =>
            {
                onConsole($"{_device.debugPrefix} Valve Open");
                _keeper.setValue(FbyMState.open);
                Events[ceOpen].Trigger();
            };

            SOLNOTECAction.SQ(this, caClose,  "Valve Close").onExecuted += (a, v) =>
            {
                onConsole($"{_device.debugPrefix}  Valve Close");
                _keeper.setValue(FbyMState.closed);
                Events[ceClose].Trigger();
            };

            SOLNOTECAction.SQ(this, caHome,  "Mode Home").onExecuted += (a, v) =>
            {
                onConsole($"{_device.debugPrefix}  Mode Home");
                _keeper.setMode(FbyMModes.home);
                Events[ceHome].Trigger();
            };

            SOLNOTECAction.SQ(this, caAway,  "Mode Away").onExecuted += (a, v) =>
            {
                onConsole($"{_device.debugPrefix}  Mode Away");
                _keeper.setMode(FbyMModes.away);
                Events[ceAway].Trigger();
            };

            // A tap on the tile is ignored when clicking is off or when eatClick is set.
            SOLNOTECAction.UI(this, toggle).onExecuted += (a, v) =>
            {
                onConsole($"{_device.debugPrefix}  UI Toggle");

                if (!_device.hasClick || _device.eatClick) return;

                handleToggle();
            };
        }

        /// <summary>
        /// Flips the valve based on the keeper's last known State: open goes to closed and fires
        /// ceClose, closed goes to open and fires ceOpen, and any other state does nothing.
        /// </summary>
        private void handleToggle()
        {
            switch (_keeper.State)
                {
                default:
                    break;
                case  FbyMState.open:   _keeper.setValue(FbyMState.closed); Events[ceClose].Trigger(); break;
                case FbyMState.closed:  _keeper.setValue(FbyMState.open);   Events[ceOpen].Trigger();  break;
                }
        }

        /// <summary>
        /// Like establishActions, each event is removed before being recreated so repeated applies
        /// leave one of each.
        /// </summary>
        private void establishEvents()
        {
            beginEvents(_device.debugPrefix);

            _screen?.establishEvents();

            SOLNOTECEvent.Remove(this, ceOpen);
            SOLNOTECEvent.Remove(this, ceClose);
            SOLNOTECEvent.Remove(this, ceHome);
            SOLNOTECEvent.Remove(this, ceAway);

            Events[ceOpen]  = new SOLNOTECEvent(this, ceOpen, "Valve Opened", true);
            Events[ceClose] = new SOLNOTECEvent(this, ceClose, "Valve Closed", true);
            Events[ceHome]  = new SOLNOTECEvent(this, ceHome, "Mode Home", true);
            Events[ceAway]  = new SOLNOTECEvent(this, ceAway, "Mode Away", true);
        }

        /// <summary>
        /// The last applied username, password, MAC and polling seconds, passed to the keeper's
        /// Link.
        /// </summary>
        private string _un { get; set; }
        private string _pw { get; set; }
        private string _mc { get; set; }
        private int    _po { get; set; }

        /// <summary>
        /// Settings are read back and the keeper is rebuilt only when eDict holds no entries;
        /// otherwise the method still raises the definition change and calls onEnd.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole($"CPLCLSDKExtension ApplyConfigurationItems [{action}]:[{stepId}] *** 2 ***");

                // The base result is returned only on the early exit below; every other path
                // returns handleApplyConfigurationItemsReturn instead.
                ConfigurationItemErrors result = base.ApplyConfigurationItems(action, stepId, values);

                // The licence step and a removal apply nothing here either, as in the base.
                if (stepId == "LMRQ" || action == DataDrivenConfigurationController.ApplyConfigurationAction.Remove) return result;

                // A new keeper is built only when eDict is empty.
                if (eDict.Count == 0)
                {
                    onConsole($"**** isTesting {isTesting}");

                    _un = nd.getString(ciUsername);
                    _pw = nd.getString(ciPassword);
                    _mc = nd.getString(ciMAC);
                    // The value is narrowed from long to int with an unchecked cast. A value above
                    // int.MaxValue wraps around instead of throwing. 0 disables polling.
                    _po = (int)nd.getLong(ciPolling);

                    // A new keeper is created on every successful apply; the earlier one and its
                    // poll timer are disposed.
                    _keeper?.Dispose();
                    // Both service addresses are read fresh from the settings, so edits to them
                    // take effect on the next apply.
                    _keeper = new SOLNOTECFloByBelratia() { AuthUrl = nd.getString(ciAuthUrl), ApiUrl = nd.getString(ciApiUrl) };

                    if (isTesting)  _keeper.onConsole   += onConsole;

                    _keeper.onException += onException;
                    _keeper.onUpdate    += onUpdate;

                    // When Link fails, no actions or events are registered and the tile is not
                    // re-enabled, though the definition change below is still raised.
                    if (_keeper.Link(_un, _pw, _mc, _po, isTesting))
                    {
                        retrieveAttributes();
                        establishActions();
                        establishEvents();
                        // Actions and events must exist before enabling, and onUpdate then paints
                        // the first status from the freshly linked keeper.
                        enableDisableUI(isEnabled);
                        onUpdate();
                    }

                }

                // Raised on every non-early path, so the host reloads the tile definition even
                // after a failed Link or a caught exception before this point.
                RaiseDefinitionChangedEvent();

                onEnd();
            }
            catch (Exception ex)
            {
                // An exception here is logged and the method still returns the value from
                // handleApplyConfigurationItemsReturn.
                onException("ConfigurationItemErrors", ex);
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// For state false the secondary icon turns yellow and both status and title read
        /// ^Disabled; for true all three are cleared. The PIN code is cleared either way.
        /// </summary>
        private void enableDisableUI(bool state)
        {
            onConsole($"{Device}[{_device.Name}] enableDisableUI  {state}");

            string definition   = state ? enableUI() : disableUI();
            string starIcon     = state ? "" : "icRemoteButtonYellow";
            string disabledMesg = state ? "" : "^Disabled";

            // The five property writes go out as one batch rather than as separate changes.
            using(Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties["extension:uiDefinition"]).Value = definition;

                ((SOLNOTECProperty<string>)Properties["secIcon"]).Value      = starIcon;
                ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value   = disabledMesg;
                ((SOLNOTECProperty<string>)Properties["mainTitle"]).Value    = disabledMesg;
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value      = "";
            }

            onConsole($"****\n\n\r{definition}\n\n");
        }

        /// <summary>
        /// Builds a main page with no content between its begin and end, so the tile shows only the
        /// header, icons and status text.
        /// </summary>
        private string enableUI()
        {
            onConsole($"{Device}[{_device.Name}] enableUI H:{_device.hasHome} R:{_device.hasRoom} C:{_device.hasClick} T:{_device.hasTileOnly} P:{_device.hasPin}");

            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin)
                          + CPLLCSDKUIX.uiPageBegin("MainPage", true)

                          + CPLLCSDKUIX.uiPageEnd()
                          + CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Same empty main page as enableUI.
        /// </summary>
        private string disableUI()
        {
            onConsole($"{Device}[{_device.Name}] disableUI");

            // The disabled header leaves out the click, tile-only and PIN options.
            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom)
                          + CPLLCSDKUIX.uiPageBegin("MainPage", true)

                          + CPLLCSDKUIX.uiPageEnd()
                          + CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// This tile prompts for no click or tile-only setting and has no definition file, so the base's enable action
        /// restores their defaults and rebuilds the tile's own definition.
        /// </summary>
        public override void enableUIDefinition()
        {
            // With the defaults this gives hasClick true and hasTileOnly true, so taps toggle the
            // valve again.
            _device.hasClick    = _device.defClick;
            _device.hasTileOnly = _device.defTileOnly;

            enableDisableUI(true);
        }

        /// <summary>
        /// The base's disable action and errors: a reduced tile that ignores taps.
        /// </summary>
        public override void disableUIDefinition(string message = "", bool click = false, bool tile = true)
        {
            // With the default arguments, hasClick becomes false, so the UI toggle action returns
            // without acting.
            _device.hasClick    = click;
            _device.hasTileOnly = tile;

            ((SOLNOTECProperty<string>)Properties["extension:uiDefinition"]).Value = disableUI();
        }

        /// <summary>
        /// Marks the tile initialized only when there is no error, setup is not in progress and a
        /// licence is held; otherwise it leaves the flag unset so the next onUpdate tries again.
        /// </summary>
        public override void onInitialize()
        {
            try
            {
                onConsole($"onInitialize HE:{_hasError} INZG:{initializing}  L:{_license.isLicensed}");

                if (_hasError || initializing || !_license.isLicensed) return;

                isInitialized = true;
            }
            catch (Exception ex)
            {
                onException("onInitialize", ex);
            }
        }

        /// <summary>
        /// Called by the keeper after each refresh and once after a successful apply; it does
        /// nothing until the error, initializing and licence checks pass.
        /// </summary>
        public override void onUpdate()
        {
            onConsole($"onUpdate HE:{_hasError} INZG:{initializing}  L:{_license.isLicensed}");

            if (_hasError || initializing || !_license.isLicensed) return;

            if (!isInitialized) onInitialize(); 

            using(base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                string theIcon   = "";
                string theStatus = "";

                // Only open and closed set anything; any other state leaves both icon and status
                // empty. For example, open with pressure 62.5 shows a green icon and a status
                // starting "PST: 62.50".
                switch (_keeper.State)
                {
                case FbyMState.open:    theIcon = "icRemoteButtonGreen";   theStatus = $"PST: {_keeper.Pressure:F2}  TEMP:{_keeper.Temperature}"; break;
                case FbyMState.closed:  theIcon = "icRemoteButtonRed";     theStatus = $"Closed";       break;
                }

                ((SOLNOTECProperty<string>)Properties["mainIcon"]).Value   = theIcon;
                ((SOLNOTECProperty<string>)Properties["secIcon"]).Value    = "";
                ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value = theStatus;
            }
        }

        #endregion
    }

    // The toggle class is built once, in 041_SOLNOTECSDK.

    #endregion
}
