/*
 * Adds three flags to the base device for list buttons: active and inactive states and press use.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// List Buttons Device
    /// </summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public bool hasActive { get; set; }

        public bool hasInactive { get; set; }

        public bool usePress { get; set; }
    }
}
