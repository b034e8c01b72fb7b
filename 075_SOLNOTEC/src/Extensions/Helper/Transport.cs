/*
 * No-op transport that lets Protocol be constructed; it sends nothing and has no connection.
 */
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;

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
