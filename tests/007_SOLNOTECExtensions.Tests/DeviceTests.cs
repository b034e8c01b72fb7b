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

public class DeviceTests : IDisposable
{
    readonly BondBridge _bridge = BondBridge.Start();
    readonly string _settings = TestSupport.NewSettingsDirectory();

    public void Dispose() { _bridge.Dispose(); }

    /// <summary>
    /// A null token or address falls back to the bridge's own value, so each bad-setting case
    /// breaks one setting only.
    /// </summary>
    DriverHost start(string device = "gx01", string token = null, string address = null, string pin = "")
    {
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(BondBridgeDeviceExtension));
        host.Start(new Dictionary<string, string>
        {
            ["httpAddress"] = address ?? "127.0.0.1:" + _bridge.Port, ["localToken"] = token ?? _bridge.Token,
            ["deviceId"] = device, ["initialPin"] = pin
        });
        // The bridge is linked on its own thread; the tile shows the device's name, or the bad setting, once that is done
        // (Connect already shows the saved enabled state before it).
        TestSupport.WaitFor(() => _bridge.Devices.TryGetValue(device, out var d) && TestSupport.Prop(host, "mainTitle") == d.Name
            || TestSupport.Prop(host, "mainStatus")?.EndsWith("Invalid") == true, 5);
        return host;
    }

    /// <summary>
    /// The bridge-side state of gx01. Tests write to it directly to change what the driver reads.
    /// </summary>
    Dictionary<string, int> state => _bridge.Devices["gx01"].State;

    [Fact]
    public void LinkShowsBridgeNameAndPower()
    {
        // Set before start, so the link reads it.
        state["power"] = 1;
        var host = start();
        Assert.Equal("Heater", host.Properties["mainTitle"]);
        Assert.Equal("^On", host.Properties["mainStatus"]);
        Assert.Equal("icPower", host.Properties["mainIcon"]);
        Assert.Equal(true, host.Properties["controls"]);
    }

    [Fact]
    public void OnAndToggleSwitchTheBridge()
    {
        var host = start();
        host.Command("on");
        Assert.Equal(1, state["power"]);
        Assert.Equal("icCheckboxOn", host.Properties["onPowerIcon"]);
        host.Operation("Device Toggle");
        Assert.Equal(0, state["power"]);
        Assert.Equal("gx01 TurnOff {}", _bridge.Received.Last());
        // The first Enabled comes from Connect replaying the saved state.
        Assert.Equal(new[] { "Enabled", "Device Is On", "Device Is Off" }, host.Events);
    }

    [Fact]
    public void ConnectAgainLinksTheBridgeAgain()
    {
        var host = start();
        state["power"] = 1;
        host.Connect();
        Assert.True(TestSupport.WaitFor(() => (string)host.Properties["mainStatus"] == "^On", 5));
        host.Command("off");
        Assert.Equal(0, state["power"]);
        // Each Connect replays the saved state with its event.
        Assert.Equal(new[] { "Enabled", "Enabled", "Device Is Off" }, host.Events);
    }

    [Fact]
    public void DisabledIgnoresCommandsAndStaysDisabled()
    {
        var host = start();
        host.Operation("Disable");
        host.Command("on");
        Assert.Empty(_bridge.Received);
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        Assert.Equal(false, host.Properties["controls"]);
        Assert.Equal(new[] { "Enabled", "Disabled" }, host.Events);
        // A second host in the same settings directory reads the saved Disabled state.
        var again = start();
        Assert.Equal("^Disabled", again.Properties["mainStatus"]);
        Assert.Equal(false, again.Properties["controls"]);
    }

    [Fact]
    public void PinHidesControlsUntilTheRightPinIsEntered()
    {
        var host = start(pin: "42");
        Assert.Equal(true, host.Properties["keypad"]);
        Assert.Equal(false, host.Properties["controls"]);
        host.Command("keypress", "4");
        // Key presses accumulate: 4 alone fails with ExecutionError, then 2 completes 42.
        Assert.Equal(OperationResultCode.ExecutionError, host.Command("check").Result);
        host.Command("keypress", "2");
        host.Command("check");
        Assert.Equal(true, host.Properties["controls"]);
        Assert.Equal(false, host.Properties["keypad"]);
    }

    [Theory]
    [InlineData("gx01", "wrong", null, "^TokenInvalid")]
    [InlineData("zz99", null, null, "^DeviceInvalid")]
    [InlineData("gx01", null, "127.0.0.1:1", "^HTTPInvalid")]
    public void BadSettingsShowTheirError(string device, string token, string address, string status)
    {
        var host = start(device, token, address);
        Assert.Equal(status, host.Properties["mainStatus"]);
        Assert.Equal(false, host.Properties["controls"]);
    }

    [Fact]
    public void RefusedActionShowsTheBridgeErrorAndLogsIt()
    {
        var host = start("ms01");
        host.Command("on");
        Assert.Equal("BondBridge getDevice StatusCode:BadRequest", host.Properties["mainStatus"]);
        // The log is read under its own lock.
        lock (ErrorLog.Entries) Assert.Contains(ErrorLog.Entries, e => e.Contains("BB setDevice BadRequest"));
    }

    [Fact]
    public void WithoutLicenceNothingReachesTheBridge()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        host.Command("on");
        Assert.Empty(_bridge.Received);
        // Not even the Device Is On event is raised.
        Assert.Equal(new[] { "Enabled" }, host.Events);
    }
}
