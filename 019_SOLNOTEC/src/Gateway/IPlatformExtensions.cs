/*
 * Declares the callback delegates and the two contracts that link a gateway to its device
 * extensions: IPlatform for license, debug and disconnect notices, and IPlatformExtension for each
 * extension's identity, pairing info, logging and disconnect events.
 */
using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;

namespace SOLNOTEC.Gateway
{
    public delegate void sendNothing();
    public delegate void sendBool(bool state);
    public delegate void sendString(string message);
    public delegate void sendException(string area, Exception ex);
    public delegate void sendIPlatformExt(IPlatformExtension ext);

    public interface IPlatform
    {
        event sendBool      onPlatformLicense;
        event sendBool      onPlatformDebug;
        event sendNothing   onPlatformDisconnect;

        bool   isDebugging    { get; set; }
    }

    public interface IPlatformExtension
    {
        /// <summary>
        /// The gateway subscribes to the console, exception and disconnect events in onLink and
        /// removes those handlers when the disconnect event fires.
        /// </summary>
        event sendString    onExtensionConsole;
        event sendException onExtensionException;
        event sendIPlatformExt    onExtensionDisconnect;
        event sendString    onExtensionSend;

        string ID     { get; set; }
        string Name   { get; set; }
        string Desc   { get; set; }
        string Manuf  { get; set; }
        string Model  { get; set; }
        string DeviceType { get; set; }

        GatewayPairedDeviceInformation getInfo();
        void Dispose();
    }
}
