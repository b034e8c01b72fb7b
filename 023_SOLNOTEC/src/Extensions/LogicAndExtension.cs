using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using System;
using SOLNOTEC.Device.FlobyBelratia;

namespace SOLNOTEC.Extensions {
    /// <summary>
    /// Tile extension that links one cloud account and one valve. It raises Opened and Closed when
    /// the matching command runs.
    /// </summary>
    public class LogicAndExtension : SOLNOTECExtensionCloud {
        private const string en = "FlobyBelratia";
        private const string ei = "flo";
        private const bool et = false;

        /// <summary>
        /// Created once per extension. Every Connect reuses this same instance.
        /// </summary>
        private SOLNOTECFloByBelratia _device { get; set; } = new SOLNOTECFloByBelratia();

        //
        //      C O N S T A N T S
        //
        private const string cUsername = "Username used to log into the mobile Flo by Belratia app";
        private const string cPassword = "Password used to log into the mobile Flo by Belratia app";
        private const string cMAC = "MAC address of the Flo by Mone device being controlled";
        private const string cAuthUrl = "Address of the Flo by Belratia cloud's login service";
        private const string cApiUrl = "Address of the Flo by Belratia cloud's device service";
        private const string cPolling = "Number of minutes between polling requests to keep the extension in sync with the actual hardware. Set it to 0 if you wish to disable polling.";

        //
        //      C O N S T R U C T O R
        //
        public LogicAndExtension()
            : base(ei, en, et) {
            // Errors are logged through onException and not rethrown, so a failed setup still
            // yields an object, only with missing attributes or properties.
            try {
                onConsole("Constructor");

                //AD D   A T T R I B U T E S
                establishAttributes();

                //AD D   P R O P E R T I E S
                establishProperties();
            } catch (Exception e) { onException("Constructor", e); }
        }

        /// <summary>
        /// A D D   A T T R I B U T E S
        /// </summary>
        private void establishAttributes() {
            // Must run before the user attributes are added, because it sets up the license and
            // screen state.
            establishAttributesLicense("https://vendor.example/product/flo-by-belratia-water-shutoff/");
            establishAttributesScreen(false, true);

            //IOT ACCOUNT ATTRIBUTE
            AddUserAttribute(UserAttributeType.Other, "iotUsername", "Flo by Belratia Username", cUsername, true, UserAttributeRequiredForConnectionType.Disconnected, UserAttributeDataType.String, _fillIns.getParameter("username", ""));
            AddUserAttribute(UserAttributeType.Other, "iotPassword", "Flo by Belratia Password", cPassword, true, UserAttributeRequiredForConnectionType.Disconnected, UserAttributeDataType.String, _fillIns.getParameter("password", ""));
            // The default shown has seven octets; the value is passed to Link unchanged.
            AddUserAttribute(UserAttributeType.Other, "iotMAC", "MAC Address of Device", cMAC, true, UserAttributeRequiredForConnectionType.Disconnected, UserAttributeDataType.String, _fillIns.getParameter("mac", "11:22:33:44:55:66:77"));
            AddUserAttribute(UserAttributeType.Other, "authUrl", "Flo by Belratia Login URL", cAuthUrl, true, UserAttributeRequiredForConnectionType.Disconnected, UserAttributeDataType.String, _device.AuthUrl);
            AddUserAttribute(UserAttributeType.Other, "apiUrl", "Flo by Belratia Device URL", cApiUrl, true, UserAttributeRequiredForConnectionType.Disconnected, UserAttributeDataType.String, _device.ApiUrl);
            _onClick = true;
            _onlyTile = true;
        }

        /// <summary>
        /// A D D   P R O P E R T I E S
        /// </summary>
        private void establishProperties() {
            // Creates the mainIcon, secIcon and mainStatus entries that onUpdate casts. Without
            // it, those lookups fail.
            establishPropertiesMain();
        }

        /// <summary>
        /// D O   C O M M A N D
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IOperationResult DoCommand(string command, string[] parameters) {
            // parameters is read before the try block, so a null array throws here rather than
            // being logged.
            onConsole("DoCommand C:" + command + " P:" + ((parameters.Length > 0) ? parameters[0] : ""));
            // An unlicensed call returns Error. Every other path returns Success, even when the
            // command is unknown, blocked by _hasError, or throws.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try {
                if (!_hasError) {
                    switch (command) {
                        case "toggle":
                            // A closed valve opens, and any other State closes it.
                            if (_device.State == FbyMState.closed) Open(); else Close();
                            break;
                    }
                }
            } catch (Exception e) { onException("DoCommand", e); }
            return new OperationResult(OperationResultCode.Success);
        }

