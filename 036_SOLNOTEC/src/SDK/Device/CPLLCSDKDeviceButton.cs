/*
 * Adapts a button device to the driver's extension UI. The constructor builds the screen and
 * button helpers, and an enable/disable helper when the device supports it. Link attaches the
 * console and exception callbacks and pushes the first UI state. The establish methods register
 * attributes, properties, actions and events through the same helpers. Shared state lives in the
 * owner's Properties dictionary, which enableDisableUI, updateUIInitialize and updateUI write
 * inside batched updates. updateUI does nothing while the owner has an error, is initializing or
 * is unlicensed.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	public class CPLLCSDKDeviceButton : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
	{
		/// <summary>
		/// Tag placed in front of console and exception messages, in the form Device[name].
		/// </summary>
		private const string Device = "CPLLCSDKDeviceButton";
		public System.Action<string> onConsole;
		private Extension.CPLLCSDKExtensionUIScreen _screen { get; set; }
		private Extension.CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
		private Extension.CPLLCSDKExtensionUIButton _button { get; set; }
		/// <summary>
		/// Close-button definition built from the device and handed to the button helper; the
		/// constructor clears its id before handing it over.
		/// </summary>
		private Extension.CPLLCSDKUIXButton _offB { get; set; }
		/// <summary>
		/// Receives a context string and the exception from the catch blocks in this class, and
		/// Link forwards it to every helper.
		/// </summary>
		public Action<string, Exception> onException = null;
		/// <summary>
		/// Optional hook that establishAttributes runs after the helpers register their attributes
		/// and before endExtension, so a caller can add its own attributes to the same extension.
		/// </summary>
		public Action addAttributes = null;
		internal SOLNOTEC.BaseClass.SOLNOTECButtonDevice _device { get; set; }
		internal ICPLLCOwner _owner { get; set; }
		/// <summary>
		/// _offB must exist before the button helper, which receives it. The enable/disable helper
		/// is created only when hasEnableDisable is set, so every later use of _enabled is
		/// null-checked.
		/// </summary>
		public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECButtonDevice device)
		{
			try
			{
				_device = device;
				_owner = owner;
				_offB = Extension.CPLLCSDKUIX.closeButton( _device );
				_offB.id = "";

				if(_device.hasEnableDisable)
					_enabled = new Extension.CPLLCSDKExtensionUIEnableDisable(_owner);

				_screen = new Extension.CPLLCSDKExtensionUIScreen(_owner, _device, 10);
				_button = new  Extension.CPLLCSDKExtensionUIButton(_owner, device, _offB, 30);
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}]  Constructor", e); }
		}
        public void Dispose() 
		{
			// The null-conditional calls cover _enabled, which is absent without enable/disable
			// support, and any helper left unset when the constructor threw part way through.
			_enabled?.Dispose();
			_screen?.Dispose();
			_button?.Dispose();
		}
        public void Link()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}]  Link {_device.isTesting}");

				// With enable/disable support, the UI follows the helper's onStateChanged. Without
				// it, the full enabled UI is built once, right away.
				if( _enabled != null )
				{
					// Console output from a helper is wired only in testing mode, while exceptions
					// are always forwarded.
					if(_device.isTesting)
						_enabled.onConsole += onConsole;
					_enabled.onException += onException;
					_enabled.onStateChanged += (b) => 
					{ 
						onConsole?.Invoke($"{Device}[{_device.Name}] enableDisable  onStateChanged {b}");
						enableDisableUI(b);
					};
				}
				else
				{
					enableDisableUI(true);
				}
			
				if(_device.isTesting)
					_screen.onConsole += onConsole;
				_screen.onException += onException;

				if(_device.isTesting)
					_button.onConsole += onConsole;
				_button.onException += onException;
				_button.Link(_device.isTesting);

				// updateUIInitialize sets the owner's isInitialized, so the updateUI call that
				// follows skips its own initialization step.
				updateUIInitialize();
				updateUI();
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}]  Link", e); }
		}
		bool _lastPressed { get; set; }
		public void licenseStateChanged(bool state )
		{
		}
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} {_device.hasUi} ");
				// beginExtension and endExtension bracket the registrations. endExtension receives
				// func only after the helpers and addAttributes have registered theirs.
				_owner.beginExtension(true,false);

				_screen?.establishAttributes( );
				_button?.establishAttributes( );
				_enabled?.establishAttributes("enabled");
				addAttributes?.Invoke( );
				_owner.endExtension(func);
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", e); }
		}
		public void RetrieveAttributes() 
		{ 
			onConsole?.Invoke("CPLLCSDKDeviceButton[" + _device.Name + "]  Retrieve Attributes");
			_screen?.retrieveAttributes( );
			_button?.retrieveAttributes( );
			_enabled?.retrieveAttributes( );
		}
		public void establishProperties()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishProperties");
				// The base UI and main properties come first, then the online indicator, then the
				// helper properties.
				_owner.Base.establishPropertiesUI();
				_owner.Base.establishPropertiesMain();
				// The object initializer runs after construction, so the property is created with
				// false and then set to true, making the device report online from the start.
				_owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(  _owner, "onlineIndicator:isOnline", value:false, isLive:true) { Value = true };
				_enabled?.establishProperties();
				_button?.establishProperties();
			}
			catch( Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishProperties", e); }
		}
		public void establishActions()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] establishActions");
			_enabled?.establishActions("Extension");
			_button?.establishActions(true,true,false);
			// The toggle UI action goes through triggerEvent, which is the same path external
			// callers use to fire the button helper's event.
			SOLNOTECAction.UI(_owner, "toggle").onExecuted += ( a,v) => 
			{
					onConsole?.Invoke($"{Device}[{_device.Name}]  toggle");
					triggerEvent();
			};
		}

		
		public void establishEvents()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents");
				_enabled?.establishEvents("Extension");
				// The enable/disable events register even when the device has no events; only the
				// button events depend on hasEvents.
				if(!_device.hasEvents)
					return;
				_button?.establishEvents(true,true,true);
			}
			catch( Exception e) { onException?.Invoke($"{Device}[{_device.Name}] establishEvents", e); }
		}
		public void triggerEvent()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] triggerEvent");
			_button?.triggerEvent( );
		}
				
				
		public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] handleInitialization");
			}
			catch( Exception e) { onException?.Invoke($"{Device}[{_device.Name}] handleInitialization", e); }
		}
		/// <summary>
		/// Picks the full or empty page definition and writes it, together with the matching
		/// secondary icon and status, in one batched update. For example, state false gives the
		/// disableUI page, icon icRemoteButtonYellow and status ^Disabled in both mainStatus and
		/// pinCode. State true gives an empty icon and the button helper's current text.
		/// </summary>
		public void enableDisableUI(bool state)
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] enableDisableUI");
			string definition = state ? enableUI() : disableUI();
			string secIcon = state ? "" : "icRemoteButtonYellow";
			string status = state ? _button.Value.text : "^Disabled";
			using( _owner.Base.PropertyChangeTracker.StartBatchedUpdate() )
			{
				(_owner.Properties["extension:uiDefinition"] as SOLNOTECProperty<string>).Value = definition;
				(_owner.Properties["secIcon"] as SOLNOTECProperty<string>).Value = secIcon;
				(_owner.Properties["mainStatus"] as SOLNOTECProperty<string>).Value = status;
				(_owner.Properties["pinCode"] as SOLNOTECProperty<string>).Value = status;
			}
			onConsole?.Invoke("****\n\n\r" + definition + "\n\n");
		}
		private string enableUI()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] enableUI H:{_device.hasHome} R:{_device.hasRoom} C:{_device.hasClick} T:{_device.hasTileOnly} P:{_device.hasPin}");
			// Joins the header, which takes all five device flags, a MainPage holding a controls
			// group around the button markup, and the footer.
			return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin)
			+CPLLCSDKUIX.uiPageBegin("MainPage",true)
			+CPLLCSDKUIX.uiControlGroupBegin("controls",12)
            + _button?.createUI(15,true,true)
			+CPLLCSDKUIX.uiControlGroupEnd(12)
			+CPLLCSDKUIX.uiPageEnd()
			+CPLLCSDKUIX.uiFooter();
		}
		private string disableUI()
		{
			onConsole?.Invoke($"{Device}[{_device.Name}] disableUI");
			// The disabled page passes only the home and room flags and contains no controls
			// group, so no button is shown.
			return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom)
			+CPLLCSDKUIX.uiPageBegin("MainPage",true)
			+CPLLCSDKUIX.uiPageEnd()
			+CPLLCSDKUIX.uiFooter();
		}


		/// <summary>
		/// Public entry point that runs updateUI inside its own try block.
		/// </summary>
		public void update()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] update");
				updateUI();
			}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] update", e); }
		}
		/// <summary>
		/// isInitialized is set after the batch closes, and it is what lets updateUI skip this step
		/// on later calls.
		/// </summary>
		public void updateUIInitialize()
		{
			using( _owner.Base.PropertyChangeTracker.StartBatchedUpdate() )
			{
				(_owner.Properties["mainIcon"] as SOLNOTECProperty<string>).Value = _device.iconClose;
				(_owner.Properties["mainTitle"] as SOLNOTECProperty<string>).Value = _device.coverType;
				_enabled?.initializeUI();
				_button?.initializeUI();
			}
			_owner.isInitialized = true;
		}
		public void updateUI()
		{
			try
			{
				onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");
				// Returns early while the owner has an error, is still initializing or is
				// unlicensed. The first update that gets through runs updateUIInitialize if Link
				// has not already done so.
				if( _owner.Base._hasError || _owner.initializing || !_owner.isLicensed )
					return;
					
				if(!_owner.isInitialized)
					updateUIInitialize();
				onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate " + _device.uiCloseFeedback + ":" + _device.uiOpenFeedback);
				using(_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
				{
                	// The button refresh runs inside a batched update.
                	_button?.updateUI(true, true);
				}
        	}
			catch (Exception e) { onException?.Invoke($"{Device}[{_device.Name}] onUpdate", e); }
		}
	}
}
