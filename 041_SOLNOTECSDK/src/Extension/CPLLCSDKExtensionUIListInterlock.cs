/*
 * Tracks one selected mode out of a fixed set of numbered buttons whose text and icon come from
 * per-slot configuration attributes. The owner's setup calls feed it in order: establishAttributes
 * declares the modeNN, iconNN and save keys, retrieveAttributes reads them, marks slots with text
 * as active, publishes the active texts as available values and restores the saved mode, and
 * establishEvents creates per-slot Active/Inactive events. A selection reaches setButton from a
 * button press wired in Link, from the select action, from nextButton or from startup. setButton
 * persists the choice, reports icon and label through onStateChanged, and fires the previous
 * mode's Inactive event and the new mode's Active event once events exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Component;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{

// Interlocking button group with text associated.  Used for mutual exclusion and navigation
public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIBase
{
	/// <summary>
	/// Prefix used by most console messages of this class.
	/// </summary>
	const string UIX = "CPLLCSDKXUIListButton";
	/// <summary>
	/// Receives (icon, label) of the current mode; raised by setButton once events exist, and also
	/// at the end of retrieveAttributes and by resetUi.
	/// </summary>
	public Action<string, string> onStateChanged;
	public Action onButtonPressed;
	/// <summary>
	/// Label reported when no mode matches; setButton also skips all notifications for a selection
	/// equal to this exact text.
	/// </summary>
	const string unKnown = "Unknown";
	const string unIcon = "icPlaceholder";
	private const string cpHeader = "header";
	private const string cText = "Descriptive mode text.  If mode is not being used, leave blank";
	private const string cIcon = "Icon associated with the mode.  If mode is not being used, leave blank";
	private string _listType { get; set; }
	private int _id { get; set; }
	/// <summary>
	/// Slot count; every per-slot loop runs 1.._number and indexes Buttons[i - 1], so Buttons must
	/// keep exactly _number entries.
	/// </summary>
	private int _number { get; set; }
	/// <summary>
	/// Configuration key under which the selected mode text is persisted; declared in
	/// establishAttributes and read back in retrieveAttributes.
	/// </summary>
	public string ioSave { get; set; }
	/// <summary>
	/// Name of the available-values property, rebuilt in retrieveAttributes from the active mode
	/// texts.
	/// </summary>
	public string prValues { get; set; }
	public string prList { get; set; }
	public string prSelect { get; set; }
	public string prSingular { get; set; }
	/// <summary>
	/// Returns currentMode only when some button's text equals it, active or not; otherwise returns
	/// "Unknown".
	/// </summary>
	public string getLabel() 
	{ 
		if (string.IsNullOrEmpty(currentMode))
			return unKnown;
		var b = Buttons.Find(x => x.Value.text == currentMode);
		if (b != null)
		    return b.Value.text;
		else
		    return unKnown;
	}
	/// <summary>
	/// Icon of the current mode; not to be confused with the static getIcon(int), which builds the
	/// iconNN attribute key.
	/// </summary>
	public string getIcon() 
	{ 
		if (string.IsNullOrEmpty(currentMode))
			return unIcon;
		var b = Buttons.Find(x => x.Value.text == currentMode);
		if (b != null)
		    return b.Value.icon;
		else
		    return unIcon;
	}
	public List<CPLLCSDKExtensionUIButton> Buttons { get; set; } = new List<CPLLCSDKExtensionUIButton>(); // contains the UI sensitive buttons defined initially
	public string currentMode { get; set; } = "";
	public string lastMode { get; set; } = "";
	/// <summary>
	/// Ids are handed out consecutively through _id++, so id 100 with number 10 gives buttons
	/// 100..109; indexes are 1-based to match the e01A/e01I event keys.
	/// </summary>
	public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string listType, int id, int number = 10)
	{
		_owner = owner; _listType = listType; _id = id; _number = number;
		// Create Buttons
		var lT = CPLLCSDKUIX.uiRemoveSpaces(_listType).ToLower();
		var sI = CPLLCSDKUIX.uiSingular(_listType);
		ioSave = "bl" + lT + "Save";
		prList = lT ?? "";
		prValues = lT + "Values";
		prSelect = "Select " + sI;
		prSingular = sI.ToLower() ?? "";
		for (var i = 1; i < _number + 1; i++)
		{
			Buttons.Add(new CPLLCSDKExtensionUIButton(_owner, string.Format("button{0:00}", i), new CPLLCSDKUIXButton() { index = i }, _id++));
		}
	}
	/// <summary>
	/// Each press selects the button's text as read when the press happens, so text loaded later by
	/// retrieveAttributes is used.
	/// </summary>
	public override void Link(bool isTesting = false)
	{
		onConsole?.Invoke($"{UIX}[{_listType}] Link {isTesting}");
		var ctr = 0;
		foreach (var item in Buttons) 
		{ 
			ctr++; 
			if(isTesting) item.onConsole += onConsole; 
			item.onException += onException; 
			item.onButtonPressed += () => { 
				setButton(item.Value.text); 
			}; 
		}
	}
	/// <summary>
	/// Cycles to the next active mode after currentMode, wrapping around. Example: active A, B, C
	/// with current C finds no successor and selects A; a current mode not among the actives also
	/// selects the first active one.
	/// </summary>
	public void nextButton()
	{
		onConsole?.Invoke($"{UIX}[{_listType}] nextButton {_owner.isEnabled}");
		if (!_owner.isEnabled || !_owner.isLicensed) return;
		var found = false;
		var done = false;
		var actives = Buttons.Where(b => b.Value.active);
		foreach (var item in actives)
		{
		    if (item.Value.text == currentMode)
		        found = true;
		    else if (found)
		    {
		        setButton(item.Value.text); // the next enabled one
		        done = true;
		        break;
		    }
		}
		// No successor was found, either because current was last or because it was not found, so
		// the first active mode is used; with no active modes nothing happens.
		if (!done)
		{
		    foreach (var item in actives)
		    {
		        setButton(item.Value.text); // use the first one
		        break;
		    }
		}		
	}
	public void setButton()
	{
		setButton(currentMode);
	}
	/// <summary>
	/// Does nothing while the owner is disabled or unlicensed.
	/// </summary>
	public void setButton(string button)
	{
		onConsole?.Invoke($"{UIX}[{_listType}] setButton {button}:{_eventsExist}:{_owner.isEnabled}");
		if (!_owner.isEnabled || !_owner.isLicensed) return;
		currentMode = button;
		// Saved before the events check, so a choice made during startup, before establishEvents,
		// is still persisted.
		CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioSave, button);
		if (!_eventsExist || button == unKnown)
		    return;
		onStateChanged?.Invoke(getIcon(), getLabel());
		// Reselecting the same mode fires that slot's Inactive event and then its Active event.
		if (!string.IsNullOrEmpty(lastMode))
		{
			var lastButton = Buttons.Find(x => x.Value.text == lastMode);
			if (lastButton != null)
			{
				var s = getInactive(lastButton.Value.index);
				if (_owner.Events.ContainsKey(s)) _owner.Events[s].Trigger();
			}
		}
		lastMode = currentMode;
		// A selected text that matches no configured mode, or a mode without an Active event,
		// raises no Active event.
		var cB = Buttons.Find(x => x.Value.text == currentMode);
		if (cB == null) return;
		var a = getActive(cB.Value.index);
		if (_owner.Events.ContainsKey(a)) _owner.Events[a].Trigger();
	}
	#region Base Overrides
	public override void establishProperties()
	{
		onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] establishProperties");
		// Adds the owner-level header property before the per-button properties.
		_owner.Properties[cpHeader] = new SOLNOTECProperty<string>(_owner.Entity, cpHeader);
		foreach (var item in Buttons) { item?.establishProperties(); }
	}
	/// <summary>
	/// Build the per-slot attribute keys, e.g. index 3 gives "mode03" and "icon03".
	/// </summary>
	private static string getIcon(int index) { return string.Format("icon{0:00}", index); }
	private static string getMode(int index) { return string.Format("mode{0:00}", index); }
	private static string getCommand(int index) { return string.Format("command{0:00}", index); }
	/// <summary>
	/// Declares a text and an icon attribute for each slot, both defaulting to empty, plus the save
	/// key.
	/// </summary>
	public override void establishAttributes()
	{
		onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] establishAttributes");
		for (var i = 1; i < _number + 1; i++)
		{
			_owner.nd.addString(getMode(i), $"Mode {i:00} Descriptive Text", cText, "");
			_owner.nd.addString(getIcon(i), $"Mode {i:00} Icon Text", cIcon, "");
		}
		_owner.nd.addData<string>(ioSave, "");
	}
	public override void retrieveAttributes()
	{
		onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] retrieveAttributes");
		// Existing entries are removed before being recreated, so repeated calls do not leave
		// stale properties behind.
		if (_owner.Properties.ContainsKey(prValues)) _owner.Properties[prValues].Remove();
		if (_owner.Properties.ContainsKey(prList)) _owner.Properties[prList].Remove();
		_owner.Properties[prValues] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(_owner.Entity, prValues);
		var pV = (SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)_owner.Properties[prValues];
		var aV = new List<DriverEntityAvailableValue>();
		for (var i = 1; i < _number + 1; i++)
		{
			var tx = _owner.nd.getString(getMode(i));
			var ic = _owner.nd.getString(getIcon(i));
			// A slot with blank text becomes inactive: hidden, disabled and left out of the
			// available values.
			var val = !string.IsNullOrEmpty(tx);
			Buttons[i - 1].Value.active = val;
			Buttons[i - 1].Value.text = tx;
			Buttons[i - 1].Value.icon = ic;
			Buttons[i - 1].updateUI(tx, ic, val, val);
			if (val) aV.Add(CPLLCIO.CreateAvailableValue(tx, tx));
		}
		pV.Value = aV;
		// The stored mode is restored directly, without setButton, so nothing is saved again and
		// no events fire.
		currentMode = _owner.nd.getString(ioSave);
		if (string.IsNullOrEmpty(currentMode)) // we don't have a stored value, take the first one
		{
			onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] retrieveAttributes startup***********");
			// Only the first active mode is used; if none is active, currentMode stays empty and
			// the label reads "Unknown".
			foreach (var item in Buttons.Where(b => b.Value.active))
			{
				setButton(item.Value.text);
				break;
			}
		}
		// Always Update the UI
		onStateChanged?.Invoke(getIcon(), getLabel());
	}
	public override void establishActions()
	{
		onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] establishActions {_listType}");
		foreach (var item in Buttons) { item.establishActions(false, false); }
		// The select action is removed and recreated so its parameter is bound to the current
		// prValues list.
		SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, prList);
		_owner.Actions[prList] = new SOLNOTECAction(_owner.Entity, prList, prSelect);
		_owner.Actions[prList].AddParameter<string>(prList, null, null, prValues, false, false);
		_owner.Actions[prList].Create(true);
		// Any string from the parameter goes to setButton; one matching no mode is still saved,
		// but no Active event fires for it.
		_owner.Actions[prList].onExecuted += (string s, IDictionary<string, DriverEntityValue> a) =>
		{
			var v = a[prList].GetValue<string>();
			setButton(v);
		};
	}
	private bool _eventsExist { get; set; }
	private static string getActive(int index) { return string.Format("e{0:00}A", index);	} 
	private static string getInactive(int index) { return string.Format("e{0:00}I", index);	} 
	
	// Events not used for this UI Class since the states have custom values
	public override void establishEvents(bool usePress = true) { }
	
	/// <summary>
	/// Must run after retrieveAttributes, because only slots already marked active get events,
	/// named from their text. Setting _eventsExist is what lets setButton notify and trigger
	/// events.
	/// </summary>
	public void establishEvents(bool hasActive, bool hasInactive)
	{
		onConsole?.Invoke($"{UIX}{_listType}] establishEvents");
		for (var i = 1; i < _number + 1; i++)
		{
			var a = getActive(i);
			var ia = getInactive(i);
			var b = Buttons[i-1];
			var ea = b.Value.text + " Active";
			var eia = b.Value.text + " Inactive";
			SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, a);
			if (b.Value.active & hasActive) _owner.Events[a] = new SOLNOTECEvent(_owner.Entity, a, ea, true);
			SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, ia);
			if (b.Value.active & hasInactive) _owner.Events[ia] = new SOLNOTECEvent(_owner.Entity, ia, eia, true);
		}
		_eventsExist = true;
	}
	public override string createUI(int indent)
	{
		var sb = new StringBuilder();
		// Only active slots produce markup.
		foreach (var item in Buttons) { if (item.Value.active) sb.Append(item.createUI(indent)); }
		return sb.ToString();
	}
	public override void initializeUI()
	{
		onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] initializeUI");
		_isInitialized = true;
	}
	/// <summary>
	/// Initializes lazily on the first update.
	/// </summary>
	public override void updateUI(bool visible = true, bool enabled = true)
	{
		onConsole?.Invoke($"CPLLCSDKXUIListButton[{_listType}] updateUI");
		if(!_isInitialized) initializeUI();
	}
	/// <summary>
	/// Re-announces the current icon and label without changing the selection.
	/// </summary>
	public void resetUi()
	{
		onStateChanged?.Invoke(getIcon(), getLabel());
	}
	#endregion
}
}
