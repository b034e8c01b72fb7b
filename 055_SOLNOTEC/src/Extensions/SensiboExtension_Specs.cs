/*
 * Holds the device this extension drives and the choice lists for the mode, fan and swing
 * operations. Mode and fan names are lowercased before use; swing names are used as written.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Extensions
{
    public partial class SensiboExtension : SOLNOTECExtensionCloud
    {
        #region Specifics
        private SOLNOTEC.Devices.Sensibo _device { get; set; } = new Devices.Sensibo();

        private readonly List<string> _modes = new List<string>() { "Cool", "Heat", "Fan", "Dry", "Auto" };
        private readonly List<string> _fanModes = new List<string>() { "Low", "Medium", "High", "Auto", "Strong" };
        private readonly List<string> _swing = new List<string>() { "stopped", "rangeFull" };
        #endregion
    }
}
