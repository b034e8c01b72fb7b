/*
 * Holds the state of one addressed device, or of one channel of a device: identity,
 * zone/group/node address, channel capabilities, level values and motion or on flags. A channel is
 * itself a CsDevice. It is kept in the parent's Channels list and points back through Owner, so
 * isChannel is true only when Owner is set. Leading, Address, zgn and isSolar are worked out from
 * the stored fields on each read.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Device.TalviVex
{
    public class CsDevice
    {
        #region TalviVex System/Device Properties

        public string UID { get; set; }
        /// <summary>
        /// With a non-empty Port this gives UID and Port joined by a dot, e.g. UID "A1" and Port
        /// "3" give "A1.3"; otherwise it gives UID, or "" when UID is null.
        /// </summary>
        public string Leading { get { return !string.IsNullOrEmpty(Port) ? UID + "." + Port : UID ?? ""; } }
        public List<CsDevice> Channels { get; set; } = new List<CsDevice>();
        public string Type { get; set; }
        public string Name { get; set; }
        public bool isRGBW { get; set; }
        public bool isAdded { get; set; } = false;
        #region Addressing
        public int Zone { get; set; }
        public int Group { get; set; }
        public int Node { get; set; }
        public bool isAddressed { get; set; }
        public string Address { get { return $"{Zone}.{Group}.{Node}"; } }
        public string Port { get; set; } = "";
        /// <summary>
        /// Packs the address into one integer: Zone from bit 16, Group in bits 8–15, Node in the
        /// low byte, e.g. 1.2.3 gives 65536 + 512 + 3 = 66051. The parts are added, not masked, so
        /// a Group or Node outside 0–255 spills into the neighbouring field.
        /// </summary>
        public int zgn { get { return (Zone << 16) + (Group << 8) + (Node); } }
        #endregion Addressing

        #region Channels
        public int numChannels { get; set; }
        public bool Bus { get; set; }
        public bool Device { get; set; }
        public bool isColor { get; set; }
        public bool isCCT { get; set; }
        /// <summary>
        /// True only when both isColor and isCCT are set.
        /// </summary>
        public bool isSolar { get { return isColor == true && isCCT == true; } }
        #endregion

        #region Level
        public int D1 { get; set; }
        public int D2 { get; set; }
        public short I { get; set; }
        public short R { get; set; }
        public short G { get; set; }
        public short B { get; set; }
        public short W { get; set; }
        public short H { get; set; }
        public short S { get; set; }
        public short Sun { get; set; }
        public short CCT { get; set; }
        public short Warm { get; set; }
        public short Cool { get; set; }
        public short Position { get; set; }
        #endregion Level

        #region Flags
        public bool isOpened { get; set; }
        public bool isMoving { get; set; }
        public bool isClosing { get; set; }
        public bool isOpening { get; set; }
        public bool motorType { get; set; }
        public bool isOn { get; set; }
        public bool isCirc { get; set; }
        public bool isWildCard { get; set; }
        #endregion Flags

        #endregion

        #region Channel Specifics
        public CsDevice Owner { get; set; }
        public bool isChannel { get { return Owner != null; } }
        #endregion Channel

        public override string ToString()
        {
            // Gives, e.g., "1.2.3 A1.3 Kitchen" for address, Leading and Name.
            return $"{Address} {Leading} {Name}";
        }
    }
}
