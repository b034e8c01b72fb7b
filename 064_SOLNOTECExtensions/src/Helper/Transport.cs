/*
 * A transport whose send, start and stop do nothing, giving the protocol a transport object
 * without any I/O.
 */
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions.Helper
{
    public class Transport : ATransportDriver
    {
        public override void SendMethod(string message, object[] paramaters)
        {
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
        }
    }
}
