using System.Collections.Generic;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class DoorLockTests
{
    static DriverHost start(Dictionary<string, string> settings = null, string dir = null)
    {
        AExtensionDevice.SettingsDirectory = dir ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(DoorLockUITileExtension));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void LockAndUnlockRaiseEventsAndShowState()
    {
        var host = start();
        host.Operation("Door Lock Lock");
        // While locked, the "open" control is shown and pinCode shows "^Locked".
        Assert.Equal("icLocksOn", TestSupport.Prop(host, "mainIcon"));
        Assert.Equal("^MLocked", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal("^Locked", TestSupport.Prop(host, "pinCode"));
        Assert.Equal("True", TestSupport.Prop(host, "open"));
        host.Command("open");
        Assert.Equal("^MUnlocked", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal("False", TestSupport.Prop(host, "open"));
        // The tile is unlocked here, so toggle locks.
        host.Command("toggle");
        // Connect replays the saved (unlocked) state first.
        Assert.Equal(new[] { "Door Lock Enabled", "Door Lock Unlocked", "Door Lock Locked", "Door Lock Unlocked", "Door Lock Locked" }, host.Events);
    }

    [Fact]
    public void AutoModeSwitchesToAutoEventsAndGreenBadge()
    {
        var host = start();
        // Auto on shows a green badge and the autooff control.
        host.Command("autoon");
        Assert.Equal("icRemoteButtonGreen", TestSupport.Prop(host, "secIcon"));
        Assert.Equal("icCheckboxOn", TestSupport.Prop(host, "autoIconOn"));
        Assert.Equal("True", TestSupport.Prop(host, "autooff"));
        // A lock while auto is on raises "Locked w/Auto". Auto off then clears the badge.
        host.Command("close");
        host.Command("autooff");
        host.Command("open");
        Assert.Equal(new[] { "Door Lock Enabled", "Door Lock Unlocked", "Door Lock Locked w/Auto", "Door Lock Unlocked" }, host.Events);
        Assert.Equal("", TestSupport.Prop(host, "secIcon"));
    }

    [Fact]
    public void SensorFeedbackChangesStateWithoutEvents()
    {
        var host = start();
        // A sensor operation updates the state without raising any event.
        host.Operation("Door Lock Sensor Locked");
        Assert.Equal("^MLocked", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal(new[] { "Door Lock Enabled", "Door Lock Unlocked" }, host.Events);
        // Toggle follows the state the sensor reported.
        host.Command("toggle");
        Assert.Equal("Door Lock Unlocked", host.Events[2]);
    }

    [Fact]
    public void DisabledTileIgnoresLockAndRestartKeepsState()
    {
        var dir = TestSupport.NewSettingsDirectory();
        var host = start(null, dir);
        host.Operation("Door Lock Disable");
        // The lock while disabled is dropped. The second Disable raises no duplicate event.
        host.Operation("Door Lock Lock");
        host.Operation("Door Lock Disable");
        Assert.Equal("^Disabled", TestSupport.Prop(host, "mainStatus"));
        Assert.Equal("icRemoteButtonYellow", TestSupport.Prop(host, "secIcon"));
        Assert.Equal(new[] { "Door Lock Enabled", "Door Lock Unlocked", "Door Lock Disabled" }, host.Events);
        host.Dispose();

        // Restarting while disabled replays only "Door Lock Disabled" and no lock state, and the
        // controls stay hidden.
        var again = start(null, dir);
        Assert.Equal("^Disabled", TestSupport.Prop(again, "mainStatus"));
        Assert.Equal(false, again.Properties["controls"]);
        again.Operation("Door Lock Enable");
        again.Operation("Door Lock Lock");
        Assert.Equal(new[] { "Door Lock Disabled", "Door Lock Enabled", "Door Lock Locked" }, again.Events);
    }

    [Fact]
    public void StartingPinGuardsTheControls()
    {
        var host = start(new Dictionary<string, string> { { "initialPin", "1234" } });
        Assert.Equal("True", TestSupport.Prop(host, "keypad"));
        Assert.Equal("False", TestSupport.Prop(host, "controls"));
        host.Command("keypress", "9");
        // Keypress "9" made the entry wrong. Keypress "10" below clears it before the right pin is
        // typed.
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "10");
        foreach (var d in new[] { "1", "2", "3", "4" }) host.Command("keypress", d);
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal("True", TestSupport.Prop(host, "controls"));
        Assert.Equal("False", TestSupport.Prop(host, "keypad"));

        // Enabling again puts the keypad back in front of the controls.
        host.Operation("Door Lock Disable");
        host.Operation("Door Lock Enable");
        Assert.Equal("True", TestSupport.Prop(host, "keypad"));
        Assert.Equal("False", TestSupport.Prop(host, "controls"));
    }

    [Fact]
    public void TileSettingsRewriteTheUiDefinition()
    {
        // onlyTile puts the tile on the room page without onRoom, removes navigation and makes a
        // click toggle.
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
        TestSupport.LicenseOff(host);
        var result = host.Command("close");
        Assert.Equal("License Expired", result.Message);
        // The lock is refused, so the events stay at the two raised on connect.
        host.Operation("Door Lock Lock");
        Assert.Equal(new[] { "Door Lock Enabled", "Door Lock Unlocked" }, host.Events);
    }
}
