using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Definition;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;

using SOLNOTEC.Support;

namespace SOLNOTEC.SDK
{
	// supports attribute driven Crestron Home Extensions
	public class CPLLCIO
	{
		// storage for Argument pack, for onload confirmation
		private DataDrivenConfigurationControllerArgs _original { get; set; }
		private DataDrivenConfigurationControllerArgs _current { get; set; }
		private ConfigurationStepsDefinition _definition { get; set; }

		//  attribute dictionary
		private Dictionary<string, ICPLLCAttribute> _attributes { get; set; }

		// configuration argument reference
		public DataDrivenConfigurationControllerArgs Args { get { return _current; } }

		// reference to the configuration controller
		public DataDrivenConfigurationController ConfigurationController { get; set; }

		#region arrays
		private static readonly string[] cProtocol = new string[] { "RS232", "RS422", "RS482" };
		private static readonly string[] cBaudRate = new string[] { "300", "600", "1200", "1800", "2400", "3600", "4800", "7200", "9600", "14400", "19200", "28800", "38400", "57600", "115200" };
		private static readonly string[] cDataBits = new string[] { "7", "8" };
		private static readonly string[] cStopBits = new string[] { "1", "2" };
		private static readonly string[] cParity = new string[] { "None", "Even", "Odd", "Mark" };
		private static readonly string[] cSoftware = new string[] { "None", "RTS", "CTS", "RTS/CTS" };
		private static readonly string[] cHardware = new string[] { "None", "XON", "XONT", "XONR" };
		private static readonly string[] cEmpty = new string[] { };

		private static string cPB = "Developed by Sample Integrators Inc, click to discover more Crestron Home extensions.";

		private static string cUrl = "https://SOLNOTEC.example";
		#endregion

		/// <summary>
		/// called when a console is to be displayed
		/// </summary>
		public Action<string> onConsole;

		/// <summary>
		/// called when an exception is generated
		/// </summary>
		public Action<string, Exception> onException;

		// depending upon the version of the .Net in SIMPL#, the following string
		//may or may not display correcty.  If incorrectly, Right mouse click, properites, Full Code Page, and selecting
		//UTF-8.  Then, File Save As, saving the file with UTF-8 encoding.

		// long strings used to display user hints
		private const string cObtain = "Clicking the link, on the right, takes you to SOLNOTEC.example where license keys can be obtained.  A purchased license key is required to be entered into each extension's license key field  in order to authorize functioning past 2 hours.  For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r\rThe License Manager must be installed along with this extension/driver.  The License Manager can be found at Drivers->License Manager->Sample Integrators Inc->License Manager. \r\rSOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";
		private const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
		private const string cManager = "This extension requires the SOLNOTEC License Manager to also be installed.\r\rThe License Manager extension can be installed within Crestron Home by going to: \r\rDrivers->License Manager->Sample Integrators Inc->License Manager.\r\rOnly one copy of the License Manager needs to be installed per client site.\r\rThe License Manager does not require an additional license to be purchased.";
		private const string cShow = "Clicking the link on the right, take's you to Crestron Home's icon PDF document which can be used to determine icon text strings.";
		private const string cIcons = "https://sdkcon78221.crestron.com/sdk/Crestron_Certified_Drivers_SDK/Content/Extension-Device-Icons.pdf";
		private const string cHome = "Checked to show on Home screen.  If checked, the Tile Clickable and Only Tile Display settings will be ignored.  Crestron Home does not allow clickable actions when the tile is displayed on the Home Screen.";
		private const string cClick = "If checked, pressing the room tile will toggle the state.  If unchecked, an additional page would  be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner. If this is unchedked and Only Display Tile is unchecked, Only Display Tile will be ignored. ";
		private const string cTile = "If checked, only the Tile would be displayed in the room or home page.  If unchecked, there would be an additional page(s) of control.  The additional controls would be reached by presing the \"...\" in the upper right handle corner of the Tile.  If this is unchecked and Tile Clickable is also unchecked, this setting will be ignored";
		private const string cFeedback = "If checked, feedback shown on the Tile would only come from the feedback Actions.  If unchecked, feedback displayed would be based on the last button pushed or sequence option executed.";
		private const string cSeconds = "Number of seconds it takes to transition between states.";
		private const string cStop = "If checked stop button is enabled";
		private const string cEnabled = "Check if polling is to turned on.  Otherwise leave unchecked.";
		private const string cPolling = "Number of seconds between each poll of the devices to make certain Crestron Home is in sync with the device. Should someone decide to control the device external from Crestron Home (i.e. mobile app, manual tap, etc.).  The device requires polling to determine if the device state has changed.";
		private const string cPin = "Enter initial numeric PIN code.  Leave blank to disable PIN.\r\rIf a pin has been set, the Tile Clickable and Only Display Tile settings will be ignored.";
		private const string cPinSeconds = "Number of seconds before the Pin code expires and needs to be reentered";

