/*
 * Describes a device under platform management by its UX category, name, manufacturer, model and
 * serial number. The constructor assigns all five as given, and private setters keep them fixed
 * afterwards.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "platform:ManagedDevice" )]
    public class PlatformManagedDevice
    {

		#region ---------- Construct

        /// <summary>
        /// No argument is checked, so empty or null strings go straight through to the entity
        /// properties.
        /// </summary>
        public PlatformManagedDevice( 
            DeviceUxCategory uxCategory,
            string name,
            string manufacturer,
            string model,
            string serialNumber)        
        {
			UxCategory = uxCategory;
			Name = name;
			Manufacturer = manufacturer;
			Model = model;
			SerialNumber = serialNumber;
        }

        #endregion

		#region ---------- Properties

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

        #endregion
    }

}
