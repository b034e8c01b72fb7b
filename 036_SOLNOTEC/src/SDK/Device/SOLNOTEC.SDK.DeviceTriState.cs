/*
 * Drives a three-button cover block (close, open, stop) in the extension UI, turning the tri-state
 * part's state changes into setOpen, setClose or setStop on the device. The constructor builds the
 * screen, pin-code and tri-state parts, and builds an enable/disable part when the device supports
 * it. Link wires their events back here and seeds the tri-state part from isOn. The establish*
 * methods register each part with the owner, and update/updateUI write device state into the
 * owner's property table in batches, gated on error, initialization and license state. A local
 * flag captured in Link carries a stop press into the next state change.
 */
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.Cec;
using Crestron.DeviceDrivers.SDK.Common;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.HttpClient;
using Crestron.DeviceDrivers.SDK.PropertyModel;
using Crestron.DeviceDrivers.SDK.UserInterface;
using SOLNOTEC.BaseClass;
using SOLNOTEC.PropertyModel;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using System;
using static SOLNOTEC.SDK.Extension.CPLLCSDKUIX;

namespace SOLNOTEC.SDK.Device
{
	/// <summary>
	/// Holds the device model and owner shared by every part and handler; Dispose releases each
	/// part that was built.
	/// </summary>
	public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
	{
		const string Device = "CPLLCSDKDeviceTriState";
		/// <summary>
		/// Caller-assigned hooks; every call goes through ?., so an unset hook only silences
		/// output.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		/// <summary>
		/// Runs inside establishAttributes after the built-in parts and before endExtension.
		/// </summary>
		public Action addAttributes;

		internal SOLNOTECTriStateDevice _device { get; set; }
		internal ICPLLCOwner _owner { get; set; }

		#region Atrributes

		//Standard Attributes

		CPLLCSDKExtensionUIScreen _screen { get; set; }
		CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }

		//Specific Attributes

		CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
		CPLLCSDKExtensionUITriState _triState { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// The three buttons are built from the device model and handed straight to the tri-state
		/// part, not kept as fields. If an exception is thrown here, later parts stay null.
		/// </summary>
		public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
		{
			try
			{
				_device = device;
				_owner = owner;

				CPLLCSDKUIXButton close = closeButton(_device);
				CPLLCSDKUIXButton open = openButton(_device);
				// Stop gets its own button; a stop press sends setStop (see Link).
				CPLLCSDKUIXButton stop = stopButton(_device);

				// Without hasEnableDisable, _enabled stays null, and Link shows the enabled UI at
				// once.
				if (_device.hasEnableDisable) { _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner); }

				_screen = new CPLLCSDKExtensionUIScreen(_owner, _device, 10);

				_pinCode = new CPLLCSDKExtensionUIPinCode(_owner, _device, 20);

				_triState = new CPLLCSDKExtensionUITriState(_owner, _device, close, open, stop, 100);

			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}]  Constructor", e); }
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Disposes each part that exists; null parts are skipped.
		/// </summary>
		public void Dispose()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}]  Dispose");
			_enabled?.Dispose();
			_screen?.Dispose();
			_pinCode?.Dispose();
			_triState?.Dispose();
		}

		#endregion

		#region Link

		bool _lastPressed { get; set; }

		/// <summary>
		/// Forwarding and event handlers are attached to every part before _triState.Link and
		/// setValue. Any state change raised while seeding from isOn therefore reaches the handler
		/// below.
		/// </summary>
		public void Link()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}]  Link T:{_device.isTesting}  O:{_device.isOn}");

				// With an enable part, the UI follows its state; otherwise the enabled UI is shown
				// immediately.
				if (_enabled != null)
				{
					if (_device.isTesting) { _enabled.onConsole += onConsole; }
					_enabled.onException += onException;

					_enabled.onStateChanged += (b) => {
						onConsole?.Invoke($"{Device}[{_device.Name}]  enableDisable onStateChanged {b}");
						enableDisableUI(b); };
				}
				else { enableDisableUI(true); }

				if (_device.isTesting) { _screen.onConsole += onConsole; }
				_screen.onException += onException;

				if (_device.isTesting) { _pinCode.onConsole += onConsole; }
				_pinCode.onException += onException;
				_pinCode.Link(_device.isTesting);
				// On lock, only hasPin is refreshed and the buttons redrawn; the tri-state value
				// is not changed.
				_pinCode.onPinLocked += () =>
				{
					onConsole?.Invoke($"CPLLCSDKDeviceTriState[{_device.Name}]  onPinLocked");
					_device.hasPin = _pinCode.hasPinCode;
					_triState?.resetUi();
				};
				// On unlock, the pinCode property shows the current tri-state feedback, then
				// hasPin is refreshed and the buttons redrawn.
				_pinCode.onPinUnLocked += () =>
				{
					onConsole?.Invoke($"CPLLCSDKDeviceTriState[{_device.Name}]  onPinUnLocked");
					((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _triState.getFB();
					_device.hasPin = _pinCode.hasPinCode;
					_triState?.resetUi();
				};

				if (_device.isTesting) { _triState.onConsole += onConsole; }
				_triState.onException += onException;
				// Each press extends the pin-code timer.
				_triState.onButtonPressed += () => 
				{
					onConsole?.Invoke($"CPLLCSDKDeviceTriState[{_device.Name}]  TriState onButtonPressed");
					_pinCode?.timerExtend();
				};
				// A stop press leaves the block resting open: the state change it raises sends setStop.
				var stopped = false;
				// The flag is a local captured by this lambda and the state handler, so it lives
				// as long as these subscriptions.
				_triState.onStopButtonPressed += () => stopped = true;
				// Icon and status go out in one batch, with status mirrored into pinCode. Only for
				// a real device (isDevice) is a command sent.
				_triState.onStateChanged += (i, s) =>
				{
					onConsole?.Invoke($"{Device}[{_device.Name}]  TriState onStateChanged {i}:{s}  D:{_device.isDevice} V:{_triState.Value}");
					using (var pm = _owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
					{
						((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = i;
						((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = s;
						((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = s;
					}

					if (!_device.isDevice)
						return;

					// Example: after a stop press, the next state change finds stopped true, sends
					// setStop, clears the flag and skips the switch. On a non-device change, the
					// return above comes first, so the flag stays set.
					if (stopped) { stopped = false; _device.setStop(); return; }

					// Opening and Opened both send setOpen; Closing and Closed both send setClose;
					// any other type sends nothing.
					switch (_triState.getType())
					{
						case eTriStateType.Opening:
							_device.setOpen();
							break;
						case eTriStateType.Closing:
							_device.setClose();
							break;
						case eTriStateType.Opened:
							_device.setOpen();
							break;
						case eTriStateType.Closed:
							_device.setClose();
							break;
					}
				};
				_triState.Link(_device.isTesting);
				_triState.setValue(_device.isOn);
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}]  Link", e); }
		}

		#endregion

		#region License

		/// <summary>
		/// Shows license state through the onlineIndicator:isOnline entry created in
		/// establishProperties.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] licenseStateChanged {state}");
			((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
		}

		#endregion

		#region Attributes

		/// <summary>
		/// The enable, screen, pin and tri-state attributes, then the addAttributes hook, run
		/// between beginExtension and endExtension, which receives func.
		/// </summary>
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting}");
				_owner.beginExtension(true);
				_enabled?.establishAttributes("enabled");
				_screen?.establishAttributes();
				_pinCode?.establishAttributes();
				_triState?.establishAttributes();
				addAttributes?.Invoke();
				_owner.endExtension(func);


			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", e); }
		}

		#endregion

		#region Properties

		/// <summary>
		/// Base UI and main properties come first, then the online flag, starting true. The screen
		/// part's actions are also registered in this step.
		/// </summary>
		public void establishProperties()
		{
			try
			{
				_owner.Base.establishPropertiesUI();
				_owner.Base.establishPropertiesMain();

				_owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline")
				{
					Value = true
				};

				_enabled?.establishProperties();
				_pinCode?.establishProperties();
				_screen?.establishActions();
				_triState?.establishProperties();
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishProperties", e); }
		}

		#endregion

		#region Retrieve

		/// <summary>
		/// Each part reads back its own stored attribute values.
		/// </summary>
		public void RetrieveAttributes()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Attributes");

			_pinCode?.retrieveAttributes();
			_screen?.retrieveAttributes();
			_triState.retrieveAttributes();
			_enabled?.retrieveAttributes();
		}

		#endregion

		#region Actions

		long _autoClose { get; set; }
		SOLNOTECTimer _timer { get; set; }

		/// <summary>
		/// beginActions("") opens the block before each part adds its actions; the enable part
		/// registers under "Extension".
		/// </summary>
		public void establishActions()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] establishActions");
			_owner.beginActions("");

			_enabled?.establishActions("Extension");
			_pinCode?.establishActions();
			_triState?.establishActions();
		}

		#endregion

		#region Events

		/// <summary>
		/// beginEvents("") comes first; pin events register with true, and tri-state events always
		/// register.
		/// </summary>
		public void establishEvents()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents");
			_owner.beginEvents("");

			_enabled?.establishEvents("Extension");
			_pinCode?.establishEvents(true);
			_triState?.establishEvents();
		}
				
		#endregion

		#region Overrides

		/// <summary>
		/// Only logs; setup happens in Link and updateUIInitialize.
		/// </summary>
		public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] handleInitialization");
				
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] handleInitialization", e); }
		}

		/// <summary>
		/// Swaps the whole UI definition. Enabled shows the full page with the tri-state feedback
		/// as status. Disabled shows an empty page, the yellow secondary icon and "^Disabled",
		/// written to both mainStatus and pinCode in one batch.
		/// </summary>
		public void enableDisableUI(bool state)
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] enableDisableUI");
			var ui = state ? enableUI() : disableUI();
			var ic = state ? "" : "icRemoteButtonYellow";
			var ms = state ? _triState.getFB() : "^Disabled";
			using (var pm = _owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
			{
				((SOLNOTECProperty<string>)_owner.Properties["extension:uiDefinition"]).Value = ui;
				((SOLNOTECProperty<string>)_owner.Properties["secIcon"]).Value = ic;
				((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = ms;
				((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = ms;
			}
			onConsole?.Invoke("****\n\n\r" + ui + "\n\n");
		}

		/// <summary>
		/// Header, pin-code block and a "controls" group holding the tri-state buttons. A null part
		/// adds nothing, since string + null yields the other operand.
		/// </summary>
		string enableUI()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] enableUI");
			return uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin)
					+ uiPageBegin("MainPage")
					+ _pinCode?.createUI()
					+ uiControlGroupBegin("controls", 12)
					+ _triState?.createUi(15)
					+ uiControlGroupEnd(12)
					+ uiPageEnd()
					+ uiFooter();
		}		
		
		/// <summary>
		/// Header with only the home and room flags and an empty MainPage, so no buttons are shown.
		/// </summary>
		string disableUI()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] disableUI");

			return uiHeader(_device.hasHome, _device.hasRoom)
					+ uiPageBegin("MainPage")
					+ uiPageEnd()
					+ uiFooter();
		}

		#endregion

		#region Update

		/// <summary>
		/// Copies the device's isOn into the tri-state part, then refreshes the UI.
		/// </summary>
		public void update()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] update {_device.isOn}");

				_triState?.setValue(_device.isOn);
				updateUI();

			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] update", e); }
		}

		/// <summary>
		/// Sets mainTitle from coverType and initializes the enable, tri-state and pin parts in one
		/// batch. It then marks the owner initialized, so updateUI skips this on later calls.
		/// </summary>
		public void updateUIInitialize()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize {_device.iconClose}:{_device.uiClose}");
			onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize {_device.iconOpen}:{_device.uiOpen}");
			using (var pm = _owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
			{
				((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.coverType;

				_enabled?.initializeUI();
				_triState?.initializeUI();
				_pinCode?.initializeUI();
				
			}
			_owner.isInitialized = true;
		}

		/// <summary>
		/// Writes nothing while the base has an error, the owner is initializing, or it is
		/// unlicensed. The first call that passes those checks runs updateUIInitialize before
		/// refreshing the pin and tri-state parts.
		/// </summary>
		public void updateUI()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");
				if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed)
					return;

				if (!_owner.isInitialized)
					updateUIInitialize();

				onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate {_device.uiCloseFeedback}:{_device.uiOpenFeedback}");

				using (var pm = _owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
				{
					_pinCode?.updateUI();
					_triState?.updateUI();
				}
            }
            catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] onUpdate", e); }
        }

        #endregion
    }
}
