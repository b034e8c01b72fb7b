/*
 * Base behaviour for tiles paired through a gateway: license, error and initializing state, an
 * optional PIN lock, user attributes, display properties and placement edits to the UI definition.
 * Initialize builds an HttpTransport and a GatewayProtocol and subscribes onStrings, onBools and
 * onUShorts. Attribute values then flow from the protocol into the protected fields that
 * GetUiDefinition and the PIN logic read. Error, begin and license changes write the mainIcon,
 * secIcon and mainStatus properties and Commit, so establishPropertiesMain must run before them.
 * Subclasses override onUpdate, onClear and the attribute handlers to draw and store their own
 * state.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using System.Globalization;
using System.IO;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.Gateway
{
        /// <summary>
        /// Base class for paired tiles: keeps license, error and initializing state, the optional
        /// PIN lock and the placement attributes, and forwards log output through events.
        /// Built once, in 059_SOLNOTECSupport, for every gateway part; it also carries what
        /// 027_SOLNOTEC's copy adds (the on* callbacks, onCreatePairs, Linked, Extension).
        /// </summary>
        public class SOLNOTECGatewayExtension : AExtensionDevice, ICloudConnected, ISerial, IPlatformExtension
        {
                /// <summary>
                /// Each event is raised only through the matching default callback set in the
                /// constructor, so replacing that callback cuts the event off.
                /// </summary>
                public event sendString onExtensionConsole;
                public event sendException onExtensionException;
                public event sendIPlatformExt onExtensionDisconnect;
                public event sendString onExtensionSend;

                /// <summary>
                /// The platform adds its handlers to these; each starts out raising the matching
                /// onExtension* event, so platforms may subscribe either way.
                /// </summary>
                public Action<string> onConsole { get; set; }
                public Action<string, Exception> onException { get; set; }
                /// <summary>
                /// No default is set here, so this stays null until a platform assigns it, and
                /// Initialize calls it with ?..
                /// </summary>
                public Action<IPlatformExtension> onConnect { get; set; }
                /// <summary>
                /// Dispose and Disconnect call this without a null check, so it must not be set to
                /// null.
                /// </summary>
                public Action<IPlatformExtension> onDisconnect { get; set; }
                public Action<string> onSend { get; set; }
                /// <summary>
                /// Raised by an extension (the QMotion hub) once authorization succeeds, so the
                /// platform can create the remaining pairs.
                /// </summary>
                public Action onCreatePairs { get; set; }
                public bool Linked { get; set; }
                protected string Extension { get; set; }

                #region extended properties

                public string ID { get; set; }
                public string Name { get; set; }
                public string Desc { get; set; }
                public string Manuf { get; set; }
                public string Model { get; set; }
                public string DeviceType { get; set; }
                protected IPlatform _platform { get; set; }

                /// <summary>
                /// The last two arguments are both DeviceType. The object is built fresh from the
                /// current property values on each call, and GatewayProtocol.Add keys the pairing
                /// by its Id.
                /// </summary>
                public GatewayPairedDeviceInformation getInfo()
                {
                        return new GatewayPairedDeviceInformation(ID, Name, Desc, Manuf, Model, DeviceType, DeviceType);
                }

                #endregion

                #region properties
                
                /// <summary>
                /// Starts true, so commands and property sets succeed until onLicense(false) is
                /// called.
                /// </summary>
                protected bool _isLicensed { get; set; } = true;
                protected bool _isDebugging { get; set; } = false;
                protected bool _isTesting { get; set; } = false;
                protected bool _isInitialized { get; set; } = false;
                /// <summary>
                /// Filled by establishPropertiesMain and establishPropertiesPincode. The casts in
                /// onError and processUiInputsPinCode throw KeyNotFoundException if the matching
                /// establish call has not run.
                /// </summary>
                protected readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
                /// <summary>
                /// _pinCode holds the digits typed so far, and _currentPin is what they are
                /// compared with; the save command stores it as the currentPin setting.
                /// </summary>
                protected string _pinCode { get; set; } = "";
                protected string _currentPin { get; set; } = "";
                /// <summary>
                /// In seconds, and SOLNOTECTimer multiplies by 1000, so 120 relocks the tile after
                /// two minutes. The pinTimeout user attribute replaces it through onUShorts.
                /// </summary>
                protected ushort _pinTimeout { get; set; } = 120;
                protected bool _onClick { get; set; } = true;
                protected bool _onlyTile { get; set; } = true;
                /// <summary>
                /// File name joined to the UI folder path in GetUiDefinition.
                /// </summary>
                protected string xmlVersion { get; set; } = "UiDefinition.xml";
                private const string cClick = "If checked, pressing the room tile will toggle the state.  If unchecked, an additional page would "+
                                                " be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner.";
                private const string cFeedback = "If checked, feedback shown on the Tile would only come from the feedback Actions. "+
                                                   " If unchecked, feedback displayed would be based on the last button pushed or sequence option executed.";
                private const string cTile = "If checked, only the Tile would be displayed in the room or home page.  If unchecked, there would be an additional page(s)" +
                                               " of control.  The additional controls would be reached by presing the \"...\" in the upper right handle corner of the Tile.";
                private const string cPin = "Enter initial numeric PIN code.  Leave blank to disable PIN.";
                protected bool _initializing { get; set; } = false;

                #endregion

                #region constructors

                protected SOLNOTECGatewayExtension()
                {
                        // The defaults read the events when invoked, so handlers added to the
                        // events later are still reached.
                        onConsole = message => onExtensionConsole?.Invoke(message);
                        onException = (area, ex) => onExtensionException?.Invoke(area, ex);
                        onDisconnect = ext => onExtensionDisconnect?.Invoke(ext);
                        onSend = message => onExtensionSend?.Invoke(message);
                        // Runs after the callbacks exist because onDebug logs through onConsole.
                        // With _isTesting false it leaves _isDebugging false.
                        onDebug(_isTesting);
                }

                #endregion

                #region public methods

                /// <summary>
                /// True clears the error flag so a later onError can show, then refreshes. False
                /// goes through onError with the expired-license message, which shows nothing if an
                /// error is already displayed.
                /// </summary>
                protected void onLicense(bool state)
                {
                        onConsole(string.Format("Extension onLicense {0}", state));
                        _isLicensed = state;

                        if (state) { _hasError = false; onUpdate(); return; }

                        onError("^LicenseExpired", "icRemoteButtonRed");
                }

                protected void onDebug(bool state)
                {
                        onConsole(string.Format("Extension onDebug {0}", state));
                        // Testing mode keeps debugging on whatever state is passed.
                        _isDebugging = state || _isTesting;
                }

                protected void establishAttributesScreen(bool home = false, bool room = true)
                {
                        // Defaults are given as the strings "true" or "false". The chosen values
                        // return through onBools under onHome and onRoom.
                        AddUserAttribute(UserAttributeType.Boolean, "onHome", "Show in Home Screen", "Checked to show on Home screen", true, UserAttributeRequiredForConnectionType.JoinNumber, UserAttributeDataType.Boolean, home ? "true": "false");
                        AddUserAttribute(UserAttributeType.Boolean, "onRoom", "Show on Room Screen", "Checked to show in Room screen", true, UserAttributeRequiredForConnectionType.JoinNumber, UserAttributeDataType.Boolean, room ? "true": "false");
                }

                protected void establishAttributesClick(bool click = true)
                {
                        AddUserAttribute(UserAttributeType.Boolean, "onClick", "Tile Clickable", cClick, true, UserAttributeRequiredForConnectionType.JoinNumber, UserAttributeDataType.Boolean, click ? "true" : "false");
                }

                protected void establishAttributesFeedback(bool click = false)
                {
                        AddUserAttribute(UserAttributeType.Boolean, "onlyFeedback", "Only Display Feedback", cFeedback, true, UserAttributeRequiredForConnectionType.JoinNumber, UserAttributeDataType.Boolean, click ? "true" : "false");
                }

                protected void establishAttributesTileOnly(bool click = false)
                {
                        AddUserAttribute(UserAttributeType.Boolean, "onlyTile", "Only Display Tile", cTile, true, UserAttributeRequiredForConnectionType.JoinNumber, UserAttributeDataType.Boolean, click ? "true" : "false");
                }

                protected void establishAttributesPinCode(string start = "")
                {
                        // The attribute is declared String with a String data type, and its
                        // value reaches onStrings as initialPin.
                        AddUserAttribute(UserAttributeType.String, "initialPin", "Starting PIN Code", cPin, true, UserAttributeRequiredForConnectionType.JoinNumber, UserAttributeDataType.String, start);
                }

                protected void establishPropertiesMain()
                {
                        // Each property is stored under its definition name, which is the key the
                        // casts elsewhere use.
                        _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
                        _properties["secIcon"] = CreateProperty<string>(new PropertyDefinition("secIcon", "", DevicePropertyType.String));
                        _properties["mainTitle"] = CreateProperty<string>(new PropertyDefinition("mainTitle", "", DevicePropertyType.String));
                        _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
                        _properties["controls"] = CreateProperty<bool>(new PropertyDefinition("controls", "", DevicePropertyType.Boolean));
                }

                protected void establishPropertiesPincode()
                {
                        _properties["pinCode"] = CreateProperty<string>(new PropertyDefinition("pinCode", "", DevicePropertyType.String));
                        _properties["keypad"] = CreateProperty<bool>(new PropertyDefinition("keypad", "", DevicePropertyType.Boolean));
                        _properties["pin"] = CreateProperty<bool>(new PropertyDefinition("pin", "", DevicePropertyType.Boolean));
                        _properties["save"] = CreateProperty<bool>(new PropertyDefinition("save", "", DevicePropertyType.Boolean));
                }

                /// <summary>
                /// Logs only the first parameter, or nothing for an empty array. The result depends
                /// only on the license flag; no command is carried out here.
                /// </summary>
                protected override IOperationResult DoCommand(string command, string[] parameters)
                {
                        onConsole("Extension DoCommand C:"+command+" P:"+(parameters.Length == 0 ? "" : parameters[0]));
                        return _isLicensed ? new OperationResult(OperationResultCode.Ok) : new OperationResult(OperationResultCode.Error, "License Expired");
                }

                /// <summary>
                /// Like DoCommand, this only logs and reports Ok or License Expired according to
                /// the license flag.
                /// </summary>
                protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
                {
                        onConsole(string.Format("Extension SDPV {0}:{1}", propertyKey, value));
                        return _isLicensed ? new OperationResult(OperationResultCode.Ok) : new OperationResult(OperationResultCode.Error, "License Expired");
                }

                protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
                {
                        onConsole(string.Format("Extension SDPV Object {0}:{1}", propertyKey, value));
                        return _isLicensed ? new OperationResult(OperationResultCode.Ok) : new OperationResult(OperationResultCode.Error, "License Expired");
                }

                #endregion

                #region Pincode

                protected SOLNOTECTimer _timer { get; set; }
                protected bool _enabledPin { get; set; }
                protected bool _showPin { get; set; }
                protected bool _showCheck { get; set; }
                protected bool _showSave { get; set; }
                protected bool _showControls { get; set; }
                protected string _initialPin { get; set; }

                /// <summary>
                /// Returns false only when check or change gets a PIN that does not match; every
                /// other command, unknown ones included, returns true. A keypress needs at least
                /// one parameter. Key 10 clears the entry, key 11 drops its last character (an
                /// empty entry stays empty), and any other key is appended, so 1, 2, 3 give "123".
                /// </summary>
                protected bool processUiInputsPinCode(string command, string[] parameters)
                {
                        switch (command)
                        {
                                case "keypress":
                                        switch (parameters[0])
                                        {
                                                case "10": _pinCode = string.Empty; break; //Clear
                                                case "11": _pinCode = string.IsNullOrEmpty(_pinCode) ? "" : _pinCode.Substring(0, _pinCode.Length - 1); break; //Backspace
                                                default: _pinCode += parameters[0]; break;
                                        }
                                        ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                                        Commit();
                                        break;
                                case "check":
                                        onConsole("Extension check");
                                        // The match ignores case under the current culture. On a
                                        // mismatch the typed digits are kept, so entry can
                                        // continue.
                                        if (!string.Equals(_pinCode, _currentPin, System.StringComparison.CurrentCultureIgnoreCase))
                                                return false;

                                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                                        _pinCode = "";
                                        // The four flags are pin, check, save and controls, in
                                        // that order. A correct PIN hides the keypad and shows the
                                        // controls until the timer relocks.
                                        displaySections(false, false, false, true);
                                        onUpdate();
                                        timerStart();
                                        break;
                                case "change":
                                        onConsole("Extension change");
                                        if (!string.Equals(_pinCode, _currentPin, System.StringComparison.CurrentCultureIgnoreCase))
                                                return false;

                                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                                        _pinCode = "";
                                        // Opens the keypad with save showing, so the digits typed
                                        // next become the new PIN when save is sent.
                                        displaySections(true, false, true, false);
                                        onUpdate();
                                        timerStart();
                                        break;
                                case "cancel":
                                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                                        _pinCode = "";
                                        displaySections(false, false, false, true);
                                        onUpdate();
                                        Commit();
                                        timerStart();
                                        break;
                                case "save":
                                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                                        displaySections(false, false, false, true);
                                        onUpdate();
                                        // The digits typed since change become the current PIN and
                                        // are persisted before the entry is cleared.
                                        _currentPin = _pinCode;
                                        SaveSetting("currentPin", _pinCode);
                                        _pinCode = "";
                                        timerStart();
                                        break;
                                default:
                                        break;
                        }
                        return true;
                }

                protected void timerStart()
                {
                        // With the lock disabled no timer runs and the controls stay visible. Each
                        // call disposes the previous timer, so the countdown restarts from the
                        // full _pinTimeout.
                        if (!_enabledPin) return;
                        _timer?.Dispose();
                        _timer = new SOLNOTECTimer(_pinTimeout);
                        // Runs on a timer thread. On expiry the keypad and check button return,
                        // the controls hide, and the timer is disposed.
                        _timer.onTimedout += () =>
                        {
                                displaySections(true, true, false, false);
                                onUpdate();
                                timerStop();
                        };
                }

                protected void timerStop()
                {
                        _timer?.Dispose();
                }

                /// <summary>
                /// Only stores the flags; subclasses read them when they redraw.
                /// </summary>
                protected void displaySections(bool pin, bool check, bool save, bool controls)
                {
                        _showPin = pin;
                        _showCheck = check;
                        _showSave = save;
                        _showControls = controls;
                }

                #endregion

                #region Overrides

                public virtual void Initialize()
                {
                        try
                        {
                                // The platform is notified before the transport and protocol are
                                // built.
                                onConnect?.Invoke(this);
                                onConsole("Extension Initialize");
                                ConnectionTransport = new HttpTransport();
                                DeviceProtocol = new GatewayProtocol(ConnectionTransport, 1);
                                // The attribute handlers are attached after this call, so a value
                                // the protocol delivers before then does not reach them.
                                DeviceProtocol.Initialize(DriverData);
                                ((GatewayProtocol)DeviceProtocol).onString += onStrings;
                                ((GatewayProtocol)DeviceProtocol).onBool += onBools;
                                ((GatewayProtocol)DeviceProtocol).onUShort += onUShorts;
                        }
                        catch(Exception e) { onException("Extension Initialize", e); }
                }

                protected virtual void onStrings(string key, string value)
                {
                        onConsole("Extension onStrings "+key+":"+value);
                        switch(key)
                        {
                                // Keys other than initialPin are ignored here; subclasses may
                                // override to handle more.
                                case "initialPin": _initialPin = value; break;
                                default: break;
                        }
                }

                protected bool _onHome { get; set; }
                protected bool _onRoom { get; set; }
                protected bool _onlyFeedback { get; set; }

                protected virtual void onBools(string key, bool value)
                {
                        onConsole(string.Format("Extension onBools   {0}:{1}", key, value));
                        switch(key)
                        {
                                case "onHome": _onHome = value; break;
                                case "onRoom": _onRoom = value; break;
                                case "onClick": _onClick = value; break;
                                case "onlyFeedback": _onlyFeedback = value; break;
                                case "onlyTile": _onlyTile = value; break;
                                default: break;
                        }
                }

                protected virtual void onUShorts(string key, ushort value)
                {
                        onConsole(string.Format("Extension onUshorts {0}:{1}", key, value));
                        switch (key)
                        {
                                // Replaces the 120-second default. It takes effect the next time
                                // timerStart creates a timer.
                                case "pinTimeout": _pinTimeout = value; break;
                                default: break;
                        }
                }

                /// <summary>
                /// Converts a stored setting to T with the invariant culture; for example, a stored
                /// "120" read with a ushort default gives 120. When nothing is stored, the default
                /// is saved and returned, so the next call finds it. A stored value that cannot
                /// convert makes Convert.ChangeType throw.
                /// </summary>
                protected T getSetting<T>(string key, T original)
                {
                        var setting = original;
                        var stored = GetSetting(key);
                        if (stored != null)
                        {
                                setting = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                                SaveSetting(key, original);
                        }
                        return setting;
                }
                
                /// <summary>
                /// Both Dispose and Disconnect tell the platform through onDisconnect before the
                /// base teardown.
                /// </summary>
                public override void Dispose()
                {
                        onConsole("Tekmar Extension Dispose");
                        onDisconnect(this);
                        base.Dispose();
                }

                public override void Disconnect()
                {
                        onConsole("Tekmar Extension Disconnect");
                        onDisconnect(this);
                        base.Disconnect();
                }

                /// <summary>
                /// Applies the substitutions in order. Tile-only removes the MainPage navigation, a
                /// non-clickable tile loses its toggle action, and home and room flags change from
                /// #false to #true when selected. Attributes never turn a #true into #false. A
                /// failed read is reported and an empty string is returned.
                /// </summary>
                protected override string GetUiDefinition(string uiFolderPath)
                {
                        try
                        {
                                var path = uiFolderPath + "/" + xmlVersion;
                                onConsole(string.Format("Extension getUIDefinition C:{0} H:{1} R:{2} F:{3}", _onClick, _onHome, _onRoom, path));
                                var read = File.ReadAllText(path);
                                // A tile-only extension has its navigation to the pages removed.
                                var stile = _onlyTile ? read.Replace("navigation=\"show:MainPage\"", "") : read;
                                var sclick = _onClick ? stile : stile.Replace("action=\"command:toggle\"", "");
                                var shome = _onHome ? sclick.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : sclick;
                                return _onRoom ? shome.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : shome;
                        }
                        catch(Exception e) { onException("getUIDefinition", e); }
                        return "";
                }
                #endregion

                #region local

                protected bool _hasError { get; set; }
                /// <summary>
                /// The full message goes to the error log, while the tile shows only a short
                /// prompt.
                /// </summary>
                protected void onErrorLog(string message)
                {
                        ErrorLog.Error(message);
                        onError("Check Error Log");
                }

                /// <summary>
                /// The first locking error stays: while _hasError is set, later calls only log.
                /// Passing hasError false, as onBegin does, shows the message without locking, so a
                /// later error can replace it.
                /// </summary>
                protected virtual void onError(string message, string icon = "icRemoteButtonRed", bool hasError = true)
                {
                        onConsole(string.Format("Extension onError {0}:{1}:{2}", message, icon, hasError));
                        if (_hasError) return;
                        _hasError = hasError;
                        ((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
                        ((PropertyValue<string>)_properties["secIcon"]).Value = "";
                        ((PropertyValue<string>)_properties["mainStatus"]).Value = message;
                        // Subclass onClear receives the message before the property changes are
                        // committed.
                        onClear(message);
                        Commit();
                }

                protected virtual void onClear() { onClear(""); }
                protected virtual void onClear(string message)
                {
                        onConsole("Extension onClear");
                }

                /// <summary>
                /// The spinner is shown with hasError false, so an error raised during
                /// initialization still replaces it.
                /// </summary>
                protected virtual void onBegin()
                {
                        onConsole("Extension onBegin");
                        _initializing = true;
                        onError("Initializing", "icSpinner", false);
                }

                protected virtual void onEnd() { onEnd(false); }
                /// <summary>
                /// reset true clears the error flag. Without it, a tile that showed an error keeps
                /// _hasError until onLicense(true).
                /// </summary>
                protected virtual void onEnd(bool reset)
                {
                        onConsole(string.Format("Extension onEnd {0}", reset));
                        if (reset) _hasError = false;
                        _initializing = false;
                        _isInitialized = true;
                        onUpdate();
                }

                /// <summary>
                /// Here it only logs; subclasses redraw their properties in their override.
                /// </summary>
                protected virtual void onUpdate()
                {
                        onConsole("Extension onUpdate");
                }

                #endregion
        }
}
