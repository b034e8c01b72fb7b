using System.Collections.Generic;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class PoolCoverTests
{
    static DriverHost start(string movingOpen = "1", string movingClose = "1", string initialPin = "", string folder = null)
    {
        AExtensionDevice.SettingsDirectory = folder ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(LogicAndExtension));
        host.Start(new Dictionary<string, string> { { "movingOpen", movingOpen }, { "movingClose", movingClose }, { "initialPin", initialPin } });
        return host;
    }

    static void waitFor(DriverHost host, string evt)
    {
        TestSupport.WaitFor(() => host.Events.Contains(evt));
        Assert.Contains(evt, host.Events);
    }

    [Fact]
    public void OpenShowsSpinnerThenOpenedAfterTravelTimeAndIsRemembered()
    {
        var host = start();
        Assert.Equal("^Closed", host.Properties["mainStatus"]);
        host.Command("open");
        Assert.Equal("icSpinner", host.Properties["mainIcon"]);
        Assert.Equal("^Opening", host.Properties["mainStatus"]);
        Assert.Equal(false, host.Properties["eopen"]);
        Thread.Sleep(500);
        Assert.DoesNotContain("Pool Cover Opened", host.Events);
        waitFor(host, "Pool Cover Opened");
        Assert.Equal("icShadesOpen", host.Properties["mainIcon"]);
        Assert.Equal(true, host.Properties["eclose"]);
        host.Dispose();

        var again = start(folder: AExtensionDevice.SettingsDirectory);
        Assert.Equal("^Opened", again.Properties["mainStatus"]);
    }

    [Fact]
    public void CloseAfterOpenReportsClosedAndZeroTravelTimeTakesATenth()
    {
        var host = start(movingOpen: "0");
        host.Operation("Pool Cover Open");
        waitFor(host, "Pool Cover Opened");
        host.Operation("Pool Cover Close");
        Assert.Equal("^Closing", host.Properties["mainStatus"]);
        waitFor(host, "Pool Cover Closed");
        Assert.Equal(new[] { "Pool Cover Enabled", "Pool Cover Opening", "Pool Cover Opened", "Pool Cover Closing", "Pool Cover Closed" }, host.Events);
        Assert.Equal("icShadesClosed", host.Properties["mainIcon"]);
    }

    [Fact]
    public void StopDuringTravelCancelsTimerAndLeavesCoverOpened()
    {
        var host = start();
        host.Command("stop");
        Assert.Equal(new[] { "Pool Cover Enabled" }, host.Events);
        host.Command("open");
        host.Command("stop");
        Assert.Equal("^Opened", host.Properties["mainStatus"]);
        Thread.Sleep(1300);
        Assert.Equal(new[] { "Pool Cover Enabled", "Pool Cover Opening", "Pool Cover Stopped" }, host.Events);
    }

    [Fact]
    public void CloseDuringOpeningIsIgnored()
    {
        var host = start();
        host.Command("open");
        host.Command("close");
        waitFor(host, "Pool Cover Opened");
        Thread.Sleep(200);
        Assert.Equal(new[] { "Pool Cover Enabled", "Pool Cover Opening", "Pool Cover Opened" }, host.Events);
        Assert.Equal("^Opened", host.Properties["mainStatus"]);
    }

    [Fact]
    public void DisableHidesTileAndBlocksMovesUntilEnabled()
    {
        var host = start();
        host.Operation("Pool Cover Disable");
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
        Assert.Equal(false, host.Properties["controls"]);
        Assert.Equal("icShadesClosed", start(folder: AExtensionDevice.SettingsDirectory).Properties["mainIcon"]);
        host.Operation("Pool Cover Open");
        host.Operation("Pool Cover Enable");
        Assert.Equal(true, host.Properties["controls"]);
        Assert.Equal(new[] { "Pool Cover Enabled", "Pool Cover Disabled", "Pool Cover Enabled" }, host.Events);
    }

    [Fact]
    public void PinCodeUnlocksControls()
    {
        var host = start(initialPin: "1234");
        Assert.Equal(true, host.Properties["keypad"]);
        Assert.Equal(false, host.Properties["controls"]);
        foreach (var key in new[] { "1", "2", "3" }) host.Command("keypress", key);
        var wrong = host.Command("check");
        Assert.Equal(OperationResultCode.AccessDenied, wrong.Result);
        host.Command("keypress", "4");
        host.Command("check");
        Assert.Equal(false, host.Properties["keypad"]);
        Assert.Equal(true, host.Properties["controls"]);
    }

    [Fact]
    public void TileShowsInRoomWithoutToggleAction()
    {
        var ui = start().Ui();
        Assert.Contains("showinroompage=\"#true\"", ui);
        Assert.Contains("showinhomepage=\"#false\"", ui);
        Assert.DoesNotContain("command:toggle", ui);
    }

    [Fact]
    public void CommandsRefusedWhenLicenceExpired()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        var result = host.Command("open");
        Assert.Equal(OperationResultCode.AccessDenied, result.Result);
        Assert.Equal("License Expired", result.Message);
        Assert.Equal(new[] { "Pool Cover Enabled" }, host.Events);
    }
}
