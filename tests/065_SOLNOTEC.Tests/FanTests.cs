using System.Collections.Generic;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions;
using Xunit;

public class FanTests
{
    /// <summary>
    /// The first parameter is the settings directory, not the attributes.
    /// </summary>
    static DriverHost start(string settings = null, Dictionary<string, string> attributes = null)
    {
        AExtensionDevice.SettingsDirectory = settings ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileFanExtension));
        host.Start(attributes);
        return host;
    }

    [Fact]
    public void StartStopAndToggleRaiseEventsAndShowState()
    {
        var host = start();
        Assert.Equal("icFanOff", host.Properties["mainIcon"]);
        host.Operation("Fan Start");
        Assert.Equal("icFanOn", host.Properties["mainIcon"]);
        host.Operation("Fan Stop");
        host.Command("toggle");
        // The fan raises no event on connect, unlike the other tiles.
        Assert.Equal(new[] { "Fan Started", "Fan Stopped", "Fan Started" }, host.Events);
        // Running shows as "^Opened".
        Assert.Equal("^Opened", host.Properties["mainStatus"]);
    }

    [Fact]
    public void DisabledFanIgnoresStartUntilEnabled()
    {
        var host = start();
        host.Operation("Fan Disable");
        host.Operation("Fan Start");
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        host.Operation("Fan Enable");
        host.Operation("Fan Start");
        Assert.Equal(new[] { "Fan Disabled", "Fan Enabled", "Fan Started" }, host.Events);
    }

    [Fact]
    public void StateIsRestoredOnConnect()
    {
        var settings = TestSupport.NewSettingsDirectory();
        var first = start(settings);
        first.Operation("Fan Start");
        first.Operation("Fan Disable");
        first.Dispose();
        // Both the running state and the disabled state are restored. Enabling keeps the fan shown
        // as on.
        var second = start(settings);
        Assert.Equal("^Disabled", second.Properties["mainStatus"]);
        Assert.Equal("icFanOn", second.Properties["mainIcon"]);
        second.Operation("Fan Enable");
        Assert.Equal("icFanOn", second.Properties["mainIcon"]);
    }

    [Fact]
    public void TilePlacementFollowsSettings()
    {
        var ui = start(attributes: new Dictionary<string, string> { { "onHome", "true" }, { "onRoom", "false" } }).Ui();
        Assert.Contains("showinhomepage=\"#true\"", ui);
        Assert.Contains("showinroompage=\"#false\"", ui);
        // By default a click toggles.
        Assert.Contains("action=\"command:toggle\"", ui);
    }

    [Fact]
    public void ExpiredLicenceRefusesTheTile()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        var result = host.Command("toggle");
        host.Operation("Fan Start");
        Assert.Equal(OperationResultCode.Error, result.Result);
        Assert.Equal("License Expired", result.Message);
        // Both the refused toggle and the Start operation leave no events.
        Assert.Empty(host.Events);
    }
}
