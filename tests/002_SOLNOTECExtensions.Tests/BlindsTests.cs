using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using SOLNOTEC.License;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class BlindsTests
{
    static DriverHost start(string movingTime = "0", string settings = null, bool onHome = false)
    {
        AExtensionDevice.SettingsDirectory = settings ?? Path.Combine(Path.GetTempPath(), "solnotec-tests", Guid.NewGuid().ToString());
        var host = new DriverHost(typeof(UITileBlindsExtension));
        host.Start(new Dictionary<string, string> { { "movingTime", movingTime }, { "onHome", onHome ? "true" : "false" } });
        return host;
    }

    static void waitFor(Func<bool> done, double seconds = 3)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < until) Thread.Sleep(20);
        Assert.True(done());
    }

    static string status(DriverHost host) => (string)host.Properties["mainStatus"];

    [Fact]
    public void CloseTravelsThenReportsClosedAndIsRestoredOnConnect()
    {
        using (var host = start())
        {
            host.Operation("Blinds Close");
            Assert.Equal("Blinds Closing", host.Events[0]);
            waitFor(() => host.Events.Count == 2);
            Assert.Equal(new[] { "Blinds Closing", "Blinds Closed" }, host.Events);
            Assert.Equal("icSheersTiltClose", host.Properties["mainIcon"]);
        }
        using (var again = start(settings: AExtensionDevice.SettingsDirectory))
            Assert.Equal("^Closed", status(again));
    }

    [Fact]
    public void ToggleOpensClosedBlinds()
    {
        using (var host = start())
        {
            host.Operation("Blinds Close");
            waitFor(() => host.Events.Count == 2);
            Assert.Equal(OperationResultCode.Success, host.Command("toggle").Result);
            waitFor(() => host.Events.Count == 4);
            Assert.Equal(new[] { "Blinds Opening", "Blinds Opened" }, new[] { host.Events[2], host.Events[3] });
            Assert.Equal("^Opened", status(host));
        }
    }

    [Fact]
    public void TravelTakesMovingTimeAndToggleIsIgnoredMeanwhile()
    {
        using (var host = start("1"))
        {
            host.Command("toggle");
            Thread.Sleep(500);
            host.Command("toggle");
            Assert.Equal("icSpinner", host.Properties["mainIcon"]);
            Assert.Equal("^Closing", status(host));
            waitFor(() => host.Events.Count == 2, 2);
            Thread.Sleep(200);
            Assert.Equal(new[] { "Blinds Closing", "Blinds Closed" }, host.Events);
        }
    }

    [Fact]
    public void AutoCloseCountsDownEverySecondThenCloses()
    {
        using (var host = start())
        {
            host.Operation("Blinds Open w/Auto Close", "2");
            waitFor(() => status(host) == "Closing in 00:00:01", 1.5);
            waitFor(() => host.Events.Contains("Blinds Closed"), 2);
            Assert.Equal(new[] { "Blinds Opening", "Blinds Opened", "Blinds Closing", "Blinds Closed" }, host.Events);
        }
    }

    [Fact]
    public void DisabledBlindsIgnoreOpenAndCloseUntilEnabled()
    {
        using (var host = start())
        {
            host.Operation("Blinds Disable");
            Assert.Equal("^Disabled", status(host));
            Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
            host.Operation("Blinds Close");
            host.Command("toggle");
            Assert.Equal(new[] { "Blinds Disabled" }, host.Events);
            using (var again = start(settings: AExtensionDevice.SettingsDirectory))
                Assert.Equal("^Disabled", status(again));
            host.Operation("Blinds Enable");
            host.Operation("Blinds Enable");
            Assert.Equal(new[] { "Blinds Disabled", "Blinds Enabled" }, host.Events);
            Assert.Equal("^Opened", status(host));
        }
    }

    [Fact]
    public void LapsedLicenceRefusesCommandsAndOperations()
    {
        using (var host = start())
        {
            var license = (LicenseKey)typeof(SOLNOTECExtensionCloud).GetProperty("_license", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(host.Driver);
            license.isLicensed = false;
            var result = host.Command("toggle");
            Assert.Equal(OperationResultCode.Error, result.Result);
            Assert.Equal("License Expired", result.Message);
            host.Operation("Blinds Close");
            host.Operation("Blinds Disable");
            Assert.Empty(host.Events);
        }
    }

    [Fact]
    public void TilePlacementFollowsAttributes()
    {
        using (var host = start(onHome: true))
        {
            var ui = host.Ui();
            Assert.Contains("showinhomepage=\"#true\"", ui);
            Assert.Contains("showinroompage=\"#true\"", ui);
            Assert.Contains("navigation=\"show:MainPage\"", ui);
        }
    }
}
