/*
 * Serves as the driver's entry point. CreateDriverControllerInstance builds resources from the
 * creation args and constructs the Extension. It then wraps the Extension, with its controller id
 * and configuration controller, in a ConfigurableDriverEntity inside a
 * DispatchingDeviceController.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;

public sealed class EntryPoint : DriverAssemblyEntryPoint {
	public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args) {
		var resources = DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));
		var controller = new Extension(args, resources);
		return new DispatchingDeviceController(new ConfigurableDriverEntity(controller.ControllerId, controller, controller.ConfigurationController), args, null);
	}
}
