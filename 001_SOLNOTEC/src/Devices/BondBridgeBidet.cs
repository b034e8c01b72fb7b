/*
 * Specialises BondBridge for a bidet. Its Link override runs the base link and then the device,
 * command, state and properties queries in turn, and the power methods send named actions through
 * setDevice.
 */
using System;
using System.Net.Http;

using SOLNOTEC.Support;
using Crestron.SimplSharp;

namespace SOLNOTEC.Devices{
    public class BondBridgeBidet : BondBridge{
        public BondBridgeBidet() { }
        
        public Boolean                                  PowerState { get; set; }
        
        public override Boolean Link(String httpAddress, String token, String device){
            try{ 
                this.onConsole?.Invoke("BondBridge Link Bidet " +
                httpAddress + ":" + "***" + ":" + device);
                // Each step returns false on failure without raising onEnd, so onEnd marks only a
                // fully completed link.
                if(!base.Link(httpAddress, token, device)){ return false; }
                
                if(!this.getDevice(httpAddress, token, device)){ return false; }
                if(!this.getDeviceCommands(httpAddress, token, device)){ return false; }
                
                // If the bridge sends no actions list, Contains throws and the catch returns
                // false.
                this.TurnOn = this.Actions.Contains("TurnOn");
                this.TurnOff = this.Actions.Contains("TurnOff");
                
                var state = getDeviceState<JSONBondBridgeBidetState>();
                if(state == null){ return false; }
                
                // A power value of 1 means on; any other value reads as off.
                this.PowerState = state.power == 1;
                
                var props = this.getDeviceProperties(httpAddress, token, device);
                
                this.onEnd?.Invoke();
                return true;
            }
            catch(Exception e){ this.onException?.Invoke("Link Bidet", e); }
            return false;
        }
        
        /// <summary>
        /// PowerState changes before the request is sent and is not restored if setDevice reports
        /// an error.
        /// </summary>
        public void turnOnPower(){
            this.PowerState = true;
            setDevice("TurnOn", new JSONBondBridgeNull());
        }
        public void turnOffPower(){
            this.PowerState = false;
            setDevice("TurnOff", new JSONBondBridgeNull());
        }
        public void togglePower(){
            this.PowerState = !this.PowerState;
            setDevice("TogglePower", new JSONBondBridgeNull());
        }
    }
}
