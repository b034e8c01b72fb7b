using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CrestronHome;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Driver.Serial.AVReceiver;
using Xunit;

public class SerialAVReceiverTests : IDisposable
{
    /// <summary>
    /// Each test gets its own simulated receiver; the drivers reach it through the serial port
    /// number it reports.
    /// </summary>
    readonly SerialAVReceiver _avr = SerialAVReceiver.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        // Hosts are disposed before the receiver they are talking to.
        foreach (var host in _hosts) host.Dispose();
        _avr.Dispose();
    }

    DriverHost start(string licenseKey = "")
    {
        var host = new DriverHost(typeof(DriverSerialAVReceiver));
        _hosts.Add(host);
        host.Start(new Dictionary<string, string> { ["comPort"] = _avr.Port.ToString(), ["licenseKey"] = licenseKey });
        return host;
    }

    [Fact]
    public void ConnectMarksTheDriverConnectedAndLinksTheKeyTheSettingGave()
    {
        var host = start("not-a-key");
        var license = TestSupport.License(host);
        Assert.Equal(true, host.Properties["connected"]);
        // The private _key field shows that the setting is stored exactly as given, even when it
        // is not a valid key.
        Assert.Equal("not-a-key", license.GetType().GetProperty("_key", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(license));
    }

    [Fact]
    public void CommandsGoOutFramedAndPowerOnPollsZoneStatusAndVolumeWhoseRepliesSetTheState()
    {
        var host = start();
        host.Command("SetInputSource", "Hdmi2");
        host.Command("PowerOn");
        // Volume reaching 50 means the reply to the last poll has arrived, so all four commands
        // have been sent by then.
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["volume"], 50u)));
        // The input is sent before power, and power on is followed by a status poll and then a
        // volume poll.
        Assert.Equal(new[] { "MSRC0002", "MPWR0001", "MSTA?", "MVOL?" }, _avr.Received.Take(4));
        Assert.Equal(true, host.Properties["power"]);
        Assert.Equal("Hdmi2", host.Properties["input"]);
        Assert.Equal(false, host.Properties["mute"]);
    }

    [Fact]
    public void SetVolumeUnmutesFirstAndSendsOneThousandPlusTenTimesTheDecibels()
    {
        var host = start();
        host.Command("MuteOn");
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["mute"], true)));
        // The volume property changes at once, but mute changes only once the receiver replies.
        host.Command("SetVolume", "50");
        Assert.Equal(50u, host.Properties["volume"]);
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["mute"], false)));
        host.Command("SetVolume", "100");
        host.Command("SetVolume", "0");
        Assert.True(TestSupport.WaitFor(() => _avr.Received.Count == 5));
        // The level maps linearly onto -80..+12 dB, sent as 1000 + 10 × dB. So 50% is -34 dB
        // (0660), 100% is +12 dB (1120) and 0% is -80 dB (0200).
        Assert.Equal(new[] { "MMUT0001", "MMUT0000", "MVOL0660", "MVOL1120", "MVOL0200" }, _avr.Received);
    }

    [Fact]
    public void HoldingVolumeUpRampsOnePercentAStepUntilReleased()
    {
        var host = start();
        host.Command("SetVolume", "98");
        host.Command("PressVolumeUp");
        // 600 ms would allow more steps, but the ramp stops at 100%. 98% is -9.84 dB and 99% is
        // -0.92 dB; the fractions are dropped, giving 1101 and 1110.
        Thread.Sleep(600);
        host.Command("ReleaseVolume");
        Assert.True(TestSupport.WaitFor(() => _avr.Received.Count == 3));
        Assert.Equal(new[] { "MVOL1101", "MVOL1110", "MVOL1120" }, _avr.Received);
        host.Command("SetVolume", "40");
        host.Command("PressVolumeDown");
        Thread.Sleep(300);
        host.Command("ReleaseVolume");
        var sent = _avr.Received.Count;
        // Nothing more is sent after the release.
        Thread.Sleep(300);
        Assert.Equal(sent, _avr.Received.Count);
        // 40% gives 0568, and one step down to 39% is -44.12 dB, sent as 0558.
        Assert.Equal(new[] { "MVOL0568", "MVOL0558" }, _avr.Received.Skip(3).Take(2));
    }

    [Fact]
    public void VolumeUpAfterPowerOnStepsFromTheReportedLevel()
    {
        var host = start();
        host.Command("PowerOn");
        Assert.True(TestSupport.WaitFor(() => Equals(host.Properties["volume"], 50u)));
        host.Command("PressVolumeUp");
        host.Command("ReleaseVolume");
        Assert.True(TestSupport.WaitFor(() => _avr.Received.Count == 4));
        // The ramp starts from the polled 50%, so one step gives 51%, which is -33.08 dB, sent as
        // 0669.
        Assert.Equal("MVOL0669", _avr.Received[3]);
        Assert.Equal(51u, host.Properties["volume"]);
    }

    [Fact]
    public void ValidatorTakesWholeLinesFromTheHashAndRoutesTheFourParameters()
    {
        var validator = new AbsoluteValidator(new DataValidation(), null);
        // A reply without the closing "\r" is not complete, and an unknown command is not
        // accepted.
        Assert.False(validator.ValidateResponse("#10MPWR0001", CommonCommandGroupType.Unknown).Ready);
        Assert.False(validator.ValidateResponse("#10MXYZ0001\r", CommonCommandGroupType.Unknown).Ready);
        var cases = new Dictionary<string, CommonCommandGroupType>
        {
            ["MPWR0001"] = CommonCommandGroupType.Power, ["MMUT0000"] = CommonCommandGroupType.Mute,
            ["MVOL1200"] = CommonCommandGroupType.Volume, ["MSRC0003"] = CommonCommandGroupType.Input
        };
        foreach (var c in cases)
        {
            // The leading "\n" is skipped, and Data keeps only the eight command characters after
            // "#10".
            var rx = validator.ValidateResponse("\n#10" + c.Key + "\r", CommonCommandGroupType.Unknown);
            Assert.True(rx.Ready);
            Assert.Equal(c.Key, rx.Data);
            Assert.Equal(c.Value, rx.CommandGroup);
        }
        // A reply led by "@", as the validator's samples show, is routed the same way.
        Assert.Equal(CommonCommandGroupType.Power, validator.ValidateResponse("@10MPWR0001\r", CommonCommandGroupType.Unknown).CommandGroup);
    }

    [Fact]
    public void LicenceExpiryStopsEveryCommandAndTheVolume()
    {
        var host = start();
        // This console command expires the licence registered under dlex14.
        CrestronConsole.RunCommand("SOLNOTEC dlex14 force");
        host.Command("PowerOn");
        host.Command("SetVolume", "30");
        // This sleep gives any command that was going to be sent time to reach the receiver.
        Thread.Sleep(300);
        Assert.Empty(_avr.Received);
    }

    [Fact]
    public void LicenceDebugSwitchesTheDriversLogging()
    {
        var host = start();
        CrestronConsole.RunCommand("SOLNOTEC dlex14 debug on");
        try
        {
            Assert.True(host.AVDevice.EnableLogging && host.AVDevice.EnableRxDebug && host.AVDevice.ConnectionTransport.EnableTxDebug);
        }
        finally { CrestronConsole.RunCommand("SOLNOTEC dlex14 debug off"); }
        Assert.False(host.AVDevice.EnableTxDebug);
    }
}
