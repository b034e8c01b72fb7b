using SOLNOTEC.BaseClass;
using System;

namespace SOLNOTEC.Device.Pharos
{
    /// <summary>
    /// A single light on the controller. Colour or intensity changes are sent through the owning
    /// controller object, which is always cast to SOLNOTECPharos.
    /// </summary>
    public class PharosFixture : SOLNOTECLightDevice, IPharosDevice
    {

        int _Number;
        string _Target = "sACNinput";
        /// <summary>
        /// Adjustment scales start at 255 and the transition adjustment at 1000. The colour
        /// temperature range is 1700 to 7000. The device starts out available, so it can be driven
        /// before any status comes back.
        /// </summary>
        public PharosFixture()
        {

            Iadj = 255;
            Sadj = 255;
            Hadj = 255;
            TTadj = 1000;
            Wadj = 255;
            Cadj = 255;
            Warm = 1700;
            Cool = 7000;
            isAvailable = true;
        }
        /// <summary>
        /// The controller's number for this light. It stays 0 until it is assigned.
        /// </summary>
        public int Number
        {
            get
            {
                return _Number;
            }

            set
            {
                _Number = value;
            }
        }

        /// <summary>
        /// The override target sent with this light. It defaults to "sACNinput" until it is set.
        /// </summary>
        public string Target
        {
            get
            {
                return _Target;
            }

            set
            {
                _Target = value;
            }
        }

        public override string ToString()
        {
            return String.Format("Fixture {0} : {1}", Number, Name);
        }
        /// <summary>
        /// Hue, saturation and intensity changes all go through setHSV, so one change sends one
        /// full override.
        /// </summary>
        public override void setH()
        {
            setHSV();
        }

        public override void setS()
        {
            setHSV();
        }

        public override void setI()
        {

            setHSV();
        }


        /// <summary>
        /// If Keeper is not a SOLNOTECPharos, the cast throws InvalidCastException. If Keeper is
        /// null, it throws NullReferenceException.
        /// </summary>
        public override void setHSV()
        {
            // The controller has no on/off of its own: any intensity above 0 counts as on.
            isOn = I != 0;
            ((SOLNOTECPharos)Keeper).putOverride(this);
        }
    }
}
