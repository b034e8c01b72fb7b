/*
 * Wraps a switch-domain entity as a relay. establishObject and ManageState copy snapshots into
 * State, isOn and isAvailable through SwitchStateOrigen, and they report exceptions through
 * onException rather than throwing. SwitchOn, SwitchOff and SwitchToggle post turn_on, turn_off or
 * toggle through Keeper cast to CPLLCHA, and setClose and setOpen map onto SwitchOn and SwitchOff.
 * An HAOutlet can be built from an instance of this class.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;
using SOLNOTEC.Membership;

namespace SOLNOTEC.Device.HomeAssistant {
    public class HASwitch : SOLNOTECRelayDevice,IHAEntityState{
        /// <summary>
        /// Keeper, which the command methods post through, is not set here and must be assigned
        /// before any of them runs.
        /// </summary>
        public HASwitch(CPLLCHA owner) {
            Owner = owner;
            useSaveState = false;
        }        

        private IHAEntityState _myParent;
		private CPLLCHA _myOwner;
		private string _myDomain;
		private string _myKey;
		private HAStates _myState;

		private CPLLCHAState _myPrior;	
		private CPLLCHAState _myCurrent;

		private bool _isActive;
		private bool _Changed;
		private bool _isSubordinate;

		private Dictionary<string,IHAEntityState> _mySubStates = new Dictionary<string,IHAEntityState>();	

		public IHAEntityState Parent		 	    { get { return _myParent; } 		set { _myParent 		= value;} }
		public CPLLCHA  Owner						{ get { return _myOwner; } 		    set { _myOwner 			= value;} }
		public string 	Domain						{ get { return _myDomain; } 		set { _myDomain 		= value;} }
		public string 	Key							{ get { return _myKey; } 			set { _myKey 			= value;} }
		public HAStates State						{ get { return _myState; } 			set { _myState 			= value;} }
		public CPLLCHAState Prior					{ get { return _myPrior; } 			set { _myPrior 			= value;} }
		public CPLLCHAState Current					{ get { return _myCurrent; } 		set { _myCurrent 		= value;} }		
		public bool Active							{ get { return _isActive; } 		set { _isActive 		= value;} }
		public bool Changed							{ get { return _Changed; } 			set { _Changed 			= value;} }
		public bool Subordinate						{ get { return _isSubordinate; } 	set { _isSubordinate 	= value;} }
		public Dictionary<string,IHAEntityState> 
					SubStates						{ get { return _mySubStates; } 		set { _mySubStates		= value;} }

        /// <summary>
        /// The posted path is Service plus the action, for example switch/turn_off for SwitchOff.
        /// </summary>
        public string Service { get; set; } = "switch";
        public string Object { get; set; } = "switch";

        public override string ToString()
        {
            // Both the isOnline and Expected slots print isOn, the value last set by a command or
            // a snapshot.
            return String.Format("[{0}:({4})-{1}, isOnline: {2}, State: {3}, Expected: {5}]", Object, Name, isOn, State, ID, isOn);
        }
		public override void setClose()
		{
			SwitchOn();
		}
		public override void   setOpen()
		{
			SwitchOff();
		}
        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke(String.Format("C.P.M.M[{0}]:New State: {1}",Object, this));

                HASwitch s = (HASwitch)entity;
                // The cast sends other entity types to the catch. Changed compares only the state
                // values, so an off-to-on snapshot sets it true and an attribute-only snapshot
                // leaves it false.
                s.Changed = (entity.Current.state != entity.Prior.state);
                SwitchStateOrigen(entity.Current);
            }
            catch(Exception ex)
            {
                onException?.Invoke(Object+".ManageState", ex);
            }   
        }

        public SOLNOTECBaseDevice establishObject(CPLLCHAState js)
        {
            try{
                onConsole?.Invoke(Object+".establishObject: Entity: "+ Name);
                // When friendly_name is missing, the default passed here becomes the Name.
                Name = HAExtract.getAttribute<string>(js,"friendly_name","/api/services/switch");                
                SwitchStateOrigen(js);

            }catch(Exception ex)
            {
                onException?.Invoke(Object+".establishObject: Entity: "+ Name,ex);
            }             
            return this;
        }
        private void SwitchStateOrigen(CPLLCHAState b)
        {
            State = HAExtract.getState(b);
            // Only on sets isOn, and only unavailable clears isAvailable.
            isOn = (State == HAStates.on);
            isAvailable = (State != HAStates.unavailable);
        }

        #region  Appliance methods
		public void SwitchOn()
		{
           onConsole?.Invoke(String.Format("C.P.M.M[{0}]:Method Called: {1}->SwitchON",Object,this));

           ((CPLLCHA)Keeper).postService(Service+"/turn_on",new CPLLCHApostState(this));
           // isOn follows the request, not a reply, until the next ManageState; if postService
           // throws, isOn is left as it was.
           isOn = true;
		}
		public void SwitchOff()
		{
			onConsole?.Invoke(String.Format("C.P.M.M[{0}]:Method Called: {1}->SwitchOFF",Object,this));

            ((CPLLCHA)Keeper).postService(Service+"/turn_off",new CPLLCHApostState(this));
            isOn = false;
		}
		public void SwitchToggle()
		{
			onConsole?.Invoke(String.Format("C.P.M.M[{0}]:Method Called: {1}->Method Called: ToggleSwitch",Object,this));

            ((CPLLCHA)Keeper).postService(Service+"/toggle",new CPLLCHApostState(this));
            // The local flag is flipped from its last known value, so a stale isOn gives a stale
            // result until the next snapshot.
            isOn = !isOn;
		}
		#endregion
    }
}
