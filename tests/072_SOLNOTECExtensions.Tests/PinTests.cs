using System.Collections.Generic;
using System.Threading;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions;
using Xunit;

public class PinTests
{
    static DriverHost start(Dictionary<string, string> settings = null, bool freshSettings = true)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(LogicAndExtension));
        host.Start(settings);
        return host;
    }

    /// <summary>
    /// Key "10" comes first, then each digit, then the given command: check, change or save.
    /// </summary>
    static IOperationResult enter(DriverHost host, string digits, string command = "check")
    {
        host.Command("keypress", "10");
        foreach (var d in digits) host.Command("keypress", d.ToString());
        return host.Command(command);
    }

    [Fact]
    public void CorrectPinUnlocksAndWrongPinIsRefused()
    {
        using (var host = start())
        {
            var wrong = enter(host, "4321");
            Assert.Equal(OperationResultCode.Error, wrong.Result);
            Assert.Equal("Invalid Pin Code", wrong.Message);
            Assert.Equal(OperationResultCode.Success, enter(host, "1234").Result);
            // Start raises Pin Locked twice. The wrong PIN adds no event, and a fresh tile accepts
            // 1234.
            Assert.Equal(new[] { "Pin Locked", "Pin Locked", "Pin Unlocked" }, host.Events);
            Assert.Equal("icLocksOff", host.Properties["mainIcon"]);
            Assert.Equal("UnLocked", host.Properties["mainStatus"]);
            Assert.Equal(true, host.Properties["controls"]);
            Assert.Equal(false, host.Properties["keypad"]);
        }
    }

    [Fact]
    public void KeypadRelocksAfterThePinTimeout()
    {
        // With a timeout of 1, the keypad relocks within 1.5 s of unlocking.
        using (var host = start(new Dictionary<string, string> { { "pinTimeout", "1" } }))
        {
            enter(host, "1234");
            Thread.Sleep(1500);
            Assert.Equal("Pin Locked", host.Events[host.Events.Count - 1]);
            Assert.Equal(true, host.Properties["keypad"]);
            Assert.Equal("Locked", host.Properties["mainStatus"]);
        }
    }

    [Fact]
    public void ChangedPinIsSavedAndReplacesTheInitialOne()
    {
        var host = start();
        enter(host, "1234", "change");
        // A correct PIN followed by "change" shows the save control.
        Assert.Equal(true, host.Properties["save"]);
        enter(host, "5678", "save");
        host.Dispose();
        using (var again = start(null, false))
        {
            // After a restart the old PIN is refused and the saved one accepted.
            Assert.Equal(OperationResultCode.Error, enter(again, "1234").Result);
            Assert.Equal(OperationResultCode.Success, enter(again, "5678").Result);
        }
    }

    [Fact]
    public void LockAndUnlockOperationsHoldTheirState()
    {
        using (var host = start())
        {
            host.Operation("Pin Unlock");
            Assert.Equal(true, host.Properties["controls"]);
            Assert.Equal("icLocksOff", host.Properties["mainIcon"]);
            host.Operation("Pin Lock");
            Assert.Equal(true, host.Properties["keypad"]);
            Assert.Equal("icLocksOn", host.Properties["mainIcon"]);
            // Each lock and unlock operation raises its own event after the two from start.
            Assert.Equal(new[] { "Pin Locked", "Pin Locked", "Pin Unlocked", "Pin Locked" }, host.Events);
        }
    }

    [Fact]
    public void LockCommandLocksAnUnlockedTile()
    {
        using (var host = start())
        {
            enter(host, "1234");
            host.Command("lock");
            Assert.Equal("Pin Locked", host.Events[host.Events.Count - 1]);
            Assert.Equal(true, host.Properties["keypad"]);
        }
    }

    [Fact]
    public void StartReplaysTheSavedLockState()
    {
        var host = start();
        host.Operation("Pin Unlock");
        host.Dispose();
        using (var again = start(null, false))
            Assert.Equal("Pin Unlocked", again.Events[0]);
    }

    [Fact]
    public void CancelLeavesALockedTileLockedAndEndsAPinChange()
    {
        using (var host = start())
        {
            host.Command("keypress", "1");
            host.Command("cancel");
            Assert.Equal(false, host.Properties["controls"]);
            // Cancel clears the typed digits without unlocking.
            Assert.Equal("", host.Properties["pinCode"]);
            Assert.DoesNotContain("Pin Unlocked", host.Events);
            enter(host, "1234", "change");
            host.Command("cancel");
            Assert.Equal(true, host.Properties["controls"]);
            // A PIN change needs the correct PIN, so cancelling it leaves the tile unlocked.
            Assert.Equal("Pin Unlocked", host.Events[host.Events.Count - 1]);
        }
    }

    [Fact]
    public void DisabledTileIgnoresLockOperations()
    {
        using (var host = start())
        {
            host.Operation("Pin Disable");
            host.Operation("Pin Unlock");
            Assert.Equal("Disabled", host.Properties["mainStatus"]);
            Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
            // The unlock sent while disabled raised nothing.
            Assert.Equal(new[] { "Pin Locked", "Pin Locked", "Pin Disabled" }, host.Events);
            using (var again = start(null, false))
                Assert.Equal("icLocksOn", again.Properties["mainIcon"]);
            host.Operation("Pin Enable");
            Assert.Equal("Pin Enabled", host.Events[host.Events.Count - 1]);
        }
    }

    [Fact]
    public void AttributesSetTheLockedAndUnlockedLook()
    {
        var look = new Dictionary<string, string> { { "lockedIcon", "icShut" }, { "lockedText", "Shut" }, { "unlockedIcon", "icOpen" }, { "unlockedText", "Open" } };
        using (var host = start(look))
        {
            Assert.Equal("icShut", host.Properties["mainIcon"]);
            Assert.Equal("Shut", host.Properties["mainStatus"]);
            enter(host, "1234");
            Assert.Equal("icOpen", host.Properties["mainIcon"]);
            Assert.Equal("Open", host.Properties["mainStatus"]);
        }
    }

    [Fact]
    public void WithoutAPinTheTileStaysUnlocked()
    {
        // With an empty initial PIN, the tile starts unlocked and a check with no digits succeeds.
        using (var host = start(new Dictionary<string, string> { { "initialPin", "" } }))
        {
            Assert.Equal(true, host.Properties["controls"]);
            Assert.Equal(false, host.Properties["keypad"]);
            Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
            Assert.Equal("Pin Unlocked", host.Events[host.Events.Count - 1]);
        }
    }

    [Fact]
    public void TilePlacementRewritesTheUiDefinition()
    {
        using (var host = start(new Dictionary<string, string> { { "onHome", "true" }, { "onRoom", "false" } }))
        {
            var ui = host.Ui();
            Assert.Contains("showinhomepage=\"#true\"", ui);
            Assert.Contains("showinroompage=\"#false\"", ui);
            Assert.DoesNotContain("command:toggle", ui);
        }
    }

    [Fact]
    public void ExpiredLicenceRefusesCommands()
    {
        using (var host = start())
        {
            TestSupport.LicenseOff(host);
            var result = enter(host, "1234");
            Assert.Equal(OperationResultCode.Error, result.Result);
            Assert.Equal("License Expired", result.Message);
            host.Operation("Pin Unlock");
            // Refused commands and operations raise nothing beyond the start events.
            Assert.Equal(new[] { "Pin Locked", "Pin Locked" }, host.Events);
        }
    }
}
