using System;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.Gateway;              // For Basic Gateways API
using Newtonsoft.Json;                                                   //RADFramework
using Newtonsoft.Json.Linq;                                              //RADFramework
using Crestron.RAD.Common.Interfaces.Driver;

namespace SOLNOTEC.Gateway
{
    /// <summary>
    /// Callbacks the platform raises and each extension subscribes to when it is constructed.
    /// Built once (in 059_SOLNOTECSupport) for every gateway part: the licence, debug and disconnect
    /// events stand as the other gateway parts (008, 009, 019, 060) declare them, and onError carries
    /// an error message to every extension.
    /// </summary>
    public interface IPlatform
    {
        event sendBool onPlatformLicense;
        event sendBool onPlatformDebug;
        event sendNothing onPlatformDisconnect;

        bool isDebugging { get; set; }

        Action<String> onError { get; set; }
    }
}
