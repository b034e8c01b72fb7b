using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.Extensions;
using Xunit;

public class SteamistTests : IDisposable
{
    /// <summary>
    /// freePort runs before the field is set, and this class's instance is new for each test.
    /// </summary>
    readonly Devices.Steamist _steamist = Devices.Steamist.Start(freePort());
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        // Each link is closed before its host goes, so no read is still waiting on the device when
        // it stops.
        foreach (var host in _hosts) { host.Extension.Disconnect(); host.Dispose(); }
        _steamist.Dispose();
    }

    static int freePort()
    {
        using (var probe = new UdpClient(0))
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    DriverHost start(string key = null, string value = null, bool discovered = true)
    {
        // Each start gets its own settings, so a PIN saved by one start is not read by the next.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var settings = new Dictionary<string, string> { ["tcpAddress"] = Devices.Steamist.Address, ["tcpPort"] = _steamist.Port.ToString() };
        if (key != null) settings[key] = value;
        var host = new DriverHost(typeof(SteamistExtension));
        _hosts.Add(host);
        host.Start(settings);
        if (discovered) Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "name") == Devices.Steamist.Name));
        return host;
    }

    [Fact]
    public void ConnectDiscoversTheSteamistAndShowsItOff()
    {
        var host = start();

        Assert.Equal("^Off", host.Properties["mainStatus"]);
        Assert.Equal("72° F", host.Properties["line3"]);
        Assert.Equal(true, host.Properties["controls"]);
    }

    [Fact]
    public void BeforeTheFirstReplyTheTileShowsInitializing()
    {
        // Nothing listens on this other free port, so no reply ever comes; with discovered false
        // the wait for the name is skipped.
        var host = start("tcpPort", freePort().ToString(), false);

        Assert.Equal("^Initializing", host.Properties["mainStatus"]);
        Assert.Equal("icSpinner", host.Properties["mainIcon"]);
    }

    [Fact]
    public void Memory1StartsThePresetAndCountsDown()
    {
        var host = start();

        host.Operation("Memory 1");

        // The event is raised as soon as the operation runs, before any reply, so no wait is
        // needed for it.
        Assert.Equal(new[] { "Steam Is On" }, host.Events);
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "^Memory1R"));
        Assert.Equal(1, _steamist.Memory);
        Assert.Equal("110° F", host.Properties["line3"]);
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "line1") == "14:58"));
    }

    [Fact]
    public void Memory2CommandStartsThatPreset()
    {
        var host = start();

        host.Command("memory2");

        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "^Memory2R"));
        Assert.Equal(2, _steamist.Memory);
        Assert.Equal("icCheckboxOn", host.Properties["I02"]);
    }

    [Fact]
    public void OffStopsTheSteam()
    {
        var host = start();
        host.Command("memory1");
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "^Memory1R"));

        host.Operation("Off");

        Assert.Equal(new[] { "Steam Is On", "Steam Is Off" }, host.Events);
        Assert.True(TestSupport.WaitFor(() => _steamist.Memory == 0));
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "^Off"));
    }

    [Fact]
    public void AtZeroTheCountdownTurnsTheSteamOff()
    {
        // Set before the start, so preset 1 runs only 2 s and reaches zero well inside the 5 s
        // waits.
        _steamist.RunSeconds[1] = 2;
        var host = start();

        host.Operation("Memory 1");

        Assert.True(TestSupport.WaitFor(() => host.Events.Count == 2, 5));
        Assert.Equal("Steam Is Off", host.Events[1]);
        Assert.True(TestSupport.WaitFor(() => _steamist.Memory == 0, 5));
    }

    [Fact]
    public void ThePinUnlocksTheControlsAndCanBeChanged()
    {
        var host = start("pinCode", "12");
        Assert.Equal(true, host.Properties["keypad"]);
        Assert.Equal(false, host.Properties["controls"]);

        TestSupport.Keys(host, "13");
        Assert.Equal(OperationResultCode.Error, ((OperationResult)host.Command("check")).Result);
        // Key 10 clears the wrong digits before the right ones are entered.
        host.Command("keypress", "10");
        TestSupport.Keys(host, "12");
        host.Command("check");
        Assert.Equal(true, host.Properties["controls"]);

        // A change needs the current PIN first, then the new one followed by save.
        TestSupport.Keys(host, "12");
        host.Command("change");
        Assert.Equal(true, host.Properties["save"]);
        TestSupport.Keys(host, "34");
        host.Command("save");

        TestSupport.Keys(host, "12");
        // Once saved, the old PIN is refused and only the new one unlocks.
        Assert.Equal(OperationResultCode.Error, ((OperationResult)host.Command("check")).Result);
        host.Command("keypress", "10");
        TestSupport.Keys(host, "34");
        Assert.Equal(OperationResultCode.Success, ((OperationResult)host.Command("check")).Result);
    }

    [Fact]
    public void ThePinLocksAgainWhenItsTimerRunsOut()
    {
        var host = start("pinCode", "12");
        // The timer is a non-public property named _timer; at 50 ms it locks again almost at once.
        var timer = (System.Timers.Timer)typeof(SteamistExtension).GetProperty("_timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Driver);
        timer.Interval = 50;

        TestSupport.Keys(host, "12");
        host.Command("check");

        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["keypad"], true) && Equals(host.Properties["controls"], false)));
    }

    [Fact]
    public void IsVisibleShowsTheTileOnTheHomePage()
    {
        // Without isVisible the tile is left off the home page.
        Assert.Contains("showinhomepage=\"#false\"", start().Ui());
        Assert.Contains("showinhomepage=\"#true\"", start("isVisible", "true").Ui());
    }

    [Fact]
    public void AnExpiredLicenceShowsSoAndStartsNothing()
    {
        var host = start();

        // The console command forces the licence to expire.
        CrestronConsole.RunCommand("SOLNOTEC steam force");
        host.Operation("Memory 1");

        Assert.Equal("^LicenseExpired", host.Properties["mainStatus"]);
        // With the licence expired the operation raises no event and the device stays off.
        Assert.Empty(host.Events);
        Assert.Equal(0, _steamist.Memory);
    }
}
