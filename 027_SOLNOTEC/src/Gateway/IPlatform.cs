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
    /// </summary>
    public interface IPlatform
    {
        Action<Boolean> onLicense { get; set; }
        Action<Boolean> onDebug { get; set; }
        Action<String> onError { get; set; }
    }
}
