/*
 * Tests the Flo valve extension from 036_SOLNOTEC against a FloCloud server. start builds an
 * EntityHost with auth and API URLs under the cloud's api/ path, the cloud's account and MAC, and
 * polling set to 0. It can override one setting and reuse a settings directory to simulate a
 * restart. Tests tap commands with Do, then read the cloud's valve and mode, the host's properties
 * and events, and non-public members through reflection. Dispose disposes each entity's _keeper
 * when it is disposable, then the host, then the cloud.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.License;
using Xunit;

public class FloValveTests : IDisposable
{
    readonly FloCloud _cloud = FloCloud.Start(0);
    readonly List<EntityHost> _hosts = new List<EntityHost>();

    public void Dispose()
    {
        foreach (var host in _hosts)
        {
            (member(host.Entity, "_keeper") as IDisposable)?.Dispose();
            host.Dispose();
        }
        _cloud.Dispose();
    }

    EntityHost start(string key = null, string value = null, string settings = null)
    {
        // Passing an existing directory lets a second host read what the first one saved.
        ABasicDriver.SettingsDirectory = settings ?? TestSupport.NewSettingsDirectory();
        var items = new Dictionary<string, string>
        {
            ["authUrl"] = _cloud.Url + "api/", ["apiUrl"] = _cloud.Url + "api/",
            ["iotUsername"] = FloCloud.Username, ["iotPassword"] = FloCloud.Password, ["iotMac"] = FloCloud.Mac,
            ["iotPolling"] = "0",
        };
        if (key != null) items[key] = value;
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("036_SOLNOTEC")));
        _hosts.Add(host);
        host.Start(items);
        return host;
    }

    /// <summary>
    /// Only properties are searched, public or not, and a missing name gives null instead of
    /// throwing.
    /// </summary>
    static object member(object o, string name) =>
        o.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(o);

    [Fact]
    public void ApplyLinksTheAccountFindsTheValveByMacAndShowsItsReadings()
    {
        _cloud.SetValve("open", 45.678, 58);

        // The MAC is overridden with a dashed form, and the valve must still be found.
        var host = start("iotMac", "a1-b2-c3-d4-e5-f6");

        Assert.Equal("icRemoteButtonGreen", host.Prop("mainIcon"));
        // The readings 45.678 and 58 show as "PST: 45.68  TEMP:58", with pressure rounded to two
        // decimals.
        Assert.Equal("PST: 45.68  TEMP:58", host.Prop("mainStatus"));
        Assert.NotNull(host.Entity.GetCommand("caopen"));
    }

    [Theory]
    [InlineData("iotPassword", "wrong")]
    [InlineData("iotMac", "00:00:00:00:00:00")]
    public void FailedLinkRegistersNoValveCommands(string key, string value)
    {
        var host = start(key, value);

        Assert.Null(host.Entity.GetCommand("caopen"));
        // A null and an empty mainIcon both count as unset.
        Assert.Equal("", host.Prop("mainIcon") ?? "");
    }

    [Fact]
    public void OpenAndCloseSendTheTargetAndRaiseTheirEvents()
    {
        var host = start();

        // The cloud is read with no wait, so each command must reach it before Do returns.
        host.Do("caclose");
        Assert.Equal("closed", _cloud.Valve);
        host.Do("caopen");
        Assert.Equal("open", _cloud.Valve);
        // The last two events must be the close and open events, in that order.
        Assert.Equal(new[] { "ceclose: Valve Closed", "ceopen: Valve Opened" }, host.Events.Skip(host.Events.Count - 2));
    }

    [Fact]
    public void ToggleTurnsTheValveFromTheTileAndFromProgramming()
    {
        var host = start();

        // The valve starts open, so the tile's toggle closes it and the programming toggle opens
        // it again.
        host.Do("toggle");
        Assert.Equal("closed", _cloud.Valve);
        host.Do("catoggle");
        Assert.Equal("open", _cloud.Valve);
        Assert.Equal("ceopen: Valve Opened", host.Events.Last());
    }

    [Fact]
    public void ModeActionsSetTheLocationModeAndRaiseTheirEvents()
    {
        var host = start();

        host.Do("caaway");
        Assert.Equal("away", _cloud.Mode);
        // The keeper's own Mode must follow the action as well as the cloud's.
        Assert.Equal("away", member(member(host.Entity, "_keeper"), "Mode").ToString());
        host.Do("cahome");
        Assert.Equal("home", _cloud.Mode);
        Assert.Equal(new[] { "ceaway: Mode Away", "cehome: Mode Home" }, host.Events.Skip(host.Events.Count - 2));
    }

    [Fact]
    public void ExpiredTokenLogsInAgain()
    {
        var host = start();
        // Tokens are expired on the cloud; the next command must log in again and still close the
        // valve.
        _cloud.ExpireTokens();

        host.Do("caclose");

        Assert.Equal("closed", _cloud.Valve);
    }

    [Fact]
    public void PollShowsAValveTurnedElsewhere()
    {
        var host = start("iotPolling", "1");
        // With polling at 1, a change made on the cloud must reach the tile without any command.
        _cloud.SetValve("closed", 0, 60);

        Assert.True(TestSupport.WaitFor(() => host.Prop("mainStatus") == "Closed"));
        Assert.Equal("icRemoteButtonRed", host.Prop("mainIcon"));
    }

    [Fact]
    public void DisabledTileIgnoresTapsAndStaysDisabledAfterARestart()
    {
        var settings = TestSupport.NewSettingsDirectory();
        var host = start(settings: settings);

        // While disabled, a toggle tap leaves the valve open and the last event is the disable
        // event.
        host.Do("disabled");
        host.Do("toggle");
        Assert.Equal("open", _cloud.Valve);
        Assert.Equal("disableThis: Extension Disabled", host.Events.Last());

        // The same settings directory is reused, so the second host starts with the saved disabled
        // title.
        var again = start(settings: settings);
        Assert.Equal("^Disabled", again.Prop("mainTitle"));
        again.Do("enabled");
        again.Do("toggle");
        Assert.Equal("closed", _cloud.Valve);
        Assert.Equal("", again.Prop("mainTitle"));
    }

    [Fact]
    public void ExpiredLicenceShowsItAndStopsTileUpdates()
    {
        var host = start();
        var license = (LicenseKey)member(host.Entity, "_license");
        // The licence is switched off through _license, and onLicensed applies that change.
        license.isLicensed = false;
        license.onLicensed();
        _cloud.SetValve("closed", 0, 60);

        host.Do("caclose");
        // onUpdate is invoked after the cloud reports the valve closed; the tile must still show
        // the expired licence instead of the new reading.
        host.Entity.GetType().GetMethod("onUpdate").Invoke(host.Entity, null);

        Assert.Equal("^LicenseExpired", host.Prop("mainStatus"));
        Assert.Equal("icAlertRegular", host.Prop("mainIcon"));
    }
}
