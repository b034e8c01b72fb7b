/*
 * Stores the sun's azimuth and elevation as doubles, with rising, daylight and new-cycle flags. It
 * has no logic of its own.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    ///     Sun Device Class
    /// </summary>
    public class SOLNOTECSunDevice : SOLNOTECBaseDevice
    {
        public double azimuth { get; set; }

        public double elevation { get; set; }

        public bool isRising { get; set; }

        public bool isDaylight { get; set; }

        public bool newCycle { get; set; }
    }
}
