using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;

/// <summary>
/// Entry point called by Crestron Home: it builds the Home Assistant platform and wraps it in a dispatching controller
/// that exposes its configuration.
/// </summary>
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        DriverImplementationResources resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));

        Platform platform = new Platform(args, resources);

        return new DispatchingDeviceController(new ConfigurableDriverEntity(platform.ControllerId, platform, platform.ConfigurationController), args);
    }
}
