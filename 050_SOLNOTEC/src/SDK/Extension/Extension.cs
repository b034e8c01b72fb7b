/*
 * Runs a driver extension that turns up to ten configured text entries into buttons, and each
 * button posts a payload over HTTP. Applying a configuration step reads each entry into one slot
 * of _commands and rebuilds the per-slot actions and events from those slots. Only when the
 * address or credential settings change does it link a fresh HTTP helper and client and set their
 * headers. Pressing a button posts through whichever helper is current, triggers that slot's event
 * and publishes the command's name on the Methods property. onInitialize and onUpdate copy slot
 * and display state onto the tile properties, and do nothing while an error, initialization or a
 * missing license is flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;


namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Slots are numbered 1 to 10 and their keys use the index in hexadecimal, so slot 10 appears
    /// as CommandA, IconA, DisplayA, LineA and EventA.
    /// </summary>
    public class Extension : CPLLCSDKExtension
    {
        private bool _displayLicense;
        /// <summary>
        /// One entry per slot, added in the constructor with Index 1 to 10 in order, so list
        /// position i-1 holds Index i; setCommand and ApplyConfigurationItems rely on that order.
        /// </summary>
        private List<Commands> _commands = new List<Commands>();
        /// <summary>
        /// Name of the last command whose button was pressed; onUpdate shows it on Methods while
        /// the extension is enabled.
        /// </summary>
        private string _methodThatWasCalled = string.Empty;
        private HttpClient _httpClient = new HttpClient();
        private SOLNOTECHttp _httpHelper = new SOLNOTECHttp();
        /// <summary>
        /// Stays true until a configuration apply gets past its early returns and base validation
        /// and reaches its end.
        /// </summary>
        private bool _establishing = true;
        private bool _usesSSL;
        private string _authURL;
        private string _displayName;
        private string _displayIcon;
        private string _authBearerToken;
        private string _authBasicUsername;
        private string _authBasicPassword;

        /// <summary>
        /// Static, so every instance of this extension passes the same device description to the
        /// base class.
        /// </summary>
        private static SOLNOTECBaseDevice dvDevice = new SOLNOTECBaseDevice()
        {
            debugPrefix = "Wildcard HTTP Post:",
            licenseKey = "wildcardhttppost",
            URL = "https://vendor.example",
            isSerial = false,
            isExtension = true,
        };

        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, dvDevice)
        {
            try
            {
                regConfig();
                regProperty();

                // Ten slots, each hidden and free of error until setCommand parses an entry for
                // it.
                for (int i = 1; i < 11; ++i)
                {
                    _commands.Add(new Commands() { Index = i, Display = false, Error = false });
                }

            }
            catch (Exception e) { onException("device.c-01", e); }
        }

        private void regConfig()
        {
            try
            {
                beginExtension(dvDevice);

                nd.addStep("Wildcard");
                nd.addLM(dvDevice.URL);

                nd.addScreen(false, true, false);
                nd.addMissingUI(false, true, false, false, false);
                nd.addBoolean("UsesSSL", "Enable SSL", "Disable on standard HTTP Link", true, true, false);
                nd.addString("AuthorizationURL", "Authorization URL", "Root URL for the authorization server.", string.Empty, true, false);
                nd.addString("AuthorizationBearerToken", "Bearer Token", "Will use over Basic if both populated (config only)", string.Empty, false, false);
                nd.addString("AuthorizationBasicUsername", "Basic Authorization Username", "Used for Basic Authentication (config only)", string.Empty, false, false);
                nd.addString("AuthorizationBasicPassword", "Basic Authorization Password", "Used for Basic Authentication (config only)", string.Empty, false, false);
                nd.addString("DisplayName", "Display Name", "Name shown for this extension", "HTTP Post", true, false);
                nd.addString("DisplayIcon", "Display Icon", "Icon shown for this extension", "Default", true, false);

                for (int i = 1; i < 11; ++i)
                {
                    // Setting keys use the same hexadecimal suffix as the slots, so i = 10 gives
                    // the key CommandA with the label Command 10:.
                    nd.addString(string.Format("Command{0:X}", i), string.Format("Command {0}:", i), string.Empty, string.Empty, false, false);
                }

                nd.addCrestronIcons();
                nd.addSaveEnabled();

                endExtension(dvDevice, ApplyConfigurationItems);
            }
            catch (Exception e) { onException("device.rc-01", e); }
        }

        private void regProperty()
        {
            try
            {
                onConsole("device.rp-01");

                establishPropertiesMain();

                // Methods carries the last pressed command's name, a message from onClear, or the
                // disabled marker from onUpdate.
                Properties["Methods"] = new SOLNOTECProperty<string>(this, "Methods", null, null, null, null, false, true, false);

                // The tile's icon, name and enabled texts that onInitialize and onUpdate write.
                foreach (string key in new[] { "Error", "Status", "Enabled" })
                {
                    Properties[key] = new SOLNOTECProperty<string>(this, key, null, null, null, null, false, true, false);
                }

                // Per-slot properties that onInitialize fills from _commands; their keys must
                // match the hexadecimal names written there.
                for (int i = 1; i < 11; i++)
                {
                    Properties[string.Format("Icon{0:X}", i)] = new SOLNOTECProperty<string>(this, string.Format("Icon{0:X}", i), null, null, null, null, false, true, false);
                    Properties[string.Format("Command{0:X}", i)] = new SOLNOTECProperty<string>(this, string.Format("Command{0:X}", i), null, null, null, null, false, true, false);
                    Properties[string.Format("Display{0:X}", i)] = new SOLNOTECProperty<bool>(this, string.Format("Display{0:X}", i), null, null, null, null, false, true, false);
                }
            }
            catch (Exception e) { onException("device.rp-01", e); }
        }

        private bool displayLicense
        {
            get { return _displayLicense; }
        }

        private void setDisplayLicense(bool state)
        {
            _displayLicense = state;
        }

        /// <summary>
        /// Rebuilds both actions of every slot: each is removed first, so a slot that is now hidden
        /// loses its buttons and a repeated apply adds no second copy, and then both are recreated
        /// only for slots with Display set.
        /// </summary>
        private void establishActionsEnableDisable()
        {
            onConsole("device.ea-01");

            establishActionsEnableDisable("GenericUI");

            foreach (Commands command in _commands)
            {
                if (Actions.ContainsKey(string.Format("Line{0:X}", command.Index)))
                {
                    Actions[string.Format("Line{0:X}", command.Index)].Remove();
                }
                if (Actions.ContainsKey(string.Format("Command{0:X}", command.Index)))
                {
                    Actions[string.Format("Command{0:X}", command.Index)].Remove();
                }

                if (command.Display)
                {
                    // Both actions call onMethodCalled with the slot's Index, not its list
                    // position; the SQ action also carries the command text.
                    SOLNOTECAction.SQ(this, Actions, string.Format("Line{0:X}", command.Index), command.Command).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((methodThatWasCalled, parameters) =>
                    {
                        onMethodCalled(command.Index);
                    });

                    SOLNOTECAction.UI(this, Actions, string.Format("Command{0:X}", command.Index)).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((methodThatWasCalled, parameters) =>
                    {
                        onMethodCalled(command.Index);
                    });
                }
            }
        }
        private string methodThatWasCalled
        {
            get { return _methodThatWasCalled; }
        }

        private void setMethodThatWasCalled(string methodName)
        {
            _methodThatWasCalled = methodName;
        }

        private void onMethodCalled(int commandEntryIndex)
        {
            try
            {
                onConsole(string.Format("device.mc-01: Calling Method.. {0}", commandEntryIndex));

                // Looks the slot up by Index, so an index without an entry returns without posting
                // or raising anything.
                Commands commandEntry = _commands.Find(p => p.Index == commandEntryIndex);
                if (commandEntry == null)
                {
                    return;
                }

                // The post is fire-and-forget, so the event and the Methods update follow whether
                // or not the request succeeds. The payload is sent as written (JSON text).
                httpHelper.postNoResponseContent(commandEntry.URL, commandEntry.Payload, 3);

                // The event exists because actions and events are both created only for slots with
                // Display set, from the same _commands state.
                Events[string.Format("Event{0:X}", commandEntry.Index)].Trigger();
                setMethodThatWasCalled(commandEntry.Command);
                ((SOLNOTECProperty<string>)Properties["Methods"]).Value = methodThatWasCalled;
            }
            catch (Exception e) { onException("device.mc-02", e); }
        }

        /// <summary>
        /// Rebuilds each slot's event the same way as the actions: it is removed, then recreated
        /// only for displayed slots, with a null command name replaced by an empty string.
        /// </summary>
        private void establishEventsEnableDisable()
        {
            onConsole("device.ee-01");

            establishEventsEnableDisable("GenericUI");

            foreach (Commands command in _commands)
            {
                SOLNOTECEvent.Remove(this, Events, string.Format("Event{0:X}", command.Index));

                if (command.Display)
                {
                    Events[string.Format("Event{0:X}", command.Index)] = new SOLNOTECEvent(this, string.Format("Event{0:X}", command.Index), command.Command ?? string.Empty, true);
                }
            }
        }

        private bool usesSSL
        {
            get { return _usesSSL; }
        }

        private void setUsesSSL(bool state)
        {
            _usesSSL = state;
        }

        private string authURL
        {
            get { return _authURL; }
        }

        private void setAuthURL(string url)
        {
            _authURL = url;
        }

        private string displayName
        {
            get { return _displayName; }
        }

        private void setDisplayName(string name)
        {
            _displayName = name;
        }

        private string displayIcon
        {
            get { return _displayIcon; }
        }

        private void setDisplayIcon(string icon)
        {
            _displayIcon = icon;
        }

        private string authBearerToken
        {
            get { return _authBearerToken; }
        }

        private void setAuthBearerToken(string token)
        {
            _authBearerToken = token;
        }

        private string authBasicUsername
        {
            get { return _authBasicUsername; }
        }

        private void setAuthBasicUsername(string uname)
        {
            _authBasicUsername = uname;
        }

        private string authBasicPassword
        {
            get { return _authBasicPassword; }
        }

        private void setAuthBasicPassword(string pword)
        {
            _authBasicPassword = pword;
        }

        private HttpClient httpClient
        {
            get { return _httpClient; }
        }

        private void setHttpClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// onMethodCalled posts through whichever helper is current, so presses before the first
        /// relink use the helper created with the field.
        /// </summary>
        private SOLNOTECHttp httpHelper
        {
            get { return _httpHelper; }
        }

        private void setHttpHelper(SOLNOTECHttp httpHelper)
        {
            _httpHelper = httpHelper;
        }

        private bool establishing
        {
            get { return _establishing; }
        }

        private void setEstablishing(bool state)
        {
            _establishing = state;
        }

        /// <summary>
        /// Returns null without touching any state for a call with no step id or for an ApplyOnly
        /// action. Otherwise base validation runs first and its errors are returned before anything
        /// is read. On success the display texts and all ten entries are read, actions, events and
        /// the enable state are rebuilt, and the HTTP link is rebuilt only when needed. An
        /// exception is reported and the method still returns
        /// handleApplyConfigurationItemsReturn().
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems
        (
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            IDictionary<string,
                System.Nullable<DriverEntityValue>> values
        )
        {
            try
            {
                onConsole(string.Format("device.ci-01: Action({0})", action));

                if (stepId == "##NoStepId")
                {
                    return null;
                }

                if (action == DataDrivenConfigurationController.ApplyConfigurationAction.ApplyOnly)
                {
                    return null;
                }

                ConfigurationItemErrors cie = base.ApplyConfigurationItems(action, stepId, values);
                if (cie != null)
                {
                    return cie;
                }

                setDisplayName(nd.getString("DisplayName"));
                setDisplayIcon(nd.getString("DisplayIcon"));

                for (int i = 1; i < 11; ++i)
                {
                    string commandEntry = nd.getString(string.Format("Command{0:X}", i));
                    // Entry i goes to list position i-1, which holds the slot with Index i.
                    setCommand(i - 1, commandEntry);
                }

                // Rebuilt only after every slot is parsed, since both builders read Display and
                // Command from _commands.
                establishActionsEnableDisable();
                establishEventsEnableDisable();
                establishEnableDisableState();

                // The connection is rebuilt only when the scheme or an authorization field changes.
                if (Attributes["AuthorizationURL"].Changed
                    || Attributes["UsesSSL"].Changed
                    || Attributes["AuthorizationBearerToken"].Changed
                    || Attributes["AuthorizationBasicUsername"].Changed
                    || Attributes["AuthorizationBasicPassword"].Changed)
                {
                    setUsesSSL(nd.getBool("UsesSSL"));
                    setAuthURL(nd.getString("AuthorizationURL"));
                    setAuthBearerToken(nd.getString("AuthorizationBearerToken"));
                    setAuthBasicUsername(nd.getString("AuthorizationBasicUsername"));
                    setAuthBasicPassword(nd.getString("AuthorizationBasicPassword"));

                    // A new helper is created each time, so the handlers below attach only to this
                    // instance and do not pile up, and a new client, since a client that has sent a
                    // request takes no new base address.
                    setHttpHelper(new SOLNOTECHttp());
                    setHttpClient(new HttpClient());

                    if (isTesting)
                    {
                        httpHelper.onConsole += new Action<string>(onConsole);
                    }

                    httpHelper.onException += new Action<string, Exception>(onException);

                    httpHelper.onInvalidConnection += new Action(onInvalidLogin);
                    httpHelper.onInvalidUri += new Action(onInvalidLogin);

                    string linkType = usesSSL ? "HTTPS" : "HTTP";
                    string address = linkType + "://" + authURL;
                    onConsole("Setting the URL at " + address);

                    // A link that fails is reported as an invalid URL; the rebuilt buttons are
                    // still published and the apply still ends.
                    if (!httpHelper.Link(httpClient, address, 180, "application/json"))
                    {
                        invalidURL();
                    }

                    httpHelper.ClearDefaultHeaders();
                    httpHelper.AddDefaultHeader("Accept", "application/json");

                    // A bearer token wins over Basic. Basic is added only when both username and
                    // password are non-empty, and with neither only the Accept header is set.
                    if (string.IsNullOrEmpty(authBearerToken))
                    {
                        if (!string.IsNullOrEmpty(authBasicUsername) && !string.IsNullOrEmpty(authBasicPassword))
                        {
                            httpHelper.AddBasicAuthetication(authBasicUsername, authBasicPassword);
                        }
                    }
                    else
                    {
                        httpHelper.AddBearerAuthetication(authBearerToken);
                    }
                }

                // Raised after actions, events and properties have been rebuilt, so the change
                // follows the new set.
                RaiseDefinitionChangedEvent();

                onEnd();

                // Reached only when the apply passed base validation and finished without an
                // exception.
                setEstablishing(false);
            }
            catch (Exception e) { onException("device.ci-02", e); }
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Parses an entry of the form command|icon|url or command|icon|url|payload into list
        /// position slot, which runs from 0 to 9. For example, Open|Door|host/open gives Command
        /// Open, Icon Door, URL host/open and an empty Payload, and a fourth field of {} sets
        /// Payload to {}. Any other field count, including a payload that itself contains a pipe,
        /// marks the slot as an error.
        /// </summary>
        private void setCommand(int slot, string command)
        {
            onConsole(string.Format("device.sc-01: Setting Command ({0}) with CommandString ({1})", slot, command));

            // A new entry clears an earlier error, and an empty one hides the slot.
            _commands[slot].Error = false;
            if (string.IsNullOrEmpty(command))
            {
                _commands[slot].Display = false;
                return;
            }

            string[] data = command.Split(new char[] { '|' });

            switch (data.Length)
            {
                case 3:
                    _commands[slot].Command = data[0];
                    _commands[slot].Icon = data[1];
                    _commands[slot].URL = data[2];
                    _commands[slot].Payload = string.Empty;
                    _commands[slot].Display = true;
                    break;
                case 4:
                    _commands[slot].Command = data[0];
                    _commands[slot].Icon = data[1];
                    _commands[slot].URL = data[2];
                    _commands[slot].Payload = data[3];
                    _commands[slot].Display = true;
                    break;
                default:
                    // Display keeps its previous value.
                    _commands[slot].Error = true;
                    onConsole(string.Format("device.sc-02: Command Error.. {0}", _commands[slot]));
                    break;
            }
        }

        /// <summary>
        /// Shows the given message on Methods in place of the last command name; onUpdate writes
        /// Methods again when it gets past its checks.
        /// </summary>
        public override void onClear(string message)
        {
            ((SOLNOTECProperty<string>)Properties["Methods"]).Value = message;
        }

        /// <summary>
        /// Copies every slot into its Icon, Command and Display properties in one batched update,
        /// then marks the extension initialized so onUpdate does not call this again.
        /// </summary>
        public override void onInitialize()
        {
            onConsole(string.Format("device.oi-01: _hasError ({0}), initializing ({1}), isLicensed ({2})", _hasError, initializing, _license.isLicensed));

            // do not process when one of these conditions are met
            if (_hasError == true || initializing == true || _license.isLicensed == false)
            {
                return;
            }

            // One failed slot is enough for the Error property to read NO instead of the display
            // icon; each failed slot also shows NO as its own icon.
            bool anyCommandFailed = _commands.Any(c => c.Error == true);

            using (PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties["Error"]).Value = anyCommandFailed ? "NO" : displayIcon;
                ((SOLNOTECProperty<string>)Properties["Status"]).Value = displayName;
                ((SOLNOTECProperty<string>)Properties["Methods"]).Value = string.Empty;

                foreach (Commands command in _commands)
                {
                    ((SOLNOTECProperty<string>)Properties[string.Format("Icon{0:X}", command.Index)]).Value = command.Error ? "NO" : command.Icon;
                    ((SOLNOTECProperty<string>)Properties[string.Format("Command{0:X}", command.Index)]).Value = command.Command;
                    ((SOLNOTECProperty<bool>)Properties[string.Format("Display{0:X}", command.Index)]).Value = command.Display;
                }
            }

            isInitialized = true;
        }

        /// <summary>
        /// Runs onInitialize on first use, then writes the enabled marker and either the disabled
        /// marker or the last command name; when disabled, Enabled is empty and Methods reads
        /// ~DISABLED~.
        /// </summary>
        public override void onUpdate()
        {
            onConsole(string.Format("device.ou-01: _hasError ({0}), initializing ({1}), isLicensed ({2}), isEnabled ({3}), displayLicense ({4})", _hasError, initializing, _license.isLicensed, isEnabled, displayLicense));

            // do not process when one of these conditions are met
            if (_hasError == true || initializing == true || _license.isLicensed == false)
            {
                return;
            }

            if (isInitialized == false)
            {
                onInitialize();
            }

            ((SOLNOTECProperty<string>)Properties["Enabled"]).Value = isEnabled ? "~ENABLED~" : string.Empty;
            ((SOLNOTECProperty<string>)Properties["Methods"]).Value = isEnabled == false ? "~DISABLED~" : this.methodThatWasCalled;
        }
    }
}
