using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using Newtonsoft.Json.Linq;
using SOLNOTEC.License;
using Xunit;

public class SensiboPlatformTests : IDisposable
{
    readonly SensiboCloud _cloud = SensiboCloud.Start(0);
    readonly List<EntityHost> _hosts = new List<EntityHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _cloud.Dispose();
    }

    EntityHost start(string key = null, string value = null)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        // The cloud URL is given without its trailing slash.
        var items = new Dictionary<string, string> { ["cloudUrl"] = _cloud.Url.TrimEnd('/'), ["apiToken"] = SensiboCloud.ApiKey };
        if (key != null) items[key] = value;
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("038_SOLNOTEC")));
        _hosts.Add(host);
        host.Start(items);
        return host;
    }

    /// <summary>
    /// This reads the pod's acState as the fake cloud holds it, so it shows what the commands
    /// actually sent.
    /// </summary>
    JToken ac(string pod) => _cloud.Pod(pod)["acState"];

    /// <summary>
    /// The result of the wait is asserted, so a timeout fails the test instead of being ignored.
    /// </summary>
    static void until(Func<bool> condition) => Assert.True(TestSupport.WaitFor(condition));

    [Fact]
    public void ApplyWithTheKeyPairsEveryPodAsAnHvacDevice()
    {
        var host = start();

        Assert.Equal(new[] { "pod0001", "pod0002" }, host.Children.Keys.OrderBy(k => k));
        Assert.Contains("pod0001={UxCategory:Hvac Name:Living Room Manufacturer:Sensibo Model:Home", host.Prop("platform:managedDevices"));
        var pod = host.Children["pod0001"];
        Assert.Equal("Living Room", pod.Prop("mainTitle"));
        Assert.Equal("[Off=Off, Cool=Cool, Heat=Heat, Fan=Fan, Dry=Dry, Auto=Auto]", pod.Prop("101ddAvail"));
        Assert.Equal("[Stopped=Stopped, RangeFull=RangeFull]", pod.Prop("103ddAvail"));
        Assert.Equal("61..86 step 1", pod.Prop("100thRH"));
        // The two pods report different setpoint ranges, so each range must come from its own pod.
        Assert.Equal("16..31 step 1", host.Children["pod0002"].Prop("100thRH"));
        Assert.Contains("101ddEnable", pod.Ui());
        Assert.Equal("True", pod.Prop("101ddEnable"));
    }

    [Theory]
    [InlineData("wrong")]
    [InlineData("")]
    public void AWrongOrEmptyKeyIsRefusedAndPairsNothing(string key)
    {
        var host = start("apiToken", key);

        // An empty key is refused with the same message as a wrong one.
        Assert.Equal("Invalid API Token", host.Errors["SOLNOTEC"].ItemErrors["apiToken"]);
        Assert.Empty(host.Children);
    }

    [Fact]
    public void PollingReadsThePodsAgainAndShowsTheirState()
    {
        var host = start("pollingEnabled", "true");
        // Polling is switched on at start, then the interval is set to 1 second and applied.
        host.Set("pollingSeconds", "1");
        host.Apply();
        var pod = host.Children["pod0001"];

        _cloud.Change("pod0001", "on", true);
        _cloud.Change("pod0001", "mode", "heat");
        _cloud.SetRoomTemperature("pod0001", 25);

        until(() => pod.Prop("101ddValue") == "Heat");
        // The room temperature of 25 is shown as 77, since 25 × 9/5 + 32 = 77.
        Assert.Equal("77", pod.Prop("100thValue"));
    }

    [Fact]
    public void ModeOffPowersThePodDownInItsModeAndAnotherModePowersItOn()
    {
        _cloud.Change("pod0001", "on", true);
        _cloud.Change("pod0001", "mode", "heat");
        var pod = start().Children["pod0001"];

        pod.Do("dd101", new Dictionary<string, string> { ["Mode"] = "Off" });
        Assert.False((bool)ac("pod0001")["on"]);
        // Switching off keeps the cloud's mode at heat, so only the on flag changes.
        Assert.Equal("heat", (string)ac("pod0001")["mode"]);

        pod.Do("dd101", new Dictionary<string, string> { ["Mode"] = "Cool" });
        Assert.True((bool)ac("pod0001")["on"]);
        Assert.Equal("cool", (string)ac("pod0001")["mode"]);
    }

    [Fact]
    public void ASetpointOnAPodThatIsOffTurnsItOnInTheModeItLastRan()
    {
        var pod = start().Children["pod0001"];

        // The pod starts off. A setpoint alone must turn it on in its last mode, cool.
        pod.Do("set100thAuto", new Dictionary<string, string> { ["value"] = "70" });

        Assert.Equal(70, (int)ac("pod0001")["targetTemperature"]);
        Assert.True((bool)ac("pod0001")["on"]);
        Assert.Equal("cool", (string)ac("pod0001")["mode"]);
    }

    [Fact]
    public void ACommandAfterAnotherKeepsWhatTheFirstChanged()
    {
        var pod = start().Children["pod0001"];

        pod.Do("dd101", new Dictionary<string, string> { ["Mode"] = "Heat" });
        pod.Do("dd102", new Dictionary<string, string> { ["Fan Mode"] = "High" });
        pod.Do("set100thAuto", new Dictionary<string, string> { ["value"] = "68" });

        // Each command builds on the state the one before it sent, not on defaults.
        Assert.Equal("heat", (string)ac("pod0001")["mode"]);
        Assert.Equal("high", (string)ac("pod0001")["fanLevel"]);
        Assert.Equal(68, (int)ac("pod0001")["targetTemperature"]);
    }

    [Fact]
    public void FanLevelIsSentAsTheCloudsKey()
    {
        start().Children["pod0002"].Do("dd102", new Dictionary<string, string> { ["Fan Mode"] = "High" });

        Assert.Equal("high", (string)ac("pod0002")["fanLevel"]);
    }

    [Fact]
    public void SwingIsSentAsTheCloudsKey()
    {
        start().Children["pod0002"].Do("dd103", new Dictionary<string, string> { ["Swing"] = "RangeFull" });

        // "RangeFull" is sent with a lower-case first letter, just as "High" is sent as "high".
        Assert.Equal("rangeFull", (string)ac("pod0002")["swing"]);
    }

    [Fact]
    public void ClimateReactIsSwitchedOnAndOff()
    {
        var pod = start().Children["pod0001"];

        pod.Do("dd104", new Dictionary<string, string> { ["Smart"] = "On" });
        Assert.True((bool)_cloud.Pod("pod0001")["smartMode"]["enabled"]);
        pod.Do("dd104", new Dictionary<string, string> { ["Smart"] = "Off" });
        Assert.False((bool)_cloud.Pod("pod0001")["smartMode"]["enabled"]);
    }

    [Fact]
    public void TheFirstSyncAfterACommandIsSkipped()
    {
        var pod = start().Children["pod0001"];
        pod.Do("dd102", new Dictionary<string, string> { ["Fan Mode"] = "Low" });
        _cloud.Change("pod0001", "on", true);
        _cloud.Change("pod0001", "mode", "dry");

        // This first sync after the fan command is skipped and still shows Off. Only the second
        // one reads Dry from the cloud.
        pod.Do("setBu105");
        Assert.Equal("Off", pod.Prop("101ddValue"));
        pod.Do("setBu105");
        Assert.Equal("Dry", pod.Prop("101ddValue"));
    }

    [Fact]
    public void AfterAnotherApplyThePairedPodsStillTakeCommandsAndUpdates()
    {
        var host = start();
        host.Apply();
        var pod = host.Children["pod0001"];

        pod.Do("dd103", new Dictionary<string, string> { ["Swing"] = "RangeFull" });
        Assert.Equal("rangeFull", (string)ac("pod0001")["swing"]);
        // It takes two syncs, because the first one after the swing command is skipped.
        pod.Do("setBu105");
        pod.Do("setBu105");
        Assert.Equal("RangeFull", pod.Prop("103ddValue"));
    }

    [Fact]
    public void AnExpiredLicenceStopsThePodsCommands()
    {
        var host = start();
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        license.isLicensed = false;
        license.onLicensed();

        host.Children["pod0001"].Do("set100thAuto", new Dictionary<string, string> { ["value"] = "65" });

        // The pod keeps the 72 it started with, so the setpoint never reached the cloud.
        Assert.Equal(72, (int)ac("pod0001")["targetTemperature"]);
    }
}
