
/*
 * Base for paired devices hosted by a CPLLCSDKPlatform. Its constructor subscribes to the owner's
 * license, debug and disconnect events, and the extension starts out licensed. Log and exception
 * output is not written here; it is raised as events that the platform subscribes to. License
 * changes call onLicenseExpired or onIsLicensed, a disconnect stops polling, and Update routes to
 * onUpdate.
 */
using System;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.SimplSharp;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Platform
{
    public partial class CPLLCSDKPlatformExtension : CPLLCSDKExtensionBase, SOLNOTEC.SDK.Platform.Interfaces.IPlatformDevice, SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension
    {
        #region Virtual Functions
        /// <summary>
        /// Update is what the platform calls to refresh a paired device, and it simply runs
        /// onUpdate.
        /// </summary>
        public virtual void Update() { onUpdate(); }
        public virtual void Link() { }
        public virtual void updateDevice(SOLNOTECBaseDevice device) { }

        public event sendString onExtensionConsole;
        public event sendException onExtensionException;

        public override void onConsole(String message)
        {
            // A null message is forwarded as an empty string. With no subscriber the message is
            // dropped.
            onExtensionConsole?.Invoke(message ?? "");
        }

        public override void onException(String area, Exception ex)
        {
            onExtensionException?.Invoke(area, ex);
        }

        public virtual void onDebuggingStateChange(Boolean state)
        {
        }

        #endregion

        internal CPLLCSDKPlatform _owner { get; set; }
        public Definitions.DeviceUxCategory UxCategory { get; set; }

        /// <summary>
        /// The base is built from the owner's Args and Resources, so the owner's constructor must
        /// have finished. Any log or exception raised in this constructor goes nowhere, because no
        /// handler has subscribed yet.
        /// </summary>
        protected CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, String id) : base(owner.Args, owner.Resources, id)
        {
            try
            {
                onConsole("CPLLCSDKExtension Constructor");
                _owner = owner;
                _owner.onPlatformLicense += handleLicenseStatus;
                _owner.onPlatformDebug += handleDebugStatus;
                _owner.onPlatformDisconnect += handleDisconnect;


                // Starts licensed. establishPairedDevice overwrites this with the platform's
                // current licence state before Link.
                isLicensed = true;
            }
            catch (Exception ex)
            {
                onException("Constructor", ex);
            }
        }


        private void handleLicenseStatus(bool state)
        {
        }

        private void handleDebugStatus(bool state)
        {
        }

        private void handleDisconnect()
        {
            onConsole("&&&&&&&&&&&&&&&&&& HANDLE DISCONNECT IN PLATFORM EX");

        }

        /// <summary>
        /// After storing the state, false calls onLicenseExpired and true calls onIsLicensed.
        /// </summary>
        public void onLicenseStateChanged(Boolean state)
        {
            onConsole(string.Format("CPLLCSDKExtension onLicenseStateChanged {0}", state));
            isLicensed = state;
            if (!isLicensed)
            {
                onLicenseExpired();
            }
            else
            {
                onIsLicensed();
            }
        }
        public virtual void onPlatformDisconnect()
        {
            stopPolling();
        }
    }
}
