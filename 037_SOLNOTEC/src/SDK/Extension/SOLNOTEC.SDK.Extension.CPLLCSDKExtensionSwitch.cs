using System;
using System.Collections.Generic;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{	
public class CPLLCSDKExtensionSwitch
{
	#region callbacks
	public Action<string> onConsole;
	public Action<string, Exception> onException;
	#endregion

	/// <summary>
	/// this is the parent class of the driver
	/// </summary>
	private ICPLLCOwner owner;
	/// <summary>
	/// type of lighting
	/// </summary>
	private string switchBase;
	/// <summary>
	/// callback that carries out the switching
	/// </summary>
	private handleSwitch switchImplementation;
	/// <summary>
	/// if ture theSwitch is available on thie lighting
	/// </summary>
	private bool needsSwitch;
	/// <summary>
	/// controls the switch icon in the UI Light Control
	/// </summary>
	private string propIconToggle;
	/// <summary>
	/// controls the switch label in the UI Light Control
	/// </summary>
	private string propLabelToggle;
	/// <summary>
	/// controls the switch visibilty in the UI Light Control
	/// </summary>
	private string propVisibleToggle;
	/// <summary>
	/// action to Call the driver with switchOn
	/// </summary>
	private string actionOn;
	/// <summary>
	/// action to Call the driver with switchOff
	/// </summary>
	private string actionOff;
	/// <summary>
	/// action to Call the driver with switchToggle
	/// </summary>
	private string actionToggle;
	/// <summary>
	/// gui level action to toggle the switch
	/// </summary>
	private string actionUiToggle;
	/// <summary>
	/// event to notify the UI that a switch has been turned on
	/// </summary>
	private string eventOn;
	/// <summary>
	/// event to notify the UI that a switch has been turned off
	/// </summary>
	private string eventOff;
	/// <summary>
	/// indicates a switch response off (false) or on (true)
	/// </summary>
	private bool switchState;
	/// <summary>
	/// track the value of the switch event
	/// </summary>
	private int switchEvent;

	/// <summary>
	/// The callback passed as func receives the requested on/off value and returns the resulting
	/// state, which becomes the tracked switch state.
	/// </summary>
	public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, bool needsSwitch, bool currentState, handleSwitch func)
	{
		setOwner(owner);
		setSwitchBase(switchType);
		setSwitchImplementation(func);
		setNeedsSwitch(needsSwitch);
		setSwitchState(currentState);
		// Every name below is built from the switch type, so two switches with the same type share
		// the same owner properties, actions and events.
		this.prIconToggle = "prToggleIcon" + getSwitchBase() + "Group";
		this.prLabelToggle = "prToggleLabel" + getSwitchBase() + "Group";
		this.prVisibleToggle = "prToggleVisible" + getSwitchBase() + "Group";
		this.acOn = "acToggle" + getSwitchBase() + "GroupOn";
		this.acOff = "acToggle" + getSwitchBase() + "GroupOff";
		this.acToggle = "acToggle" + getSwitchBase() + "Group";
		// The UI toggle and both event names use the lowercased type while the other names keep
		// its casing, so the panel layout must match each casing as built here.
		this.acUiToggle = "acUiToggle" + getSwitchBase().ToLower() + "Group";
		this.evOn = "onSwitch" + getSwitchBase().ToLower() + "GroupOn";
		this.evOff = "onSwitch" + getSwitchBase().ToLower() + "GroupOff";
	}

	private ICPLLCOwner getOwner()
	{
		return owner;
	}

	private void setOwner(ICPLLCOwner value)
	{
		owner = value;
	}

	private string getSwitchBase()
	{
		return switchBase;
	}

	private void setSwitchBase(string value)
	{
		switchBase = value;
	}

	private handleSwitch getSwitchImplementation()
	{
		return switchImplementation;
	}

	private void setSwitchImplementation(handleSwitch value)
	{
		switchImplementation = value;
	}

	private bool isSwitchNeeded()
	{
		return needsSwitch;
	}

	private void setNeedsSwitch(bool value)
	{
		needsSwitch = value;
	}

	/// <summary>
	/// controls the switch icon in a UI light Control
	/// </summary>
	public string prIconToggle
	{
		get { return this.propIconToggle; }
		set { this.propIconToggle = value; }
	}

	/// <summary>
	/// controls the switch label in the UI Light Control
	/// </summary>
	public string prLabelToggle
	{
		get { return this.propLabelToggle; }
		set { this.propLabelToggle = value; }
	}

	/// <summary>
	/// controls the switch visibilty in the UI Light Control
	/// </summary>
	public string prVisibleToggle
	{
		get { return this.propVisibleToggle; }
		set { this.propVisibleToggle = value; }
	}

	/// <summary>
	/// action to Call the driver with switchOn
	/// </summary>
	public string acOn
	{
		get { return this.actionOn; }
		set { this.actionOn = value; }
	}

	/// <summary>
	/// action to Call the driver with switchOff
	/// </summary>
	public string acOff
	{
		get { return this.actionOff; }
		set { this.actionOff = value; }
	}

	/// <summary>
	/// action to Call the driver with switchToggle
	/// </summary>
	public string acToggle
	{
		get { return this.actionToggle; }
		set { this.actionToggle = value; }
	}

	/// <summary>
	/// gui level action to toggle the switch
	/// </summary>
	public string acUiToggle
	{
		get { return this.actionUiToggle; }
		set { this.actionUiToggle = value; }
	}

	/// <summary>
	/// event to notify the UI that a switch has been turned on
	/// </summary>
	public string evOn
	{
		get { return this.eventOn; }
		set { this.eventOn = value; }
	}

	/// <summary>
	/// event to notify the UI that a switch has been turned off
	/// </summary>
	public string evOff
	{
		get { return this.eventOff; }
		set { this.eventOff = value; }
	}

	/// <summary>
	/// injects the property used to control the UI light control
	/// This will override the default switch icons and lables with
	/// specialized ones so it fits the need of the driver
	/// </summary>
	public void establishSwitchProperties()
	{		
		// Creates the icon, label and visibility properties only when the switch is needed;
		// initializeUI and updateUI cast these entries later, so this must run first.
		onConsole?.Invoke("establishSwitchProperties");

		//if there is not a switch support leave
		if (!isSwitchNeeded()) 
			return;

	    //establish the default switch properties
		getOwner().Properties[this.prIconToggle] = new SOLNOTECProperty<string>(getOwner().Entity, this.prIconToggle, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);

	    //establish the default switch properties
		getOwner().Properties[this.prLabelToggle] = new SOLNOTECProperty<string>(getOwner().Entity, this.prLabelToggle, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);

	    //establish the default switch properties
		getOwner().Properties[this.prVisibleToggle] = new SOLNOTECProperty<bool>(getOwner().Entity, this.prVisibleToggle, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);
	}

	private bool getSwitchState()
	{
		return switchState;
	}

	private void setSwitchState(bool value)
	{
		switchState = value;
	}

	/// <summary>
	/// injects the actions used to control the UI Light control
	/// </summary>
	public void establishSwitchActions()
	{		
		// The check on acOn guards all three system actions together, so a second call does not
		// attach the handlers twice.
		onConsole?.Invoke("establishSwitchActions");

		//if there is not a switch support leave
		if (!isSwitchNeeded()) 
			return;
		
		//check to see if the action is already there and if not create it
		if (!getOwner().Actions.ContainsKey(this.acOn))
		{
			// The on and off actions both pass the same second argument, so they differ only by
			// the handler that runs.
			SOLNOTECAction.SQ (getOwner().Entity, getOwner().Actions, this.acOn,  getSwitchBase() + "SwitchOn").onExecuted += Switch_onExecutedTrueFalse;
			SOLNOTECAction.SQ (getOwner().Entity, getOwner().Actions, this.acOff, getSwitchBase() + "SwitchOn").onExecuted += Switch_onExecutedFalse;
			SOLNOTECAction.SQ (getOwner().Entity, getOwner().Actions, this.acToggle, getSwitchBase() + "SwitchGroup").onExecuted += Switch_onExecutedToggle;			
		}

		//check to see if the action is already there and if not create it
		if (!getOwner().Actions.ContainsKey(this.acUiToggle))
		{
			// The UI toggle is guarded separately and may be created even when the system actions
			// already exist.
			SOLNOTECAction.UI (getOwner().Entity, getOwner().Actions, this.acUiToggle).onExecuted += Group_onExecutedToggle;
		}
	}

	/// <summary>
	/// injects the events used to control the UI Light control
	/// </summary>
	public void establishSwitchEvents()
	{		
		// The second argument logs whether the events exist already, which is what causes the
		// early return below.
		onConsole?.Invoke($"establishSwitchEvents {isSwitchNeeded()} {getOwner().Events.ContainsKey(this.evOff)}");

		//if there is not a switch support leave
		if (!isSwitchNeeded() || getOwner().Events.ContainsKey(this.evOff)) 
			return;
		
		//check to see if the event is already there and if not create it
		if (getOwner().Events.ContainsKey(this.evOff)) 
			return;
	
		// Only evOff is checked before both events are created, so evOff and evOn must always be
		// registered together.
		getOwner().Events[this.evOff] = new SOLNOTECEvent (getOwner().Entity, this.evOff, getSwitchBase() + "GroupOff", enabled: true);
		getOwner().Events[this.evOn] =  new SOLNOTECEvent (getOwner().Entity, this.evOn, getSwitchBase() + "GroupOn", enabled: true);
	}

	private int getSwitchEvent()
	{
		return switchEvent;
	}

	private void setSwitchEvent(int value)
	{
		switchEvent = value;
	}

	/// <summary>
	/// A trigger fires only on a change: switchEvent is 1 after on and 2 after off, and starts at 0
	/// so the first call always fires.
	/// </summary>
	public void switchEventOn()
	{
		if (getSwitchEvent() != 1)
		{
			// Throws if establishSwitchEvents has not created the event, which it skips when the
			// switch is not needed.
			getOwner().Events[this.evOn].Trigger();
		}

		setSwitchEvent(1);
	}

	public void switchEventOff()
	{
		if (getSwitchEvent() != 2)
		{
			getOwner().Events[this.evOff].Trigger();
		}

		setSwitchEvent(2);
	}

	/// <summary>
	/// Like updateUI this returns when no switch is needed; otherwise the visibility and label
	/// properties must exist before it is called.
	/// </summary>
	public void initializeUI()
	{
		onConsole?.Invoke("initializeUI " + getSwitchBase());

		//if there is not a switch support leave
		if (!isSwitchNeeded()) 
			return;

		//because driver is statred up there is no reason not to go ahead and spit out all the properties for the
		//UI light control when the driver starts up
		((SOLNOTECProperty<bool>)getOwner().Properties[this.prVisibleToggle]).Value = isSwitchNeeded();
		((SOLNOTECProperty<string>)getOwner().Properties[this.prLabelToggle]).Value =  getSwitchBase() ?? string.Empty;		
	}

	/// <summary>
	/// Only the icon changes here, based on the tracked state; the visibility and label set in
	/// initializeUI are left as they are.
	/// </summary>
	public void updateUI()
	{
		onConsole?.Invoke($"updatedUI {getSwitchState()}");

		//if there is not a switch support leave
		if (!isSwitchNeeded()) 
			return;

		((SOLNOTECProperty<string>)getOwner().Properties[this.prIconToggle]).Value = getSwitchState() ? "icCheckRegular" : "icCloseLargeRegular";
	}

	/// <summary>
	/// when the switch on action comes from the system turn the driver plugin on
	/// </summary>
	private void Switch_onExecutedTrueFalse(string path, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
	{
		setSwitchState(getSwitchImplementation().Invoke(true));
	}

	/// <summary>
	/// when the switch off action comes from the system turn the driver plugin off
	/// </summary>
	private void Switch_onExecutedFalse(string path, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
	{
		setSwitchState(getSwitchImplementation().Invoke(false));
	}

	/// <summary>
	/// when the switch toggle action comes from the system toggle the driver plugin
	/// </summary>
	private void Switch_onExecutedToggle(string path, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
	{
		// The toggle sends the negated tracked state, so it stays correct only while switchState
		// reflects what the callback last returned.
		setSwitchState(getSwitchImplementation().Invoke(!getSwitchState()));
	}

	/// <summary>
	/// when the UI toggle action comes from the system toggle the driver plugin
	/// </summary>
	private void Group_onExecutedToggle(string path, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
	{
		setSwitchState(getSwitchImplementation().Invoke(!getSwitchState()));
	}
}
}
