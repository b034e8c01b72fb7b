/*
 * Runs the Kasa platform from the 032_SOLNOTEC assembly inside an EntityHost, in local mode
 * against a KasaLocal LAN server or in cloud mode against KasaCloud. KasaPlatform is an xUnit
 * class fixture. Its constructor starts the LAN server on a free port, starts the host with one
 * outletTile setting, and waits for linking and for four tiles. The three subclasses differ only
 * in that setting. Each test class gets its own fixture instance, shared by all its facts, so
 * changes to plug state or tile settings carry over within a class. All classes are in the "Kasa"
 * collection, so xUnit runs them one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device;
using SOLNOTEC.SDK.Platform;
using Xunit;

/// <summary>The Kasa platform started by the host stand-in on the LAN stand-in, its tiles paired as the devices answer.</summary>
public abstract class KasaPlatform : IDisposable
{
    public readonly KasaLocal Lan;
    public readonly EntityHost Host;
    public CPLLCSDKPlatform Platform => (CPLLCSDKPlatform)Host.Entity;

    protected KasaPlatform(string outletTile)
    {
        // The listener is opened on port 0 only to get a free port from the OS, then stopped so
        // KasaLocal can bind it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Lan = new KasaLocal(port);
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        Host = new EntityHost(EntityHost.EntryPoint(System.Reflection.Assembly.Load("032_SOLNOTEC")));
        Host.Start(new Dictionary<string, string> { ["mode"] = "local", ["broadcastAddress"] = "127.0.0.2", ["port"] = port.ToString(), ["outletTile"] = outletTile });
        // Linking is awaited so discovery has finished before the tile wait starts.
        Platform.Linking.Wait();
        // The WaitFor result is not asserted here; Tile indexes Children by ID, so a missing tile
        // shows up in the test that asks for it.
        TestSupport.WaitFor(() => Host.Children.Count == 4);
    }

    public EntityHost Tile(string id) => Host.Children[id];

    public void Dispose()
    {
        // The host is disposed before the LAN server its devices talk to.
        Host.Dispose();
        Lan.Dispose();
    }
}

/// <summary>
/// Each subclass is its own fixture type, so each outletTile mode gets a separate platform and LAN.
/// </summary>
public class KasaLabelPlatform : KasaPlatform { public KasaLabelPlatform() : base("label") { } }
public class KasaInputPlatform : KasaPlatform { public KasaInputPlatform() : base("input") { } }
public class KasaSensorPlatform : KasaPlatform { public KasaSensorPlatform() : base("sensor") { } }

[Collection("Kasa")]
public class KasaPlatformTests : IClassFixture<KasaLabelPlatform>
{
    readonly KasaLabelPlatform _kasa;
    public KasaPlatformTests(KasaLabelPlatform kasa) { _kasa = kasa; }

    [Fact]
    public void The_platform_pairs_a_tile_for_each_device_by_its_kind()
    {
        // With outletTile label, the outlet 8006L1 gets a base tile and the other three devices
        // get light tiles.
        Assert.Equal(new[] { "CPLLCSDKBase", "CPLLCSDKPairedLight", "CPLLCSDKPairedLight", "CPLLCSDKPairedLight" },
            new[] { "8006L1", "8006L2", "8006L3", "8006L4" }.Select(id => _kasa.Tile(id).Entity.GetType().Name));
    }

    [Fact]
    public void The_outlet_label_tile_follows_the_outlet_with_its_configured_texts()
    {
        var tile = _kasa.Tile("8006L1");
        Assert.Equal("Kettle", tile.Prop("general:name"));
        Assert.Equal("icPowerOff", tile.Prop("state"));
        // The view from UI/uidefinitions/UiDefinitionControl.xml, a tile alone (no page to open).
        Assert.Contains("icon=\"{general:icon}\"", tile.Ui());
        Assert.DoesNotContain("navigation", tile.Ui());
        Assert.NotNull(tile.Entity.Events["On"]);
        Assert.NotNull(tile.Entity.Events["Off"]);
        // txtOn takes effect only when Apply returns true.
        tile.Set("txtOn", "Boiling");
        Assert.True(tile.Apply());
        // The relay is switched on the LAN side and poll reads it back. There is no WaitFor, so
        // poll must update the tile before it returns.
        _kasa.Lan.Find("Kettle").Plug.Relay = 1;
        _kasa.Platform.poll(_kasa.Platform.Keeper);
        Assert.Equal("icPowerOn", tile.Prop("state"));
        Assert.Equal("Boiling", tile.Prop("general:message"));
        Assert.Equal("True", tile.Prop("general:initialized"));
    }

    [Fact]
    public void The_light_tile_drives_the_dimmer_and_the_bulb()
    {
        // Level 0.65 becomes brightness 65.
        _kasa.Tile("8006L2").Do("lightDimmer:setLevel", new Dictionary<string, string> { ["level"] = "0.65", ["transitionTime"] = "0" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Hall").Plug.Brightness == 65));
        // Hue level 0.25 becomes 90 (0.25 × 360), and setting a hue leaves the colour temperature
        // at 0.
        _kasa.Tile("8006L3").Do("lightColor:setHue", new Dictionary<string, string> { ["level"] = "0.25", ["transitionTime"] = "0" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Reading Lamp").Plug.Hue == 90 && _kasa.Lan.Find("Reading Lamp").Plug.ColorTemp == 0));
    }

    [Fact]
    public void An_expired_licence_takes_the_light_tile_out_and_stops_its_updates()
    {
        var tile = (CPLLCSDKPlatformExtension)_kasa.Tile("8006L4").Entity;
        var before = _kasa.Tile("8006L4").Prop("lightColor:hue");
        // With the licence off, the tile must report extensionInstalled False.
        tile.onLicenseStateChanged(false);
        Assert.Equal("False", _kasa.Tile("8006L4").Prop("general:extensionInstalled"));
        var strip = _kasa.Platform.Keeper.Devices.First(d => d.Name == "Shelf Strip").Lights.Single();
        // The strip's hue is changed and Update is called, yet the shown hue must stay at its
        // earlier value.
        strip.H = 10;
        tile.Update();
        Assert.Equal(before, _kasa.Tile("8006L4").Prop("lightColor:hue"));
        // The licence is turned back on at the end, which keeps the shared fixture usable for the
        // other facts.
        tile.onLicenseStateChanged(true);
        Assert.Equal("True", _kasa.Tile("8006L4").Prop("general:extensionInstalled"));
    }

    [Fact]
    public void A_button_and_a_cover_get_their_tiles()
    {
        // Devices added through Keeper.onAdd after linking still get tiles, chosen by kind: a
        // button device and a tri-state device.
        _kasa.Platform.Keeper.onAdd(new SOLNOTECButtonDevice { ID = "button1", Name = "Doorbell" });
        _kasa.Platform.Keeper.onAdd(new SOLNOTECTriStateDevice { ID = "cover1", Name = "Blind" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Host.Children.ContainsKey("button1") && _kasa.Host.Children.ContainsKey("cover1")));
        var button = _kasa.Tile("button1");
        Assert.IsType<CPLLCSDKPairedButton>(button.Entity);
        button.Do("enabled");
        Assert.Contains("action=\"command:press\"", button.Ui());
        // Events are counted before the press, so only events raised by it are searched.
        var before = button.Events.Count;
        button.Do("buttonPress");
        Assert.Contains("button1 cePressed: button is Pressed", button.Events.Skip(before));
        var cover = _kasa.Tile("cover1");
        Assert.IsType<CPLLCSDKPairedCover>(cover.Entity);
        Assert.Equal("rollershade", cover.Prop("mainTitle"));
        cover.Do("enabled");
        var count = cover.Events.Count;
        // The cover's bu022 action raises its event and then reports bu022 disabled and bu020
        // enabled.
        cover.Do("setBu022");
        Assert.True(TestSupport.WaitFor(() => cover.Events.Skip(count).Contains("cover1 bu022: rollershade is On")));
        Assert.Equal("icPowerOff", cover.Prop("mainIcon"));
        Assert.Equal("False", cover.Prop("bu022E"));
        Assert.Equal("True", cover.Prop("bu020E"));
    }
}

[Collection("Kasa")]
public class KasaRelayTileTests : IClassFixture<KasaInputPlatform>
{
    readonly KasaInputPlatform _kasa;
    public KasaRelayTileTests(KasaInputPlatform kasa) { _kasa = kasa; }

    [Fact]
    public void The_input_boolean_tile_switches_and_raises_its_events()
    {
        var tile = _kasa.Tile("8006L1");
        // In input mode the outlet's tile is the input boolean kind.
        Assert.IsType<CPLLCSDKPairedInputBoolean>(tile.Entity);
        tile.Do("setBu020");
        Assert.Contains("8006L1 bu020: input is On", tile.Events);
        tile.Do("setBu021");
        Assert.Contains("8006L1 bu021: input is Off", tile.Events);
    }
}

[Collection("Kasa")]
public class KasaSensorTileTests : IClassFixture<KasaSensorPlatform>
{
    readonly KasaSensorPlatform _kasa;
    public KasaSensorTileTests(KasaSensorPlatform kasa) { _kasa = kasa; }

    [Fact]
    public void The_binary_sensor_tile_takes_its_icons_and_texts_from_its_settings()
    {
        var tile = _kasa.Tile("8006L1");
        Assert.IsType<CPLLCSDKPairedBinarySensor>(tile.Entity);
        // Unlike the input boolean tile, the binary sensor tile has no setBu020 command.
        Assert.Null(tile.Entity.GetCommand("setBu020"));
        tile.Set("txtIconClose", "icDoorClosed");
        tile.Set("txtClose", "Shut");
        Assert.True(tile.Apply());
        // The applied settings must land on the platform's outlet object, and the close text fills
        // both textClose and uiClose.
        var outlet = _kasa.Platform.Keeper.Devices.Single(d => d.Name == "Kettle").Outlets.Single();
        Assert.Equal("icDoorClosed", outlet.iconClose);
        Assert.Equal("Shut", outlet.textClose);
        Assert.Equal("Shut", outlet.uiClose);
    }
}

[Collection("Kasa")]
public class KasaCloudPlatformTests : IDisposable
{
    readonly KasaCloud _cloud = KasaCloud.Start(0);
    /// <summary>
    /// Only start sets _host, so it stays null if a test fails before starting a host, hence the ?.
    /// in Dispose.
    /// </summary>
    EntityHost _host;

    EntityHost start(string password)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        _host = new EntityHost(EntityHost.EntryPoint(System.Reflection.Assembly.Load("032_SOLNOTEC")));
        _host.Start(new Dictionary<string, string> { ["mode"] = "cloud", ["cloudUrl"] = _cloud.Url, ["Username"] = KasaCloud.User, ["Password"] = password });
        ((CPLLCSDKPlatform)_host.Entity).Linking.Wait();
        return _host;
    }

    public void Dispose()
    {
        _host?.Dispose();
        _cloud.Dispose();
    }

    [Fact]
    public void In_cloud_mode_the_tiles_drive_the_devices_through_passthrough()
    {
        var host = start(KasaCloud.Password);
        // Eight tiles are expected, sorted because pairing order is not checked; 8006B1 pairs as a
        // plain base tile.
        Assert.Equal(new[] { "8006A100", "8006A101", "8006A102", "8006B1", "8006C1", "8006D1", "8006E1", "8006F1" }, host.Children.Keys.OrderBy(k => k));
        Assert.IsType<SOLNOTEC.SDK.Platform.Base.CPLLCSDKBase>(host.Children["8006B1"].Entity);
        // light:off goes through the cloud and must set the device's relay to 0 there.
        host.Children["8006C1"].Do("light:off");
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006C1").Relay == 0));
        Assert.Equal("False", host.Children["8006C1"].Prop("light:isOn"));
    }

    [Fact]
    public void A_refused_login_pairs_nothing()
    {
        var host = start("wrong");
        // Linking completes with false, and no tile is paired.
        Assert.False(((CPLLCSDKPlatform)host.Entity).Linking.Result);
        Assert.Empty(host.Children);
        List<string> log;
        // The shared ErrorLog list is copied under its lock before it is searched.
        lock (Crestron.SimplSharp.ErrorLog.Entries) log = Crestron.SimplSharp.ErrorLog.Entries.ToList();
        Assert.Contains(log, e => e.Contains("KASA invalid login"));
    }
}

[Collection("Kasa")]
public class KasaRelayTileDeviceTests : IClassFixture<KasaInputPlatform>
{
    readonly KasaInputPlatform _kasa;
    public KasaRelayTileDeviceTests(KasaInputPlatform kasa) { _kasa = kasa; }

    [Fact]
    public void The_input_boolean_tile_switches_the_outlet_and_follows_it()
    {
        var tile = _kasa.Tile("8006L1");
        var plug = _kasa.Lan.Find("Kettle").Plug;
        tile.Do("setBu020");
        // Each failure message lists the requests the LAN server received.
        Assert.True(TestSupport.WaitFor(() => plug.Relay == 1), "on: " + string.Join(";", _kasa.Lan.Requests));
        tile.Do("setBu021");
        Assert.True(TestSupport.WaitFor(() => plug.Relay == 0), "off: " + string.Join(";", _kasa.Lan.Requests));
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainStatus") == "Off"));
        // The relay is switched on the plug itself, and poll must carry it back to the tile as On.
        plug.Relay = 1;
        _kasa.Platform.poll(_kasa.Platform.Keeper);
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainStatus") == "On"));
    }
}

[Collection("Kasa")]
public class KasaSensorTileDeviceTests : IClassFixture<KasaSensorPlatform>
{
    readonly KasaSensorPlatform _kasa;
    public KasaSensorTileDeviceTests(KasaSensorPlatform kasa) { _kasa = kasa; }

    [Fact]
    public void The_binary_sensor_tile_follows_the_outlet()
    {
        var tile = _kasa.Tile("8006L1");
        // The tile starts as Off because the plug's relay has not been switched in this fixture.
        Assert.Equal("Off", tile.Prop("mainStatus"));
        _kasa.Lan.Find("Kettle").Plug.Relay = 1;
        _kasa.Platform.poll(_kasa.Platform.Keeper);
        Assert.True(TestSupport.WaitFor(() => tile.Prop("mainStatus") == "On"));
    }

    [Fact]
    public void The_binary_sensor_settings_reach_its_buttons()
    {
        var tile = _kasa.Tile("8006L1");
        tile.Set("txtIconClose", "icDoorClosed");
        tile.Set("txtClose", "Shut");
        tile.Set("txtIconOpen", "icDoorOpen");
        tile.Set("txtOpen", "Ajar");
        Assert.True(tile.Apply());
        // Close settings land on the bu020 button and open settings on bu021, each as an icon (I)
        // and a label (L).
        Assert.Equal(new[] { "icDoorClosed", "Shut", "icDoorOpen", "Ajar" }, new[] { "bu020I", "bu020L", "bu021I", "bu021L" }.Select(tile.Prop));
    }
}
