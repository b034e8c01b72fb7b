/*
 * Represents one switchable outlet on a Kasa device. It links back to that device through Parent
 * and sends on/off requests through the SOLNOTECKasa held in Keeper.
 */
using System;

using SOLNOTEC.BaseClass;


namespace SOLNOTEC.Device
{
    public class SOLNOTECKasaOutlet : SOLNOTECOutletDevice
    {
        private SOLNOTECKasaDevice _parent;



        #region constructor
        public SOLNOTECKasaOutlet()
        {

        }
        #endregion

        #region Properties
        public SOLNOTECKasaDevice Parent { get => _parent; set => _parent = value; }
        #endregion

        #region Methods

        /// <summary>
        /// ToString uses the outlet's own Name and ID, while getDebug reports the parent device's
        /// name.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} - {isOn} - {ID}";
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
            ((SOLNOTECKasa)Keeper).setPlug(this, true);
        }

        public override void setOff()
        {
            ((SOLNOTECKasa)Keeper).setPlug(this, false);
        }

        #endregion

    }
}