		public CPLLCIO(Dictionary<string, ICPLLCAttribute> attributes, string model, string id, IComponentLogger logger)
		{
			// Any exception here is swallowed, so the object can be left with some fields unset
			// and later calls may then fail.
			try
			{
				// No incoming argument pack exists on this path, so the transport items and the
				// condition and transformation lookups stay null.
				_original = null;
				_attributes = attributes;
				_definition = new ConfigurationStepsDefinition() { Items = new List<ConfigurationItemDefinition>(), Steps = new List<ConfigurationStepDefinition>(), FirstStep = null };
				_current = new DataDrivenConfigurationControllerArgs(model, id, _definition, null, null, null, logger);
			}
			catch (Exception)
			{

			}
		}

		public CPLLCIO(Dictionary<string, ICPLLCAttribute> attributes, DataDrivenConfigurationControllerArgs cfg)
		{
			_original = cfg;
			_attributes = attributes;
			_definition = new ConfigurationStepsDefinition() { Items = new List<ConfigurationItemDefinition>(), Steps = new List<ConfigurationStepDefinition>(), FirstStep = null };
			// Needs a non-null cfg, because its model, controller id, transport items, lookups and
			// logger are all copied into a new args object built on an empty definition.
			_current = new DataDrivenConfigurationControllerArgs(_original.DeviceModel, _original.ControllerId, _definition, _original.TransportConfigurationItems, _original.ConditionLookup, _original.TransformationLookup, _original.Logger);
		}

