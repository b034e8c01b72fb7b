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
/// A new instance, and with it a new cloud and a new settings directory, is made for each test, so
/// state one test saves is never replayed in another.
/// </summary>
public class SensiboTests : IDisposable
{
    readonly SensiboCloud _cloud = SensiboCloud.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public SensiboTests()
    {
        // Every start within one test shares this directory, which is what lets a second start
        // read the state the first one saved.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
    }

    public void Dispose()
    {
        // The hosts go before the cloud, so no link is still talking to it when it closes.
        foreach (var host in _hosts) host.Dispose();
        _cloud.Dispose();
    }

    /// <summary>Starts the tile on a pod and waits until its link, which runs on a thread of its own, has shown the pod or an error.</summary>
    DriverHost start(string pod = "pod0001", params string[] settings)
    {
        // Entries in settings overwrite these, e.g. "deviceAPI=wrong" replaces the valid key.
        var attributes = new Dictionary<string, string> { ["cloudUrl"] = _cloud.Url, ["deviceAPI"] = SensiboCloud.ApiKey, ["deviceID"] = pod };
        // Only the text between the first and second '=' is kept, so a value must not contain '=';
        // "deviceID=" gives an empty value.
        foreach (var setting in settings) attributes[setting.Split('=')[0]] = setting.Split('=')[1];
        var host = new DriverHost(typeof(SensiboExtension));
        _hosts.Add(host);
        host.Start(attributes);
        // A refused key or pod never brings a title, so its "Invalid" status also ends the wait; a
        // start that shows neither fails here.
        Assert.True(TestSupport.WaitFor(() => !string.IsNullOrEmpty(prop(host, "mainTitle")) || prop(host, "mainStatus").Contains("Invalid")));
        return host;
    }

    /// <summary>
    /// A missing or null property comes back as "", so wait predicates can call Contains on it
    /// without a null check.
    /// </summary>
    static string prop(DriverHost host, string key)
    {
        object value;
        return host.Properties.TryGetValue(key, out value) ? value?.ToString() ?? "" : "";
    }

    /// <summary>
    /// Booleans in the pod state read back as "True" and "False", which is what the asserts compare
    /// against.
    /// </summary>
    string ac(string pod, string property) => _cloud.Pod(pod)["acState"][property].ToString();

    [Fact]
    public void ConnectReadsThePodAndShowsItOnTheTile()
    {
        var host = start();

        Assert.Equal("Living Room", host.Properties["mainTitle"]);
        // The room is at 72.5°F, and the status shows it rounded to 73°F.
        Assert.Equal("^TOff|73°F", host.Properties["mainStatus"]);
        Assert.Equal("icCoolingDisabled", host.Properties["mainIcon"]);
        Assert.Equal(72.5, host.Properties["currentTemp"]);
        Assert.Equal("Fahrenheit", host.Properties["tempUnits"]);
        Assert.Equal(72, host.Properties["coolF"]);
        Assert.Equal(true, host.Properties["thFV"]);
        Assert.Equal(false, host.Properties["thCV"]);
        Assert.Equal(true, host.Properties["sync"]);
        Assert.Equal("Home - COOL - AUTO", host.Properties["tempTitle"]);
    }

    [Fact]
    public void SyncAndPollReadAChangeMadeElsewhere()
    {
        var host = start();
        // The change is made on the cloud side, so the first tile only shows it after the sync
        // command.
        _cloud.Change("pod0001", "on", true);
        host.Command("sync");
        Assert.Equal("^Cooling|73°F", host.Properties["mainStatus"]);

        // With pollSeconds set, sync is false and the change arrives by polling alone, which is
        // why this waits rather than sending a command.
        var polled = start("pod0002", "pollSeconds=1");
        Assert.Equal(false, polled.Properties["sync"]);
        _cloud.Change("pod0002", "mode", "heat");
        Assert.True(TestSupport.WaitFor(() => prop(polled, "modes") == "heat"));
    }

    [Fact]
    public void OnAndOffSwitchTheAirConditioner()
    {
        var host = start();

        host.Operation("On");
        Assert.Equal("True", ac("pod0001", "on"));
        Assert.Equal("icCheckboxOn", host.Properties["onIcon"]);

        host.Command("off");
        Assert.Equal("False", ac("pod0001", "on"));
        // "Enabled" comes from the connect and is always first.
        Assert.Equal(new[] { "Enabled", "Is On", "Is Off" }, host.Events);
    }

    [Fact]
    public void ModeFromTheOperationOrTheTileList()
    {
        var host = start();
        Assert.Equal(new[] { "Cool", "Heat", "Fan", "Dry", "Auto" }, host.Values("Mode"));

        host.Operation("Mode", "Heat");
        Assert.Equal("heat", ac("pod0001", "mode"));
        Assert.Equal(true, host.Properties["heatenabled"]);

        // The tile list takes the lower-case value; the operation takes the capitalised one.
        host.Property("modes", "dry");
        Assert.Equal("dry", ac("pod0001", "mode"));
        Assert.Equal(true, host.Properties["autoenabled"]);
    }

    [Fact]
    public void FanLevelFromTheOperationOrTheTileList()
    {
        var host = start();

        host.Operation("Fan Mode", "High");
        Assert.Equal("high", ac("pod0001", "fanLevel"));

        host.Property("fanModes", "low");
        Assert.Equal("low", ac("pod0001", "fanLevel"));
        Assert.Equal("low", host.Properties["fanModes"]);
    }

    [Fact]
    public void SwingFromTheOperationOrTheTileList()
    {
        var host = start();

        host.Operation("Swing", "rangeFull");
        Assert.Equal("rangeFull", ac("pod0001", "swing"));

        host.Property("swing", "stopped");
        Assert.Equal("stopped", ac("pod0001", "swing"));
    }

