/*
 * Runs the AutonomicFavorites driver in a DriverHost against an AutonomicMms, and checks the
 * command lines the server received and the row properties the driver shows. start passes the
 * server's address plus any extra settings, given in pairs. It then waits for the icon to settle,
 * and for either row EV004 to be visible or an icon beginning "icRemote". Favorites and playlists
 * are merged into one name-sorted list of rows, addressed as a key plus a three-digit index.
 * Several tests stop the server and start another on the same port to check reconnecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CrestronHome;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Extension;
using Xunit;

public class AutonomicFavoritesTests : IDisposable
{
    /// <summary>
    /// Not readonly, because some tests dispose the server and start a new one on the same port,
    /// and Dispose must then stop the new one.
    /// </summary>
    AutonomicMms _mms = AutonomicMms.Start();
    readonly string _settings = TestSupport.NewSettingsDirectory();
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _mms.Dispose();
    }

    DriverHost start(params string[] more)
    {
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(AutonomicFavorites));
        _hosts.Add(host);
        var settings = new Dictionary<string, string> { ["ipAddress"] = "127.0.0.1:" + _mms.Port };
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        host.Start(settings);
        TestSupport.WaitFor(() => host.Properties.TryGetValue("mainIcon", out var icon) && (string)icon != "" && (string)icon != "icSpinner"
            && (TestSupport.Prop(host, "EV004") == "True" || ((string)icon).StartsWith("icRemote")));
        return host;
    }

    /// <summary>
    /// The property name is key plus a three-digit index, for example ("EL", 5) gives "EL005".
    /// </summary>
    string row(DriverHost host, string key, int index) => TestSupport.Prop(host, string.Format("{0}{1:000}", key, index));

    [Fact]
    public void ConnectSendsTheSetupAndBrowsesBothLists()
    {
        // The instance name "Player A" is sent as SetInstance Player_A.
        var host = start("instance", "Player A");
        var received = _mms.Received.ToList();
        Assert.Equal(new[] { "BrowseInstances", "SetClientType CHFavorites", "SetClientVersion 1.0.1.2" }, received.Take(3));
        // The host part after "SetHost " is not compared.
        Assert.StartsWith("SetHost ", received[3]);
        Assert.Equal(new[] { "SetXmlMode None", "SetEncoding 65001", "SetInstance Player_A",
            "SubscribeEvents FavoritesCount,FavoritesChanged,PlaylistCount,PlaylistsChanged,PlayState", "GetStatus",
            "BrowseFavorites 1 3", "BrowsePlaylists 1 2" }, received.Skip(4));
    }

    [Fact]
    public void ListsShowAsRowsSortedByNameAndFollowChanges()
    {
        var host = start();
        // Playlists and favorites are sorted together by name. Dinner Party, a playlist, is row 0,
        // and Jazz Classics, a favorite, is row 1.
        Assert.Equal(new[] { "Dinner Party", "Jazz Classics", "Morning News", "Rock Radio", "Workout" }, Enumerable.Range(0, 5).Select(i => row(host, "EL", i)));
        // The EP value is the row's kind, P for playlist and F for favorite, followed by the
        // item's Guid.
        Assert.Equal("P:" + _mms.Playlists[0].Guid, row(host, "EP", 0));
        Assert.Equal("F:" + _mms.Favorites[0].Guid, row(host, "EP", 1));
        Assert.Equal(new[] { "icList", "icFavoriteOn" }, new[] { row(host, "EI", 0), row(host, "EI", 1) });
        // Only five rows exist, so row index 5 is hidden.
        Assert.Equal("False", row(host, "EV", 5));
        Assert.Equal("^Favorites", TestSupport.Prop(host, "title"));
        Assert.Equal("Player_A : Stopped", TestSupport.Prop(host, "subTitle"));

        // "Blues Hour" sorts first. A sixth row becomes visible, and the driver browses again
        // asking for four favorites.
        _mms.AddFavorite("Blues Hour");
        Assert.True(TestSupport.WaitFor(() => row(host, "EL", 0) == "Blues Hour"));
        Assert.Equal("True", row(host, "EV", 5));
        Assert.Equal("BrowseFavorites 1 4", _mms.Received.Last());
    }

    [Fact]
    public void SelectPlaysAFavoriteOrAPlaylistRow()
    {
        var host = start();
        // The EP value of a row is what select takes. Row 4, Workout, is Playlists[1].
        host.Command("select", row(host, "EP", 1));
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Favorites[0].Guid));
        Assert.Equal("RecallPreset " + _mms.Favorites[0].Guid + " Now", _mms.Received.Last());
        host.Command("select", row(host, "EP", 4));
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Playlists[1].Guid));
        Assert.Equal(new[] { "Selected", "Selected" }, host.Events);
    }

    [Fact]
    public void RecallOperationsFindNamesInAnyCase()
    {
        var host = start();
        Assert.Equal(new[] { "Jazz Classics", "Morning News", "Rock Radio" }, host.Values("Recall Favorite"));
        Assert.Equal(new[] { "Dinner Party", "Workout" }, host.Values("Recall Playlist"));
        host.Operation("Recall Favorite", "rock radio");
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Favorites[2].Guid));
        host.Operation("Recall Playlist", "WORKOUT");
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Playlists[1].Guid));
        var sent = _mms.Received.Count;
        // A name that matches nothing sends no line.
        host.Operation("Recall Favorite", "Nothing Here");
        Assert.Equal(sent, _mms.Received.Count);
    }

    [Fact]
    public void NextAndPrevStepThroughTheSortedListAndWrap()
    {
        var host = start("showButtons", "true");
        Assert.Equal("True", TestSupport.Prop(host, "showButtons"));
        // Nothing recalled yet: Next plays the first row, Prev from there wraps to the last.
        host.Command("next");
        // The first row, Dinner Party, is Playlists[0], and Prev from it wraps to the last row,
        // Workout, which is Playlists[1].
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Playlists[0].Guid));
        host.Operation("Prev");
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Playlists[1].Guid));
        host.Operation("Next");
        Assert.True(TestSupport.WaitFor(() => _mms.Playing == _mms.Playlists[0].Guid));
    }

    [Fact]
    public void NextAndPrevWithNoRowsSendNothing()
    {
        // Cleared before start, so the driver connects with no rows at all.
        _mms.Favorites.Clear();
        _mms.Playlists.Clear();
        var host = start("instance", "Player_Z");
        var sent = _mms.Received.Count;
        host.Operation("Prev");
        host.Operation("Next");
        Assert.Equal(sent, _mms.Received.Count);
    }

    [Fact]
    public void ExecuteCommandSendsTheNamedStringAndThePlayStateShows()
    {
        var host = start("c01Name", "Pause", "c01Command", "Pause", "c02Name", "Half", "c03Name", "Go", "c03Command", "play");
        // c02 has a name but no command, so only c01 and c03 are offered.
        Assert.Equal(new[] { "Pause", "Go" }, host.Values("Execute Command"));
        // "Go" sends its command text "play", not its name.
        host.Operation("Execute Command", "Go");
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "Player_A : Playing"));
        Assert.Equal("icAudioOn", TestSupport.Prop(host, "mainIcon"));
        host.Operation("Execute Command", "Pause");
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "subTitle") == "Player_A : Paused"));
        // The last two lines are the command strings in the order they were run.
        Assert.Equal(new[] { "play", "Pause" }, _mms.Received.Skip(_mms.Received.Count - 2));
    }

    [Fact]
    public void AnUnknownPlayerOrAWrongLoginShowTheirErrors()
    {
        Assert.Equal("^InvalidInstance", TestSupport.Prop(start("instance", "Player_Z"), "mainStatus"));
        // After this, a start without credentials or with the wrong password shows ^InvalidLogin.
        _mms.Username = "admin";
        _mms.Password = "secret";
        Assert.Equal("^InvalidLogin", TestSupport.Prop(start(), "mainStatus"));
        Assert.Equal("^InvalidLogin", TestSupport.Prop(start("username", "admin", "password", "wrong"), "mainStatus"));
        var host = start("username", "admin", "password", "secret");
        Assert.Equal("Player_A : Stopped", TestSupport.Prop(host, "mainStatus"));
        // The right credentials are sent as "Login admin secret".
        Assert.Contains("Login admin secret", _mms.Received);
    }

    [Fact]
    public void NoServerShowsInvalidAddress()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a port with no server, which must show ^InvalidAddress.
        listener.Stop();
        Assert.Equal("^InvalidAddress", TestSupport.Prop(start("ipAddress", "127.0.0.1:" + port), "mainStatus"));
    }

    [Fact]
    public void ConnectingAgainAfterNoServerSendsEachCommandOnce()
    {
        var port = _mms.Port;
        // The server is gone before the driver starts, so its first connection fails.
        _mms.Dispose();
        var host = start();
        Assert.Equal("^InvalidAddress", TestSupport.Prop(host, "mainStatus"));
        _mms = AutonomicMms.Start(port);
        // After Connect on the restarted server, the set-up must not be sent twice:
        // BrowseInstances appears once.
        host.Connect();
        Assert.True(TestSupport.WaitFor(() => row(host, "EV", 4) == "True"));
        Assert.Equal(1, _mms.Received.Count(line => line == "BrowseInstances"));
    }

    [Fact]
    public void ALostServerShowsTheSpinnerAndTheSetupIsSentAgainOnReconnect()
    {
        var host = start();
        var port = _mms.Port;
        _mms.Dispose();
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "^LostConnection"));
        Assert.Equal("icSpinner", TestSupport.Prop(host, "mainIcon"));
        // The new server listens on the old port so the client can reach it again.
        _mms = AutonomicMms.Start(port);
        // The client tries again every 5 s.
        Assert.True(TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "Player_A : Stopped", 8));
        Assert.Contains("GetStatus", _mms.Received);
        Assert.Equal("True", row(host, "EV", 4));
    }

    [Fact]
    public void TilePlacementFollowsTheSettings()
    {
        var ui = start("onHome", "true", "onRoom", "false").Ui();
        Assert.Contains("showinhomepage=\"#true\" showinroompage=\"#false\"", ui);
        // The tile's action parameter is bound to the EP200 property.
        Assert.Contains("actionparameters=\"{EP200}\"", ui);
    }

    [Fact]
    public void TheConsoleSwitchesDebugging()
    {
        var host = start();
        // _isDebugging is read by reflection, since it is non-public.
        var debugging = host.Driver.GetType().GetProperty("_isDebugging", BindingFlags.Instance | BindingFlags.NonPublic);
        // The console command turns debugging on, and "off" turns it off again.
        CrestronConsole.RunCommand("SOLNOTEC mmsf debug on");
        Assert.Equal(true, debugging.GetValue(host.Driver));
        CrestronConsole.RunCommand("SOLNOTEC mmsf debug off");
        Assert.Equal(false, debugging.GetValue(host.Driver));
    }
}
