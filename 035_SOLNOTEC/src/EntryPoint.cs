/*
 * Serves as the driver assembly's entry point and builds a new configured controller for each
 * creation request.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;

// ReSharper disable once CheckNamespace
public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public EntryPoint()
    {
    }

    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        var r = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));

        // The extension must exist first, because the entity is built from its ControllerId and
        // ConfigurationController.
        var extension = new Extension(args, r);

        return new DispatchingDeviceController(new ConfigurableDriverEntity(extension.ControllerId, extension, extension.ConfigurationController), args, null);
    }
}
