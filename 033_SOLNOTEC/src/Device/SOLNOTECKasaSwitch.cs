namespace SOLNOTEC.Device
{
    /// <summary>
    /// Adapts one device to the light base class; each command casts Keeper to SOLNOTECKasa, so the
    /// switch must be kept by that controller or the cast throws.
    /// </summary>
    public class SOLNOTECKasaSwitch: BaseClass.SOLNOTECLightDevice
    {
        /// <summary>
        /// Backing field for Parent; it stays null until a caller assigns it.
        /// </summary>
        private SOLNOTECKasaDevice parentDevice;
        public SOLNOTECKasaSwitch()
        {
            // Fixed adjustment values set once per instance; nothing in this class changes them
            // afterwards.
            Hadj = 360;
            Sadj = 100;
            Iadj = 100;
            TTadj = 1000;
        }
        public SOLNOTECKasaDevice Parent
        {
            get
            {
                return parentDevice;
            }
            set
            {
                parentDevice = value;
            }
        }
        public override string ToString()
        {
            // Reads Parent.Name and Parent.ID directly, so Parent must be assigned before this is
            // called; a null Name simply prints as nothing.
            return $"Name: {Parent.Name}; On/Off: {isOn}; ID: {Parent.ID}";
        }

        public override string getDebug()
        {
            // The null-coalesce covers a missing Name only; Parent itself must still be non-null.
            return Parent.Name??string.Empty;
        }

        public override void setOn()
        {
            var myKeeper = (SOLNOTECKasa)Keeper;
            myKeeper.mySend(this, true);
        }
        public override void setOff()
        {
            var myKeeper = (SOLNOTECKasa)Keeper;
            myKeeper.mySend(this, false);
        }
        public override void setI()
        {
            var myKeeper = (SOLNOTECKasa)Keeper;
            // Calls the mySend overload without an on/off flag, unlike setOn and setOff.
            myKeeper.mySend(this);
        }
    }

    public class KasaJSLocalGetDevices
    {
        /// <summary>
        /// Created up front so reading system returns an object even if nothing assigns one; the
        /// setter can still replace it with null.
        /// </summary>
        private KasaJSLocalSystem localSystem = new KasaJSLocalSystem();
        public KasaJSLocalGetDevices()
        {

        }
        public KasaJSLocalSystem system
        {
            get
            {
                return localSystem;
            }
            set
            {
                localSystem = value;
            }
        }
    }
}
