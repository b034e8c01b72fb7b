/*
 * Presents a steam controller on a touch panel as an extension device, runs its two memory presets
 * and an off command, and can hide the controls behind a PIN keypad. The constructor registers the
 * user attributes and the panel properties. Initialize builds a protocol over the empty transport,
 * and its change events fill the license key, address, port, PIN and visibility fields. Connect
 * reads those fields, so it needs them set first: it links the license, loads the saved PIN, wires
 * the device events and links the device. Device updates and the one-second countdown timer both
 * run handleUpdate, which turns the shared state (_memory, _seconds, and the section flags set by
 * displaySections) into property values. A second, one-shot timer brings the keypad back 120
 * seconds after it is started.
 */
using System;
using System.Timers;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;

using System.IO;

using Crestron.SimplSharp;
using Timer = System.Timers.Timer;

using RAD = Crestron.RAD;
using Common = Crestron.RAD.Common;
using License = SOLNOTEC.License;
using Extension = SOLNOTEC.Extensions;
using Device = SOLNOTEC.Device;

namespace SOLNOTEC.Extensions
{
    /// Steamist Extension to RAD
	public class SteamistExtension : RAD.DeviceTypes.ExtensionDevice.AExtensionDevice, Common.Interfaces.ICloudConnected
    {
        private const string _desc = "steam";
        /// <summary>
        /// Appended to the temperature in line3, which is padded to two digits, so a temperature of
        /// 7 shows as 07° followed by the units.
        /// </summary>
        private const char degree = '°';

        /// Steamist Device Protocol
        private Device.Steamist _device { get; set; } = new Device.Steamist();

        /// Steamist RADKey
        private License.LicenseKey _license { get; set; } = new License.LicenseKey(Assembly.GetExecutingAssembly(), "steam", 120);

        /// Steamist Debugging
        private bool _isDebugging { get; set; } = false;

        /// Steamist PIN Enabled
        private bool _enabledPin { get; set; } = false;

        /// Steamist PIN Timer
        private Timer _timer { get; set; } = new Timer(120000);

        /// Steamist Dictionary Collection
        private readonly Dictionary<string, Common.Interfaces.ExtensionDevice.IPropertyValue> _properties = new Dictionary<string, Common.Interfaces.ExtensionDevice.IPropertyValue>();

        /// PIN Keypad Mode
        private bool _pinMode { get; set; } = true;

        /// <summary>
        /// Digits typed so far on the keypad; "check" and "change" compare it with _currentPin, and
        /// check, change, cancel and save all clear it.
        /// </summary>
        private string _pinCode { get; set; } = "";

        /// Initializing flag
        private bool _initializing { get; set; } = false;

        /// Memory runtime seconds
        private int _totalSeconds { get; set; } = 0;
        /// <summary>
        /// Seconds left in the current memory run, counted down once per _decrement tick; together
        /// with _totalSeconds it gives the radial percentage.
        /// </summary>
        private int _seconds { get; set; } = 0;
        /// <summary>
        /// Memory preset last taken from the device (0 off, 1 or 2); handleUpdate compares it with
        /// _device.Memory to detect a change and reload the countdown.
        /// </summary>
        private int _memory { get; set; } = 0;

        /// Memory timer
        private Timer _decrement { get; set; } = new Timer(1000);

