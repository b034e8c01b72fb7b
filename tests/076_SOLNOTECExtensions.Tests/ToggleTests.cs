using System.Collections.Generic;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions;
using Xunit;

public class ToggleTests
{
    static DriverHost start(Dictionary<string, string> attributes = null)
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileToggleExtension));
        host.Start(attributes);
        return host;
    }

    [Fact]
    public void OnOffAndToggleRaiseEventsAndShowState()
    {
        var host = start();
        host.Operation("Toggle On");
        Assert.Equal("icLightsOnRegular", host.Properties["mainIcon"]);
        host.Command("off");
        host.Command("toggle");
        host.Operation("Toggle Toggle");
        Assert.Equal(new[] { "Toggle Enabled", "Toggle Is On", "Toggle Is Off", "Toggle Is On", "Toggle Is Off" }, host.Events);
        Assert.Equal("Off", host.Properties["mainStatus"]);
    }

    [Fact]
    public void FeedbackSetsStateWithoutEventsAndOnlyFeedbackKeepsPressesOut()
    {
        var host = start(new Dictionary<string, string> { { "onlyFeedback", "true" } });
        host.Operation("Toggle On");
        Assert.Equal("icLightsOffRegular", host.Properties["mainIcon"]);
        host.Operation("Toggle Feedback On");
        Assert.Equal("icLightsOnRegular", host.Properties["mainIcon"]);
        Assert.Equal(new[] { "Toggle Enabled", "Toggle Is On" }, host.Events);
    }

    [Fact]
    public void DisabledTileShowsDisabledAndIgnoresOn()
    {
        var host = start();
        host.Operation("Toggle Disable");
        host.Operation("Toggle On");
        Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
        host.Operation("Toggle Enable");
        Assert.Equal(new[] { "Toggle Enabled", "Toggle Disabled", "Toggle Enabled" }, host.Events);
    }

    [Fact]
    public void AppearanceSettingsBecomeProperties()
    {
        var host = start(new Dictionary<string, string> { { "title", "Pump" }, { "feedbackOn", "Running" }, { "feedbackOff", "Stopped" } });
        Assert.Equal("Pump", host.Properties["title"]);
        Assert.Equal("Running", host.Properties["onFeedback"]);
        Assert.Equal("Stopped", host.Properties["offFeedback"]);
        Assert.Equal("Stopped", host.Properties["mainStatus"]);
    }

    [Fact]
    public void PinLocksCommandsUntilTheRightPinIsEntered()
    {
        var host = start(new Dictionary<string, string> { { "initialPin", "12" } });
        Assert.Equal(true, host.Properties["keypad"]);
        host.Command("keypress", "1");
        host.Command("keypress", "3");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "11");
        host.Command("keypress", "2");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
        Assert.Equal(true, host.Properties["controls"]);
        Assert.Equal(false, host.Properties["keypad"]);
    }

    [Fact]
    public void ChangedPinIsSavedAndReplacesTheOld()
    {
        var host = start(new Dictionary<string, string> { { "initialPin", "12" } });
        host.Command("keypress", "1");
        host.Command("keypress", "2");
        host.Command("change");
        Assert.Equal(true, host.Properties["save"]);
        host.Command("keypress", "9");
        host.Command("save");
        host.Command("keypress", "1");
        host.Command("keypress", "2");
        Assert.Equal(OperationResultCode.Error, host.Command("check").Result);
        host.Command("keypress", "10");
        host.Command("keypress", "9");
        Assert.Equal(OperationResultCode.Success, host.Command("check").Result);
    }

    [Fact]
    public void ExpiredLicenceRefusesCommands()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        var result = host.Command("on");
        Assert.Equal("License Expired", result.Message);
        Assert.Equal(new[] { "Toggle Enabled" }, host.Events);
    }
}
