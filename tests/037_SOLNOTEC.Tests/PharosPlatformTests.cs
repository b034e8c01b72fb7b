using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using Xunit;

public class PharosPlatformTests : IDisposable
{
    readonly PharosController controller = PharosController.Start();

    public void Dispose() => controller.Dispose();

    /// <summary>
    /// The default is the correct password. Only the refusal test passes another one.
    /// </summary>
    EntityHost start(string password = PharosController.Password)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("037_SOLNOTEC")));
        host.Start(new Dictionary<string, string>
        {
            { "_Host_", "127.0.0.1" }, { "_Port_", controller.Port.ToString() },
            { "_Username_", PharosController.User }, { "_Password_", password },
            { "useGroups", "true" }, { "useScenes", "true" }, { "useTimelines", "true" }, { "useTriggers", "true" }
        });
        return host;
    }

    /// <summary>
    /// Each "key=value" is split at '='. A value holding another '=' would be cut short, and a
    /// repeated key makes ToDictionary throw.
    /// </summary>
    static Dictionary<string, string> args(params string[] pairs) =>
        pairs.Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);

    [Fact]
    public void LinkLogsInAndPairsEveryFixtureGroupSceneTimelineAndTrigger()
    {
        var host = start();
        Assert.Empty(host.Errors);
        // Ordinal order puts the fixture ids "1" and "2" before the letters, so the whole list is
        // compared however it was paired.
        Assert.Equal(new[] { "1", "2", "group1", "scene1", "scene2", "scene3", "timeline1", "timeline2", "trigger1", "trigger2" },
            host.Entity.SubControllers.Select(s => s.ControllerId).OrderBy(s => s, StringComparer.Ordinal));
        Assert.Equal(new[] { 1, 2 }, controller.AddedFixtures);
        // Logging in must be the very first request sent to the controller.
        Assert.StartsWith("POST pharos/api/v1/authentication/user", controller.Received[0]);
    }

    [Fact]
    public void LicenceClientAsksUnderThePartsOwnNameAndLicenceId()
    {
        var host = start();
        // The property is read from CPLLCSDKPlatform because reflection on the derived type does
        // not return a base type's private members.
        var license = typeof(SOLNOTEC.SDK.Platform.CPLLCSDKPlatform).GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        Func<string, object> member = name => license.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(license);
        Assert.Equal("037_SOLNOTEC", member("_sku"));
        Assert.Equal("pharos", member("_id"));
    }

    [Fact]
    public void AWrongPasswordRefusesTheStepAndPairsNothing()
    {
        var host = start("wrong");
        Assert.Contains("username", host.Errors["Pharos"].ItemErrors.Keys);
        Assert.Empty(host.Entity.SubControllers);
    }

    [Fact]
    public void FixtureLevelsGoOutAsAnOverride()
    {
        var host = start();
        host.Sub("1").Do("lightTunable:setLevels", args("hue=120", "saturation=50", "intensity=80"));
        var o = controller.Overrides["sACNinput/1"];
        // Only the sign of each value is checked here, not how hue, saturation and intensity are
        // scaled.
        Assert.True(o.Intensity > 0 && o.Hue > 0 && o.Saturation > 0);
        host.Sub("group1").Do("lightDimmer:setLevel", args("level=40"));
        // After a group level is set, the override for fixture 1 is still present.
        Assert.True(controller.Overrides.ContainsKey("sACNinput/1"));
    }

    [Fact]
    public void FixtureShowsTheLevelsItWasSent()
    {
        var fixture = start().Sub("1");
        fixture.Do("lightTunable:setLevels", args("hue=0.25", "saturation=0.5", "intensity=0.8"));
        // Intensity goes to lightDimmer:level, and the fractions read back exactly as they were
        // sent.
        Assert.Equal(new[] { "0.8", "0.25", "0.5" },
            new[] { "lightDimmer:level", "lightColor:hue", "lightColor:saturation" }.Select(fixture.Prop));
    }

    [Fact]
    public void SceneStartsWhenSwitchedOnAndReleasesWhenSwitchedOff()
    {
        var host = start();
        host.Sub("scene2").Do("light:on");
        // The controller's lists start at 0, so scene2 is Scenes[1].
        Assert.Equal("started", controller.Scenes[1].State);
        host.Sub("scene2").Do("light:off");
        Assert.Equal("released", controller.Scenes[1].State);
    }

    [Fact]
    public void TimelineStartsPausesResumesAndReleases()
    {
        var host = start();
        host.Sub("timeline2").Do("light:on");
        Assert.Equal("running", controller.Timelines[1].State);
        // Pause and resume are commands on the platform itself and name the timeline by number.
        host.Do("pauseTimeline", args("value=2"));
        Assert.Equal("paused", controller.Timelines[1].State);
        host.Do("resumeTimeline", args("value=2"));
        Assert.Equal("running", controller.Timelines[1].State);
        host.Sub("timeline2").Do("light:off");
        Assert.Equal("released", controller.Timelines[1].State);
    }

    [Fact]
    public void TriggerFiresWhenSwitchedOn()
    {
        var host = start();
        host.Sub("trigger2").Do("light:on");
        Assert.Equal(1, controller.Triggers[1].Fired);
        // Firing trigger2 must leave trigger1 untouched.
        Assert.Equal(0, controller.Triggers[0].Fired);
    }

    [Fact]
    public void ReleaseAllClearsTheOverrides()
    {
        var host = start();
        host.Sub("2").Do("lightDimmer:setLevel", args("level=60"));
        Assert.True(controller.Overrides.ContainsKey("sACNinput/2"));
        host.Do("releaseAll");
        Assert.Empty(controller.Overrides);
    }

    [Fact]
    public void ApplyingAgainKeepsThePairedLightsWorking()
    {
        var host = start();
        Assert.True(host.Apply());
        host.Sub("scene1").Do("light:on");
        Assert.Equal("started", controller.Scenes[0].State);
    }
}