		// updates attribute values with those sent by Crestron Home
		public void Update(IDictionary<string, DriverEntityValue?> values)
		{
			try
			{
				// reset change flag for all attributes
				foreach (KeyValuePair<string, ICPLLCAttribute> entry in _attributes)
				{
					// Every flag is cleared before the new values are applied, so Changed only
					// reflects this update.
					entry.Value.Changed = false;
				}

				foreach (KeyValuePair<string, DriverEntityValue?> item in values)
				{
					if (_attributes.ContainsKey(item.Key) && item.Value != null)
					{
						// The cast must match the generic type the attribute was registered with.
						// All three integer kinds are stored as long, so a number item must be
						// registered as SOLNOTECAttribute<long>. A mismatch throws, and the outer
						// catch then skips every remaining value.
						switch (_attributes[item.Key].Type)
						{
							case PropertyTypes.String:
								((SOLNOTECAttribute<string>)_attributes[item.Key]).Value = item.Value.Value.GetValue<string>();
								break;
							case PropertyTypes.Double:
								((SOLNOTECAttribute<double>)_attributes[item.Key]).Value = item.Value.Value.GetValue<double>();
								break;
							case PropertyTypes.Int16:
							case PropertyTypes.Int32:
							case PropertyTypes.Int64:
								((SOLNOTECAttribute<long>)_attributes[item.Key]).Value = item.Value.Value.GetValue<long>();
								break;
							case PropertyTypes.Boolean:
								((SOLNOTECAttribute<bool>)_attributes[item.Key]).Value = item.Value.Value.GetValue<bool>();
								break;
						}
					}
				}

				// Prints in key order so the dump is stable from one call to the next.
				foreach (string key in _attributes.Keys.OrderBy(x => x))
				{
					onConsole?.Invoke(string.Format("{0}", _attributes[key]));
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("CPLLCIO Update", e);
			}
		}

		public void Dump()
		{
			foreach (string key in _attributes.Keys.OrderBy(x => x))
			{
				onConsole?.Invoke(string.Format("{0}", _attributes[key]));
			}
		}

		// add a "page" to the configuration
		// subsequent calls to other "add" statments will have those entries added to this page
		public ConfigurationStepDefinition addStep(string step)
		{
			// check is first step
			if (_definition.Steps.Count == 0)
			{
				_definition.FirstStep = step;
			}

			// create new step page definition
			ConfigurationStepDefinition newdef = new ConfigurationStepDefinition()
			{
				// reset items collection reference for this step
				Items = new List<string>(),
				StepId = step,
				// no step to step to until another page if added
				NextStep = null
			};

			// add step definition to the list
			_definition.Steps.Add(newdef);

			// if only a single step!!!! no need to link steps
			int scount = _definition.Steps.Count;

			// Only the first page becomes FirstStep, so adding more pages never moves the start.
			if (scount == 1)
			{
				_definition.FirstStep = step;
			}
			else
			{
				// Chains the previous page to this one, so pages appear in the order addStep is
				// called. For example, TCP then Serial gives TCP.NextStep == "Serial", and the
				// last page keeps NextStep null.
				_definition.Steps[scount - 2].NextStep = step;
			}

			return newdef;
		}

		public void establishIP(string ipAddress, int ipPort)
		{
			// add ip configuration panel
			addStep("TCP");

			// host/ip address, required field
			addString("_Host_", "IP Address/Hostname", "IP Address/Hostname", ipAddress, "Network.Address");

			// port required filed between 1 and 65535
			ConfigurationItemDefinition descr = addNumber("_Port_", "Port", "Port", ipPort, "Network.Port");
			// Port is limited to 1..65535, the valid TCP port range.
			descr.MaxValue = 65535;
			descr.MinValue = 1;
		}

		public void establishIP(string ipAddress, int ipPort, string username, string password)
		{
			establishIP(ipAddress, ipPort);

			// username/password required fields
			addString("_Username_", "Username", "Username", username, "Authentication.Username");
			addString("_Password_", "Password", "Password", password, "Authentication.Password");
		}

		public void establishSerial(long baud = 9600, long databits = 8, long stopbits = 1, string parity = "None")
		{
			// The  fields make up the Serial or Com port advanced options form. 
			addStep("Serial");
			// Only the COM port is persistent, required and editable. The other serial fields are
			// read-only choices drawn from their option arrays.
			addItemCom("_ChannelId_", "COM Port", "", "Com.ChannelId", true, false, cEmpty);
			addItemCom("_Protocol_", "COM Protocol", "RS232", "Com.Protocol", false, true, cProtocol);
			// The long overload stores the value as a Number. For example, baud 9600 becomes
			// "9600", and its option list holds the same text forms.
			addItemCom("_BaudRate_", "Baud", baud, "Com.BaudRate", false, true, cBaudRate);
			addItemCom("_DataBits_", "Data Bits", databits, "Com.DataBits", false, true, cDataBits);
			addItemCom("_StopBits_", "Stop Bits", stopbits, "Com.StopBits", false, true, cStopBits);
			addItemCom("_Parity_", "Parity", parity, "Com.Parity", false, true, cParity);
			addItemCom("_HardwareHandshake_", "Hardware Handshake", "None", "Com.HardwareHandshake", false, true, cHardware);
			addItemCom("_SoftwareHandshake_", "Software Handshake", "None", "Com.SoftwareHandshake", false, true, cSoftware);
		}

		public void establishLM(string url = "https://SOLNOTEC.example")
		{
			// displays information on how to obtain a license key
			addStep("License");
			// The License page holds the obtain-key link and then the key entry, in that order.
			addLM(url);
		}

		public void addLM(string URL = "https://SOLNOTEC.example")
		{
			// help user obtain the license key
			addURL("LMOB", "Obtain License Key", cObtain, URL, "SOLNOTEC.example");

			// license key entry
			addString("licenseKey", "Enter License Key", cLicense, "", false, false);

		}


		public void addCrestronIcons()
		{
			addURL("crestronIcon", "Show CH Icons", cShow, cIcons, "CH Icons");
		}


		public void addScreen(bool home = false, bool room = true, bool dummy = false)
		{
			// when creating these pages, the order in which they are created
			// is the order in which they will be seen on Home Screen "..." Advanced Configuration UI

			// is this device to be shown on the home screen?
			addBoolean("uiHome", "Show on Home Screen", cHome, home, true, false);

			// is to be shown on a room?  most likely...
			addBoolean("uiRoom", "Show in Room Screen", "Checked to show in Room screen", room, true, false);
		}

		// add Tile Clickability settings
		public void addClick(bool click = true)
		{
			// is clickable
			addBoolean("uiClick", "Tile Clickable", cClick, click, true, false);
		}

		// add display mode settings, used in conjunction with the click mode settings
		public void addTileOnly(bool onlyTile = false)
		{
			// only the tile is displayed
			addBoolean("uiTile", "Only Display Tile", cTile, onlyTile, true, false);
		}

		// use to only display feedback assoicated with "Feedback" settings
		public void addFeedback(bool click = false)
		{
			// only feedback actions are displayed
			addBoolean("uiFeedback", "Only Display Feedback", cFeedback, click, true, false);
		}



		public void addAuto(string text, bool auto = false)
		{
			// is the auto capability enabled
			addBoolean("uiAutoEnabled", "Enable Auto " + text, "If checked auto " + text.ToLower() + " capability is enabled", auto, true, false);
			// Turning on auto also creates the hidden savedAutoClose value, which defaults to 5
			// seconds.
			addSaveAutoClose();
		}

		public void addTransition(int open = 5, int close = 5)
		{
			// seconds it takes to travel between fully opened and fully closed and vice versus
			addNumber("uiTimeOpening", "Seconds between Fully Closed/Opened", cSeconds, open);
			addNumber("uiTimeClosing", "Seconds between Fully Opened/Closed", cSeconds, close);
		}


		public void addStop(bool stop = false)
		{
			// does the device have a stop capability?
			addBoolean("uiStopEnabled", "Enable Stop Button", cStop, stop, true, false);
		}


		public void addControlsTitle(string title)
		{
			// title shown above toggle and discrete buttons.
			// if title is empty, item won't be added
			// implemented to allow some items to be hidden
			string hidden = checkTranslation(title);

			// An empty or null title adds no item, so callers hide a control by passing an empty
			// string.
			if (!string.IsNullOrEmpty(hidden))
			{
				addString("uiControlsTitle", "Control Page Title", "Control Page Title to Display", hidden, true, false);
			}
		}


		public void addControlsOpen(string icon, string text, string ui, string uiFeedback)
		{
			string hidden = checkTranslation(icon);

			// Each of icon, text and feedback is added independently, so any one of them can be
			// hidden.
			if (!string.IsNullOrEmpty(hidden))
			{
				// icon to show for the toggle button to open the fixture
				addString("uiOpenIcon", text + " Icon", "Icon to display when toggled " + text, hidden, true, false);
			}

			hidden = checkTranslation(ui);

			if (!string.IsNullOrEmpty(hidden))
			{
				// text to show for the toggle button to open the fixture
				addString("uiOpenText", text + " Text", "Text to display on the UI " + text + " button", hidden, true, false); ;
			}

			hidden = checkTranslation(uiFeedback);

			if (!string.IsNullOrEmpty(hidden))
			{
				// feedback to show for the toggle button to open the fixture
				addString("uiOpenFeedback", text + " Feedback", "Feedback to display when toggled " + text, hidden, true, false);
			}
		}


		public void addControlsClose(string icon, string text, string ui, string uiFeedback)
		{
			string hidden = checkTranslation(icon);

			if (!string.IsNullOrEmpty(hidden))
			{
				// icon to show for the toggle button to close the fixture
				addString("uiCloseIcon", text + " Icon", "Icon to display when toggled " + text, hidden, true, false);
			}
			hidden = checkTranslation(ui);

			if (!string.IsNullOrEmpty(hidden))
			{
				// text to show for the toggle button to close the fixture
				addString("uiCloseText", text + " Text", "Text to display on the UI " + text + " button", hidden, true, false);
			}

			hidden = checkTranslation(uiFeedback);
			if (!string.IsNullOrEmpty(hidden))
			{
				// feedback to show for the toggle button to close the fixture
				addString("uiCloseFeedback", text + " Feedback", "Feedback to display when toggled " + text, hidden, true, false);
			}

		}

		public void addControlsStop(string icon, string text, string ui, string uiFeedback)
		{
			string hidden = checkTranslation(icon);

			if (!string.IsNullOrEmpty(hidden))
			{
				// icon to show for the stop button
				addString("uiStopIcon", text + " Icon", "Icon to display when toggled " + text, hidden, true, false);
			}

			hidden = checkTranslation(ui);

			if (!string.IsNullOrEmpty(hidden))
			{
				// text to show for the stop button
				addString("uiStopText", text + " Text", "Text to display on the UI " + text + " button", hidden, true, false);
			}

			hidden = checkTranslation(uiFeedback);

			if (!string.IsNullOrEmpty(hidden))
			{
				// feedback to show for the stop button
				addString("uiStopFeedback", text + " Feedback", "Feedback to display when toggled " + text, hidden, true, false);
			}

		}

		// verifies translation string
		public static string checkTranslation(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return "";
			}

			// Only a leading '^' is stripped. For example, "^Open" gives "Open", and "^" alone
			// gives "", which causes the item to be skipped.
			if (data[0] != '^')
			{
				return data;
			}

			// strip the translation marker
			return data.Substring(1);
		}


