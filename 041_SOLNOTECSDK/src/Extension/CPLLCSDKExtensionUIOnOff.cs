/*
 * Presents a two-state value as a pair of buttons, one for on and one for off, plus a toggle
 * action. A press on either button or the toggle action goes through handleButtonPress. That
 * method sets Value, notifies onStateChanged, persists "on" or "off" under ioOnOffSave, fires the
 * matching button's event and refreshes both buttons. The stored text is read back by
 * retrieveAttributes, which initializeUI calls before setting the checkbox icons, so the UI starts
 * from the saved state.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Component;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
// Button (See XUIButton) that displays an On and Off state (something that never changes, that has two possibilities)
// i.e. mute for audio or power state for a display
// Manual Events need to occur for each state change due to custom behavior on each state (using proprietary values)
public class CPLLCSDKExtensionUIOnOff : CPLLCSDKExtensionUIBase
{
		const string UIX = "CPLLCSDKXUIOnOff";
		/// <summary>
		/// Receives the new Value after each press or toggle, before it is saved.
		/// </summary>
		public Action<bool> onStateChanged;
		private bool _useEnabled { get; set; }
		private string _onoffType { get; set; } // for Naming and Creating the Property, Action, Attribute
		private CPLLCSDKUIXButton _on { get; set; } // override with specific information
		private CPLLCSDKUIXButton _off { get; set; } // override with specific information
		/// <summary>
		/// Built as "oo" + transformed type + "Save"; holds "on" or "off".
		/// </summary>
		public string ioOnOffSave { get; set; }
		public bool Value { get; set; } = false;
		private CPLLCSDKExtensionUIButton _onButton { get; set; }
		private CPLLCSDKExtensionUIButton _offButton { get; set; }
		/// <summary>
		/// The on button takes id and the off button id + 1, so two consecutive ids are consumed.
		/// </summary>
		public CPLLCSDKExtensionUIOnOff(ICPLLCOwner owner, string onoffType, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool useEnabled = true)
		{
				_owner = owner; _onoffType = onoffType; _on = on; _off = off; _useEnabled = useEnabled;
				ioOnOffSave = "oo" + CPLLCSDKUIX.uiRemoveSpaces(_onoffType) + "Save";
				// Create Buttons
				_onButton = new CPLLCSDKExtensionUIButton(_owner, _onoffType, _on, id);
				_offButton = new CPLLCSDKExtensionUIButton(_owner, _onoffType, _off, id = id + 1);
		}
		/// <summary>
		/// isTesting defaults to true here, so console forwarding is on unless false is passed.
		/// </summary>
		public override void Link(bool isTesting = true)
		{
			onConsole?.Invoke($"{UIX}[{_onoffType}] Link {isTesting}");
			if(isTesting) _onButton.onConsole += onConsole;
			_onButton.onException += onException;
			_onButton.onButtonPressed += () => { handleButtonPress(true); };
			if(isTesting) _offButton.onConsole += onConsole;
			_offButton.onException += onException;
			_offButton.onButtonPressed += () => { handleButtonPress(false); };
		}
		/// <summary>
		/// Pressing the already-current state still saves, notifies and fires its event. Errors are
		/// reported through onException, not rethrown.
		/// </summary>
		private void handleButtonPress(bool state)
		{
			try
			{
				onConsole?.Invoke($"{UIX}[{_onoffType}] handleButtonPress {state}");
				Value = state;
				onStateChanged?.Invoke(Value);
				CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioOnOffSave, Value ? "on" : "off");
				if (Value) 
					_onButton.triggerEvent(); // Trigger the Button Press event for clients
				else 
					_offButton.triggerEvent(); // Trigger the Button Press Event for clients
				// Both buttons' property changes are grouped into one batched update.
				using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate()) { updateUI(true, true); } // manual update UI states
			}
			catch (Exception e) { onException?.Invoke($"CPLLCSDKXUIOnOff[{_onoffType}] handleButtonPress", e); }
		}
		#region Base Overrides
		public override void establishProperties()
		{
			onConsole?.Invoke($"CPLLCSDKXUIOnOff[{_onoffType}] establishProperties");
			_onButton.establishProperties();
			_offButton.establishProperties();
		}
		/// <summary>
		/// The saved state defaults to "off".
		/// </summary>
		public void establishAttributes(string value = "off")
		{
			onConsole?.Invoke($"CPLLCSDKXUIOnOff[{_onoffType}] establishAttributes {value}");
			_owner.nd.addData<string>(ioOnOffSave, value);
		}
		public override void retrieveAttributes()
		{
				// Only the exact text "on" yields true; any other stored text, including empty,
				// yields false.
				Value = _owner.nd.getString(ioOnOffSave) == "on";
				onConsole?.Invoke($"{UIX}[{_onoffType}] retrieveAttributes {Value}");
		}
		public override void establishActions()
		{
			onConsole?.Invoke($"CPLLCSDKXUIOnOff[{_onoffType}] establishActions");
			_onButton.establishActions(false, true);
			_offButton.establishActions(false, true);
			// Toggle action
			var rmt = CPLLCSDKUIX.uiRemoveSpaces(_onoffType);
			// The toggle action key follows the save key's pattern, e.g. "oo" + transformed type +
			// "Tog".
			var togAction = "oo" + rmt + "Tog";
			SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, togAction, _onoffType + " Toggle").onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
			{
				// Routing through handleButtonPress makes a toggle persist and fire the same event
				// as a button press.
				handleButtonPress(!Value);
			};
		}
		public override void establishEvents()
		{
			onConsole?.Invoke($"{UIX}{_onoffType}] establishEvents");
			// Each button gets its events with all three flags set.
			_onButton.establishEvents(true, true, true);
			_offButton.establishEvents(true, true, true);
		}
		public string createUi(int indent)
		{
				// Both buttons sit inside one button group, indented three further than the group
				// markers.
				return CPLLCSDKUIX.uiButtonGroupBegin(indent)
				+ _onButton.createUI(indent + 3)
				+ _offButton.createUI(indent + 3)
				+ CPLLCSDKUIX.uiButtonGroupEnd(indent);
		}
		public override void initializeUI()
		{
			onConsole?.Invoke($"CPLLCSDKXUIOnOff[{_onoffType}] initializeUI");
			// Rereads the stored state so the initial icons match it.
			retrieveAttributes();
			_onButton.initializeUI(_on.text, Value ? "icCheckboxOn" : "icCheckboxOff");
			_offButton.initializeUI(_off.text, Value ? "icCheckboxOff" : "icCheckboxOn");
		}
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke($"{UIX}[{_onoffType}] updateUI {Value}");
			// The enabled argument is ignored; only the button that would change the state is
			// enabled. Example: with Value true, the on button shows icCheckboxOn and is disabled,
			// while the off button shows icCheckboxOff and is enabled.
			_onButton.updateUI(_on.text, Value ? "icCheckboxOn" : "icCheckboxOff", visible, !Value);
			_offButton.updateUI(_off.text, Value ? "icCheckboxOff" : "icCheckboxOn", visible, Value);
		}
		#endregion
	}
}
