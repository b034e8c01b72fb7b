using System.Collections.Generic;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.Extensions;
using Xunit;

public class DoorLockTests
{
    /// <summary>
    /// pinCode is always written, and an empty pin means no keypad. freshSettings false reuses the
    /// previous host's directory.
    /// </summary>
    static DriverHost start(string pin = "", bool freshSettings = true, Dictionary<string, string> settings = null)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        settings = settings ?? new Dictionary<string, string>();
        settings["pinCode"] = pin;
        var host = new DriverHost(typeof(UITileDoorLock));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void LockRequestRaisesTheEventButOnlyFeedbackChangesTheState()
    {
        var host = start();
        host.Command("toggle");
        host.Operation("Door Lock Lock");
        // Toggle and Lock both only ask for a lock. The status stays unlocked until feedback
        // arrives.
        Assert.Equal(new[] { "Door Lock Locked", "Door Lock Locked" }, host.Events);
        Assert.Equal("^MUnlocked", host.Properties["mainStatus"]);

        host.Operation("Door Lock Feedback Locked");
        Assert.Equal("icLocksOn", host.Properties["mainIcon"]);
        Assert.Equal("^MLocked", host.Properties["mainStatus"]);
        // A second host on the same directory shows the feedback state, so it is saved.
        Assert.Equal("icLocksOn", start(freshSettings: false).Properties["mainIcon"]);
    }

    [Fact]
    public void UnlockFromTheTileNeedsThePin()
    {
        var host = start("1234");
        host.Operation("Door Lock Feedback Locked");
        // With a pin set, toggle and unlockL fail until the pin is checked.
        Assert.Equal(OperationResultCode.Error, host.Command("toggle").Result);
        Assert.Equal(OperationResultCode.Error, host.Command("unlockL").Result);

        TestSupport.Keys(host, "129");
        // Keypress "11" deletes the last digit, so "129" becomes "12".
        host.Command("keypress", "11");
        Assert.Equal("12", host.Properties["pinCode"]);
        TestSupport.Keys(host, "5");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        // Keypress "10" clears the wrong entry "125".
        host.Command("keypress", "10");
        TestSupport.Keys(host, "1234");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal(true, host.Properties["controls"]);

        host.Command("toggle");
        host.Command("unlockL");
        // Toggle from locked raises "Momentary", and unlockL raises "Latched".
        Assert.Equal(new[] { "Door Lock Momentary", "Door Lock Latched" }, host.Events);
    }

    [Fact]
    public void OperationsUnlockWithoutThePin()
    {
        var host = start("1234");
        // Operations bypass the pin that the tile commands require.
        host.Operation("Door Lock UnLock Momentary");
        host.Operation("Door Lock UnLock Latched");
        Assert.Equal(new[] { "Door Lock Momentary", "Door Lock Latched" }, host.Events);
    }

    [Fact]
    public void ChangedPinCountsAtOnce()
    {
        var host = start("1234");
        TestSupport.Keys(host, "1234");
        host.Command("change");
        Assert.Equal(true, host.Properties["save"]);
        TestSupport.Keys(host, "99");
        Assert.Equal(OperationResultCode.Success, host.Command("save").Result);

        TestSupport.Keys(host, "1234");
        // The old pin fails right after the save.
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "10");
        TestSupport.Keys(host, "99");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
    }

    [Fact]
    public void DisabledLockIgnoresOperationsAndShowsControlsAgainWhenEnabledWithoutPin()
    {
        var host = start();
        host.Operation("Door Lock Disable");
        host.Operation("Door Lock Lock");
        host.Operation("Door Lock Feedback Locked");
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        Assert.Equal(false, host.Properties["controls"]);
        Assert.Equal(false, start(freshSettings: false).Properties["controls"]);

        host.Operation("Door Lock Enable");
        // The lock and feedback sent while disabled left no event and no state change.
        Assert.Equal(new[] { "Door Lock Disabled", "Door Lock Enabled" }, host.Events);
        Assert.Equal("^MUnlocked", host.Properties["mainStatus"]);
        // With no pin, enabling shows the controls directly and no keypad.
        Assert.Equal(true, host.Properties["controls"]);
        Assert.Equal(false, host.Properties["keypad"]);
    }

    [Fact]
    public void TilePlacementAndClickFollowTheAttributes()
    {
        var host = start(settings: new Dictionary<string, string> { { "onHome", "true" }, { "onRoom", "false" }, { "isClickable", "false" } });
        var ui = host.Ui();
        Assert.Contains("showinhomepage=\"#true\"", ui);
        Assert.Contains("showinroompage=\"#false\"", ui);
        // isClickable false removes the toggle action.
        Assert.DoesNotContain("command:toggle", ui);
    }

    [Fact]
    public void ExpiredLicenceShowsSoAndBlocksOperations()
    {
        var host = start();
        // This console command forces the licence to expire. This tile raises no events on
        // connect, so the list is empty.
        CrestronConsole.RunCommand("SOLNOTEC uidlf force");
        host.Operation("Door Lock Lock");
        Assert.Empty(host.Events);
        Assert.Equal("^LicenseExpired", host.Properties["mainStatus"]);
    }
}
