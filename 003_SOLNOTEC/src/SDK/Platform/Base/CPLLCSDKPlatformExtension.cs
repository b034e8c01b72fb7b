using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Base for paired sub-devices (from 038's copy): an extension entity of its own, sending console and exception
    /// output up to the platform and following its licence and disconnect changes.
    /// </summary>
    public class CPLLCSDKPlatformExtension : CPLLCSDKExtensionBase, Interfaces.IPlatformDevice, Interfaces.IPlatformExtension
    {
        public virtual void Update() { onUpdate(); }
        public virtual void Link() { }
        public virtual void updateDevice(SOLNOTECBaseDevice device) { }

        public event sendString onExtensionConsole;
        public event sendException onExtensionException;

        public override void onConsole(String message)
        {
            onExtensionConsole?.Invoke(message ?? "");
        }

        public override void onException(String area, Exception ex)
        {
            onExtensionException?.Invoke(area, ex);
        }

        public virtual void onDebuggingStateChange(Boolean state) { }

        internal CPLLCSDKPlatform _owner { get; set; }
        /// <summary>The platform this device is paired on (the name 003's paired light sets it by).</summary>
        protected CPLLCSDKPlatform currentPlatform { get => _owner; set => _owner = value; }
        public global::Definitions.DeviceUxCategory UxCategory { get; set; }

        /// <summary>The entity takes the platform's creation arguments and resources, under the device's id.</summary>
        protected CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, String id) : base(owner.CreationArgs, owner.Resources, id)
        {
            _owner = owner;
            // Starts licensed; establishPairedDevice and the licence events set the real state.
            isLicensed = true;
        }

        /// <summary>Every state change calls exactly one of onLicenseExpired or onIsLicensed.</summary>
        public void onLicenseStateChanged(Boolean state)
        {
            onConsole(string.Format("CPLLCSDKExtension onLicenseStateChanged {0}", state));
            isLicensed = state;
            if (!isLicensed) onLicenseExpired();
            else onIsLicensed();
        }

        /// <summary>A platform disconnect only stops polling.</summary>
        public virtual void onPlatformDisconnect()
        {
            stopPolling();
        }
    }
}
