using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so every test gets its own fake bridge and settings
/// directory, and Dispose stops that bridge.
/// </summary>
public class FireplaceTests : IDisposable
{
    readonly BondBridge _bridge = BondBridge.Start();
    /// <summary>
    /// All start() calls in one test share this directory, so a second start reconnects to what the
    /// first one saved.
    /// </summary>
    readonly string _settings = TestSupport.NewSettingsDirectory();

    public void Dispose() { _bridge.Dispose(); }

    /// <summary>
    /// The defaults point at this test's bridge and the fp01 device. `more` holds name/value pairs
    /// that are added last, so they can also override these three.
    /// </summary>
    DriverHost start(string device = "fp01", string token = null, string address = null, params string[] more)
    {
        // SettingsDirectory is static, so it must be set before the host is built for the driver
        // to save and load its state here.
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(BondBridgeFireplaceExtension));
        var settings = new Dictionary<string, string>
        {
            ["httpAddress"] = address ?? "127.0.0.1:" + _bridge.Port, ["localToken"] = token ?? _bridge.Token, ["deviceId"] = device
        };
        // A trailing name without a value is dropped, because the loop needs both i and i + 1.
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        host.Start(settings);
        // The bridge is linked on its own thread; the tile shows the fireplace's name, or the bad setting, once that is done
        // (Connect already shows the saved enabled state before it).
        TestSupport.WaitFor(() => TestSupport.Prop(host, "mainTitle") == "Fireplace" || TestSupport.Prop(host, "mainStatus")?.EndsWith("Invalid") == true, 5);
        return host;
    }

    /// <summary>
    /// This is the bridge's live state for fp01. Values written before start() are what the link
    /// reads.
    /// </summary>
    Dictionary<string, int> state => _bridge.Devices["fp01"].State;

    [Fact]
    public void LinkShowsBridgeNameAndState()
    {
        // These are set before start() so that linking reads power and light as on.
        state["power"] = 1;
        state["light"] = 1;
        var host = start();
        Assert.Equal("Fireplace", host.Properties["mainTitle"]);
        Assert.Equal("^On", host.Properties["mainStatus"]);
        Assert.Equal("icCheckboxOn", host.Properties["onLightIcon"]);
        Assert.Equal(true, host.Properties["firecontrols"]);
    }

    [Fact]
    public void FireplaceOnAndToggleSwitchTheBridge()
    {
        var host = start();
        host.Command("fpon");
        Assert.Equal(1, state["power"]);
        Assert.Equal("icFireplaceOn", host.Properties["mainIcon"]);
        host.Command("toggle");
        Assert.Equal(0, state["power"]);
        // The leading "Enabled" is replayed by Connect from the saved state, before any command
        // runs.
        Assert.Equal(new[] { "Enabled", "Fireplace is On", "Fireplace is Off" }, host.Events);
    }

    [Fact]
    public void FlameLevelsAndStepsReachTheBridge()
    {
        var host = start();
        // The operation sends level 3 to the bridge as 100, while the flamelevel property below
        // arrives unchanged as 1.
        host.Operation("Fireplace Set Flame", "3");
        Assert.Equal(100, state["flame"]);
        host.Property("flamelevel", "1");
        Assert.Equal(1, state["flame"]);
        // A step adds 10 to the bridge's current value rather than picking a level: 1 becomes 11.
        host.Command("fpup");
        Assert.Equal("fp01 IncreaseFlame {\"argument\":10}", _bridge.Received.Last());
        Assert.Equal(11, state["flame"]);
    }

    [Fact]
    public void FanOnAndSpeedReachTheBridge()
    {
        var host = start();
        host.Command("fanon");
        host.Operation("Fireplace Set Fan Speed", "3");
        Assert.Equal(1, state["fpfan_power"]);
        Assert.Equal(100, state["fpfan_speed"]);
        // Properties holds a boxed short, so a plain int 3 would not compare equal.
        Assert.Equal((short)3, host.Properties["fanspeed"]);
        // One step down from the bridge's 100 lands on 50.
        host.Operation("Fireplace Fan Decrement");
        Assert.Equal(50, state["fpfan_speed"]);
        // Speed changes raise no events; only fan-on adds one.
        Assert.Equal(new[] { "Enabled", "Fireplace Fan is On" }, host.Events);
    }

    [Fact]
    public void SavedFanSpeedIsRestoredOnTheNextConnect()
    {
        // The first host saves speed 1, and the second start, in the same directory, must show it.
        start().Operation("Fireplace Set Fan Speed", "1");
        Assert.Equal((short)1, start().Properties["fanspeed"]);
    }

    [Fact]
    public void LightOnReachesTheBridge()
    {
        var host = start();
        host.Operation("Fireplace Light On");
        Assert.Equal(1, state["light"]);
        Assert.Equal("icCheckboxOn", host.Properties["onLightIcon"]);
        Assert.Equal(new[] { "Enabled", "Fireplace Light is On" }, host.Events);
    }

    [Fact]
    public void DisabledIgnoresOperationsAndStaysDisabled()
    {
        var host = start();
        host.Operation("Disable");
        host.Command("fpon");
        // Linking leaves Received empty, so any entry here would be the fpon that should have been
        // refused.
        Assert.Empty(_bridge.Received);
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        // Connect replays the saved state, and its event, before the operations.
        Assert.Equal(new[] { "Enabled", "Disabled" }, host.Events);
        // A reconnect in the same directory replays the saved Disabled state, which is why
        // "Disabled" comes first in its events.
        var again = start();
        Assert.Equal("^Disabled", again.Properties["mainStatus"]);
        Assert.Equal(false, again.Properties["controls"]);
        again.Operation("Enable");
        Assert.Equal(new[] { "Disabled", "Enabled" }, again.Events);
        // Once enabled, the status follows the bridge's power, which was never turned on.
        Assert.Equal("^Off", again.Properties["mainStatus"]);
    }

    [Fact]
    public void PinHidesControlsUntilTheRightPinIsEntered()
    {
        // Setting an initial PIN shows the keypad and hides the controls until a matching PIN is
        // checked.
        var host = start(more: new[] { "initialPin", "1234" });
        Assert.Equal(true, host.Properties["keypad"]);
        Assert.Equal(false, host.Properties["controls"]);
        foreach (var key in "1239") host.Command("keypress", key.ToString());
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "11");
        host.Command("keypress", "4");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal(true, host.Properties["controls"]);
        Assert.Equal(true, host.Properties["firecontrols"]);
    }

    [Fact]
    public void TilePlacementRewritesTheUiDefinition()
    {
        var ui = start(more: new[] { "onHome", "true", "onClick", "false" }).Ui();
        Assert.Contains("showinhomepage=\"#true\"", ui);
        Assert.Contains("showinroompage=\"#true\"", ui);
        // If "<layouts>" were missing, IndexOf would return -1 and Substring would throw instead
        // of failing the assertion.
        Assert.DoesNotContain("command:toggle\"", ui.Substring(0, ui.IndexOf("<layouts>")));
    }

    /// <summary>
    /// The rows cover a wrong token, a device id the bridge does not list, and an address nothing
    /// listens on. Each must show its own status and hide the fire controls.
    /// </summary>
    [Theory]
    [InlineData("fp01", "wrong", null, "^TokenInvalid")]
    [InlineData("zz99", null, null, "^DeviceInvalid")]
    [InlineData("fp01", null, "127.0.0.1:1", "^HTTPInvalid")]
    public void BadSettingsShowTheirError(string device, string token, string address, string status)
    {
        var host = start(device, token, address);
        Assert.Equal(status, host.Properties["mainStatus"]);
        Assert.Equal(false, host.Properties["firecontrols"]);
    }

    [Fact]
    public void RefusedActionGoesToTheErrorLog()
    {
        // For gx01 the bridge answers the light action with BadRequest, which the tile reports as
        // "Check Error Log".
        var host = start("gx01");
        host.Command("lighton");
        Assert.Equal("Check Error Log", host.Properties["mainStatus"]);
        // ErrorLog.Entries is shared and written from other threads, so it is read under its lock.
        lock (ErrorLog.Entries) Assert.Contains(ErrorLog.Entries, e => e.Contains("BB setDevice BadRequest"));
    }

    [Fact]
    public void WithoutLicenceNothingReachesTheBridge()
    {
        var host = start();
        // The licence is switched off only after linking, so the replayed "Enabled" event is the
        // only one that remains.
        TestSupport.LicenseOff(host);
        host.Command("fpon");
        host.Operation("Fireplace Light On");
        Assert.Empty(_bridge.Received);
        Assert.Equal(new[] { "Enabled" }, host.Events);
    }
}
