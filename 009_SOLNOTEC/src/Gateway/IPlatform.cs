/*
 * Events carry the gateway's licence verdict, debug flag and disconnect, while isDebugging holds
 * the current flag.
 */
using Crestron.RAD.Common.Interfaces;

namespace SOLNOTEC.Gateway
{
    public interface IPlatform
    {
        event sendBool onPlatformLicense;
        event sendBool onPlatformDebug;
        event sendNothing onPlatformDisconnect;

        bool isDebugging { get; set; }

    }
}
