using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CrestronHome;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Generic.Display;
using Xunit;

public class TcpDisplayTests : IDisposable
{
    readonly SerialDisplay _display = SerialDisplay.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _display.Dispose();
    }

    DriverHost start(string licenseKey = "")
    {
        var host = new DriverHost(typeof(Display));
        _hosts.Add(host);
        // The display driver talks to the fake display over TCP.
        host.Start(new Dictionary<string, string> { ["tcpAddress"] = "127.0.0.1:" + _display.Port, ["licenseKey"] = licenseKey });
        return host;
    }

    [Fact]
    public void CommandsGoToTheDisplayOverTcpEndedWithNewline()
    {
        var host = start();
        host.Command("SetInputSource", "Hdmi4");
        host.Command("VolumeDown");
        host.Command("MuteOn");
        host.Command("MuteToggle");
        // All four commands must arrive, in the order sent, as upper-case lines.
        Assert.True(TestSupport.WaitFor(() => _display.Received.Count == 4));
        Assert.Equal(new[] { "INPUT HDMI4", "VOLUME DOWN", "MUTE ON", "MUTE TOGGLE" }, _display.Received);
        Assert.Equal("HDMI4", _display.Input);
        // MuteOn followed by MuteToggle leaves mute off.
        Assert.False(_display.Mute);
    }

    [Fact]
    public void RepliesSetTheStateAndPowerOnStartsThePoll()
    {
        var host = start();
        host.Command("PowerOn");
        host.Command("VolumeUp");
        // PowerOn starts a poll that asks "POWER ?".
        Assert.True(TestSupport.WaitFor(() => _display.Received.Contains("POWER ?")));
        // The volume property is set from the display's reply to VolumeUp.
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["volume"], 21)));
        Assert.Equal(true, host.Properties["power"]);
        Assert.Equal(true, host.Properties["connected"]);
    }

    [Fact]
    public void ValidatorWaitsForNewlineAndSortsByFirstWordInAnyCase()
    {
        var validator = new AbsoluteValidator(new DataValidation());
        // Without a newline the reply is not ready yet.
        Assert.False(validator.ValidateResponse("MUTE ON", CommonCommandGroupType.Unknown).Ready);
        var cases = new Dictionary<string, CommonCommandGroupType>
        {
            ["Power off"] = CommonCommandGroupType.Power, ["mute ON"] = CommonCommandGroupType.Mute,
            ["VOLUME 3"] = CommonCommandGroupType.Volume, ["Input HDMI1"] = CommonCommandGroupType.Input,
            ["ERROR"] = CommonCommandGroupType.Unknown
        };
        foreach (var c in cases)
        {
            // The newlines are stripped from the data. The group comes from the first word in any
            // case, and an unknown word gives Unknown.
            var rx = validator.ValidateResponse(c.Key + "\n\n", CommonCommandGroupType.Unknown);
            Assert.True(rx.Ready);
            Assert.Equal(c.Key, rx.Data);
            Assert.Equal(c.Value, rx.CommandGroup);
        }
    }

    [Fact]
    public void LicenceKeyReachesTheLicenceAndExpiryDropsEveryCommand()
    {
        var host = start("not-a-key");
        var license = TestSupport.License(host);
        Assert.Equal("not-a-key", license.GetType().GetProperty("_key", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(license));
        // After "force" every command is dropped. The 300 ms sleep leaves time for a send that
        // should not happen.
        CrestronConsole.RunCommand("SOLNOTEC ddis force");
        host.Command("PowerOn");
        host.Command("MuteOn");
        Thread.Sleep(300);
        Assert.Empty(_display.Received);
    }

    [Fact]
    public void LicenceDebugSwitchesTheDriversLogging()
    {
        var host = start();
        CrestronConsole.RunCommand("SOLNOTEC ddis debug on");
        try
        {
            Assert.True(host.Display.EnableLogging && host.Display.EnableRxDebug && host.Display.ConnectionTransport.EnableTxDebug);
        }
        finally { CrestronConsole.RunCommand("SOLNOTEC ddis debug off"); }
        Assert.False(host.Display.ConnectionTransport.EnableTxDebug);
    }
}
