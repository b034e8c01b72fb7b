using System;
using System.Collections.Generic;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
/// <summary>
/// A panel button whose names come from buttonType with spaces removed, so a type of "Off Timer"
/// gives prOffTimerIcon.
/// </summary>
public class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
{
	#region callbacks
	/// <summary>
	/// signal that the button was pressed
	/// </summary>
	public Action onButtonPressed;
	#endregion

	/// <summary>
	/// root name for all variables
	/// </summary>
	private string buttonType;
	private string propIcon;
	private string propText;
	private string propVisible;
	private string propEnable;
	private string acCommand;

	private string acUiCommand;
	private string evEvent;

	private bool supportsVisible;
	private bool supportsEnable;

	public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, string buttonType, bool isNeeded = true)
	{
		setOwner(owner);
		setIsNeeded(isNeeded);
		//establish names of needed commands
		setButtonType(buttonType);

		//cleanup names, removing spaces
		string buttonName = CPLLCSDKUIX.uiRemoveSpaces(getButtonType());

		prIcon = "pr" + buttonName + "Icon";
		prText = "pr" + buttonName + "Label";
		prVisible = "pr" + buttonName + "Visible";
		prEnable = "pr" + buttonName + "Enable";
		caUiCommand = "acUi" + buttonName;
		// The command name starts with "pr" like the properties, but it is registered as the UI
		// action and placed in the layout as the button's action.
		caCommand = "pr" + buttonName;
		ceEvent = "onUi" + buttonName;
	}

	private string getButtonType()
	{
		return buttonType;
	}

	private void setButtonType(string value)
	{
		buttonType = value;
	}

	public string prIcon
	{
		get { return this.propIcon; }
		set { this.propIcon = value; }
	}

	public string prText
	{
		get { return this.propText; }
		set { this.propText = value; }
	}

	public string prVisible
	{
		get { return this.propVisible; }
		set { this.propVisible = value; }
	}

	public string prEnable
	{
		get { return this.propEnable; }
		set { this.propEnable = value; }
	}

	public string caCommand
	{
		get { return this.acCommand; }
		set { this.acCommand = value; }
	}

	public string caUiCommand
	{
		get { return this.acUiCommand; }
		set { this.acUiCommand = value; }
	}

	public string ceEvent
	{
		get { return this.evEvent; }
		set { this.evEvent = value; }
	}

	public override void establishProperties()
	{		
		onConsole?.Invoke($"Button {getButtonType()} establishProperties {isNeeded()}");

		if (isNeeded())
		{
			// Icon, label and enable are created only when the button is needed; visibility is
			// always created so that initializeUI can hide it.
			Owner().Properties[prIcon] = new SOLNOTECProperty<string>(Owner().Entity, prIcon, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);
			Owner().Properties[prText] = new SOLNOTECProperty<string>(Owner().Entity, prText, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);	
			Owner().Properties[prEnable] = new SOLNOTECProperty<bool>(Owner().Entity, prEnable, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);	
		}

		//injects the register button property into the Core state
		Owner().Properties[prVisible] = new SOLNOTECProperty<bool>(Owner().Entity, prVisible, null, null, null, null, isTesting: false, traceIn: true, traceOut: false);
	}

	/// <summary>
	/// inject the actions
	/// </summary>
	public void establishActions(bool hasActions = true)
	{
		onConsole?.Invoke($"Button {getButtonType()} establishActions {isNeeded()} {caCommand} {caUiCommand}");
		if (!isNeeded()) return;

		setUsesActions(hasActions);

		// Each action is removed before it is added again, so calling this more than once replaces
		// the handlers rather than adding to them.
		SOLNOTECAction.Remove (Owner().Entity, Owner().Actions, caUiCommand);
		if (usesActions())
		{
			SOLNOTECAction.SQ (Owner().Entity, Owner().Actions, caUiCommand, getButtonType() + "ButtonUiGroup").onExecuted += SqButton_onExecuted;
		}

		SOLNOTECAction.Remove (Owner().Entity, Owner().Actions, caCommand);
		SOLNOTECAction.UI (Owner().Entity, Owner().Actions, caCommand).onExecuted += UiButton_onExecuted;
	}


	/// <summary>
	/// the command was executed when the button was pressed now continue the process by toggling the light, of off
	/// </summary>
	private void handleButtonPressedCallback()
	{
		onConsole?.Invoke($"Button {getButtonType()} handleButtonPressedCallback {isNeeded()} {usesEvents()}");

		//propage event
		onButtonPressed?.Invoke();
		//notify the UI when the event is in use
		if (usesEvents()) Owner().Events[ceEvent].Trigger();
	}


	/// <summary>
	/// injects the register button event into the UI Connector state
	/// </summary>
	public override void establishEvents(bool useEvents=true)
	{
		onConsole?.Invoke($"Button {getButtonType()} establishEvents {isNeeded()}");

		//properties cannot be removed on shutdown so we must prevent further creation
		if (!isNeeded()) return;

		setUsesEvents(useEvents);

		// The old event is removed first so that switching useEvents to false leaves no event
		// behind.
		SOLNOTECEvent.Remove(Owner().Entity, Owner().Events, ceEvent);
		if (usesEvents()) Owner().Events[ceEvent] = new SOLNOTECEvent (Owner().Entity, ceEvent, getButtonType() + "ButtonUiEvent", enabled: true);
	}

	public void triggerEvent()
	{
		onConsole?.Invoke($"Button {getButtonType()} triggerEvent {isNeeded()}");

		//properties cannot be removed on shutdown so we must prevent further creation
		if (!isNeeded()) return;

		// Unlike the press handler, this triggers with no usesEvents check and fails if the event
		// was not created.
		Owner().Events[ceEvent].Trigger();
	}

	private bool isVisibleSupported()
	{
		return supportsVisible;
	}

	private void setHasVisible(bool value)
	{
		supportsVisible = value;
	}

	private bool isEnableSupported()
	{
		return supportsEnable;
	}

	private void setHasEnable(bool value)
	{
		supportsEnable = value;
	}

	public string createUI(int buttonNumber, int indent, bool hasVisible=true, bool hasEnable=true)
	{
		onConsole?.Invoke($"Button {getButtonType()} create ui {buttonNumber} {indent}");

		// These flags are set only here, so updateUI writes prEnable only after createUI has been
		// called with hasEnable.
		setHasEnable(hasEnable);
		setHasVisible(hasVisible); 

		return CPLLCSDKUIX.uiBeginOfLine("uiButton", indent) +
		  	   CPLLCSDKUIX.uiId($"{buttonNumber}") +
		  	   CPLLCSDKUIX.uiIcon (prIcon) +
		  	   CPLLCSDKUIX.uiLabel (prText) +
		  	   CPLLCSDKUIX.uiAction (caCommand) +
		  	   (isVisibleSupported() ? CPLLCSDKUIX.uiVisible (prVisible) : string.Empty) +
		  	   (isEnableSupported() ? CPLLCSDKUIX.uiEnabled (prEnable) : string.Empty) +
		  	   CPLLCSDKUIX.uiEndofLine(true);		  	   	
	}

	public void initializeUI(string icon, string label)
	{
		onConsole?.Invoke("initializeReset" + getButtonType() + " - ");

		//because driver is statred up there is no reason not to go ahead and spit out all the created properties for the
		//UI button
		if (isNeeded())
		{
			((SOLNOTECProperty<string>)Owner().Properties[prText]).Value = label;
			((SOLNOTECProperty<string>)Owner().Properties[prIcon]).Value = icon;
		}
		((SOLNOTECProperty<bool>)Owner().Properties[prVisible]).Value = isNeeded();
	}

	public void updateUI (string label, string Icon, bool visible= true, bool enable=true)
	{
		onConsole?.Invoke($"Button {getButtonType()} update {isNeeded()}");

		if (!isNeeded()) return;

		// Visibility and enable are written before the icon and label.
		updateUI(visible, enable);

		((SOLNOTECProperty<string>)Owner().Properties[prIcon]).Value = Icon;
		((SOLNOTECProperty<string>)Owner().Properties[prText]).Value = label;
	}

	public override void updateUI (bool visible=true, bool enable=true)
	{
		onConsole?.Invoke($"Button {getButtonType()} updateUi {isNeeded()} {visible} {enable}");

		if (!isNeeded()) return;

		((SOLNOTECProperty<bool>)Owner().Properties[prVisible]).Value = visible;
		if (isEnableSupported()) ((SOLNOTECProperty<bool>)Owner().Properties[prEnable]).Value = enable;
	}

    /// <summary>
    /// the system action of the button was executed
    /// </summary>
    /// <param name="path"></param>
    /// <param name="arguments"></param>
    private void SqButton_onExecuted(string path, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
	{
		handleButtonPressedCallback();
	}

    /// <summary>
    /// the UI action of the button was executed
    /// </summary>
    /// <param name="path"></param>
    /// <param name="arguments"></param>
    private void UiButton_onExecuted(string path, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
	{
		handleButtonPressedCallback();
	}
}
}
