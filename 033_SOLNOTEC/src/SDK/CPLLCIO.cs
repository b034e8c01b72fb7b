/*
 * Builds a step-by-step device configuration definition and wraps it in controller arguments
 * exposed through Args. Each constructor starts an empty steps definition. addStep appends a step
 * and chains it after the previous one. Every add helper then creates an item, puts it in the
 * definition's item list and attaches its Id to the most recently added step, so a step must exist
 * before its items are added. The establish helpers pair a step with its items, while static
 * helpers override item defaults from fill-in parameters, push one changed value to a controller,
 * and check for a debug marker file.
 */
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;
using System.Collections.Generic;
using System;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel.Library;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;

namespace SOLNOTEC.SDK
{
    public class CPLLCIO
    {
        /// <summary>
        /// Builds the args from model, id and logger alone, passing null for the transport items
        /// and the condition and transformation lookups; if setup throws, the exception is caught
        /// and Args stays null.
        /// </summary>
        public CPLLCIO(string model, string id, IComponentLogger logger)
        {
            try
            {
                _source = null;
                Configuration = new ConfigurationStepsDefinition { Items = new List<ConfigurationItemDefinition>(), Steps = new List<ConfigurationStepDefinition>(), FirstStep = null };
                _args = new DataDrivenConfigurationControllerArgs(model, id, Configuration, null, null, null, logger);
            }
            catch (Exception exception)
            {

            }
        }

        /// <summary>
        /// Copies the device model, controller id, transport items, lookups and logger from cfg but
        /// gives the new args a fresh empty configuration in place of the one cfg carried; cfg must
        /// not be null.
        /// </summary>
        public CPLLCIO(DataDrivenConfigurationControllerArgs cfg)
        {
            _source = cfg;
            Configuration = new ConfigurationStepsDefinition { Items = new List<ConfigurationItemDefinition>(), Steps = new List<ConfigurationStepDefinition>(), FirstStep = null };
            _args = new DataDrivenConfigurationControllerArgs(_source.DeviceModel, _source.ControllerId, Configuration, _source.TransportConfigurationItems, _source.ConditionLookup, _source.TransformationLookup, _source.Logger);
        }

        /// <summary>
        /// Appends a step and links it into a forward chain: the first step becomes FirstStep, and
        /// each later step becomes NextStep of the one before it. Example: adding "connection" then
        /// "License Manager" gives FirstStep "connection" and connection.NextStep "License
        /// Manager". Step ids are not checked for duplicates.
        /// </summary>
        public ConfigurationStepDefinition addStep(string step)
        {
            // Sets FirstStep before the list grows; the size check below sets it again for the
            // same case.
            if (Configuration.Steps.Count == 0)
            {
                Configuration.FirstStep = step;
            }

            ConfigurationStepDefinition _step = new ConfigurationStepDefinition { Items = new List<string>(), StepId = step, NextStep = null };
            Configuration.Steps.Add(_step);
            int Size = Configuration.Steps.Count;
            if (Size == 1)
            {
                Configuration.FirstStep = step;
            }
            else
            {
                // Size - 2 is the step added just before this one, since the new step sits at Size
                // - 1.
                Configuration.Steps[Size - 2].NextStep = step;
            }
            return _step;
        }

        /// <summary>
        /// Text shown by addDevelopedBy, together with the link in the next field.
        /// </summary>
        private static string DevelopedBy = "Developed By SOLNOTEC";
        private static string CPLLCURL = "https://vendor.example";
        /// <summary>
        /// Holds the last list passed to fillIn.
        /// </summary>
        private static List<ConfigurationItemDefinition> configdefaults = null;

        /// <summary>
        /// Opens a "connection" step holding the host and port; the port item is limited to 1
        /// through 65535.
        /// </summary>
        public void establishIP(string ipAddress, int ipPort)
        {
            addStep("connection");
            addString("ipAddress", "IP Address", "IP Address", ipAddress, true, false);
            ConfigurationItemDefinition port = addNumber("ipPort", "IP Port Number", "IP Port Number", ipPort, 1, 65535, true, false);
        }

        /// <summary>
        /// Adds credentials to the same connection step; only the password item is masked.
        /// </summary>
        public void establishIP(string ipAddress, int ipPort, string username, string password)
        {
            establishIP(ipAddress, ipPort);
            addString("username", "User Name", "User Name", username, true, false);
            addString("password", "Password", "Password", password, true, true);
        }

        public void establishLM(string url = "https://vendor.example")
        {
            addStep("License Manager");
            addLM(url);
        }

