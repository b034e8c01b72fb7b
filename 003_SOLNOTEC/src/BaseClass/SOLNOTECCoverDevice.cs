/*
 * Adds a SOLNOTECCoverCat category to the tri-state base. The property only stores and returns its
 * field, which starts at that type's default value.
 */
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.Vaulting;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Enums;
using Crestron.DeviceDrivers.SDK.Attributes;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECCoverDevice : SOLNOTECTriStateDevice
    {
		private SOLNOTECCoverCat _category;

		public SOLNOTECCoverCat Category
		{
			get
			{
				return _category;
			}
			set
			{
				_category = value;
			}
		}
    }
}
