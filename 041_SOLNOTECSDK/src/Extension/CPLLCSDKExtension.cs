/*
 * Sets up the driver's root entity with licence tracking, test-only logging and recording of
 * configuration errors. The constructor points the entity at itself and at the startup device,
 * then registers a licence handler that turns licence changes into onIsLicensed, onLicenseExpired
 * and licenseStateChanged calls. ApplyConfigurationItems runs the base step. When eDict holds no
 * entries, it passes a changed licenseKey attribute to the licence, or calls ignoreLicense when
 * the attribute is absent. Derived code records field errors through the invalid helpers, keyed so
 * each field holds at most one message.
 */
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        /// <summary>
        /// Created in the constructor from the driver's assembly; establishLicense and
        /// ApplyConfigurationItems later feed it the key.
        /// </summary>
        protected internal SOLNOTEC.License.LicenseKey _license { get; set; }
        internal SOLNOTEC.Support.SOLNOTECLogger _logger { get; set; } = new Support.SOLNOTECLogger();
        protected CPLLCSDKExtension(Crestron.DeviceDrivers.EntityModel.DriverControllerCreationArgs args, Crestron.DeviceDrivers.SDK.DriverImplementationResources resources, SOLNOTEC.BaseClass.SOLNOTECBaseDevice startUp) : base(args, resources, "$root")
        {
            try
            {
                // The driver's own assembly names its licence and testing flag: this base is built once, in 041.
                _license = new License.LicenseKey(GetType().Assembly, 60);
                Entity = this;
                Base = this;
                // Device must be set before the hasUi check below and before the logger lambda,
                // which reads Device.debugPrefix on each message.
                Device = startUp;
                // Set before any onConsole call, since onConsole drops every message while
                // isTesting is false.
                isTesting = CPLLCIO.isTesting(GetType().Assembly);
                if (!Device.hasUi)
                    removePropertiesUI();

                if (isTesting)
                {
                    _logger.Start();
                    _logger.displayMessage += (m) => Crestron.SimplSharp.CrestronConsole.PrintLine($"{Device.debugPrefix} {m}");
                }

                onConsole($"CPLLCSDKExtension Constructor isTesting:{isTesting}");

                establishLicense(startUp);
            }
            catch (System.Exception e) { onException("CPLLCSDKExtension Constructor", e); }
        }
        /// <summary>
        /// Seeds isLicensed from the startup device's key, then keeps it in step with the licence.
        /// The handler ignores notifications that leave the state unchanged; otherwise it calls
        /// onIsLicensed or onLicenseExpired before licenseStateChanged.
        /// </summary>
        protected void establishLicense(SOLNOTEC.BaseClass.SOLNOTECBaseDevice startUp)
        {
            onConsole($"CPLLCSDKExtension establishLicense {_license.isLicensed}");
            _license.setID(startUp.licenseKey);
            isLicensed = _license.isLicensed;
            _license.onLicensed += () =>
            {
                onConsole($"CPLLCSDKExtension establishLicense {_license.isLicensed}:{isLicensed}");
                if (isLicensed == _license.isLicensed)
                    return;

                isLicensed = _license.isLicensed;
                if (isLicensed)
                    onIsLicensed();
                else
                    onLicenseExpired();

                licenseStateChanged(isLicensed);
            };
        }

        protected override Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors ApplyConfigurationItems(Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole($"CPLCLSDKExtension ApplyConfigurationItems [{action}]:[{stepId}] *** 1 ***");
            if (stepId == "LMRQ")
                return null; // For the DataDrivenConfigurationController, skip over the ListMembersStep

            // The base result is not used; the return value comes from
            // handleApplyConfigurationItemsReturn below.
            base.ApplyConfigurationItems(action, stepId, values);

            // Any entry in eDict at this point, such as one added by the invalid helpers, skips
            // the licence step for this apply.
            if (eDict.Count == 0)
            {
                onConsole("CPLCLSDKExtension ApplyConfigurationItems Configuration *** 1 ***");
                if (Attributes.ContainsKey(nameof(SOLNOTEC.BaseClass.SOLNOTECBaseDevice.licenseKey)))
                {
                    if (Attributes[nameof(SOLNOTEC.BaseClass.SOLNOTECBaseDevice.licenseKey)].Changed)
                    {
                        // Only a changed key is re-read from nd and handed to the licence; an
                        // unchanged key leaves the licence as it is.
                        _licenseKey = nd.getString(nameof(SOLNOTEC.BaseClass.SOLNOTECBaseDevice.licenseKey));
                        _license.Changed(_licenseKey);
                    }
                }
                else
                    _license.ignoreLicense();
            }
            onConsole("CPLCLSDKExtension ApplyConfigurationItems Done *** 1 ***");
            return handleApplyConfigurationItemsReturn();
        }
        const string cehIpAddress = "ipaddress";
        /// <summary>
        /// Each invalid helper adds one message under its own key and returns early if that key
        /// already holds one, so repeated calls leave a single entry.
        /// </summary>
        protected void invalidIPAddress()
        {
            onConsole("CPLLCSDKPlatform invalidIPAddress");
            if (eDict.ContainsKey(cehIpAddress))
                return;

            eDict.Add(cehIpAddress, "Invalid IP Address");
        }
        const string cehUsername = "username";
        const string cehPassword = "password";
        /// <summary>
        /// Records the message under the username key only.
        /// </summary>
        protected void invalidUsernamePassword()
        {
            onConsole("CPLLCSDKPlatform invalidUsernamePassword");
            if (eDict.ContainsKey(cehUsername))
                return;

            eDict.Add(cehUsername, "Invalid Username or Password");
        }
        const string cehToken = "token";
        protected void invalidToken()
        {
            onConsole("CPLLCSDKPlatform invalidToken");
            if (eDict.ContainsKey(cehToken))
                return;

            eDict.Add(cehToken, "Invalid Token");
        }
        const string cehURL = "url";
        protected void invalidURL()
        {
            onConsole("CPLLCSDKPlatform invalidURL");
            if (eDict.ContainsKey(cehURL))
                return;

            eDict.Add(cehURL, "Invalid URL");
        }

        /// <summary>
        /// Forwards to the logger only in testing mode; otherwise the message is dropped.
        /// </summary>
        public override void onConsole(string message)
        {
            if (!isTesting)
                return;

            _logger.Log(message);
        }
    }
}
