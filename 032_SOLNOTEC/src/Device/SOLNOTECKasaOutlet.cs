/*
 * Represents one socket of a Kasa plug. Reads and writes are passed to the driver stored as
 * Keeper, together with the parent device that owns the connection.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Represents Outlet Devices (both single and dual outlet)
    /// </summary>
    public class SOLNOTECKasaOutlet : SOLNOTECOutletDevice
    {
        private SOLNOTECKasaDevice mParent;

        public SOLNOTECKasaOutlet() : base() {}

        public SOLNOTECKasaDevice Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }

        public override string ToString()
        {
            return string.Format("{0}, ON/OFF: {1}, ID: {2}",
                this.Name, this.isOn, this.ID);
        }

        /// <summary>
        /// Polling refreshes the whole parent device, which also updates any sibling sockets.
        /// </summary>
        public override void pollingUpdate()
        {
            ((SOLNOTECKasa)this.Keeper).updateDevice(this.Parent);
        }

        #region RelayInterface
        /// <summary>
        /// Open maps to off (false) and close maps to on (true).
        /// </summary>
        public override void setOpen()
        {
            ((SOLNOTECKasa)this.Keeper).setOutletState(this, false);
        }
        public override void setClose()
        {
            ((SOLNOTECKasa)this.Keeper).setOutletState(this, true);
        }
        #endregion
    }
}
