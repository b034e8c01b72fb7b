/*
 * Presents a media player's favorites and playlists on a Crestron Home page as up to 201 play
 * buttons, and sends recall, next/prev and user-defined text commands to that player. The
 * constructor registers the user settings and the display properties. Initialize wires the
 * protocol so that setting values reach private fields through onStrings and onBools. Connect
 * turns those fields into the custom command lists, subscribes to the device object's events and
 * links it. From then on onBegin, onEnd, onUpdate and onError copy the device's state into the row
 * properties, and UI taps come back through DoCommand, which parses the "F:"/"P:" parameter that
 * onUpdate writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SOLNOTEC.Extension;
using SOLNOTEC.Device;
using SOLNOTEC.License;
using SOLNOTEC.Extensions.Helper;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extension
{
    /// <summary>
    /// One instance holds all the state for one player: the device object, the license and the
    /// property table are created per instance by the field initializers below.
    /// </summary>
    public class AutonomicFavorites : AExtensionDevice, ICloudConnected, ISerial
    {
        /// <summary>
        /// Passed with the executing assembly to the LicenseKey constructor as its descriptor text.
        /// </summary>
        private const string _desc = "mmsf";
 
        /// <summary>
        /// Link target of the developedBy hyperlink attribute.
        /// </summary>
        private const string cPower = "https://integrator.example";

        /// <summary>
        /// Used as the help text for both the descriptor and the string attribute of every custom
        /// command pair.
        /// </summary>
        private const string cName = "Custom Command Descriptor.  Leave blank if this command is not being used ";
        private const string cCommand = "Custom Command String.";

        /// <summary>
        /// Defaults for the connection attributes, used only when _isTesting is true.
        /// </summary>
        private const string dIP = "10.2.176.35";
        private const string dUserName = "";
        private const string dPassword = "";
        /// <summary>
        /// Keyed by property name and filled once by establishProperties. onUpdate and onError cast
        /// entries to PropertyValue&lt;string&gt; or PropertyValue&lt;bool&gt;, so each key must
        /// keep the type it was created with.
        /// </summary>
        private readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        /// <summary>
        /// Set from the "instance" setting with spaces turned into underscores, passed to Link, and
        /// shown in the subtitle and tile status.
        /// </summary>
        private string _instance     { get; set; }
        private string _username     { get; set; }
        private string _password     { get; set; }
        private string _ipAddress    { get; set; }
        private string _host         { get; set; }
        /// <summary>
        /// The player connection; Connect subscribes to its events and links it, and Disconnect and
        /// Dispose unlink it.
        /// </summary>
        private Autonomics _device   { get; set; } = new Autonomics();
        private LicenseKey _license  { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
        /// <summary>
        /// Gates onConsole output; it starts from the license's debug flag and follows the
        /// license's debug-changed event afterwards.
        /// </summary>
        private bool _isDebugging    { get; set; } = false;
        /// <summary>
        /// When true, the attribute defaults are prefilled with sample values and debugging is
        /// switched on.
        /// </summary>
        private bool _isTesting      { get; set; } = false;
        /// <summary>
        /// Descriptor names of the ten custom commands, set by onStrings and paired by number with
        /// _string01.._string10 in Connect.
        /// </summary>
        private string _command01    { get; set; }
        private string _command02    { get; set; }
        private string _command03    { get; set; }
        private string _command04    { get; set; }
        private string _command05    { get; set; }
        private string _command06    { get; set; }
        private string _command07    { get; set; }
        private string _command08    { get; set; }
        private string _command09    { get; set; }
        private string _command10    { get; set; }
        /// <summary>
        /// Parallel to _strings: establishCommands adds to both at once, so a descriptor at index i
        /// in _commands has its command text at index i in _strings, which ExecuteCommand relies
        /// on.
        /// </summary>
        private List<string> _commands { get; set; } = new List<string>();
        private string _string01    { get; set; }
        private string _string02    { get; set; }
        private string _string03    { get; set; }
        private string _string04    { get; set; }
        private string _string05    { get; set; }
        private string _string06    { get; set; }
        private string _string07    { get; set; }
        private string _string08    { get; set; }
        private string _string09    { get; set; }
        private string _string10    { get; set; }
        private List<string> _strings { get; set; } = new List<string>();
        /// <summary>
        /// _showButtons is copied into the showButtons property by onUpdate; _onHome and _onRoom
        /// are read only when GetUiDefinition builds the tile.
        /// </summary>
        private bool _showButtons   { get; set; }
        private bool _onHome        { get; set; }
        private bool _onRoom        { get; set; }
        /// <summary>
        /// When true, onError ignores new messages and onUpdate does nothing; only Connect clears
        /// it.
        /// </summary>
        private bool _hasError       { get; set; }
        /// <summary>
        /// Set by every onError call and cleared only by onEnd, so rows stay hidden from an error
        /// or spinner message until the device raises onEnd.
        /// </summary>
        private bool _initializing   { get; set; } = false;
        /// <summary>
        /// Order matters: the license is set up before the attributes and properties, and any
        /// exception is logged and leaves the object created with the remaining steps skipped.
        /// </summary>
        public AutonomicFavorites()
        {
            try
            {
                onConsole("Autonomics Favorites Constructor");
                establishLicense();
                establishAttributes();
                establishProperties();
                // Reads the current IP address of adapter 0; if this throws, _host stays null when
                // Connect passes it to Link.
                _host = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
            }
            catch (Exception ex)
            {
                onException("Autonomics Favorites Constructor" , ex);
            }
        }
        /// <summary>
        /// Subscribes to the license events so debug output can be switched on or off at run time.
        /// </summary>
        private void establishLicense()
        {
            _license.onDebugChanged += handleLicenseDebug;
            _license.onCommand += handleLicenseCommand;
            // Debugging is on if testing is set or the license already reports debugging.
            _isDebugging = _isTesting || _license.isDebugging;
        }
        private void handleLicenseDebug(bool state)
        {
            _isDebugging = state;
        }
        private void handleLicenseCommand(string[] command)
        {
        }
        /// <summary>
        /// Each attribute key must match a case label in onStrings or onBools for its value to
        /// reach a field; developedBy has no such case.
        /// </summary>
        private void establishAttributes()
        {
            // Every default below is blank unless _isTesting is set, in which case sample values
            // are used.
            string ip   = _isTesting ? dIP : "";
            string un   = _isTesting ? dUserName : "";
            string pw   = _isTesting ? dPassword : "";
            string c01  = _isTesting ? "Command 01" : "";
            string c02  = _isTesting ? "Command 02" : "";
            string c03  = _isTesting ? "Command 03" : "";
            string c04  = _isTesting ? "Command 04" : "";
            string c05  = _isTesting ? "Command 05" : "";
            string c06  = _isTesting ? "Command 06" : "";
            string c07  = _isTesting ? "Command 07" : "";
            string c08  = _isTesting ? "Command 08" : "";
            string c09  = _isTesting ? "Command 09" : "";
            string c10  = _isTesting ? "Command 10" : "";
            string s01  = _isTesting ? "String 01" : "";
            string s02  = _isTesting ? "String 02" : "";
            string s03  = _isTesting ? "String 03" : "";
            string s04  = _isTesting ? "String 04" : "";
            string s05  = _isTesting ? "String 05" : "";
            string s06  = _isTesting ? "String 06" : "";
            string s07  = _isTesting ? "String 07" : "";
            string s08  = _isTesting ? "String 08" : "";
            string s09  = _isTesting ? "String 09" : "";
            string s10  = _isTesting ? "String 10" : "";

            AddUserAttribute(UserAttributeType.Text     , "ipAddress"           , "MMS IP Address"                  , "IP Address of Autonomic's MMS device", true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, ip);
            // The player defaults to "Player_A"; onStrings swaps any spaces the user types for
            // underscores.
            AddUserAttribute(UserAttributeType.Text     , "instance"            , "MMS Specific Player"             , "MMS Specific Player Being Controlled", true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, "Player_A");
            AddUserAttribute(UserAttributeType.Text     , "username"            , "MMS Control Username"            , "Control username, leave blank if no login required", true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, un);
            AddUserAttribute(UserAttributeType.Text     , "password"            , "MMS Control Password"            , "Control password, leave blank if no login required", true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, pw);
            // The three display flags are declared as Boolean data, so their defaults are given as
            // the strings "false" and "true" and arrive through onBools; only onRoom defaults to
            // true.
            AddUserAttribute(UserAttributeType.Text     , "onHome"              , "Show in Home Screen"             , "Checked to show on Home screen"        , true   , UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Text     , "onRoom"              , "Show on Room Screen"             , "Checked to show in Room screen"        , true   , UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.Boolean, "true");
            AddUserAttribute(UserAttributeType.Text     , "showButtons"         , "Show Next/Prev Buttons"          , "Checked to show Next/Prev buttons"     , true   , UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Hyperlink, "developedBy"         , "Developed By"                    , "Sample Integrations, click to discover more Crestron Home extensions." , true   , UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, cPower, "integrator.example");
            // A descriptor and its string become a usable command only when both are non-empty;
            // the descriptor is what ExecuteCommand offers as a choice.
            AddUserAttribute(UserAttributeType.Text     , "c01Name"             , "Custom Command 01 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c01);
            AddUserAttribute(UserAttributeType.Text     , "c01Command"          , "Custom Command 01 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s01);
            AddUserAttribute(UserAttributeType.Text     , "c02Name"             , "Custom Command 02 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c02);
            AddUserAttribute(UserAttributeType.Text     , "c02Command"          , "Custom Command 02 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s02);
            AddUserAttribute(UserAttributeType.Text     , "c03Name"             , "Custom Command 03 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c03);
            AddUserAttribute(UserAttributeType.Text     , "c03Command"          , "Custom Command 03 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s03);
            AddUserAttribute(UserAttributeType.Text     , "c04Name"             , "Custom Command 04 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c04);
            AddUserAttribute(UserAttributeType.Text     , "c04Command"          , "Custom Command 04 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s04);
            AddUserAttribute(UserAttributeType.Text     , "c05Name"             , "Custom Command 05 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c05);
            AddUserAttribute(UserAttributeType.Text     , "c05Command"          , "Custom Command 05 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s05);
            AddUserAttribute(UserAttributeType.Text     , "c06Name"             , "Custom Command 06 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c06);
            AddUserAttribute(UserAttributeType.Text     , "c06Command"          , "Custom Command 06 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s06);
            AddUserAttribute(UserAttributeType.Text     , "c07Name"             , "Custom Command 07 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c07);
            AddUserAttribute(UserAttributeType.Text     , "c07Command"          , "Custom Command 07 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s07);
            AddUserAttribute(UserAttributeType.Text     , "c08Name"             , "Custom Command 08 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c08);
            AddUserAttribute(UserAttributeType.Text     , "c08Command"          , "Custom Command 08 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s08);
            AddUserAttribute(UserAttributeType.Text     , "c09Name"             , "Custom Command 09 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c09);
            AddUserAttribute(UserAttributeType.Text     , "c09Command"          , "Custom Command 09 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s09);
            AddUserAttribute(UserAttributeType.Text     , "c10Name"             , "Custom Command 10 Descriptor"    , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, c10);
            AddUserAttribute(UserAttributeType.Text     , "c10Command"          , "Custom Command 10 String"        , cName, true, UserAttributeRequiredForConnectionType.Connection, UserAttributeDataType.String, s10);
        }
        /// <summary>
        /// Creates four page properties, 804 row properties (four for each of the 201 rows) and
        /// showButtons, 809 in all.
        /// </summary>
        private void establishProperties()
        {
            _properties["mainIcon"]     = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
            _properties["mainStatus"]   = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
            _properties["title"]        = CreateProperty<string>(new PropertyDefinition("title", "", DevicePropertyType.String));
            _properties["subTitle"]     = CreateProperty<string>(new PropertyDefinition("subTitle", "", DevicePropertyType.String));

            // Rows are numbered 0 to 200; GetUiDefinition, onError and onUpdate use the same bound
            // of 201.
            for (int i = 0; i < 201; i++)
            {
                // Names are zero-padded to three digits, e.g. i = 7 gives "EI007", matching the
                // {EI007} binding that GetUiDefinition writes for row B007.
                _properties[string.Format("EI{0:000}", i)]     = CreateProperty<string>(new PropertyDefinition(string.Format("EI{0:000}", i), "", DevicePropertyType.String));
                _properties[string.Format("EL{0:000}", i)]     = CreateProperty<string>(new PropertyDefinition(string.Format("EL{0:000}", i), "", DevicePropertyType.String));
                _properties[string.Format("EP{0:000}", i)]     = CreateProperty<string>(new PropertyDefinition(string.Format("EP{0:000}", i), "", DevicePropertyType.String));
                // EV is the row's visibility flag, the only Boolean of the four; EI holds the
                // icon, EL the label and EP the action parameter.
                _properties[string.Format("EV{0:000}", i)]     = CreateProperty<bool>(new PropertyDefinition(string.Format("EV{0:000}", i), "", DevicePropertyType.Boolean));
            }
            _properties["showButtons"]      = CreateProperty<bool>(new PropertyDefinition("showButtons", "", DevicePropertyType.Boolean));
        }

        /// <summary>
        /// Command names match the actions in the UI definition: "select" from a row's Play button,
        /// and "next"/"prev" from the button group.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand " + command + ":" + (parameters.Length > 0 ? parameters[0] : ""));
            try
            {
                switch (command)
                {
                    case "select":
                        // The parameter is the row's EP value, such as "F:abc" or "P:abc";
                        // Substring(2) strips the letter and colon, giving "abc", and any other
                        // leading letter is ignored.
                        switch( parameters[0][0] )
                        {
                            case 'F' :
                                this.recallFavorite(parameters[0].Substring(2));
                                break;
                            case 'P' :
                                this.recallPlaylist(parameters[0].Substring(2));
                                break;
                        }
                        break;
                    case "next":
                        Next();
                        break;
                    case "prev":
                        Prev();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an empty parameter list, is logged, and the method still
                // reports success.
                onException("DOCommand", ex);
            }
            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Only logs the key, the value and the license state; no property is changed.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole(string.Format("{0}:{1}  L:{2}", propertyKey, value, _license.isLicensed));
            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Accepts per-object property writes without acting on them.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Its name is the one given to the DynamicAvailableValues attribute on FavoriteIsOpened,
        /// pairing it with that operation's parameter.
        /// </summary>
        private List<string> Favorites()
        {
            return _device.Favorites.Select(x => x.Name).ToList();
        }

        [ProgrammableOperation("Recall Favorite")]
        public void FavoriteIsOpened([DynamicAvailableValues("AutonomicFavorites", "Favorites", Crestron.RAD.Common.Attributes.Programming.OperationType.Set)] string favorite)
        {
            // Names are compared without regard to case; with duplicate names the first match
            // wins, and an unknown name does nothing.
            int index = _device.Favorites.FindIndex(x => string.Equals(x.Name, favorite, StringComparison.OrdinalIgnoreCase));
            if (index < 0) return;
            
            recallFavorite(_device.Favorites[index].Guid);
        }
        /// <summary>
        /// Raises Selected first, then looks the Guid up in Display by exact comparison and hands
        /// the found entry to Recall.
        /// </summary>
        private void recallFavorite(string favoriteGuid)
        {
            onConsole("recallFavorite " + favoriteGuid);
            if (Selected != null) Selected();
            _device.Recall(_device.Display.Find(x => x.Guid == favoriteGuid));
        }

        /// <summary>
        /// Named by the DynamicAvailableValues attribute on PlaylistIsOpened, as Favorites is for
        /// FavoriteIsOpened.
        /// </summary>
        private List<string> Playlists()
        {
            return _device.Playlists.Select(x => x.Name).ToList();
        }

        [ProgrammableOperation("Recall Playlist")]
        public void PlaylistIsOpened([DynamicAvailableValues("AutonomicFavorites", "Playlists", Crestron.RAD.Common.Attributes.Programming.OperationType.Set)] string favorite)
        {
            // Same lookup rule as FavoriteIsOpened: case-insensitive, first match, nothing on no
            // match.
            int index = _device.Playlists.FindIndex(x => string.Equals(x.Name, favorite, StringComparison.OrdinalIgnoreCase));
            if (index < 0) return;

            recallPlaylist(_device.Playlists[index].Guid);
        }
        /// <summary>
        /// Takes the same path as recallFavorite; Display holds both kinds of entry, as onUpdate
        /// shows by writing "F" or "P" per entry type.
        /// </summary>
        private void recallPlaylist(string playlistGuid)
        {
            onConsole("recallPlaylist " + playlistGuid);
            if (Selected != null) Selected();
            _device.Recall(_device.Display.Find(x => x.Guid == playlistGuid));
        }

        /// <summary>
        /// Also reached from the UI's Next button through DoCommand.
        /// </summary>
        [ProgrammableOperation("Next")]
        public void Next()
        {
            onConsole("Next");
            _device.Next();
        }
        /// <summary>
        /// Also reached from the UI's Prev button through DoCommand.
        /// </summary>
        [ProgrammableOperation("Prev")]
        public void Prev()
        {
            onConsole("Prev");
            _device.Prev();
        }
        /// <summary>
        /// Returns a new list, so callers cannot change _commands.
        /// </summary>
        private List<string> Commands()
        {
            return _commands.ToList();
        }
        [ProgrammableOperation("Execute Command")]
        public void ExecuteCommand([DynamicAvailableValues("AutonomicFavorites", "Commands", Crestron.RAD.Common.Attributes.Programming.OperationType.Set)] string command)
        {
            onConsole("Execute Command: " + command);
            // Exact, case-sensitive match on the descriptor; the found index selects the command
            // text from the parallel _strings list.
            int index = _commands.FindIndex(x=> x == command);
            if (index < 0) return;
            _device.Command(_strings[index]);
        }
        /// <summary>
        /// Raised by recallFavorite and recallPlaylist before the recall is sent.
        /// </summary>
        [ProgrammableEvent("Selected")]
        public event Action Selected;
        /// <summary>
        /// Builds the HTTP transport and the helper protocol, initializes it with DriverData, then
        /// subscribes the setting callbacks that fill the private fields Connect reads.
        /// </summary>
        public void Initialize()
        {
            try
            {
                onConsole("Autonomics Favorites Initialize");

                ConnectionTransport     = new HttpTransport();
                DeviceProtocol          = new SOLNOTEC.Extensions.Helper.Protocol(ConnectionTransport, 1);

                DeviceProtocol.Initialize(DriverData);

                // wire up the events from the protocol
                ((Protocol)DeviceProtocol).onStringChanged  += onStrings;
                ((Protocol)DeviceProtocol).onBoolChanged    += onBools;
                ((Protocol)DeviceProtocol).onUShortChanged  += onUShorts;
            }
            catch (Exception ex)
            {
                onException("Autonomics Favorites Initialize", ex);
            }
        }
        /// <summary>
        /// Stores each known setting in its field; unknown keys are logged and ignored.
        /// </summary>
        private void onStrings(string key, string value)
        {
            onConsole("onStrings " + key + ":" + value);

            switch( key )
            {
                // "Living Room" becomes "Living_Room".
                case "instance"         : _instance     = value.Replace(' ', '_'); break;
                case "username"         : _username     = value; break;
                case "password"         : _password     = value; break;
                case "ipAddress"        : _ipAddress    = value; break;
                case "c01Name"          : _command01    = value; break;
                case "c02Name"          : _command02    = value; break;
                case "c03Name"          : _command03    = value; break;
                case "c04Name"          : _command04    = value; break;
                case "c05Name"          : _command05    = value; break;
                case "c06Name"          : _command06    = value; break;
                case "c07Name"          : _command07    = value; break;
                case "c08Name"          : _command08    = value; break;
                case "c09Name"          : _command09    = value; break;
                case "c10Name"          : _command10    = value; break;
                case "c01Command"       : _string01     = value; break;
                case "c02Command"       : _string02     = value; break;
                case "c03Command"       : _string03     = value; break;
                case "c04Command"       : _string04     = value; break;
                case "c05Command"       : _string05     = value; break;
                case "c06Command"       : _string06     = value; break;
                case "c07Command"       : _string07     = value; break;
                case "c08Command"       : _string08     = value; break;
                case "c09Command"       : _string09     = value; break;
                case "c10Command"       : _string10     = value; break;
            }
        }
        /// <summary>
        /// Stores the three display flags; other keys are ignored.
        /// </summary>
        private void onBools(string key, bool value)
        {
            onConsole(string.Format("onBools   {0}:{1}", key, value));

            switch (key)
            {
                case "onHome"           : _onHome           = value; break;
                case "onRoom"           : _onRoom           = value; break;
                case "showButtons"      : _showButtons      = value; break;
            }
        }
        /// <summary>
        /// Only logs; no setting here has a ushort value.
        /// </summary>
        private void onUShorts(string key, ushort value)
        {
            onConsole(string.Format("onUShorts {0}:{1}", key, value));
        }

        //======================================================
        //======================================================
        public override void Connect()
        {
            // Reads fields that onStrings and onBools fill, so those settings must have arrived
            // for the commands and link parameters to be set.
            onConsole("Autonomics Favorites Connect");
            try
            {
                // The base is marked connected before the link is attempted, whatever the link's
                // outcome.
                base.Connected = true;
                // Clearing the latch lets onError and onUpdate act again.
                _hasError = false;
                // Pairs are added in order 01 to 10 and blank pairs are skipped without a gap: if
                // only pairs 02 and 05 are filled, _commands holds [name02, name05] at indexes 0
                // and 1.
                establishCommands(_command01, _string01);
                establishCommands(_command02, _string02);
                establishCommands(_command03, _string03);
                establishCommands(_command04, _string04);
                establishCommands(_command05, _string05);
                establishCommands(_command06, _string06);
                establishCommands(_command07, _string07);
                establishCommands(_command08, _string08);
                establishCommands(_command09, _string09);
                establishCommands(_command10, _string10);


                // These handlers drive the page: onBegin shows a spinner, onEnd and onUpdate fill
                // the rows.
                _device.onBegin += this.onBegin;
                _device.onEnd += this.onEnd;
                _device.onUpdate += this.onUpdate;
                _device.onConsole += this.onConsole;
                _device.onException += this.onException;
                // Address, instance and login failures use onError's default hasError of true,
                // latching the message until the next Connect.
                _device.onInvalidIPAddress += delegate ()
                {
                    onError("^InvalidAddress", "icRemoteButtonRed");
                };
                _device.onInvalidInstance += delegate ()
                {
                    onError("^InvalidInstance", "icRemoteButtonRed");
                };
                _device.onInvalidLogin += delegate ()
                {
                    onError("^InvalidLogin", "icRemoteButtonRed");
                };
                _device.onConnected += delegate ()
                {
                };
                _device.onDisconnected += delegate ()
                {
                };
                // Shows a spinner without latching, so a later error message can still replace it;
                // rows stay hidden until the device raises onEnd.
                _device.onReconnecting += delegate ()
                {
                    onError("^LostConnection", "icSpinner", false);
                };
                _device.onReconnected += delegate ()
                {
                };
                // _host is the controller's own IP address, read in the constructor. The server
                // address and player come from user settings; the port is 5004 unless the address
                // names another as host:port.
                string[] address = (_ipAddress ?? "").Split(':');
                // A port part that is not numeric makes Convert.ToInt32 throw, which is logged and
                // leaves Link uncalled.
                _device.Link(_instance, _username, _password, _host, address[0], address.Length > 1 ? Convert.ToInt32(address[1]) : 5004);
            }
            catch (Exception ex)
            {
                onException("Autonomics Favorites Connect", ex);
            }
        }
        /// <summary>
        /// Both the descriptor and the command text must be non-empty, which keeps the two lists
        /// the same length.
        /// </summary>
        private void establishCommands(string name, string value)
        {
            if (string.IsNullOrEmpty(name) == true) return;
            if (string.IsNullOrEmpty(value) == true) return;

            _commands.Add(name);
            _strings.Add(value);
        }
        /// <summary>
        /// Unlinks the device before the base disconnects.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("DISCONNECT");
            if (_device != null) _device.UnLink();
            base.Disconnect();
        }

        /// <summary>
        /// Unlinks the device before the base disposes.
        /// </summary>
        public override void Dispose()
        {
            onConsole("DISPOSE");
            if (_device != null) _device.UnLink();
            base.Dispose();
        }
 
        /// <summary>
        /// Returns the stored setting converted to T with the invariant culture; when none is
        /// stored it saves the given default and returns it. A value that cannot be converted
        /// throws.
        /// </summary>
        private T getSetting<T>(string key, T original)
        {
            T result = original;
            object obj = base.GetSetting(key);
            if (obj != null)
            {
                result = (T)Convert.ChangeType(obj, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                base.SaveSetting(key, original);
            }
            return result;
        }

        /// <summary>
        /// Values in braces name entries of _properties, so each row's controls follow those
        /// properties; values prefixed with # are written in as fixed values.
        /// </summary>
        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                onConsole("GetUiDefinition " + uiFolderPath);

                string xml = "";
                     xml += "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n\r";
                     xml += "<uidefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n\r";
                     xml += "       xsi:noNamespaceSchemaLocation=\"https://prd-use-rad-assets.azurewebsites.net/ExtensionsSchemaDefinition.xsd\">\n\r";
                     xml += "   <version ver=\"1.0\"/>\n\r";
                     xml += "\n\r";
                     xml += "\n\r";
                     // The home and room flags are read when this method runs, so they reflect
                     // only settings received before the definition is built.
                     xml += "   <tile icon=\"{mainIcon}\"   status=\"{mainStatus}\" navigation=\"show:MainPage\"  showinhomepage=\"#" + (_onHome ? "true" : "false") + "\" showinroompage=\"#" + (_onRoom ? "true" : "false") + "\" />\n\r";
                     xml += "\n\r";
                     xml += "   <layouts>\n\r";
                     xml += "      <layout id=\"MainPage\" isdefaultlayout=\"#true\" title=\"{title}\" subtitle=\"{subTitle}\" >\n\r";
                     xml += "         <controls>\n\r";
                     xml += "\t\t\t\t <buttongroup>\n\r";
                     xml += "\t\t\t\t\t<button id=\"p01\"    label=\"^Prev\"   icon=\"icPrevious\"   action=\"command:prev\" visible=\"{showButtons}\"/>\n\r";
                     xml += "\t\t\t\t\t<button id=\"p02\"    label=\"^Next\"   icon=\"icNext\"       action=\"command:next\" visible=\"{showButtons}\"/>\n\r";
                     xml += "\t\t\t\t </buttongroup>\n\r";
                     xml += "            <controlgroup>\n\r";

                // Row i gets id "B" plus its three-digit number, e.g. B007 bound to EL007, EP007,
                // EI007 and EV007; its Play button sends "select" with the EP value.
                for (int i = 0; i < 201; i++)
                {
                    string number = string.Format("{0:000}", i);
                     xml += "               <statusandbutton id=\"B" + number + "\" label=\"{EL" + number + "}\" buttonlabel=\"^Play\" buttonaction=\"command:select\" actionparameters=\"{EP" + number + "}\" statusicon=\"{EI" + number + "}\" visible=\"{EV" + number + "}\" />\n\r";
                }
                     xml += "             </controlgroup>\n\r";
                     xml += "         </controls>\n\r";
                     xml += "      </layout>\n\r";
                     xml += "   </layouts>\n\r";
                     xml += "</uidefinition>\n\r";

                return xml;
            }
            catch (Exception ex)
            {
                 // On failure an empty definition is returned.
                 onException("getUIDefinition", ex);
                return "";
            }
        }
        /// <summary>
        /// Shows the license-expired message as a latched error.
        /// </summary>
        private void onExpired()
        {
            onError("^LicenseExpired", "icRemoteButtonRed");
        }
        /// <summary>
        /// A no-op while an error is latched. Otherwise it sets the icon and status, hides all 201
        /// rows, and blocks onUpdate by setting _initializing. With hasError false the message is
        /// not latched: onBegin's "^Initializing" can be replaced by "^InvalidLogin", after which
        /// later messages are ignored until Connect.
        /// </summary>
        private void onError( string message, string icon = "icRemoteButtonRed", bool hasError = true)
        {
            onConsole(string.Format("onError {0}:{1} E:{2} I:{3}", message, icon, _hasError, _initializing));
            if (_hasError == true) return;

            _initializing = true;
            _hasError = hasError;
            ((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
            ((PropertyValue<string>)_properties["mainStatus"]).Value = message;
            for (int i = 0; i < 201; i++) ((PropertyValue<bool>)_properties[string.Format("EV{0:000}", i)]).Value = false;
            Commit();
        }
        /// <summary>
        /// Prints only while debugging is on.
        /// </summary>
        private void onConsole(string line)
        {
            if (_isDebugging)
                CrestronConsole.PrintLine(line);
        }
        /// <summary>
        /// Exceptions are printed whatever the debug state.
        /// </summary>
        private void onException(string area, Exception ex)
        {
            CrestronConsole.PrintLine("EXCEPTION " + area + " : " + ex.Message);
            CrestronConsole.PrintLine("EXCEPTION " + area + " : " + ex.StackTrace);
        }
        /// <summary>
        /// Shows a spinner without latching and blocks onUpdate until onEnd.
        /// </summary>
        private void onBegin()
        {
            onConsole("onBegin");
            onError("^Initializing", "icSpinner", false);
        }
        private void onEnd()
        {
            onConsole("onEnd");
            // Cleared before calling onUpdate, which would otherwise return at once.
            _initializing = false;
            onUpdate();
        }
        /// <summary>
        /// Does nothing while initializing, after a latched error, or while either list or Display
        /// is null; otherwise it fills one row per Display entry and commits.
        /// </summary>
        private void onUpdate()
        {
            onConsole(string.Format("Autonomics Favorites onUpdate I:{0} E:{1}", _initializing, _hasError));

            if (_initializing == true) return;
            if (_hasError == true) return;
            if (_device.Favorites == null) return;
            if (_device.Playlists == null) return;

            onConsole(string.Format("F:{0} P:{1}", _device.Favorites.Count, _device.Playlists.Count));
            try
            {
                if (_device.Display == null) return;
                onConsole(string.Format("Total Display: {0}", _device.Display.Count));
                ((PropertyValue<bool>)_properties["showButtons"]).Value = _showButtons;
                // Rows are filled in Display order starting at row 0.
                int index = 0;
                foreach (AutonomicEntry entry in _device.Display)
                {
                    ((PropertyValue<bool>)_properties[string.Format("EV{0:000}", index)]).Value = true;
                    ((PropertyValue<string>)_properties[string.Format("EI{0:000}", index)]).Value = entry.Type == entryType.favorite ? "icFavoriteOn" : "icList";
                    ((PropertyValue<string>)_properties[string.Format("EP{0:000}", index)]).Value = ((entry.Type == entryType.favorite) ? "F" : "P") + ":" + entry.Guid;
                    ((PropertyValue<string>)_properties[string.Format("EL{0:000}", index)]).Value = entry.Name;
                    index++;
                }
                // Hides the leftover rows: with 3 entries, rows 0 to 2 are shown and rows 3 to 200
                // hidden.
                for( int i=_device.Display.Count; i<201; i++) ((PropertyValue<bool>)_properties[string.Format("EV{0:000}", i)]).Value = false;

                string icon = "";
                string status = "";
                // Any play state other than the three below leaves icon and status empty, giving a
                // subtitle such as "Player_A : ".
                switch (_device.playState)
                {
                    case playState.paused  : icon = "icAudioOn"; status = "Paused"; break;
                    case playState.playing : icon = "icAudioOn"; status = "Playing"; break;
                    case playState.stopped : icon = "icAudioOff"; status = "Stopped"; break;
                }
                ((PropertyValue<string>)_properties["mainIcon"]  ).Value = icon;
                ((PropertyValue<string>)_properties["title"]     ).Value = "^Favorites";
                ((PropertyValue<string>)_properties["subTitle"]  ).Value = _instance + " : " + status;
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _instance + " : " + status;

                // Publishes all the property changes above to the UI in one step.
                Commit();
            }
            catch (Exception ex)
            {
                onException("Autonomics Favorites onUpdate", ex);
            }
        }
    }
}
