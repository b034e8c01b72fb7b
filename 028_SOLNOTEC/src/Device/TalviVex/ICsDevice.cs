using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.TalviVex
{
    /// <summary>
    /// A light or motor on the controller's bus (CsLight, CsMotor), as SOLNOTECCs finds, addresses
    /// and drives it.
    /// </summary>
    public interface ICsDevice
    {
        string ID { get; set; }
        string Name { get; set; }
        string Address { get; set; }
        string Port { get; set; }
        string Type { get; set; }
        string SerialNumber { get; set; }
        int Zone { get; set; }
        int Group { get; set; }
        int Node { get; set; }
        bool isAddressed { get; set; }
        int numChannels { get; set; }
        bool Bus { get; set; }
        bool Device { get; set; }
        bool isColor { get; set; }
        bool isDimmable { get; set; }
        bool isCCT { get; set; }
        bool isRGBW { get; set; }
        /// <summary>
        /// Channels holds the device's own channels as ICsDevice entries.
        /// </summary>
        List<ICsDevice> Channels { get; set; }
        SOLNOTECBaseDevice Owner { get; set; }
        /// <summary>
        /// The interface gives isChannel no setter.
        /// </summary>
        bool isChannel { get; }
        bool isAdded { get; set; }
        bool isWildcard { get; set; }
    }
}
