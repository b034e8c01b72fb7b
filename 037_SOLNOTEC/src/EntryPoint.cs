using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;

/// <summary>
/// Called by Crestron Home: builds the Pharos platform and hands it, with its configuration, to the
/// host.
/// </summary>
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        DriverImplementationResources resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));

        PharosPlatform platform = new PharosPlatform(args, resources);

        return new DispatchingDeviceController(new ConfigurableDriverEntity(platform.ControllerId, platform, platform.ConfigurationController), args);
    }
}
