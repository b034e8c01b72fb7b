/*
 * Transport whose send, start and stop do nothing, so the protocol gets a transport object that
 * carries no traffic.
 */
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    public class Transport : ATransportDriver
    {
        public override void SendMethod(string message, object[] paramaters)
        {
        }

        #region ATransportInterface Overrides

        public override void Start()
        {

        }

        public override void Stop()
        {

        }

        #endregion
    }
}