        /// <summary>
        /// Adds a link item and an optional license key string, which starts empty, to the current
        /// step.
        /// </summary>
        public void addLM(string URL = "https://vendor.example")
        {
            addURL("licensemanager", "Click Here To Get Your License Key", "Get Your License Key From The License Manager", URL, "https://vendor.example");
            addString("licensekey", "License Key", "License From License Server", string.Empty, false, false);
        }

        /// <summary>
        /// Adds two boolean items to the current step; with the defaults, going home is off and
        /// going to the room is on.
        /// </summary>
        public void addScreen(bool home = false, bool room = true)
        {
            addBoolean("programmingGoHome", "Programming Go Home Screen", "The SDK Will Request To Go To The Home Screen When Complete With Programming Request", home, true, false);
            addBoolean("programmingGoRoom", "Programming Go Room Screen", "The SDK Will Request To Go To The Current Room Screen When Complete With Programming Request", room, true, false);
        }

        public void addClick(bool click = true)
        {
            addBoolean("programmingClick", "Programming Click", "The SDK Will Request To Click The Current Selected Tile When Complete With Programming Request", click, true, false);
        }

        public void addTileOnly(bool onlyTile = false)
        {
            addBoolean("programmingTileControl", "Programming Tile Control Only", "The SDK Will Request To Use Tile Control Only For Properties", onlyTile, true, false);
        }

        public void addFeedback(bool click = false)
        {
            addBoolean("programmingFeedback", "Programming Feed Back Mode", "Enable Feedback Mode", click, true, false);
        }

        public void addPinCode(string start = "")
        {
            addString("programmingPinCode", "Programming Pin Code", "The SDK Will Request Entry Of Number String", string.Empty, false, false);
        }

        /// <summary>
        /// Unlike establishIP, lets the caller choose the descriptions shown for both fields; the
        /// password stays masked.
        /// </summary>
        public void addLogin(string username = "", string password = "", string udesc = "Username", string pdesc = "Password")
        {
            addString("username", "User Name", udesc, username, true, false);
            addString("password", "Password", pdesc, password, true, true);
        }

        /// <summary>
        /// Opens its own step holding one message item that carries no value or value type.
        /// </summary>
        public void establishLMRequired()
        {
            addStep("License Manager Required");
            addMessageBox("licensemessage", "License Key Required", "License Required To Support Program Is Not Available");
        }

        public void establishDevelopedBy()
        {
            addStep("Developed By.");
            addDevelopedBy();
        }
        
        public void addDevelopedBy()
        {
            addURL("developedby", "Developed By", DevelopedBy, CPLLCURL, "https://vendor.example");
        }

        /// <summary>
        /// Stores the flag as the lowercase text "true" or "false" with value type "boolean".
        /// </summary>
        public ConfigurationItemDefinition addBoolean(string id, string title, string description, bool value, bool required = true, bool masked = false)
        {
            return add(id, title, description, value ? "true" : "false" ?? String.Empty, "boolean", "connection", required, masked);
        }

        /// <summary>
        /// Creates the item through the overload below, then sets its limits; min and max are not
        /// checked against value or each other.
        /// </summary>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, int min, int max, bool required = true, bool masked = false)
        {
            ConfigurationItemDefinition prop = addNumber(id, title, description, value, required, masked);
            prop.MaxValue = max;
            prop.MinValue = min;
            return prop;
        }

        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, bool required = true, bool masked = false)
        {
            // "{0}" turns the integer into its decimal text, e.g. 8080 becomes "8080".
            return add(id, title, description, string.Format("{0}", value), "number", "connection", required, masked);
        }

        public ConfigurationItemDefinition addString(string id, string title, string description, string value, bool required = true, bool masked = false)
        {
            return add(id, title, description, value, "string", "connection", required, masked);
        }
        
        public ConfigurationItemDefinition addData<T>(string id, T value, string ValueType)
        {
            return add<T>(id, value, ValueType);
        }

        /// <summary>
        /// Creates a required string item in the "URL" usage context, where display overrides the
        /// shown value.
        /// </summary>
        public ConfigurationItemDefinition addURL(string id, string title, string description, string value, string display)
        {
            ConfigurationItemDefinition item = add(id, title, description, value, "string", "URL", true, false);
            item.CurrentValueDisplayOverride = display;
            return item;
        }

