using Crestron.DeviceDrivers.EntityModel.Data;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECAction
    {
        /// <summary>
        /// The form 029 calls, with the parameter's type reference last (none: as the short form).
        /// </summary>
        public void AddParameter<T>(string name, string rangeProperty, string relativeRange, string availableValues, bool optFeat, bool optParam, string units, string typeRef)
        {
            AddParameter<T>(name, rangeProperty, relativeRange, availableValues, optFeat, optParam, units);
            // A null typeRef leaves the short form's entry as it is.
            if (typeRef == null)
                return;
            // This relies on the short form appending to the end. The entry is rebuilt: value
            // type, element type and range come from it, and the rest comes from the arguments.
            var last = _parameters[_parameters.Count - 1].Value.Type;
            var type = new DriverEntityTypeDefinition(last.ValueType, last.ElementType, typeRef, last.Range, units, null, null);
            _parameters[_parameters.Count - 1] = new KeyValuePair<string, DriverEntityParameterDefinition>(name,
                new DriverEntityParameterDefinition(new DriverEntityLocalizedString(), null, type, rangeProperty, relativeRange, null, availableValues, optFeat, optParam, null));
        }
    }
}
