using System;
using System.Collections.Generic;
using System.Reflection;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

public class FloTests : IDisposable
{
    readonly FloCloud _cloud = FloCloud.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _cloud.Dispose();
    }

    DriverHost start(string key = null, string value = null)
    {
        // Each host gets a fresh settings directory, so no saved state carries between hosts.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var settings = new Dictionary<string, string>
        {
            ["authUrl"] = _cloud.Url + "api/", ["apiUrl"] = _cloud.Url + "api/",
            ["iotUsername"] = FloCloud.Username, ["iotPassword"] = FloCloud.Password, ["iotMAC"] = FloCloud.Mac,
        };
        if (key != null) settings[key] = value;
        var host = new DriverHost(typeof(LogicAndExtension));
        _hosts.Add(host);
        host.Start(settings);
        return host;
    }

    static object member(object o, string name) =>
        o.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void ConnectLogsInFindsTheValveByMacAndShowsItsReadings()
    {
        _cloud.SetValve("open", 71.25, 58);

        var host = start("iotMAC", "a1-b2-c3-d4-e5-f6");

        Assert.Equal("icRemoteButtonGreen", host.Properties["mainIcon"]);
        // Note the two spaces between the pressure and TEMP.
        Assert.Equal("PST: 71.25  TEMP:58", host.Properties["mainStatus"]);
    }

    [Fact]
    public void PollReadsAValveTurnedElsewhere()
    {
        var host = start();
        // The valve is changed after Connect, so only the poll can pick it up.
        _cloud.SetValve("closed", 0, 60);

        // The 30-second poll, as its timer fires it.
        var timer = member(member(host.Driver, "_device"), "_timer");
        ((Action)timer.GetType().GetField("onTimedout").GetValue(timer))();

        Assert.Equal("icRemoteButtonRed", host.Properties["mainIcon"]);
        Assert.Equal("Closed", host.Properties["mainStatus"]);
    }

    [Fact]
    public void OpenOpensAClosedValveOnly()
    {
        _cloud.SetValve("closed", 0, 60);
        var host = start();

        host.Operation("Open");
        Assert.Equal("open", _cloud.Valve);
        Assert.Equal("icRemoteButtonGreen", host.Properties["mainIcon"]);

        host.Operation("Open");
        // Opening a valve that is already open raises no second event.
        Assert.Equal(new[] { "Opened" }, host.Events);
    }

    [Fact]
    public void CloseAndToggleTurnTheValve()
    {
        var host = start();

        host.Operation("Close");
        Assert.Equal("closed", _cloud.Valve);
        Assert.Equal("Closed", host.Properties["mainStatus"]);

        Assert.Equal(OperationResultCode.Success, host.Command("toggle").Result);
        Assert.Equal("open", _cloud.Valve);
        host.Command("toggle");
        Assert.Equal("closed", _cloud.Valve);
        Assert.Equal(new[] { "Closed", "Opened", "Closed" }, host.Events);
    }

    [Theory]
    [InlineData("iotPassword", "wrong", "^InvalidLogin")]
    [InlineData("iotMAC", "00:11:22:33:44:55", "^InvalidMACAddress")]
    [InlineData("authUrl", "http://127.0.0.1:1/api/", "^InvalidConnection")]
    public void RefusedLinkShowsItsErrorAndKeepsTheValve(string key, string value, string message)
    {
        var host = start(key, value);

        Assert.Equal(message, host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonRed", host.Properties["mainIcon"]);
        host.Command("toggle");
        // After a refused link nothing is sent, so the valve keeps its starting "open".
        Assert.Equal("open", _cloud.Valve);
        Assert.Empty(host.Events);
    }

    [Fact]
    public void CloseAfterARefusedLoginReturnsAndKeepsInvalidLogin()
    {
        var host = start("iotPassword", "wrong");

        // Close runs on a task with a 10-second limit, so a Close that hangs after a refused login
        // fails the test instead of blocking it.
        Assert.True(System.Threading.Tasks.Task.Run(() => host.Operation("Close")).Wait(10000));

        Assert.Equal("^InvalidLogin", host.Properties["mainStatus"]);
        Assert.Equal("open", _cloud.Valve);
    }

    [Fact]
    public void ExpiredTokenLogsInAgain()
    {
        var host = start();
        _cloud.ExpireTokens();

        // With the tokens expired, the driver logs in again before the close lands.
        host.Operation("Close");

        Assert.Equal("closed", _cloud.Valve);
        Assert.Equal("Closed", host.Properties["mainStatus"]);
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsAndOperations()
    {
        var host = start();
        TestSupport.LicenseOff(host);

        var result = host.Command("toggle");
        host.Operation("Close");

        Assert.Equal(OperationResultCode.Error, result.Result);
        // A refused command returns this message.
        Assert.Equal("License Expired", result.Message);
        Assert.Equal("open", _cloud.Valve);
        Assert.Empty(host.Events);
    }
}
