/*
 * Describes a managed device to the Crestron entity model as the data type platform:ManagedDevice,
 * carrying its UX category, name, manufacturer, model and serial number, all set once by the
 * constructor and fixed afterwards by the private setters.
 */
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel;

namespace Definitions
{
   [EntityDataType(Id = "platform:ManagedDevice")]
   public class PlatformManagedDevice
   {
      /// <summary>
      /// Values are stored as given, with no check for null or empty strings.
      /// </summary>
      public PlatformManagedDevice(DeviceUxCategory uxCategory, string name, string manufacturer, string model, string serialNumber)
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
