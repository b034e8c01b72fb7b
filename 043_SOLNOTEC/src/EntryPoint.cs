using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

/// <summary>
/// The platform calls this to create the PND tile, one driver instance for each device.
/// </summary>
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        var resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));
        var entity = new Extension(args, resources);
        return new DispatchingDeviceController(new ConfigurableDriverEntity(entity.ControllerId, entity, entity.ConfigurationController), args);
    }
}
