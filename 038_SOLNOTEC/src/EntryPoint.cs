/*
 * Entry point the driver framework calls for each controller. It loads this assembly's resources,
 * builds a Platform from them, and wraps it in a dispatching controller that routes entity
 * requests and configuration to that platform.
 */
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;
using Definitions;

public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    /// <summary>
    /// The Platform must exist before the wrapper is built, because the wrapper takes its
    /// ControllerId and the ConfigurationController its constructor sets up.
    /// </summary>
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        DriverImplementationResources resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));

        // Create a Platform handler - required
        Platform platform = new Platform(args, resources);

        // Always leave the following statements "as is"
        return new DispatchingDeviceController(new ConfigurableDriverEntity(platform.ControllerId, platform, platform.ConfigurationController), args);
    }
}
