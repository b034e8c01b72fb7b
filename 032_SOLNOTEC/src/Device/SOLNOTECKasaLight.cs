using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Light device - shared between Smart Bulbs and Smart Lightstrips
    /// 
    /// Strips use the Hue color
    /// 
    /// Bulbs use the Temp
    /// 
    /// </summary>
    public class SOLNOTECKasaLight : SOLNOTECLightDevice
    {
        private SOLNOTECKasaDevice mParent;
        private string mChildId;

        /// <summary>
        /// How many commands the keeper has sent to the light; the reply of any but the last is stale.
        /// </summary>
        internal int Sent;

        /// <summary>
        /// Scales and ranges for bulbs: intensity and saturation go up to 100, hue up to 360, and
        /// colour temperature runs from 0 to 6000 with a step of 1000.
        /// </summary>
        public SOLNOTECKasaLight() : base()
        {
            // set limits and adj for this model types
            this.Iadj = 100;
            this.Hadj = 360;
            this.Sadj = 100;
            this.TTadj = 1000;
            this.Warm = 0;
            this.Cool = 6000;
        }

        public SOLNOTECKasaDevice Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }
        public string ChildId
        {
            get { return mChildId; }
            set { mChildId = value; }
        }

        /// <summary>
        /// Polling refreshes the whole parent device, so every child of that device is updated, not
        /// just this one.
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

        public override void setOn()
        {
            ((SOLNOTECKasa)this.Keeper).setLight(this, true);
        }
        public override void setOff()
        {
            ((SOLNOTECKasa)this.Keeper).setLight(this, false);
        }

        #endregion

        #region LightInterface

        /// <summary>
        /// Brightness is sent through setLight with no on or off argument. Hue and saturation
        /// changes go through setColor, colour temperature through setColorTemperature.
        /// </summary>
        public override void setI()
        {
            ((SOLNOTECKasa)this.Keeper).setLight(this);
        }
        public override void setH()
        {
            ((SOLNOTECKasa)this.Keeper).setColor(this);
        }
        public override void setS()
        {
            ((SOLNOTECKasa)this.Keeper).setColor(this);
        }
        public override void setHSV()
        {
            ((SOLNOTECKasa)this.Keeper).setColor(this);
        }
        public override void setT()
        {
            ((SOLNOTECKasa)this.Keeper).setColorTemperature(this);
        }
        public override void setTV()
        {
            ((SOLNOTECKasa)this.Keeper).setColorTemperature(this);
        }
        #endregion        

    }
}
