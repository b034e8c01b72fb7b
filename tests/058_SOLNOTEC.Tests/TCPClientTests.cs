using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SOLNOTEC.Networking;
using Xunit;

public class TCPClientTests
{
    [Fact]
    public void TheDeviceClosingTheLinkEndsReading()
    {
        var device = new TcpListener(IPAddress.Loopback, 0);
        device.Start();
        var client = new TCPClient();
        var received = new List<string>();
        client.onReceived += text => { lock (received) received.Add(text); };
        client.Link("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port);
        // Leaving the using block closes the device's side after "STM", which ends the client's
        // read.
        using (var link = device.AcceptTcpClient())
            link.GetStream().Write(Encoding.UTF8.GetBytes("STM"), 0, 3);
        // Reading runs on its own thread; this gives it time to pass the text on and see the
        // close.
        Thread.Sleep(500);
        client.Disconnect();
        device.Stop();

        // Exactly one entry shows the close added no empty text.
        lock (received) Assert.Equal(new[] { "STM" }, received);
    }
}
