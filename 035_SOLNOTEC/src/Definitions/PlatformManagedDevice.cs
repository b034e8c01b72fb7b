/*
 * Carries a managed device's UX category, name, manufacturer, model and serial number as entity
 * properties, with every value set once in the constructor.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using System;

// ReSharper disable once CheckNamespace
namespace Definitions
{
    [EntityDataType(Id = "platform:ManagedDevice")]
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

        /// <summary>
        /// Stores each argument as given, without checks, so null strings pass straight through;
        /// the private setters leave code outside the class no way to change them later.
        /// </summary>
        public PlatformManagedDevice(DeviceUxCategory uxCategory, string name, string manufacturer, string model, string serialNumber)
        {
            UxCategory = uxCategory;
            Name = name;
            Manufacturer = manufacturer;
            Model = model;
            SerialNumber = serialNumber;
        }
    }
}
