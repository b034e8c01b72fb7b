using System.Collections.Generic;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// One device of the cloud account, as the device list gives it; its get_sysinfo fills the
    /// outlets, the switch or the light it holds.
    /// </summary>
    public class SOLNOTECKasaDevice
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string MAC { get; set; }
        public KasaModelType ModelType { get; set; }
        public string Url { get; set; }
        public bool isOnline { get; set; }
        public bool hasMultiplePlugs { get; set; }
        public List<SOLNOTECKasaOutlet> Outlets { get; set; } = new List<SOLNOTECKasaOutlet>();
        public List<SOLNOTECKasaSwitch> Switches { get; set; } = new List<SOLNOTECKasaSwitch>();
        public List<SOLNOTECKasaLight> Lights { get; set; } = new List<SOLNOTECKasaLight>();
    }

    /// <summary>
    /// One outlet of a plug: the plug itself, or one child socket of a power strip.
    /// </summary>
    public class SOLNOTECKasaOutlet
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool isOn { get; set; }
        public bool hasChanged { get; set; }
        public SOLNOTECKasaDevice Parent { get; set; }
    }

    /// <summary>
    /// The relay of a wall switch, with its brightness when it is a dimmer.
    /// </summary>
    public class SOLNOTECKasaSwitch
    {
        public bool isOn { get; set; }
        public int Brightness { get; set; }
        public bool isDimmable { get; set; }
        public bool hasChanged { get; set; }
        public SOLNOTECKasaDevice Parent { get; set; }
    }

    /// <summary>
    /// The light state of a bulb or a light strip, and what it can do.
    /// </summary>
    public class SOLNOTECKasaLight
    {
        public bool isOn { get; set; }
        public bool isDimmable { get; set; }
        public bool hasColor { get; set; }
        public bool hasTemp { get; set; }
        public int Hue { get; set; }
        public int Saturation { get; set; }
        public int Brightness { get; set; }
        public int ColorTemp { get; set; }
        public bool hasChanged { get; set; }
        public SOLNOTECKasaDevice Parent { get; set; }
    }
}
