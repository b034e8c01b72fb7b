/*
 * Supplies the type instance that SOLNOTECTypeDefinition.Create attaches to a custom type when it
 * registers it with AddTypeReference. Each conversion override only prints its own name to the
 * console. InstanceCollectionFromValueCollection, InstanceDictionaryFromValueDictionary and
 * InstanceFromValue return null, and ToValue returns a default DriverEntityValue, so this class
 * never converts values of the type to or from CLR objects.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;


namespace SOLNOTEC.SDK
{
    public class CPLLCSDKEntityTypeInstance : EntityTypeInstance
    {
        public CPLLCSDKEntityTypeInstance(DriverEntityTypeDefinition definition) : base(definition)
        {
            CrestronConsole.PrintLine($"CPLLCSDKEntityTypeInstance() Constructor");
        }

        public override object InstanceCollectionFromValueCollection(ICollection<DriverEntityValue> value, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine($"CPLLCSDKEntityTypeInstance::InstanceCollectionFromValueCollection");
            return null;
        }

        public override object InstanceDictionaryFromValueDictionary(IDictionary<string, DriverEntityValue> value, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine($"CPLLCSDKEntityTypeInstance::InstanceDictionaryFromValueDictionary");
            return null;
        }

        public override object InstanceFromValue(DriverEntityValue value, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine($"CPLLCSDKEntityTypeInstance::InstanceFromValue");
            return null;
        }

        /// <summary>
        /// Whatever object is passed in, the result is a default-constructed DriverEntityValue.
        /// </summary>
        public override DriverEntityValue ToValue(object o, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine($"CPLLCSDKEntityTypeInstance::ToValue");
            return new DriverEntityValue();
        }

        /// <summary>
        /// Returns null, so no CLR type is tied to the custom type definition.
        /// </summary>
        public override Type CorrespondingType { get { return null; } }
    }
}
