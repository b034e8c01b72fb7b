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

public class DisplayTests : IDisposable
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
        // Only these strings are set, so any other command has nothing to send.
        host.Start(new Dictionary<string, string>
        {
            ["comPort"] = _display.Port.ToString(), ["licenseKey"] = licenseKey,
            ["powerON"] = "POWER ON", ["input03"] = "INPUT HDMI3", ["volumePLUS"] = "VOLUME UP", ["muteON"] = "MUTE ON"
        });
        return host;
    }

    [Fact]
    public void InstallersStringsGoToTheDisplayAndItsRepliesSetTheState()
    {
        var host = start();
        host.Command("PowerOn");
        host.Command("SetInputSource", "Hdmi3");
        host.Command("VolumeUp");
        host.Command("MuteOn");
        // MuteOn goes last, so its reply arriving is what the wait is for before the state is
        // checked.
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["mute"], true)));
        Assert.Equal(new[] { "POWER ON", "INPUT HDMI3", "VOLUME UP", "MUTE ON" }, _display.Received);
        Assert.Equal(true, host.Properties["power"]);
        Assert.Equal("Hdmi3", host.Properties["input"]);
        Assert.Equal(21, host.Properties["volume"]);
    }

    [Fact]
    public void ValidatorWaitsForNewlineAndSortsByFirstWordInAnyCase()
    {
        var validator = new AbsoluteValidator(new DataValidation());
        // Without a newline the reply is not complete yet.
        Assert.False(validator.ValidateResponse("POWER ON", CommonCommandGroupType.Unknown).Ready);
        var cases = new Dictionary<string, CommonCommandGroupType>
        {
            ["power On"] = CommonCommandGroupType.Power, ["MUTE OFF"] = CommonCommandGroupType.Mute,
            ["Volume 7"] = CommonCommandGroupType.Volume, ["INPUT HDMI4"] = CommonCommandGroupType.Input,
            ["ERROR"] = CommonCommandGroupType.Unknown
        };
        foreach (var c in cases)
        {
            var rx = validator.ValidateResponse(c.Key + "\n", CommonCommandGroupType.Unknown);
            Assert.True(rx.Ready);
            Assert.Equal(c.Key, rx.Data);
            Assert.Equal(c.Value, rx.CommandGroup);
        }
    }

    [Fact]
    public void LicenceKeyGoesToTheLicenceAndOtherStringsToTheValues()
    {
        var host = start("not-a-key");
        var license = TestSupport.License(host);
        // The licence is read through a non-public property named _key; renaming it breaks this
        // test.
        Assert.Equal("not-a-key", license.GetType().GetProperty("_key", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(license));
        var values = ((Display)host.Driver).Values;
        Assert.Equal("INPUT HDMI3", values.Value<string>("input03"));
        // The licence key is taken out and not kept among the values.
        Assert.Throws<KeyNotFoundException>(() => values.Value<string>("licenseKey"));
    }

    [Fact]
    public void CommandsOutsideTheInstallersListAndThePollAreNotSent()
    {
        var host = start();
        host.Command("PowerOn");
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["power"], true)));
        // This gives a poll time to send; any string beyond POWER ON would show up in Received.
        Thread.Sleep(300);
        Assert.Equal(new[] { "POWER ON" }, _display.Received);
    }

    [Fact]
    public void ExpiredLicenceDropsEveryCommand()
    {
        var host = start();
        // The console command forces the licence to expire.
        CrestronConsole.RunCommand("SOLNOTEC sdis force");
        host.Command("PowerOn");
        host.Command("MuteOn");
        Thread.Sleep(300);
        Assert.Empty(_display.Received);
    }

    [Fact]
    public void LicenceDebugSwitchesTheDriversLogging()
    {
        var host = start();
        CrestronConsole.RunCommand("SOLNOTEC sdis debug on");
        try
        {
            Assert.True(host.Display.EnableLogging && host.Display.EnableRxDebug && host.Display.ConnectionTransport.EnableTxDebug);
        }
        finally { CrestronConsole.RunCommand("SOLNOTEC sdis debug off"); }
        Assert.False(host.Display.EnableTxDebug);
    }
}
