using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Devices;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device;
using Xunit;

/// <summary>The Kasa devices on the LAN (the KasaLocal stand-in), found once by the driver's broadcast.</summary>
public class KasaLan : IDisposable
{
    public readonly KasaLocal Lan;
    public readonly SOLNOTECKasaLocal Kasa = new SOLNOTECKasaLocal();
    public readonly List<SOLNOTECBaseDevice> Added = new List<SOLNOTECBaseDevice>();
    public readonly List<SOLNOTECBaseDevice> Updated = new List<SOLNOTECBaseDevice>();
    public readonly List<string> Steps = new List<string>();
    public readonly bool Linked;

    public KasaLan()
    {
        // Binding port 0 lets the OS pick a free port. The listener is stopped at once so
        // KasaLocal can take that same port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Lan = new KasaLocal(port);
        // This is process-wide and must be set before Link broadcasts. Devices are expected from
        // this address up to 127.0.0.5.
        GlobalOmKasa.KasaLocalBroadcastIP = "127.0.0.2";
        Kasa.Port = port;
        Kasa.onBegin += () => Steps.Add("begin");
        Kasa.onEnd += () => Steps.Add("end");
        // These handlers take a lock because the driver may raise onAdd and onUpdate off the test
        // thread.
        Kasa.onAdd += d => { lock (Added) Added.Add(d); };
        Kasa.onUpdate += d => { lock (Updated) Updated.Add(d); };
        // Link runs once here, so every test of the class shares one discovery and the same device
        // objects. Its result is kept for a test to assert.
        Linked = Kasa.Link(10, 1, 5);
    }

    public void Dispose()
    {
        Kasa.Dispose();
        Lan.Dispose();
    }
}

/// <summary>
/// One KasaLan serves the whole class. A state that one test sets on a device or plug stays for the
/// tests run after it.
/// </summary>
public class KasaLocalTests : IClassFixture<KasaLan>
{
    readonly KasaLan _lan;
    public KasaLocalTests(KasaLan lan) { _lan = lan; }

    /// <summary>
    /// First throws when no device has the name, so a missing device fails the test here.
    /// </summary>
    SOLNOTECKasaDevice device(string name) => _lan.Kasa.Devices.First(d => d.Name == name);

    [Fact]
    public void Broadcast_finds_each_device_at_its_address_and_builds_its_outlet_switch_or_light()
    {
        Assert.True(_lan.Linked);
        // Exactly one begin and one end means the fixture ran a single discovery pass.
        Assert.Equal(new[] { "begin", "end" }, _lan.Steps);
        // Sorted because devices answer the broadcast in any order.
        Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.5" }, _lan.Kasa.Devices.Select(d => d.URL).OrderBy(u => u));
        Assert.False(device("Kettle").Outlets.Single().isOn);
        var hall = device("Hall").Switches.Single();
        Assert.True(hall.isDimmable);
        Assert.Equal(40, hall.I);
        var lamp = device("Reading Lamp").Lights.Single();
        Assert.Equal(SOLNOTECLightCat.colorHSVTunable, lamp.Category);
        Assert.Equal(2500, lamp.Warm);
        Assert.Equal(3000, lamp.T);
        // Added.Count + 4 equals 8 only when Added.Count is 4, one onAdd per address above.
        Assert.Equal(8, _lan.Added.Count + 4);
    }

    [Fact]
    public void Commands_go_over_tcp_and_the_light_reads_its_state_back()
    {
        device("Kettle").Outlets.Single().setClose();
        // Commands go out asynchronously, so the plug's side is polled until it changes.
        Assert.True(TestSupport.WaitFor(() => _lan.Lan.Find("Kettle").Plug.Relay == 1));

        var hall = device("Hall").Switches.Single();
        hall.I = 75;
        hall.setI();
        Assert.True(TestSupport.WaitFor(() => _lan.Lan.Find("Hall").Plug.Brightness == 75));

        var lamp = device("Reading Lamp").Lights.Single();
        lamp.I = 50;
        lamp.T = 5000;
        lamp.setT();
        Assert.True(TestSupport.WaitFor(() => _lan.Lan.Find("Reading Lamp").Plug.ColorTemp == 5000));
        Assert.Equal(50, _lan.Lan.Find("Reading Lamp").Plug.LightBrightness);

        var strip = device("Shelf Strip").Lights.Single();
        strip.setOn();
        // Both sides are awaited: the plug's state, and isOn as the driver read it back from the
        // reply.
        Assert.True(TestSupport.WaitFor(() => _lan.Lan.Find("Shelf Strip").Plug.OnOff == 1 && strip.isOn));
        // The strip must be driven through the lightStrip service's set_light_state, with on_off
        // as the first field.
        Assert.Contains(_lan.Lan.Requests, r => r.StartsWith("{\"smartlife.iot.lightStrip\":{\"set_light_state\":{\"on_off\":1"));
    }

    [Fact]
    public void Polling_reads_each_device_again()
    {
        _lan.Lan.Find("Hall").Plug.Relay = 1;
        _lan.Lan.Find("Hall").Plug.Brightness = 20;
        // The asserts follow without waiting, so update must have read every device before it
        // returns.
        _lan.Kasa.update();
        var hall = device("Hall").Switches.Single();
        Assert.True(hall.isOn);
        Assert.Equal(20, hall.I);
        Assert.Contains(_lan.Updated, d => d == device("Hall"));
    }
}

