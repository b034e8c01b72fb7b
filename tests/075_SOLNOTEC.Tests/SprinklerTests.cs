using System.Collections.Generic;
using System.Threading;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.UITiles;
using Xunit;

public class SprinklerTests
{
    static DriverHost start(Dictionary<string, string> settings = null, bool freshSettings = true)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITilesSprinkler));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void OnAndOffRaiseEventsAndShowTheState()
    {
        var host = start();
        host.Operation("Sprinkler On");
        Assert.Equal("icSprinklersOn", host.Properties["mainIcon"]);
        host.Operation("Sprinkler Off");
        Assert.Equal(new[] { "Sprinkler Turned Off", "Sprinkler Turned On", "Sprinkler Turned Off" }, host.Events);
        Assert.Equal("^Closed", host.Properties["mainStatus"]);
    }

    [Fact]
    public void ToggleRunsForTheAutoCloseSecondsThenTurnsOff()
    {
        var host = start(new Dictionary<string, string> { { "autoClose", "1" } });
        host.Command("toggle");
        Assert.Equal("icSprinklersOn", host.Properties["mainIcon"]);
        Thread.Sleep(1600);
        Assert.Equal(new[] { "Sprinkler Turned Off", "Sprinkler Turned On", "Sprinkler Turned Off" }, host.Events);
        Assert.Equal("icSprinklersOff", host.Properties["mainIcon"]);
    }

    [Fact]
    public void DisabledTileIgnoresOnAndStaysDisabledAfterRestart()
    {
        var host = start();
        host.Operation("Sprinkler Disable");
        host.Operation("Sprinkler On");
        Assert.Equal(new[] { "Sprinkler Turned Off", "Sprinkler Disabled" }, host.Events);

        var restarted = start(null, false);
        Assert.Empty(restarted.Events);
        Assert.Equal("^Disabled", restarted.Properties["mainStatus"]);
        restarted.Operation("Sprinkler Enable");
        restarted.Operation("Sprinkler On");
        Assert.Equal(new[] { "Sprinkler Enabled", "Sprinkler Turned On" }, restarted.Events);
    }

    [Fact]
    public void OnStateIsRestoredOnConnect()
    {
        start().Operation("Sprinkler On");
        var restarted = start(null, false);
        Assert.Equal(new[] { "Sprinkler Turned On" }, restarted.Events);
        Assert.Equal("icSprinklersOn", restarted.Properties["mainIcon"]);
    }

    [Fact]
    public void ExpiredLicenceShowsSoAndBlocksOn()
    {
        var host = start();
        CrestronConsole.RunCommand("SOLNOTEC uisp force");
        host.Operation("Sprinkler On");
        Assert.Equal(new[] { "Sprinkler Turned Off" }, host.Events);
        Assert.Equal("License Expired", host.Properties["mainStatus"]);
    }
}
