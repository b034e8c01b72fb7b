/*
 * Each device extension meets this contract toward the gateway. It reports console lines,
 * exceptions and outgoing text through events, announces its own disconnect by passing itself, and
 * exposes its identity fields and pairing information. The delegates below are the event
 * signatures both sides share.
 */
using Crestron.RAD.DeviceTypes.Gateway;
using System;

namespace SOLNOTEC.Gateway
{
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;
        event sendIPlatformExt onExtensionDisconnect;
        event sendString onExtensionSend;

        string ID { get; set; }
        string Name { get; set; }
        string Desc { get; set; }
        string Manuf { get; set; }
        string Model { get; set; }
        string DeviceType { get; set; }

        GatewayPairedDeviceInformation getInfo();

        void Dispose();
    }

    public delegate void sendString(string message);
    public delegate void sendBool(bool state);
    public delegate void sendNothing();
    public delegate void sendException(string area, Exception ex);
    public delegate void sendIPlatformExt(IPlatformExtension ext);
}