        /// Extension Constructor
        public SteamistExtension()
        {
            // Failures here are printed straight to the console, not through handleConsole, so
            // they appear even when debugging is off.
            try
            {
                // _isDebugging still holds its false initializer at this point, so this message is
                // not printed.
                handleConsole($"CONSTRUCTOR");

                //link our events
                _license.onLicenseExpired += new Action(handleLicenseExpired);
                // A debug toggle from the license updates _isDebugging, which gates every
                // handleConsole message; license commands reach an empty handler.
                _license.onDebugChanged += new Action<bool>(handleLicenseDebug);
                _license.onCommand += new Action<string[]>(handleLicenseCommand);

                //set our debugger
                _isDebugging = _license.isDebugging;

                //turn off our timer for use later
                _timer.Stop();
                // The handler returns the panel to PIN entry once the timer elapses.
                _timer.Elapsed += new ElapsedEventHandler(timerExpired);
                // With AutoReset off, the timer fires once, 120 seconds after it is started, and
                // fires again only after another timerStart.
                _timer.AutoReset = false;

                //declare our user attributes
                AddUserAttribute(Common.Enums.UserAttributeType.Property, "licenseKey", "Enter License Key", "License key for this processor", true, Common.Enums.UserAttributeRequiredForConnectionType.True, Common.Enums.UserAttributeDataType.String, "");
                // The address and port here reach _tcpAddress and _tcpPort through the protocol's
                // string and ushort events, and Connect passes them to the device.
                AddUserAttribute(Common.Enums.UserAttributeType.Property, "tcpAddress", "Steamist Address", "The IP address of the Steamist controller", true, Common.Enums.UserAttributeRequiredForConnectionType.True, Common.Enums.UserAttributeDataType.String, "");
                AddUserAttribute(Common.Enums.UserAttributeType.Property, "tcpPort", "Steamist Port", "The UDP port of the Steamist controller", true, Common.Enums.UserAttributeRequiredForConnectionType.True, Common.Enums.UserAttributeDataType.UShort, "9761");
                // The value reaches _currentPin through handleStrings; a value saved earlier under
                // "currentPin" replaces it in Connect, and an empty result leaves the PIN
                // disabled.
                AddUserAttribute(Common.Enums.UserAttributeType.Property, "pinCode", "Starting PIN Code", "Enter initial numeric PIN code.  Leave blank to disable PIN.", true, Common.Enums.UserAttributeRequiredForConnectionType.True, Common.Enums.UserAttributeDataType.String, "");
                // Read in GetUiDefinition to decide whether the page is shown on the home screen.
                AddUserAttribute(Common.Enums.UserAttributeType.Property, "isVisible", "Show in Home Screen", "Checked to show on Home screen", true, Common.Enums.UserAttributeRequiredForConnectionType.True, Common.Enums.UserAttributeDataType.Boolean, "false");

                //setup our properties
                _properties["mainIcon"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("mainIcon", "", Common.Enums.DevicePropertyType.Display));
                _properties["mainStatus"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("mainStatus", "", Common.Enums.DevicePropertyType.Display));
                _properties["pinCode"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("pinCode", "", Common.Enums.DevicePropertyType.Display));
                // The keypad, pin, save and controls flags mirror the four section fields that
                // displaySections sets and that handleUpdate publishes.
                _properties["keypad"] = CreateProperty<Boolean>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("keypad", "", Common.Enums.DevicePropertyType.IsVisible));
                _properties["pin"] = CreateProperty<Boolean> (new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("pin", "", Common.Enums.DevicePropertyType.IsVisible));
                _properties["save"] = CreateProperty<Boolean> (new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("save", "", Common.Enums.DevicePropertyType.IsVisible));
                _properties["controls"] = CreateProperty<Boolean> (new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("controls", "", Common.Enums.DevicePropertyType.IsVisible));
                // Takes the percentage of run time left, from 0 to 100 in steps of 1.
                _properties["radial"] = CreateProperty<int> (new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("radial", "", Common.Enums.DevicePropertyType.SatisfactionLevel, 0, 100, 1));
                _properties["name"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("name", "", Common.Enums.DevicePropertyType.Display));
                _properties["line1"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("line1", "", Common.Enums.DevicePropertyType.Display));
                _properties["line2"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("line2", "", Common.Enums.DevicePropertyType.Display));
                _properties["line3"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("line3", "", Common.Enums.DevicePropertyType.Display));
                _properties["enabled"] = CreateProperty<Boolean>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("enabled", "", Common.Enums.DevicePropertyType.IsVisible));
                // I01, I02 and I03 hold checkbox icons marking memory 1, memory 2 and off.
                _properties["I01"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("I01", "", Common.Enums.DevicePropertyType.Display));
                _properties["I02"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("I02", "", Common.Enums.DevicePropertyType.Display));
                _properties["I03"] = CreateProperty<string>(new RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("I03", "", Common.Enums.DevicePropertyType.Display));
                // Commit publishes the property set that was just registered.
                Commit();
             }
             catch (Exception ex)
             {
                 CrestronConsole.PrintLine($"CONSTRUCTOR EXCEPTION {ex.Message}");
                 CrestronConsole.PrintLine($"CONSTRUCTOR EXCEPTION {ex.StackTrace}");
             }
        }

       
        
        /// Callback from License Debug Change
        /// <param name="state">The RADKey Debug Console  State</param>
        private void handleLicenseDebug(bool state)
        {
            // The message is logged before the new state is stored, so it prints only when
            // debugging was already on.
            handleConsole($"handleLicenseDebug {state}");
            _isDebugging = state;
        }
        
        /// Callback from License Command
        /// <param name="command">String array to use in custom commands</param>
        private void handleLicenseCommand(string[] command)
        {
        }

        #region driver requirements
        
        /// Implement Do Commands from Inherited and Interfaces
        /// <param name="command">The command to run</param>
        /// <param name="parameters">Associated Parameters</param>
        /// <returns>A Success</returns>
        protected override RAD.Common.Interfaces.ExtensionDevice.IOperationResult DoCommand(string command, string[] parameters)
        {
            // Commands that match no case fall through and return Success without changing
            // anything.
            handleConsole($"DoCommand {command} L:{_license.isLicensed}");
            try
            {
                switch (command)
                {
                    case "memory1":
                        SystemOn(1);
                        break;
                    case "memory2":
                        SystemOn(2);
                        break;
                    case "stop":
                        SystemOff();
                        break;
                    case "keypress":
                        // "10" clears the entry, "11" deletes its last digit and anything else is
                        // appended; for example "1", "2", "11", "3" leaves "13". With no
                        // parameter, the index throws, the catch below logs it, and the method
                        // still returns Success.
                        switch (parameters[0])
                        {
                            default:
                                _pinCode += parameters[0];
                                break;
                            case "10":
                                _pinCode = "";
                                break;
                            case "11":
                                if (_pinCode.Length > 0)
                                    _pinCode = _pinCode.Substring(0, (_pinCode.Length - 1));
                                break;
                        }

                        ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                        // Publishes the typed digits to the pinCode display after each key press.
                        Commit();
                        _pinMode = true;
                        break;
                    case "check":
                        // The check ignores case and compares against the PIN loaded in Connect or
                        // set by "save"; an empty entry matches only an empty PIN.
                        if (!String.Equals(_pinCode ,_currentPin, StringComparison.CurrentCultureIgnoreCase))
                            return new RAD.DeviceTypes.ExtensionDevice.OperationResult(Common.Interfaces.ExtensionDevice.OperationResultCode.Error, "Invalid Pin Code Entered");
                        ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = ""; 
                        // Hides the keypad and check button and shows the memory controls.
                        displaySections(false, false, false, true); 
                        handleUpdate();
                        _pinMode = false;
                        // Re-arms the inactivity timeout, which runs only while a PIN is enabled.
                        timerStart();
                        break;
                    case "change":
                        // Changing the PIN first requires the current one to be entered correctly.
                        if (!String.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase))
                            return new RAD.DeviceTypes.ExtensionDevice.OperationResult(Common.Interfaces.ExtensionDevice.OperationResultCode.Error, "Invalid Pin Code Entered");
                        ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = "";
                        // Stores the code just verified, then shows the keypad with the Save
                        // button so a new code can be typed and committed by "save".
                        SaveSetting("currentPin", _pinCode); 
                        _pinCode = "";
                        displaySections(true, false, true, false);
                        handleUpdate();
                        _pinMode = false;
                        timerStart();
                        break;
                    // Clears the entry and returns to the controls without checking any PIN.
                    case "cancel":
                        ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";
                        displaySections(false, false, false, true);
                        handleUpdate();
                        timerStart();
                        break;
                    // The typed entry becomes the new PIN and is saved under "currentPin", which
                    // getSetting reads back on the next Connect.
                    case "save":
                        ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = ""; 
                        displaySections(false, false, false, true);
                        handleUpdate();
                        // _enabledPin is worked out only in Connect, so whether a PIN is required
                        // changes only on the next Connect.
                        _currentPin = _pinCode;
                        SaveSetting("currentPin", _currentPin);
                        _pinCode = "";
                        timerStart();
                        break;
                }

            }
            catch (Exception ex) { CrestronConsole.PrintLine("DOCommand Exception " + ex.Message); }
            
            // Returned for every path except a failed PIN check, including commands whose
            // exceptions were caught above.
            return new RAD.DeviceTypes.ExtensionDevice.OperationResult(Common.Interfaces.ExtensionDevice.OperationResultCode.Success);
        }
        
        /// Timer start
        private void timerStart()
        {
            // Without a PIN the timer never starts, so the keypad is never brought back
            // automatically.
            if (!_enabledPin) return;
            _timer.Start();
        }
        private void timerStop() { _timer.Stop(); }

        /// Timer expired
        /// <param name="sender">Event Sender</param>
        /// <param name="args">Event Arguments</param>
        private void timerExpired(object sender, ElapsedEventArgs args)
        {
            // Runs on a timer thread and shows the keypad with the check button while hiding the
            // controls, so a PIN is needed again.
            _pinMode = true;
            displaySections(true, true, false, false);
            handleUpdate();
        }

        /// Implement Property Changed from Interfaces
        /// <param name="propertyKey">The property key to change</param>
        /// <param name="value">New property value</param>
        protected override RAD.Common.Interfaces.ExtensionDevice.IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            // Property writes from the panel are acknowledged without changing any state.
            return new RAD.DeviceTypes.ExtensionDevice.OperationResult(Common.Interfaces.ExtensionDevice.OperationResultCode.Success);
        }

        /// Implement Property Changed from Interfaces
        /// <param name="objectId">The extension name</param>
        /// <param name="propertyKey">The property key to change</param>
        /// <param name="value">New property value</param>
        protected override RAD.Common.Interfaces.ExtensionDevice.IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new RAD.DeviceTypes.ExtensionDevice.OperationResult(Common.Interfaces.ExtensionDevice.OperationResultCode.Success);
        }
        
        /// Implement Disconnect from Inherited and Interfaces
        public override void Disconnect()
        {
            // Both timers and the device are stopped, so neither the countdown nor the PIN timeout
            // fires after a disconnect.
            handleConsole("Disconnect");
            _decrement?.Stop();
            _timer?.Stop();
            _device?.Stop();
        }

        #endregion
        #region device specific code

        /// Command for setting to memory 1
        [Common.Attributes.Programming.ProgrammableOperation("Memory 1")]
        public void Memory1()
        {
            // Shares SystemOn with the "memory1" panel command, so the license check and events
            // apply to both.
            SystemOn(1);
        }

        /// Command for setting to memory 2
        [Common.Attributes.Programming.ProgrammableOperation("Memory 2")]
        public void Memory2()
        {
            SystemOn(2);
        }