		public void addPolling(int seconds = 0, int min = 0, int max = 0)
		{
			// used for devices where the action can be asyncronous, some shade devcies for instance, need to know when the action has started or completed

			addBoolean("pollingEnabled", "Polling Enabled", cEnabled, false, true, false);
			// Polling starts off. Bounds are applied only when they are non-zero.
			addNumber("pollingSeconds", "Polling Seconds", cPolling, seconds, min, max, true, false);
		}

		public void addPinCode(bool isRequired = false)
		{
			addString("uiInitialPin", "Starting Pin Code", cPin, "", isRequired, false);
			// The PIN stays active for 10 seconds unless the user changes it.
			addNumber("uiPinSeconds", "Seconds Pin Active", cPinSeconds, 10, true, false);
		}


		// add variety of the save item functions in preperation to learning on modifications

		public void addSaveEnabled()
		{
			// Registered as bool, so it is read with getBool. The saved text "True" comes from
			// updateSaveEnabled.
			addData("savedEnabled", true);
		}

		public void addSavePinCode()
		{
			addData("savedPincode", "1234");
		}

		public void addSaveState()
		{
			addData("savedState", false);
		}

		// number of seconds used for auto lockout timer
		public void addSaveAutoClose()
		{
			// The cast makes T long, so the attribute matches getLong and the Update casts for
			// integer items.
			addData("savedAutoClose", (long)5);
		}

