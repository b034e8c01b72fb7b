/*
 * Exercises the TalviVex client SOLNOTECCs and its platform against a TalviVexDistributed
 * controller started for each test with a fixed user and password. The client's onAdd and onUpdate
 * handlers record devices into lists, each guarded by its own lock, and the tests read those lists
 * under the same locks. link calls cs.Link on loopback at the controller's port; device<T> then
 * finds a discovered device by ID. Tests also pass reply text to cs through sendRx, for welcomes,
 * device lines, zones and values, and check how the devices change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.TalviVex;
using Xunit;

public class TalviVexPlatformTests : IDisposable
{
    /// <summary>
    /// One controller per test, so each test starts from the controller's initial devices and
    /// state.
    /// </summary>
    readonly TalviVexDistributed controller = TalviVexDistributed.Start(0, TalviVexDistributed.User, TalviVexDistributed.Password);
    readonly SOLNOTECCs cs = new SOLNOTECCs();
    readonly List<SOLNOTECBaseDevice> added = new List<SOLNOTECBaseDevice>();
    readonly List<SOLNOTECBaseDevice> updated = new List<SOLNOTECBaseDevice>();

    public TalviVexPlatformTests()
    {
        // Each handler locks the list it adds to; every read in the tests takes the same lock.
        cs.onAdd += d => { lock (added) added.Add(d); };
        cs.onUpdate += d => { lock (updated) updated.Add(d); };
    }

    public void Dispose()
    {
        // The client is disposed before the controller it connects to.
        cs.Dispose();
        controller.Dispose();
    }

    /// <summary>
    /// link("wrong") goes through the same path as a normal link, only with a bad password.
    /// </summary>
    bool link(string password = TalviVexDistributed.Password) =>
        cs.Link("127.0.0.1", TalviVexDistributed.User, password, controller.Port);

    /// <summary>
    /// First throws if no device with that ID was added, and the cast throws on another type, so
    /// either failure stops the test at the lookup.
    /// </summary>
    T device<T>(string id) where T : SOLNOTECBaseDevice
    {
        lock (added) return (T)added.First(d => d.ID == id);
    }

    static EntityHost start()
    {
        // The static settings directory is replaced before the platform starts, so settings saved
        // by another test are not read.
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        // The entry point comes from the 028_SOLNOTEC assembly, and only the host address is
        // supplied.
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("028_SOLNOTEC")));
        host.Start(new Dictionary<string, string> { { "_Host_", "127.0.0.1" } });
        return host;
    }

    [Fact]
    public void ConfigurationHoldsTheConnectionAndTheWildcardCounts()
    {
        var host = start();
        var ids = host.Items.Select(i => i.Id).ToList();
        // The first four configuration items are the connection fields, in this order.
        Assert.Equal(new[] { "_Host_", "_Port_", "_Username_", "_Password_" }, ids.Take(4));
        // The two wildcard count items are found by their numeric IDs; both must allow at most 20.
        var counts = host.Items.Where(i => i.Id == "1787275373" || i.Id == "1787275402").ToList();
        Assert.Equal(2, counts.Count);
        Assert.All(counts, i => Assert.Equal(20, (int)i.MaxValue));
        Assert.Contains("developedBy", ids);
    }

    [Fact]
    public void LinkLogsInAndDiscoversTheAddressedDevices()
    {
        var ended = false;
        cs.onEnd += () => ended = true;
        Assert.True(link());
        // onEnd must have fired by the time Link returns.
        Assert.True(ended);
        // The user name must reach the controller as a line of its own.
        Assert.Contains(controller.Received, l => l == TalviVexDistributed.User);
        var kitchen = device<CsLight>("12");
        Assert.Equal("Kitchen", kitchen.Name);
        // Kitchen keeps address 3.2.1 and a tunable HSV category; motor 21 sits at 4.1.1.
        Assert.Equal("3.2.1", kitchen.Address);
        Assert.Equal(SOLNOTECLightCat.colorHSVTunable, kitchen.Category);
        Assert.Equal("4.1.1", device<CsMotor>("21").Address);
    }

    [Fact]
    public void AWrongPasswordIsReportedAfterFourPrompts()
    {
        var invalid = false;
        cs.onInvalidLogin += () => invalid = true;
        // Link still returns true on a wrong password; the failure is reported through
        // onInvalidLogin, and no device is added.
        Assert.True(link("wrong"));
        Assert.True(invalid);
        Assert.Empty(added);
    }

    [Fact]
    public void LinkStopsWaitingForAControllerThatNeverWelcomes()
    {
        // The listener is started but never accepts. Connections complete from its backlog, but
        // nothing is ever written back.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var port = ((IPEndPoint)silent.LocalEndpoint).Port;
            var linked = Task.Run(() => cs.Link("127.0.0.1", TalviVexDistributed.User, TalviVexDistributed.Password, port));
            // The longer WaitFor limit of 20 is used. Link must finish without a welcome and still
            // return true.
            Assert.True(TestSupport.WaitFor(() => linked.IsCompleted, 20));
            Assert.True(linked.Result);

            // A welcome that comes after Link stopped waiting still ends the login, and replies are read on.
            var ended = false;
            cs.onEnd += () => ended = true;
            cs.sendRx("!Welcome to distributed controller;\r\n!14.CommandFailure=0,Bus,Device,mono,Fixed;\r\n");
            // Devices can hold null entries, hence d?.ID.
            Assert.True(TestSupport.WaitFor(() => ended && cs.Devices.Exists(d => d?.ID == "14"), 5));
        }
        finally { silent.Stop(); }
    }

    [Fact]
    public void PlatformPairsEachDiscoveredDeviceAndPublishesTheManagedList()
    {
        var host = start();
        var platform = host.Entity;
        var add = platform.GetType().GetMethod("add", BindingFlags.Instance | BindingFlags.NonPublic);
        // add is a non-public method of the platform, and onEnd belongs to its base type; both are
        // reached through reflection.
        var end = platform.GetType().BaseType.GetMethod("onEnd", BindingFlags.Instance | BindingFlags.NonPublic);
        // The test's own client feeds the host's platform, so every device that link discovers is
        // paired as it is announced.
        cs.onAdd += d => add.Invoke(platform, new object[] { d });
        cs.onEnd += () => end.Invoke(platform, null);
        Assert.True(link());
        var managed = (System.Collections.IDictionary)platform.GetType().GetProperty("ManagedDevices").GetValue(platform);
        Assert.Equal(3, managed.Count);
        // Three devices are paired: 12, 13 and 21. Their IDs are sorted because pairing order is
        // not checked.
        Assert.Equal(new[] { "12", "13", "21" }, platform.SubControllers.Select(s => s.ControllerId).OrderBy(s => s));

        // A licence change reaches each paired extension; the light shows it as its online indicator.
        var light = platform.SubControllers.First(s => s.ControllerId == "12").Entity;
        ((SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension)light).onLicenseStateChanged(false);
        // The value is compared as text, so the boolean is expected as "False".
        Assert.Equal("False", light.GetState().PropertyValues["onlineIndicator:isOnline"].ToString());
    }

    [Fact]
    public void WildcardsTakeTheirNumberedIds()
    {
        // Each wildcard number is padded to five digits: 1 gives 00001. true makes a light and
        // false a motor.
        cs.establishWildCard(1, true);
        cs.establishWildCard(2, false);
        Assert.IsType<CsLight>(device<SOLNOTECBaseDevice>("00001"));
        Assert.IsType<CsMotor>(device<SOLNOTECBaseDevice>("00002"));
        Assert.True(device<SOLNOTECBaseDevice>("00002").isWildcard);
    }

    [Fact]
    public void LightSettersDriveTheControllerAndFeedbackUpdatesTheLight()
    {
        Assert.True(link());
        var kitchen = device<CsLight>("12");
        // Keeper is set to cs before any setter is called on the light.
        kitchen.Keeper = cs;
        kitchen.H = 200; kitchen.S = 150; kitchen.I = 90; kitchen.TT = 500;
        // The four values are set first and sent by the single setHSV call; the controller then
        // holds H 200 and I 90.
        kitchen.setHSV();
        Assert.True(TestSupport.WaitFor(() => controller.State("12").H == 200));
        Assert.Equal(90, controller.State("12").I);
        // setOff takes the controller intensity to 0. The feedback must then raise onUpdate for
        // this light and leave it at I 0 and off.
        kitchen.setOff();
        Assert.True(TestSupport.WaitFor(() => controller.State("12").I == 0));
        Assert.True(TestSupport.WaitFor(() => { lock (updated) return updated.Contains(kitchen); }));
        Assert.True(TestSupport.WaitFor(() => kitchen.I == 0 && !kitchen.isOn));
    }

    [Fact]
    public void MotorMovesAndReportsItsPosition()
    {
        Assert.True(link());
        var shade = device<CsMotor>("21");
        shade.Keeper = cs;
        // setOpen must take the controller position to 100.
        shade.setOpen();
        Assert.True(TestSupport.WaitFor(() => controller.State("21").Position == 100));
        shade.setPosition(30);
        // The position is read from the motor object, so 30 has to come back as feedback, not from
        // the controller's state.
        Assert.True(TestSupport.WaitFor(() => shade.Position == 30, 5));
    }

    [Fact]
    public void AMotorsChannelsKeepTheirOwnerAtNodeZeroAndTakeTheirOwnFeedback()
    {
        Assert.True(link());
        // This block declares motor 31 and names it. It gives channels 31A and 31B the zones 6.1.1
        // and 6.1.2, then reports position 30 for zone 6.1.1.
        cs.sendRx("!31.CommandFailure=2,Bus,Motor,mono,Fixed;\r\n!31.NAME=Patio;\r\n!31A.A.INFO.Zone=6.1.1;\r\n!31B.B.INFO.Zone=6.1.2;\r\n!6.1.1.Actuator.Position=30;\r\n");
        Func<string, ICsDevice> find = id => cs.Devices.Find(d => d?.ID == id);
        // The position reported for zone 6.1.1 must land on channel 31A.
        Assert.True(TestSupport.WaitFor(() => ((CsMotor)find("31A"))?.Position == 30, 5));
        var owner = find("31");
        Assert.Same(owner, find("31A").Owner);
        Assert.Same(owner, find("31B").Owner);
        // The owner's address is its channels' zone with the last node set to 0: 6.1.1 gives
        // 6.1.0.
        Assert.Equal("6.1.0", owner.Address);
        // The owner stands for its channels: it is announced, they are not.
        lock (added) Assert.Equal(new[] { "31" }, added.Select(d => d.ID).Where(id => id.StartsWith("31")));
    }

    [Fact]
    public void StatusQueriesAreAnsweredIntoTheDevice()
    {
        Assert.True(link());
        var kitchen = device<CsLight>("12");
        // getDevice queries the controller; its reply must set H 30, I 120 and T 3000 on the same
        // light object.
        cs.getDevice(kitchen);
        Assert.True(TestSupport.WaitFor(() => kitchen.H == 30 && kitchen.I == 120 && kitchen.T == 3000, 5));
    }

    [Fact]
    public void AValueReplyUpdatesAnAddressedLight()
    {
        Assert.True(link());
        var hall = device<CsLight>("13");
        // A VALUE reply for address 3.2.2 reaches light 13; the nonzero value 150 also marks it
        // on.
        cs.sendRx("!3.2.2.Tunable.VALUE=150;\r\n");
        Assert.True(TestSupport.WaitFor(() => hall.I == 150 && hall.isOn, 5));
    }

    [Fact]
    public void ADissolveReplyLeavesTheColourAsItIs()
    {
        Assert.True(link());
        var kitchen = device<CsLight>("12");
        cs.getColor(kitchen);
        Assert.True(TestSupport.WaitFor(() => kitchen.H == 30 && kitchen.I == 120, 5));
        int count;
        // The count is taken after the colour reply has settled, so the wait below passes only on
        // an update raised by the dissolve reply.
        lock (updated) count = updated.Count;
        cs.getDissolve2(kitchen);
        Assert.True(TestSupport.WaitFor(() => { lock (updated) return updated.Count > count; }, 5));
        Assert.Equal(30, kitchen.H);
        Assert.Equal(120, kitchen.I);

        // A light not yet addressed takes the same reply by its ID.
        cs.sendRx("!14.CommandFailure=0,Bus,Device,color,Tunable;\r\n!14.Tunable.D=40.90.200;\r\n!14.Tunable.Dis2=5;\r\n!14.NAME=Porch;\r\n");
        Assert.True(TestSupport.WaitFor(() => cs.Devices.Find(d => d?.ID == "14")?.Name == "Porch", 5));
        var porch = (CsLight)cs.Devices.Find(d => d?.ID == "14");
        Assert.Equal(40, porch.H);
        Assert.Equal(200, porch.I);
    }

    [Fact]
    public void RepliesAreStillReadAfterTheWelcomeComesAgainOnAReconnect()
    {
        Assert.True(link());
        var kitchen = device<CsLight>("12");
        // A repeated welcome comes before the query, and the status reply that follows must still
        // be read.
        cs.sendRx("!Welcome to distributed controller;\r\n");
        cs.getDevice(kitchen);
        Assert.True(TestSupport.WaitFor(() => kitchen.H == 30 && kitchen.I == 120, 5));
    }
}
