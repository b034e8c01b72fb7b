using System.Collections.Generic;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class FireplaceTests
{
    static DriverHost start(Dictionary<string, string> settings = null, string dir = null)
    {
        AExtensionDevice.SettingsDirectory = dir ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(LogicAndExtension));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void OnOffAndToggleRaiseEventsAndShowState()
    {
        var host = start();
        host.Command("on");
        Assert.Equal("icFireplaceOn", TestSupport.Prop(host, "mainIcon"));
        Assert.Equal("^Opened", TestSupport.Prop(host, "mainStatus"));
        // The "on" control hides while on and the "off" control shows.
        Assert.Equal("False", TestSupport.Prop(host, "on"));
        Assert.Equal("True", TestSupport.Prop(host, "off"));
        host.Command("toggle");
        Assert.Equal("icFireplaceOff", TestSupport.Prop(host, "mainIcon"));
        // Connect replays the saved (off) state first.
        Assert.Equal(new[] { "Fireplace Enabled", "Fireplace Turned Off", "Fireplace Turned On", "Fireplace Turned Off" }, host.Events);
    }

    [Fact]
    public void ToggleDoesNothingWhenTheTileIsNotClickable()
    {
        // With onClick false, toggle changes nothing and raises no event.
        var host = start(new Dictionary<string, string> { { "onClick", "false" } });
        host.Command("toggle");
        Assert.Equal(new[] { "Fireplace Enabled", "Fireplace Turned Off" }, host.Events);
        Assert.Equal("icFireplaceOff", TestSupport.Prop(host, "mainIcon"));
    }

    [Fact]
    public void AutoOffCountsDownUntilTurnedOff()
    {
        var host = start();
        // The argument is minutes. One minute is 60 s, so after about one second the countdown
        // reads 00:00:59, shown in both mainStatus and pinCode.
        host.Operation("Fireplace On w/Auto Off", "1");
        Thread.Sleep(1500);
        Assert.Equal("00:00:59", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal("00:00:59", TestSupport.Prop(host, "pinCode"));
        // Off stops the countdown and the status returns to "^Closed".
        host.Operation("Fireplace Off");
        Thread.Sleep(1200);
        Assert.Equal("^Closed", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal(new[] { "Fireplace Enabled", "Fireplace Turned Off", "Fireplace Turned On", "Fireplace Turned Off" }, host.Events);
    }

    [Fact]
    public void AutoOffMinutesComeFromTheAttributeThenThePanel()
    {
        var dir = TestSupport.NewSettingsDirectory();
        // defaultOff "0" gives autoOff "0" with onoff false. At 7 minutes onoff is true.
        var host = start(new Dictionary<string, string> { { "defaultOff", "0" } }, dir);
        Assert.Equal("0", TestSupport.Prop(host, "autoOff"));
        Assert.Equal("False", TestSupport.Prop(host, "onoff"));
        // With no minutes the auto command turns on without a countdown.
        host.Command("auto");
        Thread.Sleep(1200);
        Assert.Equal("^Opened", TestSupport.Prop(host, "mainStatus"));

        // A panel write to autoOff is saved. On restart it overrides the defaultOff attribute.
        Assert.Equal(OperationResultCode.Success, host.Property("autoOff", "7").Result);
        Assert.Equal("7", TestSupport.Prop(host, "autoOff"));
        host.Dispose();

        var again = start(new Dictionary<string, string> { { "defaultOff", "0" } }, dir);
        Assert.Equal("7", TestSupport.Prop(again, "autoOff"));
        Assert.Equal("True", TestSupport.Prop(again, "onoff"));
    }

    [Fact]
    public void DisabledTileIgnoresOnAndShowsDisabled()
    {
        var host = start();
        host.Operation("Fireplace Disable");
        host.Command("on");
        Assert.Equal("^Disabled", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal("icRemoteButtonYellow", TestSupport.Prop(host, "secIcon"));
        Assert.Equal(false, host.Properties["controls"]);
        var again = start(null, AExtensionDevice.SettingsDirectory);
        Assert.Equal(false, again.Properties["controls"]);
        // The restarted host keeps the off icon while disabled.
        Assert.Equal("icFireplaceOff", again.Properties["mainIcon"]);
        host.Operation("Fireplace Enable");
        Assert.Equal("^Closed", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal(new[] { "Fireplace Enabled", "Fireplace Turned Off", "Fireplace Disabled", "Fireplace Enabled" }, host.Events);
    }

    [Fact]
    public void StartingPinGuardsTheControls()
    {
        var host = start(new Dictionary<string, string> { { "initialPin", "42" } });
        Assert.Equal("True", TestSupport.Prop(host, "keypad"));
        Assert.Equal("False", TestSupport.Prop(host, "controls"));
        // A failed check keeps the entered digits, so pressing "2" after "4" makes "42".
        host.Command("keypress", "4");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "2");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal("True", TestSupport.Prop(host, "controls"));
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsAndPanelWrites()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        Assert.Equal("License Expired", host.Command("on").Message);
        Assert.Equal("License Expired", host.Property("autoOff", "9").Message);
        // The refused write leaves autoOff at its default of 5.
        Assert.Equal("5", TestSupport.Prop(host, "autoOff"));
        Assert.Equal(new[] { "Fireplace Enabled", "Fireplace Turned Off" }, host.Events);
    }
}