		// save values to the configuration file
		public void updateSaveEnabled(bool state) { SaveValue(ConfigurationController, "savedEnabled", string.Format("{0}", state)); }

		/// <summary>
		/// A null code is saved as an empty string, so the stored value is never null.
		/// </summary>
		public void updateSavePinCode(string code) { SaveValue(ConfigurationController, "savedPincode", code == null ? "" : code); }

		public void updateSaveState(bool state) { SaveValue(ConfigurationController, "savedState", string.Format("{0}", state)); }

		public void updateSaveAutoClose(long units) { SaveValue(ConfigurationController, "savedAutoClose", string.Format("{0}", units)); }


		// special function to make certain that some basic features are created if the variables don't already exist.

		public void addMissingUI(bool home = false, bool room = true, bool click = false, bool feedback = false, bool tile = false)
		{
			// added to complete weird condition where advFormView is not returned, and CH errors out
			checkMissing<bool>("uiHome", home);
			checkMissing<bool>("uiRoom", room);
			checkMissing<bool>("uiClick", click);
			checkMissing<bool>("uiFeedback", feedback);
			checkMissing<bool>("uiTile", tile);
		}

		private void checkMissing<T>(string key, T value)
		{
			// Existing keys are left untouched, so values already defined by addScreen, addClick
			// and the like keep their type and default.
			if (!_attributes.ContainsKey(key))
			{
				// These fallbacks are hidden "Data" items with no title, not visible prompts.
				addData<T>(key, value);
			}
		}