        /// <summary>
        /// Sets only id, title, description and the "connection" context, leaving value, value type
        /// and the required flag at their defaults.
        /// </summary>
        public ConfigurationItemDefinition addMessageBox(string id, string title, string description)
        {
            ConfigurationItemDefinition item = new ConfigurationItemDefinition { Id = id, Title = title, Description = description, UsageContext = "connection" };
            return add(item);
        }

        #region Config Edit Fields

        /// <summary>
        /// Shared builder for user-facing items: default and current values start equal, and every
        /// item is persistent.
        /// </summary>
        private ConfigurationItemDefinition add(string id, string title, string description, string value, string type, string context, bool required, bool masked)
        {
            ConfigurationItemDefinition item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = description,
                Persistent = true,
                Required = required,
                DefaultValue = value,
                CurrentValue = value,
                UsageContext = context,
                ValueType = type,
                Masked = masked
            };
            return add(item);
        }

        /// <summary>
        /// Builds a hidden data item with empty title and description, context "none", not
        /// required; string.Format turns a null value into an empty string.
        /// </summary>
        private ConfigurationItemDefinition add<T>(string id, T value, string type)
        {
            ConfigurationItemDefinition item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = string.Empty,
                Description = string.Empty,
                Persistent = true,
                Required = false,
                DefaultValue = string.Format("{0}", value),
                CurrentValue = string.Format("{0}", value),
                UsageContext = "none",
                ValueType = type
            };
            return add(item);
        }

        #endregion
        #region add

        /// <summary>
        /// Puts the item in the global list and its Id in the last step added; with no step yet,
        /// Count - 1 is -1 and the indexer throws.
        /// </summary>
        private ConfigurationItemDefinition add(ConfigurationItemDefinition item)
        {
            Configuration.Items.Add(item);
            Configuration.Steps[Configuration.Steps.Count - 1].Items.Add(item.Id);
            return item;
        }

        /// <summary>
        /// Replaces default and current values of items whose Id has a non-empty fill-in parameter
        /// from the executing assembly; items without one keep their values. The list is kept in
        /// configdefaults and changed in place, and errors are printed to the console rather than
        /// thrown.
        /// </summary>
        public static void fillIn(List<ConfigurationItemDefinition> items)
        {
            try
            {
                configdefaults = items;
                using (List<ConfigurationItemDefinition>.Enumerator list = items.GetEnumerator())
                {
                    FillIns fills = new FillIns(Assembly.GetExecutingAssembly(), string.Empty);
                    while (list.MoveNext())
                    {
                        ConfigurationItemDefinition item = list.Current;
                        string value = fills.getParameter(item.Id, string.Empty);
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Looks the item up again by Id; with duplicate Ids the first match is
                            // the one changed.
                            ConfigurationItemDefinition target = items.Find((ConfigurationItemDefinition prototype) => prototype.Id.Equals(item.Id));
                            target.DefaultValue = value;
                            target.CurrentValue = value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("Error In Fill Ins --- " + e.Message);
                CrestronConsole.PrintLine("Error In Fill Ins --- " + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends one key with its value, as a text entity value, to the controller; value defaults
        /// to an empty string and any exception is ignored.
        /// </summary>
        public static void SaveValue(DataDrivenConfigurationController controller, string key, string value = "")
        {
            try
            {
                List<KeyValuePair<string, DriverEntityValue?>> save = new List<KeyValuePair<string, DriverEntityValue?>>
                {
                  new KeyValuePair<string, DriverEntityValue?>(key, new DriverEntityValue(value))
                };
                controller.NotifyValuesChanged(save);
            }
            catch (Exception e)
            {

            }
        }

        public DataDrivenConfigurationControllerArgs Args
        {
            get
            {
                return _args;
            }
        }

        #endregion
        private DataDrivenConfigurationControllerArgs _source = null;
        private DataDrivenConfigurationControllerArgs _args = null;
        private ConfigurationStepsDefinition Configuration = null;

        /// <summary>
        /// Returns true when DEBUG.log exists in a folder under \nvram named after the assembly.
        /// Example: a full name "Driver, Version=..., Culture=neutral" splits on commas into
        /// bits[0] "Driver", giving \nvram\Driver\DEBUG.log. Any error is printed and gives false.
        /// </summary>
        public static bool isTesting()
        {
            try
            {
                string[] bits = Assembly.GetExecutingAssembly().FullName.Split(',');
                return new System.IO.FileInfo(@"\nvram\" + bits[0] + @"\DEBUG.log").Exists;
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("Error Checking Testing --- " + e.Message);
                CrestronConsole.PrintLine("Error Checking Testing --- " + e.StackTrace);
            }
            return false;
        }

    }
}
