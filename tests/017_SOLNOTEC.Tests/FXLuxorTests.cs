using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

public class FXLuxorTests : IDisposable
{
    readonly LuxorController _luxor = LuxorController.Start();
    /// <summary>
    /// The directory is shared by every host in one test, so a second host sees what the first one
    /// saved.
    /// </summary>
    readonly string _settings = TestSupport.NewSettingsDirectory();

    public void Dispose() { _luxor.Dispose(); }

    DriverHost start(string address = null, params string[] more)
    {
        AExtensionDevice.SettingsDirectory = _settings;
        var host = new DriverHost(typeof(FXLuxorExtension));
        var settings = new Dictionary<string, string> { ["ipAddress"] = address ?? "127.0.0.1:" + _luxor.Port };
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        host.Start(settings);
        // The controller is linked and read on its own thread.
        TestSupport.WaitFor(() => host.Properties.TryGetValue("mainIcon", out var icon) && (string)icon != "icSpinner");
        return host;
    }

    [Fact]
    public void ConfigureDeclaresTheAddressAndAnEmptyOneIsRefused()
    {
        // With an empty address, the attributes are still declared but no request reaches the
        // controller.
        var host = start("");
        Assert.Contains(host.Extension.UserAttributes, a => a.Id == "ipAddress" && a.Type == UserAttributeType.TCPIP);
        Assert.Contains(host.Extension.UserAttributes, a => a.Id == "initialPin");
        Assert.Equal("^InvalidAddress", host.Properties["mainStatus"]);
        Assert.Empty(_luxor.Received);
    }

    [Fact]
    public void ConnectListsGroupsAndThemes()
    {
        var host = start();
        Assert.Equal("Luxor Garden", host.Properties["mainStatus"]);
        Assert.Equal(true, host.Properties["controls"]);
        // Groups are listed by number (1, 2, 5) and themes by index (0, 3). Each theme is then
        // read with its own ThemeGet.
        Assert.Equal("[Nameg=Path, Indexg=1; Nameg=Trees, Indexg=2; Nameg=Pool, Indexg=5]", host.Properties["groups"].ToString());
        Assert.Equal("[Namet=Evening, Indext=0; Namet=Party, Indext=3]", host.Properties["themes"].ToString());
        // Calls without arguments send an empty object.
        Assert.Equal(new[] { "ControllerName {}", "GroupListGet {}", "ThemeListGet {}", "ThemeGet {\"ThemeIndex\":0}", "ThemeGet {\"ThemeIndex\":3}" },
            _luxor.Received);
    }

    [Fact]
    public void SyncReadsTheControllerAgain()
    {
        var host = start();
        // "showGroup" takes the group number, and the slider shows that group's intensity.
        host.Command("showGroup", "2");
        Assert.Equal(60, host.Properties["slider"]);
        _luxor.Name = "Backyard";
        _luxor.Intensity[2] = 10;
        // "sync" reads the name and the selected group's level again.
        host.Command("sync");
        Assert.Equal("Backyard", host.Properties["mainStatus"]);
        Assert.Equal(10, host.Properties["slider"]);
    }

    [Fact]
    public void AllOnAndAllOffReachEveryGroup()
    {
        var host = start();
        host.Command("allon");
        Assert.Equal(new[] { 100, 100, 100 }, _luxor.Intensity.Values);
        host.Operation("All Off");
        Assert.Equal(new[] { 0, 0, 0 }, _luxor.Intensity.Values);
        // All Off is one ExtinguishAll call, not a call per group.
        Assert.Equal("ExtinguishAll {}", _luxor.Received.Last());
    }

