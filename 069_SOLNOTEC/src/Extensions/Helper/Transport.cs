/*
 * A transport whose send, start and stop do nothing, so no device traffic leaves the driver.
 */
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions.Helper {
  public class Transport : ATransportDriver {

    public override void SendMethod(string message, object[] paramaters) {

    }

    public override void Start() {

    }

    public override void Stop() {

    }
  }
}
