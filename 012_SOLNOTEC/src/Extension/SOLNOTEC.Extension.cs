/*
 * Exposes license entries from a LicenseManager as a Crestron RAD extension device with a fixed
 * grid of UI properties. The constructor checks whether a \User\<assembly name>.cpz file exists.
 * That result (singleton) gates all console logging and sets the default request code, and the
 * constructor then registers user attributes and creates 300 row properties plus several selection
 * properties. Initialize builds an HttpTransport-backed Protocol whose attribute callbacks fill
 * the private data_* settings. Connect wires LicenseManager events, links with those settings,
 * loads licenses for the company id and fills the rows through licensesRefresh. Commands share
 * _selectedLicense and data_RequestCode: CLOUD_ID:SET selects a license by sku and must come
 * first, because LICENSE_KEY:SET, LICENSE_DEBUG and edits to license_1_key all act on that
 * selection.
 */
extern alias SOLNOTECLicense;

namespace SOLNOTEC.Extension
{
    using Crestron.RAD.Common.Enums;
    using Crestron.RAD.Common.Interfaces;
    using Crestron.RAD.Common.Interfaces.ExtensionDevice;
    using Crestron.RAD.Common.Transports;
    using Crestron.RAD.DeviceTypes.ExtensionDevice;
    using SOLNOTECLicense::SOLNOTEC.Extensions.Helper;
    using SOLNOTEC.License;
    using Crestron.SimplSharp;
    using Crestron.SimplSharp.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A Crestron RAD 2.0 Extension class encapsulates the functionality of your device.
    /// </summary>
    /// <example>
    /// Your Extension Device(s) will extend the AExtensionDevice
    /// <code>
    /// public class MyDevice : AExtensionDevice
    /// </code>
    /// </example>
    public class LicenseServerExtension : AExtensionDevice, ICloudConnected, ISerial, IDisposable
    {
        /// <summary>
        /// Every UI property, keyed by property name; later code casts entries to
        /// PropertyValue&lt;String&gt; or PropertyValue&lt;Boolean&gt;, so each cast must match the
        /// type used when the property was created.
        /// </summary>
        private readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        /// <summary>
        /// Disconnect and Dispose both dispose this manager.
        /// </summary>
        private LicenseManager _connection = new LicenseManager();
        /// <summary>
        /// Turned on only when the .cpz file exists; while false, log() prints nothing.
        /// </summary>
        private bool _singleton = false;
        private bool _enabled = false;
        private string _defaultServerIp = "2205889EFC1LI";
        /// <summary>
        /// Parsed as a ushort in initializeUserAttributes; it contains dashes, so TryParse fails
        /// and data_ServerPort starts at 0.
        /// </summary>
        private string _defaultServerPort = "0000-0000-7852C";
        /// <summary>
        /// Replaced with a fixed message when singleton is false, before it becomes the default of
        /// the key_request_code attribute.
        /// </summary>
        private string _defaultRequestCode = "Preview,127.0.0.1,7-WTL84-VP,5010";
        private string _companyId;
        private string _requestCode;
        private string _serverIp;
        private bool _debug = false;
        private bool _debugEnabled = false;
        private ushort _serverPort;
        private ushort _bufferPort;
        /// <summary>
        /// Null until CLOUD_ID:SET finds a license by sku; checkKey, establishKey and
        /// licenseDebug_Set receive or dereference it.
        /// </summary>
        private LicenseEntry _selectedLicense;

        public LicenseServerExtension()
            : base()
        {
            try
            {
                // singleton is still false at this point, so this log call returns without
                // printing.
                this.log("LicenseServerExtension() - Initializing");

                // Order matters: initializeFileInfo sets singleton, which initializeUserAttributes
                // reads to pick the default request code.
                this.initializeFileInfo();
                this.initializeUserAttributes();
                this.initializeProperties();
            }
            catch (Exception ex)
            {
                // A failure here skips the remaining initialization steps, but the object is still
                // constructed.
                this.logException("LicenseServerExtension() - Initializing", ex);
            }
        }

        #region Setup

