/*
 * Builds a relay device's UI from extension components. The constructor creates close and open
 * buttons plus screen, PIN-code, toggle and optional enable/disable extensions, and each establish
 * and retrieve step fans out to these extensions in turn. Link subscribes to their callbacks: a
 * PIN lock or unlock resets the toggle, a toggle press extends the PIN timer, and a toggle state
 * change writes feedback properties and then drives the relay through setClose or setOpen. Page
 * markup is built as a string and written to the owner's Ui, Close and Open properties inside
 * batched updates.
 */
using System;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Binding;
using Crestron.DeviceDrivers.EntityModel.Communications;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
	public class CPLLCSDKDeviceRelay : ICPLLCDevice,ICPLLCDeviceExtension,IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		/// <summary>
		/// Optional hook run inside establishAttributes after the built-in extensions and before
		/// endExtension, so anything it adds lands in the same block.
		/// </summary>
		public Action addAttributes;


		internal SOLNOTECRelayDevice _device { get; set; }
		internal ICPLLCOwner _owner { get; set; }
		private CPLLCSDKExtensionUIScreen _uiScreen { get; set; }
		private CPLLCSDKExtensionUIPrompts _uiPrompts { get; set; }
		private CPLLCSDKExtensionUIEnableDisable _uiEnableDisable { get; set; }
		private CPLLCSDKExtensionUIPinCode _uiPinCode { get; set; }
		private CPLLCSDKExtensionUIToggle _uiToggle { get; set; }
		private CPLLCSDKUIXButton _uiButtonClose { get; set; }
		private CPLLCSDKUIXButton _uiButtonOpen { get; set; }
		private Boolean _isOnline { get; set; } = false;
		private Int64 _logCount { get; set; } = 0;
		private SOLNOTECTimer _logTimer { get; set; }


		public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
		{
			// An exception is only reported, so every field assigned after the failing call stays
			// null.
			try
			{
				_device = device;
				_owner = owner;


				_uiButtonClose = CPLLCSDKUIX.closeButton(_device);
				_uiButtonOpen = CPLLCSDKUIX.openButton(_device);

				// The enable/disable extension exists only for devices with that feature; whether
				// it is null later decides how Link sets up the UI.
				if (_device.hasEnableDisable)
				{
					_uiEnableDisable = new CPLLCSDKExtensionUIEnableDisable(_owner);
				}

				_uiScreen = new CPLLCSDKExtensionUIScreen(_owner, _device, 10);

				_uiPinCode = new CPLLCSDKExtensionUIPinCode(_owner, _device, 20);

				_uiToggle = new CPLLCSDKExtensionUIToggle(_owner, _device, _uiButtonClose, _uiButtonOpen, 100);
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - _Promenade SDK  Open/Close -  CPLLCSDKRelayDevice constructor fail", e);
			}
		}


		public void Dispose()
		{
			// Each extension is disposed with ?., so a partly built instance can still be
			// disposed.
			_uiEnableDisable?.Dispose();

			_uiScreen?.Dispose();

			// _uiPrompts is never assigned here, so this call does nothing unless it is set elsewhere.
			_uiPrompts?.Dispose();

			_uiPinCode?.Dispose();

			_uiToggle?.Dispose();
		}

		public void Link()
		{
			// onConsole is forwarded to the extensions only in testing mode, while onException is
			// always forwarded. Subscriptions use +=, so each further Link call attaches every
			// handler again.
			try
			{
				onConsole?.Invoke(string.Format("\r\n{0} {1} - link isTesting? {2}", "/r/l", _device.Name, _device.isTesting));

				// Without an enable/disable extension, the UI is built enabled at once. Otherwise
				// it is built when that extension raises onStateChanged.
				if (_uiEnableDisable != null)
				{
					if (_device.isTesting)
					{
						_uiEnableDisable.onConsole += onConsole;
					}


					_uiEnableDisable.onException += onException;

					_uiEnableDisable.onStateChanged += _uiEnableDisableStateChanged;
				}
                else
                    enableDisableUI(true);

                // UI SCREEN
                if (_device.isTesting)
				{
					_uiScreen.onConsole += onConsole;
				}

				_uiScreen.onException += onException;



				// UI PIN CODE
				if (_device.isTesting)
				{
					_uiPinCode.onConsole += onConsole;
				}

				_uiPinCode.onException += onException;

				// The PIN extension links before onPinLocked and onPinUnLocked are attached, so
				// either one raised during this call reaches no handler here.
				_uiPinCode.Link(_device.isTesting);

				_uiPinCode.onPinLocked += _uiPinCodeLocked;

				_uiPinCode.onPinUnLocked += _uiPinCodeUnlocked;

				// UI TOGGLE
				if (_device.isTesting)
				{
					_uiToggle.onConsole += onConsole;
				}

				_uiToggle.onException += onException;


				_uiToggle.onButtonPressed += _uiToggleButtonPressed;

				_uiToggle.onStateChanged += _uiToggleStateChanged;

				// Unlike the PIN extension, the toggle links after its handlers are attached.
				_uiToggle.Link(_device.isTesting);
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - link failed", e);
			}
		}

		public void licenseStateChanged(bool state)
		{
			((SOLNOTECProperty<bool>)_owner.Properties[Identifiers.Attributes.Status]).Value = state;
		}

		public void establishAttributes(
			DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{

				onConsole?.Invoke(
					string.Format(
						"\r\n\r\n{0} {1} - attrib - isTesting  - {2}  hasUI - {3} ", "/r/l", _device.Name,
						_owner.isTesting, _device.hasUi));


				// Opens one block that the screen, PIN, toggle and optional enable/disable
				// extensions and then addAttributes all add to, before endExtension applies it
				// through func.
				_owner.beginExtension(true);

				_uiScreen.establishAttributes();

				_uiPinCode.establishAttributes();

				_uiToggle.establishAttributes();

				_uiEnableDisable?.establishAttributes(Identifiers.Parameters.Auto);

				addAttributes?.Invoke();

				_owner.endExtension(func);
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - Open/Close establishAttributes failure", e);
			}
		}

		public void RetrieveAttributes()
		{
			onConsole?.Invoke("device " + _device.Name + " - RETRIEVE  attributes");

			_uiPinCode?.retrieveAttributes();

			_uiScreen?.retrieveAttributes();

			_uiToggle.retrieveAttributes();

			_uiEnableDisable?.retrieveAttributes();
		}

		public void establishProperties()
		{
			try
			{
				onConsole?.Invoke("device " + _device.Name + " - _Promenade SDK  Open/Close -   establish properties");

				// The base's main properties are created before Status and the extension
				// properties.
				_owner.Base.establishPropertiesMain();

				_owner.Properties[Identifiers.Attributes.Status] =
					new SOLNOTECProperty<bool>(_owner.Entity, Identifiers.Attributes.Status)
						{
							Value = true
						};

				_uiEnableDisable?.establishProperties();

                _uiPinCode?.establishProperties();

                _uiToggle?.establishProperties();
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - _Promenade SDK  Open/Close -   establish properties", e);
			}
		}

		public void establishActions()
		{
			onConsole?.Invoke("device " + _device.Name + " - _Promenade SDK  Open/Close -   establish actions");

			_uiEnableDisable?.establishActions(Identifiers.Actions.Enable);

            _uiPinCode?.establishActions();

            _uiToggle?.establishActions();
		}

		public void establishEvents()
		{
			onConsole?.Invoke("device " + _device.Name + " - page - relay - establish events");

			_uiEnableDisable?.establishEvents(Identifiers.Actions.Enable);

			_uiPinCode?.establishEvents(Identifiers.Actions.Screen);


			// Only the toggle's events depend on hasEvents; enable/disable and PIN events are
			// registered either way.
			if (!_device.hasEvents)
			{
				return;
			}


			_uiToggle?.establishEvents();
		}

		public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke("device " + _device.Name + " - handle initialization");
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - handle initialization", e);
			}
		}

		public void enableDisableUI(bool state)
		{
			onConsole?.Invoke("device " + _device.Name + " - enableDisableUI()");

			// When enabled, Close is given an empty string and Open gets the toggle's current
			// feedback. When disabled, both are set to GRAY. Open and OpenLabel always receive the
			// same value, and the four writes share one batched update.
			var fieldUI = state == true ? uiEnabled() : uiDisabled();
			var fieldClose = state == true ? string.Empty : "GRAY";
			var fieldOpen = state == true ? _uiToggle.getFB() : "GRAY";

			using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.Ui]).Value = fieldUI;
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.Close]).Value = fieldClose;
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.Open]).Value = fieldOpen;
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.OpenLabel]).Value = fieldOpen;
			}

			onConsole?.Invoke("device - properties update complete is set to - " + fieldUI + " - done");
		}

		private String uiEnabled()
		{
			onConsole?.Invoke(string.Format(
				"\r\n{0} {1} - uiEnabled -  hasHome?  {2}   hasRoom?  {3}  hasClick?  {4}  hasTileOnly?  {5}  hasPin?  {6} ",
				"/r/l", _device.Name,
				_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin));

			// A null extension adds nothing, because concatenating a null string yields empty
			// text. The toggle UI sits inside the kg00 control group.
			return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin)
					+ CPLLCSDKUIX.uiPageBegin("0", true)
					+ _uiPinCode?.createUI()
					+ CPLLCSDKUIX.uiControlGroupBegin("kg00", 12)
					+ _uiToggle?.createUI(15)
					+ CPLLCSDKUIX.uiControlGroupEnd(12)
					+ CPLLCSDKUIX.uiPageEnd()
					+ CPLLCSDKUIX.uiFooter();
		}

		private String uiDisabled()
		{
			onConsole?.Invoke("device " + _device.Name + " - uiDisabled()");

			// Uses only the home and room flags and an empty page, so no controls are shown.
			return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom)
					+ CPLLCSDKUIX.uiPageBegin("0", true)
					+ CPLLCSDKUIX.uiPageEnd()
					+ CPLLCSDKUIX.uiFooter();
		}

		public void updateUIInitialize()
		{
			onConsole?.Invoke("device " + _device.Name + " - updateUIInitialize() - icon  " + _device.iconClose + " - ui - " + _device.uiClose);
			onConsole?.Invoke("device " + _device.Name + " - updateUIInitialize() - icon  " + _device.iconOpen + " - ui - " + _device.uiOpen);

			// Cover type and each extension's initial values go out in one batch; isInitialized is
			// then set, so updateUI calls this only once.
			using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.CoverType]).Value = _device.coverType;

				_uiEnableDisable?.initializeUI();

				_uiPinCode?.initializeUI();
				_uiToggle?.initializeUI();
			}

			_owner.isInitialized = true;
		}

		public void updateUI()
		{
			try
			{
				onConsole?.Invoke(
					string.Format(
						"\r\n\r\n{0} {1} - updateUI - {2} _hasError,  {3} initializing,  isLicensed {4}  isEnabled {5}  isClosed {6} ", "/r/l",
						_device.Name, _owner.Base._hasError, _owner.initializing, _owner.isLicensed, _owner.isEnabled, _device.isOn));

				// Skips when the base has an error, during initialization, or when unlicensed. The
				// first call that passes these checks also runs the one-time initialization.
				if (_owner.Base._hasError || _owner.initializing || _owner.isLicensed == false)
				{
					return;
				}

				if (!_owner.isInitialized)
				{
					updateUIInitialize();
				}

				onConsole?.Invoke("device " + _device.Name + " - updateUI - icon  " + _device.uiCloseFeedback + " - ui - " + _device.uiOpenFeedback);

				using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
				{
					_uiPinCode?.updateUI(true, true);

					_uiToggle?.updateUI(true, true);
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("device " + _device.Name + " - updateUI - exception", e);
			}
		}


		/// <summary>
		/// UI controls.
		/// </summary>
		private void _uiEnableDisableStateChanged(bool b)
		{
			onConsole?.Invoke(
				string.Format("\r\n{0} {1} - _uiENABLEShowStateChanged() - b -  {2}  ", "/r/l", _device.Name, b));

			// The extension's bool goes straight to enableDisableUI: true rebuilds the full page
			// and false rebuilds the empty one.
			enableDisableUI(b);
		}


		/// <summary>
		///     UI Pin Code feedback actions.
		/// </summary>
		private void _uiPinCodeLocked()
		{
			onConsole?.Invoke("device " + _device.Name + " - _uiPinCodeLocked()   ");


			// Copies the extension's PIN state onto the device. When the device has neither a
			// dedicated close nor open control, the toggle Value is forced true before resetUi
			// redraws it.
			_device.hasPin = _uiPinCode.hasPinCode;

			// reset the UI showing close button only.

			if (!_device.hasClose && !_device.hasOpen)
			{
				_uiToggle.Value = true;
			}

			_uiToggle?.resetUi();
		}

		private void _uiPinCodeUnlocked()
		{
			// OpenLabel is refreshed from the toggle's label before the PIN state is copied;
			// without dedicated close or open controls, the toggle Value is forced false before
			// reset.
			onConsole?.Invoke("device " + _device.Name + " - _uiPinCodeUnlocked ");

			((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.OpenLabel]).Value =
				_uiToggle.getLabel();

			_device.hasPin = _uiPinCode.hasPinCode;

			// reset the UI showing open and close buttons.
			if (!_device.hasClose && !_device.hasOpen)
			{
				_uiToggle.Value = false;
			}

			_uiToggle.resetUi();
		}

		/// <summary>
		/// UI Time Controls
		/// </summary>
		private void _uiToggleButtonPressed()
		{
			// Any toggle press pushes back the PIN timer, so activity keeps the PIN-unlocked UI
			// open.
			_uiPinCode?.timerExtend();
		}

		/// <summary>
		/// UI Toggle feedback actions.
		/// </summary>
		private void _uiToggleStateChanged(string fb, string label)
		{
			// Feedback is published first, then only a real device (isDevice) is driven: Value
			// true calls setClose and false calls setOpen. For example, with Value true,
			// ClosePressedFeedback gets fb, Open and OpenLabel get label, and then setClose runs.
			onConsole?.Invoke(
				string.Format("\r\n{0} {1} - _uiToggleStateChanged() - device is device?  {2}", "/r/l", _device.Name, _device.isDevice));

			using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.ClosePressedFeedback]).Value = fb;
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.Open]).Value = label;
				((SOLNOTECProperty<string>)_owner.Properties[Identifiers.States.OpenLabel]).Value = label;
			}

			if (!_device.isDevice)
			{
				return;
			}


			if (_uiToggle.Value)
			{
				_device.setClose();
			}
            else
            {
				_device.setOpen();
            }
				
		}
	}
}
