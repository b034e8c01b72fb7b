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
/// Every start within one test shares a settings directory.
/// </summary>
public class PharosTests : IDisposable
{
    readonly PharosController _controller = PharosController.Start();
    readonly string _settings = TestSupport.NewSettingsDirectory();

    public void Dispose() { _controller.Dispose(); }

    DriverHost start(string address = null)
    {
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(PharosExtension));
        host.Start(new Dictionary<string, string> { ["ipAddress"] = address ?? "127.0.0.1:" + _controller.Port });
        // The controller is linked on its own thread; the tile leaves "Initializing" once that is done.
        TestSupport.WaitFor(() => host.Properties.TryGetValue("mainStatus", out var s) && s != null && (string)s != "Initializing", 5);
        return host;
    }

    string state(List<PharosController.Item> items, string name) => items.First(i => i.Name == name).State;

    static string[] names(DriverHost host, string list, string key) =>
        ((ObjectRows)host.Properties[list]).Select(r => (string)r[key]).ToArray();

    [Fact]
    public void ConnectLoadsTheControllersLists()
    {
        // With no triggers, the trigger controls are hidden.
        _controller.Triggers.Clear();
        var host = start();
        Assert.Equal("LPC 1", host.Properties["mainStatus"]);
        Assert.Equal(new[] { "Warm White", "Dinner", "Party" }, names(host, "scenes", "NameS"));
        // IndexTl counts from zero: the second timeline row holds 1.
        Assert.Equal(1, ((ObjectRows)host.Properties["timelines"])[1]["IndexTl"]);
        Assert.Equal(true, host.Properties["ctrlscenes"]);
        Assert.Equal(false, host.Properties["ctrltriggers"]);
        Assert.Equal(new[] { "Colour Chase", "Sunset Fade" }, host.Values("Timeline Start"));
    }

    [Fact]
    public void SyncReadsTheControllerAgain()
    {
        var host = start();
        _controller.Scenes.Add(new PharosController.Item { Num = 4, Name = "Late Night", State = "released" });
        host.Command("sync");
        Assert.Equal("Late Night", names(host, "scenes", "NameS").Last());
    }

    [Fact]
    public void BrowsingWrapsAroundEachList()
    {
        var host = start();
        host.Command("showScene", "2");
        Assert.Equal("Party", host.Properties["scene"]);
        host.Command("sceneRight");
        // Moving right from the last scene wraps to the first.
        Assert.Equal("Warm White", host.Properties["scene"]);
        host.Command("timelineLeft");
        Assert.Equal("Colour Chase", host.Properties["timeline"]);
        host.Command("showTrigger", "1");
        host.Command("triggerRight");
        Assert.Equal("Doorbell", host.Properties["trigger"]);
    }

    [Fact]
    public void ScenesStartAndReleaseByNameOrSelection()
    {
        var host = start();
        // Names are matched regardless of case; Dinner is scene number 2.
        host.Operation("Scene Start", "dinner");
        Assert.Equal("started", state(_controller.Scenes, "Dinner"));
        Assert.Equal("scene {\"action\":\"start\",\"num\":2}", _controller.Received.Last());
        host.Command("showScene", "1");
        host.Command("sceneRelease");
        Assert.Equal("released", state(_controller.Scenes, "Dinner"));
    }

    [Fact]
    public void TimelinesStartPauseResumeAndRelease()
    {
        var host = start();
        host.Operation("Timeline Start", "Colour Chase");
        Assert.Equal("running", state(_controller.Timelines, "Colour Chase"));
        host.Operation("Timeline Pause", "Colour Chase");
        Assert.Equal("paused", state(_controller.Timelines, "Colour Chase"));
        host.Command("showTimline", "1");
        host.Command("timelineResume");
        Assert.Equal("running", state(_controller.Timelines, "Colour Chase"));
        host.Command("timelineRelease");
        Assert.Equal("released", state(_controller.Timelines, "Colour Chase"));
        host.Command("timelineStart");
        Assert.Equal("timeline {\"action\":\"start\",\"num\":2}", _controller.Received.Last());
    }

    [Fact]
    public void TriggersFire()
    {
        var host = start();
        host.Operation("Trigger Start", "Alarm");
        host.Command("triggerStart");
        Assert.Equal(1, _controller.Triggers[1].Fired);
        Assert.Equal(1, _controller.Triggers[0].Fired);
        // The trigger started by name goes first, as number 2, with no var and conditions false.
        Assert.Equal("trigger {\"num\":2,\"var\":null,\"conditions\":false}", _controller.Received[0]);
    }

    [Fact]
    public void ReleaseAllReleasesScenesAndTimelines()
    {
        var host = start();
        host.Operation("Scene Start", "Party");
        host.Operation("Timeline Start", "Sunset Fade");
        host.Command("alloff");
        Assert.Equal("released", state(_controller.Scenes, "Party"));
        Assert.Equal("released", state(_controller.Timelines, "Sunset Fade"));
        // Release all covers every group with no fade.
        Assert.Equal("release_all {\"action\":\"release\",\"groups\":null,\"fade\":0.0}", _controller.Received.Last());
    }

    [Theory]
    [InlineData("")]
    [InlineData("127.0.0.1:1")]
    [InlineData("wrong-path")]
    public void BadAddressShowsInvalidAddress(string address)
    {
        // A wrong path on a live controller is reported like a bad address.
        var host = start(address == "wrong-path" ? "127.0.0.1:" + _controller.Port + "/x" : address);
        Assert.Equal("^InvalidAddress", host.Properties["mainStatus"]);
        Assert.Equal(false, host.Properties["controls"]);
    }

    [Fact]
    public void UnknownNameSendsNothing()
    {
        var host = start();
        // An unknown name throws before anything is sent.
        Assert.Throws<InvalidOperationException>(() => host.Operation("Scene Start", "Nowhere"));
        Assert.Empty(_controller.Received);
    }

    [Fact]
    public void WithoutLicenceNothingReachesTheController()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        // This driver reports a missing licence as Failed, not Error.
        Assert.Equal(OperationResultCode.Failed, host.Command("sceneStart").Result);
        host.Operation("Scene Start", "Party");
        host.Operation("Release All");
        Assert.Empty(_controller.Received);
    }
}
