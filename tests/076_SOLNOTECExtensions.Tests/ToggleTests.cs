using System.IO;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class ToggleTests
{
    static DriverHost start()
    {
        AExtensionDevice.SettingsDirectory = Path.Combine(Path.GetTempPath(), "solnotec-tests", System.Guid.NewGuid().ToString());
        var host = new DriverHost(typeof(UITileToggleExtension));
        host.Start();
        return host;
    }

    [Fact]
    public void OnRaisesEventAndShowsOnState()
    {
        var host = start();
        host.Operation("Toggle On");
        Assert.Equal(new[] { "Toggle Is On" }, host.Events);
        Assert.Equal("icLightsOnRegular", host.Properties["mainIcon"]);
    }
}
