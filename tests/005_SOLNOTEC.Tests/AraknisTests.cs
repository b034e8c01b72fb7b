/*
 * Runs the AraknisExtension driver in a DriverHost against an AraknisSwitch, and checks both the
 * driver's properties and the CLI lines the switch received. Every test instance gets its own
 * switch and settings directory. start fills in the address and the araknis login, lets the test
 * override or add settings in pairs, and waits for the icon to settle. The three subclasses hold
 * the tests, split by what they cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

/// <summary>Starts the extension against a switch stand-in of its own. The driver waits 400 ms after each CLI line, so
/// the tests are split over three classes that xunit runs side by side.</summary>
public abstract class AraknisTests : IDisposable
{
    /// <summary>
    /// Ports is 0-based, while the driver's labels are 1-based: Ports[7] is shown as Label08Name
    /// and Icon08.
    /// </summary>
    protected readonly AraknisSwitch _switch = AraknisSwitch.Start();
    readonly string _settings = TestSupport.NewSettingsDirectory();
    /// <summary>
    /// Every host a test starts is kept here so Dispose can stop it. One login test starts two
    /// hosts.
    /// </summary>
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _switch.Dispose();
    }

    protected DriverHost start(params string[] more)
    {
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(AraknisExtension));
        _hosts.Add(host);
        var settings = new Dictionary<string, string> { ["ipAddress"] = "127.0.0.1:" + _switch.Port, ["ipUsername"] = "araknis", ["ipPassword"] = "araknis" };
        // Pairs are applied after the defaults, so ("ipPassword", "wrong") replaces the password.
        // An odd last string is ignored.
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        host.Start(settings);
        // The switch is logged into and read on its own thread.
        TestSupport.WaitFor(() => host.Properties.TryGetValue("mainIcon", out var icon) && (string)icon != "" && (string)icon != "icSpinner", 10);
        return host;
    }

    /// <summary>
    /// Lines the switch received after a count taken earlier, which leaves out the connect lines.
    /// </summary>
    protected string[] configLines(int from) => _switch.Received.Skip(from).ToArray();
}

public class AraknisPortTests : AraknisTests
{
    [Fact]
    public void ConnectReadsModelPortsAndPoeThroughTheFilter()
    {
        var host = start("filterOutlets", "1,3,7");
        Assert.Equal("AN-310-SW-8", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal(new[] { "terminal length 0", "show int giga 1-8 status", "show poe" }, _switch.Received);
        Assert.Equal("Access Point", TestSupport.Prop(host, "Label03Name"));
        Assert.Equal("icRemoteButtonGreen", TestSupport.Prop(host, "Icon03"));
        Assert.Equal("icRemoteButtonRed", TestSupport.Prop(host, "Icon07"));
        // Nine flags are checked: with filter "1,3,7", V01, V03 and V07 are true and every other
        // one, V09 included, is false.
        Assert.Equal(new[] { true, false, true, false, false, false, true, false, false },
            Enumerable.Range(1, 9).Select(n => (bool)host.Properties[$"V{n:00}"]));
        // "Port On" lists every port's description, in port order.
        Assert.Equal(new[] { "Camera Front", "Camera Back", "Access Point", "Doorbell", "Keypad Hall", "Touch Panel", "Uplink", "Spare" }, host.Values("Port On"));
    }

    [Fact]
    public void RefreshReadsTheSwitchAgain()
    {
        var host = start();
        // Changes port 8 on the switch behind the driver's back. Only refresh makes the driver see
        // it.
        _switch.Ports[7].Description = "Printer";
        _switch.Ports[7].Poe = true;
        host.Command("refresh");
        Assert.Equal("Printer", TestSupport.Prop(host, "Label08Name"));
        Assert.Equal("icRemoteButtonGreen", TestSupport.Prop(host, "Icon08"));
    }

    [Fact]
    public void SelectShowsThePortInTheDetailView()
    {
        var host = start();
        host.Command("select07");
        Assert.Equal("Uplink", TestSupport.Prop(host, "OutletName"));
        Assert.Equal("Enabled OFF", TestSupport.Prop(host, "OutletState"));
        Assert.Equal(true, host.Properties["eon"]);
        Assert.Equal(false, host.Properties["eoff"]);
    }

    [Fact]
    public void SaveRenamesTheSelectedPortOnTheSwitch()
    {
        var host = start();
        host.Command("select04");
        host.Property("OutletName", "Front Door");
        host.Command("save");
        Assert.Equal("Front Door", _switch.Ports[3].Description);
        Assert.Equal("Front Door", TestSupport.Prop(host, "Label04Name"));
        // One session for the rename: one login, one description.
        Assert.Equal(new[] { "terminal length 0", "config", "int giga 4", "desc Front Door", "end" }, _switch.Received.Skip(3));
    }
}

public class AraknisSwitchingTests : AraknisTests
{
    [Fact]
    public void OnAndOffSwitchTheSelectedPortAndPortsByName()
    {
        var host = start();
        // Taken after connect, so configLines shows only what the off command sent.
        var sent = _switch.Received.Count;
        host.Command("select02");
        host.Command("off");
        Assert.False(_switch.Ports[1].Poe);
        // The session line is filtered out so that only the config commands are compared.
        Assert.Equal(new[] { "config", "int giga 2", "poe state disable", "end" }, configLines(sent).Where(l => l != "terminal length 0"));
        Assert.Equal("Enabled OFF", TestSupport.Prop(host, "OutletState"));
        Assert.Equal("Port 2 Turned Off", host.Events.Last());

        // "uplink" in lower case still finds "Uplink", which is port 7 (Ports[6]).
        host.Operation("Port On", "uplink");
        Assert.True(_switch.Ports[6].Poe);
        Assert.Equal("icRemoteButtonGreen", TestSupport.Prop(host, "Icon07"));
        Assert.Contains("Port 7 Turned On", host.Events);
    }

    [Fact]
    public void CycleSwitchesOffThenOnAfterTheCycleSeconds()
    {
        // cycleSeconds 1 keeps the off period short. The waits below allow up to 15.
        var host = start("cycleSeconds", "1");
        host.Command("select01");
        host.Command("cycle");
        Assert.True(TestSupport.WaitFor(() => !_switch.Ports[0].Poe, 15));
        // The detail buttons keep their state while the port is off.
        Assert.Equal(false, host.Properties["eon"]);
        Assert.True(TestSupport.WaitFor(() => _switch.Ports[0].Poe, 15));
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "OutletState") == "Enabled ON"));
        // Exactly one disable and one enable must reach the switch for one cycle.
        Assert.Equal(new[] { "poe state disable", "poe state enable" }, _switch.Received.Where(l => l.StartsWith("poe")));
    }
}

public class AraknisLoginTests : AraknisTests
{
    [Fact]
    public void AWrongPasswordShowsInvalidLogin()
    {
        var host = start("ipPassword", "wrong");
        Assert.Equal("^InvalidLogin", TestSupport.Prop(host, "mainStatus"));
        // A refused password means no CLI line was sent.
        Assert.Empty(_switch.Received);
    }

    [Fact]
    public void ALoginRefusedBySshShowsInvalidLoginAndAnAddressWithoutSshInvalidDevice()
    {
        _switch.RefuseSsh = true;
        Assert.Equal("^InvalidLogin", TestSupport.Prop(start(), "mainStatus"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // A listener that accepts and closes at once is an address with no SSH behind it. That
        // gives ^InvalidDevice rather than ^InvalidLogin.
        listener.AcceptTcpClientAsync().ContinueWith(t => t.Result.Close());
        Assert.Equal("^InvalidDevice", TestSupport.Prop(start("ipAddress", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), "mainStatus"));
        listener.Stop();
    }

    [Fact]
    public void NoSwitchAtTheAddressShowsInvalidDeviceAndARefreshTriesAgain()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a free port with nothing behind it.
        listener.Stop();
        var host = start("ipAddress", "127.0.0.1:" + port);
        Assert.Equal("^InvalidDevice", TestSupport.Prop(host, "mainStatus"));
        // A switch started later on the same port must be found again by refresh.
        using (var later = AraknisSwitch.Start(port))
        {
            host.Command("refresh");
            Assert.Contains("show poe", later.Received);
        }
    }

    [Fact]
    public void PortOperationsNeedTheLicence()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        host.Operation("Port On", "Uplink");
        host.Operation("Port Off", "Camera Front");
        // Without a licence neither operation has an effect: port 7 stays off and port 1 stays on.
        Assert.False(_switch.Ports[6].Poe);
        Assert.True(_switch.Ports[0].Poe);
    }
}
