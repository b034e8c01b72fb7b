/*
 * A transport that moves no data: SendMethod, Start and Stop only report their call through
 * onConsole.
 */
using System;
using Crestron.RAD.Common.Transports;
using SOLNOTEC.Support;

namespace SOLNOTEC.Gateway
{
        public class GatewayTransport : ATransportDriver
        {
                public Action<string> onConsole;
                public Action<string, Exception> onException;

                /// <summary>
                /// The message and its parameters are not used.
                /// </summary>
                public override void SendMethod(string message, object[] paramaters)
                {
                        onConsole?.Invoke("Gateway Transport SendMethod");
                }

                public override void Start()
                {
                        onConsole?.Invoke("Gateway Transport Start");
                }

                public override void Stop()
                {
                        onConsole?.Invoke("Gateway Transport Stop");
                }
        }
}
