/*
 * Follows a zone entity as a relay whose on state comes from a numeric state value rather than
 * from the on and off words the switches use. establishObject applies the first snapshot under a
 * Zone: prefixed name, and ManageState applies later snapshots. Both reach SwitchStateOrigen and
 * send exceptions to onException. Nothing here posts commands.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;

namespace SOLNOTEC.Device.HomeAssistant {
    public class HAZone : SOLNOTECRelayDevice,IHAEntityState{
        public HAZone(CPLLCHA owner) {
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
            return String.Format("[{0}:({4})-{1}, isOnline: {2}, State: {3}]", "zone", Name, isOn, State, ID);
        }
		public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke("C.P.M.M["+Name+"]:New State: ");

                // A non-zone entity fails the cast and the catch reports it. Changed compares the
                // raw state values, so going from 1 to 2 counts as changed even though isOn stays
                // true.
                HAZone s = (HAZone)entity;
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
                onConsole?.Invoke("C.P.M.M[HAZone]: Entity: "+ Name);
                // The prefix is always added, so a missing friendly_name yields just "Zone:".
                Name = "Zone:" + HAExtract.getAttribute<string>(js,"friendly_name",string.Empty);                
                SwitchStateOrigen(js);

            }catch(Exception ex)
            {
                onException?.Invoke("C.P.M.M[HAZone]: Entity: "+ Name,ex);
            }             
            return this;
        }
        private void SwitchStateOrigen(CPLLCHAState b)
        {
            // The state must convert to an integer. A state of 2 gives isOn true and 0 gives isOn
            // false. A value that does not convert throws, and the calling method's catch reports
            // it before isOn or State change.
            int _Value = Convert.ToInt32(b.state);
            isOn = (_Value != 0)? true:false;
            // State is rebuilt from isOn, so only on or off is stored here, never the raw number.
            State = isOn? HAStates.on : HAStates.off;
            isAvailable = (State != HAStates.unavailable);
            onConsole?.Invoke(String.Format("C.P.M.M[{0}-{1}]:Method Called: ToogleRelay. State: {3}","zone",Name,isOn, State)); 
        }
    }
}
