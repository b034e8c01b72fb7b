/*
 * Adapts a lock device to the owner's entity model. It registers a lock state, a status flag and,
 * depending on the device's feature flags, auto-lock, privacy, tracking, PIN and volume properties
 * in the owner's shared Properties map. It also wires UI actions whose handlers write the chosen
 * values back into those properties, and it turns the device's isOn and isMoving flags into a
 * LockState. Update, licenseStateChanged and every action handler cast entries created by
 * establishProperties, so that method is expected to run first. Failures in Link,
 * establishAttributes, handleInitialization and Update go to onException and are not rethrown.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Binding;
using Crestron.DeviceDrivers.EntityModel.Communications;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using static SOLNOTEC.Definitions;

namespace SOLNOTEC.SDK.Device
{
	public class CPLLCSDKDeviceLock : ICPLLCDevice
	{
		/// <summary>
		/// Every call site uses ?.Invoke, so a null callback only silences logging or error
		/// reporting.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action<bool> onStateChanged;
		public Action<bool> onMoving;

		internal SOLNOTECLockDevice _device { get; set; }
		internal ICPLLCOwner _owner { get; set; }
		private SOLNOTECTimer _logTimer { get; set; }


		public CPLLCSDKDeviceLock(ICPLLCOwner owner, SOLNOTECLockDevice device)
		{
			_owner = owner;
			_device = device;
		}

		/// <summary>
		/// The definition-changed event is raised before Update, so the entity definition is
		/// refreshed before the first state is pushed. An exception from either call is caught and
		/// reported with the device name.
		/// </summary>
		public void Link()
		{
			onConsole?.Invoke("device " + _device.Name + " - CPLLCSDKDeviceLock - link");

			try
			{
				_owner.Entity.RaiseDefinitionChangedEvent();

				Update();
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - CPLLCSDKDeviceLock - link failed", e);
			}
		}

		/// <summary>
		/// Writes the license state straight into Status, so it skips Update's license and
		/// availability checks; the Status entry must already exist for the cast.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
			((SOLNOTECProperty<bool>)_owner.Properties[Identifiers.Attributes.Status]).Value = state;
		}

		public void RetrieveAttributes()
		{
			// Nothing here.
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Items are added only between beginExtension and endExtension, and the block is then
		/// applied through func. If any step throws, endExtension is skipped and the error is
		/// reported.
		/// </summary>
		public void establishAttributes(
			DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke(
					string.Format(
						"\r\n\r\n\r\n{0} {1} - attrib  (is testing {2})  {3}    {4}    {5}   ", "/r/l",
						_device.Name, _owner.isTesting, _device.Model, _device.ID, _owner));


				_owner.beginExtension();


				// Added whatever the device flags say, unlike the auto-lock properties and
				// actions, which depend on _device.hasAutoLock.
				_owner.nd.addStep(Identifiers.Attributes.AutoLock);

				_owner.standardPromptsExtension();

				_owner.endExtension(func);
			}
			catch (Exception e)
			{
				onException?.Invoke(
					"device " + _device.Name + " - Open/Close establishAttributes failure", e);
			}
		}


		/// <summary>
		/// Fills the owner's Properties map keyed by identifier. Every later cast expects the exact
		/// generic type used here, so changing a type here means changing each matching cast in
		/// this class.
		/// </summary>
		public void establishProperties()
		{
			onConsole?.Invoke(string.Format("\r\n{0} {1} - props  {2}", "/r/l", _device.Name, _owner));

			// Status starts true and stays true until Update or licenseStateChanged writes a real
			// value.
			_owner.Properties[Identifiers.Attributes.Status] =
				new SOLNOTECProperty<bool>(_owner.Entity, Identifiers.Attributes.Status)
					{
						Value = true
					};

			_owner.Properties[Identifiers.Attributes.isMoving] =
				new SOLNOTECProperty<bool>(_owner.Entity, Identifiers.Attributes.isMoving)
					{
						Value = true
					};

			// Created with no initial value; Update or a Lock/Unlock action sets it.
			_owner.Properties[Identifiers.States.Lock] =
				new SOLNOTECProperty<LockState>(_owner.Entity, Identifiers.States.Lock);

			if (_device.hasAutoLock)
				_owner.Properties[Identifiers.States.AutoLockState] =
					new SOLNOTECProperty<bool>(_owner.Entity, Identifiers.States.AutoLockState);

			if (_device.hasPrivacyMode)
				_owner.Properties[Identifiers.States.PrivacyModeState] =
					new SOLNOTECProperty<bool>(_owner.Entity, Identifiers.States.PrivacyModeState);

			if (_device.hasTracking)
			{
				_owner.Properties[Identifiers.States.LockEvent] =
					new SOLNOTECProperty<LockEvent>(_owner.Entity, Identifiers.States.LockEvent);

				_owner.Properties[Identifiers.States.LockEventTypes] =
					new SOLNOTECProperty<ICollection<LockEventType>>(_owner.Entity, Identifiers.States.LockEventTypes);
			}

			// The range property is created before the value property that names it by identifier.
			// The range 0.0 to 10.0 in steps of 1.0 allows eleven values, 0 through 10.
			if (_device.hasAutoLock)
			{
				_owner.Properties[Identifiers.Values.AutoLockTimer] =
					new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, Identifiers.Values.AutoLockTimer);

				((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[Identifiers.Values.AutoLockTimer])
						.Value = new DriverEntityValueRange(0.0, 10.0, 1.0);

				// The third argument names AutoLockTimer, binding this long value to the range set
				// just above.
				_owner.Properties[Identifiers.Values.AutoLockTimerValue] =
					new SOLNOTECProperty<long>(
						_owner.Entity, Identifiers.Values.AutoLockTimerValue, Identifiers.Values.AutoLockTimer);
			}

			if (_device.hasPinCodes)
			{
				// PinCodeState starts false. The PIN value below uses the same 0 to 10 range shape
				// as auto-lock.
				_owner.Properties[Identifiers.States.PinCodeState] =
					new SOLNOTECProperty<bool>(_owner.Entity, Identifiers.States.PinCodeState)
						{
							Value = false
						};

				_owner.Properties[Identifiers.Values.PinCodeTimer] =
					new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, Identifiers.Values.PinCodeTimer);

				((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[Identifiers.Values.PinCodeTimer])
						.Value = new DriverEntityValueRange(0.0, 10.0, 1.0);

				_owner.Properties[Identifiers.Values.PinCodeTimerValue] =
					new SOLNOTECProperty<long>(
						_owner.Entity, Identifiers.Values.PinCodeTimerValue, Identifiers.Values.PinCodeTimer);
			}

			if (_device.hasVolume)
			{
				// Volume uses 0.0 to 100.0 in steps of 1.0, which gives 101 levels from 0 to 100.
				_owner.Properties[Identifiers.Values.VolumeTimer] =
					new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, Identifiers.Values.VolumeTimer);

				((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[Identifiers.Values.VolumeTimer])
						.Value = new DriverEntityValueRange(0.0, 100.0, 1.0);

				_owner.Properties[Identifiers.Values.VolumeTimerValue] =
					new SOLNOTECProperty<long>(
						_owner.Entity, Identifiers.Values.VolumeTimerValue, Identifiers.Values.VolumeTimer);
			}
		}

		public void establishActions()
		{
			onConsole?.Invoke(string.Format("\r\n{0} {1} - actions {2}", "/r/l", _device.Name, _owner));

			// Only the Lock entry is checked, so on a repeat call the optional actions are skipped
			// too, and no second handler is attached to any action.
			if (_owner.Actions.ContainsKey(Identifiers.Actions.Lock))
			{
				return;
			}

			// Lock and Unlock are created regardless of feature flags, and both route to
			// _lockUnlockTracking.
			SOLNOTECAction.UI(_owner.Entity, _owner.Actions, Identifiers.Actions.Lock).onExecuted += handleActionLock;

			SOLNOTECAction.UI(_owner.Entity, _owner.Actions, Identifiers.Actions.Unlock).onExecuted += handleActionUnlock;

			if (_device.hasAutoLock)
			{
				_owner.Actions[Identifiers.Actions.AutoLock] = new SOLNOTECAction(
						_owner.Entity, Identifiers.Actions.AutoLock);

				_owner.Actions[Identifiers.Actions.AutoLock].AddParameter<bool>(
						Identifiers.Parameters.Auto);

				_owner.Actions[Identifiers.Actions.AutoLock].Create(true);

				_owner.Actions[Identifiers.Actions.AutoLock].onExecuted += handleActionAutoLock;

				_owner.Actions[Identifiers.Actions.AutoLockValue] = new SOLNOTECAction(
						_owner.Entity, Identifiers.Actions.AutoLockValue);

				// The Time parameter is bound to the AutoLockTimer range and tagged with the
				// Seconds unit; handleActionAutoLockValue reads it back under Parameters.Time.
				_owner.Actions[Identifiers.Actions.AutoLockValue].AddParameter<long>(
						Identifiers.Parameters.Time, Identifiers.Values.AutoLockTimer, null, null, false, false, Identifiers.Parameters.Seconds);

				_owner.Actions[Identifiers.Actions.AutoLockValue].Create(true);

				_owner.Actions[Identifiers.Actions.AutoLockValue].onExecuted += handleActionAutoLockValue;
			}

			if (_device.hasPrivacyMode)
			{
				_owner.Actions[Identifiers.Actions.PrivacyMode] = new SOLNOTECAction(
						_owner.Entity, Identifiers.Actions.PrivacyMode);

				// Privacy mode reuses Parameters.Auto as its bool parameter name, and its handler
				// reads the same key.
				_owner.Actions[Identifiers.Actions.PrivacyMode].AddParameter<bool>(Identifiers.Parameters.Auto);

				_owner.Actions[Identifiers.Actions.PrivacyMode].Create(true);

				_owner.Actions[Identifiers.Actions.PrivacyMode].onExecuted += handleActionPrivacyMode;
			}

			if (_device.hasPinCodes)
			{
				_owner.Actions[Identifiers.Actions.PinCode] = new SOLNOTECAction(
						_owner.Entity, Identifiers.Actions.PinCode);

				// The PIN parameter is bound to the PinCodeTimer range, and the handler stores it
				// in PinCodeTimerValue.
				_owner.Actions[Identifiers.Actions.PinCode].AddParameter<long>(
						Identifiers.Parameters.PinCode, Identifiers.Values.PinCodeTimer);

				_owner.Actions[Identifiers.Actions.PinCode].Create(true);

				_owner.Actions[Identifiers.Actions.PinCode].onExecuted += handleActionPinCode;
			}

			if (_device.hasVolume)
			{
				_owner.Actions[Identifiers.Actions.Volume] = new SOLNOTECAction(
						_owner.Entity, Identifiers.Actions.Volume);

				_owner.Actions[Identifiers.Actions.Volume].AddParameter<long>(
						Identifiers.Parameters.Level, Identifiers.Values.VolumeTimer);

				_owner.Actions[Identifiers.Actions.Volume].Create(true);

				_owner.Actions[Identifiers.Actions.Volume].onExecuted += handleActionVolume;
			}
		}

		/// <summary>
		/// Sets the device flag and publishes Locked or Unlocked at once, without checking license
		/// or availability. Locking and Unlocking come only from Update. For example, Unlock calls
		/// this with false, so isOn becomes false and Lock shows Unlocked.
		/// </summary>
		private void _lockUnlockTracking(bool state)
		{
			onConsole?.Invoke(
				string.Format(
					"\r\n{0} {1} - _lockUnlockTracking -  _device  isOn -- {2}   isMoving {3}     state {4}     isLicensed {5}  ",
					"/r/l", _device.Name, _device.isOn, _device.isMoving, state, _owner.isLicensed));

			_device.isOn = state;

			((SOLNOTECProperty<LockState>)_owner.Properties[Identifiers.States.Lock]).Value = _device.isOn ? LockState.Locked : LockState.Unlocked;

			onConsole?.Invoke(
				string.Format(
					"  _lockUnlockTracking -  isOn -- {0}   lockState  {1} ", _device.isOn, ((SOLNOTECProperty<LockState>)_owner.Properties[Identifiers.States.Lock]).Value));
		}

		/// <summary>
		/// Event setup is handed to the owner's shared open/close/stop event routine.
		/// </summary>
		public void establishEvents()
		{
			onConsole?.Invoke(string.Format("\r\n{0} {1} - events  {2}", "/r/l", _device.Name, _owner));

			_owner.establishEventsOpenCloseStop();
		}

		public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke("device " + _device.Name + " - handle initialization");

				// Polling starts here; a failure to start is reported, not thrown.
				_owner.startPolling();
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - handle initialization", e);
			}
		}

		/// <summary>
		/// Maps two flags to four states. If the device is moving, isOn true gives Locking and
		/// false gives Unlocking. If it is idle, the result is Locked or Unlocked. When unlicensed,
		/// nothing is written. When unavailable, Status becomes false and Lock keeps its last
		/// value.
		/// </summary>
		public void Update()
		{
			onConsole?.Invoke(
				string.Format(
					"\r\n{0} {1} - Update -  {2}  isLicensed {3}   isOn  {4}   isMoving  {5}  isAvailable  {6}  ",
					"/r/l", _device.Name, _device.Name, _owner.isLicensed, _device.isOn, _device.isMoving, _device.isAvailable));

			if (!_owner.isLicensed)
			{
				return;
			}

			try
			{
				((SOLNOTECProperty<bool>)_owner.Properties[Identifiers.Attributes.Status]).Value = _device.isAvailable;

				if (!_device.isAvailable)
				{
					return;
				}

				if (_device.isMoving == true)
				{
					if (_device.isOn)
					{
						((SOLNOTECProperty<LockState>)_owner.Properties[Identifiers.States.Lock]).Value =
							LockState.Locking;
					}
					else
					{
						((SOLNOTECProperty<LockState>)_owner.Properties[Identifiers.States.Lock]).Value =
							LockState.Unlocking;
					}
				}
				else
				{
					if (_device.isOn)
					{
						((SOLNOTECProperty<LockState>)_owner.Properties[Identifiers.States.Lock]).Value =
							LockState.Locked;
					}
					else
					{
						((SOLNOTECProperty<LockState>)_owner.Properties[Identifiers.States.Lock]).Value =
							LockState.Unlocked;
					}
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - Update SOLNOTECLockDevice fail", e);
			}
		}

		private void handleActionLock(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			// valueMap is ignored, because the action itself decides the new state.
			_lockUnlockTracking(true);
		}

		private void handleActionUnlock(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			_lockUnlockTracking(false);
		}

		private void handleActionAutoLock(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			onConsole?.Invoke("device - handleActionAutoLock");

			// AutoLockState exists only when hasAutoLock is set, and this action is registered
			// under the same flag, which keeps the cast paired with an existing entry.
			var auto = SOLNOTECAction.getBool(valueMap, Identifiers.Parameters.Auto);

			((SOLNOTECProperty<bool>)_owner.Properties[Identifiers.States.AutoLockState]).Value = auto;
		}

		private void handleActionAutoLockValue(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			onConsole?.Invoke("device - handleActionAutoLockValue");

			// The seconds value is stored as given; nothing here clamps it to the 0 to 10 range.
			var value = SOLNOTECAction.getLong(valueMap, Identifiers.Parameters.Time);

			((SOLNOTECProperty<long>)_owner.Properties[Identifiers.Values.AutoLockTimerValue]).Value = value;
		}

		private void handleActionPrivacyMode(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			onConsole?.Invoke("device - handleActionPrivacyMode");

			// Reads the same Auto key the PrivacyMode action declared, and is paired with
			// PrivacyModeState under hasPrivacyMode.
			var auto = SOLNOTECAction.getBool(valueMap, Identifiers.Parameters.Auto);

			((SOLNOTECProperty<bool>)_owner.Properties[Identifiers.States.PrivacyModeState]).Value = auto;
		}

		private void handleActionPinCode(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			onConsole?.Invoke("device - handleActionPinCode");

			var value = SOLNOTECAction.getLong(valueMap, Identifiers.Parameters.PinCode);

			((SOLNOTECProperty<long>)_owner.Properties[Identifiers.Values.PinCodeTimerValue]).Value = value;
		}

		private void handleActionVolume(string actionId, IDictionary<string, DriverEntityValue> valueMap)
		{
			onConsole?.Invoke("device - handleActionVolume");

			// The level is stored unchanged in VolumeTimerValue, which is created only under
			// hasVolume like this action.
			var value = SOLNOTECAction.getLong(valueMap, Identifiers.Parameters.Level);

			((SOLNOTECProperty<long>)_owner.Properties[Identifiers.Values.VolumeTimerValue]).Value = value;
		}
	}
}
