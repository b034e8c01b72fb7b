using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.License;
using Xunit;

public class SerialSendTests : IDisposable
{
    readonly SerialMonitor device = new SerialMonitor(0);

    public void Dispose() => device.Dispose();

    Dictionary<string, string> settings(params string[] more)
    {
        var items = new Dictionary<string, string>
        {
            { "_ChannelId_", device.Port.ToString() }, { "CommandIP", "10.0.0.5:23" },
            { "Icon 1", "Power On | icPowerOn | PWR ON\\x0d" }, { "Icon 2", "Volume Up|icVolUp|VOL+\\x0d\\x0a" },
        };
        foreach (var kv in more.Select(m => m.Split(new[] { '=' }, 2))) items[kv[0]] = kv[1];
        return items;
    }

    static EntityHost start(Dictionary<string, string> items)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("051_SOLNOTECSupport")));
        host.Start(items);
        return host;
    }

    static string received(SerialMonitor monitor, string expected)
    {
        TestSupport.WaitFor(() => monitor.Received.Length >= expected.Length);
        return monitor.Received;
    }

    [Fact]
    public void ConfiguredButtonsAreShownWithTheirActionsAndFeedbackEvents()
    {
        var host = start(settings());
        Assert.Equal("10.0.0.5:23", host.Prop("mainStatus"));
        Assert.Equal("http://www.vendor.example/support", host.Prop("url"));
        Assert.Equal("True", host.Prop("display1"));
        Assert.Equal("Power On", host.Prop("text1"));
        Assert.Equal("icPowerOn", host.Prop("icon1"));
        Assert.Equal("False", host.Prop("display3"));
        Assert.NotNull(host.Entity.GetCommand("command2"));
        Assert.NotNull(host.Entity.GetCommand("Icon 2"));
        Assert.Null(host.Entity.GetCommand("command3"));
        Assert.Equal("Volume Up", host.Entity.Events["feedback2"].Definition.Title.ToString());
        Assert.False(host.Entity.Events.ContainsKey("feedback3"));
    }

    [Fact]
    public void ButtonsSendTheirDecodedPayloadOutOfTheComPort()
    {
        var host = start(settings("Icon 3=Input 1|icInput|\\x02IN 1\\x03"));
        host.Do("command3");
        host.Do("command1");
        host.Do("extension:doCommand", new Dictionary<string, string> { { "command", "Icon 2" } });
        Assert.Equal("\x02IN 1\x03PWR ON\rVOL+\r\n", received(device, "\x02IN 1\x03PWR ON\rVOL+\r\n"));
        Assert.Equal("Volume Up", host.Prop("handheld"));
    }

    [Fact]
    public void DisabledTileShowsTheDisabledTexts()
    {
        var host = start(settings());
        host.Do("disabled");
        Assert.Equal("Disabled", host.Prop("result"));
        Assert.Equal("Handheld Disabled", host.Prop("handheld"));
        host.Do("enabled");
        Assert.Equal("", host.Prop("result"));
        Assert.Equal(new[] { "disableThis: Serial Send Disabled", "enableThis: Serial Send Enabled" }, host.Events.Skip(host.Events.Count - 2));
    }

    [Fact]
    public void UnlicensedTilePublishesNothingButButtonsStillSend()
    {
        var host = start(settings());
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        license.isLicensed = false;
        license.onLicensed();
        host.Set("Icon 1", "Mute|icMute|MUTE\\x0d");
        host.Apply();
        Assert.Equal("Power On", host.Prop("text1"));
        host.Do("command1");
        Assert.Equal("MUTE\r", received(device, "MUTE\r"));
    }

    [Fact]
    public void MalformedEntryOrBadEscapeMarksTheTileUntilItIsMended()
    {
        var host = start(settings("Icon 3=Fan|icFan", "Icon 4=Bad|icBad|\\xZZ"));
        Assert.Equal("Command Error", host.Prop("mainStatus"));
        Assert.Equal("Command Error", host.Prop("icon3"));
        Assert.Equal("False", host.Prop("display4"));
        Assert.Null(host.Entity.GetCommand("command4"));
        host.Set("Icon 3", "Fan|icFan|FAN\\x0d");
        host.Set("Icon 4", "Good|icGood|GOOD\\x0d");
        host.Apply();
        Assert.Equal("10.0.0.5:23", host.Prop("mainStatus"));
        Assert.Equal("True", host.Prop("display3"));
    }

    [Fact]
    public void AnotherComPortIsTakenWhenTheChannelChanges()
    {
        var host = start(settings());
        using (var other = new SerialMonitor(0))
        {
            host.Set("_ChannelId_", other.Port.ToString());
            host.Apply();
            host.Do("command1");
            Assert.Equal("PWR ON\r", received(other, "PWR ON\r"));
            Assert.Equal("", device.Received);
        }
    }
}