		// add login capability 
		public void addLogin(string username = "", string password = "", string udesc = "Username", string pdesc = "Password", bool required = true)
		{
			// These ids differ from "_Username_" and "_Password_" in establishIP, so both sets can
			// exist side by side.
			addString("Username", "Username", udesc, username, required, false);
			addString("Password", "Password", pdesc, password, required, true);
		}


		// request the License Mananger
		public void establishLMRequired()
		{
			addStep("LMRQ");
			// The step and the message box share the id "LMRQ".
			addMessageBox("LMRQ", "SOLNOTEC License Manager", cManager);

		}

		// add Developed By
		public void establishDevelopedBy()
		{
			addStep("DevelopedBy");
			addDevelopedBy();
		}

		public void addDevelopedBy()
		{
			addURL("developedBy", "Developed By", cPB, cUrl, "SOLNOTEC.example");
		}


		// add boolean style element
		public ConfigurationItemDefinition addBoolean(string id, string title, string description, bool value, bool required = true, bool masked = false)
		{
			// Reusing an id replaces the attribute but appends a second item definition with the
			// same Id.
			_attributes[id] = new SOLNOTECAttribute<bool>(id);
			// Booleans are stored as lowercase "true" or "false". addData<bool> instead goes
			// through string.Format and produces "True" or "False".
			return addItem(id, title, description, value ? "true" : "false", @"Boolean", @"Generic.Prompt", required, masked);
		}

		public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, int min, int max, bool required = true, bool masked = false)
		{
			_attributes[id] = new SOLNOTECAttribute<long>(id);
			ConfigurationItemDefinition item = addNumber(id, title, description, value, required, masked);
			// Zero means no bound, so a real limit of 0 can never be set here. For example, min 0
			// and max 60 sets only MaxValue = 60.
			if (max != 0)
			{
				item.MaxValue = max;
			}

			if (min != 0)
			{
				item.MinValue = min;
			}

			return item;
		}

