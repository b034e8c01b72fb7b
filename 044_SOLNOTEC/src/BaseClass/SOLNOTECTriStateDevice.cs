using System.Linq;


namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Provides the framework for an OpenClose device driver. Typically will have Driver Properties, Commbund, Status, Monitoring, and Output properties that match the type of device. When creating a new device driver inherit from this class instead of the IOpenCloseStopControlBasic  class
    /// </summary>
    public partial class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        /// <summary>
        /// Amount of time normally takes to open the shade in seconds
        /// </summary>
        public long openTime { get; set; } = 10;

        /// <summary>
        /// Amount of time normally takes to close the shade in seconds
        /// </summary>
        public long closeTime { get; set; } = 10;

        /// <summary>
        /// Text shown while the device is opening
        /// </summary>
        public string uiOpening { get; set; } = "Opening";

        /// <summary>
        /// Text shown while the device is closing
        /// </summary>
        public string uiClosing { get; set; } = "Closing";



        /// <summary>
        /// Has a Shade Position Set that can't be directly changed by the user. 
        /// </summary>
        public bool hasNothing { get; set; } = false;

        /// <summary>
        /// Indicated if the device has a Position that can be set. 
        /// </summary>
        public bool hasSetPosition { get; set; } = false;

        /// <summary>
        /// Indicated if the device has an Angle Position. 
        /// </summary>
        public bool hasOpenTilt { get; set; } = false;

        /// <summary>
        /// Indicated if the device has an Angle Position that can be changed. 
        /// </summary>
        public bool hasCloseTilt { get; set; } = false;

        /// <summary>
        /// Indicated if the device has an Angle Positionthat can be changed. 
        /// </summary>
        public bool hasStopTilt { get; set; } = false;

        /// <summary>
        /// Indicated if the device has an Angle Position that can be changed. 
        /// </summary>
        public bool hasSetTiltPosition { get; set; } = false;



        /// <summary>
        /// Provides the  base for an OpenClose device driver.
        /// </summary>
        public SOLNOTECTriStateDevice()
        {

        }

        /// <summary>
        /// Opens the shade to a predefined open postion.
        /// </summary>
        public virtual void setRetract()
        {

        }

        /// <summary>
        /// Closes the shade to a predefined open postion.
        /// </summary>
        public virtual void setExtend()
        {

        }

        /// <summary>
        /// Force the shade to fully open. 
        /// </summary>
        public virtual void setOpen()
        {

        }

        /// <summary>
        /// Sets the shade state to opening. 
        /// </summary>
        public virtual void setOpening()
        {

        }

        /// <summary>
        /// Sets the shade state to closing. 
        /// </summary>
        public virtual void setClosing()
        {

        }

        /// <summary>
        /// Force the shade to close or close. 
        /// </summary>
        public virtual void setClose()
        {

        }

        /// <summary>
        /// Force the shade to stop any motion. 
        /// </summary>
        public virtual void setStop()
        {

        }

        /// <summary>
        /// Opens or closes the shde to a predefined user percentages.
        /// </summary>
        /// <param name="position"></param>
        public virtual void setPosition(int position)
        {

        }

        /// <summary>
        /// Force the shade tilt to fully open. 
        /// </summary>
        public virtual void setTiltOpen()
        {

        }

        /// <summary>
        /// Force the shade tilt to close. 
        /// </summary>
        public virtual void setTiltClose()
        {

        }

        /// <summary>
        /// Force the shade tilt to stop any motion. 
        /// </summary>
        public virtual void setTiltStop()
        {

        }

        /// <summary>
        /// Sets the shade tilt to a predefined user percentages.
        /// </summary>
        /// <param name="position"></param>
        public virtual void setTiltPosition(int position)
        {

        }



        /// <summary>
        /// Sets the shade to a preset position if support by the shade. 
        /// </summary>
        /// <param name="preset"></param>
        public virtual void setPreset(int preset)
        {

        }

        /// <summary>
        /// Sets the shade to a preset position if support by the shade. 
        /// </summary>
        /// <param name="preset"></param>
        public virtual void setPreset(string preset)
        {

        }

        /// <summary>
        /// Recalls the set preset position if support by the shade. 
        /// </summary>
        public virtual void setRecall()
        {

        }

        /// <summary>
        /// Stores the preset position if support by the shade. 
        /// </summary>
        public virtual void setStore()
        {

        }
    }
}
