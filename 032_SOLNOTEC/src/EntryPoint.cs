using SOLNOTEC.SDK.Platform;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

/// <summary>
/// The platform calls this to create the Kasa platform, which pairs a tile for each Kasa device it finds.
/// </summary>
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        var resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));
        var platform = new CPLLCSDKPlatform(args, resources);
        return new DispatchingDeviceController(new ConfigurableDriverEntity(platform.ControllerId, platform, platform.ConfigurationController), args);
    }
}
