/*
 * Holds a read-only description of a managed device, published to the Crestron entity model under
 * the data type id "platform:ManagedDevice". The constructor sets all five values once. The
 * private setters keep them fixed for callers outside the class, and each one is marked as an
 * entity property so the model can read it.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
	[EntityDataType(Id = "platform:ManagedDevice")]
	public class PlatformManagedDevice
	{
	    public PlatformManagedDevice(DeviceUxCategory uxCategory, string name, string manufacturer,
	        string model, string serialNumber)
	    {
	        UxCategory = uxCategory;
	        Name = name;
	        Manufacturer = manufacturer;
	        Model = model;
	        SerialNumber = serialNumber;
	    }

        [EntityProperty]
        public DeviceUxCategory UxCategory { get; private set; }

	    [EntityProperty]
	    public string Name { get; private set; }

	    [EntityProperty]
	    public string Manufacturer { get; private set; }

	    [EntityProperty]
	    public string Model { get; private set; }

	    [EntityProperty]
	    public string SerialNumber { get; private set; }
	}

}
