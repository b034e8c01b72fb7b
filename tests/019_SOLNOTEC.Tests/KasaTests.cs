/*
 * Runs the gateway driver against a local cloud service holding seven devices, and checks the
 * tiles it pairs as children. Tests act on a child through commands, properties and operations,
 * then check three things: the JSON body the cloud last received, the device state the cloud now
 * holds, and the tile's properties and events. Changes made on the cloud side reach the tiles only
 * by polling, which tests turn on with a poll of 1 and then wait for. The licence tests turn the
 * licence off and push that state to the tiles before acting on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.HomeAssistant.Platform;
using SOLNOTEC.License;
using Xunit;

public class KasaTests : IDisposable
{
    /// <summary>
    /// Ids in the order the children are paired: two outlets, two switches and three lights.
    /// </summary>
    static readonly string[] Paired = { "8006A1", "8006B1", "8006C1", "8006D1", "8006E1", "8006F1", "8006G1" };
    readonly KasaCloud _cloud = KasaCloud.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public KasaTests()
    {
        // xUnit builds a new instance for each test, so every test starts on an empty settings
        // directory.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
    }

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _cloud.Dispose();
    }

    /// <summary>
    /// The account matches the cloud's own user and password unless a test passes another password;
    /// poll is "0" unless a polling test passes "1".
    /// </summary>
    Dictionary<string, string> settings(string password = KasaCloud.Password, string poll = "0") => new Dictionary<string, string>
    {
        ["cloudUrl"] = _cloud.Url, ["kasaUsername"] = KasaCloud.User, ["kasaPassword"] = password, ["kasaPoll"] = poll,
    };

    DriverHost start(Dictionary<string, string> values = null)
    {
        var host = new DriverHost(typeof(PlatformGateway));
        _hosts.Add(host);
        // Tests read the children as soon as this returns, so pairing is finished by the time
        // Start returns.
        host.Start(values ?? settings());
        return host;
    }

    /// <summary>
    /// Requests holds the device command bodies the cloud received, in order.
    /// </summary>
    string lastRequest => _cloud.Requests.Last();

    [Fact]
    public void LogsInListsDevicesAndPairsOneTilePerKnownModel()
    {
        var host = start();

        Assert.Equal(Paired, host.Children.Select(c => c.Information.Id));
        Assert.Equal(new[] { "KasaOutletExtension", "KasaOutletExtension", "KasaSwitchExtension", "KasaSwitchExtension", "KasaLightExtension", "KasaLightExtension", "KasaLightExtension" },
            host.Children.Select(c => c.Driver.GetType().Name));
        var strip = host.Child("8006A1");
        // N02 and T02 are the name and the state of the strip's third outlet, and multi marks a
        // tile with several outlets.
        Assert.Equal("Radio", strip.Properties["N02"]);
        Assert.Equal(true, strip.Properties["T02"]);
        Assert.Equal(true, strip.Properties["multi"]);
        // int carries the level, here the dimmer's brightness and the bulb's.
        Assert.Equal((short)60, host.Child("8006D1").Properties["int"]);
        Assert.Equal((short)80, host.Child("8006E1").Properties["int"]);
        Assert.Equal("icLightsOffRegular", host.Child("8006G1").Properties["mainIcon"]);
    }

    [Fact]
    public void ConnectAgainAfterADisconnectPairsTheTilesAgainAndTheirCommandsReachTheCloud()
    {
        var host = start();
        var gateway = (PlatformGateway)host.Driver;

        // Disconnect removes every child; Connect pairs them again under the same ids, and their
        // commands work.
        gateway.Disconnect();
        Assert.Empty(host.Children);
        gateway.Connect();

        Assert.Equal(Paired, host.Children.Select(c => c.Information.Id));
        host.Child("8006C1").Command("off");
        Assert.Equal(0, _cloud.Device("8006C1").Relay);
    }

    [Fact]
    public void AccountAndPollDefaultsComeFromTheFillInsFile()
    {
        var file = "/user/Data/ThirdParty/SOLNOTEC/019_SOLNOTEC.fillins";
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // With only cloudUrl in the settings, the account and the poll come from this file of key
        // and value pairs.
        File.WriteAllText(file, "[{\"key\":\"username\",\"value\":\"" + KasaCloud.User + "\"},{\"key\":\"password\",\"value\":\"" + KasaCloud.Password + "\"},{\"key\":\"poll\",\"value\":\"0\"}]");
        // The file is deleted in finally so that later tests pair from their own settings alone.
        try
        {
            var host = start(new Dictionary<string, string> { ["cloudUrl"] = _cloud.Url });
            Assert.Equal(Paired, host.Children.Select(c => c.Information.Id));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void WrongPasswordPairsNothing()
    {
        var host = start(settings("wrong"));

        Assert.Empty(host.Children);
        // A failed login lists no devices, so no device request reaches the cloud.
        Assert.Empty(_cloud.Requests);
    }

    [Fact]
    public void ExpiredSessionLogsInAgainAndTheCommandGoesThrough()
    {
        var lamp = start().Child("8006E1");
        // The next command meets an expired token and goes through only by logging in again.
        _cloud.ExpireTokens();

        lamp.Command("off");

        Assert.Equal(0, _cloud.Device("8006E1").OnOff);
        Assert.Equal("icLightsOffRegular", lamp.Properties["mainIcon"]);
    }

    [Fact]
    public void PollingBringsChangesMadeAtTheDevices()
    {
        // With poll 1, the driver reads the cloud again by itself; each change below is made at
        // the cloud and must reach its tile within the wait.
        var host = start(settings(poll: "1"));
        _cloud.Device("8006C1").Relay = 0;
        _cloud.Device("8006D1").Brightness = 25;
        // The strip's first outlet shows as T00.
        _cloud.Device("8006A1").Children[0].State = 1;
        _cloud.Device("8006F1").OnOff = 1;

        Assert.True(TestSupport.WaitFor(() => Equals(host.Child("8006C1").Properties["mainIcon"], "icLightsOffRegular"), 4));
        Assert.True(TestSupport.WaitFor(() => Equals(host.Child("8006D1").Properties["int"], (short)25), 4));
        Assert.True(TestSupport.WaitFor(() => Equals(host.Child("8006A1").Properties["T00"], true), 4));
        Assert.True(TestSupport.WaitFor(() => Equals(host.Child("8006F1").Properties["mainIcon"], "icLightsOnRegular"), 4));
    }

    [Fact]
    public void PollingBringsTheBrightnessOfAWhiteBulb()
    {
        var bulb = _cloud.Device("8006G1");
        // Set before start so the first load shows 80; the later change to 40 can arrive only by
        // polling.
        bulb.Online = true;
        bulb.OnOff = 1;
        bulb.LightBrightness = 80;
        var host = start(settings(poll: "1"));
        Assert.Equal((short)80, host.Child("8006G1").Properties["int"]);

        bulb.LightBrightness = 40;

        Assert.True(TestSupport.WaitFor(() => Equals(host.Child("8006G1").Properties["int"], (short)40), 4));
    }

    [Fact]
    public void ExpiredLicenceShowsOnEveryTileAndRefusesCommands()
    {
        var host = start();
        var license = (LicenseKey)TestSupport.LicenseOff(host);
        // Invoking onLicensed passes the changed licence state on to every tile.
        license.onLicensed();

        var porch = host.Child("8006C1");
        Assert.Equal("^LicenseExpired", porch.Properties["mainStatus"]);
        Assert.Equal("^LicenseExpired", host.Child("8006E1").Properties["mainStatus"]);
        var result = porch.Command("off");
        // A refused command returns Error with this message, and the operation below sends
        // nothing, so no set_ request reaches the cloud.
        Assert.Equal("License Expired", result.Message);
        Assert.Equal(OperationResultCode.Error, host.Child("8006E1").Command("off").Result);
        host.Child("8006A1").Operation("All Outlets On");
        Assert.DoesNotContain(_cloud.Requests, r => r.Contains("set_"));
    }

    [Fact]
    public void OutletsSwitchOneAtATimeAndAllTogether()
    {
        var host = start();
        var strip = host.Child("8006A1");

        strip.Property("T00", "true");
        // A strip outlet is addressed in child_ids by the device id followed by a two-digit index,
        // so T00 targets 8006A100.
        Assert.Equal("{\"context\":{\"child_ids\":[\"8006A100\"]},\"system\":{\"set_relay_state\":{\"state\":1}}}", lastRequest);
        Assert.Equal(1, _cloud.Device("8006A1").Children[0].State);
        // Outlets can also be named: Radio is the third, Children[2], and Fan, below, is the
        // second.
        strip.Operation("Outlet Off", "Radio");
        Assert.Equal(0, _cloud.Device("8006A1").Children[2].State);
        // toggle, taken while plug 1 is on, turns every outlet off; startAll then turns them all
        // on.
        strip.Command("toggle");
        Assert.All(_cloud.Device("8006A1").Children, c => Assert.Equal(0, c.State));
        strip.Command("startAll");
        Assert.All(_cloud.Device("8006A1").Children, c => Assert.Equal(1, c.State));
        strip.Operation("Plug Toggle", "Fan");

        Assert.Equal(0, _cloud.Device("8006A1").Children[1].State);
        // Each outlet change raises one event, numbered from 1 so that Children[0] is Plug 1, and
        // the nine events follow the steps above in order.
        Assert.Equal(new[] { "Plug 1 Is On", "Plug 3 Is Off", "Plug 1 Is Off", "Plug 2 Is Off", "Plug 3 Is Off", "Plug 1 Is On", "Plug 2 Is On", "Plug 3 Is On", "Plug 2 Is Off" }, strip.Events);

        host.Child("8006B1").Command("toggle");
        // A single-outlet device gets no context, only the relay command.
        Assert.Equal("{\"system\":{\"set_relay_state\":{\"state\":1}}}", lastRequest);
        Assert.Equal(1, _cloud.Device("8006B1").Relay);
    }

    [Fact]
    public void OutletTheCloudCannotReachKeepsItsStateAndSaysSo()
    {
        var plug = start().Child("8006B1");
        _cloud.Device("8006B1").Online = false;

        // The cloud cannot reach the device, so the change fails; the tile keeps false and reports
        // the state it still has.
        plug.Property("T00", "true");

        Assert.Equal(new[] { "Plug 1 Is Off" }, plug.Events);
        Assert.Equal(false, plug.Properties["T00"]);
    }

    [Fact]
    public void SwitchTurnsOnOffAndToggles()
    {
        var porch = start().Child("8006C1");

        porch.Command("off");
        Assert.Equal(0, _cloud.Device("8006C1").Relay);
        porch.Operation("Switch Toggle");
        Assert.Equal(1, _cloud.Device("8006C1").Relay);
        porch.Operation("Switch Off");

        Assert.Equal("{\"system\":{\"set_relay_state\":{\"state\":0}}}", lastRequest);
        Assert.Equal(new[] { "Switch Is Off", "Switch Is On", "Switch Is Off" }, porch.Events);
        // After Switch Off, the off button's icon shows checked.
        Assert.Equal("icCheckboxOn", porch.Properties["offIcon"]);
    }

    [Fact]
    public void DimmerTakesItsLevel()
    {
        var dining = start().Child("8006D1");

        dining.Property("int", "35");
        // A level becomes a dimmer transition with a fixed duration of 5.
        Assert.Equal("{\"smartlife.iot.dimmer\":{\"set_dimmer_transition\":{\"brightness\":35,\"duration\":5}}}", lastRequest);
        dining.Operation("Switch Intensity", "90");

        Assert.Equal(90, _cloud.Device("8006D1").Brightness);
        Assert.Equal((short)90, dining.Properties["int"]);
        Assert.Equal(true, dining.Properties["intv"]);
    }

    [Fact]
    public void LightTurnsOnOffAndToggles()
    {
        var lamp = start().Child("8006E1");

        // The lamp starts on, so toggle turns it off.
        lamp.Command("toggle");
        Assert.Equal(0, _cloud.Device("8006E1").OnOff);
        lamp.Operation("Light On");
        Assert.Equal("{\"smartlife.iot.smartbulb.lightingservice\":{\"transition_light_state\":{\"on_off\":1}}}", lastRequest);
        lamp.Command("off");

        Assert.Equal(0, _cloud.Device("8006E1").OnOff);
        Assert.Equal(new[] { "Light Is Off", "Light Is On", "Light Is Off" }, lamp.Events);
        Assert.Equal("icLightsOffRegular", lamp.Properties["mainIcon"]);
    }

    [Fact]
    public void BulbTakesLevelColourAndTemperature()
    {
        var lamp = start().Child("8006E1");

        // Light HSV takes hue, saturation and value, and the value becomes the brightness.
        lamp.Operation("Light HSV", "200", "40", "60");
        lamp.Property("sat", "90");
        // Changing only sat resends the whole state: the stored hue 200 and brightness 60, the new
        // saturation 90, and color_temp 0 for colour.
        Assert.Equal("{\"smartlife.iot.smartbulb.lightingservice\":{\"transition_light_state\":{\"on_off\":1,\"brightness\":60,\"hue\":200,\"saturation\":90,\"color_temp\":0}}}", lastRequest);
        // CCT 5000 and then level 30 leave the bulb on at 30 and 5000, with its hue still 200.
        lamp.Operation("Light CCT", "5000");
        lamp.Property("int", "30");

        var bulb = _cloud.Device("8006E1");
        Assert.Equal(new[] { 1, 30, 5000, 200 }, new[] { bulb.OnOff, bulb.LightBrightness, bulb.ColorTemp, bulb.Hue });
        Assert.Equal((short)5000, lamp.Properties["cct"]);
        Assert.Equal((short)30, lamp.Properties["int"]);
    }

    [Fact]
    public void LightStripTakesColourAndShowsWhatItReports()
    {
        var strip = start().Child("8006F1");

        strip.Operation("Light HSV", "120", "50", "70");

        // A light strip takes set_light_state under its own service name, and the tile shows the
        // hue the strip reports.
        Assert.Equal("{\"smartlife.iot.lightStrip\":{\"set_light_state\":{\"on_off\":1,\"brightness\":70,\"hue\":120,\"saturation\":50,\"color_temp\":0}}}", lastRequest);
        Assert.Equal((short)120, strip.Properties["hue"]);
        Assert.Equal("icLightsOnRegular", strip.Properties["mainIcon"]);
    }
}
