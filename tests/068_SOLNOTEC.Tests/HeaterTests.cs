using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions;
using Xunit;

public class HeaterTests
{
    /// <summary>
    /// Passing false keeps the current directory, so the new host starts from what the last one
    /// saved.
    /// </summary>
    static DriverHost start(Dictionary<string, string> settings = null, bool freshSettings = true)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(LogicAndExtension));
        host.Start(settings);
        return host;
    }

    static Dictionary<string, string> pin() { return new Dictionary<string, string> { { "initialPin", "1234" } }; }

    [Fact]
    public void OnOffAndToggleSwitchTheHeater()
    {
        using (var host = start())
        {
            host.Operation("Heater On");
            Assert.Equal("icFireOn", host.Properties["mainIcon"]);
            Assert.Equal(true, host.Properties["off"]);
            host.Command("off");
            Assert.Equal("icFireOff", host.Properties["mainIcon"]);
            host.Command("toggle");
            // Start raises Enabled and Turned Off. After the off command, toggle turns the heater
            // on.
            Assert.Equal(new[] { "Heater Enabled", "Heater Turned Off", "Heater Turned On", "Heater Turned Off", "Heater Turned On" }, host.Events);
        }
    }

    [Fact]
    public void AnotherLogicAndExtensionKeepsItsOwnSettings()
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        // The runner shadow-copies this assembly, so 072 is found from where it was built.
        var bin = Path.GetDirectoryName(new Uri(typeof(HeaterTests).Assembly.CodeBase).LocalPath);
        using (var pinTile = DriverHost.Load(Path.Combine(bin, "../../../../../072_SOLNOTECExtensions/bin/Debug/net472/072_SOLNOTECExtensions.dll")))
            pinTile.Start();
        // Starting the PIN tile in the same directory must not give this heater a PIN: its
        // controls stay shown and its keypad hidden.
        using (var host = start(null, false))
        {
            Assert.Equal(true, host.Properties["controls"]);
            Assert.Equal(false, host.Properties["keypad"]);
        }
    }

    [Fact]
    public void ToggleDoesNothingWhenTheTileIsNotClickable()
    {
        using (var host = start(new Dictionary<string, string> { { "onClick", "false" } }))
        {
            host.Command("toggle");
            // Only the start events, so a non-clickable tile ignores toggle.
            Assert.Equal(new[] { "Heater Enabled", "Heater Turned Off" }, host.Events);
        }
    }

    [Fact]
    public void OnStateIsRestoredOnStart()
    {
        // The on state is saved and restored, with its event, when the driver starts again.
        var host = start();
        host.Operation("Heater On");
        host.Dispose();
        using (var again = start(null, false))
        {
            Assert.Equal(new[] { "Heater Enabled", "Heater Turned On" }, again.Events);
            Assert.Equal("icFireOn", again.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void AutoOffCountsDownOnTheTile()
    {
        using (var host = start())
        {
            host.Operation("Heater On w/Auto Off", "1");
            Thread.Sleep(1300);
            // The value is in minutes: after about a second, 60 s has counted down to 00:00:58 or
            // 00:00:59.
            Assert.StartsWith("00:00:5", (string)host.Properties["mainStatus"]);
            Assert.Equal("icFireOn", host.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void AutoOffMinutesAreSavedAndUsedByTheAutoCommand()
    {
        var host = start(new Dictionary<string, string> { { "defaultOff", "9" } });
        // defaultOff only seeds autoOff. A written value replaces it and survives a restart.
        Assert.Equal(9, host.Properties["autoOff"]);
        Assert.Equal(OperationResultCode.Success, host.Property("autoOff", "7").Result);
        Assert.Equal(7, host.Properties["autoOff"]);
        host.Dispose();
        using (var again = start(null, false))
        {
            Assert.Equal(7, again.Properties["autoOff"]);
            again.Command("auto");
            // "auto" turns the heater on, and only Turned On follows the start events.
            Assert.Equal(new[] { "Heater Enabled", "Heater Turned Off", "Heater Turned On" }, again.Events);
        }
    }

    [Fact]
    public void DisabledHeaterIgnoresOperations()
    {
        using (var host = start())
        {
            host.Operation("Heater Disable");
            host.Operation("Heater On");
            Assert.Equal("^Disabled", host.Properties["mainStatus"]);
            Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
            Assert.Equal(false, host.Properties["controls"]);
            // A second host started while the first is still open already sees the disabled, off
            // state, so it is saved at once.
            using (var again = start(null, false))
            {
                Assert.Equal(false, again.Properties["controls"]);
                Assert.Equal("icFireOff", again.Properties["mainIcon"]);
            }
            host.Operation("Heater Enable");
            host.Operation("Heater On");
            // Heater On sent while disabled raised nothing.
            Assert.Equal(new[] { "Heater Enabled", "Heater Turned Off", "Heater Disabled", "Heater Enabled", "Heater Turned On" }, host.Events);
        }
    }

    [Fact]
    public void PinUnlocksTheControls()
    {
        using (var host = start(pin()))
        {
            Assert.Equal(true, host.Properties["keypad"]);
            Assert.Equal(false, host.Properties["controls"]);
            TestSupport.Keys(host, "12");
            var wrong = host.Command("check");
            Assert.Equal(OperationResultCode.Error, wrong.Result);
            Assert.Equal("Invalid Pin Code", wrong.Message);
            // Key "10" is sent before retyping, so the next digits are checked on their own.
            host.Command("keypress", "10");
            TestSupport.Keys(host, "1234");
            Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
            Assert.Equal(true, host.Properties["controls"]);
            Assert.Equal(false, host.Properties["keypad"]);
        }
    }

    [Fact]
    public void ChangedPinIsSavedAndReplacesTheInitialOne()
    {
        var host = start(pin());
        TestSupport.Keys(host, "1234");
        host.Command("change");
        // A correct PIN followed by "change" shows the save control.
        Assert.Equal(true, host.Properties["save"]);
        TestSupport.Keys(host, "99");
        host.Command("save");
        host.Dispose();
        // initialPin is passed again, but the saved PIN takes its place.
        using (var again = start(pin(), false))
        {
            TestSupport.Keys(again, "1234");
            Assert.Equal(OperationResultCode.Error, again.Command("check").Result);
            again.Command("keypress", "10");
            TestSupport.Keys(again, "99");
            Assert.Equal(OperationResultCode.Success, again.Command("check").Result);
        }
    }

    [Fact]
    public void TilePlacementAndClickRewriteTheUiDefinition()
    {
        using (var host = start(new Dictionary<string, string> { { "onHome", "true" }, { "onRoom", "false" }, { "onClick", "false" } }))
        {
            var ui = host.Ui();
            Assert.Contains("showinhomepage=\"#true\"", ui);
            Assert.Contains("showinroompage=\"#false\"", ui);
            // A tile that is not clickable loses its toggle action and opens MainPage instead.
            Assert.DoesNotContain("command:toggle", ui);
            Assert.Contains("navigation=\"show:MainPage\"", ui);
        }
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsAndProperties()
    {
        using (var host = start())
        {
            TestSupport.LicenseOff(host);
            var result = host.Command("on");
            Assert.Equal(OperationResultCode.Error, result.Result);
            Assert.Equal("License Expired", result.Message);
            // Property writes are refused as well as commands.
            Assert.Equal("License Expired", host.Property("autoOff", "7").Message);
            host.Operation("Heater On w/Auto Off", "5");
            // The auto-off operation is ignored, so only the start events remain.
            Assert.Equal(new[] { "Heater Enabled", "Heater Turned Off" }, host.Events);
        }
    }
}
