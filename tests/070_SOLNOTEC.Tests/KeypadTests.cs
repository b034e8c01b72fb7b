using System.Collections.Generic;
using CrestronHome;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.UITiles;
using Xunit;

public class KeypadTests
{
    static DriverHost start(Dictionary<string, string> settings = null, bool freshSettings = true)
    {
        if (freshSettings)
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITilesKeypad5));
        host.Start(settings);
        return host;
    }

    [Fact]
    public void PressRaisesThatButtonsEvent()
    {
        var host = start();
        host.Command("button3");
        host.Operation("Button 5 Press");
        // A command and an operation for a button raise the same event.
        Assert.Equal(new[] { "Button 3 Pressed", "Button 5 Pressed" }, host.Events);
    }

    [Fact]
    public void LabelsShowTheirButtonsOnTheTile()
    {
        var host = start(new Dictionary<string, string> { { "button01", "Lights" }, { "button03", "Blinds" } });
        Assert.Equal("Lights", host.Properties["B01"]);
        Assert.Equal(true, host.Properties["V01"]);
        Assert.Equal("Blinds", host.Properties["B03"]);
        // Buttons without a label are hidden.
        Assert.Equal(false, host.Properties["V02"]);
        Assert.Equal("icSheersTiltClose", host.Properties["mainIcon"]);
        Assert.Equal("", host.Properties["mainStatus"]);
        Assert.Contains("command:button5", host.Ui());
    }

    [Fact]
    public void DisabledTileIgnoresPressesAndStaysDisabledAfterRestart()
    {
        var host = start();
        host.Operation("Buttons Disable");
        host.Command("button1");
        // The press while disabled raised nothing.
        Assert.Equal(new[] { "Buttons Disabled" }, host.Events);
        Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);

        var restarted = start(null, false);
        Assert.Equal("icRemoteButtonYellow", restarted.Properties["secIcon"]);
        restarted.Command("button1");
        restarted.Operation("Buttons Enable");
        restarted.Command("button1");
        // The press before enabling is ignored, and the restart raises no Disabled event again.
        Assert.Equal(new[] { "Buttons Enabled", "Button 1 Pressed" }, restarted.Events);
        Assert.Equal("", restarted.Properties["secIcon"]);
    }

    [Fact]
    public void ExpiredLicenceShowsSoAndBlocksPresses()
    {
        var host = start();
        // This console command forces the licence off for this tile type.
        CrestronConsole.RunCommand("SOLNOTEC uibt force");
        host.Command("button2");
        host.Operation("Buttons Disable");
        // Even the disable operation raises nothing once the licence is off.
        Assert.Empty(host.Events);
        Assert.Equal("License Expired", host.Properties["mainStatus"]);
    }
}