		// add number
		public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, bool required = true, bool masked = false)
		{
			_attributes[id] = new SOLNOTECAttribute<long>(id);
			return addItem(id, title, description, string.Format("{0}", value), @"Number", @"Generic.Prompt", required, masked);
		}

		// add number
		public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, string usage)
		{
			_attributes[id] = new SOLNOTECAttribute<long>(id);
			return addItem(id, title, description, string.Format("{0}", value), @"Number", usage, true, false);
		}

		public ConfigurationItemDefinition addNumber(string id, string title, string description, int value)
		{
			_attributes[id] = new SOLNOTECAttribute<long>(id);
			return addItem(id, title, description, string.Format("{0}", value), @"Number", @"Generic.Prompt", true, false);
		}


		// add string
		public ConfigurationItemDefinition addString(string id, string title, string description, string value, string usage)
		{
			_attributes[id] = new SOLNOTECAttribute<string>(id);
			return addItem(id, title, description, value, @"String", usage, true, false);
		}

		public ConfigurationItemDefinition addString(string id, string title, string description, string value, bool required = true, bool masked = false)
		{
			_attributes[id] = new SOLNOTECAttribute<string>(id);
			return addItem(id, title, description, value, @"String", @"Generic.Prompt", required, masked);
		}


		// add item for later use
		public ConfigurationItemDefinition addData<T>(string id, T value)
		{
			// create attribute, to be stored
			_attributes[id] = new SOLNOTECAttribute<T>(id);

			// using T determine data type
			string vtype = "String";

			// The CLR type name picks the value type. For example, addData("savedAutoClose",
			// (long)5) has T = Int64, giving "Number" with value "5", and any other type falls
			// back to "String".
			switch (typeof(T).Name)
			{
				case "Int32":
				case "Int16":
				case "Int64":
					vtype = "Number";
					break;
				case "Boolean":
					vtype = "Boolean";
					break;
				case "Double":
					vtype = "Number";
					break;
				default:
					vtype = "String";
					break;
			}

			return addItemData<T>(id, value, vtype);
		}

		// add url link
		public ConfigurationItemDefinition addURL(string id, string title, string description, string value, string display)
		{
			ConfigurationItemDefinition cfg = addItem(id, title, description, value, "String", "Generic.Url", true, false);
			// The link shows this short label in place of the full address.
			cfg.CurrentValueDisplayOverride = display;
			return cfg;
		}

		// add message box
		public ConfigurationItemDefinition addMessageBox(string id, string title, string description)
		{
			// Holds no value type or default, so the item is display-only text.
			ConfigurationItemDefinition descr = new ConfigurationItemDefinition()
			{
				Id = id,
				Title = title,
				Description = description,
				UsageContext = @"Generic.Prompt"
			};

			return addConfiguration(descr);
		}

		// add the configuration items, default is create as required elements
		private ConfigurationItemDefinition addItem(string id, string title, string description, string value, string vtype, string usage, bool required = true, bool masked = false)
		{
			ConfigurationItemDefinition descr = new ConfigurationItemDefinition()
			{
				Id = id,
				Title = title,
				Description = description,
				Persistent = true,
				Required = required,
				DefaultValue = value,
				CurrentValue = value,
				UsageContext = usage,
				ValueType = vtype,
				Masked = masked
			};
			return addConfiguration(descr);
		}


		// add for later use
		private ConfigurationItemDefinition addItemData<T>(string id, T value, string ValueType)
		{
			// create attribute, to be stored
			_attributes[id] = new SOLNOTECAttribute<T>(id);

			ConfigurationItemDefinition descr = new ConfigurationItemDefinition()
			{
				Id = id,
				Title = @"",
				Description = "",
				Persistent = true,
				Required = false,
				DefaultValue = string.Format("{0}", value),
				CurrentValue = string.Format("{0}", value),
				UsageContext = "Data",
				ValueType = ValueType
			};

			return addConfiguration(descr);
		}


		// add configuration for COM port information
		private ConfigurationItemDefinition addItemCom(string id, string title, long value, string usage, bool persist, bool readOnly, string[] options)
		{

			_attributes[id] = new SOLNOTECAttribute<long>(id);

			ConfigurationItemDefinition descr = new ConfigurationItemDefinition()
			{
				Id = id,
				Title = title,
				Description = title,
				Persistent = persist,
				Required = persist,
				DefaultValue = string.Format("{0}", value),
				CurrentValue = string.Format("{0}", value),
				ReadOnly = readOnly,
				UsageContext = usage,
				ValueType = "Number",
				AvailableValues = options
			};

			return addConfiguration(descr);
		}

		// add configuration for COM port information
		private ConfigurationItemDefinition addItemCom(string id, string title, string value, string usage, bool persist, bool readOnly, string[] options)
		{

			_attributes[id] = new SOLNOTECAttribute<string>(id);

			ConfigurationItemDefinition descr = new ConfigurationItemDefinition()
			{
				Id = id,
				Title = title,
				Description = title,
				Persistent = persist,
				Required = persist,
				DefaultValue = value,
				CurrentValue = value,
				ReadOnly = readOnly,
				UsageContext = usage,
				ValueType = "String",
				AvailableValues = options
			};

			return addConfiguration(descr);
		}


		private ConfigurationItemDefinition addConfiguration(ConfigurationItemDefinition item)
		{
			// add this item definition to the definition set
			_definition.Items.Add(item);

			// add this item name to the Step collection
			_definition.Steps[_definition.Steps.Count - 1].Items.Add(item.Id);

			return item;
		}


		// supports auto filling the configuration by copying default to current
		private static List<ConfigurationItemDefinition> _items = null;

		// used in the Initialize Controller to ensure that some default configuration items are included.
		// part is the driver's own assembly, which names its fill-ins file (this class is built once, in 041).
		public static void fillIn(List<ConfigurationItemDefinition> items, Assembly part)
		{
			try
			{
				// Static, so this list is shared by every instance and replaced on each call.
				_items = items;

				// do not include an default namespace for Home, add to later
				FillIns fi = new FillIns(part, "");

				// copy CH ids to 'Default Value" where there is a match between CH id and PID specification if avilable
				foreach (ConfigurationItemDefinition def in items)
				{
					// Only non-empty bundled parameters override, so items without a match keep
					// their coded defaults.
					string value = fi.getParameter(def.Id, "");

					if (!string.IsNullOrEmpty(value))
					{
						// copy value to default and current
						ConfigurationItemDefinition uvalue = items.Find(z => z.Id == def.Id);
						uvalue.DefaultValue = value;
						uvalue.CurrentValue = value;
					}
				}
			}
			catch (Exception e)
			{
				CrestronConsole.PrintLine("CPLLCIO Initialize " + e.Message);
				CrestronConsole.PrintLine("CPLLCIO Initialize " + e.StackTrace);
			}

		}


		// force to create a "match" from a specified value, using name
		public static void ForceValue(List<ConfigurationItemDefinition> items, string key, string value)
		{
			ConfigurationItemDefinition uvalue = items.Find(x => x.Id == key);

			// An unknown key is ignored without error.
			if (uvalue == null)
			{
				return;
			}

			// Setting both current and default keeps a reset from reverting to the old value.
			uvalue.CurrentValue = value;
			uvalue.DefaultValue = value;
		}


		// Allow for a run-time controller to set a persistant value through the configuration file
		public static void SaveValue(DataDrivenConfigurationController controller, string key, string value = "")
		{
			try
			{
				List<KeyValuePair<string, DriverEntityValue?>> configKeyValues = new List<KeyValuePair<string, DriverEntityValue?>>
				{
					new KeyValuePair<string, DriverEntityValue?>(key, new DriverEntityValue(value))
				};

				// Sends only this one key. A null controller or a failing notify is caught and
				// only printed to the console.
				controller.NotifyValuesChanged(configKeyValues);
			}
			catch (Exception)
			{
				CrestronConsole.PrintLine("******************* " + key +":"+value);
			}

		}

		// creates a value pair for a Data configuration item, to allow for hiding advanced configuration items from the Tile Advanced Configuration dialog.
		public static DriverEntityAvailableValue CreateAvailableValue(string key, string value)
		{
			// The same text is used for both arguments of the localized string.
			DriverEntityLocalizedString localizedString = new DriverEntityLocalizedString(value, value);
			return new DriverEntityAvailableValue(key, localizedString, false);
		}

		// checks to see if an extension is set for testing; part is the driver's own assembly
		public static bool isTesting(Assembly part)
		{
			// get the appicant name
			try
			{
				// FullName starts with the simple assembly name. For example, "X, Version=...,
				// Culture=..." gives parts[0] = "X", and the flag file checked is then
				// /user/Data/ThirdParty/SOLNOTEC/X.flag.
				string[] parts = part.FullName.Split(new[] { ',' });

				// look for the testing flag, if present tell external calling program that testing is in progress
				FileInfo fi = new FileInfo("/user/Data/ThirdParty/SOLNOTEC/" + parts[0] + ".flag");

				return fi.Exists;
			}
			catch (Exception e)
			{
				CrestronConsole.PrintLine("CPLLCIO isTesting " + e.Message);
				CrestronConsole.PrintLine("CPLLCIO isTesting " + e.StackTrace);
			}

			// Any failure to check the file counts as not testing.
			return false;
		}

		// return a value from an attribute, typed value used if there is no attribute value
		public T getValue<T>(string key, T defaultTo)
		{
			// check if key existed, if not return the default value provided
			if (!_attributes.ContainsKey(key))
			{
				// A missing key returns the caller's default, so getBool gives false and getLong
				// gives 0 for unknown keys.
				return (T)Convert.ChangeType(defaultTo, typeof(T));
			}
			else
			{
				// T must be the exact type used when the key was registered. For example, getLong
				// on a key added by addString throws an InvalidCastException that is not caught
				// here.
				return (T)Convert.ChangeType(((SOLNOTECAttribute<T>)_attributes[key]).Value, typeof(T));
			}
		}

		// return a string value, or empty string
		public string getString(string key)
		{
			return getValue<string>(key, "");
		}

		// return a long value, or 0
		public long getLong(string key)
		{
			return getValue<long>(key, 0);
		}

		// return a bool, false if not found
		public bool getBool(string key)
		{
			return getValue<bool>(key, false);
		}

		// return a double, or 0.0
		public double getDouble(string key)
		{
			return getValue<double>(key, 0);
		}
	}

}
