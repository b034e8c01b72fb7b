using System;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>
    /// The platform as its paired devices see it: the licence, debug and disconnect changes they subscribe to.
    /// </summary>
    public interface IPlatform
    {
        event sendBool onPlatformLicense;
        event sendBool onPlatformDebug;
        event sendNothing onPlatformDisconnect;
    }

    /// <summary>
    /// A paired device as a sub-controller: the configuration the host applies to it.
    /// </summary>
    public interface IPlatformDevice
    {
        DataDrivenConfigurationController ConfigurationController { get; set; }
    }

    /// <summary>
    /// A paired device as the platform drives it: it is linked once paired, updated when its device changes, told of
    /// licence, debug and disconnect changes, and sends its console and exception lines up to the platform.
    /// </summary>
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;

        bool isTesting { get; set; }
        bool isLicensed { get; set; }
        Definitions.DeviceUxCategory UxCategory { get; set; }

        void Link();
        void Update();
        void onLicenseStateChanged(Boolean state);
        void onDebuggingStateChange(Boolean state);
        void onPlatformDisconnect();
    }
}
