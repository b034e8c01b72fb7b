/*
 * Builds the driver controller by creating the extension with its resources and wrapping it in a
 * configurable entity inside a dispatching controller.
 */
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        var resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));

        var entity = new Extension(args, resources);

        // The entity's own ControllerId and ConfigurationController are passed into the wrapper.
        return new DispatchingDeviceController(
            new ConfigurableDriverEntity(entity.ControllerId, entity, entity.ConfigurationController), args);
    }
}
