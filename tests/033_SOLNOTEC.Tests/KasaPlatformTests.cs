using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.SDK.Kasa.Local;
using SOLNOTEC.SDK.Platform.Light;
using SOLNOTEC.SDK.Platform.Outlet;
using Xunit;

/// <summary>033's Kasa platform started by the host stand-in on the LAN stand-in, an entity made for each device that answers.</summary>
public class KasaLan : IDisposable
{
    public readonly KasaLocal Lan;
    public readonly EntityHost Host;
    public KasaPlatform Platform => (KasaPlatform)Host.Entity;

    public KasaLan()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Lan = new KasaLocal(port);
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        Host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("033_SOLNOTEC")));
        Host.Start(new Dictionary<string, string> { ["mode"] = "local", ["broadcastAddress"] = "127.0.0.2", ["port"] = port.ToString() });
        Platform.Linking.Wait();
        // The wait's result is ignored, so a missing entity fails in the test that uses it.
        TestSupport.WaitFor(() => Host.Children.Count == 4);
    }

    public EntityHost Entity(string id) => Host.Children[id];

    public void Dispose()
    {
        Host.Dispose();
        Lan.Dispose();
    }
}

/// <summary>
/// Kasa033 runs these classes one at a time. KasaLicenceTests builds a second KasaLan of its own in
/// this collection.
/// </summary>
[Collection("Kasa033")]
public class KasaLanTests : IClassFixture<KasaLan>
{
    readonly KasaLan _kasa;
    public KasaLanTests(KasaLan kasa) { _kasa = kasa; }

    [Fact]
    public void Local_discovery_makes_an_entity_for_each_device_and_polling_updates_it()
    {
        Assert.Equal(new[] { "CPLLCSDKOutlet", "CPLLCSDKLight", "CPLLCSDKLight", "CPLLCSDKLight" },
            new[] { "8006L1", "8006L2", "8006L3", "8006L4" }.Select(id => _kasa.Entity(id).Entity.GetType().Name));
        var outlet = _kasa.Entity("8006L1");
        Assert.Equal("Kettle", outlet.Prop("FriendlyName"));
        _kasa.Lan.Find("Kettle").Plug.Relay = 1;
        _kasa.Platform.poll(_kasa.Platform.Keeper);
        Assert.True(TestSupport.WaitFor(() => outlet.Prop("HighLimit") == "OutletIsOn"));
        Assert.Equal("OutletIsOff", outlet.Prop("LowLimit"));
        _kasa.Lan.Find("Kettle").Plug.Relay = 0;
        _kasa.Platform.poll(_kasa.Platform.Keeper);
        Assert.True(TestSupport.WaitFor(() => outlet.Prop("HighLimit") == "OutletIsOff"));
    }

    [Fact]
    public void The_outlet_entity_toggles_the_plug_and_raises_the_event_of_its_state()
    {
        var outlet = _kasa.Entity("8006L1");
        var plug = _kasa.Lan.Find("Kettle").Plug;
        // The shared Kettle may be left on by another test, so the toggle starts from a polled off
        // state.
        plug.Relay = 0;
        _kasa.Platform.poll(_kasa.Platform.Keeper);
        // Counted before the toggle, so only events it raised are searched.
        var before = outlet.Events.Count;
        outlet.Do("ToggleTurnOutlet");
        Assert.True(TestSupport.WaitFor(() => plug.Relay == 1));
        Assert.True(TestSupport.WaitFor(() => outlet.Events.Skip(before).Contains("8006L1 TurnOnOutlet: turning on outlet")));
        outlet.Do("TurnOffOutlet");
        Assert.True(TestSupport.WaitFor(() => plug.Relay == 0));
    }

