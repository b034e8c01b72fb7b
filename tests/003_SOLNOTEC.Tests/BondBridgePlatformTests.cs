/*
 * Runs the 003_SOLNOTEC platform driver in an EntityHost against the bridge from BondBridge.Start
 * and checks both sides: what the bridge received, as "device action body" lines, and what the
 * paired child entities show. Each test calls start, which points the driver at the bridge's port
 * with a token. It can then select a child and act on it with Do, Set and Apply. Pushed state is
 * tested by calling StartBpup before start, waiting for the bridge to report a keep-alive, and
 * then changing a device through the bridge's HTTP API with remote. The test then reads the
 * child's properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.License;
using Xunit;

// One class: the tests share the bridge's BPUP port (30007), so they run one after another.
public class BondBridgePlatformTests : System.IDisposable
{
    /// <summary>
    /// xunit builds a new instance for each test, so every test gets a bridge of its own, which
    /// Dispose stops.
    /// </summary>
    readonly BondBridge bridge = BondBridge.Start();
    /// <summary>
    /// Set only by start. It stays null if a test fails before start assigns it.
    /// </summary>
    EntityHost host;
    /// <summary>
    /// The child chosen by select. Do, Prop, Set, Apply and Ui in the tests act on it.
    /// </summary>
    EntityHost device;

    public void Dispose()
    {
        // The null check covers a test that never reached the assignment in start.
        host?.Dispose();
        bridge.Dispose();
    }

    EntityHost start(string token = null)
    {
        // Gives each run a settings directory of its own. This must be set before the EntityHost
        // is built.
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("003_SOLNOTEC")));
        // A null token means the bridge's real one. AWrongTokenRefusesStep1AndPairsNothing passes
        // any other string to force the Step1 error.
        host.Start(new Dictionary<string, string>
        {
            { "CommunicationSettings.IpAddress", "127.0.0.1:" + bridge.Port },
            { "CommunicationSettings.Token", token ?? bridge.Token }
        });
        return host;
    }

    /// <summary>
    /// The ids of the paired children, such as "cf000001", "cf000001.light" or "gf000001".
    /// </summary>
    IEnumerable<string> entities => host.Children.Keys;

    /// <summary>The paired device the next calls address.</summary>
    void select(string id) => device = host.Children[id];

    /// <summary>
    /// Reads the bridge's own record of a device under the same lock the test takes on
    /// bridge.Devices when it edits it, so a read does not meet a change mid-way.
    /// </summary>
    int state(string device, string key) { lock (bridge.Devices) return bridge.Devices[device].State[key]; }

    /// <summary>
    /// Polls with TestSupport.WaitFor rather than reading once, because the bridge applies commands
    /// on its own threads.
    /// </summary>
    bool stateIs(string device, string key, int value) => TestSupport.WaitFor(() => state(device, key) == value);

    /// <summary>
    /// Matches by prefix, so received("ss000001 TurnOn") accepts that line with or without a body
    /// after it.
    /// </summary>
    bool received(string line) => TestSupport.WaitFor(() => bridge.Received.Any(r => r.StartsWith(line)));

    /// <summary>Changes a device on the bridge as its own remote would (the platform learns of it only by BPUP).</summary>
    void remote(string device, string action, string body = "{}")
    {
        using (var http = new HttpClient())
        {
            // The URL is the bridge URL plus "v2/devices/{id}/actions/{action}", for example
            // ".../v2/devices/ss000001/actions/TurnOn". The body defaults to "{}".
            var request = new HttpRequestMessage(HttpMethod.Put, bridge.Url + "v2/devices/" + device + "/actions/" + action)
                { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            request.Headers.Add("Bond-Token", bridge.Token);
            // Blocks until the bridge has answered, so the change has been made before the test
            // starts waiting for the push.
            http.SendAsync(request).Wait();
        }
    }

    [Fact]
    public void ConfigurationLinksTheBridgeOnStep1()
    {
        start();
        Assert.Empty(host.Errors);
        Assert.Contains(host.Configuration.OrderedSteps(), s => s.StepId == "Step1" && s.Items.Contains("CommunicationSettings.IpAddress") && s.Items.Contains("CommunicationSettings.Token"));
        Assert.Contains("cf000001", entities);
    }

    [Fact]
    public void AWrongTokenRefusesStep1AndPairsNothing()
    {
        start("not-the-token");
        Assert.Equal("Invalid Token", host.Errors["Step1"].Message);
        Assert.Empty(entities);
    }

    [Fact]
    public void EachDeviceOfAKnownTypeIsPairedByItsType()
    {
        start();
        var kinds = host.Children.ToDictionary(c => c.Key, c => c.Value.Entity.GetType().Name);
        // Each prefix pairs as its own entity type: cf fan, lt light, ss outlet, fp fireplace, ms
        // shade.
        Assert.Equal("CPLLCSDKPairedFan", kinds["cf000001"]);
        Assert.Equal("CPLLCSDKPairedLight", kinds["lt000001"]);
        Assert.Equal("CPLLCSDKPairedOutlet", kinds["ss000001"]);
        Assert.Equal("CPLLCSDKPairedFirePlace", kinds["fp000001"]);
        Assert.Equal("CPLLCSDKPairedShade", kinds["ms000001"]);
        // Ids that are not eight characters are no devices to the bridge's list.
        Assert.DoesNotContain("fp01", entities);
    }

    [Fact]
    public void AGroupIsPairedAsOneDeviceAndDrivesEachMember()
    {
        start();
        select("gf000001");
        // One setBu010 on the group leads to a single TurnOn line for gf000001, yet both member
        // fans end with power 1.
        device.Do("setBu010");
        Assert.True(received("gf000001 TurnOn"));
        Assert.True(stateIs("cf000001", "power", 1));
        Assert.True(stateIs("cf000002", "power", 1));
    }

    [Fact]
    public void AFansLightIsALightOfItsOwn()
    {
        start();
        select("cf000001.light");
        // Level is a fraction, and the argument sent is a percentage: 0.4 becomes SetBrightness
        // 40.
        device.Do("lightDimmer:setLevel", new Dictionary<string, string> { { "level", "0.4" }, { "transitionTime", "0" } });
        Assert.True(received("cf000001 SetBrightness {\"argument\":40}"));
        Assert.True(stateIs("cf000001", "light", 1));
    }

    [Fact]
    public void AFansUpLightTurnsOffByItselfNotByTogglingTheLight()
    {
        // The up-light actions are added before start so that they are already on the fan when the
        // driver pairs it. The child cf000001.uplight is then present.
        lock (bridge.Devices) bridge.Devices["cf000001"].Actions.AddRange(new[] { "TurnUpLightOn", "TurnUpLightOff", "SetUpLightBrightness" });
        start();
        select("cf000001.uplight");
        device.Do("lightDimmer:setLevel", new Dictionary<string, string> { { "level", "0" }, { "transitionTime", "0" } });
        Assert.True(received("cf000001 TurnUpLightOff"), string.Join("|", bridge.Received));
        // A level of 0 must send TurnUpLightOff and leave the fan's main "light" state at 0, not
        // toggle it.
        Assert.Equal(0, state("cf000001", "light"));
    }

    [Fact]
    public void PushedStateReachesThePairedDevice()
    {
        bridge.StartBpup();
        start();
        // Waits for this id among the bridge's keep-alives, so the push channel is running before
        // the remote change.
        Assert.True(TestSupport.WaitFor(() => bridge.KeepAlives.Contains("09874bda-b3d0-40f3-8770-289c5be4f6b3")));
        select("ss000001");
        var off = device.Prop("mainStatus");
        remote("ss000001", "TurnOn");
        // Compares against the value read before the change, so the test does not depend on the
        // exact text shown for on.
        Assert.True(TestSupport.WaitFor(() => device.Prop("mainStatus") != off), "status stayed " + off);
    }

    [Fact]
    public void ASwitchIsAnOutletThatTurnsOnAndOff()
    {
        start();
        select("ss000001");
        device.Do("bu020");
        Assert.True(received("ss000001 TurnOn"));
        device.Do("bu021");
        Assert.True(received("ss000001 TurnOff"));
        Assert.True(stateIs("ss000001", "power", 0));
    }

    [Fact]
    public void TheFanSwitchesSetsItsSpeedAndBreeze()
    {
        start();
        select("cf000001");
        device.Do("setBu010");
        // The parameter is named "Fan Speed" for sl020, and 4 is checked as the bridge's speed
        // state.
        device.Do("sl020", new Dictionary<string, string> { { "Fan Speed", "4" } });
        device.Do("swacWhooshOn");
        Assert.True(received("cf000001 BreezeOn"));
        Assert.True(received("cf000001 TurnOn"));
        Assert.True(stateIs("cf000001", "power", 1));
        Assert.True(stateIs("cf000001", "speed", 4));
        Assert.True(stateIs("cf000001", "breeze_mode", 1));
        Assert.Equal("^On", device.Prop("mainStatus"));
    }

    [Fact]
    public void TheFanReversesSetsItsBreezeSpeedAndItsLight()
    {
        start();
        select("cf000001");
        device.Do("tw045On");
        device.Do("setSl030N", new Dictionary<string, string> { { "value", "30" } });
        device.Do("setTs070N", new Dictionary<string, string> { { "value", "60" } });
        Assert.True(received("cf000001 SetDirection {\"argument\":-1}"));
        Assert.True(received("cf000001 SetBreeze {\"argument\":[1,30,50]}"));
        Assert.True(received("cf000001 SetBrightness {\"argument\":60}"));
    }

    [Fact]
    public void TheFansViewAndControlsShowUntilAPinLocksThem()
    {
        start();
        select("cf000001");
        Assert.Contains("visible=\"{sl020V}\"", device.Ui());
        // The five props are read in order: controls, sl020V, tw045V and ts070V show, and pin020V
        // is hidden until a PIN is set.
        Assert.Equal(new[] { "True", "True", "True", "True", "False" }, new[] { "controls", "sl020V", "tw045V", "ts070V", "pin020V" }.Select(device.Prop));
        // Set changes a setting and Apply puts it into effect. After a PIN the controls hide and
        // the PIN view shows.
        device.Set("uiInitialPin", "1357");
        device.Apply();
        Assert.Equal("False", device.Prop("controls"));
        Assert.Equal("True", device.Prop("pin020V"));
    }

    [Fact]
    public void TheLightLevelCommandSetsTheLight()
    {
        start();
        select("cf000001");
        device.Do("ts070", new Dictionary<string, string> { { "Percent", "70" } });
        Assert.True(received("cf000001 SetBrightness {\"argument\":70}"));
    }

    [Fact]
    public void AFanWithoutBreezeStillReportsItsStateAfterSetSpeed()
    {
        bridge.StartBpup();
        start();
        Assert.True(TestSupport.WaitFor(() => bridge.KeepAlives.Count > 0));
        select("cf000002");
        // cf000002 is the fan without breeze in this test's name. After a remote SetSpeed, its
        // status must still become "^On".
        remote("cf000002", "SetSpeed", "{\"argument\":2}");
        Assert.True(TestSupport.WaitFor(() => device.Prop("mainStatus") == "^On"), device.Prop("mainStatus"));
    }

    [Fact]
    public void TheFireplaceTurnsOnAndOff()
    {
        start();
        select("fp000001");
        device.Do("bu031");
        Assert.True(received("fp000001 TurnOn"));
        Assert.True(stateIs("fp000001", "power", 1));
        device.Do("bu032");
        Assert.True(received("fp000001 TurnOff"));
    }

    [Fact]
    public void TheFireplaceSetsItsFlameItsFanAndItsLight()
    {
        start();
        select("fp000001");
        // Flame Height 30 is sent as SetFlame 30 and also shows on the sl035N prop.
        device.Do("sl035", new Dictionary<string, string> { { "Flame Height", "30" } });
        device.Do("bu036");
        device.Do("bu037");
        device.Do("bu040");
        // Fan Speed 70 on sl045 ends as an fpfan_speed state of 70 at the bridge.
        device.Do("sl045", new Dictionary<string, string> { { "Fan Speed", "70" } });
        device.Do("setTs070N", new Dictionary<string, string> { { "value", "40" } });
        Assert.True(received("fp000001 SetBrightness {\"argument\":40}"));
        Assert.True(received("fp000001 SetFlame {\"argument\":30}"));
        Assert.True(received("fp000001 IncreaseFlame {\"argument\":1}"));
        Assert.True(received("fp000001 DecreaseFlame {\"argument\":1}"));
        Assert.True(received("fp000001 TurnFpFanOn"));
        Assert.True(stateIs("fp000001", "fpfan_speed", 70));
        Assert.Equal("30", device.Prop("sl035N"));
    }

    [Fact]
    public void CommandsSentBackToBackAllReachTheBridge()
    {
        // Each command's pushed state comes back while the next one runs (about one pair in three lost a value).
        bridge.StartBpup();
        start();
        Assert.True(TestSupport.WaitFor(() => bridge.KeepAlives.Count > 0));
        select("fp000001");
        device.Do("bu040");
        // Each round i sends fan speed 20+i and brightness 60+i. Over 20 rounds that is 21..40 and
        // 61..80, and every one of the 40 values is then checked.
        for (int i = 1; i <= 20; i++)
        {
            device.Do("setSl045N", new Dictionary<string, string> { { "value", (20 + i).ToString() } });
            device.Do("setTs070N", new Dictionary<string, string> { { "value", (60 + i).ToString() } });
        }
        for (int i = 1; i <= 20; i++)
        {
            Assert.True(received("fp000001 SetFpFan {\"argument\":" + (20 + i) + "}"), string.Join("|", bridge.Received));
            Assert.True(received("fp000001 SetBrightness {\"argument\":" + (60 + i) + "}"), string.Join("|", bridge.Received));
        }
    }

    [Fact]
    public void AFireplacesPushedStateReachesItsTileAndGoesNoFurther()
    {
        bridge.StartBpup();
        start();
        Assert.True(TestSupport.WaitFor(() => bridge.KeepAlives.Count > 0));
        select("fp000001");
        remote("fp000001", "SetFlame", "{\"argument\":80}");
        remote("fp000001", "TurnOn");
        Assert.True(TestSupport.WaitFor(() => device.Prop("sl035N") == "80" && device.Prop("mainStatus") == "On"));
        // Gives the driver time to send anything wrong after the push has arrived.
        System.Threading.Thread.Sleep(300);
        // Only the two remote actions may appear for fp000001. Any further line would mean the
        // driver sent a command back to the bridge after the pushed state.
        Assert.True(2 == bridge.Received.Count(r => r.StartsWith("fp000001")), string.Join("|", bridge.Received));
    }

    [Fact]
    public void TheLightDimsAndTurnsOff()
    {
        start();
        select("lt000001");
        device.Do("lightDimmer:setLevel", new Dictionary<string, string> { { "level", "0.25" }, { "transitionTime", "0" } });
        Assert.True(received("lt000001 SetBrightness {\"argument\":25}"));
        Assert.True(stateIs("lt000001", "brightness", 25));
        device.Do("lightDimmer:setLevel", new Dictionary<string, string> { { "level", "0" }, { "transitionTime", "0" } });
        // A level of 0 sends TurnLightOff rather than SetBrightness 0.
        Assert.True(received("lt000001 TurnLightOff"));
    }

    [Fact]
    public void TheShadeOpensStopsAndCloses()
    {
        start();
        select("ms000001");
        device.Do("bu020");
        device.Do("bu021");
        device.Do("bu022");
        Assert.True(received("ms000001 Close"));
        // Open and Hold are only checked as present once Close has arrived, since Close is the
        // last of the three sent.
        Assert.Contains(bridge.Received, r => r.StartsWith("ms000001 Open"));
        Assert.Contains(bridge.Received, r => r.StartsWith("ms000001 Hold"));
    }

    [Fact]
    public void TheShadeMovesToAPositionTiltsAndGoesToItsFavourite()
    {
        start();
        select("ms000001");
        device.Do("setSl050N", new Dictionary<string, string> { { "value", "25" } });
        device.Do("setSl055N", new Dictionary<string, string> { { "value", "50" } });
        device.Do("bu060");
        // The position is sent inverted: slider 25 becomes 100 − 25 = 75.
        Assert.True(received("ms000001 SetPosition {\"argument\":75}"));
        Assert.True(received("ms000001 SetTiltPosition {\"argument\":45}"));
        Assert.True(received("ms000001 Preset"));
    }

    [Fact]
    public void AShadesPushedStateReachesItsTile()
    {
        bridge.StartBpup();
        start();
        Assert.True(TestSupport.WaitFor(() => bridge.KeepAlives.Count > 0));
        select("ms000001");
        remote("ms000001", "Preset");
        // Preset as sent by the remote must show as OPENED with 50 on sl050N.
        Assert.True(TestSupport.WaitFor(() => device.Prop("mainStatus") == "OPENED" && device.Prop("sl050N") == "50"),
            device.Prop("mainStatus") + " " + device.Prop("sl050N"));
    }

    [Fact]
    public void ALapsedLicenceStopsThePairedDevices()
    {
        start();
        // The licence key is read by reflection from the entity's _license property, which may be
        // non-public.
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(host.Entity);
        license.isLicensed = false;
        // Setting isLicensed to false and calling onLicensed puts the driver into its unlicensed
        // state.
        license.onLicensed();
        select("cf000001");
        device.Do("setBu010");
        Assert.True(stateIs("cf000001", "power", 0));
        // With no licence the command must not reach the bridge at all, and the fan's power stays
        // 0.
        Assert.DoesNotContain(bridge.Received, r => r.StartsWith("cf000001 TurnOn"));
    }
}
