using System.Collections.Generic;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.UITiles;
using Xunit;

public class HvacTests
{
    static DriverHost start(Dictionary<string, string> settings = null, bool freshSettings = true)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileHVAC));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void HeatCommandShowsHeatingAndRaisesEvents()
    {
        var host = start();
        host.Command("heat");
        // The first two events come from start and are skipped.
        Assert.Equal(new[] { "HVAC Cooling Off", "HVAC Heating On" }, TestSupport.EventsAfter(host, 2));
        Assert.Equal("icHeatingRegular", host.Properties["mainIcon"]);
        Assert.Equal("^Heating", host.Properties["mainStatus"]);
    }

    [Fact]
    public void CoolOperationAfterHeatShowsCooling()
    {
        var host = start();
        host.Operation("HVAC Heat");
        host.Operation("HVAC Cool");
        // Four are skipped: two from start and two from the heat operation.
        Assert.Equal(new[] { "HVAC Heating Off", "HVAC Cooling On" }, TestSupport.EventsAfter(host, 4));
        Assert.Equal("^Cooling", host.Properties["mainStatus"]);
    }

    [Fact]
    public void OffRaisesEveryOffEvent()
    {
        var host = start();
        host.Command("off");
        Assert.Equal(new[] { "HVAC Turned Off", "HVAC Heating Off", "HVAC Cooling Off" }, TestSupport.EventsAfter(host, 2));
        Assert.Equal("icPowerDisabled", host.Properties["mainIcon"]);
        Assert.Equal("^Off", host.Properties["mainStatus"]);
    }

    [Fact]
    public void RestartRestoresModeAndOffState()
    {
        var host = start();
        // A fresh tile starts in cooling mode.
        Assert.Equal("^Cooling", host.Properties["mainStatus"]);
        host.Operation("HVAC Heat");
        // Hosts are not disposed here. Each new one reads the mode that was saved last.
        Assert.Equal("^Heating", start(null, false).Properties["mainStatus"]);

        start(null, false).Operation("HVAC Off");
        var restarted = start(null, false);
        Assert.Equal("^Off", restarted.Properties["mainStatus"]);
        // A restored off state raises its event again, right after the two start events.
        Assert.Equal("HVAC Turned Off", restarted.Events[2]);
        // Still off after a further restart: restoring does not turn it back on.
        Assert.Equal("^Off", start(null, false).Properties["mainStatus"]);
    }

    [Fact]
    public void IsVisibleShowsTheTileOnTheHomePage()
    {
        Assert.Contains("showinhomepage=\"#false\"", start().Ui());
        var visible = start(new Dictionary<string, string> { { "isVisible", "true" } });
        Assert.Contains("showinhomepage=\"#true\"", visible.Ui());
    }

    [Fact]
    public void ExpiredLicenceShowsOnTheTile()
    {
        var host = start();
        // This console command forces the licence off for this tile type.
        CrestronConsole.RunCommand("SOLNOTEC uihvac force");
        Assert.Equal("icRemoteButtonRed", host.Properties["mainIcon"]);
        Assert.Equal("License Expired", host.Properties["mainStatus"]);
    }
}
