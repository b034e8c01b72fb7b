/*
 * Transport whose SendMethod, Start and Stop only report the call through onConsole, so messages
 * handed to it are not sent anywhere.
 */
using System;
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Gateway
{
	public class GatewayTransport : ATransportDriver
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		public override void SendMethod(string message, object[] paramaters) 
		{
			onConsole?.Invoke("Gateway Transport SendMethod");
		}

		public override void Start() {
			onConsole?.Invoke("Gateway Transport Start");
		}
		
		public override void Stop() {
			onConsole?.Invoke("Gateway Transport Stop");
		}
	}
}