/// <summary>
/// The Kasa collection keeps these tests from running alongside the other classes in it. The cloud
/// domain set below is process-wide.
/// </summary>
[Collection("Kasa")]
public class KasaCloudTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own cloud, driver and
    /// lists.
    /// </summary>
    readonly KasaCloud _cloud = KasaCloud.Start(0);
    readonly SOLNOTECKasaCloud _kasa = new SOLNOTECKasaCloud();
    readonly List<SOLNOTECBaseDevice> _added = new List<SOLNOTECBaseDevice>();
    readonly List<SOLNOTECBaseDevice> _updated = new List<SOLNOTECBaseDevice>();

    public KasaCloudTests()
    {
        // Set before any Link, which is the call that logs in.
        GlobalOmKasa.KasaCloudDomain = _cloud.Url;
        _kasa.onAdd += d => _added.Add(d);
        _kasa.onUpdate += d => _updated.Add(d);
    }

    public void Dispose()
    {
        _kasa.Dispose();
        _cloud.Dispose();
    }

    SOLNOTECKasaDevice device(string name) => _kasa.Devices.First(d => d.Name == name);

    [Fact]
    public void Link_logs_in_lists_the_devices_and_builds_those_of_known_models()
    {
        Assert.True(_kasa.Link(KasaCloud.User, KasaCloud.Password));
        Assert.Equal(8, _kasa.Devices.Count);
        Assert.False(device("Porch").Switches.Single().isDimmable);
        Assert.Equal(60, device("Dining").Switches.Single().I);
        Assert.Equal(80, device("Desk Lamp").Lights.Single().I);
        Assert.Equal(9000, device("Desk Lamp").Lights.Single().Cool);
        Assert.Equal(240, device("TV Strip").Lights.Single().H);
        Assert.Single(device("Coffee Maker").Outlets);
        // The HS103 plug, an outlet for each child of the KP303 strip, and the switch, dimmer, bulb and strip.
        Assert.Equal(8, _added.Count);
        // Each child's ID is the strip's ID with a two-digit index appended, so 8006A1 gives
        // 8006A100 to 8006A102.
        Assert.Equal(new[] { "8006A100", "8006A101", "8006A102" }, device("Power Strip").Outlets.Select(o => o.ID));
        Assert.True(device("Power Strip").Outlets[2].isOn);
    }

    [Fact]
    public void A_wrong_password_is_an_invalid_login()
    {
        var invalid = false;
        _kasa.onInvalidLogin += () => invalid = true;
        Assert.False(_kasa.Link(KasaCloud.User, "wrong"));
        Assert.True(invalid);
    }

    [Fact]
    public void Polling_reads_the_device_through_passthrough_and_an_expired_session_logs_in_again()
    {
        Assert.True(_kasa.Link(KasaCloud.User, KasaCloud.Password));
        _cloud.Device("8006E1").OnOff = 0;
        _cloud.Device("8006D1").Brightness = 15;
        _cloud.Device("8006D1").Relay = 1;
        // The tokens expire after the state changes, so each updateDevice must log in again before
        // it reads through passthrough.
        _cloud.ExpireTokens();
        Assert.True(_kasa.updateDevice(device("Desk Lamp")));
        Assert.True(_kasa.updateDevice(device("Dining")));
        Assert.False(device("Desk Lamp").Lights.Single().isOn);
        Assert.Equal(15, device("Dining").Switches.Single().I);
        // This count includes the Link above, so Link must raise no onUpdate. Each updateDevice
        // must raise exactly one.
        Assert.Equal(2, _updated.Count);
    }

    [Fact]
    public void A_poll_ends_when_the_expired_session_cannot_log_in_again()
    {
        Assert.True(_kasa.Link(KasaCloud.User, KasaCloud.Password));
        // The failed Link leaves the driver holding the wrong password, so the re-login after
        // expiry is refused.
        Assert.False(_kasa.Link(KasaCloud.User, "wrong"));
        _cloud.ExpireTokens();
        // The poll runs on its own task so that a poll retrying forever fails the 5 s wait instead
        // of hanging the run.
        var poll = System.Threading.Tasks.Task.Run(() => _kasa.updateDevice(device("Dining")));
        Assert.True(poll.Wait(5000));
        Assert.False(poll.Result);
    }

    [Fact]
    public void Control_sends_relay_dimmer_bulb_and_strip_commands()
    {
        Assert.True(_kasa.Link(KasaCloud.User, KasaCloud.Password));
        device("Power Strip").Outlets[1].setClose();
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006A1").Children[1].State == 1));
        // Only the addressed child may switch; child 0 keeps its state.
        Assert.Equal(0, _cloud.Device("8006A1").Children[0].State);
        device("Porch").Switches.Single().setOff();
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006C1").Relay == 0));
        var dining = device("Dining").Switches.Single();
        dining.I = 35;
        dining.setI();
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006D1").Brightness == 35));
        var lamp = device("Desk Lamp").Lights.Single();
        lamp.H = 120; lamp.S = 50; lamp.I = 70;
        lamp.setHSV();
        // setHSV must send colour temperature 0 along with the hue, and the wait covers both.
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006E1").Hue == 120 && _cloud.Device("8006E1").ColorTemp == 0));
        Assert.Equal(70, _cloud.Device("8006E1").LightBrightness);
        device("TV Strip").Lights.Single().setOff();
        Assert.True(TestSupport.WaitFor(() => _cloud.Device("8006F1").OnOff == 0));
    }
}
