using System.Linq;

namespace SOLNOTEC.Device.UbyBelratia
{
    /// <summary>
    /// One outlet's state as reported by the device. The position field identifies the outlet, so
    /// list order does not.
    /// </summary>
    public class psOutlet
    {
        // Private fields ---------------------------------------------------------------------
        private int _position;
        private bool _active;

        // Public properties ---------------------------------------------------------------------
        public int position // Changed based on an actual callback from the device
        {
            get { return this._position; }
            set { this._position = value; }
        }
        /// <summary>
        /// Active is similar to enabled in that if you set it to false, the outlet will close and stop accepting commands to turn on until it is set to true again. From offical documentation: When set to false, the valve for the outlet will close, disallowing any flow, and further requests to open it will be ignored, until it is set back to true.
        /// </summary>
        public bool active // Changed based on an actual callback from the device
        {
            // If this is false, commands to open the outlet are ignored until it is set true
            // again, so check it before assuming a flow request worked.
            get { return this._active; }
            set { this._active = value; }
        }
    }
}
