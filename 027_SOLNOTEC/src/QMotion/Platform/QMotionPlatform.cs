/*
 * Hosts the shade cloud integration as a Crestron gateway driver. Construction wires the license
 * callbacks and declares the user settings. Initialize builds the gateway transport and protocol,
 * whose string callbacks feed the license key, gateway id and cloud address into the shared
 * QMotion client. Connect links the license and client, reloads a saved token and adds a hub
 * extension for entering an integration code. Once a token exists, onCreatePairs adds one
 * extension per shade and per group. onLink and onDeLink keep each extension's event subscriptions
 * in step with its Linked flag.
 */
using SOLNOTEC.Devices;
using SOLNOTEC.Gateway;
using SOLNOTEC.License;
using SOLNOTEC.QMotion.Platform.Extensions;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SOLNOTEC.QMotion.Platform
{
  public class QMotionPlatform : AGateway, ISerial, ICloudConnected, IPlatform
  {
    private const string _en = "QMotionPlatform";
    private const string _ei = "qm";
    /// <summary>
    /// Seeds both _isTesting and _isDebugging; with false, debug output depends on the license
    /// alone.
    /// </summary>
    private const bool et = false;

    private const string cObtain =
    "Clicking the link, on the right, takes you to SOLNOTEC.example where license keys can be obtained.  " +
    "A purchased license key is required to be entered into either the License Manager the extension's license key field for each installed SOLNOTEC extension/driver " +
    "to function past 2 hours.  " +
    "For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  " +
    "Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r" +
    "\r" +
    "The License Manager must be installed along with this extension/driver.  " +
    "The License Manager can be found at Drivers->License Manager->Example Integrations->License Manager. \r" +
    "\r" +
    "SOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, " +
    "the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";

    private const string cGateway = "The id of the QzHub3 gateway, as the QMotion cloud lists it; shades and groups are listed for this gateway.";
    private const string cCloud = "The address of the QMotion shade cloud.";

    private const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";

    public event sendBool onPlatformLicense;
    public event sendBool onPlatformDebug;
    public event sendNothing onPlatformDisconnect;
    public bool isDebugging { get { return _isDebugging; } set { _isDebugging = value; } }
    public Action<string> onError { get; set; }

    /// <summary>
    /// Built by the field initializer, so it exists before the constructor body runs setID and
    /// subscribes to it.
    /// </summary>
    protected LicenseKey _license { get; set; } = new LicenseKey(System.Reflection.Assembly.GetExecutingAssembly(), 60);
    protected bool _isInitialized { get; set; } = false;
    protected bool _isDebugging { get; set; } = false;
    protected bool _isTesting { get; set; } = false;

    /// <summary>
    /// One client is shared by the platform and every extension it creates, so the token, gateway
    /// id and Url set here apply to all of them.
    /// </summary>
    private readonly SOLNOTEC.Devices.QMotion _device = new SOLNOTEC.Devices.QMotion();

    public QMotionPlatform()
    {
      try
      {
        // _isDebugging is still false at this point, so this line is never printed.
        onConsole("Platform Constructor");

        _isTesting = et;
        _isDebugging = et;

        _license.setID(_ei);

        establishLicense();
        establishAttributes();
      }
      catch (Exception ex) { onException("Platform Constructor", ex); }
    }

    /// <summary>
    /// Subscribes to the license events and computes the first debug flag, passing it to subclasses
    /// through onPlatformDebugStateChanged.
    /// </summary>
    private void establishLicense()
    {
      onConsole("Platform establishPlatformLicense");

      _license.onException += onException;
      _license.onLicensed += onPlatformLicensed;
      _license.onDebugging += onPlatformDebugging;
      _license.onCommand += onPlatformCommand;
      _license.onDispose += onPlatformDispose;

      _isDebugging = _isTesting || _license.isDebugging;
      onPlatformDebugStateChanged(_isDebugging);
    }

    /// <summary>
    /// Clears the license's callback slots when the license reports its disposal.
    /// </summary>
    private void onPlatformDispose()
    {
      onConsole("Platform onPlatformDispose");
      _license.onConsole = null;
      _license.onLicensed = null;
      _license.onDebugging = null;
      _license.onCommand = null;
      _license.onDispose = null;
    }

    private void onPlatformLicensed()
    {
      onConsole($"Platform onPlatformLicense {_license.isLicensed}:{_isInitialized}");
      // License changes are forwarded only after Connect sets _isInitialized; earlier ones are
      // just logged.
      if (!_isInitialized) return;
      onPlatformLicense?.Invoke(_license.isLicensed);
    }

    private void onPlatformDebugging()
    {
      onConsole($"Platform onPlatformDebugging {_license.isDebugging}");
      // Recomputes the flag the same way establishLicense does, then tells subclasses and the
      // host.
      _isDebugging = _isTesting || _license.isDebugging;
      onPlatformDebugStateChanged(_isDebugging);
      onPlatformDebug?.Invoke(_isDebugging);
    }

    /// <summary>
    /// Empty hooks that subclasses may override; this class does nothing on either.
    /// </summary>
    protected virtual void onPlatformDebugStateChanged(bool state) { }

    protected virtual void onPlatformCommand(string command) { }

    /// <summary>
    /// Declares the four settings in display order: a link text, the license key, the gateway id,
    /// and the cloud URL defaulting to the client's current Url.
    /// </summary>
    private void establishAttributes()
    {
      AddUserAttribute(UserAttributeType.DescriptionTextBlock, "", "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "https://solnotec.example/", "SOLNOTEC.example");
      AddUserAttribute(UserAttributeType.TextBox, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "");
      AddUserAttribute(UserAttributeType.TextBox, "gatewayId", "Gateway ID", cGateway, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "");
      AddUserAttribute(UserAttributeType.TextBox, "cloudUrl", "Cloud URL", cCloud, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, _device.Url);
    }

    #region AGateway

    public void Initialize()
    {
      onConsole("Platform Initialize");
      try
      {
        ConnectionTransport = new GatewayTransport()
        {
          EnableLogging = InternalEnableLogging,
          CustomLogger = InternalCustomLogger,
          EnableRxDebug = InternalEnableRxDebug,
          EnableTxDebug = InternalEnableTxDebug
        };
        var protocol = new GatewayProtocol(ConnectionTransport, Id)
        {
          EnableLogging = InternalEnableLogging,
          CustomLogger = InternalCustomLogger
        };

        Protocol = protocol;
        protocol.onString += onStrings;
        protocol.onBool += onBools;
        protocol.onUShort += onUShorts;
        protocol.onConsole += onConsole;
        protocol.onException += onException;
      }
      catch (Exception ex) { onException("Platform Initialize", ex); }
    }

    private string _licenseKey { get; set; }

    /// <summary>
    /// Unknown keys are ignored. gatewayId is read on every request, so a late change applies to
    /// the next one. cloudUrl only takes effect if it arrives before Connect calls _device.Link,
    /// and the license key only if it arrives before _license.Link.
    /// </summary>
    protected virtual void onStrings(string key, string value)
    {
      onConsole("Platform onStrings " + key + ":" + value);
      switch (key)
      {
        case "licenseKey": _licenseKey = value; break;
        case "gatewayId": _device.GatewayID = value; break;
        case "cloudUrl": _device.Url = value; break;
      }
    }

    protected virtual void onBools(string key, bool value)
    {
      onConsole($"Platform onBools   {key}:{value}");
    }

    private ushort _numberHubs { get; set; }

    protected virtual void onUShorts(string key, ushort value)
    {
      onConsole($"Platform onUshorts {key}:{value}");
      switch (key)
      {
        // Only numberHubs is recognized; any other key is logged and ignored.
        case "numberHubs": _numberHubs = value; break;
      }
    }

    private string _token { get; set; }

    public override void Connect()
    {
      try
      {
        onConsole("Platform Connect");
        // Set before linking the license, so any onLicensed that follows is forwarded rather than
        // dropped.
        _isInitialized = true;
        _license.Link(_licenseKey);

        // These must be attached before _device.Link, which copies onConsole and onException into
        // the REST client at that moment.
        _device.onConsole += onConsole;
        _device.onException += onException;
        _device.onFobidden += onForbidden;
        _device.onNotFound += onNotFound;
        _device.onUnAuthorized += onUnAuthorized;
        _device.Link();

        // Reads the token saved by an earlier pairing; on a first run getSetting stores and
        // returns an empty string.
        _token = getSetting<string>("Token", "");
        // A saved token is installed locally and is not checked against the cloud here.
        if (!string.IsNullOrEmpty(_token))
          _device.setToken(_token);

        var extGateway = new QMotionHubExtension("Enter Integration Code", this, _device);
        onLink(extGateway);
        ((GatewayProtocol)Protocol).Add(extGateway);

        onConsole($"Platform Token {(string.IsNullOrEmpty(_token) ? "none" : "set")}");
        // Only with a token are shades and groups listed now; without one, pairing runs when a
        // linked extension raises onCreatePairs.
        if (!string.IsNullOrEmpty(_token))
          onCreatePairs();
      }
      catch (Exception ex) { onException("Platform Connect", ex); }
    }

    /// <summary>
    /// Returns the stored value converted with the invariant culture. If nothing is stored, it
    /// saves the default and returns it. For example, a missing "Token" saves "" and gives "".
    /// </summary>
    private T getSetting<T>(string key, T original)
    {
      var result = original;
      var setting = GetSetting(key);
      if (setting != null)
      {
        result = (T)Convert.ChangeType(setting, typeof(T), CultureInfo.InvariantCulture);
      }
      else
      {
        SaveSetting(key, original);
      }
      return result;
    }

    private void onLink(IPlatformExtension ext)
    {
      onConsole($"Platform onLink {ext.ID}:{ext.Name} {ext.Linked}");
      // The Linked flag makes this idempotent, so an extension reporting onConnect again is not
      // subscribed twice.
      if (ext.Linked) return;

      ext.Linked = true;
      ext.onException += onException;
      ext.onConsole += onConsole;
      ext.onDisconnect += onDeLink;
      ext.onConnect += onLink;
      ext.onCreatePairs += onCreatePairs;
    }

    private void onDeLink(IPlatformExtension ext)
    {
      onConsole($"Platform onDeLink {ext.ID}:{ext.Name} {ext.Linked}");
      // Mirrors onLink, removing exactly the handlers it added, and only when the extension is
      // currently linked.
      if (!ext.Linked) return;

      ext.Linked = false;
      ext.onException -= onException;
      ext.onConsole -= onConsole;
      ext.onDisconnect -= onDeLink;
      ext.onConnect -= onLink;
      ext.onCreatePairs -= onCreatePairs;
    }

    private void onCreatePairs()
    {
      try
      {
        onConsole("Platform onCreatePairs");
        // Saves the client's current token first, so a token obtained through the hub extension is
        // reloaded by Connect after a restart.
        SaveSetting("Token", _device.Token);
        // The bool result is not checked. On failure Devices keeps its earlier list; if there was
        // none, the Count below throws and the catch ends the pass before groups.
        _device.getDevices();
        onConsole($"Platform Devices {_device.Devices.Count}");
        foreach (var device in _device.Devices)
        {
          // Type is lowercased before matching, so "Shade" and "SHADE" both match. Gateways are
          // only logged, and any other type is skipped.
          switch (device.Type.ToLower())
          {
            case "gateway":
              onConsole($"{device}");
              break;

            case "shade":
              onConsole($"{device}");
              var extShade = new QMotionShadeExtension(this, _device, device);
              onLink(extShade);
              ((GatewayProtocol)Protocol).Add(extShade);
              break;
          }
        }

        _device.getGroups();
        onConsole($"Platform Groups {_device.Groups.Count}");
        // Every group returned becomes its own extension, linked and added to the protocol.
        foreach (var group in _device.Groups)
        {
          onConsole($"{group}");
          var extGroup = new QMotionGroupExtension(this, _device, group);
          onLink(extGroup);
          ((GatewayProtocol)Protocol).Add(extGroup);
        }
      }
      catch (Exception ex) { onException("Platform onCreatePairs", ex); }
    }

    public override void Disconnect()
    {
      onConsole("Platform Disconnect");
      base.Disconnect();
    }

    public override void Dispose()
    {
      onConsole("Platform Dispose");
      // Disposes the protocol and then the shared client before the base cleanup.
      Protocol.Dispose();
      _device?.Dispose();
      base.Dispose();
    }

    #endregion AGateway

    #region Events

    /// <summary>
    /// The client's three auth callbacks become caret-prefixed error keys passed to onError, if the
    /// host set one.
    /// </summary>
    private void onForbidden()
    {
      onError?.Invoke("^AccessForbidden");
    }

    private void onNotFound()
    {
      onError?.Invoke("^InvalidCode");
    }

    private void onUnAuthorized()
    {
      onError?.Invoke("^Unauthorized");
    }

    #endregion Events

    #region Helpers

    protected void onConsole(string line)
    {
      // Lines are printed only while debugging, prefixed with the platform name.
      if (_isDebugging)
        CrestronConsole.PrintLine($"{_en} {line}");
    }

    protected void onException(string area, Exception ex)
    {
      // Exceptions are always printed and logged, whatever the debug flag.
      CrestronConsole.PrintLine($"******** EXCEPTION {_en} {area} : {ex.Message}");
      CrestronConsole.PrintLine($"******** EXCEPTION {_en} {area} : {ex.StackTrace}");
      ErrorLog.Exception($"{_en} {area}", ex);
    }

    #endregion Helpers
  }
}
