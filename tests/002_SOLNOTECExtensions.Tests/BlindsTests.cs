using System.Collections.Generic;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class BlindsTests
{
    /// <summary>
    /// With movingTime "0" travel ends at once, but still off the calling thread, so tests wait for
    /// the second event. Passing `settings` reconnects to an earlier host's saved state.
    /// </summary>
    static DriverHost start(string movingTime = "0", string settings = null, bool onHome = false)
    {
        AExtensionDevice.SettingsDirectory = settings ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileBlindsExtension));
        host.Start(new Dictionary<string, string> { { "movingTime", movingTime }, { "onHome", onHome ? "true" : "false" } });
        return host;
    }

    [Fact]
    public void CloseTravelsThenReportsClosedAndIsRestoredOnConnect()
    {
        using (var host = start())
        {
            host.Operation("Blinds Close");
            // "Closing" is raised before Operation returns; "Closed" arrives only when travel
            // ends.
            Assert.Equal("Blinds Closing", host.Events[0]);
            Assert.True(TestSupport.WaitFor(() => host.Events.Count == 2));
            Assert.Equal(new[] { "Blinds Closing", "Blinds Closed" }, host.Events);
            Assert.Equal("icSheersTiltClose", host.Properties["mainIcon"]);
        }
        // The static SettingsDirectory still holds the first host's directory, so this host reads
        // the saved Closed state.
        using (var again = start(settings: AExtensionDevice.SettingsDirectory))
            Assert.Equal("^Closed", TestSupport.Prop(again, "mainStatus"));
    }

    [Fact]
    public void ToggleOpensClosedBlinds()
    {
        using (var host = start())
        {
            host.Operation("Blinds Close");
            Assert.True(TestSupport.WaitFor(() => host.Events.Count == 2));
            Assert.Equal(OperationResultCode.Success, host.Command("toggle").Result);
            Assert.True(TestSupport.WaitFor(() => host.Events.Count == 4));
            Assert.Equal(new[] { "Blinds Opening", "Blinds Opened" }, new[] { host.Events[2], host.Events[3] });
            Assert.Equal("^Opened", TestSupport.Prop(host, "mainStatus"));
        }
    }

    [Fact]
    public void TravelTakesMovingTimeAndToggleIsIgnoredMeanwhile()
    {
        // Travel takes one second. The toggle at 0.5 s lands mid-travel and must leave only one
        // close behind.
        using (var host = start("1"))
        {
            host.Command("toggle");
            Thread.Sleep(500);
            host.Command("toggle");
            Assert.Equal("icSpinner", host.Properties["mainIcon"]);
            Assert.Equal("^Closing", TestSupport.Prop(host, "mainStatus"));
            Assert.True(TestSupport.WaitFor(() => host.Events.Count == 2, 2));
            // This gives an ignored toggle time to raise a late event before the full list is
            // compared.
            Thread.Sleep(200);
            Assert.Equal(new[] { "Blinds Closing", "Blinds Closed" }, host.Events);
        }
    }

    [Fact]
    public void AutoCloseCountsDownEverySecondThenCloses()
    {
        using (var host = start())
        {
            // With a 2-second countdown, the status must read one second left (hh:mm:ss) within
            // 1.5 s, and the blinds then open and close in turn.
            host.Operation("Blinds Open w/Auto Close", "2");
            Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "Closing in 00:00:01", 1.5));
            Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Blinds Closed"), 2));
            Assert.Equal(new[] { "Blinds Opening", "Blinds Opened", "Blinds Closing", "Blinds Closed" }, host.Events);
        }
    }

    [Fact]
    public void DisabledBlindsIgnoreOpenAndCloseUntilEnabled()
    {
        using (var host = start())
        {
            host.Operation("Blinds Disable");
            Assert.Equal("^Disabled", TestSupport.Prop(host, "mainStatus"));
            Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
            host.Operation("Blinds Close");
            host.Command("toggle");
            // While disabled, Close and toggle raise no event at all.
            Assert.Equal(new[] { "Blinds Disabled" }, host.Events);
            // The first host is still open. The saved state is Disabled, and the blinds never
            // moved, so the icon stays open.
            using (var again = start(settings: AExtensionDevice.SettingsDirectory))
            {
                Assert.Equal("^Disabled", TestSupport.Prop(again, "mainStatus"));
                Assert.Equal("icSheersTiltOpen", again.Properties["mainIcon"]);
            }
            host.Operation("Blinds Enable");
            // The second Enable changes nothing and must raise no second event.
            host.Operation("Blinds Enable");
            Assert.Equal(new[] { "Blinds Disabled", "Blinds Enabled" }, host.Events);
            Assert.Equal("^Opened", TestSupport.Prop(host, "mainStatus"));
        }
    }

    [Fact]
    public void LapsedLicenceRefusesCommandsAndOperations()
    {
        using (var host = start())
        {
            // Commands return an error with a message, while operations are dropped silently with
            // no event.
            TestSupport.LicenseOff(host);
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
