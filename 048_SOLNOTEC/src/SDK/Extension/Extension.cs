#region Using Directives

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

#endregion

namespace SOLNOTEC.SDK.Extension
{
    public class Extension : CPLLCSDKExtension
    {
        #region Private Members

        // Attribute Storage
        private bool _mustEnable;
        private bool _usingHTTPS;
        private string _IPIDTag;
        private string _versionText;
        private string _statusText;
        private string _tokenValue;
        private string _username;
        private string _password;

        private List<Commands> _commands = new List<Commands>();
        private static SOLNOTECBaseDevice _solnotecBaseDevice = new SOLNOTECBaseDevice {
            debugPrefix = SOLNOTECAuthorization.debugPrefix,
            licenseKey  = SOLNOTECAuthorization.licenseKey,
            ui = SOLNOTECAuthorization.ui,
            URL = SOLNOTECAuthorization.URL,

            isSerial = false,
            isExtension = true,
        };

        private string _lastExecuted = string.Empty;

        private HttpClient _httpClient = new HttpClient();
        private SOLNOTECHttp _solnotecHttp = new SOLNOTECHttp();

        private bool _firstBatchCall = true;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// CPLLCSDKExtension SDKPlus Constructor. This function gets called when the processor starts up
        /// </summary>
        /// <param name="args">gives you access to the driver implementation</param>
        /// <param name="resources">gives you access to the controller configuration</param>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, _solnotecBaseDevice)
        {
            try
            {
                registerDriverConfiguration();
                registerDriverProperties();

                // Ten slots with Index 1 to 10 are created once, in order; solnotecCommands
                // indexes the list by Index - 1, so this order and count must match the 1..10
                // loops elsewhere.
                for (int i = 1; i < 11; i++)
                {
                    _commands.Add(new Commands
                    {
                        Index = i,
                        Display = false,
                        Error = false,
                    });
                }
            }
            catch (Exception e) { onException("Extension Constructor", e); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This function is used to register driver configuration for validation and persistence
        /// </summary>
        private void registerDriverConfiguration()
        {
            try
            {
                beginExtension(_solnotecBaseDevice);

                nd.addStep(SOLNOTECAttribute.Constants.adminLogin);
                nd.addLM(_solnotecBaseDevice.URL);
                nd.addScreen(false, true, false);
                nd.addMissingUI(false, true, false, false, false);
                nd.addBoolean(SOLNOTECAttribute.useHTTPS, SOLNOTECAttribute.useHTTPS_Msg, SOLNOTECAttribute.useHTTPS_Info, true, true, false);
                nd.addString(SOLNOTECAttribute.IPIDTag, SOLNOTECAttribute.IPIDTag_Msg, SOLNOTECAttribute.IPIDTag_Info, string.Empty, true, false);
                nd.addString(SOLNOTECAttribute.bearerToken, SOLNOTECAttribute.bearerToken_Msg, SOLNOTECAttribute.bearerToken_Info, string.Empty, false, false);
                nd.addString(SOLNOTECAttribute.username, SOLNOTECAttribute.username_Msg, SOLNOTECAttribute.username_Info, string.Empty, false, false);
                nd.addString(SOLNOTECAttribute.password, SOLNOTECAttribute.password_Msg, SOLNOTECAttribute.password_Info, string.Empty, false, false);
                nd.addString(SOLNOTECAttribute.versionText, SOLNOTECAttribute.versionText_Msg, SOLNOTECAttribute.versionText_Info, SOLNOTECAttribute.versionText_Default, true, false);
                nd.addString(SOLNOTECAttribute.statusText, SOLNOTECAttribute.statusText_Msg, SOLNOTECAttribute.statusText_Info, SOLNOTECAttribute.statusText_Default, true, false);

                // Each slot's entry key is command + i + "_Msg", which ApplyConfigurationItems
                // reads back with the same pattern; changing one side breaks the lookup.
                for (int i = 1; i < 11; i++)
                {
                    nd.addString(
                        $"{SOLNOTECAttribute.command}{i}_Msg",
                        $"{SOLNOTECAttribute.command}{i}_Info",
                        "Command | Icon | URL | [Payload]", string.Empty, false, false);
                }

                nd.addCrestronIcons();
                nd.addSaveEnabled();

                endExtension(_solnotecBaseDevice, ApplyConfigurationItems);
            }
            catch (Exception e) { onException(SOLNOTECRegister.Config.Started, e); }
        }

        /// <summary>
        /// This function is used to register driver properties for UI or external control
        /// </summary>
        private void registerDriverProperties()
        {
            try
            {
                onConsole(SOLNOTECRegister.Props.Started);

                establishPropertiesMain();

                Properties[SOLNOTECAttribute.userFeedback] = new SOLNOTECProperty<string>(
                    this, SOLNOTECAttribute.userFeedback, null, null, null, null, false, true, false);

                // The tile's status, name and enabled texts that onInitialize and onUpdate write.
                foreach (var key in new[] { SOLNOTECAttribute.hasError, SOLNOTECAttribute.version, SOLNOTECAttribute.IPIDTag })
                    Properties[key] = new SOLNOTECProperty<string>(this, key, null, null, null, null, false, true, false);

                for (int i = 1; i < 11; i++)
                {
                    Properties[$"{SOLNOTECAttribute.command}{i}Image"] =
                        new SOLNOTECProperty<string>(this, $"{SOLNOTECAttribute.command}{i}Image", null, null, null, null, false, true, false);

                    Properties[$"{SOLNOTECAttribute.command}{i}Name"] =
                        new SOLNOTECProperty<string>(this, $"{SOLNOTECAttribute.command}{i}Name", null, null, null, null, false, true, false);

                    Properties[$"{SOLNOTECAttribute.command}{i}"] =
                        new SOLNOTECProperty<bool>(this, $"{SOLNOTECAttribute.command}{i}", null, null, null, null, false, true, false);
                }
            }
            catch (Exception e) { onException(SOLNOTECRegister.Props.Started, e); }
        }

        /// <summary>
        /// Gets for _mustEnable
        /// </summary>
        private bool MustEnable { get { return _mustEnable; } set { _mustEnable = value; } }

        /// <summary>
        /// This function is used to register driver actions for command execution
        /// </summary>
        private void registerDriverActions()
        {
            onConsole(SOLNOTECRegister.Actions.Started);

            // Dynamically Disable / Enable Actions
            establishActionsEnableDisable(SOLNOTECAttribute.adminLogin);

            foreach (var cmd in _commands)
            {
                var index = cmd.Index;

                // Dynamically Remove Action - Useful for on the fly
                SOLNOTECAction.Remove(this, Actions, $"{SOLNOTECAttribute.command}{index}");
                SOLNOTECAction.Remove(this, Actions, $"{SOLNOTECAttribute.command}{index}_Msg");

                if (cmd.Display)
                {
                    // The lambda captures cmd, so it reads the slot's URL and Command when
                    // pressed, not when registered.
                    SOLNOTECAction.SQ(this, Actions, $"{SOLNOTECAttribute.command}{cmd.Index}", cmd.Command).onExecuted += (action, paramValues) =>
                    {
                        onConsole($"Parameter {action} called with {paramValues.Count()} values:");

                        // The response is not checked, so the event and feedback below are updated
                        // even when the request fails.
                        _solnotecHttp.getString(cmd.URL, 3);

                        // This relies on registerDriverEvents having created the matching event;
                        // both are gated on cmd.Display, so a shown action always has its event.
                        Events[$"{SOLNOTECAttribute.command}{cmd.Index}Event"].Trigger();

                        LastExecuted = cmd.Command;
                        ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.userFeedback]).Value = LastExecuted;
                    };

                    SOLNOTECAction.UI(this, Actions, $"{SOLNOTECAttribute.command}{cmd.Index}_Msg").onExecuted += (action, paramValues) =>
                    {
                        onConsole($"Parameter {action} called with {paramValues.Count()} values:");

                        _solnotecHttp.getString(cmd.URL, 3);

                        Events[$"{SOLNOTECAttribute.command}{cmd.Index}Event"].Trigger();

                        LastExecuted = cmd.Command;
                        ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.userFeedback]).Value = LastExecuted;
                    };
                }
            }
        }

        private string LastExecuted { get { return _lastExecuted; } set { _lastExecuted = value; } }

        private void ExecuteCommand(int index)
        {
            try
            {
                onConsole($"Parameter {index} called:");

                // Returns quietly when no slot has this Index, so values outside 1..10 do nothing.
                Commands cmdExecute = _commands.Find(x => x.Index == index);

                // Ensure Commands matching Request are available
                if (cmdExecute == null)
                {
                    return;
                }

                onConsole($"Commands: {cmdExecute}");
                _solnotecHttp.getString(cmdExecute.URL, 3);

                Events[$"{SOLNOTECAttribute.command}{cmdExecute.Index}Event"].Trigger();

                LastExecuted = cmdExecute.Command;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.userFeedback]).Value = LastExecuted;
            }
            catch (Exception e) { onException("Unable to Execute Relay", e); }
        }

        private void registerDriverEvents()
        {
            onConsole(SOLNOTECRegister.Events.Started);

            // Dynamically Disable / Enable Events
            establishEventsEnableDisable(SOLNOTECAttribute.adminLogin);

            foreach (var cmd in _commands)
            {
                var index = cmd.Index;

                // Dynamically Remove Event - Useful for on the fly
                SOLNOTECEvent.Remove(this, Events, $"{SOLNOTECAttribute.command}{index}Event");

                // Dynamically Add / Re-Add Event
                if (cmd.Display)
                {
                    Events[$"{SOLNOTECAttribute.command}{index}Event"] =
                        new SOLNOTECEvent(this, $"{SOLNOTECAttribute.command}{index}Event", cmd.Command ?? string.Empty, true);
                }
            }
        }

        #endregion

        #region Private Getters & Setters

        /// <summary>
        /// Gets for _usingHTTPS
        /// </summary>
        private bool UsingHTTPS { get { return _usingHTTPS; } set { _usingHTTPS = value; } }

        /// <summary>
        /// Gets for _IPIDTag
        /// </summary>
        private string IPIDTag { get { return _IPIDTag; } set { _IPIDTag = value; } }

        /// <summary>
        /// Gets for _versionText
        /// </summary>
        private string VersionText { get { return _versionText; } set { _versionText = value; } }

        /// <summary>
        /// Gets for _statusText
        /// </summary>
        private string StatusText { get { return _statusText; } set { _statusText = value; } }

        /// <summary>
        /// Gets for _tokenValue
        /// </summary>
        private string TokenValue { get { return _tokenValue; } set { _tokenValue = value; } }

        /// <summary>
        /// Gets for _username
        /// </summary>
        private string Username { get { return _username; } set { _username = value; } }

        /// <summary>
        /// Gets for _password
        /// </summary>
        private string Password { get { return _password; } set { _password = value; } }

        /// <summary>
        /// Gets for _httpClient
        /// </summary>
        private HttpClient HttpClient { get { return _httpClient; } set { _httpClient = value; } }

        /// <summary>
        /// Gets for _solnotecHttp
        /// </summary>
        private SOLNOTECHttp SOLNOTECHttp { get { return _solnotecHttp; } set { _solnotecHttp = value; } }

        /// <summary>
        /// Gets _firstBatchCall
        /// </summary>
        private bool FirstBatchCall { get { return _firstBatchCall; } set { _firstBatchCall = value; } }

        #endregion

        #region Protected Methods

        /// <summary>
        /// This function handles Configuration Item Step Values from the Toolbox UI form
        /// </summary>
        /// <param name="action">what action took place</param>
        /// <param name="stepId">unique key value from Step item</param>
        /// <param name="values">Each EntityModel Entry captured from UI</param>
        /// <returns></returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole($"Configuration Action: {action}");

                // Check Constants for stepId
                if (stepId == Constants.initialInfo || action == DataDrivenConfigurationController.ApplyConfigurationAction.Step)
                {
                    // Let's Just Acknowledge for Now
                    return null;
                }

                var err = base.ApplyConfigurationItems(action, stepId, values);
                if (err != null)
                {
                    return err;
                }

                // Commands are re-parsed on every apply: a cleared entry hides its slot and a
                // corrected one clears its error.
                VersionText = nd.getString(SOLNOTECAttribute.versionText);
                StatusText = nd.getString(SOLNOTECAttribute.statusText);

                for (int i = 1; i < 11; i++)
                {
                    var entry = nd.getString(SOLNOTECAttribute.command + i + "_Msg");

                    solnotecCommands(i, entry);
                }

                // Actions and events are rebuilt after the commands are parsed because both read
                // Display, Command and URL from the slots.
                registerDriverActions();
                registerDriverEvents();

                establishEnableDisableState();

                // The HTTP link is rebuilt only when a connection setting changed, so editing just
                // the buttons keeps the current client and headers.
                if (Attributes[SOLNOTECAttribute.IPIDTag].Changed
                    || Attributes[SOLNOTECAttribute.useHTTPS].Changed
                    || Attributes[SOLNOTECAttribute.bearerToken].Changed
                    || Attributes[SOLNOTECAttribute.username].Changed
                    || Attributes[SOLNOTECAttribute.password].Changed
                )
                {
                    UsingHTTPS = nd.getBool(SOLNOTECAttribute.useHTTPS);
                    IPIDTag = nd.getString(SOLNOTECAttribute.IPIDTag);
                    TokenValue = nd.getString(SOLNOTECAttribute.bearerToken);

                    Username = nd.getString(SOLNOTECAttribute.username);
                    Password = nd.getString(SOLNOTECAttribute.password);

                    // A fresh helper is made so handlers attached to the previous one are not
                    // added twice, and a fresh client, since a client that has sent a request
                    // takes no new base address.
                    SOLNOTECHttp = new SOLNOTECHttp();
                    HttpClient = new HttpClient();

                    if (isTesting) SOLNOTECHttp.onConsole += onConsole;

                    SOLNOTECHttp.onException        += onException;
                    SOLNOTECHttp.onInvalidConnection += onInvalidLogin;
                    SOLNOTECHttp.onInvalidUri        += onInvalidLogin;

                    var url = (UsingHTTPS ? @"https://" : @"http://")
                        + @"127.0.0.1:" + IPIDTag;

                    onConsole(@"URL: " + url);

                    // Standard Link
                    if (!SOLNOTECHttp.Link(HttpClient, url, 180, @"application/json"))
                    {
                        // A failed link is reported as an invalid URL; the rebuilt buttons are
                        // still published and the apply still ends.
                        invalidURL();
                    }

                    // Headers are cleared before being added so repeated applies do not duplicate
                    // them. Content-Type is no request header (a GET has no content), so the JSON
                    // the device answers is asked for with Accept.
                    SOLNOTECHttp.ClearDefaultHeaders();
                    SOLNOTECHttp.AddDefaultHeader(@"Accept", @"application/json");

                    // A token takes priority; basic login is added only when there is no token and
                    // both username and password are non-empty, otherwise no authorization header
                    // is sent.
                    if (string.IsNullOrEmpty(TokenValue))
                    {
                        if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                        {
                            SOLNOTECHttp.AddBasicAuthetication(Username, Password);
                        }
                    }
                    else
                    {
                        SOLNOTECHttp.AddBearerAuthetication(TokenValue);
                    }
                }

                RaiseDefinitionChangedEvent();

                onEnd();

                FirstBatchCall = false;
            }
            catch (Exception e) { onException("Unable to Apply Configuration Items", e); }

            return handleApplyConfigurationItemsReturn();
        }

        // Build Commands Storage Object
        private void solnotecCommands(int index, string values)
        {
            onConsole($"solnotecCommands: {index} | {values}");

            // The slot is found by position, not by Index, so this relies on _commands holding
            // Index 1 to 10 in order at positions 0 to 9, as the constructor builds it; index
            // comes from the 1..10 loop, so it stays in range.
            var mycommand = _commands[index - 1];
            mycommand.Error = false;

            // An empty entry hides the slot's button.
            if (string.IsNullOrEmpty(values))
            {
                mycommand.Display = false;
                return;
            }

            var parts = values.Split('|');

            // Three parts mean no payload and four mean a payload; any other count marks the slot
            // as an error without touching Command, Icon, URL or Display, so values from an
            // earlier good entry stay in place.
            switch (parts.Length)
            {
                case 3:
                    mycommand.Command = parts[0];
                    mycommand.Icon = parts[1];
                    mycommand.URL = parts[2];
                    mycommand.Payload = string.Empty;
                    mycommand.Display = true;
                    break;

                case 4:
                    mycommand.Command = parts[0];
                    mycommand.Icon = parts[1];
                    mycommand.URL = parts[2];
                    mycommand.Payload = parts[3];
                    mycommand.Display = true;
                    break;

                default:
                    mycommand.Error = true;
                    onConsole($@"Malformed:
{mycommand}");
                    break;
            }
        }

        #endregion

        #region Base Method Overrides

        public override void onClear(string message)
        {
            ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.userFeedback]).Value = message;
        }

        /// <summary>
        /// override from base
        /// </summary>
        public override void onInitialize()
        {
            onConsole($"Initialize, hasError: {_hasError}, initializing: {initializing}, licenseValid: {_license.isLicensed}");

            // Nothing is published while there is an error, while initializing, or without a
            // license; onUpdate repeats this guard.
            if (_hasError || initializing || !_license.isLicensed)
            {
                return;
            }

            // Any malformed slot turns the overall status into the error marker instead of the
            // configured status text.
            var foundError = _commands.Any(x => x.Error);

            // First, start a batch which collects all of the property value changes
            using (base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.hasError]).Value = foundError ? SOLNOTECAttribute.findError : StatusText;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.version]).Value = VersionText;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.IPIDTag]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.userFeedback]).Value = string.Empty;

                // Images
                foreach (var cmd in _commands)
                {
                    ((SOLNOTECProperty<string>)Properties[$"{SOLNOTECAttribute.command}{cmd.Index}Image"]).Value = cmd.Error ? SOLNOTECAttribute.findError : cmd.Icon;
                    ((SOLNOTECProperty<string>)Properties[$"{SOLNOTECAttribute.command}{cmd.Index}Name"]).Value = cmd.Command;
                    ((SOLNOTECProperty<bool>)Properties[$"{SOLNOTECAttribute.command}{cmd.Index}"]).Value = cmd.Display;
                }
            }

            // Set last, so an early return above leaves onUpdate retrying initialization on its
            // next call.
            isInitialized = true;
        }

        /// <summary>
        /// SOLNOTEC Extension onUpdate override
        /// </summary>
        public override void onUpdate()
        {
            onConsole($"Update, hasError: {_hasError}, initializing: {initializing}, licenseValid: {_license.isLicensed}, isEnabled: {isEnabled}, MustEnable: {MustEnable}");

            if (_hasError || initializing || !_license.isLicensed)
            {
                return;
            }

            // Properties are filled once on the first update that passes the guard.
            if (!isInitialized) onInitialize();

            // check enable state of extension
            ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.IPIDTag]).Value = isEnabled ? SOLNOTECAttribute.adminAllowed : string.Empty;
            ((SOLNOTECProperty<string>)Properties[SOLNOTECAttribute.userFeedback]).Value = !isEnabled ? SOLNOTECAttribute.adminDenied : LastExecuted;
        }

        #endregion
    }
}
