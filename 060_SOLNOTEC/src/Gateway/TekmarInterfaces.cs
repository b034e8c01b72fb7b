/*
 * Delegate shapes for events, plus the two contracts between the platform gateway and its
 * per-device extensions. The gateway implements IPlatform and raises license, debug and disconnect
 * events. Each extension implements IPlatformExtension. When the gateway links an extension, it
 * subscribes to the extension's exception and disconnect events, and to its console output only
 * while debugging.
 */
using System;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.Device;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.ProgramLibrary;
using Crestron.RAD.ProgramLibrary.Constants;
using SOLNOTEC.Devices;
using SOLNOTEC.Tekmar.Devices;

namespace SOLNOTEC.Gateway
{
  #region delegate handlers
  public delegate void sendString(string message);
  public delegate void sendException(string area, Exception ex);
  public delegate void sendNothing();
  public delegate void sendBool(bool state);
  /// <summary>
  /// This passes the extension itself, so one handler (the gateway's onDeLink) can unsubscribe from
  /// whichever extension raised the event.
  /// </summary>
  public delegate void sendIPlatformExt(IPlatformExtension ext);
  #endregion

  public interface IPlatform
  {
    event sendBool onPlatformLicense;
    event sendBool onPlatformDebug;
    event sendNothing onPlatformDisconnect;

    /// <summary>
    /// The gateway recomputes this from its own and the license's testing and debugging flags. It
    /// decides whether console lines get printed.
    /// </summary>
    bool isDebugging { get; set; }
  }

  public interface IPlatformExtension
  {
    #region Events
    event sendString onExtensionConsole;
    event sendException onExtensionException;
    event sendIPlatformExt onExtensionDisconnect;
    event sendString onExtensionSend;
    #endregion

    #region Properties
    string ID { get; set; }
    string Name { get; set; }
    string Desc { get; set; }
    string Manuf { get; set; }
    string Model { get; set; }
    string DeviceType { get; set; }
    #endregion

    #region Methods

    GatewayPairedDeviceInformation getInfo();
    void Dispose();
    #endregion
  }
}
