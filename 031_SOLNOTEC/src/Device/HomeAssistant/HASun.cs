/*
 * Mirrors a sun entity into the sun device fields: SwitchStateOrigen turns each snapshot into
 * State, isDaylight, isRising, elevation, azimuth and isAvailable. establishObject applies the
 * first snapshot under a prefixed name. ManageState applies later snapshots and then raises
 * newCycle when the state changes to anything other than above_horizon. Exceptions in both paths
 * go to onException.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;

namespace SOLNOTEC.Device.HomeAssistant {
    public class HASun : SOLNOTECSunDevice,IHAEntityState{
        public HASun(CPLLCHA owner) {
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
            return String.Format("[{0}:({4})-{1}, isOnline: {2}, State: {3}]", "Sun", Name, isOn, State, ID);
        }
		
        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke("C.P.M.M["+Name+"]:New State: ");

                // Another entity type fails this cast, and the catch reports it before any field
                // changes.
                HASun s = (HASun)entity;
                s.Changed = (entity.Current.state != entity.Prior.state);
                SwitchStateOrigen(entity.Current);
                // This runs after SwitchStateOrigen, so State already holds the new value. For
                // example, above_horizon to below_horizon gives true, below_horizon to
                // above_horizon gives false, and an unchanged state gives false. The & evaluates
                // both sides, and if an earlier step throws, newCycle keeps its previous value.
                newCycle = ((entity.Current.state != entity.Prior.state) & (State != HAStates.above_horizon))?true:false;
            }
            catch(Exception ex)
            {
                onException?.Invoke("C.P.M.M[o].exception", ex);
            }   
        }

        public SOLNOTECBaseDevice establishObject(CPLLCHAState js)
        {
            try{
                onConsole?.Invoke("C.P.M.M[HASun]: Entity: "+ Name);
                // A missing friendly_name leaves the name as just "Sun:".
                Name = "Sun:" + HAExtract.getAttribute<string>(js,"friendly_name",string.Empty);                
                SwitchStateOrigen(js);

            }catch(Exception ex)
            {
                onException?.Invoke("C.P.M.M[HASun]: Entity: "+ Name,ex);
            }             
            return this;
        }
        private void SwitchStateOrigen(CPLLCHAState b)
        {
            State           = HAExtract.getState(b);
            // Attributes are read with the defaults passed to getAttribute: rising false, and
            // elevation and azimuth 0.
            isRising        = HAExtract.getAttribute<bool>(b,"rising",false);
            // isDaylight follows the state alone, not elevation, so it flips only when the state
            // changes to or from above_horizon.
            isDaylight      = (State == HAStates.above_horizon)?true:false;
            elevation       = HAExtract.getAttribute<double>(b,"elevation",default(double));
            azimuth         = HAExtract.getAttribute<double>(b,"azimuth",default(double));
            isAvailable     = (State != HAStates.unavailable);
            onConsole?.Invoke(String.Format("C.P.M.M[{0}-{1}]:Method Called: [{2}],isDaylight: [{3}],isRising: [{4}],Elevation: [{5}],Azimuth: [{6}]","Sun",Name,State,isDaylight,isRising,elevation,azimuth)); 
        }
    }
}
