/*
 * Runs the shower extension end to end against a ShowerCloud server created for each test. Each
 * test starts a DriverHost whose settings point at that cloud, then waits for the first "Off"
 * event, which shows the subscription delivered the shower's state. It then issues operations or
 * commands and checks two things: the events the host recorded and the commands the cloud
 * received. Commands are read through JObjectList under a lock on the cloud object. Most checks
 * poll with TestSupport.WaitFor because the cloud's replies and pushes arrive asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Device.UbyBelratia;
using SOLNOTEC.Extensions;
using Xunit;
using static SOLNOTEC.Extensions.t;

public class ShowerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each Fact, so each test gets its own cloud. Checks such as
    /// "exactly one command" rely on its command list holding only what that test sent.
    /// </summary>
    readonly ShowerCloud _cloud = ShowerCloud.Start(0);
    /// <summary>
    /// Every host that start creates is kept here so Dispose can stop it, even when a test fails
    /// partway through.
    /// </summary>
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        // Hosts are disposed first, then the cloud they connect to.
        foreach (var host in _hosts) host.Dispose();
        _cloud.Dispose();
    }

    // The attribute ids and commands are hidden strings; cj hands back their keys.
    static readonly string Email = cj(-979993880), Password = cj(-979994258), Serial = cj(-979994163);

    /// <summary>
    /// Starts a ShowerExtension host with the cloud's URLs and account, optionally overriding one
    /// setting. Example: start(Password, "wrong", false) replaces the password entry and returns
    /// without waiting. With wait true it asserts that the Off event arrives. A failed sign-in
    /// would never produce that event, so such tests pass false.
    /// </summary>
    DriverHost start(string key = null, string value = null, bool wait = true)
    {
        // SettingsDirectory is static, so every host gets a fresh directory and never reads
        // settings saved by another test.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        // The trailing slash is trimmed for the driver setting, while the outlet and preset PUTs
        // below append paths straight onto Url.
        var settings = new Dictionary<string, string>
        {
            ["cloudUrl"] = _cloud.Url.TrimEnd('/'), ["socketUrl"] = _cloud.SocketUrl,
            [Email] = ShowerCloud.Email, [Password] = ShowerCloud.Password, [Serial] = ShowerCloud.Serial,
        };
        // The override is written after the defaults, so the indexer replaces an existing entry
        // rather than adding a second one.
        if (key != null) settings[key] = value;
        // The host is listed for disposal before Start, so it is still cleaned up if Start or the
        // wait assertion throws.
        var host = new DriverHost(typeof(ShowerExtension));
        _hosts.Add(host);
        host.Start(settings);
        // Subscribed: the shower's state has arrived.
        if (wait) Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Off")));
        return host;
    }

    /// <summary>
    /// A new wrapper is built on every access; it holds only the cloud, so each read sees the
    /// commands received so far.
    /// </summary>
    JObjectList commands => new JObjectList(_cloud);

    /// <summary>
    /// Actions projects each command's data.action to a string. Last throws on an empty list, so
    /// tests wait for a command count before reading it.
    /// </summary>
    class JObjectList
    {
        readonly ShowerCloud _cloud;
        public JObjectList(ShowerCloud cloud) { _cloud = cloud; }
        /// <summary>
        /// ToArray runs inside the lock, so the returned array is a snapshot that later commands
        /// cannot change.
        /// </summary>
        public string[] Actions { get { lock (_cloud) return _cloud.Commands.Select(c => (string)c["data"]["action"]).ToArray(); } }
        public Newtonsoft.Json.Linq.JObject Last { get { lock (_cloud) return _cloud.Commands.Last(); } }
    }

    [Fact]
    public void ConnectSignsInAndListsTheShowersPresets()
    {
        var host = start();

        // "complete" is listed first, ahead of the cloud's presets in their order.
        Assert.Equal(new[] { "complete", "Morning", "Evening" }, host.Values("Shower On"));
    }

    [Fact]
    public void AWrongPasswordOrSerialShowsItsError()
    {
        // Neither host waits, because a failed link never raises the Off event that the default
        // start expects.
        var login = start(Password, "wrong", false);
        var serial = start(Serial, "SN9999", false);

        // The two hosts are checked separately, so a rejected login and an unknown serial must
        // each show their own status text.
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(login, "mainStatus") == cj(-979995027)));
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(serial, "mainStatus") == cj(-979994983)));
    }

    [Fact]
    public void ShowerOnStartsThePresetByName()
    {
        var host = start();

        host.Operation("Shower On", "Evening");

        Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Ready")));
        // The whole sequence is compared after Ready: Off from subscribing, then Adjusting and
        // Ready as the preset starts.
        Assert.Equal(new[] { "Off", "Adjusting", "Ready" }, host.Events);
        // The preset is sent by title inside a shower_set_settings command.
        Assert.Equal("shower_set_settings", (string)commands.Last["data"]["action"]);
        Assert.Equal("Evening", (string)commands.Last["data"]["params"]["title"]);
        // The screen is redrawn after the event is raised.
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, cj(-979994498)) == "Evening"));
    }

    [Fact]
    public void APresetSlotCommandStartsThatPreset()
    {
        var host = start();

        host.Command(cj(-979994797));

        // Waiting for exactly one command also shows that the slot command sent nothing else; the
        // slot resolves to Morning.
        Assert.True(TestSupport.WaitFor(() => commands.Actions.Length == 1));
        Assert.Equal("Morning", (string)commands.Last["data"]["params"]["title"]);
    }

    [Fact]
    public void ShowerOffStopsTheWater()
    {
        var host = start();
        host.Operation("Shower On", "Morning");
        Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Ready")));

        host.Command(cj(-979995129));

        // Off must be the last event, not merely present, because start already raised one Off.
        Assert.True(TestSupport.WaitFor(() => host.Events.Last() == "Off"));
        Assert.Equal("set_shift", commands.Actions.Last());
    }

    [Fact]
    public void RaiseAndLowerStepTheLastReportedTarget()
    {
        var host = start();
        host.Operation("Shower On", "Morning");
        Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Ready")));

        // Raise is sent after the preset command, so the cloud's count goes to 2. The new target
        // is 101, while the tile property reads 99.
        host.Command(cj(-979994641));
        Assert.True(TestSupport.WaitFor(() => commands.Actions.Length == 2));
        Assert.Equal(101, (int)commands.Last["data"]["params"]["target_temperature"]);
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, cj(-979994377)) == "99"));

        // Lower then sends 100, and the command count reaches 3.
        host.Command(cj(-979995117));
        Assert.True(TestSupport.WaitFor(() => commands.Actions.Length == 3));
        Assert.Equal(100, (int)commands.Last["data"]["params"]["target_temperature"]);
    }

    [Fact]
    public void ReconnectSignsInAgainAndStillControlsTheShower()
    {
        var host = start();

        host.Command(cj(-979995123));
        // A second event must arrive after the reconnect command before the host is used again.
        Assert.True(TestSupport.WaitFor(() => host.Events.Count == 2));
        host.Operation("Shower On", "Morning");

        Assert.True(TestSupport.WaitFor(() => host.Events.Contains("Ready")));
        // A single command shows that the reconnect sent nothing and the preset went out once.
        Assert.Single(commands.Actions);
    }

    [Fact]
    public void AFailedChannelSignatureEndsThePushConnectInsteadOfHanging()
    {
        var pusher = new Pusher { SocketUrl = _cloud.SocketUrl };
        // Nothing answers the signature's POST.
        pusher.Initialize(new getCredentials { app_key = ShowerCloud.AppKey, channel = ShowerCloud.Channel }, "http://127.0.0.1:1/pusher/auth",
            new gsRoot { presets = new List<gsPreset>(), outlets = new List<gsOutlet>() });

        // Connect runs on a worker task, so a hang shows up as a WaitFor timeout instead of
        // blocking the test thread.
        var connect = System.Threading.Tasks.Task.Run(() => pusher.Connect());

        Assert.True(TestSupport.WaitFor(() => connect.IsCompleted));
        // Task.Exception is an AggregateException; its inner exception is what Connect threw.
        Assert.IsType<InvalidOperationException>(connect.Exception.InnerException);
        pusher.Dispose();
    }

    [Fact]
    public void ASecondSignInOrPushConnectStillControlsTheShower()
    {
        var shower = new UbyBelratia { CloudUrl = _cloud.Url.TrimEnd('/'), SocketUrl = _cloud.SocketUrl };
        // The first Link uses an unknown serial and the second the right one. hasErrors false
        // shows that the good link replaces the earlier failure.
        shower.Link(ShowerCloud.Email, ShowerCloud.Password, "SN9999");
        shower.Link(ShowerCloud.Email, ShowerCloud.Password, ShowerCloud.Serial);
        Assert.False(shower.hasErrors);

        // Disconnect, then Connect and Subscribe again, as the push channel reconnects.
        var pusher = (Pusher)typeof(UbyBelratia).GetProperty("Pusher", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(shower);
        pusher.Disconnect();
        pusher.Connect();
        pusher.Subscribe();
        // After the manual reconnect, turnOn(1) must still reach the cloud as exactly one command.
        shower.turnOn(1);

        Assert.True(TestSupport.WaitFor(() => commands.Actions.Length == 1));
        shower.Dispose();
    }

    [Fact]
    public void RefreshReadsTheShowerAgain()
    {
        var host = start();
        // The read count is taken after start, so only reads caused by the refresh command are
        // counted.
        var reads = _cloud.ShowerReads;

        host.Command(cj(-979995073));

        // There is no WaitFor here, so the refresh must finish its read before Command returns.
        Assert.Equal(reads + 1, _cloud.ShowerReads);
    }

    [Fact]
    public void EditedPresetsAndOutletIconsReplaceTheirs()
    {
        var host = start();

        using (var http = new HttpClient())
        {
            // Outlets are replaced first; the Spa preset's active outlet 0 then carries icon 5.
            // Wait blocks until each PUT completes.
            http.PutAsync(_cloud.Url + "shower/" + ShowerCloud.Serial + "/outlets", new StringContent("[{\"position\":0,\"icon\":5}]", Encoding.UTF8)).Wait();
            http.PutAsync(_cloud.Url + "shower/" + ShowerCloud.Serial + "/presets",
                new StringContent("[{\"position\":1,\"title\":\"Spa\",\"target_temperature\":102,\"outlets\":[{\"position\":0,\"active\":true}]}]", Encoding.UTF8)).Wait();
        }

        // Two entries show the pushed presets replaced the earlier list rather than being merged
        // into it.
        Assert.True(TestSupport.WaitFor(() => host.Values("Shower On").Count == 2));
        Assert.Equal(new[] { "complete", "Spa" }, host.Values("Shower On"));
        host.Operation("Shower On", "Spa");
        Assert.True(TestSupport.WaitFor(() => commands.Actions.Length == 1));
        // icon_index 5 in the sent command comes from the outlet PUT, not from the preset body.
        Assert.Equal(5, (int)commands.Last["data"]["params"]["outlets"][0]["icon_index"]);
    }

    [Fact]
    public void WithoutTheLicenceCommandsAreRefused()
    {
        var host = start();
        TestSupport.LicenseOff(host);

        // With the licence off, the command returns an Error result code, and the next line shows
        // nothing reached the cloud.
        Assert.Equal(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.Error, ((Crestron.RAD.DeviceTypes.ExtensionDevice.OperationResult)host.Command(cj(-979994848))).Result);
        Assert.Empty(commands.Actions);
    }

    [Fact]
    public void TheUiDefinitionPlacesTheTileOnTheRoomPage()
    {
        var host = start();

        // The UI definition is checked as raw text for both page flags.
        Assert.Contains("showinroompage=\"#true\"", host.Ui());
        Assert.Contains("showinhomepage=\"#false\"", host.Ui());
    }
}
