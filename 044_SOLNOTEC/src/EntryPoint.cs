/*
 * The platform calls CreateDriverControllerInstance, which builds resources from the creation args
 * and wraps an Extension in a ConfigurableDriverEntity using that extension's controller id and
 * configuration controller. It returns the entity inside a DispatchingDeviceController.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.ReflectedAttributes;

using Newtonsoft.Json.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using Crestron.SimplSharp;

public sealed class EntryPoint
    : DriverAssemblyEntryPoint
{
    public EntryPoint() { }

    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        DriverImplementationResources resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));
        Extension extension = new Extension(args, resources);
        var controller = new ConfigurableDriverEntity(extension.ControllerId, extension, extension.ConfigurationController);
        return new DispatchingDeviceController(controller, args, null);
    }
}