#endregion

        /// Event Called when the Steam is powered ON
        [Common.Attributes.Programming.ProgrammableEvent("Steam Is On")]
        public event Action SystemIsOn;

        /// Event Called when the Steam is turned OFF
        [Common.Attributes.Programming.ProgrammableEvent("Steam Is Off")]
        public event Action SystemIsOff;


        #region steamist
        #region steamist commands

        /// Command for setting to SteamOn
        /// <param name="preset">Memory preset</param>
        private void SystemOn(int preset)
        {
            handleConsole($"On P:{preset} L:{_license.isLicensed}");

            // When unlicensed, no preset is sent, no event is raised and the timer is not started.
            if (!_license.isLicensed) return;
            _device.setMemory(preset);

            // Raised as soon as the preset is requested, not when the device confirms it.
            SystemIsOn?.Invoke();
            timerStart();
        }

        /// Command for setting to SteamOff
        [Common.Attributes.Programming.ProgrammableOperation("Off")]
        public void SystemOff()
        {
            handleConsole($"Off L:{_license.isLicensed}");
            // Unlicensed calls leave the display and the device unchanged.
            if (!_license.isLicensed) return;
            
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainIcon"]).Value = "icGenericSecurity";
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainStatus"]).Value = "^Off";
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = "^Off";

            // Preset 0 is the off request; no Commit is called in this method, and handleUpdate
            // later overwrites the three display values from _memory.
            _device.setMemory(0);

            // Raised right after the off request, before any update from the device.
            SystemIsOff?.Invoke();
 
            timerStart();
        }

