using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

/// <summary>
/// Each test gets its own fake Pushover server, and Dispose stops every host started against it
/// before stopping the server.
/// </summary>
public class PushoverTests : IDisposable
{
    readonly PushoverApi _api = PushoverApi.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _api.Dispose();
    }

    DriverHost start(Dictionary<string, string> settings = null, bool newSettings = true)
    {
        // Passing newSettings false reuses the last settings directory, so the new host loads what
        // the previous host saved, as after a restart.
        if (newSettings) AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(PushoverExtension));
        _hosts.Add(host);
        var all = new Dictionary<string, string>
        {
            ["pushoverUrl"] = _api.Url, ["appToken"] = PushoverApi.AppToken, ["userId"] = PushoverApi.UserKey,
            ["messageTitle"] = "Front Door", ["messageBody"] = "Someone is at the door",
        };
        // Per-test settings replace the defaults key by key. A null dictionary keeps all the
        // defaults.
        foreach (var s in settings ?? new Dictionary<string, string>()) all[s.Key] = s.Value;
        host.Start(all);
        return host;
    }

    [Fact]
    public void SettingsMakeTheMessage()
    {
        var host = start(new Dictionary<string, string> { ["allowHTML"] = "true", ["messageBody"] = "<b>Ring</b>" });
        host.Operation("Send");
        var message = _api.Messages.Single();
        // An allowHTML of "true" is posted as Html "1". Without it the message goes out with "0".
        Assert.Equal(new[] { PushoverApi.UserKey, "Front Door", "<b>Ring</b>", "1" }, new[] { message.User, message.Title, message.Text, message.Html });
    }

    [Fact]
    public void SendCommandAndOperationSendTheNotification()
    {
        var host = start();
        Assert.Equal(OperationResultCode.Success, host.Command("send").Result);
        host.Operation("Send");
        Assert.Equal(2, _api.Messages.Count);
        Assert.Equal("0", _api.Messages[0].Html);
        Assert.Equal(new[] { "Enabled", "Sent", "Sent" }, host.Events);
    }

    [Fact]
    public void RefusedMessageRaisesNoSent()
    {
        // Without a token the coded placeholder goes out, and Pushover refuses it.
        var host = start(new Dictionary<string, string> { ["appToken"] = "" });
        host.Operation("Send");
        Assert.Empty(_api.Messages);
        Assert.DoesNotContain("Sent", host.Events);
    }

    [Fact]
    public void DisabledTileSendsNothingAndStaysDisabledAfterRestart()
    {
        var host = start();
        host.Operation("Disable");
        host.Operation("Send");
        Assert.Equal("Disabled", host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
        // This host starts over the same settings directory, so the disabled state must come back
        // from disk.
        var again = start(newSettings: false);
        Assert.Equal("Disabled", again.Properties["mainStatus"]);
        again.Operation("Enable");
        again.Operation("Send");
        Assert.Single(_api.Messages);
        // Each host records only its own events. The restarted one raises Disabled first because
        // it loaded that state.
        Assert.Equal(new[] { "Enabled", "Disabled" }, host.Events);
        Assert.Equal(new[] { "Disabled", "Enabled", "Sent" }, again.Events);
    }

    [Fact]
    public void TileShowsTheTitle()
    {
        var host = start();
        Assert.Equal("icLeaveHome", host.Properties["mainIcon"]);
        Assert.Equal("Front Door", host.Properties["mainStatus"]);
        Assert.Equal("", host.Properties["secIcon"]);
    }

    [Fact]
    public void WithoutLicenceNothingIsSentOrSwitched()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        var result = host.Command("send");
        Assert.Equal(OperationResultCode.Error, result.Result);
        Assert.Equal("License Expired", result.Message);
        // After the licence goes off, operations are dropped without a message and without a
        // Disabled event.
        host.Operation("Send");
        host.Operation("Disable");
        Assert.Empty(_api.Messages);
        Assert.Equal(new[] { "Enabled" }, host.Events);
    }
}
