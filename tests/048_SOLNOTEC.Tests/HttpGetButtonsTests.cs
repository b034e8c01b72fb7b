/*
 * Tests run the 048_SOLNOTEC HTTP GET button driver against a WebDevice that records every request
 * it receives. xUnit creates the class once per test and calls Dispose afterwards, so each test
 * gets its own device and its own request list. settings builds a base configuration: IPIDTag
 * holds the device's port, and two command entries are written as name|icon|path, with an optional
 * fourth field. Extra "key=value" strings replace or add items. Tests press buttons, then compare
 * the recorded requests, the events and the published properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.License;
using Xunit;

public class HttpGetButtonsTests : IDisposable
{
    /// <summary>
    /// The device is started with 0, and the port it actually listens on is read back through
    /// device.Port.
    /// </summary>
    readonly WebDevice device = WebDevice.Start(0);

    public void Dispose() => device.Dispose();

    Dictionary<string, string> settings(params string[] more)
    {
        var items = new Dictionary<string, string>
        {
            { "IPIDTag", device.Port.ToString() }, { "useHTTPS", "false" }, { "bearerToken", "t0k3n" },
            { "command1_Msg", "Lamp On|icLightOn|/lamp?on=1" }, { "command2_Msg", "Lamp Off|icLightOff|/lamp?on=0|{\"on\":false}" },
        };
        // Splitting into at most two parts keeps any '=' inside the value. For example,
        // "bearerToken=" gives the key bearerToken with an empty value.
        foreach (var kv in more.Select(m => m.Split(new[] { '=' }, 2))) items[kv[0]] = kv[1];
        return items;
    }

    static EntityHost start(Dictionary<string, string> items)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("048_SOLNOTEC")));
        host.Start(items);
        return host;
    }

    [Fact]
    public void ConfiguredButtonsAreShownOnTheTile()
    {
        var host = start(settings("versionText=Garden", "statusText=icGarden"));
        // command1 "True" marks a configured button and command3 "False" an unconfigured one.
        // statusText is published as hasError and versionText as version.
        Assert.Equal("True", host.Prop("command1"));
        Assert.Equal("Lamp Off", host.Prop("command2Name"));
        Assert.Equal("icLightOff", host.Prop("command2Image"));
        Assert.Equal("False", host.Prop("command3"));
        Assert.Equal("icGarden", host.Prop("hasError"));
        Assert.Equal("Garden", host.Prop("version"));
        Assert.NotNull(host.Entity.GetCommand("command2"));
        Assert.Null(host.Entity.GetCommand("command3"));
    }

    [Fact]
    public void TheTilePublishesItsViewOfTheButtons()
    {
        var host = start(settings());
        // The button's label binds to command2Name and its action sends command2_Msg.
        Assert.Contains("label=\"{command2Name}\" action=\"command:command2_Msg\"", host.Ui());
    }

    [Fact]
    public void ButtonSendsItsGetWithTheTokenAndRaisesItsEvent()
    {
        var host = start(settings());
        // A press works through either the command's short name or its _Msg name. The device
        // records one GET per press, in order, and the optional fourth field of command2 does not
        // change its path.
        host.Do("command1");
        host.Do("command2_Msg");
        Assert.Equal(new[] { "GET /lamp?on=1", "GET /lamp?on=0" }, device.Requests.Select(r => r.Method + " " + r.Path));
        Assert.All(device.Requests, r => Assert.Equal("Bearer t0k3n", r.Authorization));
        Assert.Equal(new[] { "command1Event: Lamp On", "command2Event: Lamp Off" }, host.Events.Skip(host.Events.Count - 2));
        // userFeedback shows the name of the last button pressed.
        Assert.Equal("Lamp Off", host.Prop("userFeedback"));
    }

    [Fact]
    public void DisableShowsDeniedAndEnableTheLastCommand()
    {
        var host = start(settings());
        host.Do("command1");
        host.Do("disabled");
        // Disabling replaces userFeedback with "~DISABLED~" and empties IPIDTag. Enabling restores
        // the last command's name and sets IPIDTag to "~ENABLED~".
        Assert.Equal("~DISABLED~", host.Prop("userFeedback"));
        Assert.Equal("", host.Prop("IPIDTag"));
        host.Do("enabled");
        Assert.Equal("Lamp On", host.Prop("userFeedback"));
        Assert.Equal("~ENABLED~", host.Prop("IPIDTag"));
        Assert.Equal(new[] { "disableThis: GenericUI Disabled", "enableThis: GenericUI Enabled" }, host.Events.Skip(host.Events.Count - 2));
    }

    [Fact]
    public void UnlicensedTilePublishesNothingButButtonsStillSend()
    {
        var host = start(settings());
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        // After the licence is turned off, a changed entry is still applied for sending but is no
        // longer published. The old name stays on the tile while the press goes to /porch.
        license.isLicensed = false;
        license.onLicensed();
        host.Set("command1_Msg", "Porch|icPorch|/porch");
        host.Apply();
        Assert.Equal("Lamp On", host.Prop("command1Name"));
        host.Do("command1");
        Assert.Equal("/porch", device.Requests.Last().Path);
    }

    [Fact]
    public void LicenceClientAsksUnderThePartsOwnName()
    {
        var host = start(settings("licenseKey=NOT-A-KEY"));
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        // The licence client's private _sku equals the assembly's own name.
        Assert.Equal("048_SOLNOTEC", typeof(LicenseKey).GetProperty("_sku", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(license));
    }

    [Fact]
    public void FillInsAndTheTestingFlagAreThePartsOwn()
    {
        // The fill-ins and flag files live in a fixed folder and are named after the assembly. The
        // finally block deletes both, so other tests never read them.
        var dir = "/user/Data/ThirdParty/SOLNOTEC/";
        Directory.CreateDirectory(dir);
        File.WriteAllText(dir + "048_SOLNOTEC.fillins", "[{\"key\":\"versionText\",\"value\":\"Garden\"}]");
        File.WriteAllText(dir + "048_SOLNOTEC.flag", "");
        try
        {
            var host = start(settings());
            Assert.Equal("Garden", host.Prop("version"));
            // The presence of the empty flag file alone turns isTesting on.
            Assert.True(((SOLNOTEC.SDK.Extension.CPLLCSDKExtensionBase)host.Entity).isTesting);
        }
        finally { File.Delete(dir + "048_SOLNOTEC.fillins"); File.Delete(dir + "048_SOLNOTEC.flag"); }
    }

    [Fact]
    public void MalformedEntryMarksTheTileUntilItIsMended()
    {
        // An entry without a path sets both hasError and command3Image to "NO". After the entry is
        // mended and applied, hasError returns to "Default" and the button shows.
        var host = start(settings("command3_Msg=Fan|icFan"));
        Assert.Equal("NO", host.Prop("hasError"));
        Assert.Equal("NO", host.Prop("command3Image"));
        host.Set("command3_Msg", "Fan|icFan|/fan");
        host.Apply();
        Assert.Equal("Default", host.Prop("hasError"));
        Assert.Equal("True", host.Prop("command3"));
    }

    [Fact]
    public void ClearedEntryHidesItsButton()
    {
        var host = start(settings());
        // Emptying an entry hides its button and removes its command.
        host.Set("command2_Msg", "");
        host.Apply();
        Assert.Equal("False", host.Prop("command2"));
        Assert.Null(host.Entity.GetCommand("command2"));
    }

    [Fact]
    public void BasicLoginIsSentWithoutATokenAndANewPortIsTakenAfterAPress()
    {
        // With an empty bearer token, the username and password go out as Basic authentication,
        // the base64 of "admin:pw".
        var host = start(settings("bearerToken=", "username=admin", "password=pw"));
        host.Do("command1");
        Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("admin:pw")), device.Requests.Last().Authorization);
        using (var other = WebDevice.Start(0))
        {
            // Applying a new port moves the next press to the other device. Single checks that
            // exactly one request arrived there.
            host.Set("IPIDTag", other.Port.ToString());
            host.Apply();
            host.Do("command1");
            Assert.Equal("/lamp?on=1", other.Requests.Single().Path);
        }
    }

    [Fact]
    public void APortThatCannotBeLinkedIsRefusedAndTheNewButtonsStillPublished()
    {
        var host = start(settings());
        var changed = false;
        host.Entity.DefinitionChanged += () => changed = true;
        // 80800 is above the highest TCP port, 65535, so the link cannot be built.
        host.Set("IPIDTag", "80800");
        host.Set("command3_Msg", "Fan|icFan|/fan");
        // Apply returns false and records "Invalid URL" under the "Wildcard" key.
        // DefinitionChanged still fires, so the added command3 button was published.
        Assert.False(host.Apply());
        Assert.Equal("Invalid URL", host.Errors["Wildcard"].Message);
        Assert.True(changed);
    }
}
