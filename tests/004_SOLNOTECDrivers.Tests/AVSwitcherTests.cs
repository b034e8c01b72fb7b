using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Drivers;
using Xunit;

/// <summary>
/// Each test instance starts its own matrix and its own hosts, so no serial traffic is shared
/// between tests.
/// </summary>
public class AVSwitcherTests : IDisposable
{
    readonly AudioMatrix _matrix = AudioMatrix.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        // Hosts are disposed before the matrix, so no driver is left talking to a closed port.
        foreach (var host in _hosts) host.Dispose();
        _matrix.Dispose();
    }

    DriverHost start(string licenseKey = "")
    {
        var host = new DriverHost(typeof(AVSwitcher));
        _hosts.Add(host);
        // The matrix port goes in as the comPort setting, so the driver talks only to this test's
        // matrix.
        host.Start(new Dictionary<string, string> { ["comPort"] = _matrix.Port.ToString(), ["licenseKey"] = licenseKey });
        return host;
    }

    /// <summary>
    /// Waits until at least as many commands have arrived as expected, then demands the exact
    /// sequence; any extra command makes it false.
    /// </summary>
    bool received(params string[] commands) => TestSupport.WaitFor(() => _matrix.Received.Count >= commands.Length) && _matrix.Received.SequenceEqual(commands);

    [Fact]
    public void RoutingPowersTheZoneOnFirstAndAnEmptyInputRoutesNothingAndPowersItOff()
    {
        var host = start();
        host.Command("RouteAudioInput", "Source3", "Zone2");
        host.Command("RouteAudioInput", "Source4", "Zone2");
        host.Command("RouteAudioInput", "Zone2");
        // Only the first route into an unpowered zone is preceded by a power-on, and a route with
        // no source sends input 00 before powering the zone off.
        Assert.True(received("Z2PWR1", "Z2INP03", "Z2INP04", "Z2INP00", "Z2PWR0"));
        Assert.True(TestSupport.WaitFor(() => !_matrix.Zones[2].Power));
        Assert.Equal(0, _matrix.Zones[2].Input);
    }

    [Fact]
    public void PowerAndMuteSendTheZonesCommandsFromTheJsonAndKeepTheState()
    {
        var host = start();
        host.Command("ExtenderPowerOn", "Zone3");
        host.Command("ExtenderMuteOn", "Zone3");
        Assert.True(TestSupport.WaitFor(() => _matrix.Zones[3].Mute));
        Assert.True(_matrix.Zones[3].Power);
        Assert.Equal("power on, mute on, volume 0, bass 50, treble 50", TestSupport.Prop(host, "Zone3"));
        host.Command("ExtenderMuteOff", "Zone3");
        host.Command("ExtenderPowerOff", "Zone3");
        Assert.True(received("Z3PWR1", "Z3MUT1", "Z3MUT0", "Z3PWR0"));
    }

    [Fact]
    public void VolumeIsSentPaddedAndAVolumeStepUnmutesAndSendsTheTemplateOnce()
    {
        var host = start();
        host.Command("ExtenderSetVolume", "Zone1", "7");
        host.Command("ExtenderMuteOn", "Zone1");
        host.Command("ExtenderVolumeUp", "Zone1");
        host.Command("ExtenderVolumeDown", "Zone1");
        // Each volume step sends mute-off and then the new level, even when the zone is already
        // unmuted: 07 goes up to 08 and back down to 07.
        Assert.True(received("Z1VOL07", "Z1MUT1", "Z1MUT0", "Z1VOL08", "Z1MUT0", "Z1VOL07"));
        Assert.True(TestSupport.WaitFor(() => _matrix.Zones[1].Volume == 7));
        Assert.False(_matrix.Zones[1].Mute);
    }

    [Fact]
    public void BassAndTrebleMapPercentToTenDecibelsEitherWayStepByOneAndStopAtTheEnds()
    {
        var host = start();
        host.Command("ExtenderSetBass", "Zone4", "75");
        host.Command("ExtenderSetTreble", "Zone4", "0");
        host.Command("ExtenderPressTrebleDown", "Zone4");
        host.Command("ExtenderPressTrebleUp", "Zone4");
        host.Command("ExtenderSetBass", "Zone4", "100");
        host.Command("ExtenderPressBassUp", "Zone4");
        host.Command("ExtenderPressBassDown", "Zone4");
        host.Command("ExtenderResetTrebleToDefaultValue", "Zone4");
        // Percent maps linearly onto -10..+10 dB, so 75% is +05.0 and 1% is 0.2 dB. TrebleDown at
        // 0% and BassUp at 100% send nothing, so the steps that follow give -09.8 and +09.8.
        Assert.True(received("Z4TON0+05.0", "Z4TON1-10.0", "Z4TON1-09.8", "Z4TON0+10.0", "Z4TON0+09.8", "Z4TON1+00.0"));
        Assert.True(TestSupport.WaitFor(() => _matrix.Zones[4].Treble == 0));
        Assert.Equal(9.8, _matrix.Zones[4].Bass, 3);
        // A bass of +9.8 dB reads back as 99%.
        Assert.Equal("power off, mute off, volume 0, bass 99, treble 50", TestSupport.Prop(host, "Zone4"));
    }

    [Fact]
    public void TheLicenceKeySettingLinksTheLicenceAndExpiryDropsTheQueuedVolumeCommands()
    {
        var host = start("not-a-key");
        var license = TestSupport.License(host);
        // The key is read back from the licence's non-public _key through reflection.
        Assert.Equal("not-a-key", license.GetType().GetProperty("_key", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(license));
        CrestronConsole.RunCommand("SOLNOTEC damdx force");
        host.Command("ExtenderVolumeUp", "Zone5");
        // A fixed wait, because the assertion is that nothing arrives.
        System.Threading.Thread.Sleep(300);
        Assert.Empty(_matrix.Received);
    }

    [Fact]
    public void LicenceDebugSwitchesTheDriversLoggingAndTheProtocolsDebugging()
    {
        var host = start();
        var protocol = (AVSwitcherProtocol)((AVSwitcher)host.Driver).AudioVideoSwitcherProtocol;
        CrestronConsole.RunCommand("SOLNOTEC damdx debug on");
        try
        {
            Assert.True(host.AVDevice.EnableLogging && host.AVDevice.ConnectionTransport.EnableTxDebug && protocol.isDebugging);
        }
        finally { CrestronConsole.RunCommand("SOLNOTEC damdx debug off"); }
        Assert.False(host.AVDevice.EnableRxDebug || protocol.isDebugging);
    }
}
