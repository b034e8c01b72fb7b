/*
 * Holds one Kasa device as either driver builds it: whether it is online, its MAC, its model type
 * and the outlets, switches and lights that hang off it. The drivers use URL to pick the
 * connection for requests and hasMultiplePlugs to shape relay commands.
 */
using SOLNOTEC.BaseClass;
using System.Collections.Generic;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Represents any given Kasa device
    /// </summary>
    public class SOLNOTECKasaDevice : SOLNOTECBaseDevice
    {
        private bool mIsOnline;
        private string mMAC;
        private KasaModelType mModelType;
        /// <summary>
        /// The child lists start empty rather than null, so code can add to them without a null
        /// check.
        /// </summary>
        private List<SOLNOTECKasaOutlet> mOutlets = new List<SOLNOTECKasaOutlet>();
        private bool mDualPlug;
        private List<SOLNOTECKasaSwitch> mSwitches = new List<SOLNOTECKasaSwitch>();
        private List<SOLNOTECKasaLight> mLights = new List<SOLNOTECKasaLight>();

        public SOLNOTECKasaDevice() : base() {}

        public bool isOnline
        {
            get {return mIsOnline;} 
            set {mIsOnline = value;}
        }
        public string MAC
        {
            get {return mMAC;}
            set {mMAC = value;}
        }
        public KasaModelType ModelType
        {
            get {return mModelType;}
            set {mModelType = value;}
        }
        public List<SOLNOTECKasaOutlet> Outlets
        {
            get { return mOutlets; }
            set { mOutlets = value; }
        }
        /// <summary>
        /// When true, the cloud driver's setOutlet puts this plug's child id into the relay
        /// command.
        /// </summary>
        public bool hasMultiplePlugs
        {
            get { return mDualPlug; }
            set { mDualPlug = value; }
        }        
        public List<SOLNOTECKasaSwitch> Switches
        {
            get { return mSwitches; }
            set { mSwitches = value; }
        }
        public List<SOLNOTECKasaLight> Lights
        {
            get { return mLights; }
            set { mLights = value; }
        }

        /// <summary>
        /// Gets given device details. Overrided in child classes.
        /// </summary>
        /// <param name="device"></param>
        public virtual bool updateDevice(SOLNOTECKasaDevice device)
        {
            // The base version sends nothing and reports false.
            return false;
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, Model: {1}, ID: {2}, Mac: {3}, Type: {4}",
                this.Name, this.Model, this.ID, this.MAC, this.ModelType);
        }

    }
}
