using System;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>
    /// The platform root as its paired extensions see it: it tells them of licence, debugging and
    /// disconnect changes.
    /// </summary>
    public interface IPlatform
    {
        event sendBool onPlatformLicense;
        event sendBool onPlatformDebug;
        event sendNothing onPlatformDisconnect;
    }

    /// <summary>
    /// A paired extension as the platform drives it (establishPairedDevice, onUpdate and the
    /// licence handler).
    /// </summary>
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;

        bool isTesting { get; set; }
        bool isLicensed { get; set; }

        void onLicenseStateChanged(bool state);
        void onDebuggingStateChange(bool state);
        void onPlatformDisconnect();

        void Link();
        void Update();
    }

    /// <summary>
    /// A paired extension's configuration, registered with its sub-controller.
    /// </summary>
    public interface IPlatformDevice
    {
        DataDrivenConfigurationController ConfigurationController { get; }
    }
}

namespace SOLNOTEC.SDK.Platform.Attribute
{
    /// <summary>
    /// Marks the namespace Platform.cs and the motor extension import; nothing is taken from it.
    /// </summary>
    internal class NamespaceMarker { }
}
