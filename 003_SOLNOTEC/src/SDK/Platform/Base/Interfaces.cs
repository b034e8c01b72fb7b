using System;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>The platform (a driver with paired sub-devices), as its paired devices see it.</summary>
    public interface IPlatform
    {
        SOLNOTECBaseDevice Device { get; }
    }

    /// <summary>A paired sub-device: an entity with its own configuration.</summary>
    public interface IPlatformDevice
    {
        DataDrivenConfigurationController ConfigurationController { get; }
    }

    /// <summary>A paired sub-device as the platform drives it: linked once, updated on the device's changes, told of licence,
    /// debug and disconnect changes.</summary>
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;
        bool isTesting { get; set; }
        bool isLicensed { get; set; }
        global::Definitions.DeviceUxCategory UxCategory { get; set; }
        void Link();
        void Update();
        void onLicenseStateChanged(bool state);
        void onDebuggingStateChange(bool state);
        void onPlatformDisconnect();
    }
}
