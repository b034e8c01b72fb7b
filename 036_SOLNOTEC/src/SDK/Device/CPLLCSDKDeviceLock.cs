/*
 * Exposes a lock device object as a driver entity by filling the owner's Properties, Actions and
 * Events collections with entries keyed by "lock:" strings, each optional group gated by one of
 * the device's capability flags. Link registers actions, then events, then raises the entity's
 * definition-changed event and calls Update. Update maps the device's isAvailable, isMoving and
 * isOn flags onto the online indicator and lock state. Action handlers write the requested value
 * into the matching property and report LockErrorCode.None, and only lock and unlock also call the
 * device. The action handlers, Update and licenseStateChanged look up entries created by
 * establishProperties by key, so establishProperties has to run first.
 */
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
	// ----------------------------------------------------------------

	public class CPLLCSDKDeviceLock : ICPLLCDevice
	{
		// ----------------------------------------------------------------
		#region Constants

		private const string Device 			= "CPLLCSDKDeviceLock";

		/// <summary>
		/// ctLockState is attached to the lock:state property as its type name, and ctLockErrorCode
		/// is the return type that every action below declares.
		/// </summary>
		private const string ctLockState		= "lock:State";
		private const string ctLockEventType	= "lock:EventType";
		private const string ctLockErrorCode	= "lock:ErrorCode";

		/// <summary>
		/// Action keys registered in establishActions. Whether ccLock is already present is also
		/// what stops that method from registering twice.
		/// </summary>
		private const string ccLock					= "lock:lock";
		private const string ccUnlock				= "lock:unlock";
		private const string ccSetAutoLock			= "lock:setAutoLock";
		private const string ccSetAutoLockDelay		= "lock:setAutoLockDelay";
		private const string ccSetPrivacyMode		= "lock:setPrivacyMode";
		private const string ccSetWrongPinCodeLimit = "lock:setWrongPinCodeEntryLimit";
		private const string ccSetVolumeLevel		= "lock:setVolumeLevel";

		/// <summary>
		/// Keys into _owner.Properties. Each ...Range key holds a DriverEntityValueRange that the
		/// matching value property and action parameter refer to by key, not by object.
		/// </summary>
		private const string cpLockState				= "lock:state";
		private const string cpAutoLockEnabled			= "lock:autoLockEnabled";
		private const string cpPrivacyModeEnabled		= "lock:privacyModeEnabled";

		private const string cpLastLockEvent			= "lock:lastLockEvent";
		private const string cpSupportedLastLockET		= "lock:supportedLastLockEventTypes";

		private const string cpAutoLockDelay			= "lock:autoLockDelay";
		private const string cpAutoLockDelayRange		= "lock:autoLockDelayRange";

		private const string cpPinCodeAllChars			= "lock:pinCodeSupportsAllCharacters";

		private const string cpLockWrongPCLimit			= "lock:wrongPinCodeEntryLimit";
		private const string cpLockWrongPCLimitRange	= "lock:wrongPinCodeEntryLimitRange";

		private const string cpLockVolumeLevel			= "lock:volumeLevel";
		private const string cpLockVolumeLevelRange		= "lock:volumeLevelRange";

		#endregion

		// ----------------------------------------------------------------
		#region Public Variables

		public Action<string> 					onConsole;
		/// <summary>
		/// Both callbacks are invoked with ?. and may be left unset. They are also attached to the
		/// lock and unlock actions, so those actions log through the same sinks.
		/// </summary>
		public Action<string, Exception> 		onException;

		public Action<bool>						onStateChanged;
		public Action<bool>						onMoving;

		/// <summary>
		/// _device supplies the capability flags and live state, and _owner holds the Properties,
		/// Actions and Events collections that this class fills.
		/// </summary>
		internal SOLNOTECLockDevice				_device { get; set; }
		internal ICPLLCOwner 					_owner { get; set; }

		private SOLNOTEC.Support.SOLNOTECTimer		_timer { get; set; }
		private CPLLCSDKDeviceEntry				_entry { get; set; }

		#endregion

		// ----------------------------------------------------------------
		#region Constructor

		public CPLLCSDKDeviceLock(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECLockDevice device)
		{
			_owner 	= owner;
			_device = device;

			if (_device.hasEntry)
			{
			}

			try
			{
				// Registers an enhancer entry keyed by the owner's controller id. A failure here
				// is only printed to the console, so construction still completes and _owner and
				// _device stay set.
				_owner.Base.RegisterObjectWithAttributes(new SOLNOTEC.SDK.Enhancers.CPLLCSDKEnhancerEntry(_owner.Base.ControllerId));

			}
			catch (Exception e)
			{
				CrestronConsole.PrintLine("**********XXXXAAAA Exception " + e.Message);
			}
		}

		#endregion

		// ----------------------------------------------------------------
		#region ICPLLCDevice Members

		public void Link()
		{
			// Logs whether the device has an entry and whether it is in testing mode.
			onConsole?.Invoke(string.Format("{0}[{1}] Link {2}:{3}", Device, _device.Name, _device.hasEntry, _device.isTesting));

			try
			{
				if (_device.hasEntry)
				{
				}

				// Actions and events must exist before RaiseDefinitionChangedEvent so that the
				// published definition includes them. Update then pushes the current device state.
				// If any step throws, the rest are skipped and the exception goes to onException.
				establishActions();
				establishEvents();

				_owner.Entity.RaiseDefinitionChangedEvent();

				Update();
			}
			catch (Exception e) 
			{
				onException?.Invoke("CPLLCSDKDeviceLock[" + _device.Name + "] Link", e);
			}
		}

		/// <summary>
		/// Needs the isOnline property from establishProperties. Update later overwrites this value
		/// with _device.isAvailable while the owner is licensed.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
			((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
		}

		public void Dispose()
		{
		}

		public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes {2} [{3}]:[{4}]  {5}", Device, _device.Name, _owner.isTesting, _device.Model, _device.ID, _owner));

				// The extension calls run in order: begin, add the "SOLNOTEC" step, add the
				// standard prompts, then end, which hands the result to func. Any exception is
				// routed to onException.
				_owner.beginExtension(false, false);
				_owner.nd.addStep("SOLNOTEC");
				_owner.standardPromptsExtension();
				_owner.endExtension(func);
			}
			catch (Exception e) 
			{
				onException?.Invoke("CPLLCSDKDeviceLock[" + _device.Name + "] establishAttributes", e);
			}
		}

		public void RetrieveAttributes()
		{
		}
	
		public void establishProperties()
		{
			onConsole?.Invoke(string.Format("{0}[{1}] establishProperties  {2}", Device, _device.Name, _owner));

			// Online and ready both start as true. Update replaces online with the device's
			// availability once the owner is licensed.
			_owner.Properties["onlineIndicator:isOnline"]	= new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline")				{ Value = true };
			_owner.Properties["readyIndicator:isReady"]		= new SOLNOTECProperty<bool>(_owner, "readyIndicator:isReady")					{ Value = true };

			// The lock state property is always created, whatever the capability flags, because
			// the lock/unlock handlers and Update write to it unconditionally.
			_owner.Properties[cpLockState]			= new SOLNOTECProperty<Definitions.LockState>(_owner, cpLockState, null, null, null, ctLockState);

			if (_device.hasAutoLock)
			{
				_owner.Properties[cpAutoLockEnabled]	= new SOLNOTECProperty<bool>(_owner, cpAutoLockEnabled);
			}

			if (_device.hasPrivacyMode)
			{
				_owner.Properties[cpPrivacyModeEnabled]	= new SOLNOTECProperty<bool>(_owner, cpPrivacyModeEnabled);
			}

			if (_device.hasTracking)
			{
				_owner.Properties[cpLastLockEvent]				= new SOLNOTECProperty<Definitions.LockEvent>(_owner, cpLastLockEvent);
				_owner.Properties[cpSupportedLastLockET]		= new SOLNOTECProperty<ICollection<Definitions.LockEventType>>(_owner, cpSupportedLastLockET);
			}

			if (_device.hasAutoLock)
			{
				// Each range is created before the value property that names it. The auto-lock
				// delay runs 0 to 10 in steps of 1, and the setAutoLockDelay parameter labels this
				// unit as seconds.
				_owner.Properties[cpAutoLockDelayRange]			= new SOLNOTECProperty<DriverEntityValueRange>(_owner, cpAutoLockDelayRange)	{ Value = new DriverEntityValueRange(0, 10, 1) };
				_owner.Properties[cpAutoLockDelay]				= new SOLNOTECProperty<long>(_owner, cpAutoLockDelay, cpAutoLockDelayRange);
			}

			if (_device.hasPinCodes)
			{
				_owner.Properties[cpPinCodeAllChars]			= new SOLNOTECProperty<bool>(_owner, cpPinCodeAllChars)						{ Value = false };

				// The wrong PIN code limit also ranges 0 to 10 in steps of 1, while the volume
				// range below is 0 to 100.
				_owner.Properties[cpLockWrongPCLimitRange]		= new SOLNOTECProperty<DriverEntityValueRange>(_owner, cpLockWrongPCLimitRange)	{ Value = new DriverEntityValueRange(0, 10, 1) };
				_owner.Properties[cpLockWrongPCLimit]			= new SOLNOTECProperty<long>(_owner, cpLockWrongPCLimit, cpLockWrongPCLimitRange);
			}

			if (_device.hasVolume)
			{
				_owner.Properties[cpLockVolumeLevelRange]		= new SOLNOTECProperty<DriverEntityValueRange>(_owner, cpLockVolumeLevelRange)	{ Value = new DriverEntityValueRange(0, 100, 1) };
				_owner.Properties[cpLockVolumeLevel]			= new SOLNOTECProperty<long>(_owner, cpLockVolumeLevel, cpLockVolumeLevelRange);
			}
		}

		/// <summary>
		/// Parameter names read back from an action's values, and the unit label for the delay.
		/// </summary>
		private const string cEnable			= "enabled";
		private const string cDelay				= "delay";
		private const string cSeconds			= "Seconds";
		private const string cLimit				= "limit";
		private const string cLevel				= "level";

		/// <summary>
		/// Event keys for the optional doorbell and override events.
		/// </summary>
		private const string eDoorbell			= "doorbell";
		private const string eOverride			= "override";

		public void establishActions()
		{
			onConsole?.Invoke(string.Format("{0}[{1}] establishActions  {2}", Device, _device.Name, _owner));

			// A second call returns here without adding anything, including the optional actions
			// below, so optional actions are fixed by the flags that held on the first call.
			if (_owner.Actions.ContainsKey(ccLock))
			{
				return;
			}

			// Each action follows the same order: construct, attach log callbacks (only lock and
			// unlock), declare parameters and return, Create, then attach the onExecuted handler.
			_owner.Actions[ccLock] = new SOLNOTECAction(_owner, ccLock);

			_owner.Actions[ccLock].onConsole 	+= onConsole;
			_owner.Actions[ccLock].onException	+= onException;

			_owner.Actions[ccLock].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
			_owner.Actions[ccLock].Create();

			// The handler sets the state to Locked and the return to None before calling
			// _device.setLock, so callers see success whatever the device then does.
			_owner.Actions[ccLock].onExecuted	+= (actionName, values) => 
			{
				onConsole?.Invoke("{Device}[" + _device.Name + "] lock:lock");

				((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = Definitions.LockState.Locked;

				_owner.Actions[ccLock].returnedValue = Definitions.LockErrorCode.None;
				_device.setLock();
			};

			_owner.Actions[ccUnlock] = new SOLNOTECAction(_owner, ccUnlock);

			_owner.Actions[ccUnlock].onConsole 		+= onConsole;
			_owner.Actions[ccUnlock].onException	+= onException;

			_owner.Actions[ccUnlock].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
			_owner.Actions[ccUnlock].Create();

			// Mirrors the lock handler: the property becomes Unlocked before _device.setUnlock is
			// called.
			_owner.Actions[ccUnlock].onExecuted += (actionName, values) => 
			{
				onConsole?.Invoke("{Device}[" + _device.Name + "] lock:unlock");

				((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = Definitions.LockState.Unlocked;

				_owner.Actions[ccUnlock].returnedValue = Definitions.LockErrorCode.None;
				_device.setUnlock();
			};

			if (_device.hasAutoLock)
			{
				_owner.Actions[ccSetAutoLock] = new SOLNOTECAction(_owner, ccSetAutoLock);

				_owner.Actions[ccSetAutoLock].AddParameter<bool>(cEnable);
				_owner.Actions[ccSetAutoLock].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
				_owner.Actions[ccSetAutoLock].Create();

				// Stores the requested flag only in the autoLockEnabled property. Nothing is
				// passed to _device.
				_owner.Actions[ccSetAutoLock].onExecuted	+= (actionName, values) => 
				{
					onConsole?.Invoke("{Device}[{_device.Name}] lock:setAutoLock");

					bool enabled						= SOLNOTECAction.getBool(values, cEnable);

					((SOLNOTECProperty<bool>)_owner.Properties[cpAutoLockEnabled]).Value	= enabled;

					_owner.Actions[ccSetAutoLock].returnedValue = Definitions.LockErrorCode.None;
				};

				_owner.Actions[ccSetAutoLockDelay] = new SOLNOTECAction(_owner, ccSetAutoLockDelay);

				// The delay parameter is bound to the auto-lock delay range property, so its
				// limits follow that property's value, 0 to 10 as established.
				_owner.Actions[ccSetAutoLockDelay].AddParameter<long>(cDelay, cpAutoLockDelayRange, null, null, false, false, cSeconds);
				_owner.Actions[ccSetAutoLockDelay].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
				_owner.Actions[ccSetAutoLockDelay].Create();

				_owner.Actions[ccSetAutoLockDelay].onExecuted	+= (actionName, values) => 
				{
					onConsole?.Invoke("{Device}[{_device.Name}] lock:setAutoLockDelay");

					// The value read here is copied into the cpAutoLockDelay property as is.
					long change							= SOLNOTECAction.getLong(values, cDelay);

					((SOLNOTECProperty<long>)_owner.Properties[cpAutoLockDelay]).Value		= change;

					_owner.Actions[ccSetAutoLockDelay].returnedValue = Definitions.LockErrorCode.None;
				};
			}

			if (_device.hasPrivacyMode)
			{
				_owner.Actions[ccSetPrivacyMode] = new SOLNOTECAction(_owner, ccSetPrivacyMode);

				_owner.Actions[ccSetPrivacyMode].AddParameter<bool>(cEnable);
				_owner.Actions[ccSetPrivacyMode].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
				_owner.Actions[ccSetPrivacyMode].Create();

				// Like setAutoLock, this only updates the privacyModeEnabled property.
				_owner.Actions[ccSetPrivacyMode].onExecuted	+= (actionName, values) => 
				{
					onConsole?.Invoke("CPLLCSDKDeviceLock[{_device.Name}] lock:setPrivacyMode");

					bool enabled						= SOLNOTECAction.getBool(values, cEnable);

					((SOLNOTECProperty<bool>)_owner.Properties[cpPrivacyModeEnabled]).Value	= enabled;  

					_owner.Actions[ccSetPrivacyMode].returnedValue = Definitions.LockErrorCode.None;
				};
			}

			if (_device.hasPinCodes)
			{
				_owner.Actions[ccSetWrongPinCodeLimit] = new SOLNOTECAction(_owner, ccSetWrongPinCodeLimit);

				// Bound to the wrong-PIN limit range, 0 to 10.
				_owner.Actions[ccSetWrongPinCodeLimit].AddParameter<long>(cLimit, cpLockWrongPCLimitRange);
				_owner.Actions[ccSetWrongPinCodeLimit].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
				_owner.Actions[ccSetWrongPinCodeLimit].Create();

				_owner.Actions[ccSetWrongPinCodeLimit].onExecuted	+= (actionName, values) => 
				{
					onConsole?.Invoke("CPLLCSDKDeviceLock[{_device.Name}] lock:setWrongPinCodeEntryLimit");

					long change							= SOLNOTECAction.getLong(values, cLimit);

					((SOLNOTECProperty<long>)_owner.Properties[cpLockWrongPCLimit]).Value	= change;

					_owner.Actions[ccSetWrongPinCodeLimit].returnedValue = Definitions.LockErrorCode.None;
				};
			}

			if (_device.hasVolume)
			{
				_owner.Actions[ccSetVolumeLevel] = new SOLNOTECAction(_owner, ccSetVolumeLevel);

				// Bound to the volume range, 0 to 100. For example, a request of 40 is stored as
				// 40 in lock:volumeLevel.
				_owner.Actions[ccSetVolumeLevel].AddParameter<long>(cLevel, cpLockVolumeLevelRange);
				_owner.Actions[ccSetVolumeLevel].AddReturn<Definitions.LockErrorCode>(ctLockErrorCode);
				_owner.Actions[ccSetVolumeLevel].Create();

				_owner.Actions[ccSetVolumeLevel].onExecuted	+= (actionName, values) => 
				{
					onConsole?.Invoke("CPLLCSDKDeviceLock[{_device.Name}] lock:setVolumeLevel");

					long change							= SOLNOTECAction.getLong(values, cLevel);

					((SOLNOTECProperty<long>)_owner.Properties[cpLockVolumeLevel]).Value	= change;

					_owner.Actions[ccSetVolumeLevel].returnedValue = Definitions.LockErrorCode.None;
				};
			}
		}

		/// <summary>
		/// Writes state into _device.isOn and sets lock:state from it: true gives Locked, false
		/// gives Unlocked. Unlike Update, it ignores isMoving, so it never produces Locking or
		/// Unlocking.
		/// </summary>
		private void updateState(bool state)
		{
			onConsole?.Invoke(string.Format("{0}[{1}] updateState {2}:{3} S:{4} LCN:{5}", Device, _device.Name, _device.isOn, _device.isMoving, state, _owner.isLicensed));

			_device.isOn 		= state;

			((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = (_device.isOn) ? Definitions.LockState.Locked : Definitions.LockState.Unlocked;

			onConsole?.Invoke(string.Format("&&&&&&&&&& [{0}] [{1}]", _device.isOn, ((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value));
		}

		public void establishEvents()
		{
			// The log line includes the number of users, because one event is created for each
			// user.
			onConsole?.Invoke(string.Format("{0}[{1}] establishEvents  {2} {3}", Device, _device.Name, _owner, _device.users.Count));

			if (_device.hasDoorbell)
			{
				// Each event is removed before it is re-created, so calling this again replaces
				// events rather than adding them twice.
				SOLNOTECEvent.Remove(_owner, eDoorbell);

				_owner.Events[eDoorbell] = new SOLNOTECEvent(_owner, eDoorbell, "Doorbell", true);
			}

			if (_device.hasOverride)
			{
				SOLNOTECEvent.Remove(_owner, eOverride);

				_owner.Events[eOverride] = new SOLNOTECEvent(_owner, eOverride, "Override", true);
			}

			// Each user's id is the event key and its name is the label. Two users sharing an id
			// leave only the later one registered.
			foreach(SOLNOTECLockDeviceUsers u in _device.users)
			{
				SOLNOTECEvent.Remove(_owner, u.id);

				_owner.Events[u.id] = new SOLNOTECEvent(_owner, u.id, u.name, true);
			}
		}

		/// <summary>
		/// Starts the owner's polling. A failure is reported to onException instead of being thrown
		/// to the caller.
		/// </summary>
		public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke("CPLLCSDKDeviceLock[" + _device.Name + "] handleInitialization");

				// Start polling
				_owner.startPolling();
			}
			catch (Exception e) 
			{
				onException?.Invoke("CPLLCSDKDeviceLock[" + _device.Name + "] handleInitialization", e);
			}
		}

		/// <summary>
		/// Only logs the current isOn value. The lowercase update changes no property, unlike
		/// Update below.
		/// </summary>
		public void update()
		{
			try
			{
				onConsole?.Invoke(string.Format("{0}[{1}] update {2}", Device, _device.Name, _device.isOn));
			}
			catch (Exception e)
			{
				onException?.Invoke("CPLLCSDKDeviceLock[" + _device.Name + "] update", e);
			}
		}

		public void Update()
		{
			onConsole?.Invoke(string.Format("{0}[{1}] Update C:[{2}]  L:[{3}] isON:[{4}:{5}] isAv:[{6}]", Device,
				_device.Name, _device.Name, _owner.isLicensed, _device.isOn, _device.isMoving, _device.isAvailable));

			// While the owner is unlicensed, neither the online indicator nor the lock state
			// changes.
			if (!_owner.isLicensed)
			{
				return;
			}

			try
			{
				((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value	= _device.isAvailable;

				// An unavailable device is marked offline, and lock:state keeps whatever value it
				// last held.
				if (!_device.isAvailable)
				{
					return;
				}

				// isMoving picks the transitional state and isOn picks the direction. For example,
				// isMoving true with isOn false gives Unlocking, and isMoving false with isOn true
				// gives Locked.
				if (_device.isMoving)
				{
					if (_device.isOn)
					{
						((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = Definitions.LockState.Locking;
					}
					else
					{
						((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = Definitions.LockState.Unlocking;
					}
				}
				else
				{
					if (_device.isOn)
					{
						((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = Definitions.LockState.Locked;
					}
					else
					{
						((SOLNOTECProperty<Definitions.LockState>)_owner.Properties[cpLockState]).Value = Definitions.LockState.Unlocked;
					}
				}
			}
			catch (Exception e) 
			{
				onException?.Invoke("CPLLCSDKDeviceLock[" + _device.Name + "] Update", e);
			}
		}

		#endregion
	}
}
