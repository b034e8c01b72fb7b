using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class ShadesTests
{
    static DriverHost start(string movingTime, string folder = null)
    {
        AExtensionDevice.SettingsDirectory = folder ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileShadesExtension));
        host.Start(new Dictionary<string, string> { { "movingTime", movingTime } });
        return host;
    }

    static void waitFor(DriverHost host, string evt, int count = 1)
    {
        TestSupport.WaitFor(() => host.Events.Count(e => e == evt) >= count, 4);
        Assert.Equal(count, host.Events.Count(e => e == evt));
    }

    [Fact]
    public void ToggleClosesThenOpensAfterTravelTimeAndIsRemembered()
    {
        var host = start("1");
        Assert.Equal("^Opened", host.Properties["mainStatus"]);
        host.Command("toggle");
        Assert.Equal("icSpinner", host.Properties["mainIcon"]);
        Assert.Equal("^Closing", host.Properties["mainStatus"]);
        host.Command("toggle");
        Thread.Sleep(500);
        Assert.Equal(new[] { "Shades Closing" }, host.Events);
        waitFor(host, "Shades Closed");
        Assert.Equal("icShadesClosed", host.Properties["mainIcon"]);
        host.Command("toggle");
        waitFor(host, "Shades Opened");
        Assert.Equal(new[] { "Shades Closing", "Shades Closed", "Shades Opening", "Shades Opened" }, host.Events);
        host.Operation("Shades Close");
        waitFor(host, "Shades Closed", 2);
        host.Dispose();

        var again = start("1", AExtensionDevice.SettingsDirectory);
        Assert.Equal("^Closed", again.Properties["mainStatus"]);
    }

    [Fact]
    public void AutoCloseCountsDownEachSecondThenCloses()
    {
        var host = start("0");
        host.Operation("Shades Close");
        waitFor(host, "Shades Closed");
        host.Operation("Shades Open w/Auto Close", "2");
        waitFor(host, "Shades Opened");
        Thread.Sleep(1250);
        Assert.Equal("Closing in 00:00:01", host.Properties["mainStatus"]);
        waitFor(host, "Shades Closed", 2);
        Assert.Equal(new[] { "Shades Closing", "Shades Closed", "Shades Opening", "Shades Opened", "Shades Closing", "Shades Closed" }, host.Events);
    }

    [Fact]
    public void CloseCancelsPendingAutoClose()
    {
        var host = start("0");
        host.Operation("Shades Open w/Auto Close", "1");
        waitFor(host, "Shades Opened");
        host.Operation("Shades Close");
        waitFor(host, "Shades Closed");
        Thread.Sleep(1200);
        Assert.Equal(new[] { "Shades Opening", "Shades Opened", "Shades Closing", "Shades Closed" }, host.Events);
    }

    [Fact]
    public void DisableShowsDisabledAndIgnoresToggleUntilEnabled()
    {
        var host = start("0");
        host.Operation("Shades Disable");
        host.Operation("Shades Disable");
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
        Assert.Equal("icShadesOpen", start("0", AExtensionDevice.SettingsDirectory).Properties["mainIcon"]);
        host.Command("toggle");
        host.Operation("Shades Enable");
        Assert.Equal("^Opened", host.Properties["mainStatus"]);
        Assert.Equal(new[] { "Shades Disabled", "Shades Enabled" }, host.Events);
    }

    [Fact]
    public void TileShowsInRoomAndToggles()
    {
        var ui = start("0").Ui();
        Assert.Contains("showinroompage=\"#true\"", ui);
        Assert.Contains("action=\"command:toggle\"", ui);
    }

    [Fact]
    public void ToggleRefusedWhenLicenceExpired()
    {
        var host = start("0");
        TestSupport.LicenseOff(host);
        var result = host.Command("toggle");
        Assert.Equal(OperationResultCode.Fail, result.Result);
        Assert.Equal("License Expired", result.Message);
        Assert.Empty(host.Events);
    }
}