    [Fact]
    public void SetPointInTheUnitOfThePod()
    {
        var fahrenheit = start();
        // The operation name is matched exactly as spelled.
        fahrenheit.Operation("Set Point Farenheit", "75");
        Assert.Equal("75", ac("pod0001", "targetTemperature"));
        fahrenheit.Property("coolF", "68");
        Assert.Equal(68, fahrenheit.Properties["coolF"]);

        var celsius = start("pod0002");
        // A Celsius pod shows one decimal, where Fahrenheit shows whole degrees.
        Assert.Equal("^TOff|19.0°C", celsius.Properties["mainStatus"]);
        Assert.Equal(true, celsius.Properties["thCV"]);
        celsius.Operation("Set Point Celsius", "24");
        Assert.Equal("24", ac("pod0002", "targetTemperature"));
        Assert.Equal(24, celsius.Properties["coolC"]);
    }

    [Fact]
    public void RefusedSetPointLeavesTheTileAsItWas()
    {
        var host = start();

        // The cloud refuses 95, and the tile only moves once the cloud has accepted a value, so
        // both stay at 72.
        host.Operation("Set Point Farenheit", "95");

        Assert.Equal("72", ac("pod0001", "targetTemperature"));
        Assert.Equal(72, host.Properties["coolF"]);
    }

    [Fact]
    public void SmartModeSwitchesClimateReact()
    {
        var host = start();

        host.Command("smarton");
        Assert.True((bool)_cloud.Pod("pod0001")["smartMode"]["enabled"]);
        Assert.Equal("icCheckboxOn", host.Properties["sonIcon"]);

        host.Operation("Smart Mode Off");
        Assert.False((bool)_cloud.Pod("pod0001")["smartMode"]["enabled"]);
        // The on and off icons work as a pair, so after Smart Mode Off it is the off icon that is
        // checked.
        Assert.Equal("icCheckboxOn", host.Properties["soffIcon"]);
    }

    [Fact]
    public void DisableIgnoresControlsAndIsRestoredOnTheNextStart()
    {
        var host = start();
        host.Operation("Disable");
        host.Operation("On");
        host.Operation("Mode", "Heat");

        Assert.Equal("False", ac("pod0001", "on"));
        Assert.Equal("cool", ac("pod0001", "mode"));
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        // Connect replays the saved state, and its event, before the operations.
        Assert.Equal(new[] { "Enabled", "Disabled" }, host.Events);

        // This start uses the same settings directory, so the saved Disabled is replayed and its
        // events begin with "Disabled", not "Enabled".
        var restarted = start();
        Assert.Equal("^Disabled", restarted.Properties["mainStatus"]);
        Assert.Equal(false, restarted.Properties["controls"]);
        restarted.Operation("Enable");
        Assert.Equal(new[] { "Disabled", "Enabled" }, restarted.Events);
        Assert.Equal("^TOff|73°F", restarted.Properties["mainStatus"]);
    }

    [Fact]
    public void RoomTemperatureOutsideTheLimitsRaisesItsEvent()
    {
        // The room starts at 72.5°F, inside 70 to 80, so connecting raises no limit event.
        var host = start("pod0001", "minTemp=70", "maxTemp=80");
        Assert.Equal(new[] { "Enabled" }, host.Events);

        // These temperatures are in Celsius: 20°C is 68°F, below 70, and 28°C is 82.4°F, above 80.
        _cloud.SetRoomTemperature("pod0001", 20);
        host.Command("sync");
        Assert.Equal("Min Temp", host.Events.Last());

        _cloud.SetRoomTemperature("pod0001", 28);
        host.Command("sync");
        Assert.Equal("Max Temp", host.Events.Last());
    }

    [Fact]
    public void PinLocksTheControlsUntilItIsEntered()
    {
        var host = start("pod0001", "initialPin=1234");
        Assert.Equal(true, host.Properties["keypad"]);
        Assert.Equal(false, host.Properties["controls"]);

        TestSupport.Keys(host, "99");
        Assert.Equal("Invalid Pin Code", host.Command("check").Message);
        // Key 10 clears the digits entered so far; without it the right PIN would follow "99".
        host.Command("keypress", "10");
        TestSupport.Keys(host, "1234");
        host.Command("check");

        Assert.Equal(true, host.Properties["controls"]);
        Assert.Equal(false, host.Properties["keypad"]);
    }

    [Theory]
    [InlineData("deviceAPI", "wrong", "^APIInvalid")]
    [InlineData("deviceAPI", "", "^APIInvalid")]
    [InlineData("deviceID", "pod9999", "^DeviceInvalid")]
    [InlineData("deviceID", "", "^DeviceInvalid")]
    public void RefusedKeyOrPodShowsItsError(string key, string value, string message)
    {
        // The empty cases give an empty key or pod, which is refused the same way as a wrong one.
        var host = start("pod0001", key + "=" + value);

        Assert.Equal(message, host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonRed", host.Properties["mainIcon"]);
        Assert.Equal(false, host.Properties["controls"]);
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsPropertiesAndOperations()
    {
        var host = start();
        TestSupport.LicenseOff(host);

        var command = host.Command("on");
        var property = host.Property("modes", "heat");
        // The operation's result is not checked here; the cloud state below shows it was dropped.
        host.Operation("On");

        Assert.Equal(OperationResultCode.Error, command.Result);
        Assert.Equal("License Expired", command.Message);
        Assert.Equal(OperationResultCode.Error, property.Result);
        Assert.Equal("False", ac("pod0001", "on"));
        Assert.Equal("cool", ac("pod0001", "mode"));
        // Nothing after the connect's event means no refused control raised one.
        Assert.Equal(new[] { "Enabled" }, host.Events);
    }
}