    [Fact]
    public void The_light_entities_set_the_level_colour_and_temperature()
    {
        var dimmer = _kasa.Entity("8006L2");
        Assert.NotNull(dimmer.Prop("Level"));
        // The dimmer entity exposes Level but no IsOn.
        Assert.Null(dimmer.Prop("IsOn"));
        dimmer.Do("SetPowerPercent", new Dictionary<string, string> { ["value"] = "0.65", ["time"] = "0" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Hall").Plug.Brightness == 65));
        Assert.Equal("0.65", dimmer.Prop("Level"));
        var bulb = _kasa.Entity("8006L3");
        bulb.Do("SetHue", new Dictionary<string, string> { ["value"] = "0.25", ["time"] = "0" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Reading Lamp").Plug.Hue == 90));
        // Read before the temperature change, which must leave the bulb's brightness as it was.
        var level = _kasa.Lan.Find("Reading Lamp").Plug.LightBrightness;
        bulb.Do("COLOR", new Dictionary<string, string> { ["t"] = "3000" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Reading Lamp").Plug.ColorTemp == 3000));
        Assert.Equal(level, _kasa.Lan.Find("Reading Lamp").Plug.LightBrightness);
        // The bulb's replies come back as updates of the entity; the last one carries the temperature.
        Assert.True(TestSupport.WaitFor(() => bulb.Prop("Temperature") == "3000" && bulb.Prop("TuningMode") == "White"));
    }

    [Fact]
    public void Fade_to_off_dims_the_light()
    {
        var dimmer = _kasa.Entity("8006L2");
        dimmer.Do("SetPowerPercent", new Dictionary<string, string> { ["value"] = "0.5", ["time"] = "0" });
        Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Hall").Plug.Brightness == 50));
        dimmer.Do("FadeToOff", new Dictionary<string, string> { ["value"] = "up" });
        // The finally sends the down form even if the wait fails, since the Hall dimmer is shared
        // with the other tests of the class.
        try { Assert.True(TestSupport.WaitFor(() => _kasa.Lan.Find("Hall").Plug.Brightness < 48)); }
        finally { dimmer.Do("FadeToOff", new Dictionary<string, string> { ["value"] = "down" }); }
    }
}

/// <summary>The licence state pushed to every entity, on a platform of its own (it stays revoked).</summary>
[Collection("Kasa033")]
public class KasaLicenceTests : IDisposable
{
    /// <summary>
    /// This is built per test rather than as a class fixture, so the revoked licence never reaches
    /// the shared KasaLan.
    /// </summary>
    readonly KasaLan _kasa = new KasaLan();
    public void Dispose() => _kasa.Dispose();

    [Fact]
    public void A_revoked_licence_reaches_every_entity_and_stops_the_outlet_actions()
    {
        // The licence is reached by its private field name. Renaming the field makes GetField
        // return null and this test throw.
        var field = typeof(SOLNOTEC.SDK.Platform.CPLLCSDKPlatform).GetField("license", BindingFlags.Instance | BindingFlags.NonPublic);
        var license = (SOLNOTEC.License.LicenseKey)field.GetValue(_kasa.Platform);
        license.isLicensed = false;
        // Clearing isLicensed alone pushes nothing; onLicensed is what reaches the entities.
        license.onLicensed();
        var outlet = _kasa.Entity("8006L1");
        Assert.Equal("License Revoked", outlet.Prop("Status"));
        Assert.Equal("False", _kasa.Entity("8006L2").Prop("ServiceStatusOk"));
        var before = _kasa.Lan.Requests.Count;
        outlet.Do("TurnOnOutlet");
        // No change is expected, so there is nothing to wait on. The 200 ms give a request sent by
        // mistake time to arrive.
        System.Threading.Thread.Sleep(200);
        Assert.Equal(0, _kasa.Lan.Find("Kettle").Plug.Relay);
        // An unchanged request count shows the action stopped before any request left for the LAN.
        Assert.Equal(before, _kasa.Lan.Requests.Count);
    }
}

[Collection("Kasa033")]
public class KasaCloudTests : IDisposable
{
    readonly KasaCloud _cloud = KasaCloud.Start(0);
    EntityHost _host;

    EntityHost start(string password, string mode = "cloud")
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        _host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("033_SOLNOTEC")));
        _host.Start(new Dictionary<string, string> { ["mode"] = mode, ["cloudUrl"] = _cloud.Url, ["Username"] = KasaCloud.User, ["Password"] = password });
        ((KasaPlatform)_host.Entity).Linking.Wait();
        return _host;
    }

    public void Dispose()
    {
        _host?.Dispose();
        _cloud.Dispose();
    }

    [Fact]
    public void Cloud_login_lists_the_devices_and_the_entities_drive_them_through_passthrough()
    {
        var host = start(KasaCloud.Password);
        Assert.Equal(new[] { "8006A100", "8006A101", "8006A102", "8006B1", "8006C1", "8006D1", "8006E1", "8006F1" }, host.Children.Keys.OrderBy(k => k));
        Assert.IsType<CPLLCSDKOutlet>(host.Children["8006B1"].Entity);
        Assert.IsType<CPLLCSDKLight>(host.Children["8006C1"].Entity);
        host.Children["8006C1"].Do("TurnOff");
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006C1").Relay == 0));
        host.Children["8006B1"].Do("TurnOnOutlet");
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006B1").Relay == 1));
    }

    [Fact]
    public void Cloud_polling_brings_the_devices_state_to_the_entities()
    {
        var host = start(KasaCloud.Password);
        var platform = (KasaPlatform)host.Entity;
        _cloud.Device("8006B1").Relay = 1;
        platform.poll(platform.Keeper);
        Assert.True(TestSupport.WaitFor(() => host.Children["8006B1"].Prop("HighLimit") == "OutletIsOn"));
        _cloud.Device("8006B1").Relay = 0;
        platform.poll(platform.Keeper);
        Assert.True(TestSupport.WaitFor(() => host.Children["8006B1"].Prop("HighLimit") == "OutletIsOff"));
    }

    [Fact]
    public void A_refused_login_makes_no_entity()
    {
        var host = start("wrong");
        Assert.False(((KasaPlatform)host.Entity).Linking.Result);
        Assert.Empty(host.Children);
        List<string> log;
        lock (Crestron.SimplSharp.ErrorLog.Entries) log = Crestron.SimplSharp.ErrorLog.Entries.ToList();
        Assert.Contains(log, e => e.Contains("KASA invalid login"));
    }

    [Fact]
    public void A_mode_other_than_local_or_cloud_is_refused()
    {
        // Any mode other than local or cloud must report a host error and leave Keeper null.
        var host = start(KasaCloud.Password, "serial");
        Assert.Contains(host.Errors.Values, e => e != null);
        Assert.Null(((KasaPlatform)host.Entity).Keeper);
    }
}
