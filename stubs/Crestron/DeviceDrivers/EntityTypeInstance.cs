// Stand-in for Crestron's DeviceDrivers SDK: the base of a custom entity type's instance conversion (the older SDK
// generation of 036/043 derives CPLLCSDKEntityTypeInstance from it).
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>Converts between a custom entity type's values and the objects that stand for them.</summary>
    public abstract class EntityTypeInstance
    {
        protected EntityTypeInstance(DriverEntityTypeDefinition definition) { Definition = definition; }

        public DriverEntityTypeDefinition Definition { get; }

        public abstract Type CorrespondingType { get; }
        public abstract object InstanceFromValue(DriverEntityValue value, EntityTypeLookup typeLookup);
        public abstract object InstanceCollectionFromValueCollection(ICollection<DriverEntityValue> value, EntityTypeLookup typeLookup);
        public abstract object InstanceDictionaryFromValueDictionary(IDictionary<string, DriverEntityValue> value, EntityTypeLookup typeLookup);
        public abstract DriverEntityValue ToValue(object o, EntityTypeLookup typeLookup);
    }
}