        //
        // E V E N T S
        //
        [ProgrammableEvent("Opened")]
        public event Action Opened;

        [ProgrammableEvent("Closed")]
        public event Action Closed;


        /// <summary>
        /// C O M M A N D   M E T H O D S
        /// </summary>
        [ProgrammableOperation("Open")]
        public void Open() {
            // Opens only while State reads closed. Otherwise the call does nothing and raises no
            // event.
            onConsole(string.Format("Open L:{0}  S:{1}", _license.isLicensed, _device.State));
            if (_license.isLicensed && _device.State == FbyMState.closed) {
                _device.setValue(FbyMState.open);
                // Raised right after setValue returns, before the next status refresh.
                Opened?.Invoke();
                onUpdate();
            }
        }

        [ProgrammableOperation("Close")]
        public void Close() {
            onConsole(string.Format("Close L:{0}  S:{1}", _license.isLicensed, _device.State));
            // Unlike Open, this checks only the license, so Closed is raised even when State
            // already reads closed.
            if (_license.isLicensed) {
                _device.setValue(FbyMState.closed);
                Closed?.Invoke();
                onUpdate();
            }
        }


        //
        //  A T T R I B U T E S
        //
        private string _iotUsername { get; set; }
        private string _iotPassword { get; set; }
        private string _iotMAC { get; set; }

        /// <summary>
        /// The stored values are read only in Connect. A change after connecting has no effect
        /// until Connect runs again.
        /// </summary>
        protected override void onStrings(string key, string value) {
            base.onStrings(key, value);
            switch (key) {
                case "iotUsername": _iotUsername = value; break;
                case "iotPassword": _iotPassword = value; break;
                case "iotMAC": _iotMAC = value; break;
                case "authUrl": _device.AuthUrl = value; break;
                case "apiUrl": _device.ApiUrl = value; break;
            }
        }

        /// <summary>
        /// Minutes between polls, where 0 turns polling off. Nothing in this class reads the value
        /// besides storing it.
        /// </summary>
        private ushort _polling { get; set; } = 0;

        protected override void onUShorts(string key, ushort value) {
            base.onUShorts(key, value);
            switch (key) {
                case "polling": _polling = value; break;
            }
        }

        public override void Connect() {
            onConsole("Connect");

            try {
                // Set before Link runs, so the tile reports connected even when login or the MAC
                // lookup then fails.
                Connected = true;

                // Each Connect adds these handlers again to the same device instance. A second
                // Connect therefore runs every handler twice.
                _device.onConsole += onConsole;
                _device.onException += onException;
                _device.onInvalidConnection += handleInvalidConnection;
                _device.onMACNotFound += handleMACNotFound;
                _device.onInvalidLogin += handleInvalidLogin;
                _device.onUpdate += onUpdate;

                // A false result skips onEnd. The failure itself reaches the tile through the
                // error handlers attached above.
                if (!_device.Link(_iotUsername, _iotPassword, _iotMAC, 30)) return;

                onEnd();
            } catch (Exception e) { onException("Connect", e); }
        }

        private void handleInvalidConnection() {
            onError("^InvalidConnection", "icRemoteButtonRed", true);
        }

        private void handleMACNotFound() {
            onError("^InvalidMACAddress", "icRemoteButtonRed", true);
        }

        private void handleInvalidLogin() {
            onError("^InvalidLogin", "icRemoteButtonRed", true);
        }

        protected override void onClear(string message) {
        }

        protected override void onUpdate() {
            try {
                onConsole(string.Format("onUpdate {0}:{1}", _initializing, _hasError));
                // Skipped while an error is shown or during start-up, so an error tile is not
                // overwritten by status values.
                if (_hasError || _initializing) return;
                
                //
                //  M A I N   I C O N   P R O P E R T Y
                //
                ((PropertyValue<string>)_properties["mainIcon"]).Value = _device.State == FbyMState.closed ? "icRemoteButtonRed" : "icRemoteButtonGreen";
                
                //
                //  S E C O N D A R Y   I C O N   P R O P E R T Y
                //
                ((PropertyValue<string>)_properties["secIcon"]).Value = "";

                //
                //  M A I N   S T A T U S   P R O P E R T Y
                //
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _device.State == FbyMState.closed ? "Closed" : string.Format("PST: {0:F2}  TEMP:{1}", _device.Pressure, _device.Temperature);

                //
                //  C O M M I T
                //
                Commit();
            } catch (Exception e) { onException("onUpdate", e); }
        }
    }
}
