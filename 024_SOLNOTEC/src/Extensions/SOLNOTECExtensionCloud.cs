/*
 * Base class for cloud extension drivers. It wires license events, registers user attributes and
 * UI properties, runs a pin-code entry flow with a timeout, stores configuration values pushed by
 * the Protocol, and rewrites the UI definition text to match those settings. The constructor hooks
 * up the license before anything else runs. Initialize then creates the transport and protocol
 * whose events fill the configuration fields. License callbacks do nothing until onEnd marks the
 * driver initialized. Once onError latches _hasError, later error messages are dropped until
 * onEnd(reset: true) clears it.
 */
namespace SOLNOTEC.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Crestron.RAD.Common.Enums;
    using Crestron.RAD.Common.Interfaces;
    using Crestron.RAD.Common.Interfaces.ExtensionDevice;
    using Crestron.RAD.Common.Transports;
    using Crestron.RAD.DeviceTypes.ExtensionDevice;
    using Crestron.SimplSharp;
    using SOLNOTEC.License;
    using SOLNOTEC.Support;

    public class SOLNOTECExtensionCloud : AExtensionDevice, ICloudConnected, ISerial
    {
        /// <summary>
        /// License helper for this assembly. establishLicense subscribes to its events and
        /// ProcessDispose clears them.
        /// </summary>
        protected LicenseKey _license { get; set; } = new LicenseKey(System.Reflection.Assembly.GetExecutingAssembly(), 60);
        protected FillIns _fillIns { get; set; } = new FillIns(System.Reflection.Assembly.GetExecutingAssembly(), string.Empty);
        protected bool _isInitialized { get; set; }
        protected bool _isDebugging { get; set; }
        protected bool _isTesting { get; set; }
        protected bool _isEnabled { get; set; }

        /// <summary>
        /// Holds the "License" attribute value, upper-cased in onStrings.
        /// </summary>
        protected string _licenseKey { get; set; } = string.Empty;
        protected string _en { get; set; }
        protected string _ei { get; set; }
        /// <summary>
        /// _pinCode collects the digits typed so far. _currentPin is the value it is compared
        /// against, and it only changes when a new pin is saved through "pinCleared".
        /// </summary>
        protected string _pinCode { get; set; } = String.Empty;
        protected string _currentPin { get; set; } = string.Empty;
        protected string _initialPin { get; set; }
        /// <summary>
        /// Replaced on every timerStart, so at most one pin timeout is pending.
        /// </summary>
        protected SOLNOTECTimer _timer { get; set; }
        protected bool _enabledPin { get; set; }
        protected bool _showPin { get; set; }
        protected bool _showCheck { get; set; }
        protected bool _showSave { get; set; }
        protected bool _showControls { get; set; }
        /// <summary>
        /// Defaults to 120 until the "Pin Timeout (m)" value arrives in onUShorts. timerStart
        /// passes it to SOLNOTECTimer.
        /// </summary>
        protected ushort _pinTimeout { get; set; } = 120;

        /// <summary>
        /// Keyed by property name. establishPropertiesMain must run before onError, and
        /// establishPropertiesPincode before processUiInputsPinCode, because those methods index
        /// and cast entries without checking that they exist.
        /// </summary>
        protected readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();

        protected bool _onHome { get; set; }
        protected bool _onRoom { get; set; }
        protected bool _onClick { get; set; } = true;
        protected bool _onlyFeedback { get; set; }
        protected bool _onlyTile { get; set; } = true;

        protected SOLNOTECExtensionCloud(string id, string name, bool testing)
        {
            // A testing build turns debugging on from the start, so the console logging in the
            // constructor and establishLicense is already visible.
            _isTesting = testing;
            _isDebugging = testing;
        
            _ei = id;
            _en = name;
                    
            // The id is given to the license before establishLicense subscribes to its events.
            _license.setID(id);
            
            establishLicense();
		}
        
		private void establishLicense()
		{
            onConsole("--establishLicense()");
            
			_license.onException += onException;
			_license.onLicensed += ProcessLicenesed;
			_license.onDebugging += onDebugging;
			_license.onCommand += onCommand;
			_license.onDispose += ProcessDispose;

			// Debugging is on if any of the three flags is set. onDebugging recomputes it the same
			// way whenever the license reports a change.
			_isDebugging = _isTesting || _license.isDebugging || _license.isTesting;
			onDebugStateChanged(_isDebugging);
		}

        private void ProcessDispose()
        {
            onConsole("--ProcessDispose()");

            // Nulls the license delegates so that later license callbacks no longer reach this
            // instance.
            _license.onConsole = null;
            _license.onLicensed = null;
            _license.onDebugging = null;
			_license.onCommand = null;
			_license.onDispose = null;
        }

		private void ProcessLicenesed()
		{
            onConsole($"--ProcessLicenesed is {_license.isLicensed} and Initialized is {_isInitialized} and has error is {_hasError} ");
            
            // License notifications that arrive before onEnd sets _isInitialized are dropped, not
            // queued.
            if (!_isInitialized) return;
            
            if (_license.isLicensed)
            {
                onLicensed();
            }
            else
            {
                onLicenseExpired();
            }
        }

        protected virtual void onLicensed()
        {
            // Ends initialization and clears the error latch, so the license state can replace an
            // earlier error display.
            onEnd(reset: true);
        }

        protected virtual void onLicenseExpired()
        {
            // hasError true latches the error, so later onError calls are ignored until a reset.
            onError("The license for this driver has expired, please return to solnotec.example and process.", icon: "icRemoteButtonWarning", hasError: true);
        }
        
        protected virtual void onDebugging()
	    {
            onConsole($"--onDebugging(): with debugging {_license.isDebugging}");
            
	        _isDebugging = _isTesting || _license.isDebugging || _license.isTesting;
            
            onDebugStateChanged(_isDebugging);
		}

        protected virtual void onDebugStateChanged(bool state)
        {
            
        }

        protected virtual void onCommand(string command)
		{
			
		}

		protected void establishAttributesLicense(string url = "https://solnotec.example/")
		{
            // Registers the required License entry, an acknowledgment list and an optional
            // debugging information item. Only the url default can be changed by the caller.
            AddUserAttribute(UserAttributeType.URI, string.Empty, "License", "This is the license, it is case sensitive.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, url, "SOLNOTEC-");
            AddUserAttribute(UserAttributeType.StringList, "License", "Attention", "Please Note", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, string.Empty);
            AddUserAttribute(UserAttributeType.Information, "Debugging", "Extended Debugging", "Only to be used when AT or SOLNOTEC is assisting.", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.String, string.Empty);
		}

        protected void establishAttributesScreen(bool home = false, bool room = true)
        {
            // The boolean defaults become "On"/"Off" strings. The chosen values come back through
            // onBools under these same key names.
            AddUserAttribute(UserAttributeType.StringList, "Show on Home Screen", "Home Screen", "Show this driver on the home screen.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, home ? "On" : "Off");
            AddUserAttribute(UserAttributeType.StringList, "Show on Room Screen", "Room Screen", "Show this driver on the room screen.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, room ? "On" : "Off");
        }

        protected void establishAttributesClick(bool click = true)
        {
            AddUserAttribute(UserAttributeType.StringList, "On Remote Click", "Double Touch", "Toggle touches to perform an action.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, click ? "On" : "Off");
        }

        protected void establishAttributesFeedback(bool click = false)
        {
            AddUserAttribute(UserAttributeType.StringList, "Feedback Only", "Feedback Only", "Feedback only, no active controls.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, click ? "On" : "Off");
        }

        protected void establishAttributesTileOnly(bool click = false)
        {
            AddUserAttribute(UserAttributeType.StringList, "Tile Only", "Tile Only", "Tile only display, no need for popups.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, click ? "On" : "Off");
        }

        protected void establishAttributesPinCode(string start = "")
        {
            // The value chosen here arrives in onStrings under "Pin Code" and is stored in
            // _initialPin.
            AddUserAttribute(UserAttributeType.StringList, "Pin Code", "Pin Code", "Some actions requires a 4 digit pin code.", true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, start);
        }
        
        
        protected void establishPropertiesMain()
		{
            // Each entry is created with a fixed value type. Later code casts to
            // PropertyValue<string> or PropertyValue<bool>, so the key and type must stay matched.
            _properties["icon"] = CreateProperty<string>(new PropertyDefinition("icon", string.Empty, DevicePropertyType.String));
            _properties["check"] = CreateProperty<string>(new PropertyDefinition("check", string.Empty, DevicePropertyType.String));
            _properties["feedback"] = CreateProperty<string>(new PropertyDefinition("feedback", string.Empty, DevicePropertyType.String));
            _properties["description"] = CreateProperty<string>(new PropertyDefinition("description", string.Empty, DevicePropertyType.String));
            _properties["showControls"] = CreateProperty<bool>(new PropertyDefinition("showControls", string.Empty, DevicePropertyType.Boolean));
        }

        protected void establishPropertiesPincode()
        {
            _properties["pinCode"] = CreateProperty<string>(new PropertyDefinition("pinCode", string.Empty, DevicePropertyType.String));
            _properties["pinModal"] = CreateProperty<bool>(new PropertyDefinition("pinModal", string.Empty, DevicePropertyType.Boolean));
            _properties["pinAccepted"] = CreateProperty<bool>(new PropertyDefinition("pinAccepted", string.Empty, DevicePropertyType.Boolean));
            _properties["pinCleared"] = CreateProperty<bool>(new PropertyDefinition("pinCleared", string.Empty, DevicePropertyType.Boolean));
        }
        
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"\r\nDoCommand called - {command} - {(parameters.Length > 0 ? parameters[0] : String.Empty)}");
            
            // Only checks the license. It returns Error when unlicensed and otherwise Success,
            // with no command handling of its own.
            if(!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License has expired.");
            
            return new OperationResult(OperationResultCode.Success);
        }
        
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
		{
			onConsole($"\r\nSetDriverPropertyValue called - {propertyKey}, {value}");
            
			if(!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License has expired.");
			
			return new OperationResult(OperationResultCode.Success);
		}

		protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
		{
			onConsole($"\r\nSetDriverPropertyValue called - {propertyKey}, {value}");
            
			if(!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License has expired.");
            
			return new OperationResult(OperationResultCode.Success);
		}
        
		
        /// <summary>
        /// Drives the pin keypad. It returns false only when a pin does not match for "pinEntered"
        /// or "reload", or when "pinCleared" arrives outside save mode. Unrecognized commands
        /// return true with no effect.
        /// </summary>
        protected bool processUiInputsPinCode(string command, string[] parameters)
        {
            switch (command)
            {
                case "pinInput":
                    // "Clear" empties the entry and "Back" drops the last character, doing nothing
                    // on an empty entry. Anything else is appended. For example, "12" then "3"
                    // gives "123", and "Back" brings it back to "12".
                    switch (parameters[0])
                    {
                        case "Clear":
                            _pinCode = string.Empty;
                            break;
                        case "Back":
                            _pinCode = string.IsNullOrEmpty(_pinCode) ? string.Empty : _pinCode.Substring(0, _pinCode.Length-1);
                            break;
                        default:
                            _pinCode += parameters[0];
                            break;
                    }
                    
                    
                    ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                    // Publishes the updated pinCode property after each keypress.
                    Commit();
                    break;
                case "pinEntered":
                    onConsole("pinEntered");
                    // The comparison ignores case using the current culture. On a mismatch the
                    // typed entry is kept and nothing is shown or committed.
                    if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase)) return false;
                    ((PropertyValue<string>)_properties["pinCode"]).Value = String.Empty;
                    _pinCode = string.Empty;
                    // A correct pin hides the keypad, reveals the controls and restarts the
                    // inactivity timeout.
                    displaySections(pin: false, check: false, save: false, controls: true);
                    onUpdate();
                    timerStart();
                    break;
                case "reload":
                    onConsole("reload");
                    if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase)) return false;
                    ((PropertyValue<string>)_properties["pinCode"]).Value = String.Empty;
                    _pinCode = string.Empty;
                    // A correct pin here opens the keypad in save mode, where the next
                    // "pinCleared" stores whatever is typed as the new pin.
                    displaySections(pin: true, check: false, save: true, controls: false);
                    onUpdate();
                    timerStart();
                    break;
                case "pinClosed":
                        ((PropertyValue<string>)_properties["pinCode"]).Value = String.Empty;
                        _pinCode = string.Empty;
                        // Closing the keypad counts as verified when it was in save mode or the
                        // pin is disabled. Otherwise the keypad and check sections stay visible
                        // and the controls stay hidden.
                        bool pinVerified = _showSave || !_enabledPin;
                        displaySections(pin: !pinVerified, check: !pinVerified, save: false, controls: pinVerified);
                        onUpdate();
                        Commit();
                        timerStart();
                        break;
                    case "pinCleared":
                        // Valid only in save mode. _currentPin takes the typed value before
                        // _pinCode is cleared, and the value is persisted under "PinSetup".
                        if (!_showSave) return false;
                        ((PropertyValue<string>)_properties["pinCode"]).Value = String.Empty;
                        displaySections(pin: false, check: false, save: false, controls: true);
                        onUpdate();
                        _currentPin = _pinCode;
                        SaveSetting("PinSetup", _pinCode);
                        _pinCode = string.Empty;
                        timerStart();
                        break;
            }
            
            return true;
        }
        
        protected void timerStart()
        {
            // With the pin disabled, no timeout is ever started.
            if (!_enabledPin) return;
            
            // Disposes any running timer first, so each call restarts the full timeout instead of
            // adding a second one.
            _timer?.Dispose();
            _timer = new SOLNOTECTimer(_pinTimeout, false);
            _timer.onTimedout += ProcessPinTimedout;
        }

        protected void timerStop()
        {
            _timer?.Dispose();
        }

        /// <summary>
        /// Only sets the flags. Callers follow with onUpdate so subclasses can redraw from them.
        /// </summary>
        protected void displaySections(bool pin, bool check, bool save, bool controls)
        {
            _showPin = pin;
            _showCheck = check;
            _showSave = save;
            _showControls = controls;
        }
        
        public virtual void Initialize()
        {
            try
	       	{
                onConsole("Initialize()");
                
                // The transport and protocol are created here, not in the constructor. The value
                // handlers are attached after DriverData is loaded. A failure is logged and not
                // rethrown.
                ConnectionTransport = new HttpTransport();
                DeviceProtocol = new Protocol(ConnectionTransport, 1);
                DeviceProtocol.Initialize(DriverData);

                ((Protocol)DeviceProtocol).onStringChanged += onStrings;
                ((Protocol)DeviceProtocol).onBoolChanged += onBools;
                ((Protocol)DeviceProtocol).onUShortChanged += onUShorts;
            }
			catch (Exception e)
        	{
        		onException("Initialize()", e);
        	}
        }
        
        protected virtual void onStrings(string key, string value)
        {
            // The License and Pin Code values are masked in the log.
            onConsole($"onStrings - {key} - {(key == "License" || key == "Pin Code" ? "***" : value)}");
                    
            switch (key)
            {
                case "License":
                    // Upper-cased, so the key is stored the same way whatever case is entered in
                    // the attribute.
                    _licenseKey = value.ToUpper();
                    break;
                case "Pin Code":
                    _initialPin = value;
                    break;
            }
        }

        protected virtual void onBools(string key, bool value)
        {
            onConsole($"onBools - {key} = {value}");
                        
            switch (key)
            {
                case "Show on Home Screen":
                    _onHome = value;
                    break;
                case "Show on Room Screen":
                    _onRoom = value;
                    break;
                case "On Remote Click":
                    _onClick = value;
                    break;
                case "Feedback Only":
                    _onlyFeedback = value;
                    break;
                case "Tile Only":
                    _onlyTile = value;
                    break;
            }
        }
                
        protected virtual void onUShorts(string key, ushort value)
        {
            onConsole($"onUShorts - {key} - {value}");
                        
            switch (key)
            {
                case "Pin Timeout (m)":
                    _pinTimeout = value;
                    break;
            }
        }
        
		/// <summary>
		/// Returns the stored setting converted to T with invariant culture, or original when none
		/// exists. In that case original is saved, so later calls find it. For example,
		/// getSetting("x", 5) with nothing stored saves and returns 5, and a stored "7" converts to
		/// 7. A failed conversion throws to the caller.
		/// </summary>
		protected T getSetting<T>(string key, T original)
		{
			T result = original;
            
			object setting = GetSetting(key);
			if (setting != null)
			{
				result = (T)Convert.ChangeType(setting, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}
			else
            {
                SaveSetting(key, original);
			}
            
			return result;
		}
		
		public override void Dispose()
        {
            onConsole("Disposing?");
            
			// The license is disposed before the base device.
			_license.Dispose();

			base.Dispose();
		}

        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                // The path is joined by plain concatenation, so uiFolderPath must already end with
                // a separator.
                string uiDefinitionPath = uiFolderPath + @"UiDefinition.html";

                onConsole($"GetUiDefinition(): onClick({_onClick}), Home({_onHome}), Room({_onRoom}) at {uiDefinitionPath}");

                var embeddedResource = System.IO.File.ReadAllText(uiDefinitionPath);
                // Each step takes the previous text. Tile-only removes the popup condition, the
                // click flag is stripped only when both click and tile-only are off, and the home
                // and room markers switch from false to true. For example, home on and room off
                // changes only homeScreenVisible. Any read failure returns an empty string.
                var textTile = _onlyTile ? embeddedResource.Replace($"$if(not isRemoteFlow ${{ this.within_popup ${{=>ubyBelratiaEvents_onlyTile_0>}} }} )$", string.Empty) : embeddedResource;
                var textClick = !_onClick && !_onlyTile ? textTile.Replace($"remoteClick: true", string.Empty) : textTile;
                var textHome = _onHome ? textClick.Replace($"${{homeScreenVisible:false}}", "${homeScreenVisible:true}") : textClick;
                return _onRoom ? textHome.Replace($"${{roomScreenVisible:false}}", $"${{roomScreenVisible:true}}") : textHome;
            }
            catch (Exception ex)
            {
                onException("GetUiDefinition()", ex);
            }
            return string.Empty;
        }
        
        protected void onConsole(string line)
		{
			// Prints only while debugging, with the driver name as a prefix.
			if (_isDebugging) Crestron.SimplSharp.CrestronConsole.PrintLine(_en + "::" + line);
		}

        protected void onException(string area, Exception ex)
        {
            // Exceptions are printed whether or not debugging is on, and are also written to the
            // error log.
            Crestron.SimplSharp.CrestronConsole.PrintLine($"(0^0) {_en}::{area}: {ex.Message}");
            Crestron.SimplSharp.CrestronConsole.PrintLine($"(0^0) {_en}::{area}: {ex.StackTrace}");
            
            Crestron.SimplSharp.ErrorLog.Exception($"{_en}::{area}", ex);
        }

        protected void onErrorLog(string message)
        {
            Crestron.SimplSharp.ErrorLog.Error(message);
            // The detailed message goes only to the error log. The UI shows a generic text and
            // latches the error.
            onError("Unhandled Error, please contact SOLNOTEC for more information.", icon: "icRemoteButtonWarning", hasError: true);
        }
        
        protected bool _hasError { get; set; }

        protected virtual void onError(string message, string icon = "icRemoteButtonRed", bool hasError = true)
        {
            onConsole($"onError(): set error {message} with icon change {icon} and hasError {hasError}" );
            
            // The latch blocks every later message once a latching error is shown. A call with
            // hasError false, as in onBegin, updates the display without setting the latch.
            if (_hasError) return;
            _hasError = hasError;

            ((PropertyValue<string>)_properties["icon"]).Value = icon;
            ((PropertyValue<string>)_properties["check"]).Value = string.Empty;
            ((PropertyValue<string>)_properties["description"]).Value = message;
            
            // Subclasses receive the message through onClear before the property changes are
            // committed.
            onClear(message);
            
            Commit();
        }

        protected virtual void onClear()
        {
            onClear(String.Empty);
        }
        
        protected virtual void onClear(string message)
        {
            onConsole("onClear");
        }

        protected bool _initializing { get; set; }
        
        protected virtual void onBegin()
        {
            onConsole("onBegin()");
            _initializing = true;
            // Uses hasError false so the "initializing" text can still be replaced by a real
            // error.
            onError("System is initilizing...", icon: "icRemoteButtonBlue", hasError: false);
        }

        protected virtual void onEnd()
        {
            onEnd(false);
        }
        
        protected virtual void onEnd(bool reset)
        {
            onConsole($"onEnd(): {reset}");

            // Only a reset clears the error latch. Setting _isInitialized here is what lets
            // ProcessLicenesed act on later license events.
            if(reset) _hasError = false;
            _initializing = false;
            _isInitialized = true;
            onUpdate();
        }

        protected virtual void onUpdate()
        {
            onConsole("onUpdate()");
        }
        
        void ProcessPinTimedout()
        {
            // On timeout the display returns to the keypad with the check section, the controls
            // are hidden and the timer is disposed.
            displaySections(pin: true, check: true, save: false, controls: false);
            onUpdate();
            timerStop();
        }
    }
}
