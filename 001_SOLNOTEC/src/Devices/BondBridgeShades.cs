/*
 * Connects to a shade device and keeps a cached open/closed flag. Link goes through the base link,
 * device and command lookups, setting capability flags from Actions. It then takes Opened from the
 * reported state. openShades, closeShades and toggleShades change Opened before calling setDevice.
 * The hold, stop and tilt methods send their action without changing Opened.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class BondBridgeShades : BondBridge
    {
        public BondBridgeShades() { }

        // available commands (may not be available for all devices)
        public Boolean Open { get; set; }
        public Boolean Close { get; set; }
        public Boolean Hold { get; set; }
        public Boolean TiltOpen { get; set; }
        public Boolean TiltClose { get; set; }
        public Boolean Preset { get; set; }
        public Boolean Stop { get; set; }

        /// <summary>
        /// True only when the reported open value is exactly 1; the reported position field is not
        /// read.
        /// </summary>
        public Boolean Opened { get; set; }

        public override Boolean Link(String httpAddress, String token, String device)
        {
            try
            {
                onConsole?.Invoke("BondBridge Link Generic " + httpAddress + ":" + device);

                if (!base.Link(httpAddress, token, device)) return false;

                // get the device info
                if (!getDevice(httpAddress, token, device)) return false;

                // get the device commands
                if (!getDeviceCommands(httpAddress, token, device)) return false;

                JSONBondBridgeProperties properties = getDeviceProperties(httpAddress, token, device);

                // These flags only report support: the control methods below send their action
                // without checking them.
                Open = Actions.Contains("Open");
                Close = Actions.Contains("Close");
                Hold = Actions.Contains("Hold");
                TiltOpen = Actions.Contains("TiltOpen");
                TiltClose = Actions.Contains("TiltClose");
                Preset = Actions.Contains("Preset");
                Stop = Actions.Contains("Stop");

                JSONBondBridgeShadesState state = getDeviceState<JSONBondBridgeShadesState>();
                if (state == null) return false;

                Opened = state.open == 1;

                onEnd?.Invoke();

                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("Link Shade", e);
            }
            return false;
        }

        public void openShades()
        {
            Opened = true;
            setDevice("Open", new JSONBondBridgeNull());
        }

        public void closeShades()
        {
            Opened = false;
            setDevice("Close", new JSONBondBridgeNull());
        }

        public void toggleShades()
        {
            // Opened is flipped before the command, as in openShades and closeShades.
            Opened = !Opened;
            setDevice("ToggleOpen", new JSONBondBridgeNull());
        }

        public void stopShades()
        {
            // stopShades sends the same "Hold" action as holdShades, and neither one changes
            // Opened.
            setDevice("Hold", new JSONBondBridgeNull());
        }

        public void holdShades()
        {
            setDevice("Hold", new JSONBondBridgeNull());
        }

        public void tiltShadesOpen()
        {
            // Tilting changes nothing cached, so Opened keeps its value after either tilt call.
            setDevice("TiltOpen", new JSONBondBridgeNull());
        }

        public void tiltShadesClose()
        {
            setDevice("TiltClose", new JSONBondBridgeNull());
        }
    }
}
