using System.Collections.Generic;
using System.IO;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions;
using Xunit;

public class ModesTests
{
    /// <summary>
    /// Slots 01, 02 and 04 are named and 03 is left empty, so it is hidden. Extra arguments come in
    /// key/value pairs that override these, and a trailing odd key is ignored.
    /// </summary>
    static Dictionary<string, string> modes(params string[] more)
    {
        var settings = new Dictionary<string, string>
        {
            { "mode01", "Home" }, { "icon01", "icHomeOn" }, { "mode02", "Away" }, { "icon02", "icAway" },
            { "mode04", "Movie Night" }, { "icon04", "icMovie" }, { "tileIcon", "icHome" }, { "pageHeader", "House Modes" }
        };
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        return settings;
    }

    static DriverHost start(Dictionary<string, string> settings, bool freshSettings = true)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileModesExtension));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void SelectingAModeDeselectsThePreviousOneAndShowsIt()
    {
        using (var host = start(modes()))
        {
            host.Command("button02");
            // The mode name matches regardless of case.
            host.Operation("Mode Select", "movie night");
            Assert.Equal(new[] { "Mode 02 Selected", "Mode 02 DeSelected", "Mode 04 Selected" }, host.Events);
            Assert.Equal("icMovie", host.Properties["mainIcon"]);
            Assert.Equal("Movie Night", host.Properties["mainStatus"]);
        }
    }

    [Fact]
    public void ModeSelectOffersTheShownModesAndIgnoresOthers()
    {
        using (var host = start(modes()))
        {
            // Only named modes are offered, in slot order.
            Assert.Equal(new[] { "Home", "Away", "Movie Night" }, host.Values("Mode Select"));
            host.Operation("Mode Select", "Party");
            Assert.Empty(host.Events);
        }
    }

    [Fact]
    public void NextModeSkipsHiddenModesAndWraps()
    {
        using (var host = start(modes()))
        {
            host.Command("button02");
            host.Command("toggle");
            host.Operation("Modes Next");
            // Toggle steps from 02 to 04, passing the hidden 03. Next from 04 wraps round to 01.
            Assert.Equal(new[] { "Mode 02 Selected", "Mode 02 DeSelected", "Mode 04 Selected", "Mode 04 DeSelected", "Mode 01 Selected" }, host.Events);
        }
    }

    [Fact]
    public void ToggleDoesNothingWhenTheTileIsNotClickable()
    {
        using (var host = start(modes("onClick", "false")))
        {
            host.Command("toggle");
            Assert.Empty(host.Events);
        }
    }

    [Fact]
    public void DisabledTileHidesTheModesAndEnableReappliesTheCurrentOne()
    {
        using (var host = start(modes()))
        {
            host.Command("button01");
            host.Operation("Modes Disable");
            host.Command("button02");
            Assert.Equal(false, host.Properties["V01"]);
            Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
            host.Operation("Modes Enable");
            // Disabling deselects the current mode after the Disabled event. The press while
            // disabled is ignored. Enabling reselects mode 01 before the Enabled event.
            Assert.Equal(new[] { "Mode 01 Selected", "Modes Disabled", "Mode 01 DeSelected", "Mode 01 Selected", "Modes Enabled" }, host.Events);
            Assert.Equal(true, host.Properties["V01"]);
        }
    }

    [Fact]
    public void AttributesConfigureTheModes()
    {
        using (var host = start(modes()))
        {
            Assert.Equal("House Modes", host.Properties["header"]);
            Assert.Equal("Movie Night", host.Properties["B04"]);
            Assert.Equal("icMovie", host.Properties["I04"]);
            Assert.Equal(true, host.Properties["V04"]);
            Assert.Equal(false, host.Properties["V03"]);
            // Until a mode is chosen, the tile shows its own icon.
            Assert.Equal("icHome", host.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void FillInsGiveTheDefaultModes()
    {
        // With no settings given, defaults come from this fill-ins file. It is deleted afterwards
        // so other tests do not pick it up.
        var file = "/user/Data/ThirdParty/SOLNOTEC/071_SOLNOTECExtensions.fillins";
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "[{\"key\":\"header\",\"value\":\"Scenes\"},{\"key\":\"text01\",\"value\":\"Day\"},{\"key\":\"icon01\",\"value\":\"icSun\"}]");
        try
        {
            using (var host = start(null))
            {
                Assert.Equal("Scenes", host.Properties["header"]);
                Assert.Equal("Day", host.Properties["B01"]);
                Assert.Equal("icSun", host.Properties["I01"]);
            }
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void StartRestoresTheChosenMode()
    {
        var host = start(modes());
        host.Command("button04");
        host.Dispose();
        using (var again = start(modes(), false))
        {
            // A restart replays only the Selected event of the saved mode.
            Assert.Equal(new[] { "Mode 04 Selected" }, again.Events);
            Assert.Equal("Movie Night", again.Properties["mainStatus"]);
        }
    }

    [Fact]
    public void ReconnectKeepsTheModeNumbers()
    {
        using (var host = start(modes()))
        {
            // A renamed mode keeps its slot number after reconnecting.
            host.Set("mode04", "Cinema");
            host.Connect();
            host.Operation("Mode Select", "Cinema");
            Assert.Equal(new[] { "Mode 04 Selected" }, host.Events);
            Assert.Equal("Cinema", host.Properties["mainStatus"]);
        }
    }

    [Fact]
    public void TileOnlyAndClickRewriteTheUiDefinition()
    {
        using (var host = start(modes("onlyTile", "true", "onHome", "true")))
        {
            var ui = host.Ui();
            // With onlyTile set, the tile drops its MainPage navigation and a click toggles.
            Assert.DoesNotContain("navigation=\"show:MainPage\"", ui);
            Assert.Contains("action=\"command:toggle\"", ui);
            Assert.Contains("showinhomepage=\"#true\"", ui);
        }
        using (var host = start(modes("onClick", "false")))
            Assert.DoesNotContain("command:toggle", host.Ui());
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsAndOperations()
    {
        using (var host = start(modes()))
        {
            TestSupport.LicenseOff(host);
            var result = host.Command("button01");
            Assert.Equal(OperationResultCode.Error, result.Result);
            Assert.Equal("License Expired", result.Message);
            host.Operation("Mode Select", "Home");
            host.Operation("Modes Next");
            Assert.Empty(host.Events);
        }
    }
}
