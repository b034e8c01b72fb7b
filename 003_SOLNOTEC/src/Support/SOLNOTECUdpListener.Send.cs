using System;
using System.Net;
using System.Text;

namespace SOLNOTEC.Support
{
    public partial class SOLNOTECUdpListener
    {
        /// <summary>
        /// Sends a datagram from the listening socket itself, so the far end's answers (the bridge's BPUP pushes) come
        /// back to the port this listener receives on.
        /// </summary>
        public void Send(string data, IPEndPoint ep)
        {
            try
            {
                if (listener == null) Link();
                var bytes = Text_Encoder.GetBytes(data);
                listener.Send(bytes, bytes.Length, ep);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECUdpListener. Send error.", ex);
            }
        }
    }
}
