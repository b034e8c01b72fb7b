using System.Collections.Generic;
using System.IO;
using System.Linq;
using CrestronHome;
using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Xunit;

public class ButtonsTests
{
    /// <summary>
    /// Each call gets a fresh settings directory unless one is passed in. Passing the previous
    /// directory lets a second host read what the first saved. The default settings give button 01
    /// the text "Movie", which makes it visible.
    /// </summary>
    static DriverHost start(Dictionary<string, string> settings = null, string settingsDirectory = null)
    {
        // SettingsDirectory is static, so it has to be set before the DriverHost is constructed.
        AExtensionDevice.SettingsDirectory = settingsDirectory ?? TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(UITileButtonsExtension));
        host.Start(settings ?? new Dictionary<string, string> { { "button01Text", "Movie" } });
        return host;
    }

    /// <summary>
    /// Asserts the SUCCESS code only and ignores the message.
    /// </summary>
    static void ok(IOperationResult result) => Assert.Equal(OperationResultCode.SUCCESS, result.Result);

    [Fact]
    public void PressingAButtonRaisesItsEvent()
    {
        using (var host = start())
        {
            ok(host.Command("button01"));
            host.Operation("Button 10 Press");
            // "Buttons Enabled" comes from start-up. Button 10 has no text here, yet its Press
            // operation still raises an event.
            Assert.Equal(new[] { "Buttons Enabled", "Button 01 Pressed", "Button 10 Pressed" }, host.Events);
        }
    }

    [Fact]
    public void DisabledButtonsAreHiddenAndIgnoredUntilEnabled()
    {
        using (var host = start())
        {
            // V01 is true because button 01 has text from the default settings.
            Assert.Equal(true, host.Properties["V01"]);
            host.Operation("Buttons Disable");
            Assert.Equal(false, host.Properties["V01"]);
            Assert.Equal("Disabled", host.Properties["mainStatus"]);
            Assert.Equal("icRemoteButtonYellow", host.Properties["secIcon"]);
            // A second host on the same directory shows the button hidden, so the disabled state
            // is saved.
            using (var again = start(null, AExtensionDevice.SettingsDirectory))
                Assert.Equal(false, again.Properties["V01"]);
            // The button pressed while disabled raises no event. The second Enable raises no event
            // either, which is why the list has only three entries.
            host.Command("button01");
            host.Operation("Buttons Enable");
            host.Operation("Buttons Enable");
            Assert.Equal(new[] { "Buttons Enabled", "Buttons Disabled", "Buttons Enabled" }, host.Events);
            Assert.Equal(true, host.Properties["V01"]);
        }
    }

    [Fact]
    public void AttributesConfigureTheTileAndButtons()
    {
        var settings = new Dictionary<string, string> { { "tileIcon", "icLightsOn" }, { "pageHeader", "Scenes" }, { "button03Text", "Dinner" }, { "button03Icon", "icDining" } };
        // These settings replace the defaults, so button 01 has no text.
        using (var host = start(settings))
        {
            Assert.Equal("icLightsOn", host.Properties["mainIcon"]);
            Assert.Equal("Scenes", host.Properties["mainStatus"]);
            Assert.Equal("Scenes", host.Properties["header"]);
            Assert.Equal("icDining", host.Properties["I03"]);
            Assert.Equal("Dinner", host.Properties["B03"]);
            Assert.Equal(true, host.Properties["V03"]);
            // Button 01 has no text in these settings, so it is hidden.
            Assert.Equal(false, host.Properties["V01"]);
            // The getIcons attribute points users to the icon reference.
            Assert.Contains("Extension-Device-Icons.pdf", host.Extension.UserAttributes.Single(a => a.Id == "getIcons").DefaultValue);
        }
    }

    [Fact]
    public void FillInsGiveTheDefaults()
    {
        // The fill-ins file is read from a fixed absolute path. It is deleted in finally so later
        // tests see the coded defaults.
        var file = "/user/Data/ThirdParty/SOLNOTEC/061_SOLNOTECExtensions.fillins";
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "[{\"key\":\"pageheader\",\"value\":\"Scenes\"},{\"key\":\"button2text\",\"value\":\"Dinner\"}]");
        try
        {
            // Empty settings leave the fill-ins as the only source. The fill-in keys are lower
            // case and unpadded, yet "button2text" still lands on B02.
            using (var host = start(new Dictionary<string, string>()))
            {
                Assert.Equal("Scenes", host.Properties["header"]);
                Assert.Equal("Dinner", host.Properties["B02"]);
                Assert.Equal(true, host.Properties["V02"]);
            }
            // An empty file leaves the coded defaults.
            File.WriteAllText(file, "");
            using (var host = start())
                Assert.Equal("Movie", host.Properties["B01"]);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void StartingPinLocksTheButtonsUntilEnteredAndCanBeChanged()
    {
        var settings = new Dictionary<string, string> { { "button01Text", "Movie" }, { "initialPin", "12" } };
        using (var host = start(settings))
        {
            Assert.Equal(true, host.Properties["keypad"]);
            Assert.Equal(false, host.Properties["V01"]);
            // A wrong pin gives the "Invalid Pin Code" message. Keypress "10" then clears the
            // entry before the correct digits.
            host.Command("keypress", "3");
            Assert.Equal("Invalid Pin Code", host.Command("check").Message);
            host.Command("keypress", "10");
            host.Command("keypress", "1");
            host.Command("keypress", "2");
            ok(host.Command("check"));
            Assert.Equal(true, host.Properties["V01"]);
            Assert.Equal(false, host.Properties["keypad"]);

            // While unlocked, entering the current pin and "change" shows the save control. The
            // digits typed next become the new pin.
            host.Command("keypress", "1");
            host.Command("keypress", "2");
            ok(host.Command("change"));
            Assert.Equal(true, host.Properties["save"]);
            host.Command("keypress", "9");
            host.Command("save");
        }
        // The saved pin "9" overrides the initialPin "12" setting on restart.
        using (var again = start(settings, AExtensionDevice.SettingsDirectory))
        {
            again.Command("keypress", "9");
            ok(again.Command("check"));
        }
    }

    [Fact]
    public void TilePlacementFollowsAttributes()
    {
        using (var host = start(new Dictionary<string, string> { { "onHome", "true" }, { "onRoom", "false" } }))
        {
            var ui = host.Ui();
            Assert.Contains("showinhomepage=\"#true\"", ui);
            Assert.Contains("showinroompage=\"#false\"", ui);
            // This tile has no toggle action in its UI.
            Assert.DoesNotContain("command:toggle", ui);
        }
    }

    [Fact]
    public void LapsedLicenceRefusesCommandsAndOperations()
    {
        using (var host = start())
        {
            // With the licence off, commands fail with "License Expired" and operations raise no
            // events.
            TestSupport.LicenseOff(host);
            var result = host.Command("button01");
            Assert.Equal(OperationResultCode.FAIL, result.Result);
            Assert.Equal("License Expired", result.Message);
            host.Operation("Button 01 Press");
            host.Operation("Buttons Disable");
            Assert.Equal(new[] { "Buttons Enabled" }, host.Events);
        }
    }
}
