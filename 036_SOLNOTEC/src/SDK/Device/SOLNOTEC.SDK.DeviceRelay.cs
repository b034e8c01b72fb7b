/*
 * Drives a two-state relay block in the extension UI. A single toggle, built from the device's
 * close and open buttons, sends setClose when its value is true and setOpen when it is false. The
 * constructor builds the screen, pin-code and toggle parts, and builds an enable/disable part only
 * when the device supports it. Link then wires their events back to this class, seeds the toggle
 * from isOn and runs the first UI pass. The establish* methods register each part with the owner,
 * and update/updateUI write state into the owner's property table inside batched updates, gated on
 * error, initialization and license state.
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
	/// Holds the device model and owner that every part and handler below reads and writes.
	/// </summary>
	public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension
	{
		const string Device = "CPLLCSDKDeviceRelay";
		/// <summary>
		/// Caller-assigned hooks; every call goes through ?., so an unset hook only silences
		/// logging or error reporting.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		/// <summary>
		/// Runs inside establishAttributes after the built-in parts, so extra attributes land
		/// before endExtension.
		/// </summary>
		public Action addAttributes;

		internal SOLNOTECRelayDevice _device { get; set; }
		internal ICPLLCOwner _owner { get; set; }

        #region Atrributes

        //Standard Attributes

        CPLLCSDKExtensionUIScreen _screen { get; set; }
		CPLLCSDKExtensionUIPrompts _prompts { get; set; }
		CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }

		//Specific Attributes

		CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
		CPLLCSDKExtensionUIToggle _toggle { get; set; }
		CPLLCSDKUIXButton _onB { get; set; }
		CPLLCSDKUIXButton _offB { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The toggle receives the close button as its on state and the open button as its off
        /// state, matching Link, where Value true sends setClose. If an exception is thrown here,
        /// parts after the failing step stay null.
        /// </summary>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
		{
			try
			{
				_device = device;
				_owner = owner;

				_onB = closeButton(_device);
				_offB = openButton(_device);

				// Without hasEnableDisable, _enabled stays null, and Link then shows the enabled
				// UI at once.
				if (_device.hasEnableDisable) { _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner); }

				_screen = new CPLLCSDKExtensionUIScreen(_owner, _device, 10);

				_pinCode = new CPLLCSDKExtensionUIPinCode(_owner, _device, 20);

				_toggle = new CPLLCSDKExtensionUIToggle(_owner, _device, _onB, _offB, 100, false);

			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}]  Constructor", e); }
		}

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes each part that exists; null parts from a partial construction are skipped.
        /// </summary>
        public void Dispose()
		{
			_enabled?.Dispose();
			_screen?.Dispose();
			_prompts?.Dispose();
			_pinCode?.Dispose();
			_toggle?.Dispose();
		}

		#endregion

		#region Link

		bool _lastPressed { get; set; }

		/// <summary>
		/// Run after construction: it forwards errors from each part (console output only when
		/// isTesting), subscribes to part events, then seeds the toggle from the device and runs
		/// the first UI pass.
		/// </summary>
		public void Link()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}]  Link {_device.isTesting}");

				// With an enable part, the UI follows its state changes; without one, the enabled
				// UI is shown immediately.
				if (_enabled != null)
				{
					if (_device.isTesting) { _enabled.onConsole += onConsole; }
					_enabled.onException += onException;

					_enabled.onStateChanged += (b) => {
						onConsole?.Invoke($"{Device}[{_device.Name}] enableDisable  onStateChanged {b}");
						enableDisableUI(b); };
				}
				else { enableDisableUI(true); }

				if (_device.isTesting) { _screen.onConsole += onConsole; }
				_screen.onException += onException;

				if (_device.isTesting) { _pinCode.onConsole += onConsole; }
				_pinCode.onException += onException;
				_pinCode.Link(_device.isTesting);
				// On lock, hasPin is refreshed from the pin part. A device with neither close nor
				// open capability has its toggle forced on (Value true) before the redraw.
				_pinCode.onPinLocked += () => {
					onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  onPinLocked");
					_device.hasPin = _pinCode.hasPinCode;

					if(!(_device.hasClose || _device.hasOpen))
					{
						_toggle.Value = true;
					}
					
					_toggle?.resetUi();
				};
				// On unlock, the pinCode property shows the toggle's label before hasPin is
				// refreshed. A device with neither close nor open has its toggle forced off.
				_pinCode.onPinUnLocked += () => {
					onConsole?.Invoke($"CPLLCSDKDeviceRelay[{_device.Name}]  onPinUnLocked");
					((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _toggle.getLabel();
					_device.hasPin = _pinCode.hasPinCode;

					if (!(_device.hasClose || _device.hasOpen))
					{
						_toggle.Value = false;
					}

					_toggle.resetUi();
				};

				if (_device.isTesting) { _toggle.onConsole += onConsole; }
				_toggle.onException += onException;
				// Each toggle press extends the pin-code timer.
				_toggle.onButtonPressed += () => { _pinCode?.timerExtend(); };
				// Icon and status are written as one batch, with status mirrored into pinCode.
				// Only when isDevice is set does the value become a command: true sends setClose,
				// false sends setOpen.
				_toggle.onStateChanged += (i, s) =>
				{
					onConsole?.Invoke($"{Device}[{_device.Name}]  toggle pmStateChanged {_device.isDevice}");
					using (var pm = _owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
					{
						((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = i;
						((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = s;
						((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = s;
					}

					if (!_device.isDevice)
						return;

					if (_toggle.Value)
					{
						_device.setClose();
					}
					else
					{
						_device.setOpen();
					}
				};
				// Handlers are subscribed before Link and setValue, so any state change raised
				// while seeding from isOn already reaches them.
				_toggle.Link(_device.isTesting);
				_toggle.setValue(_device.isOn);

				// Called directly so the title and part UI are initialized even when updateUI's
				// error, initializing or license check returns early.
				updateUIInitialize();
				updateUI();

            }
            catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}]  Link", e); }
        }

        #endregion

        #region License

        /// <summary>
        /// Shows license state as the online flag, using the entry created in establishProperties.
        /// </summary>
        public void licenseStateChanged(bool state)
		{
			((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
		}

		#endregion

		#region Attributes

		/// <summary>
		/// All part attributes and the addAttributes hook run between beginExtension and
		/// endExtension; func goes to endExtension.
		/// </summary>
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} {_device.hasUi} ");
				_owner.beginExtension(true);
				_screen.establishAttributes();
				_pinCode.establishAttributes();
				_toggle.establishAttributes();
				_enabled?.establishAttributes("enabled");
				addAttributes?.Invoke();
				_owner.endExtension(func);
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", e); }
		}

		/// <summary>
		/// Each part reads back its own stored attribute values.
		/// </summary>
		public void RetrieveAttributes()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Attributes");

			_pinCode?.retrieveAttributes();
			_screen?.retrieveAttributes();
			_toggle.retrieveAttributes();
			_enabled?.retrieveAttributes();
		}

		#endregion

		#region Properties

		public void establishProperties()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishProperties");

				_owner.Base.establishPropertiesUI();
				_owner.Base.establishPropertiesMain();

				// Starts true; licenseStateChanged overwrites it later.
				_owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline")
				{
					Value = true
				};

				_enabled?.establishProperties();
				_pinCode?.establishProperties();
				_toggle?.establishProperties();

			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishProperties", e); }
		}

		#endregion

		#region Actions

		long _autoClose { get; set; }
		SOLNOTECTimer _timer { get; set; }

		/// <summary>
		/// Registers actions for whichever parts exist; the enable part registers under
		/// "Extension".
		/// </summary>
		public void establishActions()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] establishActions");

			_enabled?.establishActions("Extension");
			_pinCode?.establishActions();
			_toggle?.establishActions();
		}

		#endregion

		#region Events

		/// <summary>
		/// Enable and pin events always register. Toggle events register only when hasEvents is
		/// set.
		/// </summary>
		public void establishEvents()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents");

				_enabled?.establishEvents("Extension");

				_pinCode?.establishEvents("Pin");

				if (!_device.hasEvents)
					return;

				_toggle?.establishEvents();
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishEvents", e); }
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
		/// Swaps the whole UI definition. Enabled shows the full page with the toggle's feedback as
		/// status. Disabled shows an empty page, the yellow secondary icon and "^Disabled". Status
		/// is copied into both mainStatus and pinCode in one batch.
		/// </summary>
		public void enableDisableUI(bool state)
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] enableDisableUI");
			var ui = state ? enableUI() : disableUI();
			var ic = state ? "" : "icRemoteButtonYellow";
			var ms = state ? _toggle.getFB() : "^Disabled";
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
		/// Concatenates the header, the pin-code block and a "controls" group holding the toggle. A
		/// null part adds nothing, because string + null yields the other operand.
		/// </summary>
		string enableUI()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] enableUI H:{_device.hasHome} R:{_device.hasRoom} C:{_device.hasClick} T:{_device.hasTileOnly} P:{_device.hasPin}");

			return uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin)
					+ uiPageBegin("MainPage")
					+ _pinCode?.createUI()
					+ uiControlGroupBegin("controls", 12)
					+ _toggle?.createUI(15)
					+ uiControlGroupEnd(12)
					+ uiPageEnd()
					+ uiFooter();
		}

		/// <summary>
		/// Header with only the home and room flags and an empty MainPage, so no controls are
		/// shown.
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
		/// Copies the device's isOn into the toggle, then refreshes the UI.
		/// </summary>
		public void update()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] update {_device.isOn}");
				_toggle?.setValue(_device.isOn);
				updateUI();
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] update", e); }
		}

		/// <summary>
		/// Sets mainTitle from coverType and lets each part initialize in one batch. It then marks
		/// the owner initialized, so updateUI does not repeat this.
		/// </summary>
		public void updateUIInitialize()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize {_device.iconClose}:{_device.uiClose}");
			onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize {_device.iconOpen}:{_device.uiOpen}");

			using (var pm = _owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
			{
				((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.coverType;

				_enabled?.initializeUI();
				_pinCode?.initializeUI();
				_toggle?.initializeUI();

			}
			_owner.isInitialized = true;
		}

		/// <summary>
		/// Writes nothing while the base reports an error, the owner is initializing, or it is
		/// unlicensed. For example, with isLicensed false, update() still sets the toggle value,
		/// but the parts' UI is not refreshed here.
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
					_toggle?.updateUI();
				}             

            }
            catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] onUpdate", e); }
        }

        #endregion
    }
}
