/*
 * Defines an entity type instance whose conversion overrides each write a trace line to the
 * Crestron console and then return a fixed result, so no value is ever translated between driver
 * entity values and objects. The constructor only passes the definition to the base class and
 * logs.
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
            CrestronConsole.PrintLine("&&&&&&&  ETI: Constructor");
        }

        public override object InstanceCollectionFromValueCollection(ICollection<DriverEntityValue> value, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine("&&&&&&&  ETI: InstanceCollectionValueCollection");
            // Callers get null for any collection, whatever its contents or the type lookup given.
            return null;
        }

        public override object InstanceDictionaryFromValueDictionary(IDictionary<string, DriverEntityValue> value, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine("&&&&&&&  ETI: InstanceDictionaryValueDictionary");
            // The dictionary overload likewise returns null for every key set.
            return null;
        }

        public override object InstanceFromValue(DriverEntityValue value, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine("&&&&&&&  ETI: InstanceFromValue");
            return null;
        }

        public override DriverEntityValue ToValue(object o, EntityTypeLookup typeLookup)
        {
            CrestronConsole.PrintLine("&&&&&&&  ETI: ToValue");
            // A new default-constructed value is returned for any object passed in, null included.
            return new DriverEntityValue();
        }

        /// <summary>
        /// CorrespondingType reports null, so no CLR type is tied to this entity type.
        /// </summary>
        public override Type CorrespondingType { get { return null; } }
    }
}
