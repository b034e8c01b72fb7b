using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CrestronHome;
using SOLNOTEC.Extensions;
using SOLNOTEC.License;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class DoorLockTests
{
    static DriverHost start(Dictionary<string, string> settings = null, string dir = null)
    {
        AExtensionDevice.SettingsDirectory = dir ?? Path.Combine(Path.GetTempPath(), "solnotec-tests", System.Guid.NewGuid().ToString());
        var host = new DriverHost(typeof(DoorLockUITileExtension));
        host.Start(settings);
        return host;
    }

    static string prop(DriverHost host, string key) => host.Properties[key]?.ToString();

    [Fact]
    public void LockAndUnlockRaiseEventsAndShowState()
    {
        var host = start();
        host.Operation("Door Lock Lock");
        Assert.Equal("icLocksOn", prop(host, "mainIcon"));
        Assert.Equal("^MLocked", prop(host, "mainStatus"));
        Assert.Equal("^Locked", prop(host, "pinCode"));
        Assert.Equal("True", prop(host, "open"));
        host.Command("open");
        Assert.Equal("^MUnlocked", prop(host, "mainStatus"));
        Assert.Equal("False", prop(host, "open"));
        host.Command("toggle");
        // Connect replays the saved (unlocked) state first.
        Assert.Equal(new[] { "Door Lock Unlocked", "Door Lock Locked", "Door Lock Unlocked", "Door Lock Locked" }, host.Events);
    }

    [Fact]
    public void AutoModeSwitchesToAutoEventsAndGreenBadge()
    {
        var host = start();
        host.Command("autoon");
        Assert.Equal("icRemoteButtonGreen", prop(host, "secIcon"));
        Assert.Equal("icCheckboxOn", prop(host, "autoIconOn"));
        Assert.Equal("True", prop(host, "autooff"));
        host.Command("close");
        host.Command("autooff");
        host.Command("open");
        Assert.Equal(new[] { "Door Lock Unlocked", "Door Lock Locked w/Auto", "Door Lock Unlocked" }, host.Events);
        Assert.Equal("", prop(host, "secIcon"));
    }

    [Fact]
    public void SensorFeedbackChangesStateWithoutEvents()
    {
        var host = start();
        host.Operation("Door Lock Sensor Locked");
        Assert.Equal("^MLocked", prop(host, "mainStatus"));
        Assert.Single(host.Events);
        // Toggle follows the state the sensor reported.
        host.Command("toggle");
        Assert.Equal("Door Lock Unlocked", host.Events[1]);
    }

    [Fact]
    public void DisabledTileIgnoresLockAndRestartKeepsState()
    {
        var dir = Path.Combine(Path.GetTempPath(), "solnotec-tests", System.Guid.NewGuid().ToString());
        var host = start(null, dir);
        host.Operation("Door Lock Disable");
        host.Operation("Door Lock Lock");
        host.Operation("Door Lock Disable");
        Assert.Equal("^Disabled", prop(host, "mainStatus"));
        Assert.Equal("icRemoteButtonYellow", prop(host, "secIcon"));
        Assert.Equal(new[] { "Door Lock Unlocked", "Door Lock Disabled" }, host.Events);
        host.Dispose();

        var again = start(null, dir);
        Assert.Equal("^Disabled", prop(again, "mainStatus"));
        again.Operation("Door Lock Enable");
        again.Operation("Door Lock Lock");
        Assert.Equal(new[] { "Door Lock Enabled", "Door Lock Locked" }, again.Events);
    }

    [Fact]
    public void StartingPinGuardsTheControls()
    {
        var host = start(new Dictionary<string, string> { { "initialPin", "1234" } });
        Assert.Equal("True", prop(host, "keypad"));
        Assert.Equal("False", prop(host, "controls"));
        host.Command("keypress", "9");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "10");
        foreach (var d in new[] { "1", "2", "3", "4" }) host.Command("keypress", d);
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal("True", prop(host, "controls"));
        Assert.Equal("False", prop(host, "keypad"));

        // Enabling again puts the keypad back in front of the controls.
        host.Operation("Door Lock Disable");
        host.Operation("Door Lock Enable");
        Assert.Equal("True", prop(host, "keypad"));
        Assert.Equal("False", prop(host, "controls"));
    }

    [Fact]
    public void TileSettingsRewriteTheUiDefinition()
    {
        var host = start(new Dictionary<string, string> { { "onHome", "true" }, { "onlyTile", "true" } });
        var ui = host.Ui();
        Assert.Contains("showinhomepage=\"#true\"", ui);
        Assert.Contains("showinroompage=\"#true\"", ui);
        Assert.DoesNotContain("navigation=", ui);
        Assert.Contains("action=\"command:toggle\"", ui);
    }

    [Fact]
    public void ExpiredLicenceRefusesCommands()
    {
        var host = start();
        var license = (LicenseKey)typeof(SOLNOTECExtensionCloud).GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Driver);
        license.isLicensed = false;
        var result = host.Command("close");
        Assert.Equal("License Expired", result.Message);
        host.Operation("Door Lock Lock");
        Assert.Single(host.Events);
    }
}
