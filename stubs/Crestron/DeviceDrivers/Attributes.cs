// Stand-in for Crestron's DeviceDrivers SDK: the attributes the parts put on their entity data types and entity members.
using System;

namespace Crestron.DeviceDrivers.SDK.EntityModel.Attributes
{
    /// <summary>Names an enum as an entity data type (its id, e.g. "entry:State").</summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct)]
    public class EntityDataTypeAttribute : Attribute
    {
        public string Id { get; set; }
    }

    /// <summary>Marks a property of an entity (or of an entity data type) as an entity property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityPropertyAttribute : Attribute
    {
        public string Id { get; set; }
    }
}
