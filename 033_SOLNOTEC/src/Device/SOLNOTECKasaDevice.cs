/*
 * Data model for a Kasa device and its lights. SOLNOTECKasaDevice carries the connection and model
 * details plus the outlets, switches and lights found on it. SOLNOTECKasaLight forwards each state
 * change to the SOLNOTECKasa held in Keeper. Child objects point back to their device through
 * Parent, whose isOnline and ID the cloud setters read before sending a command.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;


namespace SOLNOTEC.Device
{
    public class SOLNOTECKasaDevice : SOLNOTECBaseDevice
    {
        private bool _isOnline;
        private string _MAC;
        private KasaModelType _ModelType;
        /// <summary>
        /// The child lists start empty rather than null, so callers can add to them or enumerate
        /// them without a null check.
        /// </summary>
        private List<SOLNOTECKasaOutlet> _Outlets = new List<SOLNOTECKasaOutlet>();
        /// <summary>
        /// The cloud setOutlet reads this to decide whether to add child_num to the relay command.
        /// </summary>
        private bool _hasMultiplePlugs;
        private List<SOLNOTECKasaSwitch> _Switches = new List<SOLNOTECKasaSwitch>();
        private List<SOLNOTECKasaLight> _Lights = new List<SOLNOTECKasaLight>();



        #region constructor
        public SOLNOTECKasaDevice()
        {

        }
        #endregion

        #region Properties

        public bool isOnline { get => _isOnline; set => _isOnline = value; }

        public string MAC { get => _MAC; set => _MAC = value; }
        public KasaModelType ModelType { get => _ModelType; set => _ModelType = value; }
        public List<SOLNOTECKasaOutlet> Outlets { get => _Outlets; set => _Outlets = value; }
        public bool hasMultiplePlugs { get => _hasMultiplePlugs; set => _hasMultiplePlugs = value; }

        public List<SOLNOTECKasaSwitch> Switches { get => _Switches; set => _Switches = value; }
        public List<SOLNOTECKasaLight> Lights { get => _Lights; set => _Lights = value; }

        #endregion

        #region Methods

        /// <summary>
        /// Formats the device as name, model, ID, MAC and Kasa model type, separated by dashes.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} - {Model} - {ID} - {MAC} - {ModelType}";
        }

        #endregion

    }

    public class SOLNOTECKasaLight : SOLNOTECLightDevice
    {
        private SOLNOTECKasaDevice _parent;
        private string _childId;



        public SOLNOTECKasaLight()

        {
            // Every Kasa light gets these inherited adjustment values and the Warm/Cool pair at
            // construction.
            Iadj = 100;
            Hadj = 360;
            Sadj = 100;
            TTadj = 1000;
            Warm = 0;
            Cool = 6000;


        }

        public SOLNOTECKasaDevice Parent { get => _parent; set => _parent = value; }
        public string ChildId { get => _childId; set => _childId = value; }

        public override string ToString()
        {
            return $"{Parent.Name} - {isOn} - {Parent.ID}";
        }

        public override string getDebug()
        {
            return $"{Parent.Name}" ?? String.Empty;
        }


        /// <summary>
        /// Keeper must be a SOLNOTECKasa, or the cast throws.
        /// </summary>
        public override void setOn()
        {
            ((SOLNOTECKasa)Keeper).setLED(this, true);
        }

        public override void setOff()
        {
            ((SOLNOTECKasa)Keeper).setLED(this, false);
        }

        /// <summary>
        /// A brightness change goes through setLED without an on/off argument. Hue, saturation and
        /// HSV changes all use setLEDHSV, and temperature changes use setLEDTemp.
        /// </summary>
        public override void setI()
        {
            ((SOLNOTECKasa)Keeper).setLED(this);
        }

        public override void setH()
        {
            ((SOLNOTECKasa)Keeper).setLEDHSV(this);
        }

        public override void setS()
        {
            ((SOLNOTECKasa)Keeper).setLEDHSV(this);
        }

        public override void setHSV()
        {
            ((SOLNOTECKasa)Keeper).setLEDHSV(this);
        }

        public override void setT()
        {
            ((SOLNOTECKasa)Keeper).setLEDTemp(this);
        }

        public override void setTV()
        {
            ((SOLNOTECKasa)Keeper).setLEDTemp(this);
        }

    }


}
