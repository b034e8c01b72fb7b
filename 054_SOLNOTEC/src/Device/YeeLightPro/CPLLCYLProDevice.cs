/*
 * Adds no members; everything comes from its base device class.
 */
namespace SOLNOTEC.Device.YeeLightPro
{
    public class CPLLCYLProDevice : SOLNOTEC.BaseClass.SOLNOTECBaseDevice
    {

    }
}
