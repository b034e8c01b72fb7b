using System.Collections.Generic;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class GarageDoorTests
{
    /// <summary>
    /// The settings directory is static and shared, so passing the same dir lets a later host read
    /// what an earlier one saved.
    /// </summary>
    static DriverHost start(string movingTime = "0", string dir = null)
    {
        AExtensionDevice.SettingsDirectory = dir ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileGarageDoorExtension));
        host.Start(new Dictionary<string, string> { { "movingTime", movingTime } });
        return host;
    }

    [Fact]
    public void OpenMovesThenReportsOpened()
    {
        var host = start("1");
        host.Operation("Garage Door Open", "0");
        Assert.Equal("icSpinner", TestSupport.Prop(host, "mainIcon"));
        Assert.Equal("^Opening", TestSupport.Prop(host, "mainStatus"));
        // A request during the travel is ignored.
        host.Command("toggle");
        // With a travel time of 1 the door reaches Opened within 1.3 s.
        Thread.Sleep(1300);
        Assert.Equal("icGarageOpen", TestSupport.Prop(host, "mainIcon"));
        Assert.Equal("^Opened", TestSupport.Prop(host, "mainStatus"));
        // The toggle sent during travel raised no event of its own.
        Assert.Equal(new[] { "Garage Door Enabled", "Garage Door Opening", "Garage Door Opened" }, host.Events);
    }

    [Fact]
    public void ToggleClosesAnOpenDoorAndRestartKeepsThePosition()
    {
        var dir = TestSupport.NewSettingsDirectory();
        var host = start("0", dir);
        host.Command("toggle");
        // The wait lets the new position be saved before the host is disposed.
        Thread.Sleep(300);
        host.Dispose();

        var again = start("0", dir);
        Assert.Equal("icGarageOpen", TestSupport.Prop(again, "mainIcon"));
        again.Command("toggle");
        Assert.Equal("^Closing", TestSupport.Prop(again, "mainStatus"));
        Thread.Sleep(300);
        Assert.Equal("icGarageClosed", TestSupport.Prop(again, "mainIcon"));
        Assert.Equal(new[] { "Garage Door Enabled", "Garage Door Closing", "Garage Door Closed" }, again.Events);
    }

    [Fact]
    public void AutoCloseCountsDownEverySecondThenCloses()
    {
        var host = start();
        host.Operation("Garage Door Open w/Auto Close", "2");
        // With 2 given, after 1.5 s one second of the countdown remains.
        Thread.Sleep(1500);
        Assert.Equal("Closing in 00:00:01", TestSupport.Prop(host, "mainStatus"));
        Thread.Sleep(1000);
        Assert.Equal("^Closed", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal(new[] { "Garage Door Enabled", "Garage Door Opening", "Garage Door Opened", "Garage Door Closing", "Garage Door Closed" }, host.Events);
    }

    [Fact]
    public void ClosingByHandCancelsTheAutoClose()
    {
        var host = start();
        host.Operation("Garage Door Open w/Auto Close", "1");
        Thread.Sleep(300);
        host.Operation("Garage Door Close");
        Thread.Sleep(300);
        host.Operation("Garage Door Open", "0");
        Thread.Sleep(1200);
        Assert.Equal("^Opened", TestSupport.Prop(host, "mainStatus"));
        // 7 events are Enabled, then Opening, Opened, Closing, Closed, Opening, Opened. A second
        // close from the auto close after 1 s would make it 9.
        Assert.Equal(7, host.Events.Count);
    }

    [Fact]
    public void DisabledDoorIgnoresRequests()
    {
        var host = start();
        host.Operation("Garage Door Disable");
        host.Command("toggle");
        Thread.Sleep(300);
        Assert.Equal("^Disabled", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal("icRemoteButtonYellow", TestSupport.Prop(host, "secIcon"));
        Assert.Equal(new[] { "Garage Door Enabled", "Garage Door Disabled" }, host.Events);
        // A new host on the same directory still finds the door closed, so the ignored toggle
        // saved no move.
        Assert.Equal("icGarageClosed", start("0", AExtensionDevice.SettingsDirectory).Properties["mainIcon"]);
        host.Operation("Garage Door Enable");
        Assert.Equal("^Closed", TestSupport.Prop(host, "mainStatus"));
    }

    [Fact]
    public void ExpiredLicenceRefusesTheTile()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        var result = host.Command("toggle");
        // This tile answers OperationFailed, where the other tiles answer Error.
        Assert.Equal(OperationResultCode.OperationFailed, result.Result);
        Assert.Equal("License Expired", result.Message);
        host.Operation("Garage Door Open", "0");
        // Only the start event is raised, so the operation is ignored too.
        Assert.Equal(new[] { "Garage Door Enabled" }, host.Events);
    }
}
