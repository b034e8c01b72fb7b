using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Sony.Bravia;
using Xunit;

public class SonyBraviaTests : IDisposable
{
    readonly SonyBravia _tv = SonyBravia.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _tv.Dispose();
    }

    DriverHost start(string licenseKey = "")
    {
        var host = new DriverHost(typeof(SonyBraviaRS232));
        _hosts.Add(host);
        // Only the port and the key are given; the TV's strings are the driver's own.
        host.Start(new Dictionary<string, string> { ["comPort"] = _tv.Port.ToString(), ["licenseKey"] = licenseKey });
        return host;
    }

    [Fact]
    public void CommandsReachTheTvAndItsAcknowledgementsSetTheState()
    {
        var host = start();
        host.Command("PowerOn");
        host.Command("SetInputSource", "Hdmi2");
        host.Command("VolumeUp");
        host.Command("MuteOn");
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["mute"], true)));
        Assert.True(_tv.Power);
        // The TV holds "HDMI2" while the tile shows "Hdmi2".
        Assert.Equal("HDMI2", _tv.Input);
        Assert.Equal(true, host.Properties["power"]);
        Assert.Equal("Hdmi2", host.Properties["input"]);
        Assert.Equal(21, host.Properties["volume"]);
    }

    [Fact]
    public void PowerOnSendsTheWakeFollowUpFiveSecondsLater()
    {
        var host = start();
        var sent = new List<string>();
        // The logger runs on the transport's thread, hence the lock.
        host.Display.ConnectionTransport.CustomLogger = line => { lock (sent) sent.Add(line); };
        host.Display.EnableTxDebug = true;
        host.Command("PowerOn");
        // Waiting 4.5 s and then 1.5 s puts the follow-up between 4.5 and 6 s after PowerOn, which
        // brackets the 5 s.
        Assert.False(TestSupport.WaitFor(() => { lock (sent) return sent.Contains("TX: "); }, 4.5));
        Assert.True(TestSupport.WaitFor(() => { lock (sent) return sent.Contains("TX: "); }, 1.5));
    }

    [Fact]
    public void ValidatorWaitsForCrLfStripsTheAckAndSortsByFirstWord()
    {
        var validator = new AbsoluteValidator(new DataValidation(), null);
        // CR alone does not finish a reply; it needs CR LF.
        Assert.False(validator.ValidateResponse("ACK--> POWER ON\r", CommonCommandGroupType.Unknown).Ready);
        var cases = new Dictionary<string, CommonCommandGroupType>
        {
            ["POWER OFF"] = CommonCommandGroupType.Power, ["MUTE ON"] = CommonCommandGroupType.Mute,
            ["VOLUME 7"] = CommonCommandGroupType.Volume, ["INPUT HDMI4"] = CommonCommandGroupType.Input,
            ["ERROR"] = CommonCommandGroupType.Unknown
        };
        foreach (var c in cases)
        {
            // The "ACK--> " prefix is stripped, and Data holds what follows.
            var rx = validator.ValidateResponse("ACK--> " + c.Key + "\r\n", CommonCommandGroupType.Unknown);
            Assert.True(rx.Ready);
            Assert.Equal(c.Key, rx.Data);
            Assert.Equal(c.Value, rx.CommandGroup);
        }
    }

    [Fact]
    public void APoweredOnTvIsPolledForItsPower()
    {
        var host = start();
        host.Command("PowerOn");
        // The power query only starts once the TV has been powered on.
        Assert.True(TestSupport.WaitFor(() => _tv.Received.Contains("POWER ?")));
    }

    [Fact]
    public void LicenceKeySettingLinksTheLicenceAndExpiryStopsEveryCommand()
    {
        var host = start("not-a-key");
        var license = TestSupport.License(host);
        Assert.Equal("not-a-key", license.GetType().GetProperty("_key", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(license));
        // From here the licence is expired, so even PowerOn must not reach the TV.
        CrestronConsole.RunCommand("SOLNOTEC dsbr force");
        host.Command("PowerOn");
        host.Command("MuteOn");
        System.Threading.Thread.Sleep(300);
        Assert.Empty(_tv.Received);
    }

    [Fact]
    public void LicenceDebugSwitchesTheDriversLogging()
    {
        var host = start();
        CrestronConsole.RunCommand("SOLNOTEC dsbr debug on");
        try
        {
            Assert.True(host.Display.EnableLogging && host.Display.EnableRxDebug && host.Display.ConnectionTransport.EnableTxDebug);
        }
        finally { CrestronConsole.RunCommand("SOLNOTEC dsbr debug off"); }
        Assert.False(host.Display.EnableTxDebug);
    }
}
