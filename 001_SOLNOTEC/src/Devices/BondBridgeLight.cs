/*
 * Connects to a light device and caches its power and brightness. Link checks base.Link, getDevice
 * and getDeviceCommands in turn and returns false at the first failure. It then sets capability
 * flags from Actions and reads a JSONBondBridgeLightState. The power methods change PowerState
 * locally before they pass an action name to setDevice. Exceptions are reported to onException and
 * make Link return false.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{

    /// <summary>
    /// Light whose on/off support comes from the plain on/off command names.
    /// </summary>
    public class BondBridgeLight : BondBridge
    {
        public BondBridgeLight() { }

        public Boolean PowerState { get; set; }
        public int Brightness { get; set; }
        /// <summary>
        /// Preset is only a capability flag; no method here sends a preset action.
        /// </summary>
        public Boolean Preset { get; set; }

        // Light Commands
        public Boolean SetBrightness { get; set; }
        public Boolean IncreaseBrightness { get; set; }
        public Boolean DecreaseBrightness { get; set; }

        public override Boolean Link(String httpAddress, String token, String device)
        {
            try
            {
                onConsole?.Invoke("BondBridge Link Light " + httpAddress + ":" + device);

                if (!base.Link(httpAddress, token, device)) return false;

                // get the device info
                if (!getDevice(httpAddress, token, device)) return false;

                // get the device commands
                if (!getDeviceCommands(httpAddress, token, device)) return false;

                // TurnOn and TurnOff are set from the "TurnOn" and "TurnOff" actions that
                // turnOnPower and turnOffPower send.
                TurnOn = Actions.Contains("TurnOn");
                TurnOff = Actions.Contains("TurnOff");
                Preset = Actions.Contains("Preset");
                SetBrightness = Actions.Contains("SetBrightness");
                IncreaseBrightness = Actions.Contains("IncreaseBrightness");
                DecreaseBrightness = Actions.Contains("DecreaseBrightness");

                JSONBondBridgeLightState state = getDeviceState<JSONBondBridgeLightState>();
                if (state == null) return false;

                PowerState = state.power == 1;
                // Brightness is copied as reported, with no 100/0 substitution when SetBrightness
                // is missing.
                Brightness = state.brightness;

                // Get the settings
                JSONBondBridgeProperties properties = getDeviceProperties(httpAddress, token, device);

                onEnd?.Invoke();

                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("Link Device", e);
            }
            return false;
        }

        public void turnOnPower()
        {
            PowerState = true;
            setDevice("TurnOn", new JSONBondBridgeNull());
        }

        public void turnOffPower()
        {
            PowerState = false;
            setDevice("TurnOff", new JSONBondBridgeNull());
        }

        public void togglePower()
        {
            // The flip uses the cached PowerState and is not read back from the device after
            // TogglePower.
            PowerState = !PowerState;
            setDevice("TogglePower", new JSONBondBridgeNull());
        }

    }


}
