using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.License;
using Xunit;

public class PndTests : IDisposable
{
    readonly NotifyService _service = NotifyService.Start(0);
    readonly List<EntityHost> _hosts = new List<EntityHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _service.Dispose();
    }

    EntityHost start(string key = null, string value = null)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var items = new Dictionary<string, string>
        {
            ["CPLLCurl"] = _service.Url + "v2/", ["CPLLCapi"] = "api-key-1", ["CPLLCpin"] = "4321",
        };
        if (key != null) items[key] = value;
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("043_SOLNOTEC")));
        _hosts.Add(host);
        host.Start(items);
        return host;
    }

    [Fact]
    public void ApplyMakesTheTileReady()
    {
        var host = start();

        Assert.Equal("Ready", host.Prop("mainTitle"));
        Assert.Equal("", host.Prop("mainStatus"));
        Assert.Contains("command:toggle", host.Ui());
    }

    [Fact]
    public void TileAndProgrammableCommandSendThePinNotification()
    {
        var host = start();

        host.Do("toggle");
        host.Do("PIN");

        Assert.Equal(new[] { "4321 PIN:api-key-1", "4321 PIN:api-key-1" }, _service.Notifications);
    }

    [Fact]
    public void DisabledTileSendsNothingUntilEnabled()
    {
        var host = start();

        host.Do("disabled");
        host.Do("PIN");
        Assert.Empty(_service.Notifications);
        Assert.Equal("auto", host.Prop("mainStatus"));
        Assert.Equal("disableThis: PND Disabled", host.Events.Last());

        host.Do("enabled");
        host.Do("PIN");
        Assert.Single(_service.Notifications);
        Assert.Equal("", host.Prop("mainStatus"));
    }

    [Fact]
    public void ExpiredLicenceShowsItAndSendsNothing()
    {
        var host = start();
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        license.isLicensed = false;
        license.onLicensed();

        host.Do("PIN");

        Assert.Empty(_service.Notifications);
        Assert.Equal("^LicenseExpired", host.Prop("mainStatus"));
    }

    [Theory]
    [InlineData("http://127.0.0.1:1/v2/", "toggle", "^InvalidLogin")]
    [InlineData("not an address", null, "^InvalidURL")]
    public void UnreachableOrInvalidServiceShowsItsError(string url, string command, string message)
    {
        var host = start("CPLLCurl", url);
        if (command != null) host.Do(command);

        Assert.Equal(message, host.Prop("mainStatus"));
        Assert.Equal("icAlertRegular", host.Prop("mainIcon"));
    }
}
