using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using SOLNOTEC.License;
using Xunit;

public class ModesTests
{
    static readonly Dictionary<string, string> twoModes = new Dictionary<string, string>
    {
        { "SOLNOTEC_SDK_Mode1_Name", "Movie" }, { "SOLNOTEC_SDK_Mode1_Index", "Cinema" },
        { "SOLNOTEC_SDK_Mode2_Name", "Dinner" }, { "SOLNOTEC_SDK_Mode2_Index", "Dining" },
    };

    static EntityHost start(Dictionary<string, string> items = null, string settings = null)
    {
        ABasicDriver.SettingsDirectory = settings ?? TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("042_SOLNOTEC")));
        host.Start(items ?? twoModes);
        return host;
    }

    [Fact]
    public void ConfiguredModesArePublishedWithTheirCommands()
    {
        var host = start();
        Assert.Equal("Movie", host.Prop("SOLNOTEC_SDK_Mode1_Name"));
        Assert.Equal("Dining", host.Prop("SOLNOTEC_SDK_Mode2_Index"));
        Assert.Equal("True", host.Prop("SOLNOTEC_SDK_Mode2_IsEnabled"));
        Assert.Equal("False", host.Prop("SOLNOTEC_SDK_Mode3_IsEnabled"));
        Assert.Equal("T-10", host.Prop("SOLNOTEC_SDK_ADVANCED"));
        Assert.NotNull(host.Entity.GetCommand("SelectMode2"));
        Assert.Null(host.Entity.GetCommand("SelectMode3"));
    }

    [Fact]
    public void SelectingAModeSwitchesThePreviousOffAndShowsTheNewOne()
    {
        var host = start();
        var count = host.Events.Count;
        host.Do("SelectMode2");
        Assert.Equal(new[] { "onMode1: Cinema power is off.", "onModeOn2: Dining power is on." }, host.Events.Skip(count));
        Assert.Equal("Dinner", host.Prop("SOLNOTEC_SDK_Modes"));
        Assert.Equal("Dining", host.Prop("RTSProject"));
    }

    [Fact]
    public void ModeWithoutIndexDoesNotStopLaterSelections()
    {
        var host = start(new Dictionary<string, string>(twoModes) { ["SOLNOTEC_SDK_Mode1_Index"] = "" });
        host.Do("SelectMode1");
        host.Do("SelectMode2");
        Assert.Equal("Dinner", host.Prop("SOLNOTEC_SDK_Modes"));
    }

    [Fact]
    public void ClearedModeLosesItsCommands()
    {
        var host = start();
        host.Set("SOLNOTEC_SDK_Mode2_Name", "");
        host.Apply();
        Assert.Null(host.Entity.GetCommand("SelectMode2"));
        Assert.Null(host.Entity.GetCommand("2"));
    }

    [Fact]
    public void TileCommandSelectsTheMode()
    {
        var host = start();
        host.Do("2");
        Assert.Equal("onModeOn2: Dining power is on.", host.Events.Last());
    }

    [Fact]
    public void SelectionIsSavedAndRestoredOnStart()
    {
        var settings = TestSupport.NewSettingsDirectory();
        start(settings: settings).Do("SelectMode2");
        var again = start(new Dictionary<string, string>(), settings);
        Assert.Equal("onModeOn2: Dining power is on.", again.Events.Last());
        Assert.Equal("Dinner", again.Prop("SOLNOTEC_SDK_Modes"));
    }

    [Fact]
    public void DisableAndEnableRaiseTheirEvents()
    {
        var host = start();
        host.Do("disabled");
        host.Do("enabled");
        Assert.Equal(new[] { "disableThis: SOLNOTEC_EnableDisable Disabled", "enableThis: SOLNOTEC_EnableDisable Enabled" }, host.Events.Skip(host.Events.Count - 2));
    }

    [Fact]
    public void UnlicensedTileIgnoresSelection()
    {
        var host = start();
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        license.isLicensed = false;
        license.onLicensed();
        var count = host.Events.Count;
        host.Do("SelectMode2");
        Assert.Equal(count, host.Events.Count);
        Assert.Equal("Movie", host.Prop("SOLNOTEC_SDK_Modes"));
    }
}
