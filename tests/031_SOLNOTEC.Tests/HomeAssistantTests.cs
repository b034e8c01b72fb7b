using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.Device.HomeAssistant;
using Xunit;

public class HomeAssistantTests : IDisposable
{
    /// <summary>
    /// Hosts are not tracked here. Each test disposes its own host at the end.
    /// </summary>
    readonly HomeAssistant _ha = HomeAssistant.Start(0);

    public void Dispose() => _ha.Dispose();

    EntityHost start(string token = HomeAssistant.Token, bool again = false)
    {
        // With again set, the previous settings directory is kept, so the new host loads the tile
        // states saved before it.
        if (!again) ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("031_SOLNOTEC")));
        host.Start(new Dictionary<string, string> { { "url", "127.0.0.1" }, { "port", _ha.Port.ToString() }, { "token", token } });
        return host;
    }

    /// <summary>
    /// Keeper is read by reflection off the platform entity.
    /// </summary>
    static CPLLCHA keeper(EntityHost host) => (CPLLCHA)host.Entity.GetType().GetProperty("Keeper").GetValue(host.Entity);

    static T device<T>(CPLLCHA ha, string id) => (T)ha.Devices.First(d => d.ID == id);

    [Fact]
    public void LinkDiscoversTheEntitiesAndPairsTheirTiles()
    {
        var host = start();
        var ha = keeper(host);
        Assert.Empty(host.Errors);
        // The fake server reports twelve states. Every one is kept, and EntityDB is keyed by
        // entity id.
        Assert.Equal(12, ha.States.Count);
        Assert.True(ha.EntityDB.ContainsKey("sun.sun"));
        // switch.lobby_outlet is typed HAOutlet while switch.garden_pump is HASwitch, so the class
        // is not decided by the domain alone.
        Assert.IsType<HAOutlet>(ha.lookUpState("switch.lobby_outlet"));
        var subs = host.Entity.SubControllers.Select(s => s.ControllerId).ToList();
        Assert.Contains("switch.garden_pump", subs);
        Assert.Contains("person.alex", subs);
        Assert.Contains("sun.sun", subs);
        Assert.Contains("light.kitchen", subs);
        Assert.Contains("lock.front_door", subs);
        Assert.Contains("binary_sensor.back_door", subs);
        host.Dispose();
    }

    [Fact]
    public void AWrongTokenIsRefusedOnTheTokenItem()
    {
        var host = start("wrong");
        // A refused token is reported against the token item of the SOLNOTEC step.
        Assert.Contains("token", host.Errors["SOLNOTEC"].ItemErrors.Keys);
        host.Dispose();
    }

    [Fact]
    public void AStateChangedEventUpdatesTheEntity()
    {
        var host = start();
        var person = device<HAPerson>(keeper(host), "person.alex");
        Assert.True(person.isOn);
        _ha.SetState("person.alex", "not_home");
        // The change arrives as a pushed event, so it is awaited rather than read at once.
        Assert.True(TestSupport.WaitFor(() => !person.isOn));
        host.Dispose();
    }

    [Fact]
    public void ThePairedSwitchTileSwitchesTheEntity()
    {
        var host = start();
        var tile = host.Sub("switch.lobby_outlet");
        tile.Do("enabled");
        // setBu020 switches the entity on and setBu021 switches it off.
        tile.Do("setBu020");
        Assert.Equal("on", (string)_ha.State("switch.lobby_outlet")["state"]);
        tile.Do("setBu021");
        Assert.Equal("off", (string)_ha.State("switch.lobby_outlet")["state"]);
        host.Dispose();
    }

    [Fact]
    public void AnEnabledTileShowsTheEntitysStateFromTheStart()
    {
        var host = start();
        host.Sub("switch.garden_pump").Do("enabled");
        host.Dispose();
        // On restart the saved enabled state is loaded, and the tile shows the entity's state
        // without any new change.
        host = start(again: true);
        Assert.True(TestSupport.WaitFor(() => host.Sub("switch.garden_pump").Prop("mainIcon") == "toggle-switch"));
        host.Dispose();
    }

    [Fact]
    public void ATileEnabledAgainShowsWhatItsEntityDidMeanwhile()
    {
        var host = start();
        var tile = host.Sub("switch.lobby_outlet");
        // While the tile is disabled, its entity still follows the server. Enabling the tile again
        // refreshes it from the entity.
        tile.Do("disabled");
        _ha.SetState("switch.lobby_outlet", "on");
        Assert.True(TestSupport.WaitFor(() => device<HAOutlet>(keeper(host), "switch.lobby_outlet").isOn));
        tile.Do("enabled");
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainIcon") == "toggle-switch"));
        host.Dispose();
    }

    [Fact]
    public void ThePairedLockTileLocksAndUnlocksAndFollowsTheLock()
    {
        var host = start();
        var tile = host.Sub("lock.front_door");
        // bu020 unlocks and bu022 locks. The icon also follows changes made on the server.
        tile.Do("bu020");
        Assert.Equal("unlocked", (string)_ha.State("lock.front_door")["state"]);
        tile.Do("bu022");
        Assert.Equal("locked", (string)_ha.State("lock.front_door")["state"]);
        _ha.SetState("lock.front_door", "unlocked");
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainIcon") == "icLocksOff"));
        host.Dispose();
    }

    [Fact]
    public void ThePairedCoverTileFollowsTheCover()
    {
        var host = start();
        var tile = host.Sub("cover.garage");
        _ha.SetState("cover.garage", "open", new Newtonsoft.Json.Linq.JObject { ["current_position"] = 100 });
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainIcon") == "icShadesOpen"));
        // A current_position of 100 reads as 1.0, so positions are kept as fractions of 100.
        Assert.Equal(1.0, device<HACover>(keeper(host), "cover.garage").position);
        // A plain closed state without attributes still shows the closed icon.
        _ha.SetState("cover.garage", "closed");
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainIcon") == "icShadesClosed"));
        host.Dispose();
    }

    [Fact]
    public void ThePairedBinarySensorTileFollowsTheSensor()
    {
        var host = start();
        var tile = host.Sub("binary_sensor.back_door");
        Assert.Equal("Clear", tile.Prop("mainStatus"));
        _ha.SetState("binary_sensor.back_door", "on");
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainStatus") == "Detected"));
        host.Dispose();
    }

    [Fact]
    public void SwitchOutletAndInputBooleanPostToTheirDomains()
    {
        var host = start();
        var ha = keeper(host);
        // Toggle ends with the pump off, so it starts on. input_boolean goes through the outlet
        // call.
        device<HASwitch>(ha, "switch.garden_pump").SwitchToggle();
        device<HAInputBoolean>(ha, "input_boolean.guest_mode").OutletOn();
        Assert.Equal("off", (string)_ha.State("switch.garden_pump")["state"]);
        Assert.Equal("on", (string)_ha.State("input_boolean.guest_mode")["state"]);
        host.Dispose();
    }

    [Fact]
    public void LightCoverFanLockAndButtonCallTheirServices()
    {
        var host = start();
        var ha = keeper(host);
        device<HALight>(ha, "light.kitchen").setOff();
        device<HACover>(ha, "cover.garage").setOpen();
        device<HAFan>(ha, "fan.ceiling").setFanOff();
        device<HALock>(ha, "lock.front_door").setOpen();
        device<HAButton>(ha, "button.doorbell").setPress();
        Assert.Equal("off", (string)_ha.State("light.kitchen")["state"]);
        Assert.Equal("open", (string)_ha.State("cover.garage")["state"]);
        Assert.Equal("off", (string)_ha.State("fan.ceiling")["state"]);
        Assert.Equal("unlocked", (string)_ha.State("lock.front_door")["state"]);
        // A button has no state to read back, so only the service call is checked.
        Assert.Contains(_ha.Calls, c => c.StartsWith("button/press"));
        host.Dispose();
    }

    [Fact]
    public void TheButtonTileRaisesPressedOnlyForAPress()
    {
        var host = start();
        var tile = host.Sub("button.doorbell");
        // Apply and enable raise no cePressed. Only an explicit press does.
        tile.Apply();
        tile.Do("enabled");
        Assert.DoesNotContain(tile.Events, e => e.StartsWith("cePressed"));
        tile.Do("buttonPress");
        Assert.Single(tile.Events, e => e.StartsWith("cePressed"));
        host.Dispose();
    }

    [Fact]
    public void FanStepsComeFromPercentageStep()
    {
        var host = start();
        var fan = device<HAFan>(keeper(host), "fan.ceiling");
        // The fake fan's percentage step gives three steps, and its current percentage falls in
        // step 1.
        Assert.Equal(3, fan.speedSteps);
        Assert.Equal(1, fan.speedCurrentStep);
        host.Dispose();
    }
    [Fact]
    public void ThePairedFanTileSetsTheSpeedInSteps()
    {
        var host = start();
        var tile = host.Sub("fan.ceiling");
        tile.Do("enabled");
        tile.Do("sl020", new Dictionary<string, string> { ["Fan Speed"] = "2" });
        // Step 2 of 3 posts 66, not 67, so the fraction of 2 × 100 / 3 is dropped.
        Assert.Equal(66, (int)_ha.State("fan.ceiling")["attributes"]["percentage"]);
        host.Dispose();
    }

    [Fact]
    public void ThePersonTileFollowsThePerson()
    {
        // The state is set before start, so the tile begins not home.
        _ha.SetState("person.alex", "not_home");
        var host = start();
        var tile = host.Sub("person.alex");
        tile.Do("enabled");
        _ha.SetState("person.alex", "home");
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainIcon") == "toggle-switch"));
        host.Dispose();
    }

    [Fact]
    public void TheSunTileFiresATriggerOncePastItsAzimuthAndElevation()
    {
        _ha.SetState("sun.sun", "below_horizon", new Newtonsoft.Json.Linq.JObject { ["azimuth"] = 80.0, ["elevation"] = -5.0 });
        var host = start();
        var tile = host.Sub("sun.sun");
        // e1 is name|azimuth|elevation. "morning" fires once the sun is past azimuth 90 and above
        // elevation 10.
        tile.Set("e1", "morning|90|10");
        tile.Apply();
        _ha.SetState("sun.sun", "above_horizon", new Newtonsoft.Json.Linq.JObject { ["azimuth"] = 95.0, ["elevation"] = 12.0 });
        Assert.True(TestSupport.WaitFor(() => tile.Events.Contains("t1: morning")));
        // Above the horizon, codeEnabled reads DAY.
        Assert.Equal("DAY", tile.Prop("codeEnabled"));
        _ha.SetState("sun.sun", "above_horizon", new Newtonsoft.Json.Linq.JObject { ["azimuth"] = 100.0, ["elevation"] = 14.0 });
        // This leaves time for the second update to fire again. The trigger must still have fired
        // only once.
        Thread.Sleep(300);
        Assert.Single(tile.Events, e => e == "t1: morning");
        host.Dispose();
    }

    [Fact]
    public void TheSunTileFiresASettingTriggerOnlyBelowItsNegativeElevation()
    {
        _ha.SetState("sun.sun", "above_horizon", new Newtonsoft.Json.Linq.JObject { ["azimuth"] = 190.0, ["elevation"] = 10.0 });
        var host = start();
        var tile = host.Sub("sun.sun");
        // With a negative elevation, the trigger waits for the sun to drop below -6. Being past
        // azimuth 200 at elevation 3 is not enough.
        tile.Set("e1", "dusk|200|-6");
        tile.Apply();
        _ha.SetState("sun.sun", "below_horizon", new Newtonsoft.Json.Linq.JObject { ["azimuth"] = 210.0, ["elevation"] = 3.0 });
        Assert.True(TestSupport.WaitFor(() => tile.Prop("codeEnabled") == "NIGHT"));
        Thread.Sleep(300);
        Assert.DoesNotContain("t1: dusk", tile.Events);
        _ha.SetState("sun.sun", "below_horizon", new Newtonsoft.Json.Linq.JObject { ["azimuth"] = 220.0, ["elevation"] = -7.0 });
        Assert.True(TestSupport.WaitFor(() => tile.Events.Contains("t1: dusk")));
        host.Dispose();
    }
    [Fact]
    public void AServerThatIsNotThereIsRefusedOnTheUrlItem()
    {
        // Binding to port 0 and stopping again yields a local port that nothing listens on.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("031_SOLNOTEC")));
        host.Start(new Dictionary<string, string> { { "url", "127.0.0.1" }, { "port", port.ToString() }, { "token", HomeAssistant.Token } });
        Assert.Contains("url", host.Errors["SOLNOTEC"].ItemErrors.Keys);
        host.Dispose();
    }

    [Fact]
    public void ThePairedLightTileShowsAndSetsTheLevelAndHue()
    {
        var host = start();
        var light = host.Sub("light.kitchen");
        // A brightness of 128 out of 255 shows as level 128/255.
        Assert.Equal(128 / 255.0, double.Parse(light.Prop("lightDimmer:level")), 3);
        light.Do("lightDimmer:setLevel", new Dictionary<string, string> { ["level"] = "0.25", ["transitionTime"] = "0" });
        // 0.25 × 255 = 63.75, which reaches the server as 64.
        Assert.Equal(64, (int)_ha.State("light.kitchen")["attributes"]["brightness"]);
        // The round-trip format keeps the full value of 1/3, which becomes hue 120 degrees.
        light.Do("lightColor:setHue", new Dictionary<string, string> { ["level"] = (1 / 3.0).ToString("R"), ["transitionTime"] = "0" });
        Assert.Equal(120, (int)_ha.State("light.kitchen")["attributes"]["hs_color"][0]);
        host.Dispose();
    }

    [Fact]
    public void SettingTheColourWithoutAnIntensityKeepsTheLevel()
    {
        var host = start();
        var light = host.Sub("light.kitchen");
        light.Do("lightTunable:setLevels", new Dictionary<string, string> { ["hue"] = (1 / 3.0).ToString("R"), ["saturation"] = "0.5" });
        Assert.Equal(120, (int)_ha.State("light.kitchen")["attributes"]["hs_color"][0]);
        // Brightness stays at its starting 128 because no intensity was given.
        Assert.Equal(128, (int)_ha.State("light.kitchen")["attributes"]["brightness"]);
        host.Dispose();
    }

    [Fact]
    public void WebsocketDiagnosticsAnswerThroughOnMessageReceived()
    {
        var host = start();
        var ha = keeper(host);
        var messages = new List<string>();
        ha.onMessageReceived += m => { lock (messages) messages.Add(m); };
        // The configuration answer comes over the websocket and is raised through
        // onMessageReceived.
        ha.getWSConfig();
        Assert.True(TestSupport.WaitFor(() => { lock (messages) return messages.Any(m => m.Contains("location_name")); }));
        // filterStates matches by id prefix.
        Assert.Equal("sun.sun", ha.filterStates("sun.")[0].ID);
        host.Dispose();
    }
}
