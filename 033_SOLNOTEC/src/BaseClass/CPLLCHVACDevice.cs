/*
 * Declares a device type that adds nothing to the shared base device.
 */
namespace SOLNOTEC.BaseClass
{
	public class CPLLCHVACDevice : SOLNOTECBaseDevice
	{
		public CPLLCHVACDevice()
		{
		
		}
	}
}