#endregion

#endregion
       
       
        /// Extension Initializer, setup device protocols
        public void Initialize()
        {
            //this is called when the device is being created in UI Designer. Only load the device driver here, no
            // connection should be made since it wont be disconnected.
            // This is required to make the Programming options available. Only load do not start any services while
            // acting as a place holder.
            try
            {
                handleConsole("*** INITIALIZE");
                // The transport does nothing, so the protocol serves only to deliver the
                // programmed attribute values to the handlers below.
                ConnectionTransport = new Extension.Helper.Transport();
                DeviceProtocol = new Extension.Helper.Protocol(ConnectionTransport, 0x01);
                // Loads the driver data into the protocol; no connection is opened here.
                DeviceProtocol.Initialize(DriverData);
                ((Extension.Helper.Protocol)DeviceProtocol).onStringChanged += new Extension.Helper.AttributeChanged<string>(handleStrings);
                ((Extension.Helper.Protocol)DeviceProtocol).onBoolChanged += new Extension.Helper.AttributeChanged<bool>(handleBools);
                ((Extension.Helper.Protocol)DeviceProtocol).onUShortChanged += new Extension.Helper.AttributeChanged<UInt16>(handleUShorts);
            }
            catch (Exception ex)
            {
                // Failures are printed directly, whatever the debug state.
                CrestronConsole.PrintLine($"** EXCEPTION INITIALIZE: [{ex.Message}]");
                CrestronConsole.PrintLine($"** EXCEPTION INITIALIZE: [{ex.StackTrace}]");
            }

           
        }

        /// License Key from Programming
        private string _licenseKey { get; set; }
        /// TCPIP Address from Programming
        private string _tcpAddress { get; set; }
        /// PIN Code from Programming
        private string _currentPin { get; set; }
        /// Strings from Protocol
        /// <param name="key">Attribute Key</param>
        /// <param name="value">Attribut Value</param>
        private void handleStrings(string key, string value)
        {
            // Keys other than the three below are ignored.
            handleConsole($"handleStrings {key}:{value}");
            switch(key)
            {
                case "licenseKey":
                    _licenseKey = value;
                    break;
                case "tcpAddress":
                    _tcpAddress = value;
                    break;
                case "pinCode":
                    // This programmed PIN can be replaced in Connect by a previously saved
                    // "currentPin" setting.
                    _currentPin = value;
                    break;
            }
        }
        /// Visibility flag from programming
        private bool _isVisible { get; set; }
        /// <summary>
        /// Section flags set by displaySections and published by handleUpdate: _keypad feeds
        /// "keypad", _check feeds "pin", _save feeds "save" and _controls feeds "controls".
        /// </summary>
        private bool _keypad { get; set; }
        private bool _check { get; set; }
        private bool _save { get; set; }
        private bool _controls { get; set; }
        /// Bools from Protocol
        /// <param name="key">Attribute Key</param>
        /// <param name="value">Attribut Value</param>
        private void handleBools(string key, bool value)
        {
            // Only isVisible is kept; GetUiDefinition reads it when it builds the page.
            handleConsole($"handleBools {key}:{value}");
            switch(key)
            {
                case "isVisible":
                    _isVisible = value;
                    break;
            }
        }

        /// TCPIP Port from Programming
        private UInt16 _tcpPort { get; set; }
        /// UShorts from Protocol
        /// <param name="key">Attribute Key</param>
        /// <param name="value">Attribut Value</param>
        private void handleUShorts(string key, UInt16 value)
        {
            handleConsole($"handleUShorts {key}:{value}");
            switch (key)
            {
                case "tcpPort":
                    // Passed to the device link in Connect; it stays 0 unless the protocol reports
                    // a value.
                    _tcpPort = value;
                    break;
            }
        }
        
        /// Extension Connection
        public override void Connect()
        {
            // Connect relies on the fields that Initialize's protocol events set; if they are
            // still unset, null or 0 reach the license and device links.
            handleConsole("*** CONNECT");
            try
            {
                // Set before the license and device are linked, so it stays true even when a later
                // step throws.
                Connected = true;

                //setup our RAD license
                _license.Link(_licenseKey);

                //setup our memory decrement timer
                _decrement.Enabled = true;
                // Removing the handler before adding it keeps repeated Connect calls from
                // attaching handleDecrement twice.
                _decrement.Elapsed -= handleDecrement;
                _decrement.Elapsed += new ElapsedEventHandler(handleDecrement);
                // The timer is already enabled, so its first tick, if no run has been picked up
                // yet, finds _seconds at 0, stops the timer and resets the counters until
                // handleUpdate restarts it.
                _decrement.AutoReset = true;

                // A saved "currentPin" wins over the programmed pinCode; if nothing is saved yet,
                // the programmed value is saved.
                _currentPin = getSetting<string>("currentPin", _currentPin);

                handleConsole($"****V:{_isVisible} CP:{_currentPin}");
                // A PIN is required only when one is configured, and the panel starts in PIN mode
                // in that case.
                _enabledPin = !String.IsNullOrEmpty(_currentPin);
                _pinMode = _enabledPin;

                //setup out device protocol
                _device.onConsole += new Action<string>(handleConsole);
                _device.onTCPError += new Action(handleTCPInvalid);
                _device.onException += new Action<string, Exception>(handleException);
                // onBegin and onEnd bracket the device's startup, showing a spinner and then the
                // sections; onUpdate refreshes the panel.
                _device.onBegin += new Action(handleBegin);
                _device.onEnd += new Action(handleEnd);
                _device.onUpdate += new Action(handleUpdate);

                //and connect it
                _device.Link(_tcpAddress, _tcpPort);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"** EXCEPTION CONNECT: [{ex.Message}]");
                CrestronConsole.PrintLine($"** EXCEPTION CONNECT: [{ex.StackTrace}]");
            }
        }

        /// Allows programming to use multiple default settings
        /// <param name="key">The Attribute Name</param>
        /// <param name="original">The default value</param>
        /// <returns>The attribute value</returns>
        T getSetting<T>(string key, T original)
        {
            // Returns the saved value converted to T, or saves and returns the given default when
            // no value is stored.
            T returnValue = original;

            var loadValue = GetSetting(key);
            // A null result means no value has been saved under this key.
            if (loadValue != null)
            {
                // Conversion uses the invariant culture, so "9761" becomes 9761 for a numeric type
                // whatever the locale; a value that cannot be converted throws to the caller.
                returnValue = (T)Convert.ChangeType(loadValue, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                // Saving the default on first load means later loads find a stored value.
                SaveSetting(key, original);
            }

            return returnValue;
        }

        /// Gets the UI visibility on the home page from the attribute custom in Programming
        /// <param name="uiFolderPath">The path to the uiDefinition Folder</param>
        /// <returns>The UI Definition file</returns>
        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                // Reads UiDefinition.xml from the given folder every time the UI definition is
                // requested.
                var xmlPath = uiFolderPath + "/UiDefinition.xml";
                handleConsole($"getUIDefinition {_isVisible}:{xmlPath}");
                var xmlFile = File.ReadAllText(xmlPath);
                // When _isVisible is set, only the exact text showinhomepage="#false" is changed
                // to "#true"; otherwise the file is returned as read.
                return !_isVisible ? xmlFile : xmlFile.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"");
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("getUIDefinition Exception " + ex.Message);
                // A read failure yields an empty definition instead of an exception.
                return "";
            }
        }
        
        /// Visibility flags for the UI
        /// <param name="pin">Show/Hide PIN Code Display</param>
        /// <param name="check">Show/Hide Check Button</param>
        /// <param name="save">Show/Hide Save Button </param>
        /// <param name="controls">Show/Hide Memory Buttons </param>
        private void displaySections(bool pin, bool check, bool save, bool controls)
        {
            // Only the flags are stored here; the panel changes when handleUpdate publishes them.
            handleConsole($"handleDisplay P:{pin} C:{check} S:{save} C:{controls}");
            _keypad = pin;
            _check = check;
            _save = save;
            _controls = controls;
        }

        /// System is Starting
        private void handleBegin()
        {
            handleConsole("BEGIN");
            // _initializing marks the span between the device's begin and end events.
            _initializing = true;
            // Shows a spinner with the initializing text, and handleError hides all four sections.
            handleError("^Initializing", "icSpinner");
        }
        /// System is Ready
        private void handleEnd()
        {
            try
            {
                handleConsole("END");
                // With a PIN enabled, the keypad and check button are shown and the controls
                // hidden; without one, only the controls are shown.
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
                handleUpdate();
                _initializing = false;
            }
            catch (Exception ex)
            {
                handleConsole("handleEnd exception " + ex.Message);
            }
        }

        /// Memory runtime update
        /// <param name="sender">Event Sender</param>
        /// <param name="args">Event Arguments</param>
        private void handleDecrement(object sender, ElapsedEventArgs args)
        {
            // The countdown ends when _seconds reaches 0 or the device reports off; for a 1:30
            // run, _totalSeconds is 90, 90 ticks bring _seconds to 0, and the next tick ends it.
            if (_seconds == 0 || _device.Memory == 0)
            {
                _decrement.Stop();
                // Off is requested only when a run was active, which also raises SystemIsOff when
                // licensed.
                if(_memory != 0)
                    SystemOff();
                
                // Device time and local counters are all zeroed so a later preset change reloads
                // the countdown from fresh values.
                _device.Minutes = 0;
                _device.Seconds = 0;
                _totalSeconds = 0;
                _seconds = 0;
                _memory = 0;
            }
            else _seconds--;
            // Each tick refreshes the clock text and the radial.
            handleUpdate();
        }
       
        /// Device Update
        private void handleUpdate()
        {
            handleConsole("handleUpdate");
            // The countdown is reloaded only when the device's preset differs from _memory; for
            // example 20 minutes 30 seconds gives 1230 seconds, and the decrement timer is
            // restarted.
            if (_device.Memory != _memory)
            {
                _totalSeconds = _seconds = (_device.Minutes * 60) + _device.Seconds;
                _memory = _device.Memory;
                _decrement.Start();
                handleConsole($"TS:{_totalSeconds} {_seconds}");
            }
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<Boolean>)_properties["keypad"]).Value = _keypad;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<Boolean>)_properties["pin"]).Value = _check;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<Boolean>)_properties["save"]).Value = _save;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<Boolean>)_properties["controls"]).Value = _controls;

            // Presets other than 0, 1 and 2 leave the icon, status and line2 empty.
            string icon = "";
            string status = "";
            string line2 = "";
            switch (_memory)
            {
                case 0:
                    icon = "icStop";
                    status = "^Off";
                    line2 = "^Off";
                    break;
                case 1:
                    icon = "icRemoteButtonGreen";
                    status = "^Memory1R";
                    line2 = "^Memory1";
                    break;
                case 2:
                    icon = "icRemoteButtonGreen";
                    status = "^Memory2R";
                    line2 = "^Memory2";
                    break;
            }

            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainIcon"]).Value = icon;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainStatus"]).Value = status;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = status;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["name"]).Value = _device.Name;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["line2"]).Value = line2;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["line3"]).Value = $"{_device.Temperature:00}{degree} {_device.Units}";
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<Boolean>)_properties["enabled"]).Value = _device.Memory != 0;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["I01"]).Value = _memory == 1 ? "icCheckboxOn" : "icCheckboxOff";
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["I02"]).Value = _memory == 2 ? "icCheckboxOn" : "icCheckboxOff";
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["I03"]).Value = _memory == 0 ? "icCheckboxOn" : "icCheckboxOff";

            // Only the minutes and seconds parts are shown in line1, so 1230 seconds reads 20:30.
            var time = TimeSpan.FromSeconds(_seconds);

            // Percentage of the run left: 615 of 1230 seconds gives 50; when off, the value is 0.
            var evaluate = (int) (_memory == 0 ? 0 : ((float) _seconds / (float)_totalSeconds * 100d));
            handleConsole($"S:{_seconds} X:{evaluate}");
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<int>)_properties["radial"]).Value = evaluate;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["line1"]).Value = $"{time.Minutes:00}:{time.Seconds:00}";
            // Publishes all values set above in one commit.
            Commit();
        }

        /// RADKey Has Expired
        private void handleLicenseExpired()
        {
            // Shows the expiry text with the red default icon and hides the sections.
            handleError("^LicenseExpired");
        }
        /// TCP Error
        private void handleTCPInvalid()
        {
            // Raised by the device on a connection error and shown the same way as license expiry.
            handleError("^TCPInvalid");
        }

        /// Common Error Notificatier
        /// <param name="text">The visible text to the Repel</param>
        /// <param name="icon">The icon glyph to display</param>    
        private void handleError(string text, string icon = "icRemoteButtonRed")
        {
            // The stored section flags are left unchanged, so the next handleUpdate shows the
            // sections again from them.
            handleConsole("handleError " + text + ":" + icon);
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["pin"]).Value = false;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["save"]).Value = false;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["controls"]).Value = false;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainIcon"]).Value = icon;
            ((RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainStatus"]).Value = text;
            Commit();
        }

        /// Handle an exception
        /// <param name="name">The name of the error</param>
        /// <param name="ex">The exception itself containing the call stack</param>
        private void handleException(string name, Exception ex)
        {
            // The console lines appear only when debugging, but the exception is always written to
            // the error log.
            handleConsole(name ?? "");
            handleConsole(ex.Message ?? "");
            handleConsole(ex.StackTrace ?? "");
            ErrorLog.Exception("SOLNOTEC " + name, ex);
        }

        /// Custom Console that can manage debugging options and messages
        /// <param name="line">The message to output to the Diagnostics or Debug Console</param>
        private void handleConsole(string line)
        {
            // All diagnostic output in this class passes through here and shows only while
            // debugging is on.
            if(_isDebugging) CrestronConsole.PrintLine(line);
        }
    }
}
