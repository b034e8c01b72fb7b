/*
 * Tests run the SDK's toggle-list EntryPoint directly, the open/close/stop block built on its
 * entity, and its licence hook. The default configuration names one toggle, bu100, "Lamp".
 * Commands such as setBu101, ooLampTog and fb105on switch it, and the label bu100L shows the
 * result. start can reuse a settings folder, so a second host started on the same folder shows
 * what the first one saved. gateBlock builds a CPLLCSDKExtensionUIOCS on the host's entity and
 * establishes its properties, then its attributes. The licence tests reach the private _license
 * through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;
using Xunit;

public class ListOfTogglesTests
{
    /// <summary>
    /// A null items argument gives the single "Lamp" toggle, and a null settings argument gives a
    /// fresh folder.
    /// </summary>
    static EntityHost start(Dictionary<string, string> items = null, string settings = null)
    {
        ABasicDriver.SettingsDirectory = settings ?? TestSupport.NewSettingsDirectory();
        var host = new EntityHost(typeof(EntryPoint));
        // Restart tests pass an empty dictionary, so the second host applies no items and shows
        // only what was saved in the shared folder.
        host.Start(items ?? new Dictionary<string, string> { { "bu100", "Lamp" } });
        return host;
    }

    /// <summary>
    /// Skipping a count taken earlier drops the events raised during start and any earlier steps.
    /// </summary>
    static string[] eventsAfter(EntityHost host, int count) => host.Events.Skip(count).ToArray();

    [Fact]
    public void ConfigurationBuildsTheToggleTileAndItsUi()
    {
        // The cleared number field comes as a null value; the items after it are still applied.
        var host = start(new Dictionary<string, string> { { "uiPinSeconds", "" }, { "bu100", "Lamp" }, { "tileIcon", "icLightOn" }, { "pageHeader", "Garden" } });
        // Even with the empty number field first, the host records no error and applies the
        // remaining three items.
        Assert.Empty(host.Errors);
        Assert.Equal("icLightOn", host.Prop("mainIcon"));
        Assert.Equal("Garden", host.Prop("mainTitle"));
        Assert.Equal("Lamp (Off)", host.Prop("bu100L"));
        // The layout for toggle 100 takes its title from the bu100 description.
        Assert.Contains("<layout id=\"tg100\" title=\"Lamp\"", host.Ui());
        Assert.NotNull(host.Entity.GetCommand("setBu101"));
    }

    [Fact]
    public void ToggleWithoutDescriptionStaysOffTheTile()
    {
        var host = start();
        // bu110 has no description, so its switch command and its layout tg110 are both absent.
        Assert.Null(host.Entity.GetCommand("setBu111"));
        Assert.DoesNotContain("tg110", host.Ui());
    }

    [Fact]
    public void OnOffAndToggleSwitchTheRelayAndRaiseEvents()
    {
        var host = start();
        var count = host.Events.Count;
        host.Do("setBu101");
        Assert.Equal("Lamp (On)", host.Prop("bu100L"));
        host.Do("ooLampTog");
        Assert.Equal("Lamp (Off)", host.Prop("bu100L"));
        // Contains is used because the on event is followed by the toggle's own event. The Last
        // check then shows the toggle ended on Off.
        Assert.Contains("bu101: Lamp is On", eventsAfter(host, count));
        Assert.Equal("bu102: Lamp is Off", host.Events.Last());
    }

    [Fact]
    public void RelayStateIsSavedAndRestored()
    {
        var settings = TestSupport.NewSettingsDirectory();
        // The first host is only used for this one command. What it saved in the folder is read
        // back by the second host below.
        start(settings: settings).Do("setBu101");
        var again = start(new Dictionary<string, string>(), settings);
        Assert.Equal("Lamp (On)", again.Prop("bu100L"));
    }

    [Fact]
    public void AutoOffSwitchesOnAndCountsDown()
    {
        var host = start();
        // One minute switches the lamp on and starts a countdown, shown in the label as "Lamp (Off
        // in 00:0…".
        host.Do("ac103oo", new Dictionary<string, string> { { "Minutes", "1" } });
        Assert.True(TestSupport.WaitFor(() => host.Prop("bu100L").StartsWith("Lamp (Off in 00:0")));
        // Each tick sets the list label first and the page status just after, on the timer's thread.
        Assert.True(TestSupport.WaitFor(() => host.Prop("tg100S").StartsWith("Off in 00:0")));
        // Started again, the countdown still runs once a second.
        host.Do("ac103oo", new Dictionary<string, string> { { "Minutes", "1" } });
        // After 3.5 seconds, the restarted 60-second countdown should show 60 minus three or four
        // ticks, so 55 to 59. A second timer running alongside the first would tick faster and
        // push the value below 55.
        Thread.Sleep(3500);
        Assert.Matches("^Off in 00:00:5[5-9]$", host.Prop("tg100S"));
    }

    [Fact]
    public void OnFeedbackStartsTheAutoOffTimerInFeedbackOnlyMode()
    {
        // With rl100A and rl100F set, on-feedback alone starts the auto-off countdown, which the
        // label shows as 00:04:5x.
        var host = start(new Dictionary<string, string> { { "bu100", "Lamp" }, { "rl100A", "true" }, { "rl100F", "true" } });
        host.Do("fb105on");
        Assert.True(TestSupport.WaitFor(() => host.Prop("bu100L").StartsWith("Lamp (Off in 00:04:5")));
    }

    [Fact]
    public void FeedbackCommandsSetTheState()
    {
        var host = start();
        // Feedback commands set the state directly, and the label follows each one.
        host.Do("fb105on");
        Assert.Equal("Lamp (On)", host.Prop("bu100L"));
        host.Do("fb105off");
        Assert.Equal("Lamp (Off)", host.Prop("bu100L"));
    }

    [Fact]
    public void DisabledTileIgnoresSwitchingAndStaysDisabledAfterRestart()
    {
        var settings = TestSupport.NewSettingsDirectory();
        var host = start(settings: settings);
        host.Do("disabled");
        // Disabling raises disableThis and then refuses setBu101.
        Assert.Equal("disableThis: Extension Disabled", host.Events.Last());
        host.Do("setBu101");
        Assert.Equal("Lamp (Off)", host.Prop("bu100L"));
        // The restarted host on the same folder still refuses switching, so the disabled state was
        // saved. Only enabled lets setBu101 work again.
        var again = start(new Dictionary<string, string>(), settings);
        again.Do("setBu101");
        Assert.Equal("Lamp (Off)", again.Prop("bu100L"));
        again.Do("enabled");
        again.Do("setBu101");
        Assert.Equal("Lamp (On)", again.Prop("bu100L"));
    }

    [Fact]
    public void PinUnlocksOnlyWithTheRightCodeAfterClear()
    {
        var host = start(new Dictionary<string, string> { { "bu100", "Lamp" }, { "uiInitialPin", "1234" } });
        Assert.Equal("pinLocked: Pin Locked", host.Events.Last());
        // The digits 1235 do not match the PIN 1234, so bu012 leaves the tile locked.
        foreach (var digit in "1235") host.Do("kp010", new Dictionary<string, string> { { "args", digit.ToString() } });
        host.Do("bu012");
        Assert.Equal("pinLocked: Pin Locked", host.Events.Last());
        // pin010V stays "True" while locked and turns "False" once the right code unlocks.
        Assert.Equal("True", host.Prop("pin010V"));
        // The value 10 clears the wrong entry, so the next four digits are checked on their own.
        host.Do("kp010", new Dictionary<string, string> { { "args", "10" } });
        foreach (var digit in "1234") host.Do("kp010", new Dictionary<string, string> { { "args", digit.ToString() } });
        host.Do("bu012");
        Assert.Equal("pinUnlocked: Pin UnLocked", host.Events.Last());
        Assert.Equal("False", host.Prop("pin010V"));
    }

    // 036's open/close/stop block, built here, on this tile (open 200, stop 201, close 202), its travel times in seconds.
    static CPLLCSDKExtensionUIOCS gateBlock(EntityHost host, long open, long close)
    {
        // Zero travel times make a press settle at once. A non-zero closing time leaves the block
        // moving.
        var gate = new SOLNOTECTriStateDevice { coverType = "Gate", transitionOpen = open, transitionClose = close };
        // The buttons are passed in close, open, stop order, followed by the base number 200.
        var ocs = new CPLLCSDKExtensionUIOCS(host.Entity as ICPLLCOwner, gate, CPLLCSDKUIX.closeButton(gate), CPLLCSDKUIX.openButton(gate), CPLLCSDKUIX.stopButton(gate), 200);
        // Properties are established before attributes. Events are established only by the test
        // that checks them.
        ocs.establishProperties();
        ocs.establishAttributes();
        return ocs;
    }

    [Fact]
    public void OpenCloseStopBlockRaisesTheEventOfTheSideAPressSettlesOn()
    {
        var host = start();
        var ocs = gateBlock(host, 0, 0);
        ocs.establishEvents();
        // From its starting state the first toggle settles on the close side (bu202) and the
        // second on the open side (bu200).
        ocs.handleToggle();
        Assert.StartsWith("bu202: ", host.Events.Last());
        ocs.handleToggle();
        Assert.StartsWith("bu200: ", host.Events.Last());
    }

    [Fact]
    public void OpenCloseStopBlockTakesAStateSetWhileItTravels()
    {
        var ocs = gateBlock(start(), 0, 60);
        // A 60-second closing time keeps the block moving after the first toggle. setState(false)
        // then ends the move and sets Value to false.
        ocs.handleToggle();
        Assert.True(ocs.isMoving);
        ocs.setState(false);
        Assert.False(ocs.isMoving);
        Assert.False(ocs.Value);
    }

    [Fact]
    public void OpenCloseStopBlockSavesItsStateWhereItReadsItAtStart()
    {
        var host = start();
        // The save item's id combines the close button's number, 202, with "ocsSave".
        gateBlock(host, 0, 0).handleToggle();
        Assert.Equal("on", host.Items.First(i => i.Id == "202ocsSave").CurrentValue);
    }

    [Fact]
    public void ExpiredLicenceShowsOfflineAndRefusesSwitching()
    {
        var host = start();
        // The licence sits in a non-public instance property. Clearing isLicensed and calling
        // onLicensed makes the entity react as if the licence had just expired.
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        license.isLicensed = false;
        license.onLicensed();
        // The unlicensed entity reports itself offline and refuses setBu101, so the label stays
        // "Lamp (Off)".
        Assert.Equal("False", host.Prop("onlineIndicator:isOnline"));
        host.Do("setBu101");
        Assert.Equal("Lamp (Off)", host.Prop("bu100L"));
    }
}
