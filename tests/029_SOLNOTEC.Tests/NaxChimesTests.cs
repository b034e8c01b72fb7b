using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using Newtonsoft.Json.Linq;
using SOLNOTEC.License;
using Xunit;

public class NaxChimesTests : IDisposable
{
    const string Play = "Selected Chime";
    readonly NaxAmplifier _nax;
    readonly List<EntityHost> _hosts = new List<EntityHost>();

    public NaxChimesTests()
    {
        // The amplifier's self-signed certificate is trusted as the processor's store would trust it.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NaxAmplifier.TrustDirectory);
        _nax = NaxAmplifier.Start(0);
    }

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _nax.Dispose();
    }

    EntityHost start(string password = "nax-pass")
    {
        // A fresh settings directory for each host keeps a saved login from carrying over.
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("029_SOLNOTEC")));
        _hosts.Add(host);
        host.Start(new Dictionary<string, string> { ["_Host_"] = _nax.Host, ["_Username_"] = "admin", ["_Password_"] = password });
        return host;
    }

    /// <summary>
    /// The parameter names are the literal labels the command expects, range text included.
    /// </summary>
    static void play(EntityHost host, string chime, int repeat = 1) =>
        host.Do(Play, new Dictionary<string, string> { ["Selected Chime"] = chime, ["Repeat Chime Number (1-10)"] = repeat.ToString() });

    [Fact]
    public void ConfigurationAsksForTheAmplifierAndItsLogin()
    {
        var host = start();

        var items = host.Items.Select(i => i.Id).ToList();
        Assert.Contains("_Host_", items);
        Assert.Contains("_Username_", items);
        Assert.Contains("_Password_", items);
        Assert.Contains(host.Configuration.OrderedSteps(), s => s.StepId == "SOLNOTEC");
    }

    [Fact]
    public void ApplyLogsInAndListsTheNamedChimes()
    {
        var host = start();

        // Only named chimes are listed, each with the same value and label.
        Assert.Equal("[Ding Dong=Ding Dong, Westminster=Westminster]", host.Prop("presentValues"));
        Assert.Equal("1..10 step 1", host.Prop("repeatRange"));
        Assert.Contains(host.List(), l => l.Contains("command " + Play));
    }

    [Fact]
    public void RefusedLoginListsNothing()
    {
        var host = start("wrong");

        // A refused login leaves presentValues unset (null), not empty.
        Assert.Null(host.Prop("presentValues"));
        Assert.DoesNotContain(host.List(), l => l.Contains("command " + Play));
    }

    [Fact]
    public void PlayConfiguresTheSlotThenPlaysIt()
    {
        var host = start();

        play(host, "Westminster", 3);

        // Westminster plays from slot 02, three times.
        Assert.Equal(new[] { "DefaultSlot02 x3" }, _nax.PlayedChimes);
        var posts = _nax.Posts.Select(p => JObject.Parse(p)["Device"]["DoorChimes"]).ToList();
        Assert.Equal(2, posts.Count);
        // There are two posts: the first configures the slot without Play, and the second sets
        // Play true with eight playback zones.
        Assert.Null(posts[0]["DefaultChimes"]["DefaultSlot02"]["Play"]);
        Assert.True((bool)posts[1]["DefaultChimes"]["DefaultSlot02"]["Play"]);
        Assert.Equal(8, ((JObject)posts[1]["DefaultChimes"]["DefaultSlot02"]["PlaybackZones"]).Count);
    }

    [Fact]
    public void UnknownChimePlaysNothingAndRaisesNoError()
    {
        var host = start();
        // Errors are counted first, to show that an unknown chime logs nothing.
        int errors = Crestron.SimplSharp.ErrorLog.Entries.Count;

        play(host, "Nope");

        Assert.Empty(_nax.Posts);
        Assert.Equal(errors, Crestron.SimplSharp.ErrorLog.Entries.Count);
    }

    [Fact]
    public void TileShowsTheArriveHomeIcon()
    {
        var host = start();

        Assert.Equal("icArriveHome", host.Prop("mainIcon"));
        Assert.Equal("True", host.Prop("controls"));
    }

    [Fact]
    public void DisabledTileIgnoresPlayUntilEnabled()
    {
        var host = start();

        host.Do("disabled");
        play(host, "Ding Dong");
        Assert.Empty(_nax.PlayedChimes);
        // Play on a disabled tile is refused, and this event is the last one raised.
        Assert.Equal("disableThis: Extension Disabled", host.Events.Last());

        host.Do("enabled");
        play(host, "Ding Dong");
        Assert.Equal(new[] { "DefaultSlot01 x1" }, _nax.PlayedChimes);
    }

    [Fact]
    public void UnlicensedTileIgnoresPlay()
    {
        var host = start();
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        // Clearing the flag alone changes nothing. onLicensed applies it.
        license.isLicensed = false;
        license.onLicensed();

        play(host, "Ding Dong");

        Assert.Empty(_nax.Posts);
    }
}
