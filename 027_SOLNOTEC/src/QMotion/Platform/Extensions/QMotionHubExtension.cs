/*
 * Represents the QzHub3 itself as a room tile whose job is authorization. It asks for an
 * integration code, stores it through onStrings and, on Connect, exchanges it for a token with the
 * device's getToken if the device holds none. A successful exchange invokes onCreatePairs. If a
 * token is already present, Connect only clears _initializing and refreshes the tile, whose status
 * then reads Authorized.
 */
using SOLNOTEC.Devices;
using SOLNOTEC.Gateway;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.QMotion.Platform.Extensions
{
    public class QMotionHubExtension:SOLNOTECGatewayExtension
    {
        #region Constructor
        private SOLNOTEC.Devices.QMotion _device { get; set; }

        /// <summary>
        /// Unlike the shade and group extensions, both ID and Name come from the caller's id
        /// string, and only the QMotion device connection is kept.
        /// </summary>
        public QMotionHubExtension(string id, IPlatform platform, SOLNOTEC.Devices.QMotion device)
        {
            ID = id;
            Name = id;
            Desc = "QMotion QzHub3";
            Manuf = "QMotion";
            Model = "QMotion QzHub3";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = platform;
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            _platform.onError += onErrorMessage;
            Extension = "Hub";
            Linked = false;
            _device = device;
            establishAttributes();
            establishProperties();
        }

        /// <summary>
        /// Help text shown with the integration code attribute. It describes the one-time code and
        /// the lasting token it yields.
        /// </summary>
        const string cCode = "Integration code that is obtained from the QMotion mobile app.\r\rThe steps required to generate this are documented in the release notes.\r\rThis integration code can only be used once, and must be used within 10 minutes of its generation.This code is required in order to obtain an authorization token from QMotions cloud.\r\rThe authorization token is then used for all subsequent interactions with the QzHub3.  This codes does not expire.\r\rOnce the authorization token has been generated, this extension can be removed from the Creston Home installation\r\rIf a new token is required, simply reinstall this extension and generate a new authorization token.";
        private void establishAttributes()
        {
            // The code is required for every connection and is entered as a password-type string.
            // Its value arrives through onStrings under the key integrationCode.
            AddUserAttribute(UserAttributeType.String, "integrationCode", "Integration Code", cCode, true,
                UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.Password, "");
            // Shown only as a tile in the room: not on the home screen and with no click page.
            _onHome = false;
            _onRoom = true;
            _onClick = false;
            _onlyTile = true;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Logs the command, returns an error result when unlicensed, and otherwise reports Success
        /// whatever the command, because no command is matched.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole?.Invoke(Extension + " Extension DoCommand C:" + command + " P:" + ((parameters.Length > 0) ? parameters[0] : ""));
            if (!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");
            try
            {

            }
            catch (Exception e) { onException?.Invoke($"{Extension} Extension DoCommand", e); }
            return new OperationResult(OperationResultCode.Success);
        }
        #endregion Methods

        #region Properties
        private String _integrationCode { get; set; }
        /// <summary>
        /// Base handling runs first. Connect reads the stored code, so a code entered after Connect
        /// is used only on the next Connect.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);
            switch (key) {
                case "integrationCode": _integrationCode = value; break;
            }
        }
        #endregion Properties

        #region Events
        public override void Connect()
        {
            onConsole?.Invoke(Extension + " Extension Connect " + (String.IsNullOrEmpty(_integrationCode) ? "no code" : "code set"));
            try {
                Connected = true;
                onConsole?.Invoke(Extension + " Token " + (String.IsNullOrEmpty(_device.Token) ? "missing" : "present"));
                // A held token makes the code unnecessary, so getToken is called only when Token
                // is null or empty.
                if (String.IsNullOrEmpty(_device.Token)) {
                    // onBegin and onEnd bracket the token request; pairs for shades and groups are
                    // created only when getToken reports success, which also clears a refused code's error.
                    onBegin();
                    var authorized = _device.getToken(_integrationCode);
                    if (authorized)
                        onCreatePairs?.Invoke();
                    onEnd(authorized);
                } else {
                    _initializing = false;
                    onUpdate();
                }
            } catch (Exception e) { onException(Extension + " Extension Connect", e); }
        }

        public override void Disconnect()
        {
            onConsole?.Invoke(Extension + " Extension Disconnect");
            base.Disconnect();
        }

        public override void Dispose()
        {
            onConsole?.Invoke(Extension + " Extension Dispose");
            // The platform's onDisconnect callback receives the hub before base.Dispose runs.
            onDisconnect?.Invoke(this);
            base.Dispose();
        }

        private void onErrorMessage(string message)
        {
            // Adapts the platform's one-argument onError to the base three-argument onError, with
            // the red button icon and true.
            onError(message, "icRemoteButtonRed", true);
        }

        protected override void onUpdate()
        {
            onConsole?.Invoke(string.Format("{0} onUpdate {1} {2}", Extension, _initializing, _hasError));
            // onEnd clears _initializing after the token request; the hub shows Authorized only
            // once a token is held, and otherwise asks for the code by its name.
            if (_initializing || _hasError) return;

            _properties["mainIcon"].Value = "icShadesClosed";
            _properties["secIcon"].Value = "";
            _properties["mainStatus"].Value = String.IsNullOrEmpty(_device.Token) ? Name : "Authorized";

            Commit();
        }
        #endregion Events
    }
}
