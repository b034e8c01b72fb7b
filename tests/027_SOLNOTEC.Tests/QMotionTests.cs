using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.License;
using SOLNOTEC.QMotion.Platform;
using Xunit;

/// <summary>
/// The constructor gives every test a fresh settings directory, so a token saved in one test never
/// pairs shades in another.
/// </summary>
public class QMotionTests : IDisposable
{
    /// <summary>
    /// The hub tile's id is this literal text. It is also the tile's main status until a code is
    /// accepted.
    /// </summary>
    const string Hub = "Enter Integration Code";
    readonly QMotionCloud _cloud = QMotionCloud.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public QMotionTests()
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
    }

    public void Dispose()
    {
        foreach (var host in _hosts) host.Dispose();
        _cloud.Dispose();
    }

    DriverHost start()
    {
        var host = new DriverHost(typeof(QMotionPlatform));
        _hosts.Add(host);
        host.Start(new Dictionary<string, string> { ["cloudUrl"] = _cloud.Url, ["gatewayId"] = QMotionCloud.GatewayId });
        return host;
    }

    /// <summary>Enters the code on the hub tile and connects it again, as the installer does.</summary>
    static void enterCode(DriverHost host, string code)
    {
        // The code takes effect only on Connect. Setting the property alone exchanges nothing.
        host.Child(Hub).Set("integrationCode", code);
        host.Child(Hub).Connect();
    }

    DriverHost authorized()
    {
        var host = start();
        enterCode(host, _cloud.IssueCode());
        return host;
    }

    [Fact]
    public void CodeIsExchangedForTokenAndShadesAndGroupsArePaired()
    {
        var host = start();
        Assert.Equal(new[] { Hub }, host.Children.Select(c => c.Information.Id));
        Assert.Equal(Hub, host.Child(Hub).Properties["mainStatus"]);

        enterCode(host, _cloud.IssueCode());

        Assert.Equal(new[] { Hub, "shade-0001", "shade-0002", "group-0001" }, host.Children.Select(c => c.Information.Id));
        Assert.Equal("Authorized", host.Child(Hub).Properties["mainStatus"]);
        Assert.Equal("Bedroom", host.Child("shade-0002").Properties["mainStatus"]);
        Assert.Equal((short)100, host.Child("shade-0002").Properties["level"]);
        Assert.Equal("^Percent|100", host.Child("shade-0002").Properties["Percent"]);
    }

    [Fact]
    public void SavedTokenPairsTheShadesAtConnect()
    {
        // Disposing after authorizing leaves the token in the settings directory. The next start
        // in that directory pairs without a code.
        authorized().Dispose();

        var host = start();

        Assert.Equal(new[] { Hub, "shade-0001", "shade-0002", "group-0001" }, host.Children.Select(c => c.Information.Id));
        Assert.Equal("Authorized", host.Child(Hub).Properties["mainStatus"]);
    }

    [Theory]
    [InlineData("unknown", "^InvalidCode")]
    [InlineData("expired", "^Unauthorized")]
    [InlineData("used", "^AccessForbidden")]
    public void RefusedCodeShowsItsErrorOnTheHubTile(string kind, string message)
    {
        // The expired code is issued eleven minutes in the past. The used code is a fresh one that
        // another host exchanges first.
        var code = kind == "unknown" ? "000000" : kind == "expired" ? _cloud.IssueCode(DateTime.UtcNow.AddMinutes(-11)) : _cloud.IssueCode();
        if (kind == "used")
        {
            // Exchanged on another processor first.
            enterCode(start(), code);
            // A new directory keeps the first host's saved token out of the second host, so the
            // second host must exchange the used code itself.
            AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        }

        var host = start();
        enterCode(host, code);

        // A refused code pairs nothing, so only the hub tile is left.
        Assert.Equal(new[] { Hub }, host.Children.Select(c => c.Information.Id));
        Assert.Equal(message, host.Child(Hub).Properties["mainStatus"]);
        Assert.Equal("icRemoteButtonRed", host.Child(Hub).Properties["mainIcon"]);
    }

    [Fact]
    public void GoodCodeAfterARefusedOneShowsTheHubAuthorized()
    {
        var host = start();
        enterCode(host, "000000");
        // A refused code does not block a later good code on the same host.
        enterCode(host, _cloud.IssueCode());
        Assert.Equal(4, host.Children.Count);
        Assert.Equal("Authorized", host.Child(Hub).Properties["mainStatus"]);
    }

    [Fact]
    public void ShadeMovesOpensAndStops()
    {
        var shade = authorized().Child("shade-0001");

        shade.Operation("Shades Move", "40");
        // Level follows the lift one to one: a move to 40 gives lift 40 and level 40. Close gives
        // 100, and toggle from closed opens to 0.
        Assert.Equal(40, _cloud.Lift("shade-0001"));
        Assert.Equal((short)40, shade.Properties["level"]);

        shade.Command("close");
        Assert.Equal(100, _cloud.Lift("shade-0001"));

        Assert.Equal(OperationResultCode.Success, shade.Command("toggle").Result);
        Assert.Equal(0, _cloud.Lift("shade-0001"));

        shade.Command("stop");
        // The move to 40 raises the same event as close.
        Assert.Equal(new[] { "Shades Closed", "Shades Closed", "Shades Opened", "Shades Stopped" }, shade.Events);
    }

    [Fact]
    public void StopReadsWhereTheShadeHalted()
    {
        var host = authorized();
        var shade = host.Child("shade-0001");
        host.Child("group-0001").Command("close");

        shade.Command("stop");

        // Stop reads the position back from the cloud, so a shade moved only by its group shows
        // 100.
        Assert.Equal((short)100, shade.Properties["level"]);
    }

    [Fact]
    public void GroupSliderMovesEveryShadeInIt()
    {
        var group = authorized().Child("group-0001");

        // Writing the group's level property moves every member shade and raises Group Closed.
        Assert.Equal(OperationResultCode.Success, group.Property("level", "30").Result);

        Assert.Equal(30, _cloud.Lift("shade-0001"));
        Assert.Equal(30, _cloud.Lift("shade-0002"));
        Assert.Equal((short)30, group.Properties["level"]);
        Assert.Equal(new[] { "Group Closed" }, group.Events);

        group.Operation("Group Open");
        Assert.Equal(0, _cloud.Lift("shade-0002"));
    }

    [Fact]
    public void ExpiredLicenceReachesEveryTileAndRefusesCommands()
    {
        var host = authorized();
        // While licensed, the hub accepts a level write with Ok. After expiry the same write
        // returns Error.
        Assert.Equal(OperationResultCode.Ok, host.Child(Hub).Property("level", "1").Result);
        var license = (LicenseKey)TestSupport.LicenseOff(host);
        // Clearing the licence alone changes no tile. onLicensed pushes the new state to every
        // tile.
        license.onLicensed();

        var shade = host.Child("shade-0001");
        Assert.Equal("^LicenseExpired", shade.Properties["mainStatus"]);
        Assert.Equal("^LicenseExpired", host.Child(Hub).Properties["mainStatus"]);
        var result = shade.Command("close");
        Assert.Equal(OperationResultCode.Error, result.Result);
        Assert.Equal("License Expired", result.Message);
        Assert.Equal(OperationResultCode.Error, host.Child(Hub).Property("level", "1").Result);
        shade.Operation("Shades Move", "70");
        // The move after expiry never reaches the cloud, so the lift stays 0.
        Assert.Equal(0, _cloud.Lift("shade-0001"));
    }
}
