/*
 * Represents the controllable part of a Kasa switch or dimmer. Power and brightness requests, and
 * polling, are forwarded to the driver held in Keeper, using the parent device.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Represents Dimmer Devices
    /// 
    /// </summary>
    public class SOLNOTECKasaSwitch : SOLNOTECLightDevice
    {
        private SOLNOTECKasaDevice mParent;

        public SOLNOTECKasaSwitch() : base() 
        {
            this.Hadj = 360;
            this.Sadj = 100;
            this.Iadj = 100;
            this.TTadj = 1000;
        }

        public SOLNOTECKasaDevice Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }

        /// <summary>
        /// Polling refreshes the whole parent device through the keeper's updateDevice.
        /// </summary>
        public override void pollingUpdate()
        {
            ((SOLNOTECKasa)this.Keeper).updateDevice(this.Parent);
        }

        public override string ToString()
        {
            return string.Format("{0}, ON/OFF: {1}, ID: {2}",
                this.Parent.Name, this.isOn, this.Parent.ID);
        }

        #region PowerInterface

        /// <summary>
        /// setOn and setOff pass a bool to the keeper's setSwitch. Hue, saturation and temperature
        /// setters are not overridden in this class.
        /// </summary>
        public override void setOn()
        {
            ((SOLNOTECKasa)this.Keeper).setSwitch(this, true);
        }
        public override void setOff()
        {
            ((SOLNOTECKasa)this.Keeper).setSwitch(this, false);
        }

        #endregion

        #region LightInterface

        /// <summary>
        /// Brightness changes go through setDimmer.
        /// </summary>
        public override void setI()
        {
            ((SOLNOTECKasa)this.Keeper).setDimmer(this);
        }

        #endregion

    }
}
