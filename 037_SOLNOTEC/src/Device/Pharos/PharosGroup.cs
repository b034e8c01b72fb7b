using SOLNOTEC.BaseClass;
using System;

namespace SOLNOTEC.Device.Pharos
{
    public class PharosGroup : SOLNOTECLightDevice, IPharosDevice
    {

        int _Number;
        /// <summary>
        /// Nothing in this class reads Level except ToString; the isOn test in setHSV reads the
        /// inherited I, not this value.
        /// </summary>
        int _Level;
        string _Target = "sACNinput";
        public PharosGroup()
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

        public int Level
        {
            get
            {
                return _Level;
            }

            set
            {
                _Level = value;
            }
        }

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
            return String.Format("Group {0} : {1} : {2}", Number, Name, Level);
        }

        /// <summary>
        /// Each of the three setters calls setHSV, so a change to any single channel passes the
        /// whole object to putOverride.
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
        /// The cast throws if Keeper is not a SOLNOTECPharos. It throws NullReferenceException if
        /// Keeper is null.
        /// </summary>
        public override void setHSV()
        {
            // The controller has no on/off of its own: any intensity above 0 counts as on.
            isOn = I != 0;
            ((SOLNOTECPharos)Keeper).putOverride(this);
        }




    }
}
