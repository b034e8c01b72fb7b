/*
 * Wraps a shade or screen motor on the bus and turns base-class motor operations into keeper
 * commands. Movement commands (retract, extend, open, close, stop) go through SendTransition with
 * a text tag. Position and preset commands go through SendIntensity. The address fields and the
 * channel and owner links follow the same layout as CsLight, so either type can stand wherever
 * ICsDevice is expected. Preset values are only stored locally until setRecall or setStore sends
 * them.
 */
using SOLNOTEC.BaseClass;
using System.Collections.Generic;

namespace SOLNOTEC.Device.TalviVex
{
    /// <summary>
    /// Shade or screen motor on the lighting bus; commands go through the SOLNOTECCs keeper, so
    /// Keeper must be that type.
    /// </summary>
    public class CsMotor : SOLNOTECMotorDevice, ICsDevice
    {
        string _port = string.Empty;
        string type;
        bool rgbw;
        int zone;
        int group;
        int node;
        bool addressed;
        int num_channels;
        bool bus;
        bool device;

        /// <summary>
        /// Sub-devices of this motor; isChannel is true instead when an owner is set.
        /// </summary>
        List<ICsDevice> channels = new List<ICsDevice>();

        SOLNOTECBaseDevice owner;
        bool added;

        /// <summary>
        /// Capability flags are stored only; nothing in this class changes its commands based on
        /// them.
        /// </summary>
        bool dimmable;
        bool color;
        bool cct;

        public CsMotor()
        {
            isAvailable = true;
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool isRGBW
        {
            get { return rgbw; }
            set { rgbw = value; }
        }

        public int Zone
        {
            get { return zone; }
            set { zone = value; }
        }

        public int Group
        {
            get { return group; }
            set { group = value; }
        }

        public int Node
        {
            get { return node; }
            set { node = value; }
        }

        public bool isAddressed
        {
            get { return addressed; }
            set { addressed = value; }
        }

        public int zgn
        {
            // Same packing as CsLight, for example zone 2, group 0, node 5 gives 131072 + 0 + 5 =
            // 131077; group and node must stay below 256.
            get { return (zone << 16) + (group << 8) + node; }
        }

        public int numChannels
        {
            get { return num_channels; }
            set { num_channels = value; }
        }

        public bool Bus
        {
            get { return bus; }
            set { bus = value; }
        }

        public bool Device
        {
            get { return device; }
            set { device = value; }
        }

        public List<ICsDevice> Channels
        {
            get { return channels; }
            set { channels = value; }
        }

        public SOLNOTECBaseDevice Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public bool isChannel
        {
            get { return owner != null; }
        }

        public bool isAdded
        {
            get { return added; }
            set { added = value; }
        }

        public bool isDimmable
        {
            get { return dimmable; }
            set { dimmable = value; }
        }

        public bool isColor
        {
            get { return color; }
            set { color = value; }
        }

        public bool isCCT
        {
            get { return cct; }
            set { cct = value; }
        }

        public override string ToString()
        {
            return $"INFO: CsMotor - ID: {ID}, Address: {Address}, Name: {Name}, Number of Channels: {numChannels}";
        }

        public override void setRetract()
        {
            setRetract(this);
        }

        /// <summary>
        /// The overload that takes a device sends through this motor's keeper, but it addresses the
        /// given device, so it can drive a channel or another ICsDevice.
        /// </summary>
        public void setRetract(ICsDevice motor)
        {
            ((SOLNOTECCs)Keeper).SendTransition(motor, "setRetract");
        }

        public override void setExtend()
        {
            setExtend(this);
        }

        public void setExtend(ICsDevice motor)
        {
            ((SOLNOTECCs)Keeper).SendTransition(motor, "setExtend");
        }

        public override void setOpen()
        {
            ((SOLNOTECCs)Keeper).SendTransition(this, "setRetract");
        }

        public override void setClose()
        {
            ((SOLNOTECCs)Keeper).SendTransition(this, "setExtend");
        }

        public override void setStop()
        {
            ((SOLNOTECCs)Keeper).SendTransition(this, "setCancel");
        }

        public override void setPosition(int position)
        {
            setPosition(this, position);
        }

        public void setPosition(ICsDevice motor, int position)
        {
            ((SOLNOTECCs)Keeper).SendIntensity(motor, position, "Move");
        }

        public override void setRecall()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, Preset, "Preset", Ramp);
        }

        public override void setStore()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, Preset, "Store", Ramp);
        }

        public override void setPreset(int preset)
        {
            // Only stores the number; nothing is sent until setRecall or setStore runs.
            Preset = preset;
        }

        public override void setPreset(string preset)
        {
            PresetName = preset;
        }
    };
}
