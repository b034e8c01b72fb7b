/*
 * Tests drive the 039_SOLNOTEC garage door through an EntityHost. Each test issues commands by
 * name and then checks the published properties, the saved configuration items and the raised
 * events. Every test calls start, which gives the door a fresh settings folder and the one-second
 * timings below, so no test sees another test's saved state. Travel finishes on a timer, so checks
 * for a reached side poll with TestSupport.WaitFor. States set at the moment of a command are
 * asserted straight away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Xunit;

// The door's commands come from 041's tri-state adapter: setBu020 open, setBu021 stop, setBu022 close, ac040oo open
// with auto close (Minutes), setSl040N the auto-close time; the door starts closed.
public class GarageDoorTests
{
    /// <summary>
    /// One-second opening and closing keep each full travel well inside WaitFor's polling. The stop
    /// and auto-close flags are switched on because the stop and timed-open tests below use those
    /// commands.
    /// </summary>
    static readonly Dictionary<string, string> oneSecondDoor = new Dictionary<string, string>
    {
        { "uiTimeOpening", "1" }, { "uiTimeClosing", "1" }, { "uiStopEnabled", "true" }, { "uiAutoEnabled", "true" },
    };

    /// <summary>
    /// The extra items are written over a copy of the defaults key by key, so a caller overrides
    /// only what it names. A null extra starts the plain one-second door.
    /// </summary>
    static EntityHost start(Dictionary<string, string> extra = null)
    {
        // The folder is set before the entity is created, so the door starts from nothing saved,
        // which means closed.
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("039_SOLNOTEC")));
        // Copying keeps the shared static dictionary unchanged between tests.
        var items = new Dictionary<string, string>(oneSecondDoor);
        foreach (var e in extra ?? new Dictionary<string, string>()) items[e.Key] = e.Value;
        host.Start(items);
        return host;
    }

    /// <summary>
    /// First throws when no item has that id, so an absent item fails the test instead of reading
    /// as null.
    /// </summary>
    static string item(EntityHost host, string id) => host.Items.First(i => i.Id == id).CurrentValue;

    [Fact]
    public void ConfigurationPromptsTheDoorAndPublishesItsTile()
    {
        var host = start();
        Assert.Empty(host.Errors);
        Assert.Equal("1", item(host, "uiTimeOpening"));
        Assert.NotNull(host.Items.FirstOrDefault(i => i.Id == "uiAutoEnabled"));
        // The stop action appears in the published view because uiStopEnabled is true in the
        // defaults.
        Assert.Contains("action=\"command:bu021\"", host.Ui());
        Assert.Equal("garageDoor", host.Prop("mainTitle"));
        Assert.Equal("Garage_Door_Down", host.Prop("mainIcon"));
    }

    [Fact]
    public void OpenTravelsThenCloseTravelsAndTheStateIsSaved()
    {
        var host = start();
        host.Do("setBu020");
        Assert.Equal("Opening", host.Prop("mainStatus"));
        // The last event is the one raised when travel begins, not when it ends.
        Assert.Equal("ce023C: garageDoor is Opening", host.Events.Last());
        Assert.True(TestSupport.WaitFor(() => host.Prop("mainIcon") == "Garage_Door_Up"));
        // The saved item reads "off" once the door is up and "on" once it is down; a restart
        // restores the door from this item.
        Assert.Equal("off", item(host, "oogarageDoorSave"));
        host.Do("setBu022");
        Assert.True(TestSupport.WaitFor(() => host.Prop("mainIcon") == "Garage_Door_Down"));
        Assert.Equal("on", item(host, "oogarageDoorSave"));
    }

    [Fact]
    public void EachTravelEndsWithTheEventOfTheSideReached()
    {
        var host = start();
        host.Do("setBu020");
        // With one-second travel, a three-second wait is enough for the end event. The open side
        // reports "Off" and the closed side reports "On".
        Assert.True(TestSupport.WaitFor(() => host.Events.Last() == "bu020: garageDoor is Off", 3));
        host.Do("setBu022");
        Assert.True(TestSupport.WaitFor(() => host.Events.Last() == "bu022: garageDoor is On", 3));
    }

    [Fact]
    public void StopHaltsTheDoorWhileItMoves()
    {
        var host = start();
        host.Do("setBu020");
        // Stop is sent before the one-second travel can end. The status drops to Off, and a later
        // close still starts normally.
        host.Do("setBu021");
        Assert.Equal("Off", host.Prop("mainStatus"));
        host.Do("setBu022");
        Assert.Equal("Closing", host.Prop("mainStatus"));
    }

    [Fact]
    public void TimedOpenOpensTheDoor()
    {
        var host = start();
        host.Do("ac040oo", new Dictionary<string, string> { { "Minutes", "1" } });
        Assert.Equal("ce023C: garageDoor is Opening", host.Events.Last());
        Assert.True(TestSupport.WaitFor(() => host.Prop("mainIcon") == "Garage_Door_Up"));
        // Opening with Minutes leaves bu041E at "False" once the door is up.
        Assert.Equal("False", host.Prop("bu041E"));
    }

    [Fact]
    public void AutoCloseTimeIsSetAndSaved()
    {
        var host = start();
        // One slider value is both published as sl040N and saved in the sl040S item.
        host.Do("setSl040N", new Dictionary<string, string> { { "value", "3" } });
        Assert.Equal("3", host.Prop("sl040N"));
        Assert.Equal("3", item(host, "sl040S"));
    }

    [Fact]
    public void DisabledDoorIgnoresCommandsUntilEnabled()
    {
        var host = start();
        host.Do("disabled");
        Assert.Equal("^Disabled", host.Prop("mainStatus"));
        // While disabled, an open command leaves the icon at Garage_Door_Down, so the door never
        // moved.
        host.Do("setBu020");
        Assert.Equal("Garage_Door_Down", host.Prop("mainIcon"));
        host.Do("enabled");
        Assert.Equal("enableThis: Extension Enabled", host.Events.Last());
        host.Do("setBu020");
        Assert.Equal("Opening", host.Prop("mainStatus"));
    }

    [Fact]
    public void PinCodeUnlocksTheControls()
    {
        // An initial PIN of "12" starts the tile with its controls hidden.
        var host = start(new Dictionary<string, string> { { "uiInitialPin", "12" } });
        Assert.Equal("False", host.Prop("controls"));
        // Digits 1 and 3 make the wrong code 13. Submitting with bu012 leaves the controls locked.
        host.Do("kp010", new Dictionary<string, string> { { "args", "1" } });
        host.Do("kp010", new Dictionary<string, string> { { "args", "3" } });
        host.Do("bu012");
        Assert.Equal("False", host.Prop("controls"));
        // A keypad value of 10 clears the wrong digits. The following 1 and 2 then match the PIN,
        // and bu012 unlocks the controls.
        host.Do("kp010", new Dictionary<string, string> { { "args", "10" } });
        host.Do("kp010", new Dictionary<string, string> { { "args", "1" } });
        host.Do("kp010", new Dictionary<string, string> { { "args", "2" } });
        host.Do("bu012");
        Assert.Equal("True", host.Prop("controls"));
        Assert.Equal("pinUnlocked: Pin UnLocked", host.Events.Last());
    }
}
