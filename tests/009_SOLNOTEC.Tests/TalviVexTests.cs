using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.License;
using SOLNOTEC.TalviVex.Platform;
using Xunit;

public class TalviVexTests : IDisposable
{
    /// <summary>
    /// The ids of discovered tiles in discovery order: channel tiles carry a letter suffix, motor
    /// units do not.
    /// </summary>
    static readonly string[] Paired = { "UID11.A", "UID11.B", "UID12.A", "UID21", "UID22" };
    readonly TalviVex _controller = TalviVex.Start(0, TalviVex.User, TalviVex.Password);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public TalviVexTests()
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
    }

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _controller.Dispose();
    }

    /// <summary>
    /// A test can pass a wrong password through the default argument.
    /// </summary>
    Dictionary<string, string> settings(string password = TalviVex.Password) => new Dictionary<string, string>
    {
        ["ipAddress"] = "127.0.0.1:" + _controller.Port, ["ipUsername"] = TalviVex.User, ["ipPassword"] = password,
    };

    /// <summary>
    /// count is the number of tiles expected; discovery fails the test after 5 s.
    /// </summary>
    DriverHost start(Dictionary<string, string> values = null, int count = 5)
    {
        var host = new DriverHost(typeof(PlatformGateway));
        _hosts.Add(host);
        host.Start(values ?? settings());
        Assert.True(TestSupport.WaitFor(() => host.Children.Count >= count, 5), "discovery");
        return host;
    }

    bool sent(string line) => TestSupport.WaitFor(() => _controller.Received.Contains(line));

    /// <summary>
    /// Equals compares boxed values, so the type has to match: (short)80 is not equal to 80.
    /// </summary>
    static bool shows(DriverHost tile, string key, object value)
    {
        object shown;
        return TestSupport.WaitFor(() => tile.Properties.TryGetValue(key, out shown) && Equals(shown, value));
    }

    [Fact]
    public void LogsInDiscoversAndPairsLightChannelsAndMotorUnits()
    {
        var host = start();

        Assert.Equal(Paired, host.Children.Select(c => c.Information.Id));
        Assert.Equal(new[] { "Island", "Cove", "Hall Lights", "Living Shades", "Terrace" }, host.Children.Select(c => c.Information.Name));
        Assert.Equal("TalviVexMotorExtension", host.Child("UID21").Driver.GetType().Name);
        Assert.Equal("TalviVexLightingExtension", host.Child("UID12.A").Driver.GetType().Name);
        // Login is an empty line, the user and the password; discovery follows.
        Assert.Equal(new[] { "", "admin", "e-node", ">DISCOVER;" }, _controller.Received.Take(4));
        Assert.True(shows(host.Child("UID21"), "motor4", (short)80));
        Assert.Equal("Shade 4", host.Child("UID21").Properties["motor4l"]);
    }

    [Fact]
    public void ConnectAgainAfterADisconnectPairsTheTilesAgainAndSendsEachCommandOnce()
    {
        var host = start();
        var gateway = (PlatformGateway)host.Driver;

        gateway.Disconnect();
        // Disconnect removes every child tile.
        Assert.Empty(host.Children);
        gateway.Connect();

        Assert.True(TestSupport.WaitFor(() => host.Children.Count == 5, 5), "discovery");
        Assert.Equal(Paired, host.Children.Select(c => c.Information.Id));
        host.Child("UID11.A").Command("on");
        Assert.True(sent("#1.1.1.LED=ON:2;"));
        // After a reconnect the command goes out once, not once per connect.
        Assert.Single(_controller.Received, r => r == "#1.1.1.LED=ON:2;");
    }

    [Fact]
    public void ConnectionDefaultsComeFromTheFillInsFile()
    {
        // The fill-ins path is fixed and outside the per-test settings directory, so it is deleted
        // in finally to keep other tests from reading it.
        var file = "/user/Data/ThirdParty/SOLNOTEC/009_SOLNOTEC.fillins";
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "[{\"key\":\"ip\",\"value\":\"127.0.0.1:" + _controller.Port + "\"},{\"key\":\"user\",\"value\":\"admin\"},"
            + "{\"key\":\"pass\",\"value\":\"e-node\"},{\"key\":\"motors\",\"value\":\"2\"}]");
        try
        {
            // With empty settings the address and login come from the file. Motors 2 adds UIDWM1
            // and UIDWM2, for seven tiles.
            var host = start(new Dictionary<string, string>(), 7);
            Assert.Equal(Paired.Concat(new[] { "UIDWM1", "UIDWM2" }), host.Children.Select(c => c.Information.Id));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void WrongPasswordPairsNothing()
    {
        var host = new DriverHost(typeof(PlatformGateway));
        _hosts.Add(host);
        host.Start(settings("wrong"));

        Assert.False(TestSupport.WaitFor(() => host.Children.Count > 0, 1));
        // After a wrong password nothing more is sent, not even the discover line.
        Assert.Equal(new[] { "", "admin", "wrong" }, _controller.Received);
    }

    [Fact]
    public void WildcardLightTakesItsAddressAndTheFixtureBelowIt()
    {
        var values = settings();
        values["numLights"] = "1";
        // numLights 1 adds the single wildcard UIDWL1, for six tiles.
        var wildcard = start(values, 6).Child("UIDWL1");
        Assert.True(shows(wildcard, "colorv", false));

        wildcard.Set("numZone", "1");
        wildcard.Set("numGroup", "1");
        wildcard.Set("numNode", "9");
        // Connect again so the new zone, group and node are read; 1, 1 and 9 give #1.1.9.
        wildcard.Connect();
        wildcard.Command("on");

        Assert.True(sent("#1.1.9.LED=ON:2;"));
        Assert.True((bool)wildcard.Properties["colorv"]);
        Assert.True((bool)wildcard.Properties["solarv"]);
    }

    [Fact]
    public void ControllerPushesReachTheTiles()
    {
        var host = start();
        var island = host.Child("UID11.A");
        var shades = host.Child("UID21");

        _controller.Apply("#1.1.1.LED=HSV,30.60.200:0;");
        _controller.Apply("#2.1.3.MOTOR=GOTO,45;");

        // The third HSV value is shown as the intensity.
        Assert.True(shows(island, "int", (short)200));
        Assert.Equal((short)30, island.Properties["hue"]);
        Assert.Equal("icLightsOnRegular", island.Properties["mainIcon"]);
        // #2.1.3 addresses motor 3 of UID21.
        Assert.True(shows(shades, "motor3", (short)45));
    }

    [Fact]
    public void LicenceManagerTestCommandInjectsAMotorUnit()
    {
        var host = start();
        var license = (LicenseKey)TestSupport.License(host);

        // test2 adds the unit UID88 with preset values.
        license.onCommand("test2");

        Assert.True(TestSupport.WaitFor(() => host.Children.Any(c => c.Information.Id == "UID88")));
        Assert.True(shows(host.Child("UID88"), "motor2", (short)66));
        Assert.True(shows(host.Child("UID88"), "button3v", true));
    }

    [Fact]
    public void LightSwitchesOnOffAndTogglesWithTheRamp()
    {
        var island = start().Child("UID11.A");

        island.Command("on");
        Assert.True(sent("#1.1.1.LED=ON:2;"));
        // On uses a ramp of 2 by default. Off with 5 sends ramp 5, and toggle after ramp 7 sends
        // 7.
        island.Operation("Off", "5");
        Assert.True(sent("#1.1.1.LED=OFF:5;"));
        island.Property("ramp", "7");
        island.Command("toggle");

        Assert.True(sent("#1.1.1.LED=ON:7;"));
        Assert.True(TestSupport.WaitFor(() => _controller.State("UID11.A").On));
        Assert.Equal("icLightsOnRegular", island.Properties["mainIcon"]);
    }

    [Fact]
    public void ALostControllerIsDialledAgainOnceWhileCommandsWait()
    {
        var island = start().Child("UID11.A");
        var port = _controller.Port;
        _controller.Dispose();
        // The reconnect retries every 5 s; each command meanwhile finds the link down too.
        for (var i = 0; i < 3; i++) { Thread.Sleep(300); island.Command("toggle"); }
        var back = new TcpListener(IPAddress.Loopback, port);
        var calls = new List<TcpClient>();
        back.Start();
        // A background thread, so a blocked accept cannot keep the process alive. Stop ends the
        // accept with an exception, which is swallowed.
        new Thread(() => { try { while (true) { var call = back.AcceptTcpClient(); lock (calls) calls.Add(call); } } catch (Exception) { } }) { IsBackground = true }.Start();
        try
        {
            Assert.True(TestSupport.WaitFor(() => { lock (calls) return calls.Count > 0; }, 8));
            // The first dial must arrive within 8 s, and no second dial may follow within 6 s: the
            // waiting commands do not each start one.
            Assert.False(TestSupport.WaitFor(() => { lock (calls) return calls.Count > 1; }, 6));
        }
        finally { back.Stop(); lock (calls) calls.ForEach(c => c.Close()); }
    }

    [Fact]
    public void RampIsSavedAndReadAtTheNextStart()
    {
        // The ramp is saved in the settings directory both hosts of this test share.
        start().Child("UID12.A").Property("ramp", "9");

        var hall = start().Child("UID12.A");
        hall.Command("off");

        Assert.True(sent("#1.2.1.LED=OFF:9;"));
    }

    [Fact]
    public void CircadianSwitchesSolarOnAndOff()
    {
        var cove = start().Child("UID11.B");

        cove.Command("con");
        // Circadian on sends SOLAR,240 and off sends SOLAR,0.
        Assert.True(sent("#1.1.2.LED=SOLAR,240:0;"));
        Assert.True(shows(cove, "coni", "icCheckboxOn"));
        cove.Operation("Circadian Off");

        Assert.True(sent("#1.1.2.LED=SOLAR,0:0;"));
        Assert.True(TestSupport.WaitFor(() => !_controller.State("UID11.B").Circ));
    }

    [Fact]
    public void PresetIsStoredAndRecalled()
    {
        var hall = start().Child("UID12.A");
        hall.Property("int", "100");
        // The preset "03" is sent as 3.
        hall.Property("presets", "03");
        hall.Command("store");
        Assert.True(sent("#1.2.1.LED=STORE,3:2;"));
        hall.Operation("Intensity", "40", "0");
        Assert.True(TestSupport.WaitFor(() => _controller.State("UID12.A").Level == 40));

        hall.Command("recall");

        Assert.True(sent("#1.2.1.LED=RECALL,3:2;"));
        // Recall brings back the stored intensity of 100 over the 40 set after storing.
        Assert.True(shows(hall, "int", (short)100));
    }

    [Fact]
    public void ColourLevelAndTemperatureReachTheChannel()
    {
        var island = start().Child("UID11.A");

        // The fourth HSV value is sent as the ramp, 40000.
        island.Operation("HSV", "10", "20", "200", "40000");
        island.Operation("CCT", "2700", "3");
        island.Property("sat", "90");
        island.Operation("Intensity", "50", "4");

        Assert.True(sent("#1.1.1.LED=HSV,10.20.200:40000;"));
        Assert.True(sent("#1.1.1.LED=CCT,2700:3;"));
        // A sat property change is sent with ramp 0.
        Assert.True(sent("#1.1.1.LED=SAT,90:0;"));
        Assert.True(sent("#1.1.1.LED=SET,50:4;"));
        Assert.True(shows(island, "cct", (short)2700));
    }

    [Fact]
    public void RgbwModeSendsRgbwAndShowsItsSliders()
    {
        var island = start().Child("UID11.A");
        island.Set("useRGBW", "true");
        // useRGBW is read on the next Connect.
        island.Connect();

        island.Operation("RGBW", "1", "2", "3", "4", "0");
        island.Property("white", "60");

        Assert.True(sent("#1.1.1.LED=RGBW,1.2.3.4:0;"));
        Assert.True(sent("#1.1.1.LED=WHITE,60:0;"));
        Assert.True(shows(island, "white", (short)60));
        Assert.True((bool)island.Properties["whitev"]);
        Assert.False((bool)island.Properties["colorv"]);
    }

    [Fact]
    public void MotorUnitRetractsExtendsAndStops()
    {
        var host = start();
        var shades = host.Child("UID21");

        shades.Command("retract");
        Assert.True(TestSupport.WaitFor(() => _controller.State("UID21.D").Position == 0));
        shades.Operation("Extend");
        shades.Command("stop");

        Assert.True(sent("#2.1.0.MOTOR=UP;"));
        Assert.True(sent("#2.1.0.MOTOR=DOWN;"));
        // Retract sends UP and extend sends DOWN. Channel 0 addresses the whole unit.
        Assert.True(sent("#2.1.0.MOTOR=STOP;"));
        Assert.True(shows(shades, "motor1", (short)100));

        var terrace = host.Child("UID22");
        terrace.Command("extractm");
        terrace.Operation("Retract Motor 3");
        Assert.True(sent("#2.2.3.MOTOR=DOWN;"));
        // extractm sends DOWN to motor 3 only.
        Assert.True(sent("#2.2.3.MOTOR=UP;"));
    }

    [Fact]
    public void EachMotorChannelGoesToItsPosition()
    {
        var shades = start().Child("UID21");

        shades.Property("motor1", "35");
        shades.Operation("Position Motor 4", "70");

        Assert.True(sent("#2.1.1.MOTOR=GOTO,35;"));
        Assert.True(sent("#2.1.4.MOTOR=GOTO,70;"));
        Assert.True(shows(shades, "motor4", (short)70));
        Assert.True(shows(shades, "motor1", (short)35));
    }

    [Fact]
    public void MotorPresetIsStoredAndRecalled()
    {
        var shades = start().Child("UID21");
        shades.Property("presets", "12");

        shades.Command("store");
        shades.Operation("Recall", "5");

        Assert.True(sent("#2.1.0.LED=STORE,12:0;"));
        // Motor presets go out as LED STORE and RECALL on channel 0 with ramp 0.
        Assert.True(sent("#2.1.0.LED=RECALL,5:0;"));
        // Recalling 5 leaves the presets property at the stored 12.
        Assert.Equal("12", shades.Properties["presets"]);
    }

    [Fact]
    public void ExpiredLicenceShowsOnEveryTileAndRefusesCommands()
    {
        var host = start();
        var license = (LicenseKey)TestSupport.LicenseOff(host);
        license.onLicensed();

        var island = host.Child("UID11.A");
        var shades = host.Child("UID21");
        Assert.Equal("^LicenseExpired", island.Properties["mainStatus"]);
        Assert.Equal("^LicenseExpired", shades.Properties["mainStatus"]);
        // The motor slider is hidden while the licence is expired.
        Assert.False((bool)shades.Properties["motor1v"]);
        Assert.Equal(OperationResultCode.Error, island.Command("on").Result);
        Assert.Equal("License Expired", shades.Command("retract").Message);
        island.Operation("On", "0");
        // No on command reaches the controller within 0.5 s.
        Assert.False(TestSupport.WaitFor(() => _controller.Received.Contains("#1.1.1.LED=ON:0;"), 0.5));
    }
}
