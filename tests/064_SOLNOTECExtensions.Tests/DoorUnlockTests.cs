using System.Collections.Generic;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.Extensions;
using Xunit;

public class DoorUnlockTests
{
    // Connect replays the saved enabled state, then the saved lock state, each with its event.
    const string enabled = "Door Unlock Enabled", started = "Door Unlock Closed Latched";

    static DriverHost start(string pin = "", bool freshSettings = true, Dictionary<string, string> settings = null)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        settings = settings ?? new Dictionary<string, string>();
        settings["pinCode"] = pin;
        var host = new DriverHost(typeof(UITileDoorUnLock));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void UnlockRaisesTheMomentaryEventOnlyWhenAsked()
    {
        var host = start();
        Assert.Equal(new[] { enabled, started }, host.Events);
        // Only the "Door Unlock" operation raises the momentary event. Connect raised just the two
        // replay events.
        host.Operation("Door Unlock");
        Assert.Equal(new[] { enabled, started, "Door Unlock Opened Momentary" }, host.Events);
        Assert.Equal("^MUnlocked", host.Properties["mainStatus"]);
    }

    [Fact]
    public void LatchedOpenIsShownSavedAndRestored()
    {
        var host = start();
        host.Operation("Door Unlock Auto On");
        Assert.Equal(new[] { enabled, started, "Door Unlock Opened Latched" }, host.Events);
        Assert.Equal("icCheckboxOn", host.Properties["autoIconOn"]);

        var restarted = start(freshSettings: false);
        // On restart the saved latched state is replayed instead of "Closed Latched".
        Assert.Equal(new[] { enabled, "Door Unlock Opened Latched" }, restarted.Events);
        Assert.Equal(true, restarted.Properties["autooff"]);
        restarted.Operation("Door Unlock Auto Off");
        Assert.Equal("icCheckboxOff", restarted.Properties["autoIconOn"]);
    }

    [Fact]
    public void SensorFeedbackSetsTheStateShown()
    {
        var host = start();
        host.Operation("Door Unlock Sensor Locked");
        Assert.Equal("icLocksOn", host.Properties["mainIcon"]);
        // A restarted host shows the sensor state, so it is saved.
        Assert.Equal("^MLocked", start(freshSettings: false).Properties["mainStatus"]);
    }

    [Fact]
    public void TileCommandsNeedThePin()
    {
        var host = start("42");
        host.Operation("Door Unlock Sensor Locked");
        // Toggle, unlock and autoon are all refused until the pin is checked.
        Assert.Equal(OperationResultCode.Error, host.Command("toggle").Result);
        Assert.Equal(OperationResultCode.Error, host.Command("unlock").Result);
        Assert.Equal(OperationResultCode.Error, host.Command("autoon").Result);
        TestSupport.Keys(host, "41");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        // Keypress "11" deletes the "1" from "41", and "2" then makes "42".
        host.Command("keypress", "11");
        TestSupport.Keys(host, "2");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);

        host.Command("toggle");
        host.Command("autoon");
        // Toggle from locked raises "Opened Momentary".
        Assert.Equal(new[] { enabled, started, "Door Unlock Opened Momentary", "Door Unlock Opened Latched" }, host.Events);
    }

    [Fact]
    public void ChangedPinCountsAtOnce()
    {
        var host = start("42");
        // Save fails before "change" has been accepted.
        Assert.Equal(OperationResultCode.Error, host.Command("save").Result);
        TestSupport.Keys(host, "42");
        host.Command("change");
        TestSupport.Keys(host, "7");
        host.Command("save");
        TestSupport.Keys(host, "42");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        // Keypress "10" clears the rejected old pin before the new one is typed.
        host.Command("keypress", "10");
        TestSupport.Keys(host, "7");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
    }

    [Fact]
    public void DisabledTileIgnoresOperationsAndShowsControlsAgainWhenEnabledWithoutPin()
    {
        var host = start();
        host.Operation("Door Unlock Disable");
        host.Operation("Door Unlock");
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        // The disabled state is saved, so a restart keeps the controls hidden.
        Assert.Equal(false, start(freshSettings: false).Properties["controls"]);
        host.Operation("Door Unlock Enable");
        Assert.Equal(new[] { enabled, started, "Door Unlock Disabled", "Door Unlock Enabled" }, host.Events);
        Assert.Equal(true, host.Properties["controls"]);
    }

    [Fact]
    public void HomePageAndClickFollowTheAttributes()
    {
        // On this tile, isVisible is the attribute that places it on the home page.
        var ui = start(settings: new Dictionary<string, string> { { "isVisible", "true" }, { "isClickable", "false" } }).Ui();
        Assert.Contains("showinhomepage=\"#true\"", ui);
        Assert.DoesNotContain("command:toggle", ui);
    }

    [Fact]
    public void ExpiredLicenceShowsSoAndBlocksOperations()
    {
        var host = start();
        CrestronConsole.RunCommand("SOLNOTEC uidu force");
        host.Operation("Door Unlock");
        Assert.Equal(new[] { enabled, started }, host.Events);
        Assert.Equal("^LicenseExpired", host.Properties["mainStatus"]);
    }
}
