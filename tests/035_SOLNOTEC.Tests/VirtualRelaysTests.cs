using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Xunit;

// The extension's ids are its hidden strings, handed back by name (035's Strings): config5a<slot> is a relay's name,
// config5c<slot> its saved state, actions15/actions4 switch a relay on/off by name (parameter actions2).
public class VirtualRelaysTests
{
    /// <summary>
    /// Slots 1 and 3 are named and slot 2 is left empty, so the tests cover a relay that sits after
    /// an empty slot.
    /// </summary>
    static readonly Dictionary<string, string> twoRelays = new Dictionary<string, string>
    {
        { "config5a1", "Pump" }, { "config5a3", "Fountain" }, { "config1", "All on" },
    };

    static EntityHost start(Dictionary<string, string> items = null)
    {
        // This static directory must be set before the host is built, and a new one per host keeps
        // one test's saved relay states out of another.
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("035_SOLNOTEC")));
        host.Start(items ?? twoRelays);
        return host;
    }

    // Enable, Disable and an unlock end in the tile's update, which throws: it writes properties whose hidden ids no one creates.
    static void run(EntityHost host, string command)
    {
        Assert.IsType<KeyNotFoundException>(Record.Exception(() => host.Do(command)));
    }

    static string item(EntityHost host, string id) => host.Items.First(i => i.Id == id).CurrentValue;

    [Fact]
    public void ConfigurationOffersTwentyRelaysAndListsTheNamedOnes()
    {
        var host = start();
        Assert.Equal(20, host.Items.Count(i => i.Id.StartsWith("config5a")));
        Assert.Equal(20, host.Items.Count(i => i.Id.StartsWith("config5c")));
        // Only named slots are offered as relays. Clearing slot 1's name and applying drops Pump
        // from the list.
        Assert.Equal("[Pump=Pump, Fountain=Fountain]", host.Prop("actions3"));
        host.Set("config5a1", "");
        host.Apply();
        Assert.Equal("[Fountain=Fountain]", host.Prop("actions3"));
    }

    [Fact]
    public void RelayAfterAnEmptySlotSwitchesOnAndOffAndIsSaved()
    {
        var host = start();
        host.Do("actions15", new Dictionary<string, string> { { "actions2", "Fountain" } });
        Assert.EndsWith("True", item(host, "config5c3"));
        // Switching Fountain leaves slot 1 alone, so a name finds its own slot and not its
        // position in the list.
        Assert.Equal("False", item(host, "config5c1"));
        host.Do("actions4", new Dictionary<string, string> { { "actions2", "Fountain" } });
        Assert.EndsWith("False", item(host, "config5c3"));
    }

    [Fact]
    public void DisabledExtensionSwitchesNothingUntilEnabled()
    {
        var host = start();
        run(host, "disabled");
        Assert.Equal("disableThis: Extension Disabled", host.Events.Last());
        host.Do("actions15", new Dictionary<string, string> { { "actions2", "Pump" } });
        Assert.Equal("False", item(host, "config5c1"));
        run(host, "enabled");
        Assert.Equal("enableThis: Extension Enabled", host.Events.Last());
        host.Do("actions15", new Dictionary<string, string> { { "actions2", "Pump" } });
        Assert.EndsWith("True", item(host, "config5c1"));
    }

    [Fact]
    public void StartingPinLocksTheTileUntilItIsEntered()
    {
        // The shared static dictionary is copied so the PIN never reaches the other tests.
        var host = start(new Dictionary<string, string>(twoRelays) { { "uiInitialPin", "1357" } });
        Assert.Equal(new[] { "True", "False" }, new[] { host.Prop("pinKeypad"), host.Prop("controls") });
        foreach (var digit in "1357")
            host.Do("pinKeypress", new Dictionary<string, string> { { "args", digit.ToString() } });
        // pinCheck throws in the tile update, yet the keypad is already hidden and the controls
        // shown.
        run(host, "pinCheck");
        Assert.Equal(new[] { "False", "True" }, new[] { host.Prop("pinKeypad"), host.Prop("controls") });
    }
}
