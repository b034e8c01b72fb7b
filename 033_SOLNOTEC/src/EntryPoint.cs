using SOLNOTEC.SDK.Kasa.Local;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

/// <summary>
/// The host calls this to create the Kasa platform, which makes an entity for each Kasa outlet and light it finds.
/// </summary>
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        var resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));
        var platform = new KasaPlatform(args, resources);
        return new DispatchingDeviceController(new ConfigurableDriverEntity(platform.ControllerId, platform, platform.ConfigurationController), args);
    }
}
