/*
 * Tracks a person entity as a relay device whose isOn is true only while the state is home.
 * establishObject sets a prefixed name and the first state, and ManageState applies later
 * snapshots. Both go through SwitchStateOrigen and report exceptions through onException. There
 * are no command methods, so nothing here posts to the owner.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;

namespace SOLNOTEC.Device.HomeAssistant {
    public class HAPerson : SOLNOTECRelayDevice,IHAEntityState{
        public HAPerson(CPLLCHA owner) {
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

        
        public override string ToString()
        {
            // Arguments are indexed, not positional: {4} is the ID, and the isOnline slot shows
            // isOn, that is, whether the state is home.
            return String.Format("[{0}:({4})-{1}, isOnline: {2}, State: {3}]", "person", Name, isOn, State, ID);
        }
		public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke("C.P.M.M["+Name+"]:New State: ");

                // A non-person entity fails the cast and the catch reports it. Otherwise Changed
                // is set on that entity and the state fields are set on this one from
                // entity.Current; Current and Prior must both be filled already.
                HAPerson s = (HAPerson)entity;
                s.Changed = (entity.Current.state != entity.Prior.state);
                SwitchStateOrigen(entity.Current);
            }
            catch(Exception ex)
            {
                onException?.Invoke("C.P.M.M[o].exception", ex);
            }   
        }

        public SOLNOTECBaseDevice establishObject(CPLLCHAState js)
        {
            try{
                onConsole?.Invoke("C.P.M.M[HAPerson]: Entity: "+ Name);
                // The prefix is always added, so a missing friendly_name yields the name "Person:"
                // from the empty default.
                Name = "Person:" + HAExtract.getAttribute<string>(js,"friendly_name",string.Empty);                
                SwitchStateOrigen(js);

            }catch(Exception ex)
            {
                onException?.Invoke("C.P.M.M[HAPerson]: Entity: "+ Name,ex);
            }             
            return this;
        }
        private void SwitchStateOrigen(CPLLCHAState b)
        {
            State = HAExtract.getState(b);
            // Only home counts as on, so any other state gives isOn false, while isAvailable stays
            // true unless the state is unavailable.
            isOn = (State == HAStates.home);
            isAvailable = (State != HAStates.unavailable);
            onConsole?.Invoke(String.Format("C.P.M.M[{0}-{1}]:Method Called: ToogleRelay. State: {3}","person",Name,isOn, State)); 
        }
    }
}
