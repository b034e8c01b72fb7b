using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Crestron.RAD.Common.BasicDriver;
using Crestron.SimplSharp;
using CrestronHome;
using SOLNOTEC.Support;
using Xunit;

/// <summary>
/// One licence manager for every test: it binds the fixed UDP port 57601 and the pipe "serverpipe", which a second
/// manager in the same process could not have. No test makes a key: every key sent is one the manager refuses.
/// </summary>
public class LicenseManagerFixture : IDisposable
{
    public EntityHost Host { get; }

    /// <summary>The SSDP datagrams heard on 239.255.255.250:1900 since the manager started.</summary>
    public BlockingCollection<string> Ssdp { get; } = new BlockingCollection<string>();
    readonly UdpClient _ssdp = new UdpClient();

    public LicenseManagerFixture()
    {
        // ReuseAddress must be set before Bind so port 1900 can be shared with other SSDP
        // listeners on the machine.
        _ssdp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _ssdp.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
        _ssdp.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"));
        // This background thread never keeps the process alive. Receive throws once Dispose closes
        // the socket, which ends the loop.
        new System.Threading.Thread(() =>
        {
            try { for (var from = new IPEndPoint(IPAddress.Any, 0); ;) Ssdp.Add(Encoding.UTF8.GetString(_ssdp.Receive(ref from))); }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        Host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("034_SOLNOTEC")));
        Host.Start(new Dictionary<string, string> { ["SKUs"] = "NOT-A-KEY", ["Home Options"] = "true" });
    }

    /// <summary>The rows the page program shows, as "label|status|button".</summary>
    public IList<string> Rows() =>
        Regex.Matches(Host.Prop("uiProgram") ?? "", "id=\"(sb1\\d\\d)\"").Cast<Match>().Select(m => m.Groups[1].Value)
            .Select(id => $"{Host.Prop(id + "L")}|{Host.Prop(id + "S")}|{Host.Prop(id + "BL")}").ToList();

    /// <summary>
    /// The host is disposed first. Closing the socket then ends the receive thread.
    /// </summary>
    public void Dispose() { Host.Dispose(); _ssdp.Close(); }
}

public class LicenseManagerTests : IClassFixture<LicenseManagerFixture>
{
    readonly LicenseManagerFixture _lm;

    public LicenseManagerTests(LicenseManagerFixture lm) { _lm = lm; }

    [Fact]
    public void ConfigurationAsksForTheSiteKeyAndScreens()
    {
        var items = _lm.Host.Items.Select(i => i.Id).ToList();
        Assert.Equal(new[] { "Distributor", "SKUs", "Home Options", "Room Options" }, items);
        Assert.Contains("showinhomepage=\"#true\"", _lm.Host.Prop("uiProgram"));
    }

    [Fact]
    public void LinkAnnouncesTheManagerOverSsdp()
    {
        // ToArray reads without taking, so the datagrams stay for a later look.
        Func<string> notifyHeard = () => _lm.Ssdp.ToArray().FirstOrDefault(m => m.Contains("NT: SOLNOTEC_LMI"));
        Assert.True(TestSupport.WaitFor(() => notifyHeard() != null));
        var notify = notifyHeard();

        Assert.StartsWith("NOTIFY * HTTP/1.1", notify);
        Assert.Contains("LOCATION: " + CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0) + ":57601", notify);
    }

    [Fact]
    public void WrongSiteKeyLeavesThePlatformLicenceInactive()
    {
        Assert.Contains("PLATFORM_X3-RM-CP3N|PlatformLicense|INACTIVE", _lm.Rows());
        Assert.Equal("LICENSE FILE MISSING", _lm.Host.Prop("licenseText"));
        Assert.Equal("True", _lm.Host.Prop("isInitialized"));
    }

    [Fact]
    public void PipeRequestWithAWrongKeyIsAnsweredUnlicensedAndConsoleCommandsAreRelayed()
    {
        var answers = new BlockingCollection<string>();
        var client = new CPLLCNPClient();
        client.onDataReceived += answers.Add;
        client.Start().Wait();
        try
        {
            // The key is one the manager refuses, so both answers must report false.
            client.broadcastToServer("C|drvPipe|NP_REQUEST|SKU-PIPE|1111-2222-3333-4444-5555-6666-7777").Wait();

            // Each answer is given 5 s to arrive; the status must come before the debugging
            // answer.
            Assert.True(answers.TryTake(out var status, 5000));
            Assert.Equal("License Status: drvPipe, isLicensed: False", status);
            Assert.True(answers.TryTake(out var debug, 5000));
            Assert.Equal("License Debugging: drvPipe, isDebugging: False", debug);
            Assert.True(TestSupport.WaitFor(() => _lm.Rows().Contains("SKU-PIPE|drvPipe|INACTIVE")));

            // Any other console command for a known id is forwarded to the clients.
            Assert.True(CrestronConsole.RunCommand("lm DRVPIPE reset now"));
            Assert.True(answers.TryTake(out var forwarded, 5000));
            // The forwarded id keeps the case it was registered with, drvPipe, though DRVPIPE was
            // typed.
            Assert.Equal("lm|drvPipe|reset now", forwarded);
        }
        finally { client.Stop(); }
    }

    [Fact]
    public void UdpConnectAddsAnInactiveRow()
    {
        using (var udp = new UdpClient())
        {
            var bytes = Encoding.UTF8.GetBytes("C|drvUdp|NP_CONNECT|SKU-UDP");
            // A plain datagram to the fixed port 57601 is enough to register the id.
            udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, 57601));
        }

        Assert.True(TestSupport.WaitFor(() => _lm.Rows().Contains("SKU-UDP|drvUdp|INACTIVE")));
    }

    [Fact]
    public void ConsoleListsDeletesAndTakesIdsWithoutCase()
    {
        using (var udp = new UdpClient())
        {
            var bytes = Encoding.UTF8.GetBytes("C|drvGone|NP_CONNECT|SKU-GONE");
            udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, 57601));
        }
        Assert.True(TestSupport.WaitFor(() => _lm.Rows().Contains("SKU-GONE|drvGone|INACTIVE")));

        // The id is given in lower case and must still find drvGone to delete.
        Assert.True(CrestronConsole.RunCommand("lm drvgone -d"));

        Assert.True(TestSupport.WaitFor(() => !_lm.Rows().Any(r => r.StartsWith("SKU-GONE|"))));
    }
}
