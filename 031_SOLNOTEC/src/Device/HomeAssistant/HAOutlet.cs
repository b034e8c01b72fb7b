/*
 * Models a switch-domain entity as an outlet relay. establishObject fills its name and state from
 * the first state snapshot, and ManageState refreshes it from each later snapshot. Both state
 * paths end in SwitchStateOrigen, which derives State, isOn and isAvailable, and both report
 * exceptions through onException instead of throwing. OutletOn, OutletOff and OutletToggle post
 * service calls through Keeper cast to CPLLCHA and then set isOn locally. The relay's setClose and
 * setOpen map onto OutletOn and OutletOff.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;
using SOLNOTEC.Membership;

namespace SOLNOTEC.Device.HomeAssistant {
    public class HAOutlet : SOLNOTECRelayDevice,IHAEntityState{
        /// <summary>
        /// Keeper is not set here, and the command methods post through Keeper rather than Owner,
        /// so Keeper has to be assigned before any of them runs.
        /// </summary>
        public HAOutlet(CPLLCHA owner) {
            Owner = owner;
            useSaveState = false;
            isDevice = true;
        }        

        /// <summary>
        /// Builds an outlet from an existing switch by copying its identity, keeper, owner, domain,
        /// parent, name and on state. Later commands are posted through the copied Keeper, so it must be a
        /// CPLLCHA.
        /// </summary>
        public HAOutlet(HASwitch s){
            ID 					= s.ID;
			Keeper 				= s.Keeper;
			Manufacturer 		= s.Manufacturer;
			Model 				= s.Model;
			Parent     			= s.Parent;
			Name				= s.Name;
			// State, Key, Prior and Current are not copied, so State stays at its default until
			// establishObject or ManageState runs.
			isOn 				= s.isOn;
			Owner 				= s.Owner;
			Domain 				= s.Domain;
			isDevice 			= s.isDevice;
            useSaveState        = false;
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
        /// Service forms the posted path and Object only labels logs and ToString, so an outlet
        /// posts switch/turn_on while logging itself as outlet.
        /// </summary>
        public string Service { get; set; } = "switch";
        public string Object { get; set; } = "outlet";

        public override string ToString()
        {
            return String.Format("[{0}:({4})-{1}, isOnline: {2}, State: {3}]", Object, Name, isOn, State, ID);
        }
		public override void setClose()
		{
			OutletOn();
		}
		public override void   setOpen()
		{
			OutletOff();
		}
        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke(String.Format("C.P.M.M[{0}]:New State: {1}",Object, this));

                // Any other entity type fails this cast, and the catch reports it before Changed
                // or the state fields are touched.
                HAOutlet s = (HAOutlet)entity;
                // Only the state values are compared, so an off-to-on snapshot sets Changed true
                // and a snapshot that changes attributes alone leaves it false.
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
                // If getAttribute throws, Name keeps its old value, the state is not read, and the
                // half-filled instance is still returned.
                Name = HAExtract.getAttribute<string>(js,"friendly_name","Outlet");                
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
            // Only on gives isOn true and only unavailable gives isAvailable false, so an off
            // snapshot yields isOn false and isAvailable true.
            isOn = (State == HAStates.on);
            isAvailable = (State != HAStates.unavailable);
        }

        #region  Appliance methods
		public void OutletOn()
		{
           onConsole?.Invoke(String.Format("C.P.M.M[CPLLCHASwitch]:Method Called: {0}->SwitchON",this));

           ((CPLLCHA)Keeper).postService(Service+"/turn_on",new CPLLCHApostState(this));
           // isOn is set after the post and without waiting for a reply, so it shows the request
           // until the next ManageState replaces it; if postService throws, isOn is left
           // unchanged.
           isOn = true;
		}
		public void OutletOff()
		{
			onConsole?.Invoke(String.Format("C.P.M.M[CPLLCHASwitch]:Method Called: {0}->SwitchON",this));

            ((CPLLCHA)Keeper).postService(Service+"/turn_off",new CPLLCHApostState(this));
            isOn = false;
		}
		public void OutletToggle()
		{
			onConsole?.Invoke(String.Format("C.P.M.M[CPLLCHASwitch]:Method Called: {0}->SwitchON",this));

            ((CPLLCHA)Keeper).postService(Service+"/toggle",new CPLLCHApostState(this));
            isOn = !isOn;
		}
		#endregion
    }
}
