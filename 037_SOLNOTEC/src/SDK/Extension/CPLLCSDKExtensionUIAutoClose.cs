using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
/// <summary>
/// Pairs a timeout slider with a button; pressing the button starts a countdown that changes the
/// label every second and calls onTimerExpiration when it reaches zero.
/// </summary>
public class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
{
	#region GENERIC CONNECTIONS
	/// <summary>
	/// callback event for control needing the container to perform an action
	/// </summary>
	public Action onTimerExpiration;
	public Action onButtonPressed;
	#endregion

	/// <summary>
	/// root for all names
	/// </summary>
	private string controlType;

	/// <summary>
	/// text for the label of the button and the timer
	/// </summary>
	private string displayName;

	/// <summary>
	/// name of the icon of the button
	/// </summary>
	private string iconName;

	/// <summary>
	/// track state (internal)
	/// </summary>
	private bool running;

	private CPLLCSDKExtensionUISlider<long> uiTimer;
	private CPLLCSDKExtensionUIButton uiReset;
	private long remainingTime;
	private SOLNOTECTimer timer;

	/// <summary>
	/// The slider and button are created here, but their callbacks are connected only when Link is
	/// called.
	/// </summary>
	public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, string buttonType, bool isNeeded = true)
	{
		setOwner(owner);
		setIsNeeded(isNeeded);
		setControlType(buttonType);

		setDisplayName(name: $"{buttonType} Timer");
		setUiTimer (new CPLLCSDKExtensionUISlider<long>(owner, "prTimeout", "prTimeout", this.isNeeded()));
		setUiReset (new CPLLCSDKExtensionUIButton (Owner(), getDisplayName(), this.isNeeded()));
	}

	private string getControlType()
	{
		return controlType;
	}

	private void setControlType(string value)
	{
		controlType = value;
	}

	/// <summary>
	/// get the text of the label
	/// </summary>
	private string getDisplayName()
	{
		return displayName;
	}

	/// <summary>
	/// set the text of the label
	/// </summary>
	/// <param name="name"></param>
	private void setDisplayName(string name)
	{
		displayName = name;
	}

	/// <summary>
	/// get the name of the icon
	/// </summary>
	private string getIconName()
	{
		return iconName;
	}

	/// <summary>
	/// set the name of the icon
	/// </summary>
	/// <param name="icon"></param>
	private void setIconName(string icon)
	{
		iconName = icon;
	}

	/// <summary>
	/// track state
	/// </summary>
	public bool isRunning
	{
		get { return this.running; }
		set { this.running = value; }
	}

	/// <summary>
	/// manual connect (driver is not linked during load) must be able
	/// to know it will recieve references
	/// </summary>
	public override void Link(bool isTesting = false)
	{	
		onConsole?.Invoke($"AutoClose {getControlType()} link {isNeeded()} {isTesting}");

		//set the link
		setTesting(isTesting);

        //supply the callbacks so the driver can send messages
		if (this.isTesting()) getUiTimer().onConsole += onConsole;
		// Exception callbacks are always passed on, while console logging is passed to the
		// children only in testing mode.
		getUiTimer().onException += onException;

		//supply the callbacks so the driver can send messages
		if (this.isTesting()) getUiReset().onConsole += onConsole;
		getUiReset().onException += onException;

		// Each call to Link adds startTimer again, so repeated linking starts the timer more than
		// once for each press.
		getUiReset().onButtonPressed += startTimer;
	}

	/// <summary>
	/// get the timeout slider
	/// </summary>
	private CPLLCSDKExtensionUISlider<long> getUiTimer()
	{
		return uiTimer;
	}

	/// <summary>
	/// set the timeout slider
	/// </summary>
	/// <param name="slider"></param>
	private void setUiTimer(CPLLCSDKExtensionUISlider<long> slider)
	{
		uiTimer = slider;
	}

	/// <summary>
	/// get the reset button
	/// </summary>
	private CPLLCSDKExtensionUIButton getUiReset()
	{
		return uiReset;
	}

	/// <summary>
	/// set the reset button
	/// </summary>
	/// <param name="button"></param>
	private void setUiReset(CPLLCSDKExtensionUIButton button)
	{
		uiReset = button;
	}

	public override void Dispose()
	{
		cancelTimer();
	}

	private long getRemainingTime()
	{
		return remainingTime;
	}

	private void setRemainingTime(long value)
	{
		remainingTime = value;
	}

	private SOLNOTECTimer getCountdownTimer()
	{
		return timer;
	}

	private void setCountdownTimer(SOLNOTECTimer value)
	{
		timer = value;
	}

	/// <summary>
	/// Seconds are the slider value times 60 when Units is set; for example 5 with Units gives 300.
	/// </summary>
	public void startTimer ()
	{
		onConsole?.Invoke($"AutoClose {getControlType()} startTimer {isNeeded()}");

		//convert it to seconds
		setRemainingTime(getUiTimer().Value * (getUiTimer().Units ? 60 : 1));

		// Grouping the two child updates into one batch sends them to the panel as a single
		// change.
		using (((BaseDriverEntity)Owner().Base).PropertyChangeTracker.StartBatchedUpdate())
		{
		    getUiTimer().updateUI(true, false);
			getUiReset().updateUI(true, false);
		}

		// Any timer that may already be running is disposed before the new timer replaces the
		// reference.
		if (getCountdownTimer() != null) getCountdownTimer().Dispose();
		setCountdownTimer(new SOLNOTECTimer (countdown, 1, true));
		isRunning = true;
	}

	/// <summary>
	/// turns the count down timer off
	/// </summary>
	public void cancelTimer()
	{
		onConsole?.Invoke($"AutoClose {getControlType()} cancelTimer {isNeeded()}");

		// Disposing stops the ticks; the label is then set back to the display name.
		if (getCountdownTimer() != null) getCountdownTimer().Dispose();
		isRunning = false;

		using (((BaseDriverEntity)Owner().Base).PropertyChangeTracker.StartBatchedUpdate())
		{
			//stop the timer and reset the UI text for the Label and for the Timer Value
			((SOLNOTECProperty<string>)Owner().Properties["prTimeout"]).Value = getDisplayName();
			((SOLNOTECProperty<string>)Owner().Properties["prLabelTimeout"]).Value = getDisplayName();

		    getUiTimer().updateUI(true);
			getUiReset().updateUI(true);
		}
	}

	/// <summary>
	/// this will update the count downs and fig out when it has reached zero
	/// </summary>
	private void countdown()
	{
		//decrement the time
		long remainingTime = getRemainingTime();
		// Counting down means the first tick shows one less than the starting value, for example
		// 300 shows 00:04:59.
		setRemainingTime(remainingTime - 1);

		// The check is for exactly zero, so a start of 0, from a slider value of 0, goes negative
		// and never expires.
		if (getRemainingTime() == 0)
		{
			// cancelTimer runs before onTimerExpiration, so the handler sees the timer stopped and
			// the UI reset.
			cancelTimer();
			onTimerExpiration?.Invoke();
			return;
		}

		//convert to a time Span
		TimeSpan time = TimeSpan.FromSeconds(getRemainingTime());

		//format it and place it onto the UI Object for display
		string timerstr = string.Format("{0} {1}", getControlType(), time);

		using (((BaseDriverEntity)Owner().Base).PropertyChangeTracker.StartBatchedUpdate())
		{			
			((SOLNOTECProperty<string>)Owner().Properties["prLabelTimeout"]).Value = timerstr;
			((SOLNOTECProperty<string>)Owner().Properties["prTimeout"]).Value = timerstr;
		}
	}

	/// <summary>
	/// establish the attributes that support Labels/Icons in the UI
	/// </summary>
	public override void establishAttributes()
	{
		// The slider receives 5 here; what this value means is decided inside the slider.
		getUiTimer().establishAttributes(5);
		getUiReset().establishAttributes();
	}

	/// <summary>
	/// pass along down the stream that attributes for respective icon/label needs to be found
	/// </summary>
	public override void retrieveAttributes()
	{
		getUiTimer().retrieveAttributes();
		getUiReset().retrieveAttributes();
	}

	/// <summary>
	/// tell the UI Panel to create it's connections
	/// </summary>
	public void establishProperties(long maxTime = 600)
	{		
		onConsole?.Invoke($"AutoClose {getControlType()} establishProperties {isNeeded()}");

		// The slider range is from 1 to maxTime with a step of 1, and the default of 600 is in the
		// slider's own units.
		if (!isNeeded()) return;

		//get the driver decide whether it needs to know the base connection
		getUiTimer().establishProperties(1, maxTime, 1);
		getUiReset().establishProperties();
	}

	public override void establishActions()
	{
		onConsole?.Invoke($"AutoClose {getControlType()} establishActions {isNeeded()}");
		if (!isNeeded()) return;

		getUiTimer().establishActions(false);
		getUiReset().establishActions(true);
	}

	/// <summary>
	/// inject the events
	/// </summary>
	public override void establishEvents(bool useEvents)
	{
		onConsole?.Invoke($"AutoClose {getControlType()} establishActions {isNeeded()}");
		if (!isNeeded()) return;
	}

	/// <summary>
	/// tell the UI Panel to create it's connections
	/// </summary>
	public string createUi(int buttonNumber = 99, bool includeControlGroup = true)
	{		
		onConsole?.Invoke($"AutoClose {getControlType()} create ui {buttonNumber} {includeControlGroup}");

		// The slider and button are built with the same buttonNumber, and the control group on
		// either side uses the same 12.
		return (includeControlGroup ? CPLLCSDKUIX.uiControlGroupBegin(12) : string.Empty) +
		  	   getUiTimer().createUI(buttonNumber, true) +
		  	   getUiReset().createUI(buttonNumber, 15) + 
		  	   (includeControlGroup ? CPLLCSDKUIX.uiControlGroupEnd(12) : string.Empty);	
	}

	/// <summary>
	/// This changes the display name, which cancelTimer later writes back to the labels.
	/// </summary>
	public void initializeUI(string label = "Off", string icon = "icLightsOnRegular")
	{
		onConsole?.Invoke($"{getControlType()} initializeUI {label} - {icon}");

		//label and icon names reset
		setDisplayName(label);
		setIconName(icon);

		//initialize the ui
		getUiTimer().initializeUI("prTimeout");
		getUiReset().initializeUI(icon, $"{label} Timer");
	}

	public override void updateUI(bool visible = true, bool enabled = true)
	{
		onConsole?.Invoke($"AutoClose {getControlType()} update {isNeeded()}");

		if (!isNeeded()) return;

		//updat ethe UI
		getUiTimer().updateUI(visible, enabled);
		getUiReset().updateUI(visible, enabled);
	}
}
}