    [Fact]
    public void GroupsAreBrowsedAndLitFromTheTileAndByName()
    {
        var host = start();
        host.Command("showGroup", "2");
        host.Property("slider", "40");
        Assert.Equal(40, _luxor.Intensity[2]);
        // Right from Trees (2) goes to Pool (5). Right again wraps around to Path (1).
        host.Command("groupRight");
        Assert.Equal("Pool", host.Properties["group"]);
        // Turning the toggle on lights the selected group at 100.
        host.Property("toggle", "true");
        Assert.Equal(100, _luxor.Intensity[5]);
        Assert.Equal(true, host.Properties["toggle"]);
        host.Command("groupRight");
        Assert.Equal("Path", host.Properties["group"]);
        // Operation values are sorted by name, not by group number.
        Assert.Equal(new[] { "Path", "Pool", "Trees" }, host.Values("Group On"));
        // The name matches regardless of case. Path is the selected group, so the slider follows
        // it to 25.
        host.Operation("Group On", "path", "25");
        Assert.Equal(25, _luxor.Intensity[1]);
        Assert.Equal(25, host.Properties["slider"]);
        host.Operation("Group Off", "Trees");
        Assert.Equal(0, _luxor.Intensity[2]);
        // Group Off is sent as intensity 0 for that group.
        Assert.Equal("IlluminateGroup {\"GroupNumber\":2,\"Intensity\":0}", _luxor.Received.Last());
    }

    [Fact]
    public void ThemesAreBrowsedAndSwitchedFromTheTileAndByName()
    {
        var host = start();
        host.Command("showTheme", "0");
        // With two themes, left from Evening wraps around to Party.
        host.Command("themeLeft");
        Assert.Equal("Party", host.Properties["theme"]);
        host.Command("themeOn");
        Assert.True(_luxor.Themes[3].On);
        // Switching Party on applies its level of 70 to group 5.
        Assert.Equal(70, _luxor.Intensity[5]);
        host.Operation("Theme On", "Evening");
        Assert.Equal(80, _luxor.Intensity[1]);
        host.Operation("Theme Off", "Party");
        Assert.False(_luxor.Themes[3].On);
        Assert.Equal("IlluminateTheme {\"ThemeIndex\":3,\"OnOff\":0}", _luxor.Received.Last());
    }

    [Fact]
    public void PinShowsTheControlsOnlyForTheRightPinAndKeepsAChangedOne()
    {
        // With a PIN set, the keypad shows and the controls stay hidden until the right PIN is
        // entered.
        var host = start(null, "initialPin", "1234");
        Assert.Equal(true, host.Properties["keypad"]);
        Assert.Equal(false, host.Properties["controls"]);
        TestSupport.Keys(host, "99");
        Assert.Equal(OperationResultCode.Failed, host.Command("check").Result);
        host.Command("keypress", "10");
        TestSupport.Keys(host, "1234");
        host.Command("change");
        TestSupport.Keys(host, "42");
        host.Command("save");
        Assert.Equal(true, host.Properties["controls"]);
        // The new host shares the settings directory: the saved PIN 42 replaces the initialPin
        // 1234.
        var again = start(null, "initialPin", "1234");
        TestSupport.Keys(again, "1234");
        Assert.Equal(OperationResultCode.Failed, again.Command("check").Result);
        again.Command("keypress", "10");
        TestSupport.Keys(again, "42");
        Assert.Equal(OperationResultCode.Success, again.Command("check").Result);
        Assert.Equal(true, again.Properties["controls"]);
        Assert.Equal(false, again.Properties["keypad"]);
    }

    [Fact]
    public void UnlicensedTileAndOperationsLeaveTheLightsAlone()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        // The request count before the refused calls must stay the same, because none of them may
        // reach the controller.
        var calls = _luxor.Received.Count;
        Assert.Equal(OperationResultCode.Failed, host.Command("allon").Result);
        Assert.Equal(OperationResultCode.Failed, host.Property("slider", "50").Result);
        host.Operation("All On");
        host.Operation("Group On", "Path", "50");
        host.Operation("Theme On", "Party");
        Assert.Equal(calls, _luxor.Received.Count);
    }

    [Fact]
    public void NoControllerOrARefusalShowsInvalidAddress()
    {
        var gone = LuxorController.Start();
        // The disposed fake's port has nothing listening on it.
        gone.Dispose();
        Assert.Equal("^InvalidAddress", start("127.0.0.1:" + gone.Port).Properties["mainStatus"]);
        // Another device at the address: the PDU answers 404 to the controller's calls.
        using (var pdu = IBootPDU8.Start())
            Assert.Equal("^InvalidAddress", start("127.0.0.1:" + pdu.Port).Properties["mainStatus"]);
    }
}
