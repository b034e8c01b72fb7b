/*
 * Base for extensions that a CPLLCSDKPlatform pairs as sub-controllers; it reuses the platform's
 * creation args and resources and reports console messages and exceptions through events the
 * platform subscribes to. The platform drives it through Link once paired, through Update when
 * licensed, and through onLicenseStateChanged, which branches into expired or licensed handlers.
 * The remaining virtual hooks are empty for subclasses to override.
 */
using System;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Definitions;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Summary description for SOLNOTECPlatformExtension.
    /// </summary>
    public partial class CPLLCSDKPlatformExtension : CPLLCSDKExtensionBase, IPlatformDevice, IPlatformExtension
    {
        #region Initialization
        /// <summary>
        /// An exception here goes to onException, but establishPairedDevice attaches its handler
        /// only to an already built extension, so none is attached yet.
        /// </summary>
        protected CPLLCSDKPlatformExtension(
                        CPLLCSDKPlatform    owner,
                        string              id) : base(owner.args, owner.resources, id)
        {
            try
            {
                onConsole($"SOLNOTECPlatformExtension");

                this.owner                       = owner;
                this.owner.onPlatformLicense   += onLicensed;
                this.owner.onPlatformDebug     += onDebug;
                this.owner.onPlatformDisconnect += onDisconnect;

                // Starts as licensed; establishPairedDevice later overwrites this with the
                // platform's actual state.
                this.isLicensed                  = true;
                establishLicenseProperty();

            }
            catch (Exception e)
            {
                onException("SOLNOTECPlatformExtension", e);
            }
        }
        #endregion


        #region Properties      
        public event sendString onExtensionConsole;
        public event sendException onExtensionException;

        protected CPLLCSDKPlatform owner;
        #endregion


        #region sendConsole and sendException
        /// <summary>
        /// event is fired when messages are attempting to be sent from multimediadevice
        /// </summary>
        /// <param name="message">console message</param>
        public override void onConsole(string message)
        {
            // A null message is sent as an empty string; the platform subscribes only in testing
            // mode.
            onExtensionConsole?.Invoke(message ?? string.Empty);
        }
        /// <summary>
        /// Event is fired when exceptions are encounter
        /// </summary>
        /// <param name="area">exception area</param>
        /// <param name="ex">exception thrown</param>
        public override void onException(string area, Exception ex)
        {
            onExtensionException?.Invoke(area, ex);
        }
        #endregion

        /// <summary>
        /// Notifies subscriber that onUpdate was fired by platform
        /// </summary>
        public virtual void Update()
        {
            // The platform's onUpdate calls this only when licensed and paired.
            onUpdate();
        }

        /// <summary>
        /// Handle linking devices
        /// </summary>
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

        }

        /// <summary>
        /// Subscribed to the platform events in the constructor but empty; license changes take
        /// effect through onLicenseStateChanged.
        /// </summary>
        void onLicensed(bool b)
        {

        }

        void onDebug(bool b)
        {

        }

        void onDisconnect()
        {

        }


        /// <summary>
        /// Stores the state before branching so the expired and licensed handlers see the new
        /// value.
        /// </summary>
        public void onLicenseStateChanged(bool state)
        {
            onConsole($"LICENSE EVENT: {state}");
            isLicensed = state;
            if (!isLicensed)
            {
                onLicenseExpired();
                return;
            }

            onIsLicensed();
        }
    }
}
