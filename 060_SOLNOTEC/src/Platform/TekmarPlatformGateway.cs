/*
 * A Crestron gateway driver for a Tekmar 482 on a serial port. It owns a TekmartHA482 object that
 * turns received serial data into per-device events, and it creates an extension for each device
 * once that device's attributes arrive. Initialize must run first: it builds the serial transport
 * and the GatewayProtocol that Connect, onLink, Disconnect and Dispose use. Connect wires the
 * device events, creates the overview extension, joins transport receive and device send, and then
 * starts the device. The _extensions dictionary, keyed by device ID, is the shared state: onAdd
 * fills it, the other device events read it, and Disconnect clears it and replaces the device
 * object.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using System.Reflection;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.DeviceProvider;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.ProTransports;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.ProgramLibrary.Constants;
using Newtonsoft.Json;
using SOLNOTEC.Gateway;
using SOLNOTEC.License;
using SOLNOTEC.Tekmar;
using SOLNOTEC.Devices;
using SOLNOTEC.Tekmar.Devices;

namespace SOLNOTEC.Platform
{
  /// <summary>
  /// Tekmar 482 Gateway Attributes, Serial Port, License Key
  /// </summary>
  public class TekmarPlatformGateway : AGateway, ISerialComport, IPlatform
  {
    /// <summary>
    /// This is user-facing text for the instruction attribute added in establishAttributes.
    /// </summary>
    const string cObtain = "Clicking the link, on the right, takes you to SOLNOTEC.net where license keys can be obtained.  A purchased license key is required to be entered into the License Manager extension for each installed SOLNOTEC extension/driver to authorize functioning past 2 hours.  For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r\rThe License Manager must be installed along with this extension/driver.  The License Manager can be found at Drivers->License Manager->Northwind Automation->License Manager. \r\rSOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";
    const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
    const string cManager = "This extension requires the SOLNOTEC License Manager to also be installed.\r\rThe License Manager extension can be installed within Crestron Home by going to: \r\rDrivers->License Manager->Northwind Automation->License Manager.\r\rOnly one copy of the License Manager needs to be installed per client site.\r\rThe License Manager does not require an additional license to be purchased.";

    #region Events
    public event sendBool onPlatformLicense;
    public event sendBool onPlatformDebug;
    public event sendNothing onPlatformDisconnect;
    Action<string> IPlatform.onError { get; set; }
    #endregion
    #region Variables
    /// <summary>
    /// The user attribute sets this through onBools, but it is only handed to _device.Link during
    /// Connect. A change made after Connect does not reach the device until the next Connect.
    /// </summary>
    public bool isFahrenheit { get; set; } = false;
    /// <summary>
    /// handleLicenseDebug recomputes this. While it is false, onConsole prints nothing.
    /// </summary>
    public bool isDebugging { get; set; } = false;
    public bool isTesting { get; set; } = false;
    /// <summary>
    /// Connect creates a new overview each time, sharing the _extensions dictionary with it.
    /// </summary>
    TekmarDeviceOverview _overview { get; set; }
    /// <summary>
    /// This is the same object as ConnectionTransport. Connect uses it both to send and to receive.
    /// </summary>
    ATransportDriver _transport;

    /// <summary>
    /// A field initializer runs before the constructor body, so the constructor's first call to
    /// handleLicenseDebug can already read the license flags.
    /// </summary>
    private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
    /// <summary>
    /// Entries are keyed by device ID cast to int. Dictionary.Add throws ArgumentException if onAdd
    /// reports the same ID twice.
    /// </summary>
    private Dictionary<int, TekmarPlatformDevice> _extensions { get; set; } = new Dictionary<int, TekmarPlatformDevice>();
    /// <summary>
    /// Disconnect replaces this object, which drops every event handler Connect attached to the old
    /// one.
    /// </summary>
    private TekmartHA482 _device { get; set; } = new TekmartHA482();
    /// <summary>
    /// This records whether onConsole is currently subscribed to _device.onConsole, so Disconnect
    /// can repeat the subscription on the replacement device.
    /// </summary>
    private bool _deviceDebug { get; set; } = false;
    #endregion

    public TekmarPlatformGateway()
    {
      try
      {
        // The debug state is computed before any console output, so the creation message below
        // prints only if the license already reports debugging or testing.
        handleLicenseDebug();
        onConsole("Tekmar 482 Gateway Created");
        // The ID is set before the license events are subscribed.
        _license.setID("th482");
        establishLicense();
        establishAttributes();
      }
      catch (Exception ex)
      {
        onException("Tekmar Platform", ex);
      }
    }

    void establishLicense()
    {
      _license.onLicensed += handleLicenseExpired;
      _license.onDebugging += handleLicenseDebug;
      _license.onCommand += handleLicenseCommand;
    }

    /// <summary>
    /// The code acts only when the derived debug state differs from the current one. This keeps
    /// each += on extension and device console events paired with a single -=. For example, if
    /// isDebugging is false and the license starts debugging, isDebugging becomes true, every
    /// extension's console gets subscribed, and debugDevice(true) runs.
    /// </summary>
    void handleLicenseDebug()
    {
      onConsole($"Tekmar Platform handleLicenseDebug {_license.isLicensed}");

      if (isDebugging != (isTesting || _license.isDebugging || _license.isTesting))
      {
        isDebugging = isTesting || _license.isDebugging || _license.isTesting;

        foreach (TekmarPlatformDevice ext in _extensions.Values)
        {
          if (isDebugging) ext.Extension.onExtensionConsole += onConsole;
          else ext.Extension.onExtensionConsole -= onConsole;
        }

        if (_device != null)
          debugDevice(isDebugging);
      }
    }

    /// <summary>
    /// The command is split on single spaces and its third word picks the action: rx or tx toggles
    /// that dump flag, dv toggles device console output, and dp turns off both dumps. Any other
    /// word changes nothing. A command with fewer than three words throws IndexOutOfRangeException.
    /// </summary>
    void handleLicenseCommand(string command)
    {
      onConsole($"Tekmar Platform Command {command}");
      if (_device == null) return;
      string[] words = command.Split(' ');
      switch (words[2].ToLower())
      {
        case "rx": _device.doRxDump = !_device.doRxDump; break;
        case "tx": _device.doTxDump = !_device.doTxDump; break;
        case "dv": debugDevice(!_deviceDebug); break;
        case "dp": _device.doTxDump = false; _device.doRxDump = false; break;
      }
      onConsole($"Tekmar Platform Commmand TX:{_device.doTxDump} RX:{_device.doRxDump}");
    }

    /// <summary>
    /// onPlatformDebug is raised with the new state every time this is called, before the device
    /// console subscription is changed.
    /// </summary>
    void debugDevice(bool state)
    {
      onConsole($"Tekmar Platform deviceDebug {state}");
      _deviceDebug = state;

      onPlatformDebug?.Invoke(state);

      if (_deviceDebug)
        _device.onConsole += onConsole;
      else
        _device.onConsole -= onConsole;
    }


    /// <summary>
    /// This forwards the current licensed state to listeners, whether it is true or false.
    /// </summary>
    void handleLicenseExpired() =>
      onPlatformLicense?.Invoke(_license.isLicensed);

    void establishAttributes()
    {

      // The keys licenseKey and isFahrenheit must match the case labels in onStrings and onBools.
      // If either side is renamed, the value is silently ignored.
      AddUserAttribute(UserAttributeType.Instruction, "", "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.All, UserAttributeDataType.String, "https://solnotec.net/", "SOLNOTEC.net");
      // License Key                             
      AddUserAttribute(UserAttributeType.GetSet, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.All, UserAttributeDataType.String, "");

      // isFahrenheit
      AddUserAttribute(UserAttributeType.GetSet, "isFahrenheit", "Fahrenheit", "Checked to display Fahrenheit", true, UserAttributeRequiredForConnectionType.All, UserAttributeDataType.Bool, "false");

      AddUserAttribute(UserAttributeType.DependencyNotification, "licenseManager", "SOLNOTEC License Manager", cManager, true,
        UserAttributeRequiredForConnectionType.UserDefined, UserAttributeDataType.String, "");
    }

    public void Initialize(IComPort comPort)
    {
      onConsole($"Tekmar Platform Initialize");
      try
      {
        // The transport is stored in both ConnectionTransport and _transport. Connect sends and
        // receives through _transport.
        ConnectionTransport = _transport = new CommonSerialComport(comPort)
        {
          EnableLogging = InternalEnableLogging,
          CustomLogger = InternalCustomLogger,
          EnableRxDebug = InternalEnableRxDebug,
          EnableTxDebug = InternalEnableTxDebug
        };

        // Later code casts Protocol to GatewayProtocol in several places, and those casts depend
        // on this assignment.
        Protocol = new GatewayProtocol(ConnectionTransport, Id)
        {
          EnableLogging = InternalEnableLogging,
          CustomLogger = InternalCustomLogger
        };

        ((GatewayProtocol)Protocol).onString += onStrings;
        ((GatewayProtocol)Protocol).onBool += onBools;
        ((GatewayProtocol)Protocol).onUShort += onUShorts;

        ((GatewayProtocol)Protocol).onConsole += onConsole;
        ((GatewayProtocol)Protocol).onException += onException;
      }
      catch (Exception ex)
      {
        onException("Initialize", ex);
      }
    }
    /// <summary>
    /// onStrings sets this, and Connect passes it to _license.Link. It stays null if no licenseKey
    /// value arrived first.
    /// </summary>
    private string _licenseKey { get; set; }

    private void onStrings(string key, string value)
    {
      onConsole($"Tekmar Platform onString:    {key}:{value}");
      switch (key)
      {
        case "licenseKey": _licenseKey = value; break;
      }
    }

    private void onBools(string key, bool value)
    {
      onConsole($"Tekmar Platform onBool:\t     {key}:{value}");
      switch (key)
      {
        case "isFahrenheit": isFahrenheit = value; break;
      }

    }

    private void onUShorts(string key, ushort value)
    {
      // This only logs; no ushort key is acted on.
      onConsole($"Tekmar Platform onUShorts: {key}:{value}");
    }

    private bool _isInitializing { get; set; } = false;

    public override void Connect()
    {
      onConsole($"Tekmar Platform Connect");

      try
      {

        // Connected is set before any setup that may throw, so it stays true even when the catch
        // block below runs.
        Connected = true;
        _license.Link(_licenseKey);

        _isInitializing = true;

        _device.onBegin += onBegin;
        _device.onEnd += onEnd;
        _device.onException += onException;

        // The overview gets the dictionary itself, not a copy, so it sees devices added later by
        // onAdd.
        _overview = new TekmarDeviceOverview(this, _extensions);
        onLink(_overview);

        // Add the device for all devices in the overview
        _device.onAdd += (d) =>
        {
          onConsole($"Tekmar Platform onAdd {d}");

          // Only the device is stored here. The entry's Extension stays unset until
          // establishDevice runs after the device's attributes arrive.
          _extensions.Add((int)d.ID, new TekmarPlatformDevice { Device = d });
        };

        _device.onAttributes += (d) =>
         {
           onConsole($"Tekmar Platform onAttributes {d}");
           // This indexes the dictionary directly, so attributes for an ID that onAdd never
           // reported throw KeyNotFoundException.
           establishDevice(_extensions[(int)d.ID]);
         };

        _device.onChanged += (d) =>
        {
          onConsole($"onChanged {d.ID}");
          // Updates are forwarded only to entries that already have an extension.
          if (_extensions.ContainsKey((int)d.ID) && _extensions[(int)d.ID].Extension != null)
          {
            // If the entry is not marked Handled and its type is now known, the extension is
            // rebuilt before the update is forwarded.
            if (!_extensions[(int)d.ID].Handled && _extensions[(int)d.ID].Device.Type != tkmDevice.unknown)
            {
              establishDevice(_extensions[(int)d.ID]);

              CrestronConsole.PrintLine($"************************{d.ID:0000} Added late device");
            }
            // The overview is refreshed before the device's own extension.
            _overview?.onTekmarUpdate();
            _extensions[(int)d.ID].Extension.onTekmarUpdate();
          }
        };

        _device.onTemperature += (d) =>
        {
          onConsole($"onTemperature {d.ID}");
          if (_extensions.ContainsKey((int)d.ID) && _extensions[(int)d.ID].Extension != null)
          {
            // A temperature for an entry not yet handled triggers a new attributes request, whose
            // reply comes back through onAttributes. The temperature is still forwarded to the
            // existing extension.
            if (!_extensions[(int)d.ID].Handled)
            {
              CrestronConsole.PrintLine($"***********************{d.ID:0000} Needed to redo Attributes");
              _device.getDeviceAttributes(_extensions[(int)d.ID].Device);
            }
            _extensions[(int)d.ID].Extension.onTekmarTemperature();
          }
        };

        _device.onDemand += (d) =>
        {
          onConsole($"onDemand {d.ID}");

          if (_extensions.ContainsKey((int)d.ID) && _extensions[(int)d.ID].Extension != null)
            _extensions[(int)d.ID].Extension.onTekmarDemand();
        };

        // Both directions are joined before Link below, so no outgoing data or incoming bytes are
        // lost while the device starts.
        _device.onSend += (s) => _transport.Send(s, null);

        _transport.DataReceived = (s) => _device.Received(s);

        // The device gets the temperature unit as it stood at this moment.
        _device.Link(isFahrenheit);
      }
      catch (Exception ex)
      {
        onException("Tekmar Platform Connect", ex);
      }

    }

    /// <summary>
    /// Handled is set first, so even if building the extension throws, onChanged will not retry
    /// this entry. Both the sc and sm codes build a TekmarDeviceSMExtension, and the listed th
    /// codes build a TekmarDeviceTHExtension. For example, th541 gets a TH extension. Any other
    /// type, including unknown, builds nothing and leaves Extension unset.
    /// </summary>
    private void establishDevice(TekmarPlatformDevice d)
    {
      try
      {
        d.Handled = true;
        onConsole($"Tekmar Platform establishDevice {d.Device.ID:0000}:{d.Device.Type}:{d.Device.Name}");

        switch (d.Device.Type)
        {
          case tkmDevice.sc161:
          case tkmDevice.sc162:
            {
              ITekmarExtension ext = new TekmarDeviceSMExtension(this, d.Device);
              d.Extension = ext;
              onLink(ext);
            }
            break;

          case tkmDevice.th546:
          case tkmDevice.th545:
          case tkmDevice.th544:
          case tkmDevice.th541:
          case tkmDevice.th542:
          case tkmDevice.th543:
          case tkmDevice.th540:
          case tkmDevice.th537:
          case tkmDevice.th538:
          case tkmDevice.th527:
          case tkmDevice.th528:
          case tkmDevice.th529:
          case tkmDevice.th530:
          case tkmDevice.th557:
          case tkmDevice.th554:
          case tkmDevice.th553:
          case tkmDevice.th552:
          case tkmDevice.th532:
            {
              ITekmarExtension ext = new TekmarDeviceTHExtension(this, d.Device);
              d.Extension = ext;
              onLink(ext);
            }
            break;

          case tkmDevice.sm654:
          case tkmDevice.sm670:
          case tkmDevice.sm671:
            {
              ITekmarExtension ext = new TekmarDeviceSMExtension(this, d.Device);
              d.Extension = ext;
              onLink(ext);
            }
            break;
        }
      }
      catch (Exception ex)
      {
        onException("Tekmar Platform establishDevice", ex);
      }
    }


    /// <summary>
    /// The extension is registered with the protocol, and its exceptions and disconnect are routed
    /// back here. Console output is attached only while debugging, matching what handleLicenseDebug
    /// toggles.
    /// </summary>
    private void onLink(IPlatformExtension ext)
    {
      onConsole($"Tekmar Platform onLink {ext.ID}:{ext.Name}");

      ((GatewayProtocol)Protocol).Add(ext);
      ext.onExtensionException += onException;
      ext.onExtensionDisconnect += onDeLink;
      if (isDebugging) ext.onExtensionConsole += onConsole;
    }

    /// <summary>
    /// This undoes onLink's subscriptions. The console unsubscribe depends on the debug state at
    /// the time the extension disconnects.
    /// </summary>
    private void onDeLink(IPlatformExtension ext)
    {
      onConsole($"Tekmar Platform onDeLink {ext.ID}:{ext.Name}");
      ext.onExtensionException -= onException;
      if (isDebugging) ext.onExtensionConsole -= onConsole;
      ext.onExtensionDisconnect -= onDeLink;
    }




    public override void Disconnect()
    {
      onConsole("Tekmar Platform Disconnect");
      // Listeners are told before the device is disposed and the extensions are cleared.
      onPlatformDisconnect?.Invoke();
      _device?.Dispose();
      // The initializer reads _device before the assignment replaces it, so the dump flags come
      // from the old, disposed instance.
      _device = new TekmartHA482 { doRxDump = _device.doRxDump, doTxDump = _device.doTxDump };
      if (_deviceDebug) _device.onConsole += onConsole;
      // Clearing the dictionary lets a later Connect add the same device IDs again without a
      // duplicate-key exception.
      _extensions.Clear();
      ((GatewayProtocol)Protocol).Dispose();

      base.Disconnect();
    }

    /// <summary>
    /// This works like Disconnect, except the device is not replaced and the dictionary is left as
    /// is.
    /// </summary>
    public override void Dispose()
    {
      onConsole("Tekmar Platform Dispose");
      onPlatformDisconnect?.Invoke();
      _device?.Dispose();
      ((GatewayProtocol)Protocol).Dispose();

      base.Dispose();
    }

    private void onBegin()
    {
      onConsole($"Tekmar Platform onBegin");
      // This is set true by Connect and onBegin and set false by onEnd.
      _isInitializing = true;
    }

    private void onEnd()
    {
      try
      {
        onConsole($"Tekmar Platform onEnd");
        _isInitializing = false;
      }
      catch (Exception ex)
      {
        onException("Tekmar onEnd", ex);
      }
    }

    /// <summary>
    /// This and the three methods below forward extension requests to the current _device, so after
    /// a Disconnect they reach the replacement object.
    /// </summary>
    public void setDeviceMode(TekmarDevice device, string mode)
    {
      onConsole($"Tekmar Platform changeMode {device.ID:0000}:{mode}");
      _device.changeMode(device, mode);
    }

    public void setDeviceFanMode(TekmarDevice device, string mode)
    {
      onConsole($"Tekmar Platform changeFanMode {device.ID:0000}:{mode}");
      _device.changeFanMode(device, mode);
    }

    public void changeDeviceSetpoint(TekmarDevice device, tkmMode actual, double temp)
    {
      onConsole($"Tekmar Platform changeDeviceSetpoint {device.ID:0000}:{temp}:{device}");
      _device.changeSetpoint(device, actual, temp);
    }

    public void requestDeviceDemand(TekmarDevice device)
    {
      onConsole($"Tekmar Platform requestDeviceDemand {device.ID:0000}:{device}");
      _device.getActiveDemand(device);
    }

    /// <summary>
    /// Unlike onConsole, this prints and logs regardless of isDebugging. A null line is logged as
    /// an empty string.
    /// </summary>
    void onError(string line)
    {
      CrestronConsole.PrintLine($"Tekmar Platform onError: {line}");
      ErrorLog.Error(line ?? "");
    }

    /// <summary>
    /// A null line is printed as an empty string.
    /// </summary>
    void onConsole(string line)
    {
      if (isDebugging) CrestronConsole.PrintLine(line ?? "");
    }

    /// <summary>
    /// This always prints both the message and the stack trace, and writes the exception to the
    /// error log, whatever the debug state.
    /// </summary>
    void onException(string line, Exception ex)
    {
      CrestronConsole.PrintLine($"{line} : Exception : {ex.Message}");
      CrestronConsole.PrintLine($"{line} : Exception : {ex.StackTrace}");
      ErrorLog.Exception("SOLNOTEC Tekmar", ex);

    }
  }
}
