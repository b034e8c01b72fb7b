/*
 * Serves as the base class for extensions owned by a CPLLCSDKPlatform. The constructor takes the
 * owner's driver arguments and subscribes to its licence, debug and disconnect events. Console and
 * exception output leave only through onExtensionConsole and onExtensionException, which the
 * platform attaches in establishPairedDevice. onLicenseStateChanged stores the new state and calls
 * the matching base-class hook. Subclasses override Link, updateDevice and onUpdate.
 */
using System;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPlatformExtension : CPLLCSDKExtensionBase, IPlatformDevice, IPlatformExtension, IDisposable
    {
        private CPLLCSDKPlatform _ownerPlatform;
        private DeviceUxCategory _uxCategory;

        protected CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, string id) : base(owner.DriverArgs, owner.DriverResources, id)
        {
            try
            {
                onConsole(p.ci(-1731072095));
                OwnerPlatform = owner;
                OwnerPlatform.onPlatformLicense += onOwnerLicense;
                OwnerPlatform.onPlatformDebug += onOwnerDebug;
                OwnerPlatform.onPlatformDisconnect += onOwnerDisconnect;
                // An extension starts out licensed until the platform copies its real licence
                // state in establishPairedDevice.
                isLicensed = true;
            }
            catch (Exception ex)
            {
                onException(p.ci(-1731069210), ex);
            }
        }

        public event sendString onExtensionConsole;

        public event sendException onExtensionException;

        public override void onConsole(string message)
        {
            // A null message is sent on as an empty string, and nothing is sent when no handler is
            // attached.
            onExtensionConsole?.Invoke(message ?? string.Empty);
        }

        public override void onException(string area, Exception ex)
        {
            onExtensionException?.Invoke(area, ex);
        }

        internal CPLLCSDKPlatform OwnerPlatform { get => _ownerPlatform; set => _ownerPlatform = value; }

        public DeviceUxCategory UxCategory { get => _uxCategory; set => _uxCategory = value; }

        /// <summary>
        /// Routes the platform's per-device update to the onUpdate override of the subclass.
        /// </summary>
        public virtual void Update()
        {
            onUpdate();
        }

        public virtual void Link()
        {
        }

        public virtual void updateDevice(SOLNOTECBaseDevice device)
        {
        }

        public virtual void onDebuggingStateChange(bool state)
        {
        }

        public virtual void onPlatformDisconnect()
        {
            // A platform disconnect stops this extension's polling.
            stopPolling();
        }

        private void onOwnerLicense(bool state)
        {
        }

        private void onOwnerDebug(bool state)
        {
        }

        private void onOwnerDisconnect()
        {
            onConsole(p.ci(-1731072099));
        }

        public void onLicenseStateChanged(bool state)
        {
            onConsole(string.Format(p.ci(-1731073977), state));
            // The flag is stored before the hook runs, so onLicenseExpired or onIsLicensed sees
            // the new value.
            isLicensed = state;
            if (!isLicensed)
                onLicenseExpired();
            else
                onIsLicensed();
        }
    }
}
