/*
 * Holds a motor's position, preset, ramp and motion flags, with virtual motion and preset commands
 * whose bodies are empty. The four flags are separate bools with no logic keeping them exclusive.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECMotorDevice : SOLNOTECBaseDevice
    {
        public short Position { get; set; }

        public int Preset { get; set; }

        public string PresetName { get; set; }

        public int Ramp { get; set; }

        public bool isOpened { get; set; }

        public bool isOpening { get; set; }

        public bool isClosing { get; set; }

        public bool isClosed { get; set; }

        public bool motorType { get; set; }

        public virtual void setRetract() { }

    

        public virtual void setExtend() { }

 

        public virtual void setOpen() { }

  

        public virtual void setClose() { }

        
        public virtual void setStop() { }

 

        /// <summary>
        /// Takes an int while Position is a short, so an override must narrow and range-check it.
        /// </summary>
        public virtual void setPosition(int position) { }



        /// <summary>
        /// Presets can be chosen by number or by name, matching Preset and PresetName.
        /// </summary>
        public virtual void setPreset(int preset) { }


        public virtual void setPreset(string preset) { }

        public virtual void setRecall() { }

        public virtual void setStore() { }

    }
}
