/*
 * Holds one named bridge command: its action, argument and a hidden flag. ToString prints e.g.
 * "N:Fan  A:SetSpeed  AG:3  H:False".
 */
using System;
using System.Net.Http;

using SOLNOTEC.Support;
using Crestron.SimplSharp;


namespace SOLNOTEC.Devices{ 
    public class BondBridgeCommands{
        public String	Name	{ get; set; }
        public String	Action	{ get; set; }
        public Object	Argument{ get; set; }
        public Boolean	Hidden	{ get; set; }
        
        public override String ToString(){
            return String.Format("N:{0}  A:{1}  AG:{2}  H:{3}", Name, Action, Argument, Hidden);
        }
    }
}
