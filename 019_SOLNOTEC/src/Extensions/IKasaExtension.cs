/*
 * Extends the platform extension contract with a callback the gateway invokes when the cloud
 * client reports an update for that extension's device.
 */
using Crestron.SimplSharp.CrestronLogger;

using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.DeviceTypes.Gateway;

using SOLNOTEC.Support;
using SOLNOTEC.Device;
using SOLNOTEC.Gateway;

namespace SOLNOTEC.Extensions
{
    public interface IKasaExtension : IPlatformExtension
    {
        void onKasaUpdate();
    }
}
