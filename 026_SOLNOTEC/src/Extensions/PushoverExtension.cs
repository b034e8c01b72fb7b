// For Basic SIMPL#
using System;
using Crestron.SimplSharp;                          	// For Basic SIMPL# Classes
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Attributes;
using Crestron.RAD.Common.Attributes.System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.ProTransport;
using Crestron.RAD.ProTransport.TcpSsl;
using Crestron.RAD.Common.Helpers; // Only for SIMPL extensions
using Crestron.RAD.Common.ExtensionBase; // For base extension
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;   // For basic driver
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharpPro;
using SOLNOTEC.Device;

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// Wraps a Pushover sender as a cloud extension. Settings arrive through onStrings and onBools,
    /// and Connect builds the message from them. The Send operation or the "send" command then
    /// posts that message, but only while the extension is enabled and licensed.
    /// </summary>
    public class PushoverExtension : SOLNOTECExtensionCloud
    {
        private const string cName = "Pushover";
        private const string cAbbr = "push";
        private const bool cDebug = false;

        /// <summary>
        /// Help texts shown next to the user attributes registered in establishAttributes.
        /// </summary>
        private const string cUserID = "The user/group Id that has been assigned in the Pushover account";
        private const string cMessageB = "Notificaiton message body";
        private const string cMessageT = "Notification message title";
        private const string cToken = "The application token Pushover assigned to this application";
        private const string cUrl = "The address of the Pushover API";

        /// <summary>
        /// Registers attributes before properties. Any failure is logged, so the instance is still
        /// created.
        /// </summary>
        public PushoverExtension() : base(cAbbr, cName, cDebug)
        {
            try
            {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            }
            catch(Exception ex)
            {
                onException("Constructor", ex);
            }
        }
        /// <summary>
        /// Each attribute key here must match a case in onStrings or onBools, or its value is never
        /// stored. The user, title, body and token defaults come from _fillIns by key, with an
        /// empty string when absent. The URL defaults to Pushover.DefaultUrl and allowHTML to
        /// "false".
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/pushover-notification/");
            establishAttributesScreen(false, true);
            AddUserAttribute(UserAttributeType.License, "userId", "User/Group Id", cUserID, 
                true, UserAttributeRequiredForConnectionType.Driver, 
                            UserAttributeDataType.String, _fillIns.getParameter("user", ""));
            AddUserAttribute(UserAttributeType.License, "allowHTML", "Allow HTML Formatting", "Checked to allow HTML formatting", 
                true, UserAttributeRequiredForConnectionType.Driver, 
                            UserAttributeDataType.Bool, "false");
            AddUserAttribute(UserAttributeType.License, "messageTitle", "Notification Message Title", cMessageT, 
                true, UserAttributeRequiredForConnectionType.Driver, 
                            UserAttributeDataType.String, _fillIns.getParameter("title", ""));
            AddUserAttribute(UserAttributeType.License, "messageBody", "Notification Message Body", cMessageB, 
                true, UserAttributeRequiredForConnectionType.Driver, 
                            UserAttributeDataType.String, _fillIns.getParameter("body", ""));
            AddUserAttribute(UserAttributeType.License, "appToken", "Application Token", cToken, 
                true, UserAttributeRequiredForConnectionType.Driver, 
                            UserAttributeDataType.String, _fillIns.getParameter("token", ""));
            AddUserAttribute(UserAttributeType.License, "pushoverUrl", "Pushover API URL", cUrl, 
                true, UserAttributeRequiredForConnectionType.Driver, 
                            UserAttributeDataType.String, Pushover.DefaultUrl);
        }
        private void establishProperties()
        {
            establishPropertiesMain();
        }
        /// <summary>
        /// Sent fires only after Pushover accepts a message. Enabled and Disabled fire after the
        /// state is changed and saved.
        /// </summary>
        [ProgrammableEvent("Sent")]
        public event Action onSent;
        [ProgrammableEvent("Enabled")]
        public event Action onEnabled;
        [ProgrammableEvent("Disabled")]
        public event Action onDisabled;

        /// <summary>
        /// Unlicensed calls return Error. Otherwise the result is always Success, even for an
        /// unknown command or when Call throws, because the exception is only logged. The log shows
        /// just the first parameter, or an empty string.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0? parameters[0] : ""));
            if(!_license.isLicensed) return new OperationResult(OperationResultCode.Error, $"License Expired");
            try
            {
                switch(command)
                {
                    case "send":
                        Call();
                        break;
                }
            }
            catch(Exception ex)
            {
                onException("DoCommand", ex);
            }
            return new OperationResult(OperationResultCode.Success);
        }
        [ProgrammableOperation("Send")]
        public void Call()
        {
            onConsole($"Call {_license.isLicensed}:{_isEnabled}");
            if(!_isEnabled || !_license.isLicensed) return;
            if(_device.Send()) onSent?.Invoke();
        }
        [ProgrammableOperation("Enable")]
        public void ExtensionEnable()
        {
            onConsole($"ExtensionEnable {_license.isLicensed}:{_isEnabled}");
            if(!_license.isLicensed) return;
            _isEnabled = true;
            onUpdate();
            SaveSetting("isEnabled", _isEnabled);
            onEnabled?.Invoke();
        }
        [ProgrammableOperation("Disable")]
        public void ExtensionDisable()
        {
            onConsole($"ExtensionDisable {_license.isLicensed}:{_isEnabled}");
            if(!_license.isLicensed) return;
            _isEnabled = false;
            onUpdate();
            SaveSetting("isEnabled", _isEnabled);
            onDisabled?.Invoke();
        }

        //properties
        private Pushover _device { get; set; } = new Pushover();
        private string _userId { get; set; }
        private string _messageTitle { get; set; }
        private string _messageBody { get; set; }
        /// <summary>
        /// The base class handles the key first. Title, body and user are only stored here and
        /// reach the message at the next Connect. The token and URL are written straight onto the
        /// device, but they also affect sending only through the next Link.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);
            switch(key)
            {
                case "userId":
                    _userId = value;
                    break;
                case "messageTitle":
                    _messageTitle = value;
                    break;
                case "messageBody":
                    _messageBody = value;
                    break;
                case "appToken":
                    _device.token = value;
                    break;
                case "pushoverUrl":
                    _device.url = value;
                    break;
            }
        }
        private bool _allowHTML { get; set; }
        /// <summary>
        /// allowHTML is the only bool this extension keeps. Its value becomes the "1"/"0" html
        /// field at Connect.
        /// </summary>
        protected override void onBools(string key, bool value)
        {
            base.onBools(key, value);
            switch(key)
            {
                case "allowHTML":
                    _allowHTML = value;
                    break;
            }
        }
        /// <summary>
        /// Marks the extension connected, starts the license client with the stored key, then
        /// builds the Pushover message from the current settings. Finally it restores the saved
        /// enabled state, which defaults to true when none has been saved yet.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;
                _license.Link(_licenseKey);
                _device.onConsole += onConsole;
                _device.onException += onException; 
                _device.Link(_userId, _messageTitle, _messageBody, _allowHTML);
                bool savedEnabled = getSetting<bool>("isEnabled", true);
                // When unlicensed, both methods return early, so _isEnabled keeps its previous
                // value and neither event fires.
                if(savedEnabled) ExtensionEnable(); else ExtensionDisable();
            }
            catch(Exception ex)
            {
                onException("Connect", ex);
            }
        }
        /// <summary>
        /// Skipped while initializing or in error. When enabled, the secondary icon is cleared and
        /// the status shows the message title; otherwise it shows "Disabled". Commit runs once,
        /// after all three properties are set.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError}");
                if(_hasError || _initializing) return;
                _properties["secIcon"].Value = _isEnabled? "" : "icRemoteButtonYellow";
                _properties["mainIcon"].Value = "icLeaveHome";
                _properties["mainStatus"].Value = _isEnabled? _messageTitle : "Disabled";
                Commit();
            }
            catch(Exception ex)
            {
                onException("onUpdate", ex);
            }
        }
    }
}
