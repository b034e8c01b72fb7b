using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Bromic.Platform;
using SOLNOTEC.License;
using Xunit;

public class BromicTests : IDisposable
{
    readonly BromicReceiver _receiver = BromicReceiver.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public BromicTests()
    {
        // Set per test instance before any host starts, so the last button saved by one test does
        // not reach another.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
    }

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _receiver.Dispose();
    }

    DriverHost start(string remotes = "2")
    {
        var host = new DriverHost(typeof(BromicPlatform));
        _hosts.Add(host);
        host.Start(new Dictionary<string, string> { ["comPort"] = _receiver.Port.ToString(), ["numberRemotes"] = remotes });
        return host;
    }

    /// <summary>
    /// Each frame is rendered as space-separated two-digit hex bytes.
    /// </summary>
    string[] frames() => _receiver.Frames.Select(f => string.Join(" ", f.Select(b => b.ToString("X2")))).ToArray();

    /// <summary>
    /// True once at least count frames have arrived.
    /// </summary>
    bool received(int count) => TestSupport.WaitFor(() => _receiver.Frames.Count >= count);

    [Fact]
    public void NumberOfRemotesArePaired()
    {
        var host = start("3");

        // Remote ids are two-digit and zero-based.
        Assert.Equal(new[] { "00", "01", "02" }, host.Children.Select(c => c.Information.Id));
        Assert.All(host.Children, c => Assert.Equal("OFF", c.Properties["mainStatus"]));
    }

    [Fact]
    public void ConfiguredRemoteShowsItsNamedButtonsAndSendsItsChannels()
    {
        var remote = start("1").Child("00");
        remote.Set("remoteName", "Patio");
        remote.Set("remoteNumber", "258");
        // An empty name hides the button, so V03 is false and it is left out of the values.
        remote.Set("button3Name", "");
        remote.Set("button2Channel", "6");
        remote.Connect();

        Assert.Equal("Patio", remote.Properties["mainTitle"]);
        Assert.Equal("icHeatingRegular", remote.Properties["mainIcon"]);
        Assert.Equal(false, remote.Properties["V03"]);
        Assert.Equal("75%", remote.Properties["L02"]);
        Assert.Equal(new[] { "100%", "75%", "25%", "DIM UP", "DIM DOWN", "OFF" }, remote.Values("Press Button"));

        remote.Command("button02");
        Assert.True(received(3));
        Assert.Equal("54 01 02 00 06 5D", frames().Last());
    }

    [Fact]
    public void PressingAButtonSendsItsFrameAndShowsIt()
    {
        var remote = start("1").Child("00");
        // Starting sends one frame for the remote before any press.
        Assert.True(received(1));

        remote.Command("button01");
        remote.Operation("Press Button", "dim up");

        Assert.True(received(3));
        Assert.Equal(new[] { "54 00 01 00 08 5D", "54 00 01 00 01 56", "54 00 01 00 05 5A" }, frames());
        Assert.Equal("DIM UP", remote.Properties["mainStatus"]);
        Assert.Equal(5, _receiver.Channel(1));
    }

    [Fact]
    public void LastButtonIsSentAgainOnStart()
    {
        // The pressed button is saved and sent again when the next host starts.
        start("1").Child("00").Command("button02");
        Assert.True(received(2));
        _hosts[0].Dispose();
        _hosts.Clear();

        var remote = start("1").Child("00");

        Assert.True(received(3));
        Assert.Equal("54 00 01 00 02 57", frames().Last());
        Assert.Equal("75%", remote.Properties["mainStatus"]);
    }

    [Fact]
    public void HiddenButtonSendsNothing()
    {
        var remote = start("1").Child("00");
        remote.Set("button4Name", "");
        remote.Connect();
        Assert.True(received(2));

        remote.Command("button04");
        remote.Operation("Press Button", "25%");

        // False means no third frame arrived within 0.3 s.
        Assert.False(TestSupport.WaitFor(() => _receiver.Frames.Count > 2, 0.3));
        Assert.Equal("OFF", remote.Properties["mainStatus"]);
    }

    [Fact]
    public void ExpiredLicenceShowsOnEveryRemoteAndRefusesPresses()
    {
        var host = start();
        Assert.True(received(2));

        var license = (LicenseKey)TestSupport.LicenseOff(host);
        // onLicensed is raised after the licence is switched off, which pushes the expired status
        // to every remote.
        license.onLicensed();

        Assert.All(host.Children, c => Assert.Equal("^LicenseExpired", c.Properties["mainStatus"]));
        Assert.Equal("License Expired", host.Child("01").Command("button01").Message);
        host.Child("01").Operation("Press Button", "100%");
        Assert.False(TestSupport.WaitFor(() => _receiver.Frames.Count > 2, 0.3));
    }
}
