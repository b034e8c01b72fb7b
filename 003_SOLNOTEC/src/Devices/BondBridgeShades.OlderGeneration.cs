/*
 * Wraps one bridge shade device as a cover device. It turns cover commands into bridge action
 * requests, and state pushed by the bridge into its isOn flag. The bridge passes itself and a
 * discovered entry to the constructor. Each shade action then calls the bridge's actBridge with
 * this object and an action name, and the bridge later feeds pushed state JSON back through
 * updateState. Both paths share isOn: the raise and house actions check and flip it before
 * sending, and updateState overwrites it from the reported open value.
 */
using SOLNOTEC.BaseClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SOLNOTEC.Devices
{
    public class BondBridgeShades : SOLNOTECCoverDevice, IBBDevice
    {
        #region Private Members
        /// <summary>
        /// Bridge that sends every action request on this shade's behalf; set by the constructor.
        /// </summary>
        private SOLNOTECBondBridge owner;
        /// <summary>
        /// Discovered entry whose ID names this shade in each action path and in pushed state
        /// updates.
        /// </summary>
        private BondBridgeEntry device;
        private BondBridgeDeviceTypes type;
        #endregion

        #region Constructor(s)
        public BondBridgeShades(SOLNOTECBondBridge owner, BondBridgeEntry device, bool istesting = false) : base()
        {
            this.Owner = owner;
            this.Device = device;

            // ID and Name come from the entry, so the bridge can match this object when a pushed
            // update names the same ID.
            this.ID = device.ID;
            this.Name = device.Name;
            this.Manufacturer = "SOLNOTEC";
            this.Model = "Universal Bond Bridge";
            this.Type = BondBridgeDeviceTypes.shades;
            this.Category = SOLNOTECCoverCat.shade;
        }
        #endregion

        #region Properties

        public SOLNOTECBondBridge Owner { get => owner; set => owner = value; }
        public BondBridgeEntry Device { get => device; set => device = value; }
        public BondBridgeDeviceTypes Type { get => type; set => type = value; }

        #endregion

        #region BondBridge Implementations

        /// <summary>
        /// Entry point for pushed state: the raw JSON token is mapped to the typed shades state and
        /// handed to the overload below; the bridge only calls this with a non-null token.
        /// </summary>
        public void updateState(JToken state)
        {
            onConsole?.Invoke($"ShadesDevice updating state: {this.Device.ID}");

            JSONBondBridgeShadesState s = state.ToObject<JSONBondBridgeShadesState>();

            updateState(s);

        }

        public void updateState(JSONBondBridgeShadesState fs)
        {
            // A null state changes nothing, leaving isOn at its last value.
            if (fs == null)
                return;

            // A missing open value is treated like 0 and leaves isOn false.
            if (!fs.open.HasValue)
            {
                this.isOn = false;
                return;
            }

            // isOn is true whenever open is not 0, so only 0 reads as not on.
            this.isOn = fs.open != 0;
        }

        #endregion

        #region SOLNOTEC Implementations
        public override void setRetract()
        {
            return;
        }

        public override void setExtend()
        {
            return;
        }

        /// <summary>
        /// Open maps to House, which sends CLOSE and clears isOn, matching open == 0 in
        /// updateState.
        /// </summary>
        public override void setOpen()
        {
            House();
        }

        public override void setOpening()
        {
            return;
        }

        public override void setClosing()
        {
            return;
        }

        public override void setClose()
        {
            RaiseBlinds();
        }

        public override void setStop()
        {
            // Stop is sent every time and leaves isOn as it was.
            StopShades();
            return;
        }

        public override void setPosition(int position)
        {
            return;
        }

        public override void setTiltOpen()
        {
            // Tilt commands go straight to the bridge without touching isOn.
            OpenTilt();
        }

        public override void setTiltClose()
        {
            CloseTilt();
        }

        public override void setTiltStop()
        {
            return;
        }

        public override void setTiltPosition(int position)
        {
            return;
        }

        public override void setPreset(int preset)
        {
            return;
        }

        public override void setPreset(string preset)
        {
            return;
        }

        public override void setRecall()
        {
            return;
        }

        public override void setStore()
        {
            return;
        }


        #endregion

        #region Shade Actions

        private void House()
        {
            // Only sends when isOn is set, so a repeated call while already off makes no request;
            // the flag is cleared before the request, and actBridge reports errors through events
            // instead of throwing.
            if (!this.isOn)
                return;

            this.isOn = false;
            Owner.actBridge(this, Functions.CLOSE, new JSONBondBridgeNull());
        }

        private void RaiseBlinds()
        {
            // Mirror of House: only sends when isOn is clear, and sets it before the request, so a
            // second call right after sends nothing.
            if (this.isOn)
                return;

            this.isOn = true;
            Owner.actBridge(this, Functions.OPEN, new JSONBondBridgeNull());
        }

        private void OpenTilt()
        {
            Owner.actBridge(this, Functions.OPEN_TILT, new JSONBondBridgeNull());

        }

        private void CloseTilt()
        {
            Owner.actBridge(this, Functions.CLOSE_TILT, new JSONBondBridgeNull());
        }

        private void StopShades()
        {
            Owner.actBridge(this, Functions.STOP, new JSONBondBridgeNull());
        }

        private void ToggleBPUPShades()
        {
            Owner.actBridge(this, Functions.TOGGLE_BPUP, new JSONBondBridgeNull());
        }

        private void StopCommand()
        {
            Owner.actBridge(this, Functions.STOP, new JSONBondBridgeNull());
        }
        #endregion
    }
}
