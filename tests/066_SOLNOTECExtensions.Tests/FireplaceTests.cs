using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using CrestronHome;
using SOLNOTEC.Extensions;
using SOLNOTEC.License;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class FireplaceTests
{
    static DriverHost start(Dictionary<string, string> settings = null, string dir = null)
    {
        AExtensionDevice.SettingsDirectory = dir ?? Path.Combine(Path.GetTempPath(), "solnotec-tests", System.Guid.NewGuid().ToString());
        var host = new DriverHost(typeof(LogicAndExtension));
        host.Start(settings);
        return host;
    }

    static string prop(DriverHost host, string key) => host.Properties[key]?.ToString();

    [Fact]
    public void OnOffAndToggleRaiseEventsAndShowState()
    {
        var host = start();
        host.Command("on");
        Assert.Equal("icFireplaceOn", prop(host, "mainIcon"));
        Assert.Equal("^Opened", prop(host, "mainStatus"));
        Assert.Equal("False", prop(host, "on"));
        Assert.Equal("True", prop(host, "off"));
        host.Command("toggle");
        Assert.Equal("icFireplaceOff", prop(host, "mainIcon"));
        // Connect replays the saved (off) state first.
        Assert.Equal(new[] { "Fireplace Turned Off", "Fireplace Turned On", "Fireplace Turned Off" }, host.Events);
    }

    [Fact]
    public void ToggleDoesNothingWhenTheTileIsNotClickable()
    {
        var host = start(new Dictionary<string, string> { { "onClick", "false" } });
        host.Command("toggle");
        Assert.Single(host.Events);
        Assert.Equal("icFireplaceOff", prop(host, "mainIcon"));
    }

    [Fact]
    public void AutoOffCountsDownUntilTurnedOff()
    {
        var host = start();
        host.Operation("Fireplace On w/Auto Off", "1");
        Thread.Sleep(1500);
        Assert.Equal("00:00:59", prop(host, "mainStatus"));
        Assert.Equal("00:00:59", prop(host, "pinCode"));
        host.Operation("Fireplace Off");
        Thread.Sleep(1200);
        Assert.Equal("^Closed", prop(host, "mainStatus"));
        Assert.Equal(new[] { "Fireplace Turned Off", "Fireplace Turned On", "Fireplace Turned Off" }, host.Events);
    }

    [Fact]
    public void AutoOffMinutesComeFromTheAttributeThenThePanel()
    {
        var dir = Path.Combine(Path.GetTempPath(), "solnotec-tests", System.Guid.NewGuid().ToString());
        var host = start(new Dictionary<string, string> { { "defaultOff", "0" } }, dir);
        Assert.Equal("0", prop(host, "autoOff"));
        Assert.Equal("False", prop(host, "onoff"));
        // With no minutes the auto command turns on without a countdown.
        host.Command("auto");
        Thread.Sleep(1200);
        Assert.Equal("^Opened", prop(host, "mainStatus"));

        Assert.Equal(OperationResultCode.Success, host.Property("autoOff", "7").Result);
        Assert.Equal("7", prop(host, "autoOff"));
        host.Dispose();

        var again = start(new Dictionary<string, string> { { "defaultOff", "0" } }, dir);
        Assert.Equal("7", prop(again, "autoOff"));
        Assert.Equal("True", prop(again, "onoff"));
    }

    [Fact]
    public void DisabledTileIgnoresOnAndShowsDisabled()
    {
        var host = start();
        host.Operation("Fireplace Disable");
        host.Command("on");
        Assert.Equal("^Disabled", prop(host, "mainStatus"));
        Assert.Equal("icRemoteButtonYellow", prop(host, "secIcon"));
        host.Operation("Fireplace Enable");
        Assert.Equal("^Closed", prop(host, "mainStatus"));
        Assert.Equal(new[] { "Fireplace Turned Off", "Fireplace Disabled", "Fireplace Enabled" }, host.Events);
    }

    [Fact]
    public void StartingPinGuardsTheControls()
    {
        var host = start(new Dictionary<string, string> { { "initialPin", "42" } });
        Assert.Equal("True", prop(host, "keypad"));
        Assert.Equal("False", prop(host, "controls"));
        host.Command("keypress", "4");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "2");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal("True", prop(host, "controls"));
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsAndPanelWrites()
    {
        var host = start();
        var license = (LicenseKey)typeof(SOLNOTECExtensionCloud).GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Driver);
        license.isLicensed = false;
        Assert.Equal("License Expired", host.Command("on").Message);
        Assert.Equal("License Expired", host.Property("autoOff", "9").Message);
        Assert.Equal("5", prop(host, "autoOff"));
        Assert.Single(host.Events);
    }
}
