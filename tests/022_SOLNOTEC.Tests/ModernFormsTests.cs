using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

/// <summary>
/// Every start within one test shares a settings directory, so a second host sees what the first
/// one saved.
/// </summary>
public class ModernFormsTests : IDisposable
{
    readonly ModernFormsFan _fan = ModernFormsFan.Start();
    readonly string _settings = TestSupport.NewSettingsDirectory();

    public void Dispose() { _fan.Dispose(); }

    DriverHost start(string address = null, params string[] more)
    {
        // SettingsDirectory is static, so it is set again before each host is created.
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(ModernFormsExtension));
        // With lightingDelta at 10, light steps move by 10: 95 steps up to 100, and 5 steps down
        // to 0.
        var settings = new Dictionary<string, string> { ["httpAddress"] = address ?? "127.0.0.1:" + _fan.Port, ["lightingDelta"] = "10" };
        // Extra settings come in key/value pairs; an unpaired last item is ignored.
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        host.Start(settings);
        // The fan is linked on its own thread; the tile shows the fan's name, or the bad address, once that is done
        // (Connect already shows the saved enabled state before it).
        TestSupport.WaitFor(() => TestSupport.Prop(host, "mainTitle") == _fan.DeviceName || TestSupport.Prop(host, "mainStatus") == "^HTTPInvalid", 5);
        return host;
    }

    /// <summary>
    /// ToObject turns JSON integers into long, which is why speeds are compared with 5L.
    /// </summary>
    object state(string key) => _fan.State[key].ToObject<object>();

    [Fact]
    public void LinkShowsNameStateAndVersion3Breeze()
    {
        // The fan's state is set before start, so linking reads it.
        _fan.State["fanOn"] = true;
        _fan.State["fanSpeed"] = 4;
        var host = start();
        Assert.Equal("Patio Fan", host.Properties["mainTitle"]);
        Assert.Equal("^On", host.Properties["mainStatus"]);
        Assert.Equal(4, host.Properties["fanLevel"]);
        Assert.Equal(true, host.Properties["windcontrols"]);
        Assert.Contains("Wind On", host.Operations);
    }

    [Fact]
    public void OlderFanHasNoBreeze()
    {
        _fan.Version3 = false;
        var host = start();
        Assert.Equal(false, host.Properties["windcontrols"]);
        Assert.DoesNotContain("Wind On", host.Operations);
        Assert.Contains("Fan On", host.Operations);
    }

    [Fact]
    public void FanOnOffAndToggleSwitchTheFan()
    {
        var host = start();
        host.Command("fanon");
        Assert.Equal(true, state("fanOn"));
        Assert.Equal("icFanOn", host.Properties["mainIcon"]);
        host.Command("toggle");
        Assert.Equal(false, state("fanOn"));
        host.Operation("Fan On");
        // "Enabled" comes first because Connect replays the saved state's event.
        Assert.Equal(new[] { "Enabled", "Fan Is On", "Fan Is Off", "Fan Is On" }, host.Events);
    }

    [Fact]
    public void DirectionReachesTheFan()
    {
        var host = start();
        host.Command("fanreverse");
        Assert.Equal("reverse", state("fanDirection"));
        Assert.Equal("icCheckboxOn", host.Properties["onFanRIcon"]);
        host.Operation("Fan Forward");
        Assert.Equal("forward", state("fanDirection"));
        Assert.Equal(new[] { "Enabled", "Fan Going Reverse", "Fan Going Forward" }, host.Events);
    }

    [Fact]
    public void SpeedSetsAndStepsStopAtTheEnds()
    {
        var host = start();
        host.Property("fanLevel", "5");
        Assert.Equal(5L, state("fanSpeed"));
        host.Operation("Fan Increment");
        // The second increment sends nothing, so 6 is the top speed.
        host.Operation("Fan Increment");
        Assert.Equal(6L, state("fanSpeed"));
        Assert.Equal(new[] { "{\"fanSpeed\":5}", "{\"fanSpeed\":6}" }, _fan.Received);
        host.Operation("Fan Speed Set", "1");
        host.Operation("Fan Decrement");
        Assert.Equal(1, host.Properties["fanLevel"]);
        // A decrement at speed 1 sends nothing; the only messages are the two increments and the
        // set.
        Assert.Equal(3, _fan.Received.Count);
    }

    [Fact]
    public void LightLevelAndStepsReachTheFan()
    {
        var host = start();
        host.Operation("Light Level Set", "95");
        host.Command("lightinc");
        Assert.Equal(100L, state("lightBrightness"));
        Assert.Equal(true, state("lightOn"));
        Assert.Equal("100%", host.Properties["lightlabel"]);
        host.Operation("Light Level Set", "5");
        host.Command("lightdec");
        // Stepping below zero clamps to 0 and turns the light off in the same message.
        Assert.Equal("{\"lightBrightness\":0,\"lightOn\":false}", _fan.Received.Last());
        Assert.Equal("^Off", host.Properties["lightlabel"]);
        host.Property("lightOn", "true");
        Assert.Equal(true, state("lightOn"));
        // Only the lightOn property raised an event; the level changes did not.
        Assert.Equal(new[] { "Enabled", "Light Is On" }, host.Events);
    }

    [Fact]
    public void BreezeOnAndSpeedReachTheFan()
    {
        var host = start();
        host.Command("windon");
        host.Property("windLevel", "3");
        Assert.Equal(true, state("wind"));
        Assert.Equal(3L, state("windSpeed"));
        Assert.Equal("icCheckboxOn", host.Properties["onWindIcon"]);
        host.Operation("Wind Off");
        Assert.Equal(new[] { "Enabled", "Wind Is On", "Wind Is Off" }, host.Events);
    }

    [Fact]
    public void DisabledIgnoresOperationsAndStaysDisabled()
    {
        var host = start();
        host.Operation("Disable");
        host.Command("fanon");
        host.Operation("Light On");
        Assert.Empty(_fan.Received);
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        // This second host reads the disabled state that the first one saved.
        var again = start();
        Assert.Equal("^Disabled", again.Properties["mainStatus"]);
        again.Operation("Enable");
        Assert.Equal("^Off", again.Properties["mainStatus"]);
        // Connect replays the saved state, and its event, before the operations.
        Assert.Equal(new[] { "Enabled", "Disabled" }, host.Events);
        Assert.Equal(new[] { "Disabled", "Enabled" }, again.Events);
    }

    [Fact]
    public void PinKeypadChecksAndSavesTheCode()
    {
        var host = start(more: new[] { "initialPin", "4321" });
        Assert.Equal(true, host.Properties["keypad"]);
        TestSupport.Keys(host, "4322");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "11");
        TestSupport.Keys(host, "1");
        // A correct code hides the keypad.
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal(false, host.Properties["keypad"]);
        TestSupport.Keys(host, "4321");
        // Change needs the current code to be entered first; the new code is saved with save.
        host.Command("change");
        TestSupport.Keys(host, "77");
        host.Command("save");
        // The saved code, not the initial one, guards the next start.
        var again = start(more: new[] { "initialPin", "4321" });
        TestSupport.Keys(again, "77");
        Assert.Equal(OperationResultCode.Success, again.Command("check").Result);
    }

    [Theory]
    [InlineData("")]
    [InlineData("127.0.0.1:1")]
    public void BadAddressShowsHttpInvalid(string address)
    {
        var host = start(address);
        Assert.Equal("^HTTPInvalid", host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonRed", host.Properties["mainIcon"]);
        Assert.Equal(false, host.Properties["fancontrols"]);
    }

    [Fact]
    public void WithoutLicenceNothingReachesTheFan()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        // Without a licence a command returns Error, while properties and operations are dropped
        // without sending anything.
        Assert.Equal(OperationResultCode.Error, host.Command("fanon").Result);
        host.Property("lightLevel", "30");
        host.Operation("Wind On");
        Assert.Empty(_fan.Received);
        Assert.Equal(new[] { "Enabled" }, host.Events);
    }
}
