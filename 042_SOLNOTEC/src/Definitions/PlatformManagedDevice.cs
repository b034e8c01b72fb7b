/*
 * Describes a managed device for the entity model under the data type id platform:ManagedDevice:
 * its UX category, name, manufacturer, model and serial number. All five values come in once
 * through the constructor and are published as entity properties, and their private setters leave
 * them unchangeable from outside the class.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;

namespace Definitions
{
    [EntityDataTypeAttribute(Id = "platform:ManagedDevice")]
    public class PlatformManagedDevice
    {
        [EntityProperty]
        public DeviceUxCategory UxCategory { get; private set; }

        [EntityProperty]
        public String Name { get; private set; }

        [EntityProperty]
        public String Manufacturer { get; private set; }

        [EntityProperty]
        public String Model { get; private set; }

        [EntityProperty]
        public String SerialNumber { get; private set; }

        public PlatformManagedDevice(
            DeviceUxCategory uxCategory,
            String name,
            String manufacturer,
            String model,
            String serialNumber)
        {
            UxCategory = uxCategory;
            Name = name;
            Manufacturer = manufacturer;
            Model = model;
            SerialNumber = serialNumber;
        }
    }
}
