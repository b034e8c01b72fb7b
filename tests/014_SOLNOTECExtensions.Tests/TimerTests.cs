using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class TimerTests
{
    /// <summary>
    /// Each call builds a separate host. Passing `settings` lets a second host read the state the
    /// first one saved in that directory.
    /// </summary>
    static DriverHost start(string defaultSeconds = "2", string autoReset = "false", string settings = null)
    {
        // `SettingsDirectory` is static, so it must be set before the host is built and applies to
        // every host created afterwards.
        AExtensionDevice.SettingsDirectory = settings ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(TimerExtension));
        host.Start(new Dictionary<string, string> { { "defaultSeconds", defaultSeconds }, { "autoReset", autoReset } });
        return host;
    }

    [Fact]
    public void StartCountsDownFromDefaultSeconds()
    {
        using (var host = start("2"))
        {
            host.Command("start");
            // The host raises "Enabled" when it starts, so "(Re)Started" is always the second
            // event.
            Assert.Equal(new[] { "Enabled", "(Re)Started" }, host.Events);
            Assert.Equal("icSpinner", host.Properties["mainIcon"]);
            Assert.Equal("00:00:02", TestSupport.Prop(host, "mainStatus"));
            // With a 2 second length, the status should reach one second left within 1.5 seconds.
            Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "00:00:01", 1.5));
        }
    }

    [Fact]
    public void RestartWithoutSecondsRunsTheDeclaredDefault()
    {
        using (var host = start())
        {
            // The host was started with defaultSeconds "2", yet the operation without seconds runs
            // ten minutes. The operation's own default wins over the setting.
            host.Operation("(Re)Start");
            Assert.Equal("00:10:00", TestSupport.Prop(host, "mainStatus"));
        }
    }

    [Fact]
    public void RestartReplacesTheRunningCountdown()
    {
        using (var host = start())
        {
            host.Operation("(Re)Start", "3");
            Thread.Sleep(500);
            // Restarting at 0.5 s resets the count to 3. About 1.7 s in, the old countdown would
            // show one second left; the new one shows two.
            host.Operation("(Re)Start", "3");
            Thread.Sleep(1200);
            Assert.Equal("00:00:02", TestSupport.Prop(host, "mainStatus"));
            Assert.DoesNotContain("Expired", host.Events);
        }
    }

    [Fact]
    public void ToggleStopsAndCancelCancelsARunningTimer()
    {
        using (var host = start("5"))
        {
            // The first toggle starts the timer and the second stops it.
            host.Command("toggle");
            host.Command("toggle");
            host.Operation("(Re)Start", "5");
            host.Operation("Cancel");
            // Skipping one event drops the "Enabled" raised at start.
            Assert.Equal(new[] { "(Re)Started", "Stopped", "(Re)Started", "Cancelled" }, TestSupport.EventsAfter(host, 1));
            Assert.Equal("icTimer", host.Properties["mainIcon"]);
            Assert.Equal("^CurrentState", TestSupport.Prop(host, "mainStatus"));
        }
    }

    [Fact]
    public void ExpiryRaisesExpiredAndIdles()
    {
        using (var host = start())
        {
            host.Operation("(Re)Start", "1");
            Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Expired"), 2));
            Assert.Equal(new[] { "(Re)Started", "Expired" }, TestSupport.EventsAfter(host, 1));
            Assert.Equal("icTimer", host.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void AutoResetRestartsWithTheOriginalLength()
    {
        using (var host = start(autoReset: "true"))
        {
            host.Operation("(Re)Start", "1");
            Assert.True(TestSupport.WaitFor(() => host.Events.Count(e => e == "Expired") == 2, 4));
            // Each 1 second run is followed by another without a new operation. Two expiries
            // should arrive within 4 seconds, and the icon stays the spinner.
            Assert.Equal(new[] { "(Re)Started", "(Re)Started", "Expired", "(Re)Started", "Expired" }, TestSupport.EventsAfter(host, 1).Take(5));
            Assert.Equal("icSpinner", host.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void DisablingARunningTimerStopsItAndIsRestoredOnConnect()
    {
        using (var host = start("5"))
        {
            host.Command("start");
            host.Operation("Disable");
            Assert.Equal("icTimeDisabled", host.Properties["mainIcon"]);
            // A toggle while disabled neither starts the timer nor raises an event.
            host.Command("toggle");
            Assert.Equal(new[] { "(Re)Started", "Disabled" }, TestSupport.EventsAfter(host, 1));
            // The second host reads the same settings directory and comes up disabled, raising
            // only "Disabled".
            using (var again = start(settings: AExtensionDevice.SettingsDirectory))
            {
                Assert.Equal(new[] { "Disabled" }, again.Events);
                Assert.Equal("^DisabledState", TestSupport.Prop(again, "mainStatus"));
            }
            // The first host still answers after the second is disposed.
            host.Command("enable");
            Assert.Equal("Enabled", host.Events.Last());
            Assert.Equal("icTimer", host.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void LapsedLicenceRefusesCommandsAndOperations()
    {
        using (var host = start())
        {
            TestSupport.LicenseOff(host);
            var result = host.Command("start");
            Assert.Equal(OperationResultCode.ERROR, result.Result);
            Assert.Equal("License Expired", result.Message);
            // Once the licence is off, neither operation raises an event, so only the start-up
            // "Enabled" remains.
            host.Operation("(Re)Start", "1");
            host.Operation("Disable");
            Assert.Equal(new[] { "Enabled" }, host.Events);
        }
    }
}
