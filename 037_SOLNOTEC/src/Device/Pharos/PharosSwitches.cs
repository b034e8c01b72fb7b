using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.Pharos
{
    /// <summary>
    /// A scene (cue stack), timeline or trigger, shown as a switched light: Next and Last are the
    /// neighbouring items' numbers.
    /// </summary>
    public abstract class PharosSwitch : SOLNOTECLightDevice, IPharosDevice
    {
        public int Number { get; set; }
        public string Target { get; set; } = string.Empty;
        public int Next { get; set; }
        public int Last { get; set; }

        protected SOLNOTECPharos Pharos { get { return (SOLNOTECPharos)Keeper; } }

        public override string ToString()
        {
            return String.Format("{0} {1} : {2}", Model, Number, Name);
        }
    }

    /// <summary>A cue stack: on starts it, off releases it.</summary>
    public class PharosScene : PharosSwitch
    {
        public override void setOn() { isOn = true; Pharos.startScene(this); }
        public override void setOff() { isOn = false; Pharos.releaseScene(this); }
    }

    /// <summary>A timeline: on starts it, off releases it.</summary>
    public class PharosTimeline : PharosSwitch
    {
        public override void setOn() { isOn = true; Pharos.startTimeline(this); }
        public override void setOff() { isOn = false; Pharos.releaseTimeline(this); }
    }

    /// <summary>A trigger: on fires it; it has nothing to release.</summary>
    public class PharosTrigger : PharosSwitch
    {
        public override void setOn() { Pharos.startTrigger(this); }
        public override void setOff() { isOn = false; }
    }
}
