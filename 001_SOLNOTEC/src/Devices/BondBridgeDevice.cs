/*
 * Connects to one generic device and keeps a local power flag for it. Link runs base.Link,
 * getDevice and getDeviceCommands in order and stops with false at the first step that fails. It
 * then reads TurnOn and TurnOff support from Actions and takes the power value from a
 * JSONBondBridgeGenericState. Exceptions go to onException rather than to the caller. Each power
 * method changes PowerState before it calls setDevice with an action name and an empty
 * JSONBondBridgeNull argument.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace SOLNOTEC.Devices
{
    public class BondBridgeDevice : BondBridge
    {
        public BondBridgeDevice() { }

        public Boolean PowerState { get; set; }
 

        public override Boolean Link(String httpAddress, String token, String device)
        {
            try
            {
                onConsole?.Invoke("Link Device " + httpAddress + ":" + device);

                if (!base.Link(httpAddress,token,device)) return false;

                // get the device info
                if (!getDevice(httpAddress,token,device)) return false;

                // get the device commands
                if (!getDeviceCommands(httpAddress, token, device)) return false;


                TurnOn = Actions.Contains("TurnOn");
                TurnOff = Actions.Contains("TurnOff");

                // boolean action sets
                JSONBondBridgeGenericState generic = getDeviceState<JSONBondBridgeGenericState>();
                if (generic == null) return false;
                // Only a reported power value of exactly 1 counts as on; 0 or any other number
                // leaves PowerState false.
                PowerState = generic.power == 1;

                JSONBondBridgeProperties properties = getDeviceProperties(httpAddress, token, device);

                // onEnd is reached only after every lookup above has succeeded, so a failed link
                // never raises it.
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
            // The flip works from the cached flag and is not read back from the device, so it is
            // correct only if PowerState already matched the device.
            PowerState = !PowerState;
            setDevice("TogglePower", new JSONBondBridgeNull());
        }

    }
}
