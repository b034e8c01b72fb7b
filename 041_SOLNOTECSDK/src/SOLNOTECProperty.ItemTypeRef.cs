using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECProperty<T>
    {
        /// <summary>
        /// The form 029 calls, with the list items' type reference last; it stands where the type reference goes when
        /// none is given.
        /// </summary>
        public SOLNOTECProperty(ReflectedAttributeDriverEntity entity, String name, String range, String avail, String units, String typeref, bool prog, bool ui, bool refresh, String itemTypeRef)
            : this(entity, name, range, avail, units, typeref ?? itemTypeRef, prog, ui, refresh)
        {
        }
    }
}
