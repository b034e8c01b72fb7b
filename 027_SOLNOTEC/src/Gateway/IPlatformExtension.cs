using System;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.Driver;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.TxRx;
using Crestron.RAD.Common.Worker;
using Crestron.RAD.DeviceTypes.Gateway;              // For Basic Gateways API
using Crestron.SimplSharp;
using Newtonsoft.Json;                                                   //RADFramework
using Newtonsoft.Json.Linq;                                              //RADFramework

namespace SOLNOTEC.Gateway
{
    /// <summary>
    /// Contract the platform uses to list extensions and exchange events with them; the on*
    /// callbacks are set by the platform, and extensions call them. Built once (in
    /// 059_SOLNOTECSupport) for every gateway part: the onExtension* events are the same messages as
    /// the on* callbacks, in the form the other gateway parts (008, 009, 019, 060) subscribe to.
    /// </summary>
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;
        event sendIPlatformExt onExtensionDisconnect;
        event sendString onExtensionSend;

        Action<String> onConsole { get; set; }
        Action<String, Exception> onException { get; set; }
        Action<IPlatformExtension> onConnect { get; set; }
        Action<IPlatformExtension> onDisconnect { get; set; }
        Action<String> onSend { get; set; }
        /// <summary>
        /// Raised by the hub once authorization succeeds, so the platform can create the shade and
        /// group pairs.
        /// </summary>
        Action onCreatePairs { get; set; }

        string ID { get; set; }
        string Name { get; set; }
        string Desc { get; set; }
        string Manuf { get; set; }
        string Model { get; set; }
        string DeviceType { get; set; }
        /// <summary>
        /// Gives the paired-device record the gateway reports for this extension.
        /// </summary>
        GatewayPairedDeviceInformation getInfo();
        Boolean Linked { get; set; }

        void Dispose();
    }

    public delegate void sendString(string message);
    public delegate void sendBool(bool state);
    public delegate void sendNothing();
    public delegate void sendException(string area, Exception ex);
    public delegate void sendIPlatformExt(IPlatformExtension ext);
}
