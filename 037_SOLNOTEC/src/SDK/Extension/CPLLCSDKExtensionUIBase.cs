using System;
using Crestron.DeviceDrivers.EntityModel;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
/// <summary>
/// Holds the shared state for the UI helpers; Link, Dispose and the establish and update steps do
/// nothing here unless a subclass overrides them.
/// </summary>
public class CPLLCSDKExtensionUIBase : IDisposable
{
	#region callbacks
	public Action<string> onConsole;
	public Action<string, Exception> onException;
	#endregion

	private ICPLLCOwner owner;
	bool needed;
	bool testing;
	/// <summary>
	/// track whether the control uses its UI event
	/// </summary>
	private bool eventsUsed;
	/// <summary>
	/// track whether the control uses its system action
	/// </summary>
	private bool actionsUsed;
	/// <summary>
	/// Kept here with its accessors but never read or written by the classes shown.
	/// </summary>
	private bool wasNeeded;

	public CPLLCSDKExtensionUIBase()
	{
	}

	internal ICPLLCOwner Owner()
	{
		return owner;
	}

	internal void setOwner(ICPLLCOwner value)
	{
		owner = value;
	}

	internal bool isNeeded()
	{
		return needed;
	}

	internal void setIsNeeded(bool value)
	{
		needed = value;
	}

	internal bool isTesting()
	{
		return testing;
	}

	internal void setTesting(bool value)
	{
		testing = value;
	}

	/// <summary>
	/// tells whether the UI event is used
	/// </summary>
	internal bool usesEvents()
	{
		return eventsUsed;
	}

	/// <summary>
	/// sets whether the UI event is used
	/// </summary>
	internal void setUsesEvents(bool value)
	{
		eventsUsed = value;
	}

	/// <summary>
	/// tells whether the system action is used
	/// </summary>
	internal bool usesActions()
	{
		return actionsUsed;
	}

	/// <summary>
	/// sets whether the system action is used
	/// </summary>
	internal void setUsesActions(bool value)
	{
		actionsUsed = value;
	}

	internal bool getWasNeeded()
	{
		return wasNeeded;
	}

	internal void setWasNeeded(bool value)
	{
		wasNeeded = value;
	}

	/// <summary>
	/// manual connect (driver is not linked during load) must be able
	/// to know it will recieve references
	/// </summary>
	public virtual void Link (bool isTesting = false)
	{	
		setTesting(isTesting);
	}

	public virtual void Dispose()
	{
	}

	public virtual void establishAttributes()
	{
	}

	public virtual void retrieveAttributes()
	{
	}

	public virtual void establishProperties()
	{
	}

	public virtual void establishActions()
	{
	}

	public virtual void establishEvents()
	{
	}

	/// <summary>
	/// Offered as an overload with a parameter next to the parameterless version, so a subclass can
	/// override whichever one its callers use.
	/// </summary>
	public virtual void establishEvents(bool useEvents)
	{
	}

	public virtual string createUI(int index, int indent)
	{
		return string.Empty;
	}

	public virtual void initializeUI()
	{
	}

	public virtual void updateUI (bool visible=true, bool enable = true)
	{
	}
}
}
