using Crestron.SimplSharp;                                  // For Basic SIMPL# Classes
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;
using Definitions;


/// <summary>
/// The platform calls this to create one driver instance for each device.
/// </summary>
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    /// <summary>
    /// Returns a driver controller instance.
    /// </summary>
    /// <param name="args">
    /// The CreationArgs for the driver controller</param>
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        var resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));

        var entity = new SOLNOTEC.SDK.Extension.Extension(args, resources);
        // The entity is wrapped with its configuration controller, so configuration reaches
        // ApplyConfigurationItems.
        return new DispatchingDeviceController(new ConfigurableDriverEntity(entity.ControllerId, entity, entity.ConfigurationController), args);
    }
}
