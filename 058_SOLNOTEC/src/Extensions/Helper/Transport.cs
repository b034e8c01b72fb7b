/*
 * Supplies a transport driver whose send, start and stop methods do nothing, so no data goes out
 * through it.
 */
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    /// Custom Transport
    public class Transport : ATransportDriver
    {
        public override void SendMethod(string message, object[] paramaters) { }
        public override void Start() { }
        public override void Stop() { }
    }
}