        private LicenseManager connection { get { return _connection; } set { _connection = value; } }

        private bool debug { get { return _debug; } set { _debug = value; } }

        private bool singleton { get { return _singleton; } set { _singleton = value; } }

        private void initializeFileInfo()
        {
            // Assembly FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...",
            // so arguments[0] is the simple name; an assembly named X is looked up as \User\X.cpz.
            string[] arguments = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' });
            var fInfo = new FileInfo(@"\User\" + arguments[0] + ".cpz");

            // OR-assignment means this check can only turn singleton on, never off.
            this.singleton |= fInfo.Exists;

            this.debug = this.singleton;

            // force is true so the handler runs even though debug already equals the value,
            // subscribing log to onConsole when debug is on.
            this.debug_Handle(this.debug, true);
        }

        private void debug_Handle(bool value, bool force)
        {
            this.log(string.Format("debug_Handle() - value={0}, old={1}, force={2}", value, this.debug, force));

            // Without force, a repeat of the current value is ignored, so a second true does not
            // add log to onConsole again.
            if (value == this.debug && !force)
            {
                return;
            }

            // singleton keeps debug true even when value is false, while the subscription below
            // still follows value alone.
            this._debug = value || this.singleton;

            if (value)
            {
                this.connection.onConsole += this.log;
            }
            else
            {
                this.connection.onConsole -= this.log;
            }
        }

        private void checkLicense(string[] license)
        {

        }

        private void initializeUserAttributes()
        {
            // Without the .cpz file, the request code default shown to the user becomes a fixed
            // message.
            if (!this.singleton)
            {
                this._defaultRequestCode = "Single-Instance Only!";
            }

            new FileInfo(@"\User\LicenseManager.log");

            // The values of these attributes arrive later through the Protocol callbacks wired in
            // Initialize, not through these calls.
            AddUserAttribute(UserAttributeType.Custom, "data_DebugLevel", "DEBUG: Level", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.Number, "0", "1, 3, 7, 15");
            AddUserAttribute(UserAttributeType.Advanced, "data_CompanyId", "Company ID", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.String, string.Empty);
            AddUserAttribute(UserAttributeType.Advanced, "data_ServerName", "CLIENT: Server Name", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.Text, "127.0.0.1");
            AddUserAttribute(UserAttributeType.Advanced, "data_ServerPort", "CLIENT: Server Port [TCP/IP]", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.Text, "5010");
            // Seeds the link settings so Connect has values even if no attribute callback ever
            // fires.
            this.data_ServerIp = this._defaultServerIp;
            ushort serverPort;
            this.data_ServerPort = ushort.TryParse(this._defaultServerPort, out serverPort) ? serverPort : (ushort)0;
            // 600 stays the buffer port unless a ushort callback for key_request_code overwrites
            // it.
            this.data_BufferPort = 600;

            // The three key_* attributes are registered only when the manager reports
            // isDeveloping.
            if (!this.connection.isDeveloping)
            {
                return;
            }

            AddUserAttribute(UserAttributeType.Advanced, "key_request_code", "License Request Code", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.String, _defaultRequestCode);
            AddUserAttribute(UserAttributeType.Advanced, "key_server_ip", "License Key Server Address", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.String, connection.mcAddress);
            AddUserAttribute(UserAttributeType.Advanced, "key_server_port", "License Key Server Port", "", true, UserAttributeRequiredForConnectionType.Device, UserAttributeDataType.Number, connection.mcPort);
        }

        private void initializeProperties()
        {
            // Every property starts with an empty value; licensesRefresh and licenseKey1_Set fill
            // them later.
            _properties["meta_bound_devices"] = CreateProperty<string>(new PropertyDefinition("meta_bound_devices", string.Empty, DevicePropertyType.String));
            _properties["meta_license_keys"] = CreateProperty<string>(new PropertyDefinition("meta_license_keys", string.Empty, DevicePropertyType.String));
            _properties["meta_connections"] = CreateProperty<string>(new PropertyDefinition("meta_connections", string.Empty, DevicePropertyType.String));
            _properties["selected_license"] = CreateProperty<string>(new PropertyDefinition("selected_license", string.Empty, DevicePropertyType.String));
            _properties["selected_license_sku"] = CreateProperty<string>(new PropertyDefinition("selected_license_sku", string.Empty, DevicePropertyType.String));
            _properties["license_1_key"] = CreateProperty<string>(new PropertyDefinition("license_1_key", string.Empty, DevicePropertyType.String));
            _properties["license_1_status"] = CreateProperty<string>(new PropertyDefinition("license_1_status", string.Empty, DevicePropertyType.String));

            // Creates rows 1 through 60 with five properties each (300 in total). The dictionary
            // indexer overwrites the license_1_key and license_1_status entries made above.
            // licensesRefresh writes to the same 1..60 range.
            for (int ls = 1; ls < 61; ls++)
            {
                _properties[string.Format("license_{0}_disabled", ls)] = CreateProperty<String>(new PropertyDefinition(string.Format("license_{0}_disabled", ls), string.Empty, DevicePropertyType.String));

                _properties[string.Format("license_{0}_key", ls)] = CreateProperty<String>(new PropertyDefinition(string.Format("license_{0}_key", ls), string.Empty, DevicePropertyType.String));

                _properties[string.Format("license_{0}_status", ls)] = CreateProperty<String>(new PropertyDefinition(string.Format("license_{0}_status", ls), string.Empty, DevicePropertyType.String));

                _properties[string.Format("license_{0}_data", ls)] = CreateProperty<String>(new PropertyDefinition(string.Format("license_{0}_data", ls), string.Empty, DevicePropertyType.String));

                // Each row's enabled flag starts false until license_Refresh fills that row.
                _properties[string.Format("license_{0}_enabled", ls)] = CreateProperty<Boolean>(new PropertyDefinition(string.Format("license_{0}_enabled", ls), string.Empty, DevicePropertyType.Boolean));
                ((PropertyValue<Boolean>)_properties[string.Format("license_{0}_enabled", ls)]).Value = false;
            }

            _properties["selected_license_enabled"] = CreateProperty<Boolean>(new PropertyDefinition("selected_license_enabled", string.Empty, DevicePropertyType.Boolean));
            _properties["selected_license_disabled"] = CreateProperty<Boolean>(new PropertyDefinition("selected_license_disabled", string.Empty, DevicePropertyType.Boolean));
        }

        #endregion

        #region Device Methods

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // parameters[0] is read only when present, so logging cannot throw on an empty array.
            log("DoCommand() - " + command + ": " + (parameters.Length > 0 ? parameters[0] : string.Empty));

            try
            {
                // Unknown commands fall through with no effect; the result is Success even when a
                // handler throws.
                switch (command)
                {
                    case "CLOUD_ID:SET":
                        // parameters[0] is treated as a sku; with no parameters the
                        // IndexOutOfRangeException is caught and logged below.
                        this.licenseKey1_Set(parameters[0]);
                        break;

                    case "LICENSE_KEY:SET":
                        this.licenseKey_Set();
                        break;

                    case "LICENSE_DEBUG:ON":
                        this.licenseDebug_Set(true);
                        break;

                    case "LICENSE_DEBUG:OFF":
                        this.licenseDebug_Set(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.logException("LicenseServerExtension.DoCommand()", ex);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        private string data_RequestCode { get { return _requestCode; } set { _requestCode = value; } }

        /// <summary>
        /// Only license_1_key is acted on; every other key is logged and ignored.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            log(string.Format("SetDriverPropertyValue() - {0}=[{1}]", propertyKey, value));

            if (propertyKey == "license_1_key")
            {
                // The typed key becomes the request code that a later LICENSE_KEY:SET sends
                // through establishKey.
                this.data_RequestCode = value.ToString();

                ((PropertyValue<String>)_properties["license_1_key"]).Value = this.data_RequestCode;
                ((PropertyValue<String>)_properties["license_1_status"]).Value = connection.checkKey(_selectedLicense, this.data_RequestCode) ? string.Empty : "Invalid Key";

                // Commit publishes both property changes together.
                this.Commit();
            }

            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Object-scoped property writes are only logged.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            log(string.Format("SetDriverPropertyValue() - {0}=[{1}]", propertyKey, value));

            return new OperationResult(OperationResultCode.Success);
        }

        private void licenseDebug_Set(bool value)
        {
            try
            {
                // The path follows the selected license's sku, for example sku "Abc" gives
                // \User\Abc.cpz. With no license selected, this throws and the exception is logged
                // below.
                string fFile = string.Format(@"\User\{0}.cpz", _selectedLicense.sku);
                bool fExists = File.Exists(fFile);
                log(string.Format("licenseDebug_Set() - {0}, {1}, {2}", value, fExists, fFile));

                if (value)
                {
                    // The file content is a fixed marker; initializeFileInfo checks only whether a
                    // file of this \User\<name>.cpz form exists.
                    File.WriteAllText(fFile, "isDebugging = true");
                }
                else
                {
                    File.Delete(fFile);
                }
            }
            catch (Exception ex)
            {
                this.logException("licenseDebug_Set", ex);
            }
        }

        private void licenseKey_Set()
        {
            log(string.Format("licenseKey_Set() - {0}, {1}", this.data_RequestCode, _selectedLicense));

            // The rows are refreshed right after sending the key, so the UI reflects whatever
            // establishKey changed.
            connection.establishKey(_selectedLicense, this.data_RequestCode);

            this.licensesRefresh();
        }

        public void Initialize()
        {
            try
            {
                this.log("Initialize() - Called");

                /*
                 * By the time the Initialize() method is run, all the UserAttributes should be set with valid values.
                 */

                this.ConnectionTransport = new HttpTransport();
                // The protocol uses id 0x01 over the HTTP transport; its SetUserAttribute
                // overloads forward to the three handlers subscribed below.
                var protocol = new Protocol(this.ConnectionTransport, 0x01);
                this.DeviceProtocol = protocol;
                this.DeviceProtocol.Initialize(this.DriverData);
                protocol.onStringChanged += data_StringHandle;
                protocol.onBoolChanged += data_BooleanHandle;
                protocol.onUShortChanged += data_UShortHandle;
            }
            catch (Exception ex)
            {
                this.logException("Initialize() - Called", ex);
            }
        }

        private string data_ServerIp { get { return _serverIp; } set { _serverIp = value; } }

        private void data_StringHandle(string attributeId, string attributeValue)
        {
            this.log("data_StringHandle() - " + attributeId + "=" + attributeValue);

            // A new company id reloads licenses at once; Connect calls initializeLicenses again
            // with the stored value.
            if (attributeId == "data_CompanyId")
            {
                this.data_CompanyId = attributeValue;
                this.connection.initializeLicenses(this.data_CompanyId);
            }
            else if (attributeId == "key_server_ip")
            {
                // Only the next Connect uses the new address, when it calls Link.
                this.data_ServerIp = attributeValue;
            }
        }

        private string data_CompanyId { get { return _companyId; } set { _companyId = value; } }

        private bool data_Enabled { get { return _enabled; } set { _enabled = value; } }

        private bool data_DebugEnabled { get { return _debugEnabled; } set { _debugEnabled = value; } }

        private void data_BooleanHandle(string attributeId, bool attributeValue)
        {
            this.log(string.Format("data_BooleanHandle() - {0}=[{1}]", attributeId, attributeValue));

            // The boolean value of data_ServerName sets data_Enabled and that of data_ServerPort
            // sets data_DebugEnabled; GetUiDefinition uses both flags to rewrite cloud.json.
            if (attributeId == "data_ServerName")
            {
                this.data_Enabled = attributeValue;
            }
            else if (attributeId == "data_ServerPort")
            {
                this.data_DebugEnabled = attributeValue;
            }
        }

        private ushort data_ServerPort { get { return _serverPort; } set { _serverPort = value; } }

        private ushort data_BufferPort { get { return _bufferPort; } set { _bufferPort = value; } }

        private void data_UShortHandle(string attributeId, ushort attributeValue)
        {
            this.log(string.Format("data_UShortHandle() - {0}=[{1}]", attributeId, attributeValue));

            // key_server_port feeds data_ServerPort, and key_request_code feeds data_BufferPort;
            // both go to Link on Connect.
            if (attributeId == "key_server_port")
            {
                this.data_ServerPort = attributeValue;
            }
            else if (attributeId == "key_request_code")
            {
                this.data_BufferPort = attributeValue;
            }
        }

        public override void Connect()
        {
            log(string.Format("Connect() - {0}", this.singleton));

            try
            {
                // Connected is set before linking, so it stays true even if a later step throws.
                base.Connected = true;

                if (this.singleton)
                {
                    this.connection.onConsole += this.log;
                }

                this.connection.onException += this.logException;
                this.connection.onUpdate += this.licensesRefresh;
                this.connection.onDebugging += this.debug_Handle;
                // Testing mode mirrors whether the .cpz file was found.
                this.connection.isTesting = this.singleton;

                // Link must run before initializeLicenses and the refresh, which read the
                // manager's license list.
                this.connection.Link(this.data_ServerIp, this.data_ServerPort, this.data_BufferPort);
                this.connection.initializeLicenses(this.data_CompanyId);

                this.licensesRefresh();
            }
            catch (Exception ex)
            {
                this.logException("Connect()", ex);
            }
        }

        public override void Disconnect()
        {
            // The manager is disposed before the base class disconnects.
            this.connection.Dispose();

            base.Disconnect();
        }

        public override void Dispose()
        {
            this.connection.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Returns the stored setting, saving the given value when none is stored yet.
        /// </summary>
        private T data_Set<T>(string attributeName, T attributeValue)
        {
            // For example, a stored "5" with T as ushort returns 5; when nothing is stored, the
            // given value is saved and returned. InvariantCulture keeps numeric parsing
            // independent of the controller locale.
            T e = attributeValue;
            object _value = base.GetSetting(attributeName);

            if (_value != null)
            {
                e = (T)Convert.ChangeType(_value, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                base.SaveSetting(attributeName, attributeValue);
            }

            return e;
        }

        #endregion

        #region UI Definition

        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                /*
                 * The uiFolderPath is the filepath to the /UI folder. You need to supply the full path to the ui file.
                 */
                var uiDefinitionFile = Path.Combine(uiFolderPath, "cloud.json");
                log(string.Format("LicenseServerExtension.GetUiDefinition() - Singleton: {0}, CPZ: {1}, FILE={2}", this.data_DebugEnabled, this.data_Enabled, uiDefinitionFile));

                // cloud.json is read on every call; a missing file is logged and an empty string
                // is returned.
                var uiDefinition = File.ReadAllText(uiDefinitionFile);

                // When data_Enabled is set, every "(ro)" in the file becomes "(ro only)".
                var response = this.data_Enabled ? uiDefinition.Replace("(ro)", "(ro only)") : uiDefinition;

                // The replacement needs this exact text, spacing included; any other JSON
                // formatting is left unchanged.
                return this.data_DebugEnabled ? response.Replace(@"""location"": {""hidden"": true}", @"""location"": {""pages"": ""#all"", ""section"": ""DEBUG""}") : response;
            }
            catch (Exception ex)
            {
                this.logException("GetUiDefinition", ex);
            }

            return string.Empty;
        }

        #endregion

        #region API

        private void log(string text)
        {
            // All log() output depends on singleton, whereas logException always prints.
            if (!this.singleton)
            {
                return;
            }

            CrestronConsole.PrintLine(text ?? string.Empty);
        }

        private void logException(string method, Exception ex)
        {
            CrestronConsole.PrintLine(method + " :: " + ex.Message);
            CrestronConsole.PrintLine(method + " :: " + ex.StackTrace);

            // Exceptions also go to the controller error log, not only to the console.
            ErrorLog.Exception("LicenseServerExtension EXCEPTION: " + method, ex);
        }

        private void licensesRefresh()
        {
            try
            {
                this.log(string.Format("licensesRefresh() - Found {0} Licenses", this.connection.Licenses.Count));

                int idx = 1;
                // Row 1 is the "License Manager" entry; with none, row 1 stays hidden.
                LicenseEntry selectedLicense = this.connection.Licenses.Find(l => l.sku == "License Manager");

                if (selectedLicense != null)
                {
                    this.license_Refresh(selectedLicense, idx);
                }
                // idx advances even without a License Manager entry, so the other licenses always
                // start at row 2.
                idx++;

                // Sorted by sku. The License Manager entry is not excluded here, so it can appear
                // both in row 1 and at its sorted position.
                foreach (var entry in this.connection.Licenses.OrderBy(l => l.sku))
                {
                    if (entry.id == "Undefined")
                    {
                        continue;
                    }

                    // With more than 59 listed entries idx reaches 61, the row lookup throws
                    // KeyNotFoundException, and Commit is skipped for that refresh.
                    this.license_Refresh(entry, idx++);
                }

                // The rows left over are switched off; for example, three listed licenses fill
                // rows 2 to 4, and rows 5 to 60 get false.
                while (idx < 61)
                {
                    ((PropertyValue<Boolean>)_properties[string.Format("license_{0}_enabled", idx)]).Value = false;
                    idx++;
                }

                this.connection.Licenses.Any(l => l.isLicensed);

                ((PropertyValue<String>)_properties["meta_bound_devices"]).Value = this.connection.hasAny ? "Valid" : "Invalid";

                ((PropertyValue<String>)_properties["meta_connections"]).Value = string.Empty;

                // A single Commit publishes every row change from this pass.
                this.Commit();
            }
            catch (Exception ex)
            {
                this.logException("licensesRefresh() - UPDATE", ex);
            }
        }

        /// <summary>
        /// Fills one row; for example, id "A1" that is connected and debugging shows as "A1 [C]
        /// [D]".
        /// </summary>
        private void license_Refresh(LicenseEntry license, int idx)
        {
            this.log(string.Format("license_Refresh() - LICENSE={0}", license));

            ((PropertyValue<String>)_properties[string.Format("license_{0}_disabled", idx)]).Value = license.sku;
            ((PropertyValue<String>)_properties[string.Format("license_{0}_key", idx)]).Value = license.id + (license.isConnected ? " [C]" : string.Empty) + (license.isDebugging ? " [D]" : string.Empty);
            ((PropertyValue<String>)_properties[string.Format("license_{0}_data", idx)]).Value = license.sku;
            ((PropertyValue<String>)_properties[string.Format("license_{0}_status", idx)]).Value = license.isLicensed ? "Valid" : "Invalid";
            ((PropertyValue<Boolean>)_properties[string.Format("license_{0}_enabled", idx)]).Value = true;
        }

        private LicenseEntry selectedLicense { get { return _selectedLicense; } set { _selectedLicense = value; } }

        private void licenseKey1_Set(string sku)
        {
            this.log("licenseKey1_Set() - Key = " + sku);

            // Takes the first license with a matching sku; with no match, the selection becomes
            // null and the properties below keep their old values.
            this.selectedLicense = connection.Licenses.Find(entry => entry.sku == sku);

            if (this.selectedLicense == null)
            {
                return;
            }

            // Resets the request code to the license's stored key, so a following LICENSE_KEY:SET
            // resends that key unless license_1_key is edited first.
            this.data_RequestCode = this.selectedLicense.key;
            ((PropertyValue<String>)_properties["selected_license_sku"]).Value = this.selectedLicense.sku;
            ((PropertyValue<String>)_properties["selected_license"]).Value = this.selectedLicense.id;
            ((PropertyValue<String>)_properties["license_1_key"]).Value = this.selectedLicense.key;
            ((PropertyValue<Boolean>)_properties["selected_license_enabled"]).Value = !this.selectedLicense.isDebugging;
            ((PropertyValue<Boolean>)_properties["selected_license_disabled"]).Value = this.selectedLicense.isDebugging;
            this.Commit();
        }

        #endregion
    }
}
