using System.ComponentModel;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECSwitchDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECSwitchCat Category { get; set; }

        public short I { get; set; }

        public double Isdk { get; set; }

        public int Iadj { get; set; }

        public bool isDimmable { get; set; } = false;

        public virtual void setOn(int ramp = 0)
        {
        }

        public virtual void setOff(int ramp = 0)
        {
        }

        /// <summary>
        /// A ramp of 0 means an immediate change.
        /// </summary>
        public virtual void setI(short value, int ramp = 0)
        {
        }
    }
}
