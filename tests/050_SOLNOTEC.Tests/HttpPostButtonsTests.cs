/*
 * Tests run the 050_SOLNOTEC HTTP POST button driver against a per-test WebDevice that records
 * method, path, body and authorization. settings points AuthorizationURL at the device and defines
 * Command1 with a JSON body and CommandA without one. Extra "key=value" strings override those
 * items. Buttons are pressed as LineN or by their CommandN entry name. The tile publishes its
 * state through Display, Icon, Methods, Error and Status properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using SOLNOTEC.License;
using Xunit;

public class HttpPostButtonsTests : IDisposable
{
    /// <summary>
    /// A fresh device per test instance keeps request counts independent; Dispose stops it after
    /// each test.
    /// </summary>
    readonly WebDevice device = WebDevice.Start(0);

    public void Dispose() => device.Dispose();

    Dictionary<string, string> settings(params string[] more)
    {
        var items = new Dictionary<string, string>
        {
            { "AuthorizationURL", "127.0.0.1:" + device.Port }, { "UsesSSL", "false" }, { "AuthorizationBearerToken", "t0k3n" },
            { "Command1", "Lamp On|icLightOn|/lamp|{\"on\":true}" }, { "CommandA", "Scene|icScene|/scene" },
        };
        // At most two parts, so an empty value such as "AuthorizationBearerToken=" still yields a
        // key with an empty string.
        foreach (var kv in more.Select(m => m.Split(new[] { '=' }, 2))) items[kv[0]] = kv[1];
        return items;
    }

    static EntityHost start(Dictionary<string, string> items)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("050_SOLNOTEC")));
        host.Start(items);
        return host;
    }

    [Fact]
    public void ConfiguredButtonsAreShownOnTheTile()
    {
        var host = start(settings("DisplayName=Garden", "DisplayIcon=icGarden"));
        Assert.Equal("True", host.Prop("DisplayA"));
        Assert.Equal("Scene", host.Prop("CommandA"));
        Assert.Equal("icLightOn", host.Prop("Icon1"));
        Assert.Equal("False", host.Prop("Display2"));
        Assert.Equal("icGarden", host.Prop("Error"));
        Assert.Equal("Garden", host.Prop("Status"));
        // Methods is empty until the first press, after which it holds the last pressed name.
        Assert.Equal("", host.Prop("Methods"));
        Assert.NotNull(host.Entity.GetCommand("LineA"));
        // The A entry gets a LineA command. The unconfigured 2 entry gets none.
        Assert.Null(host.Entity.GetCommand("Line2"));
    }

    [Fact]
    public void ButtonPostsItsPayloadAsWrittenAndRaisesItsEvent()
    {
        var host = start(settings());
        host.Do("Line1");
        host.Do("CommandA");
        // The fourth field is posted exactly as written. An entry with no fourth field posts an
        // empty body, hence the trailing space in "POST /scene ".
        Assert.Equal(new[] { "POST /lamp {\"on\":true}", "POST /scene " }, device.Requests.Select(r => r.Method + " " + r.Path + " " + r.Body));
        Assert.All(device.Requests, r => Assert.Equal("Bearer t0k3n", r.Authorization));
        Assert.Equal(new[] { "Event1: Lamp On", "EventA: Scene" }, host.Events.Skip(host.Events.Count - 2));
        Assert.Equal("Scene", host.Prop("Methods"));
    }

    [Fact]
    public void DisableShowsDisabledAndEnableTheLastCommand()
    {
        var host = start(settings());
        host.Do("Line1");
        host.Do("disabled");
        Assert.Equal("~DISABLED~", host.Prop("Methods"));
        // While disabled, Enabled is empty. Enabling sets it to "~ENABLED~" and restores the last
        // command name in Methods.
        Assert.Equal("", host.Prop("Enabled"));
        host.Do("enabled");
        Assert.Equal("Lamp On", host.Prop("Methods"));
        Assert.Equal("~ENABLED~", host.Prop("Enabled"));
        Assert.Equal(new[] { "disableThis: GenericUI Disabled", "enableThis: GenericUI Enabled" }, host.Events.Skip(host.Events.Count - 2));
    }

    [Fact]
    public void UnlicensedTilePublishesNothingButButtonsStillPost()
    {
        var host = start(settings());
        var license = (LicenseKey)host.Entity.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Entity);
        license.isLicensed = false;
        license.onLicensed();
        host.Set("Command1", "Porch|icPorch|/porch");
        host.Apply();
        // Without a licence, the changed entry is not published, yet the next Line1 press posts to
        // the new path.
        Assert.Equal("Lamp On", host.Prop("Command1"));
        host.Do("Line1");
        Assert.Equal("/porch", device.Requests.Last().Path);
    }

    [Fact]
    public void MalformedEntryMarksTheTileUntilItIsMendedAndAClearedOneHides()
    {
        // An entry without a path sets Error and Icon2 to "NO". One Apply then both mends Command2
        // and clears CommandA.
        var host = start(settings("Command2=Fan|icFan"));
        Assert.Equal("NO", host.Prop("Error"));
        Assert.Equal("NO", host.Prop("Icon2"));
        host.Set("Command2", "Fan|icFan|/fan");
        host.Set("CommandA", "");
        host.Apply();
        Assert.Equal("Default", host.Prop("Error"));
        Assert.Equal("True", host.Prop("Display2"));
        Assert.Equal("False", host.Prop("DisplayA"));
        Assert.Null(host.Entity.GetCommand("LineA"));
    }

    [Fact]
    public void BasicLoginIsSentWithoutATokenAndANewAddressIsTakenAfterAPress()
    {
        // An empty bearer token makes the driver fall back to Basic authentication with the
        // username and password.
        var host = start(settings("AuthorizationBearerToken=", "AuthorizationBasicUsername=admin", "AuthorizationBasicPassword=pw"));
        host.Do("Line1");
        Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("admin:pw")), device.Requests.Last().Authorization);
        using (var other = WebDevice.Start(0))
        {
            host.Set("AuthorizationURL", "127.0.0.1:" + other.Port);
            host.Apply();
            host.Do("Line1");
            Assert.Equal("/lamp", other.Requests.Single().Path);
        }
    }

    [Fact]
    public void AnAddressThatCannotBeLinkedIsRefusedAndTheNewButtonsStillPublished()
    {
        var host = start(settings());
        var changed = false;
        host.Entity.DefinitionChanged += () => changed = true;
        // Port 80800 exceeds 65535. Apply fails with "Invalid URL" under "Wildcard", but the new
        // Command2 is still published.
        host.Set("AuthorizationURL", "127.0.0.1:80800");
        host.Set("Command2", "Fan|icFan|/fan");
        Assert.False(host.Apply());
        Assert.Equal("Invalid URL", host.Errors["Wildcard"].Message);
        Assert.True(changed);
    }

    [Fact]
    public void SwitchingSslAloneRebuildsTheLink()
    {
        var host = start(settings());
        // Only the scheme changes, so the address still points at the plain-HTTP device. The count
        // is taken after Apply.
        host.Set("UsesSSL", "true");
        host.Apply();
        var count = device.Requests.Count;
        host.Do("Line1");
        // No new request reaches the device, which shows the press went over a rebuilt HTTPS link
        // rather than the old one.
        Assert.Equal(count, device.Requests.Count);
    }
}
