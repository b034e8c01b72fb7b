/*
 * One device found by BondBridge.findDevices: its bridge id, name and mapped type, printed by
 * ToString as e.g. "ab12-Kitchen-fan".
 */
using System;
using System.Net.Http;

using SOLNOTEC.Support;
using Crestron.SimplSharp; 

namespace SOLNOTEC.Devices{ 
    public class BondBridgeEntry{
        public String                   ID              { get; set; }
        public String                   Name            { get; set; }
        public BondBridgeDeviceTypes    Type            { get; set; }
        
        public override String ToString(){
            return String.Format("{0}-{1}-{2}", ID, Name, Type);
        }
    }
}
