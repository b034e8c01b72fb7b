/*
 * Represents a motorized shade on a Bond bridge and converts between the bridge's values and the
 * local 0.0 to 1.0 position and tilt. Link reads the available actions and the tilt range through
 * the owning SOLNOTECBondBridge, then asks it for the current state. Later state pushes arrive
 * through updateState. Local position and tilt run opposite to the device's scale, so each
 * conversion flips the value with 1.0 minus it. Commands go out through Owner.setAction, using the
 * action names the bridge accepts.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace SOLNOTEC.Devices
{
    using System;
    using Newtonsoft.Json;

    public class BondBridgeShades : SOLNOTECTriStateDevice, IBBDevice
    {
        private SOLNOTECBondBridge         _owner;
        private BondBridgeEntry         _device;
        private BondBridgeDeviceTypes   _type;
        private bool                    _hasPreset;
        private int                     _tiltMin;
        /// <summary>
        /// The default tilt range of 0 to 90 stays in force when the bridge reports no min_tilt or
        /// max_tilt.
        /// </summary>
        private int                     _tiltMax = 90;
        
        public BondBridgeShades(SOLNOTECBondBridge owner, BondBridgeEntry device)
        {
            Owner = owner;
            Device = device;
            ID = device.ID;
            Name = device.Name;
            Manufacturer = "Bond Bridge Shades";
            Model = "Bond Bridge Shades";
            // The type is fixed to shades here, whatever entry.Type holds.
            Type = BondBridgeDeviceTypes.shades;
            Category = SOLNOTECCoverCat.shade;
        }

        public SOLNOTECBondBridge Owner
        {
            get => _owner;
            set => _owner = value;
        }

        public BondBridgeEntry Device
        {
            get => _device;
            set => _device = value;
        }

        public BondBridgeDeviceTypes Type
        {
            get => _type;
            set => _type = value;
        }

        public bool hasPreset
        {
            get => _hasPreset;
            set => _hasPreset = value;
        }

        public int tiltMin
        {
            get => _tiltMin;
            set => _tiltMin = value;
        }

        public int tiltMax
        {
            get => _tiltMax;
            set => _tiltMax = value;
        }

        /// <summary>
        /// Link: the capabilities from the device's actions, the tilt range from its properties, then its state.
        /// </summary>
        public bool Link()
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].Link");
            var properties = Owner.getProperties(this);
            hasStop = Device.has("Hold");
            // Preset backs both the favorite flag and the preset flag, which matches setFavorite
            // forwarding to setPreset.
            hasFavorite = hasPreset = Device.has("Preset");
            hasPosition = Device.has("SetPosition");
            hasTilt = Device.has("SetTiltPosition");
            hasOpenTilt = Device.has("TiltOpen");
            hasCloseTilt = Device.has("TiltClose");
            // Missing limits keep the defaults. The limits are set before readState, so any tilt
            // handled by updateState is scaled with this device's range rather than 0 to 90.
            if (properties.min_tilt != null) tiltMin = (int)properties.min_tilt;
            if (properties.max_tilt != null) tiltMax = (int)properties.max_tilt;
            Owner.readState(this);
            // Link always returns true; a failed read only leaves flags false or defaults in
            // place.
            isInitialized = true;
            return true;
        }

        public void updateState(JToken state)
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].updateState");
            // A null token passes null on, and the overload below ignores it.
            this.updateState(state?.ToObject<JSONBondBridgeShadesState>());
        }

        public void updateState(JSONBondBridgeShadesState fs)
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].updateState {(fs == null ? "" : string.Empty)}");
            if (fs == null) return;
            if (fs.open != null)
            {
                // Any value other than 1 counts as closed.
                state = fs.open == 1 ? SOLNOTECMoveState.opened : SOLNOTECMoveState.closed;
                isOn = fs.open == 1;
            }

            // Negative positions are skipped. The device value is scaled and then inverted, so a
            // scaled 0.25 becomes a local position of 0.75.
            if (fs.position != null && fs.position >= 0)
                position = 1.0 - positionScale.fromDevice((double)fs.position);

            // The unequal-limits check avoids dividing by zero. Example with the range 0 to 90:
            // tilt_position 45 gives 1 - 0.5 = 0.5, 90 gives 0.0 and 0 gives 1.0. Values outside
            // the range clamp to 0.0 or 1.0 before the inversion.
            if (fs.tilt_position != null && tiltMax != tiltMin)              
                tilt = 1.0 - Math.Max(0.0, Math.Min(1.0, (double)(fs.tilt_position - tiltMin) / (tiltMax - tiltMin)));
        }

        public override void setOpen()
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setOpen");
            // State is set locally at once, before the command is sent. A later push through
            // updateState replaces it with the bridge's report.
            state = SOLNOTECMoveState.opened;
            Owner.setAction(this, "Open");
        }

        public override void setClose()
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setClose");
            state = SOLNOTECMoveState.closed;
            Owner.setAction(this, "Close");
        }

        public void setToggle()
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setToggle");
            // No local state changes here; the new state comes back through updateState.
            Owner.setAction(this, "ToggleOpen");
        }

        public override void setStop()
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setStop");
            state = SOLNOTECMoveState.stopped;
            Owner.setAction(this, "Hold");
        }

        public override void setFavorite()
        {
            this.setPreset();
        }

        public void setPreset()
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setPreset");
            Owner.setAction(this, "Preset");
        }

        public override void setPosition(double value)
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setPosition {value}");

            // Without SetPosition the request falls back to open or close at a 0.5 threshold: 0.5
            // opens and 0.49 closes.
            if (!hasPosition)
            {
                if (value >= 0.5)
                {
                    this.setOpen();
                }
                else
                {
                    this.setClose();
                }
                return;
            }

            position = value;
            // This is the inverse of the conversion in updateState: the complement of the local
            // value is scaled for the device.
            Owner.setAction(this, "SetPosition", this.positionScale.toDevice(1.0 - value));
        }

        public override void setTiltOpen()
        {
            // Tilt open and tilt close reuse setTiltPosition, so without SetTiltPosition they send
            // nothing, even when TiltOpen or TiltClose exist.
            this.setTiltPosition(1.0);
        }

        public override void setTiltClose()
        {
            this.setTiltPosition(0.0);
        }

        public override void setTiltPosition(double value)
        {
            onConsole?.Invoke($" -BondBridgeShades[{Device.ID}].setTiltPosition {value}");

            if (!hasTilt) return;

            // Clamp value between 0.0 and 1.0
            if (value < 0) value = 0;
            if (value > 1) value = 1;

            tilt = value;
            // This is the inverse of updateState's mapping. With the range 0 to 90, 1.0 sends 0,
            // 0.0 sends 90 and 0.5 sends 45; Math.Round yields the whole number the bridge
            // receives.
            Owner.setAction(this, "SetTiltPosition",
                (int)Math.Round(tiltMin + (1.0 - value) * (tiltMax - tiltMin)));
        }
    }
}
