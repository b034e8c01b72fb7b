/*
 * Base extension device that ties licence state, a status tile and user settings together.
 * Initialize builds an HttpTransport and a GatewayProtocol, then subscribes to the protocol's
 * attribute callbacks. Through those callbacks, onBools records the tile flags that
 * GetUiDefinition later uses to rewrite the UI XML. onBegin and onEnd bracket initialization.
 * onError writes icon and status text into the properties made by establishPropertiesMain and
 * commits them, holding a latch so that only the first error shows. onLicense clears that latch or
 * raises an expiry error, depending on the licence state.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.DeviceInterfaces;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using System;

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SOLNOTEC.Support;
using SOLNOTEC.License;
using SOLNOTEC.Devices;


namespace SOLNOTEC.Gateway
{
	public class SOLNOTECGatewayExtension : AExtensionDevice, ICloudConnected, ISerial, IPlatformExtension
	{
		#region Platform Specific Properties
		public Action<string> onConsole { get; set; }
		public Action<string, Exception> onException { get; set; }
		public Action<IPlatformExtension> onConnect { get; set; }
		public Action<IPlatformExtension> onDisconnect { get; set; }
		public Action<string> onSend { get; set; }
		public Action onCreatePairs { get; set; }
		#endregion

		#region Gateway Pair Properties
		public string ID { get; set; }
		public string Name { get; set; }
		public string Desc { get; set; }
		public string Manuf { get; set; }
		public string Model { get; set; }
		public string DeviceType { get; set; }
		protected IPlatform _platform { get; set; }
		protected QMotion _device { get; set; }
		protected string Extension { get; set; }
		public bool Linked { get; set; }

		public GatewayPairedDeviceInformation getInfo()
		{
			// DeviceType is passed for both of the last two constructor arguments.
			return new GatewayPairedDeviceInformation(ID, Name, Desc, Manuf, Model, DeviceType, DeviceType);
		}

		const string cClick = "If checked, pressing the room tile will toggle the state.  If unchecked, an additional page would  be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner.";


		#endregion

		#region Extension Fields		
		/// <summary>
		/// Read by DoCommand and both SetDriverPropertyValue overloads to choose between success
		/// and a "License Expired" error.
		/// </summary>
		protected bool isLicensed { get; set; }
		protected bool _isLicensed { get; set; } = true;
		/// <summary>
		/// Becomes true only in onEnd. Until then onLicense(true) skips the refresh and onError
		/// does not call onClear.
		/// </summary>
		protected bool _isInitialized { get; set; } = false;
		protected readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
		/// <summary>
		/// Works as a latch: once it is true, onError ignores further calls until onLicense(true)
		/// after initialization, or onEnd(true), clears it.
		/// </summary>
		protected bool _hasError { get; set; } = false;
		protected bool _initializing { get; set; } = false;
		#endregion

		#region Constructor		
		public SOLNOTECGatewayExtension()
		{

		}
		#endregion

		#region Shared Methods		
		/// <summary>
		/// When licensed after initialization, it clears the error latch and refreshes through
		/// onUpdate. Before initialization only the flag changes. An unlicensed state shows
		/// "^LicenseExpired" through onError, and that message is itself dropped if an error is
		/// already latched.
		/// </summary>
		protected void onLicense(bool state)
		{
			onConsole?.Invoke(string.Format("{0} Extension onLicense {1}", Extension, state));
			_isLicensed = state;

			if (state)
			{
				if (!_isInitialized) return;
				_hasError = false;
				onUpdate();
			}
			else
			{
				onError("^LicenseExpired");
			}
		}

		protected void onDebug(bool state)
		{
			onConsole?.Invoke(string.Format("Extension onDebug {0}", state));
		}

		/// <summary>
		/// Registers two boolean driver settings required at creation. Their values come back
		/// through GatewayProtocol.SetUserAttribute into onBools under the same keys.
		/// </summary>
		protected void establishAttributesScreen(bool home = false, bool room = true)
		{
			AddUserAttribute(UserAttributeType.DRIVER_SETTING, "onHome", "Show in Home Screen", "Checked to show on Home screen", true,
				UserAttributeRequiredForConnectionType.CREATE, UserAttributeDataType.BooleanType, home ? "true" : "false");

			AddUserAttribute(UserAttributeType.DRIVER_SETTING, "onRoom", "Show on Room Screen", "Checked to show in Room screen", true,
				UserAttributeRequiredForConnectionType.CREATE, UserAttributeDataType.BooleanType, room ? "true" : "false");
		}

		protected void establishAttributesClick(bool click = true)
		{
			AddUserAttribute(UserAttributeType.DRIVER_SETTING, "onClick", "Tile Clickable", cClick, true,
				UserAttributeRequiredForConnectionType.CREATE, UserAttributeDataType.BooleanType, click ? "true" : "false");
		}

		/// <summary>
		/// Must run before onError, which indexes these five keys directly and would throw
		/// KeyNotFoundException if they were missing.
		/// </summary>
		protected void establishPropertiesMain()
		{
			_properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
			_properties["secIcon"] = CreateProperty<string>(new PropertyDefinition("secIcon", "", DevicePropertyType.String));
			_properties["mainTitle"] = CreateProperty<string>(new PropertyDefinition("mainTitle", "", DevicePropertyType.String));
			_properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
			_properties["controls"] = CreateProperty<bool>(new PropertyDefinition("controls", "", DevicePropertyType.Boolean));
		}
		#endregion

		#region Extension Overrides		
		/// <summary>
		/// Logs the command and its first parameter, or empty text when there is none. The result
		/// depends only on isLicensed.
		/// </summary>
		protected override IOperationResult DoCommand(string command, string[] parameters)
		{
			onConsole?.Invoke(Extension + " DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
			return isLicensed ? new OperationResult(OperationResultCode.Success) :
							  new OperationResult(OperationResultCode.Error, "License Expired");
		}

		protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
		{
			onConsole?.Invoke(string.Format("{0} SDPV {1}:{2}", Extension, propertyKey, value));
			return isLicensed ? new OperationResult(OperationResultCode.Success) :
							   new OperationResult(OperationResultCode.Error, "License Expired");
		}

		protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
		{
			onConsole?.Invoke(string.Format("{0} SDPV Object {1}:{2}", Extension, propertyKey, value));
			return isLicensed ? new OperationResult(OperationResultCode.Success) :
							   new OperationResult(OperationResultCode.Error, "License Expired");
		}

		/// <summary>
		/// onConnect fires before the transport and protocol exist. The three attribute callbacks
		/// are subscribed after DeviceProtocol.Initialize, so attribute values raised during that
		/// call would not reach onStrings, onBools or onUShorts.
		/// </summary>
		public virtual void Initialize()
		{
			try
			{
				onConnect?.Invoke(this);

				onConsole?.Invoke(Extension + " Extension Initialize");
				ConnectionTransport = new HttpTransport();

				DeviceProtocol = new GatewayProtocol(ConnectionTransport, 1);
				DeviceProtocol.Initialize(DriverData);
				((GatewayProtocol)DeviceProtocol).onStringChanged += onStrings;
				((GatewayProtocol)DeviceProtocol).onBoolChanged += onBools;
				((GatewayProtocol)DeviceProtocol).onUShortChanged += onUShorts;
			}
			catch (Exception e) { onException?.Invoke(Extension + " Extension Initialize", e); }
		}

		protected virtual void onStrings(string key, string value)
		{
			onConsole?.Invoke(Extension + " onStrings " + key + ":" + value);
		}

		/// <summary>
		/// These tile flags are set by onBools and read by GetUiDefinition. Each stays false until
		/// its attribute arrives.
		/// </summary>
		protected bool _onHome { get; set; }
		protected bool _onRoom { get; set; }
		protected bool _onClick { get; set; }
		protected bool _onlyTile { get; set; }

		protected virtual void onBools(string key, bool value)
		{
			onConsole?.Invoke(string.Format("{0} onBools   {1}:{2}", Extension, key, value));

			// Keys other than these four are logged and otherwise ignored.
			switch (key)
			{
				case "onHome":
					_onHome = value;
					break;

				case "onRoom":
					_onRoom = value;
					break;

				case "onClick":
					_onClick = value;
					break;

				case "onlyTile":
					_onlyTile = value;
					break;
			}
		}

		protected virtual void onUShorts(string key, ushort value)
		{
			onConsole?.Invoke(string.Format("{0} onUshorts {1}:{2}", Extension, key, value));
		}

		/// <summary>
		/// Returns the stored setting converted to T with the invariant culture. When no setting
		/// exists, it saves original and returns it, so the next call finds the value. For example,
		/// a stored "5" with T int gives 5. A stored value that cannot convert throws from
		/// Convert.ChangeType.
		/// </summary>
		protected T getSetting<T>(string key, T original)
		{
			var value = original;

			var lsetting = GetSetting(key);
			if (lsetting != null)
			{
				value = (T)Convert.ChangeType(lsetting, typeof(T), CultureInfo.InvariantCulture);
			}
			else
			{
				SaveSetting(key, original);
			}

			return value;
		}

		public override void Dispose()
		{
			onConsole.Invoke("Dispose");
			base.Dispose();
		}

		/// <summary>
		/// Reads UiDefinition.xml and applies up to four text replacements in this order. onlyTile
		/// removes the MainPage navigation. When neither onClick nor onlyTile is set, the toggle
		/// action is removed. onHome and onRoom change #false to #true in their show flags. For
		/// example, with onClick false, onlyTile false and onHome true, the result has no toggle
		/// action and showinhomepage="#true". A read failure returns an empty string.
		/// </summary>
		protected override string GetUiDefinition(string uiFolderPath)
		{
			try
			{
				var file = uiFolderPath + "/UiDefinition.xml";
				onConsole?.Invoke(string.Format("{0} getUIDefinition C:{1} H:{2} R:{3} F:{4}", Extension, _onClick, _onHome, _onRoom, file));
				var text = File.ReadAllText(file);

				var textTile = _onlyTile ? text.Replace("navigation=\"show:MainPage\"", "") : text;
				// When onlyTile is set, the toggle action is kept even if onClick is false.
				var textClick = !_onClick && !_onlyTile ? textTile.Replace("action=\"command:toggle\"", "") : textTile;
				var textHome = _onHome ? textClick.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : textClick;
				return _onRoom ? textHome.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : textHome;
			}
			catch (Exception e) { onException?.Invoke(Extension + " getUIDefinition", e); }
			return "";
		}

		/// <summary>
		/// Shows the given icon and message and commits them, unless an error is already latched.
		/// Passing hasError false, as onBegin does, shows the status without latching, so a later
		/// real error still gets through.
		/// </summary>
		protected virtual void onError(string message, string icon = "icRemoteButtonRed", bool hasError = true)
		{
			onConsole?.Invoke(string.Format("{0} Extension onError {1}:{2}:{3}", Extension, message, icon, hasError));
			if (_hasError) return;

			_hasError = hasError;

			((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
			((PropertyValue<string>)_properties["secIcon"]).Value = "";
			((PropertyValue<string>)_properties["mainStatus"]).Value = message;
			// onClear receives the message only after initialization has finished.
			if (_isInitialized) onClear(message);
			Commit();
		}

		protected virtual void onClear()
		{
			onClear("");
		}

		protected virtual void onClear(string message)
		{
			onConsole.Invoke("onClear");
		}
		#endregion

		protected virtual void onUpdate()
		{
			onConsole.Invoke(Extension + " onUpdate");
		}

		/// <summary>
		/// Shows a spinner with "Initializing" but does not latch an error. onEnd is its
		/// counterpart.
		/// </summary>
		protected virtual void onBegin()
		{
			onConsole?.Invoke(Extension + " Extension onBegin");
			_initializing = true;

			onError("Initializing", "icSpinner", false);
		}

		protected virtual void onEnd()
		{
			onEnd(false);
		}

		/// <summary>
		/// reset true clears the latch so later errors show again. It then marks the extension
		/// initialized and refreshes through onUpdate. The parameterless onEnd passes false, which
		/// keeps any latched error.
		/// </summary>
		protected virtual void onEnd(bool reset)
		{
			onConsole?.Invoke(string.Format("{0} Extension onEnd {1}", Extension, reset));
			if (reset) _hasError = false;
			_initializing = false;
			_isInitialized = true;

			onUpdate();
		}
	}
}
