using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

public class ScreenMaskingTests : IDisposable
{
    readonly ScreenMasking _masking = ScreenMasking.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    /// <summary>
    /// Hosts are disposed before the fake controller so none of them is still talking to it.
    /// </summary>
    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _masking.Dispose();
    }

    DriverHost start(Dictionary<string, string> settings = null)
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(ESIRQExtension));
        _hosts.Add(host);
        settings = settings ?? new Dictionary<string, string>();
        // The port is set after the caller's settings, so it always overrides them.
        settings["comPort"] = _masking.Port.ToString();
        host.Start(settings);
        return host;
    }

    /// <summary>Waits for that many frames at the masking controller and gives them.</summary>
    string[] frames(int count)
    {
        Assert.True(TestSupport.WaitFor(() => _masking.Received.Count >= count));
        // This gives every frame received so far, not just `count`, so an exact match also catches
        // extra frames that already arrived.
        return _masking.Received.ToArray();
    }

    [Fact]
    public void OpenCloseAndStopSendTheirFramesAndOpenAndCloseSetThePercentage()
    {
        var host = start();
        host.Command("open");
        // Open sets the level to 99 and close sets it to 1. Stop leaves it where it is.
        Assert.Equal("99", TestSupport.Prop(host, "percentage"));
        host.Operation("All Close");
        Assert.Equal("1", TestSupport.Prop(host, "percentage"));
        host.Command("stop");
        Assert.Equal(new[] { "!000o", "!000c", "!000s" }, frames(3));
        Assert.Equal("1", TestSupport.Prop(host, "percentage"));
    }

    [Fact]
    public void CalibrateSendsItsFrame()
    {
        var host = start();
        host.Operation("Calibrate");
        Assert.Equal(new[] { "!000pTC" }, frames(1));
        Assert.True(_masking.Calibrated);
    }

    [Fact]
    public void MoveSendsTheLevelInThreeDigitsSavesItAndMoveResendsIt()
    {
        var host = start();
        // Setting 7 sends "m007": the level is always three digits.
        host.Property("percentage", "7");
        // "move" resends the saved level rather than a new one.
        host.Command("move");
        host.Operation("All Move", "55");
        Assert.Equal(new[] { "!000m007", "!000m007", "!000m055" }, frames(3));
        Assert.Equal("55", TestSupport.Prop(host, "percentage"));
        // The last level is kept in the only file in the settings directory, as JSON.
        var saved = Directory.GetFiles(AExtensionDevice.SettingsDirectory).Single();
        Assert.Contains("\"percentage\": 55", File.ReadAllText(saved));
    }

    [Fact]
    public void PresetsMoveToTheirAspectRatiosLevels()
    {
        var host = start();
        host.Command("preset1");
        host.Operation("2.35:1");
        host.Command("preset3");
        host.Operation("1.85:1");
        // Preset 1, the 2.35:1 operation, preset 3 and the 1.85:1 operation move to 91, 88, 40 and
        // 14.
        Assert.Equal(new[] { "!000m091", "!000m088", "!000m040", "!000m014" }, frames(4));
        Assert.Equal(14, _masking.Position);
    }

    [Fact]
    public void ExpiredLicenceShowsOnTheTileAndDebugTurnsConsoleLinesOn()
    {
        var host = start(new Dictionary<string, string> { ["licenseKey"] = "not-a-key" });
        var license = TestSupport.License(host);
        // The licence key setting is read back from the licence's non-public `_key` through
        // reflection.
        Assert.Equal("not-a-key", license.GetType().GetProperty("_key", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(license));
        var console = Console.Out;
        var output = new StringWriter();
        // Drivers may write from other threads. The synchronized writer locks itself on each
        // write, so locking it while reading keeps a late write out.
        var writer = TextWriter.Synchronized(output);
        Console.SetOut(writer);
        try
        {
            host.Command("stop");
            CrestronConsole.RunCommand("SOLNOTEC esirq debug on");
            host.Command("close");
        }
        finally
        {
            CrestronConsole.RunCommand("SOLNOTEC esirq debug off");
            Console.SetOut(console);
        }
        string text;
        lock (writer) text = output.ToString();
        // Only the command sent after debug was turned on reaches the console.
        Assert.DoesNotContain("DoCommand stop", text);
        Assert.Contains("DoCommand close L:True", text);
        // After "force", the invalid key shows on the tile as an expired licence.
        CrestronConsole.RunCommand("SOLNOTEC esirq force");
        Assert.Equal("icRemoteButtonRed", TestSupport.Prop(host, "mainIcon"));
        Assert.Equal("License Expired", TestSupport.Prop(host, "mainStatus"));
    }

    [Fact]
    public void TileShowsInTheRoomUnlessIsVisibleIsOff()
    {
        var host = start();
        Assert.Contains("showinroompage=\"#true\"", host.Ui());
        host.Set("isVisible", "false");
        Assert.Contains("showinroompage=\"#false\"", host.Ui());
        Assert.DoesNotContain("showinroompage=\"#true\"", host.Ui());
    }

    [Fact]
    public void UnknownCommandSendsNothingAndStillSucceeds()
    {
        var host = start();
        // An unknown command still reports success but sends nothing, so the first frame is
        // stop's.
        Assert.Equal("Success", host.Command("toggle").ToString());
        host.Command("stop");
        Assert.Equal(new[] { "!000s" }, frames(1));
    }
}
