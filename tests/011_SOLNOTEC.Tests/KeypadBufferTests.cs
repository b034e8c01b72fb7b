using System.Collections.Generic;
using System.Reflection;
using CrestronHome;
using SOLNOTEC.Extensions;
using SOLNOTEC.License;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class KeypadBufferTests
{
    static DriverHost start(Dictionary<string, string> settings = null, bool freshSettings = true)
    {
        // With freshSettings false, the previous host's directory is reused, so its persisted
        // toggle is read on connect.
        if (freshSettings) AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(KeypadBufferExtension));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void PressRaisesItsOwnPressedEvent()
    {
        using (var host = start())
        {
            host.Operation("Press 01");
            host.Operation("Press 10");
            // An enabled buffer raises "Enabled" on connect before any press.
            Assert.Equal(new[] { "Enabled", "Pressed 01", "Pressed 10" }, host.Events);
        }
    }

    [Fact]
    public void ToggleDisablesBlocksPressesAndIsRestoredOnConnect()
    {
        using (var host = start())
        {
            Assert.Equal(OperationResultCode.Success, host.Command("toggle").Result);
            host.Operation("Press 02");
            // A press while disabled raises nothing.
            Assert.Equal(new[] { "Enabled", "Disabled" }, host.Events);
            Assert.Equal("icPlaceholder", host.Properties["mainIcon"]);
            Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        }
        using (var host = start(freshSettings: false))
        {
            host.Operation("Press 02");
            // The persisted disabled state is raised again on connect.
            Assert.Equal(new[] { "Disabled" }, host.Events);
            host.Operation("Enable");
            host.Operation("Press 02");
            Assert.Equal(new[] { "Disabled", "Enabled", "Pressed 02" }, host.Events);
            Assert.Equal("icRemoteButtonGreen", host.Properties["mainIcon"]);
        }
    }

    [Fact]
    public void InvertedSwapsOnlyTheTileDisplay()
    {
        using (var host = start(new Dictionary<string, string> { { "isInverted", "true" } }))
        {
            host.Operation("Press 05");
            Assert.Equal(new[] { "Enabled", "Pressed 05" }, host.Events);
            // The inverted tile shows the disabled look while presses still raise events.
            Assert.Equal("icPlaceholder", host.Properties["mainIcon"]);
            Assert.Equal("^Disabled", host.Properties["mainStatus"]);
        }
    }

    [Fact]
    public void LicenceKeyEnteredIsHandedToTheLicenceClient()
    {
        using (var host = start(new Dictionary<string, string> { { "licenseKey", "abc-123" } }))
        {
            var key = typeof(LicenseKey).GetProperty("_key", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TestSupport.License(host));
            // The key is upper-cased before it reaches the licence client.
            Assert.Equal("ABC-123", key);
        }
    }

    [Fact]
    public void ExpiredLicenceRefusesCommandsOperationsAndPresses()
    {
        using (var host = start())
        {
            TestSupport.LicenseOff(host);
            var result = host.Command("toggle");
            host.Operation("Disable");
            host.Operation("Press 01");
            Assert.Equal(OperationResultCode.Error, result.Result);
            // Only the connect event remains, and the icon stays enabled.
            Assert.Equal(new[] { "Enabled" }, host.Events);
            Assert.Equal("icRemoteButtonGreen", host.Properties["mainIcon"]);
        }
    }
}
