/*
 * Declares the contracts between a gateway platform and its extensions: the platform raises
 * license, debug and disconnect events and holds a debug flag, while each extension reports
 * console text, exceptions, disconnects and outgoing data through events and exposes its identity
 * and paired-device information.
 */
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;

namespace SOLNOTEC.Gateway
{
    public interface IPlatform
    {
        event sendBool onPlatformLicense;
        event sendBool onPlatformDebug;
        event sendNothing onPlatformDisconnect;
        bool isDebugging { set; get; }
    }
    public interface IPlatformExtension
    {
        event sendString onExtensionConsole;
        event sendException onExtensionException;
        event sendIPlatformExt onExtensionDisconnect;
        event sendString onExtensionSend;

        string ID { set; get; }
        string Name { set; get; }
        string Desc { set; get; }
        string Manuf { set; get; }
        string Model { set; get; }
        string DeviceType { set; get; }

        GatewayPairedDeviceInformation getInfo();
        void Dispose();
    }

    // Event Definitions
    public delegate void sendBool(bool state);
    public delegate void sendNothing();
    public delegate void sendString(string message);
    /// <summary>
    /// Lets an extension pass itself along when it reports a disconnect.
    /// </summary>
    public delegate void sendIPlatformExt(IPlatformExtension ext);
    public delegate void sendException(string area, System.Exception ex);
}
