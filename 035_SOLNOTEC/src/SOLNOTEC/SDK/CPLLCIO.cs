/*
 * Builds a step-by-step configuration definition for a Crestron data-driven configuration
 * controller, then reads back the values the controller reports. The establish methods start a
 * step and add items to it, while the add methods append items to whichever step was added last.
 * Each item is added to one shared steps definition, and most also register a typed attribute
 * under the item id in the caller's dictionary. Update copies incoming entity values into those
 * attributes, and the get accessors read them back by id. Static helpers overwrite item values
 * from fill-ins or by key, or push a single value to the controller.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// An instance wraps one attributes dictionary and one steps definition, and every add method
    /// changes both, so one instance describes one driver's configuration screens.
    /// </summary>
    public class CPLLCIO
    {
        //These are the actions to allow the SDK to log information on the console and exceptions that occurred to the journal
        public Action<string> onConsole;
        /// <summary>
        /// Both callbacks are invoked with the null-conditional operator, so leaving either one
        /// unset silently drops Update's console dump or its exception report.
        /// </summary>
        public Action<string, Exception> onException;

        //Stores the controller arguments, which are messaged back and forth from the controller. We have to use the same instance for communication, thus why it is a property
        private DataDrivenConfigurationControllerArgs ControllerArgs { get; set; }
        /// <summary>
        /// Both constructors build NewArgs around the Steps definition that the add methods fill in
        /// later; ControllerArgs is set only by the second constructor and stays null with the
        /// first.
        /// </summary>
        private DataDrivenConfigurationControllerArgs NewArgs { get; set; }

        //The controller arguments built from the steps defined here
        public DataDrivenConfigurationControllerArgs Args
        {
            get { return NewArgs; }
        }

        //This is the actual controller, you will/may need it for referencing
        public DataDrivenConfigurationController ConfigurationController { get; set; }

        //Stores the definitions of all the steps
        private ConfigurationStepsDefinition Steps { get; set; }

        //We add objects to this dictionary based on their key values from the identifiers on the steps
        //This allows us to query the dictionary after .Update is called to get the value of each value!
        private Dictionary<string, ICPLLCAttribute> Attributes { get; set; }

        /// <summary>
        /// Constructor allowing us to start the SDK and pass the type and id and logger, just creates a default set of controller arguments for us
        /// </summary>
        public CPLLCIO(Dictionary<string, ICPLLCAttribute> attributes, string model, string id, IComponentLogger logger)
        {
            try
            {
                // No incoming args exist here, so the transport items, condition lookup and
                // transformation lookup are passed as null. Any exception is swallowed and can
                // leave Steps or NewArgs unset, in which case Args returns null.
                ControllerArgs = null;
                // The dictionary is stored by reference, so every attribute registered by the add
                // methods also appears in the caller's dictionary.
                Attributes = attributes;
                // Both lists start empty and FirstStep starts null; the first addStep call sets
                // FirstStep.
                Steps = new ConfigurationStepsDefinition() { Items = new List<ConfigurationItemDefinition>(), Steps = new List<ConfigurationStepDefinition>(), FirstStep = null };
                NewArgs = new DataDrivenConfigurationControllerArgs(model, id, Steps, null, null, null, logger);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Constructor taking the configuration controller arguments
        /// </summary>
        public CPLLCIO(Dictionary<string, ICPLLCAttribute> attributes, DataDrivenConfigurationControllerArgs cfg)
        {
            ControllerArgs = cfg;
            Attributes = attributes;
            Steps = new ConfigurationStepsDefinition() { Items = new List<ConfigurationItemDefinition>(), Steps = new List<ConfigurationStepDefinition>(), FirstStep = null };
            // Model, id, transport items, lookups and logger come from the incoming args, while
            // the step definitions are replaced by the fresh empty Steps. A null cfg throws
            // NullReferenceException here, because nothing in this constructor catches it.
            NewArgs = new DataDrivenConfigurationControllerArgs(ControllerArgs.DeviceModel, ControllerArgs.ControllerId, Steps, ControllerArgs.TransportConfigurationItems, ControllerArgs.ConditionLookup, ControllerArgs.TransformationLookup, ControllerArgs.Logger);
        }

        ///Define some immutable string arrays to represent the dropdown options, these are our dropdown definitions
        private static readonly string[] protocols = { "RS232", "RS422", "RS485" };
        /// <summary>
        /// The baud options are strings. establishSerial's default of 9600 goes through the long
        /// overload of createDropdown, which formats it as "9600" so that it matches an entry here.
        /// </summary>
        private static readonly string[] bauds = { "300", "600", "1200", "1800", "2400", "3600", "4800", "7200", "9600", "14400", "19200", "28800", "38400", "57600", "115200" };
        private static readonly string[] databits = { "7", "8" };
        private static readonly string[] stopbits = { "1", "2" };
        private static readonly string[] parity = { "None", "Odd", "Even", "Zero" };
        private static readonly string[] softwareHandshakes = { "None", "XON", "XONT", "XONR" };
        private static readonly string[] hardwareHandshakes = { "None", "RTS", "CTS", "RTSCTS" };
        /// <summary>
        /// Empty option list, used for the Com Port dropdown.
        /// </summary>
        private static readonly string[] empty = new string[] { };
        /// <summary>
        /// Used as the description of the item that addDevelopedBy creates, while githubURL becomes
        /// that item's value.
        /// </summary>
        private static string streamURL = "https://driver-vendor.example/SDK/Modules/stream/";
        private static string githubURL = "https://github.com/example-user/Crestron-SDK-Framework";
        /// <summary>
        /// Holds the configuration items last passed to fillIn
        /// </summary>
        private static List<ConfigurationItemDefinition> items = null;

        /// <summary>
        /// Update the local values based on the entity model provided, call this method from UpdateValues
        /// </summary>
        public void Update(IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                //Step 1 - Reset our flags to have no updates
                foreach (KeyValuePair<string, ICPLLCAttribute> entry in Attributes)
                {
                    // Every attribute's Changed flag is cleared before any value is applied,
                    // including attributes that have no entry in values.
                    entry.Value.Changed = false;
                }

                //Step 2 - For each value that changes, parse it!
                //You can alternatively call values.ContainsKey in order to only iterate over single entries
                foreach (var entry in values)
                {
                    // Keys with no registered attribute are skipped, and so are entries whose
                    // nullable DriverEntityValue is null. Each remaining key writes only its own
                    // attribute, so the order of entries does not matter.
                    if (Attributes.ContainsKey(entry.Key) && entry.Value != null)
                    {
                        // The cast target comes from the attribute's Type, so the attribute must
                        // have been created with the matching generic argument. Otherwise the
                        // InvalidCastException is caught below, and the remaining entries are not
                        // applied.
                        switch (Attributes[entry.Key].Type)
                        {
                            case PropertyTypes.String:
                                ((SOLNOTECAttribute<string>)Attributes[entry.Key]).Value = entry.Value.Value.GetValue<string>();
                                break;
                            case PropertyTypes.Double:
                                ((SOLNOTECAttribute<double>)Attributes[entry.Key]).Value = entry.Value.Value.GetValue<double>();
                                break;
                            // All three integer widths are read as long, which matches the
                            // SOLNOTECAttribute<long> that addNumber and the long dropdown
                            // overload register.
                            case PropertyTypes.Int16:
                            case PropertyTypes.Int32:
                            case PropertyTypes.Int64:
                                ((SOLNOTECAttribute<long>)Attributes[entry.Key]).Value = entry.Value.Value.GetValue<long>();
                                break;
                            case PropertyTypes.Boolean:
                                ((SOLNOTECAttribute<bool>)Attributes[entry.Key]).Value = entry.Value.Value.GetValue<bool>();
                                break;
                        }
                    }
                }

                //Some extra code to write to the console all the values, this is helpful for determining what needs resending to the device in ProcessRequestFromDeviceAsync
                foreach (var key in Attributes.Keys.OrderBy(o => o))
                {
                    // Keys are sorted, so the dump lists every attribute alphabetically, changed
                    // or not. Each line uses the attribute's own string formatting.
                    onConsole?.Invoke(string.Format("{0}", Attributes[key]));
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Exception occurred while updating configuration!", ex);
            }
        }

        /// <summary>
        /// Adds a Step by Step ID - useful for syncing a next step to the immediate one above it.
        /// Steps help to organize the programming screens in Crestron Toolbox, very similar to wizard!
        /// </summary>
        public ConfigurationStepDefinition addStep(string step)
        {

            //If this is the first step we added, save it so we know where to start!
            if (Steps.Steps.Count == 0)
            {
                // The first step added becomes the entry point of the step chain.
                Steps.FirstStep = step;
            }

            //Create a new step, set it to have no next step yet
            var newStep = new ConfigurationStepDefinition() { Items = new List<string>(), StepId = step, NextStep = null };

            //Adds the step to our list!
            Steps.Steps.Add(newStep);
            //Update the next step on the last one to this one!
            var last = Steps.Steps.Count;


            // Example: addStep("A") on an empty list gives last 1 and sets FirstStep to "A". A
            // following addStep("B") gives last 2 and sets Steps[0].NextStep to "B", so the steps
            // chain in the order they are added.
            if (last == 1)
            {
                Steps.FirstStep = step;
            }
            else
            {
                 Steps.Steps[last - 2].NextStep = step;
            }
            // Callers may ignore the returned step, because addItem attaches later items to the
            // most recently added step.
            return newStep;
        }

        /// <summary>
        /// Adds a step defining the IP address and the IP port inputs
        /// </summary>
        public void establishIP(string ipAddress, int ipPort)
        {
            // Both items land in this new step, and the port item is limited to the range 1
            // through 65535.
            addStep("Establish IP");
            addString("IP Address", "IP Address", "Value used to populate the device IP Address in the configuration", ipAddress);
            var port = addNumber("IP Port", "IP Port", "Value used to populate the device IP Port in the configuration", ipPort);
            port.MaxValue = 65535;
            port.MinValue = 1;
        }

        /// <summary>
        /// Calls establishIP and creates two more inputs for the username and password in the same step
        /// </summary>
        public void establishIP(string ipAddress, int ipPort, string username, string password)
        {
            // Username and password are appended to the Establish IP step that the two-argument
            // overload created; the password is required and masked.
            this.establishIP(ipAddress, ipPort);
            addString("Username", "Username", "Value used to populate the device Username in the configuration", username);
            addString("Password", "Password", "Value used to populate the device Password in the configuration", password, true, true);
        }

        /// <summary>
        /// Establish Serial example, which is a dropdown and dropdowns show an array of available values to choose from
        /// </summary>
        public void establishSerial(long baud = 9600, long databits = 8, long stopbits = 1, string parity = "None")
        {
            addStep("Establish Serial");
            // Com Port has no title and no options, and it is required but editable. The seven
            // dropdowns after it are read-only and optional, and because Persistent follows
            // Required they are not persistent either.
            createDropdown("Com Port", string.Empty, string.Empty, "Select Port", true, false, empty);
            this.createDropdown("Protocol", "Protocol", CPLLCIO.protocols[0], "Protocol", false, true, CPLLCIO.protocols);
            // baud, databits and stopbits are long, so the long overload is chosen: the attribute
            // is SOLNOTECAttribute<long> and the value is stored as Number text, such as "9600".
            this.createDropdown("Baud Rate", "Baud Rate", baud, "Baud Rate", false, true, CPLLCIO.bauds);
            this.createDropdown("Data Bits", "Data Bits", databits, "Data Bits", false, true, CPLLCIO.databits);
            this.createDropdown("Stop Bits", "Stop Bits", stopbits, "Stop Bits", false, true, CPLLCIO.stopbits);
            this.createDropdown("Parity Type", "Parity Type", parity, "Parity Type", false, true, CPLLCIO.parity);
            this.createDropdown("Hardware Handshake", "Hardware Handshake", "None", "Hardware Handshake", false, true, CPLLCIO.hardwareHandshakes);
            this.createDropdown("Software Handshake", "Software Handshake", "None", "Software Handshake", false, true, CPLLCIO.softwareHandshakes);
        }

        /// <summary>
        /// Establishes the LM setup, really only matters for Crestron Home processors.
        /// </summary>
        public void establishLM(string url = "https://driver-vendor.example")
        {
            addStep("Establish LM");
            this.addLM(url);
        }

        /// <summary>
        /// Adds an LM Logo input that defines a web link
        /// </summary>
        public void addLM(string URL = "https://driver-vendor.example")
        {
            // The URL item registers no attribute, and the string item registers a string
            // attribute. The URL item shows its display text in place of the link.
            this.addURL("LM Logo", string.Empty, "LM Settings (does not work in controller examples)", URL, "Open Link");
            this.addString("LM DriverIcon16", string.Empty, "LM DriverIcon16 (does not work in controller examples)", string.Empty, false, false);
        }

        public void addCrestronIcons()
        {
            // Like every addURL item, this one joins the current step without an attribute, so
            // getString returns empty for this id.
            this.addURL("Lightbulb 16x16 Icon", string.Empty, "Add to Device Driver Source Code", "https://driver-vendor.example/SDK/Modules/stream/bulb16.png", "bulb 16");
        }

        public void addScreen(bool home = false, bool room = true, bool dummy = false)
        {
            // Both items go into the current step and register bool attributes under the ids Home
            // Screen and Room Screen, which addMissingUI checks later.
            addBoolean("Home Screen", "Creates Home Screen Lights", "Enables a room light in the home screen or creates a new set with a dummy.", home);
            addBoolean("Room Screen", "Creates Room Screen Lights", "Creates a room light based on the name of $roomName", room);
        }

        public void addClick(bool click = true)
        {
            addBoolean("Add Click", "Add osSig DInput Click Events ", "Enables the OSSig Digital Click Events as Button Presses.", click);
        }

        public void addTileOnly(bool onlyTile = false)
        {
            addBoolean("Only Tile", "Add UI Only (no dInput)", "Enables only tile interaction with no dInput slot allocation", onlyTile);
        }


        public void addFeedback(bool click = false)
        {
            addBoolean("Add Feedback", "Add Tile Feedback Events ", "Enables the OSSig Digital and Analog ontrol UI Feedback Events.", click);
        }

        public void addAuto(string text, bool auto = false)
        {
            // text appears as given in the title and lowercased in the description. For example,
            // "Door" gives "Automatically Close Door" and "Enables door to be opened/closed...". A
            // null text throws at ToLower. A hidden Data:CloseTime item with the value 5 is then
            // added.
            addBoolean("Auto Close", "Automatically Close " + text, "Enables " + text.ToLower() + " to be opened/closed automatically through sensors.", auto);
            addSaveAutoClose();
        }

        public void addTransition(int open = 5, int close = 5)
        {
            // Both values are registered as long attributes, and this overload sets no minimum or
            // maximum.
            addNumber("Open Time (s)", "Transition Open Time (Sec.)", "Time for the shade to go fully open or fully closed (when no UI Percentage)", open);
            addNumber("Close Time (s)", "Transition Close Time (Sec.)", "Time for the shade to go fully open or fully closed (when no UI Percentage)", close);
        }

        public void addStop(bool stop = false)
        {
            addBoolean("Add Stop", "Add Stop Button Presses ", "Enables the OSSig Digital Click Events as Button Presses.", stop);
        }

        public void addControlsTitle(string title)
        {
            addString("Controls Title", "Tile Call Titles/Text", "Title that all the on screen call buttons will use as tile text", title);
        }

        public void addControlsOpen(string icon, string text, string ui, string uiFeedback)
        {
            // The ids are fixed for each method, and text only shapes titles and descriptions. A
            // second call re-registers the same ids and adds further items that carry them.
            addString("Open Icon", text + " Icon", "Configure the tile icon to use for " + text, icon);
            addString("Open Text", text + " Text", "Configure the tile text to use for " + text + " (shown on the tile)", ui);
            addString("Open Feedback", text + " Feedback", "Configure the tile feedback name to use for " + text, uiFeedback);
        }
        public void addControlsClose(string icon, string text, string ui, string uiFeedback)
        {
            addString("Close Icon", text + " Icon", "Configure the tile icon to use for " + text, icon);
            addString("Close Text", text + " Text", "Configure the tile text to use for " + text + " (shown on the tile)", ui);
            addString("Close Feedback", text + " Feedback", "Configure the tile feedback name to use for " + text, uiFeedback);
        }
        public void addControlsStop(string icon, string text, string ui, string uiFeedback)
        {
            addString("Stop Icon", text + " Icon", "Configure the tile icon to use for " + text, icon);
            addString("Stop Text", text + " Text", "Configure the tile text to use for " + text + " (shown on the tile)", ui);
            addString("Stop Feedback", text + " Feedback", "Configure the tile feedback name to use for " + text, uiFeedback);            
        }

        public void addPolling(int seconds = 0)
        {
            // Registered as a long attribute holding the given number of seconds; the default of 0
            // is written as "0".
            addNumber("Polling Time", "Polling Delay (Sec.)", "If needed, settings to poll sources at an interval so that it logs in device.log.  Seconds added here for reference only and to replace when building.", seconds);
        }

        public void addPinCode(bool isRequired = false)
        {
            // The pin code starts empty and is optional unless isRequired is true. The max
            // attempts item defaults to 10 and is always required.
            addString("Pin Code", "Pin Code", "Enter the pin code (There is some value which crestron created a user experience but you need some input.", string.Empty, isRequired);
            this.addNumber("Pin Code Max", "Pin Code Max Attempts", "Option to default to 10 if you do not wish to enter a new value.", 10);
        }

        public void addSaveEnabled()
        {
            // Data: ids create hidden items, and the update methods below send new values for
            // those same ids through the controller.
            this.addData<bool>("Data:Enabled", true);
        }

        public void addSavePinCode()
        {
            this.addData<string>("Data:PinCode", "");
        }

        public void addSaveState()
        {
            this.addData<bool>("Data:State", false);
        }

        public void addSaveAutoClose()
        {
            // typeof(long).Name is Int64, so addData maps this item to ValueType Number with the
            // default text "5".
            this.addData<long>("Data:CloseTime", 5);
        }

        public void updateSaveEnabled(bool state )
        {
            // ConfigurationController must be assigned before these calls. SaveValue only takes
            // strings, so a bool is sent as "True" or "False".
            SaveValue(this.ConfigurationController, "Data:Enabled", string.Format("{0}", state));
        }
        public void updateSavePinCode(string code)
        {
            // A null code is sent as an empty string.
            SaveValue(this.ConfigurationController, "Data:PinCode", code ?? string.Empty);
        }
        public void updateSaveState(bool state)
        {
            SaveValue(this.ConfigurationController, "Data:State", string.Format("{0}", state));
        }
        public void updateSaveAutoClose(long units)
        {
            SaveValue(this.ConfigurationController, "Data:CloseTime", string.Format("{0}", units));
        }

        public void addMissingUI(bool home = false, bool room = true, bool click = false, bool feedback = false, bool tile = false)
        {
            // Each id is added as a hidden data item only if no attribute with that id exists yet.
            // Ids already registered by addScreen, addClick, addFeedback or addTileOnly keep their
            // visible items.
            this.addD<bool>("Home Screen", home);
            this.addD<bool>("Room Screen", room);
            this.addD<bool>("Add Click", click);
            this.addD<bool>("Add Feedback", feedback);
            this.addD<bool>("Only Tile", tile);
        }

        private void addD<T>(string key, T value)
        {
            if (!Attributes.ContainsKey(key))
            {
                this.addData<T>(key, value);
            }
        }
        public void addLogin(string username = "", string password = "", string udesc = "Username", string pdesc = "Password", bool required = true)
        {
            // required applies to both items, and only the password is masked.
            addString("Username", "Username", udesc, username, required, false);
            addString("Password", "Password", pdesc, password, required, true);
        }

        public void establishLMRequired()
        {
            addStep("Establish LM Required");
            // A message box item carries no value and registers no attribute; it has only title
            // and description text.
            this.addMessageBox("Establish LM Required", "Level Master Required For This SDK", "You must use a version of Crestron Home OS and then correctly configure SIMPL within Crestron Home OS in order to utilize this driver.");
        }

        public void establishDevelopedBy()
        {
            this.addStep("Establish Developed By");
            this.addDevelopedBy();
        }

        public void addDevelopedBy()
        {
            // The stream address becomes the description and the repository address becomes the
            // value, which is shown as "Open Link".
            this.addURL("Built For Support SDK", "Built For Support SDK", streamURL, githubURL, "Open Link");
        }

        public ConfigurationItemDefinition addBoolean(string id, string title, string description, bool value, bool required = true, bool masked = false)
        {
            // Registering an id again replaces its attribute with a fresh one. Example: a value of
            // true is written as DefaultValue and CurrentValue "Yes".
            Attributes[id] = new SOLNOTECAttribute<bool>(id);
            return createItem(id, title, description, value ? "Yes" : "No", "Boolean", "Textbox", required, masked);
        }

        /// <summary>
        /// Delegates to the overload below, which registers the attribute again, and then applies
        /// the range. For example, min 1 and max 65535 suits a port.
        /// </summary>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, int min, int max, bool required = true, bool masked = false)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            ConfigurationItemDefinition item = addNumber(id, title, description, value, required, masked);
            item.MaxValue = max;
            item.MinValue = min;
            return item;
        }

        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, bool required = true, bool masked = false)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            return createItem(id, title, description, string.Format("{0}", value), "Number", "Textbox", required, masked);
        }

        /// <summary>
        /// usage replaces the Textbox usage context, and the item is always required and unmasked.
        /// </summary>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, string usage)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            return createItem(id, title, description, string.Format("{0}", value), "Number", usage, true);
        }

        public ConfigurationItemDefinition addString(string id, string title, string description, string value, string usage)
        {
            Attributes[id] = new SOLNOTECAttribute<string>(id);
            return createItem(id, title, description, value, "String", usage);
        }

        public ConfigurationItemDefinition addString(string id, string title, string description, string value, bool required = true, bool masked = false)
        {
            Attributes[id] = new SOLNOTECAttribute<string>(id);
            return createItem(id, title, description, value, "String", "Textbox", required, masked);
        }

        public ConfigurationItemDefinition addData<T>(string id, T value)
        {
            Attributes[id] = new SOLNOTECAttribute<T>(id);
            string type = "String";
            // The switch uses the CLR type name: long maps to Int64 and then Number, bool to
            // Boolean, and double to Number. Every other type, string included, falls to String.
            switch (typeof(T).Name)
            {
                case "Int16":
                case "Int32":
                case "Int64":
                    type = "Number";
                    break;
                case "Boolean":
                    type = "Boolean";
                    break;
                case "Double":
                    type = "Number";
                    break;
                default:
                    type = "String";
                    break;
            }
            return createHidden(id, value, type);
        }

        public ConfigurationItemDefinition addURL(string id, string title, string description, string value, string display)
        {
            ConfigurationItemDefinition item = createItem(id, title, description, value, "String", "Url", true);
            // CurrentValueDisplayOverride holds the text shown in place of the stored value. No
            // attribute is registered for this id.
            item.CurrentValueDisplayOverride = display;
            return item;
        }

        public ConfigurationItemDefinition addMessageBox(string id, string title, string description)
        {
            // No step-level defaults are set here beyond the Textbox usage, and the item still
            // goes into the current step through addItem.
            ConfigurationItemDefinition item = new ConfigurationItemDefinition { Id = id, Title = title, Description = description, UsageContext = "Textbox" };
            return addItem(item);
        }

        private ConfigurationItemDefinition createItem(string id, string title, string description, string value, string type, string usage, bool required = true, bool masked = false)
        {
            // The default and current values start as the same text, and every item made here is
            // persistent.
            ConfigurationItemDefinition item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = description,
                Persistent = true,
                Required = required,
                DefaultValue = value,
                CurrentValue = value,
                UsageContext = usage,
                ValueType = type,
                Masked = masked
            };
            return addItem(item);
        }

        private ConfigurationItemDefinition createHidden<T>(string id, T value, string type)
        {
            // Registers the same attribute type that addData just did, so the entry for this id is
            // replaced with a fresh one.
            Attributes[id] = new SOLNOTECAttribute<T>(id);
            ConfigurationItemDefinition item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = string.Empty,
                Description = string.Empty,
                Persistent = true,
                Required = false,
                DefaultValue = string.Format("{0}", value),
                CurrentValue = string.Format("{0}", value),
                UsageContext = "Hidden",
                ValueType = type
            };
            return addItem(item);
        }

        /// <summary>
        /// Creates a dropdown that only allows valid options, which we do by defining an array of acceptable values
        /// </summary>
        private ConfigurationItemDefinition createDropdown(string id, string title, long value, string usage, bool required, bool readOnly, string[] avail)
        {
            // Persistent follows required, so optional dropdowns are not persistent, and the long
            // value is written as decimal text.
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            ConfigurationItemDefinition item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = title,
                Persistent = required,
                Required = required,
                DefaultValue = string.Format("{0}", value),
                CurrentValue = string.Format("{0}", value),
                ReadOnly = readOnly,
                UsageContext = usage,
                ValueType = "Number",
                AvailableValues = avail
            };
            return addItem(item);
        }

        private ConfigurationItemDefinition createDropdown(string id, string title, string value, string usage, bool required, bool readOnly, string[] avail)
        {
            Attributes[id] = new SOLNOTECAttribute<string>(id);
            ConfigurationItemDefinition item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = title,
                Persistent = required,
                Required = required,
                DefaultValue = value,
                CurrentValue = value,
                ReadOnly = readOnly,
                UsageContext = usage,
                ValueType = "String",
                AvailableValues = avail
            };
            return addItem(item);
        }

        private ConfigurationItemDefinition addItem(ConfigurationItemDefinition newDef)
        {
            // The item goes into the flat Items list and its id into the last step. With no step
            // yet, the index is -1 and List throws ArgumentOutOfRangeException, so addStep must
            // run before any add method.
            Steps.Items.Add(newDef);
            Steps.Steps[Steps.Steps.Count - 1].Items.Add(newDef.Id);
            return newDef;
        }
        public static void fillIn(List<ConfigurationItemDefinition> items)
        {
            try
            {
                // The list is kept in a static field that every instance shares.
                CPLLCIO.items = items;
                SOLNOTEC.Support.FillIns fillIns = new SOLNOTEC.Support.FillIns(Assembly.GetExecutingAssembly(), string.Empty);
                foreach (var item in items)
                {
                    // getParameter is called for each item id with an empty fallback, and only a
                    // non-empty result replaces the values.
                    string val = fillIns.getParameter(item.Id, string.Empty);
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Find returns the first item with this id, which is the current item
                        // unless an earlier item shares the id.
                        var c = items.Find(i => i.Id.Equals(item.Id));
                        c.DefaultValue = val;
                        c.CurrentValue = val;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, and items already processed keep their new values.
                CrestronConsole.PrintLine("Exception: " + e.Message);
                CrestronConsole.PrintLine("Exception: " + e.StackTrace);
            }
        }
        public static void ForceValue(List<ConfigurationItemDefinition> items, string key, string value)
        {
            // An unknown key is ignored without error, and only the first matching item is
            // changed.
            var c = items.Find(i => i.Id.Equals(key));
            if (c == null)
            {
                return ;
            }
            c.CurrentValue = value;
            c.DefaultValue = value;
        }
        public static void SaveValue(DataDrivenConfigurationController controller, string key, string value = "")
        {
            try
            {
                List<KeyValuePair<string, DriverEntityValue?>> values = new List<KeyValuePair<string, DriverEntityValue?>>
                {
                    new KeyValuePair<string, DriverEntityValue?>(key, new DriverEntityValue(value))
                };
                // The single pair is wrapped as a string DriverEntityValue. Any exception,
                // including one from a null controller, is swallowed, so the caller gets no signal
                // of failure.
                controller.NotifyValuesChanged(values);
            }
            catch (Exception)
            {
            }
        }

        public static DriverEntityAvailableValue CreateAvailableValue(string key, string value)
        {
            // value is passed as both arguments of the localized string, and key becomes the
            // available value's key.
            DriverEntityLocalizedString display = new DriverEntityLocalizedString(value, value);
            return new DriverEntityAvailableValue(key, display, false);
        }

        public static bool isTesting()
        {
            try
            {
                // FullName begins with the simple name before the first comma. For example,
                // "Driver, ..." gives "Driver", and the file checked is
                // \package\Drivers\Driver.dll.
                string[] nameparts = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ','});
                System.IO.FileInfo finfo = new System.IO.FileInfo(@"\package\Drivers\" + nameparts[0] +".dll");
                return finfo.Exists;
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("Testing exception: " + e.Message);
                CrestronConsole.PrintLine("Testing exception: " + e.StackTrace);
            }
            // Returns false both when the file is missing and when the lookup throws.
            return false;
        }

        public string getString(string key)
        {
            // A missing key gives an empty string. A key registered with another type throws
            // InvalidCastException, which is not caught here.
            if (!Attributes.ContainsKey(key))
            {
                return string.Empty;
            }
            return ((SOLNOTECAttribute<string>)Attributes[key]).Value;
        }
        public long getLong(string key)
        {
            // A missing key gives 0. The attribute must be a SOLNOTECAttribute<long>, as
            // addNumber, addData<long> and the long dropdown overload create.
            if (!Attributes.ContainsKey(key))
            {
                return 0;
            }
            return ((SOLNOTECAttribute<long>)Attributes[key]).Value;
        }
        public bool getBool(string key)
        {
            // A missing key gives false. The attribute must be a SOLNOTECAttribute<bool>, as
            // addBoolean and addData<bool> create.
            if (!Attributes.ContainsKey(key))
            {
                return false;
            }
            return ((SOLNOTECAttribute<bool>)Attributes[key]).Value;
        }
        public double getDouble(string key)
        {
            // A missing key gives 0. Only addData<double> registers a double attribute, so any
            // other id throws InvalidCastException here.
            if (!Attributes.ContainsKey(key))
            {
                return 0;
            }
            return ((SOLNOTECAttribute<double>)Attributes[key]).Value;
        }


    }
}
