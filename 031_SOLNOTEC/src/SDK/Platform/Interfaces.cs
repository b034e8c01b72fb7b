using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>
    /// A platform driver (CPLLCSDKPlatform): it passes licence, debug and disconnect changes on to its paired devices.
    /// </summary>
    public interface IPlatform
    {
        event sendBool onPlatformLicense;
        event sendBool onPlatformDebug;
        event sendNothing onPlatformDisconnect;
    }

    /// <summary>
    /// A paired device as the host sees it: an entity with its own configuration.
    /// </summary>
    public interface IPlatformDevice
    {
        DataDrivenConfigurationController ConfigurationController { get; }
    }

    /// <summary>
    /// A paired device as its platform drives it (CPLLCSDKPlatformExtension).
    /// </summary>
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;
        bool isTesting { get; set; }
        bool isLicensed { get; set; }
        void Link();
        void Update();
        void updateDevice(SOLNOTECBaseDevice device);
        void onLicenseStateChanged(Boolean state);
        void onDebuggingStateChange(Boolean state);
        void onPlatformDisconnect();
    }
}
