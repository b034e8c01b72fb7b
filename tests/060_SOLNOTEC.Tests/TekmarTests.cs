/*
 * Tests run the 060_SOLNOTEC Tekmar platform gateway through a DriverHost connected to a
 * TekmarGateway on a local port. The gateway records every frame it receives and holds each zone's
 * mode, fan and setpoints. The constructor gives each test instance a fresh settings folder. Hosts
 * are collected so Dispose can stop them before the gateway. start connects, then waits for four
 * child tiles (an overview and three zones) and for the overview's DS02 line in the chosen unit.
 * Tests then read tile properties and events, run operations and commands, and compare the frames
 * and zone values the gateway received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.License;
using SOLNOTEC.Platform;
using Xunit;

public class TekmarTests : IDisposable
{
    readonly TekmarGateway _gateway = TekmarGateway.Start(0);
    /// <summary>
    /// Every started host is kept here so Dispose stops it even when an assertion fails first.
    /// </summary>
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public TekmarTests()
    {
        // The settings folder is set before any driver is created, so zone files written in one
        // test are never seen by another.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
    }

    public void Dispose()
    {
        // Hosts are disposed before the gateway they are linked to.
        foreach (var host in _hosts) host.Dispose();
        _gateway.Dispose();
    }

    /// <summary>Starts the gateway on the stand-in and waits for the overview and the three zones.</summary>
    DriverHost start(bool fahrenheit = true)
    {
        var host = new DriverHost(typeof(TekmarPlatformGateway));
        _hosts.Add(host);
        // comPort carries the gateway's TCP port number, and isFahrenheit sets the unit for every
        // tile.
        host.Start(new Dictionary<string, string> { ["comPort"] = _gateway.Port.ToString(), ["isFahrenheit"] = fahrenheit ? "true" : "false" });
        var overview = host.Children.First();
        // Four children means the overview plus three zones. The DS02 line shows 34°F in
        // Fahrenheit and 1.1°C in Celsius, since (34 − 32) × 5 / 9 ≈ 1.1.
        Assert.True(TestSupport.WaitFor(() => host.Children.Count == 4 && TestSupport.Prop(overview, "DS02") == (fahrenheit ? "^TOff|34°F" : "^TOff|1.1°C")));
        return host;
    }

    /// <summary>
    /// shows polls until the tile's property reaches the expected text or WaitFor gives up.
    /// </summary>
    static bool shows(DriverHost tile, string key, string value) => TestSupport.WaitFor(() => TestSupport.Prop(tile, key) == value);

    [Fact]
    public void ConnectPairsTheOverviewAndATileForEachZone()
    {
        var host = start();

        // Children appear in this order. Zones 1 and 2 get the thermostat driver and zone 3 the
        // snow-melt driver.
        Assert.Equal(new[] { "Overview", "0001", "0002", "0003" }, host.Children.Select(c => c.Information.Id));
        Assert.Equal(new[] { "TekmarDeviceOverview", "TekmarDeviceTHExtension", "TekmarDeviceTHExtension", "TekmarDeviceSMExtension" },
            host.Children.Select(c => c.Driver.GetType().Name));
        var zone = host.Child("0001");
        Assert.True(shows(zone, "mainStatus", "^THeating|69°F"));
        Assert.Equal("th527 0001", zone.Properties["mainTitle"]);
        // In Fahrenheit the setpoint is a ushort, while the Celsius test reads a double.
        Assert.Equal((ushort)69, zone.Properties["heatS"]);
        Assert.Equal("45%", host.Child("0002").Properties["humidity"]);
        // Connecting raises just one event on zone 1, its heating demand.
        Assert.Equal(new[] { "Demand is Heating" }, zone.Events);
    }

    [Fact]
    public void ConnectAgainAfterADisconnectPairsTheZonesAgainAndSendsEachFrameOnce()
    {
        var host = start();
        var gateway = (TekmarPlatformGateway)host.Driver;

        // Disconnect removes every child tile. Connect then pairs them again in the same order.
        gateway.Disconnect();
        Assert.Empty(host.Children);
        gateway.Connect();

        Assert.True(TestSupport.WaitFor(() => host.Children.Count == 4));
        Assert.Equal(new[] { "Overview", "0001", "0002", "0003" }, host.Children.Select(c => c.Information.Id));
        host.Child("0001").Operation("Mode", "Cool");
        Assert.True(shows(host.Child("0001"), "modes", "Cool"));
        // One frame is seen twice, once per connect. The other frame appears exactly once after
        // the single Mode operation, so the re-paired tiles do not send it a second time.
        Assert.Equal(2, _gateway.Received.Count(r => r == "1 167 00 00"));
        Assert.Single(_gateway.Received, r => r == "0 127 01 00 03");
    }

    [Fact]
    public void TemperatureReportsReachTheTileTheOverviewAndTheLimitEvents()
    {
        var host = start();
        var zone = host.Child("0001");
        // The zone is connected again after maxTemp changes, before the new reading is sent.
        zone.Set("maxTemp", "75");
        zone.Connect();

        // 762 becomes currentTemp 76.2, shown rounded as 76°F. That is above the 75 limit, so
        // "Temperature is High" is raised.
        _gateway.SetTemperature(1, 762);

        Assert.True(shows(zone, "currentTemp", "76.2"));
        Assert.True(shows(zone, "mainStatus", "^THeat|76°F"));
        Assert.True(shows(host.Child("Overview"), "DS00", "^THeat|76°F"));
        Assert.Equal(new[] { "Demand is Heating", "Temperature is High", "Demand is None" }, zone.Events);
    }

    [Fact]
    public void ThermostatOperationsChangeTheZone()
    {
        var zone = start().Child("0001");
        // A thermostat zone offers Heat, Cool and Auto. The snow-melt zone has its own list.
        Assert.Equal(new[] { "Heat", "Cool", "Auto" }, zone.Values("Mode"));

        zone.Operation("Mode", "Cool");
        zone.Operation("Fan Mode", "On");
        zone.Operation("Set Point Fahrenheit", "72", "heat");

        // A heat setpoint request of 72 comes back as 71 on the tile, while the gateway's zone
        // holds 44. Mode 3 and fan 100 match Cool and On.
        Assert.True(shows(zone, "heatS", "71"));
        Assert.Equal(3, _gateway.Zones[1].Mode);
        Assert.Equal(100, _gateway.Zones[1].Fan);
        Assert.Equal(44, _gateway.Zones[1].Heat);
        Assert.True(shows(zone, "modes", "Cool"));
        Assert.Equal("On", zone.Properties["fanModes"]);
        Assert.Contains("Mode is Cool", zone.Events);
        Assert.Contains("Demand is None", zone.Events);
    }

    [Fact]
    public void CelsiusZonesTakeAndShowHalfDegrees()
    {
        var zone = start(false).Child("0002");
        // In Celsius the setpoint is published as a double.
        Assert.Equal(20.0, zone.Properties["heatS"]);

        zone.Property("coolS", "25");
        // Half degrees reach the gateway as twice the Celsius value: 22.5 becomes 45 and 25
        // becomes 50.
        zone.Operation("Set Point Celsius", "22.5", "heat");

        Assert.True(shows(zone, "heatS", "22.5"));
        Assert.Equal(45, _gateway.Zones[2].Heat);
        Assert.Equal(50, _gateway.Zones[2].Cool);
        Assert.Equal("Celsius", zone.Properties["tempUnits"]);
        // Celsius statuses keep one decimal, as in 24.0°C.
        Assert.Equal("^TCool|24.0°C", zone.Properties["mainStatus"]);
    }

    [Fact]
    public void SnowMeltModeMeltsAndRaisesItsEvents()
    {
        var zone = start().Child("0003");
        Assert.True(shows(zone, "mainStatus", "^TOff|34°F"));
        Assert.Equal(new[] { "off", "melt", "storm", "idle" }, zone.Values("Mode"));

        zone.Operation("Mode", "melt");

        Assert.True(shows(zone, "mainStatus", "^TSlabHeating|34°F"));
        Assert.Equal(1, _gateway.Zones[3].Mode);
        // Ordering by whether each event starts with "Mode" puts the mode event first, whichever
        // of the two arrived first. Choosing melt reports "Mode is Heat".
        Assert.Equal(new[] { "Mode is Heat", "Demand is Heating" }, zone.Events.OrderByDescending(e => e.StartsWith("Mode")));
    }

    [Fact]
    public void OverviewListsTheZonesAndDrivesTheSelectedOne()
    {
        var host = start();
        var overview = host.Child("Overview");
        // The overview's list rows carry each zone's title (DL), number (DP) and a visibility flag
        // (DV).
        Assert.Equal("th553 0002", overview.Properties["DL01"]);
        Assert.Equal((ushort)2, overview.Properties["DP01"]);
        Assert.Equal(false, overview.Properties["DV03"]);

        // Commands act on the zone last selected. Here heat goes to zone 2 and on goes to zone 1.
        overview.Command("select", "2");
        Assert.Equal("th553 0002", overview.Properties["mainTitle"]);
        Assert.Equal("icCheckboxOff", overview.Properties["heatI"]);
        overview.Command("heat");
        overview.Command("select", "1");
        overview.Command("on");

        // Both commands must reach the gateway before the selection is checked again.
        Assert.True(TestSupport.WaitFor(() => _gateway.Zones[2].Mode == 1 && _gateway.Zones[1].Fan == 100));
        // The gateway's report of the new mode has reached the driver.
        Assert.True(shows(host.Child("0002"), "modes", "Heat"));
        overview.Command("select", "2");
        // Selecting zone 2 again reads its new mode, so heatI switches to icCheckboxOn.
        Assert.True(shows(overview, "heatI", "icCheckboxOn"));
    }

    [Fact]
    public void PinLocksTheThermostatUntilTheRightCodeIsEntered()
    {
        // A PIN saved by an earlier run: the tile's first connect saves the initial PIN it had then.
        Directory.CreateDirectory(AExtensionDevice.SettingsDirectory);
        // The saved file is named after the assembly, the zone's driver type and its id, so zone 1
        // starts with PIN 4321.
        File.WriteAllText(Path.Combine(AExtensionDevice.SettingsDirectory, "060_SOLNOTEC.SOLNOTEC.Tekmar.Devices.TekmarDeviceTHExtension.0001.json"), "{\"currentPin\":\"4321\"}");
        var zone = start().Child("0001");
        // A saved PIN shows the keypad and hides the controls until the right code is entered.
        Assert.Equal(true, zone.Properties["keypad"]);
        Assert.Equal(false, zone.Properties["controls"]);

        TestSupport.Keys(zone, "1234");
        // The result of the check command carries the refusal in its Message.
        Assert.Equal("Invalid Pin Code", zone.Command("check").Message);
        zone.Command("keypress", "10");
        TestSupport.Keys(zone, "4321");
        zone.Command("check");

        Assert.Equal(false, zone.Properties["keypad"]);
        Assert.Equal(true, zone.Properties["controls"]);
        Assert.Equal("th527 0001", zone.Properties["mainTitle"]);
    }

    [Fact]
    public void ExpiredLicenceShowsOnEveryTileAndSendsNothing()
    {
        var host = start();
        // The replies to the start's queries redraw the tiles: let them all arrive first.
        var sent = -1;
        // The count is polled every 300 ms until two reads match, which means no more replies are
        // arriving.
        while (sent != _gateway.Received.Count) { sent = _gateway.Received.Count; System.Threading.Thread.Sleep(300); }

        // The licence comes back from the helper already off, and onLicensed makes every tile
        // react.
        var license = (LicenseKey)TestSupport.LicenseOff(host);
        license.onLicensed();

        Assert.All(host.Children, c => Assert.Equal("^LicenseExpired", c.Properties["mainStatus"]));
        Assert.Equal("License Expired", host.Child("Overview").Command("heat").Message);
        host.Child("0001").Operation("Mode", "Off");
        host.Child("0003").Operation("Mode", "melt");
        // Nothing new may reach the gateway within 0.3 seconds of the refused operations.
        Assert.False(TestSupport.WaitFor(() => _gateway.Received.Count > sent, 0.3));
    }

    [Fact]
    public void LicenceManagerTogglesTheDumpsAndDebugging()
    {
        var host = start();
        var license = (LicenseKey)TestSupport.License(host);
        // The serial device sits in the driver's non-public _device property, and its dump flags
        // are read by name.
        var device = host.Driver.GetType().GetProperty("_device", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Driver);
        bool dump(string name) => (bool)device.GetType().GetProperty(name).GetValue(device);

        // The rx and tx commands each set their own dump flag. The dp command then clears both.
        license.onCommand("th482 debug rx ");
        license.onCommand("th482 debug tx ");
        Assert.True(dump("doRxDump") && dump("doTxDump"));
        license.onCommand("th482 debug dp ");
        Assert.False(dump("doRxDump") || dump("doTxDump"));

        // Setting isDebugging on the licence and calling onDebugging carries the flag to the
        // driver.
        license.isDebugging = true;
        license.onDebugging();
        Assert.True(((TekmarPlatformGateway)host.Driver).isDebugging);
    }
}
