using System;
using System.Collections.Generic;
using System.Linq;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using Devices;
using SOLNOTEC.Extensions;
using Xunit;

public class DataprobeTests : IDisposable
{
    /// <summary>
    /// Each test gets its own fake PDU, and `Dispose` stops it after the test.
    /// </summary>
    readonly IBootPDU8 _pdu = IBootPDU8.Start();

    public void Dispose() { _pdu.Dispose(); }

    DriverHost start(string address = null, params string[] more)
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(DataprobeExtension));
        var settings = new Dictionary<string, string> { ["ipAddress"] = address ?? "127.0.0.1:" + _pdu.Port };
        // Extra settings come as key/value pairs. An odd last element has no value and is ignored.
        for (var i = 0; i + 1 < more.Length; i += 2) settings[more[i]] = more[i + 1];
        host.Start(settings);
        // The PDU is linked and polled on its own thread, a second after Connect.
        TestSupport.WaitFor(() => host.Properties.TryGetValue("mainIcon", out var icon) && (string)icon != "icSpinner", 5);
        return host;
    }

    [Fact]
    public void ConnectPollsNamesAndStates()
    {
        var host = start();
        Assert.Equal("icPower", host.Properties["mainIcon"]);
        Assert.Equal("Router", host.Properties["N01"]);
        Assert.Equal("Outlet 8", host.Properties["N08"]);
        Assert.Equal(true, host.Properties["T02"]);
        Assert.Equal(false, host.Properties["T03"]);
        Assert.Equal(true, host.Properties["refv"]);
        // Connecting sends exactly one login and one read.
        Assert.Equal(new[] { "auth", "retrieve" }, _pdu.Received);
    }

    [Fact]
    public void DefaultLoginAndFilterShowOnlyTheListedOutlets()
    {
        // No password is given, so the default login is used. "2,4" makes only V02 and V04 true.
        var host = start(null, "filterOutlets", "2,4");
        Assert.Equal("iBoot-PDU8", host.Properties["mainStatus"]);
        Assert.Equal(new object[] { false, true, false, true, false, false, false, false },
            Enumerable.Range(1, 8).Select(i => host.Properties[$"V{i:00}"]).ToArray());
    }

    [Fact]
    public void RefreshReadsTheStatesAgain()
    {
        var host = start();
        // The fake's arrays count from 0, so `On[4]` and `Names[4]` are outlet 5, shown as T05 and
        // N05.
        _pdu.On[4] = true;
        _pdu.Names[4] = "Printer";
        host.Command("refresh");
        Assert.Equal(true, host.Properties["T05"]);
        Assert.Equal("Printer", host.Properties["N05"]);
        _pdu.On[4] = false;
        host.Operation("Refresh");
        Assert.Equal(false, host.Properties["T05"]);
        // A change made at the device raises the outlet's event when a refresh sees it.
        Assert.Equal(new[] { "Outlet 5 Turned On", "Outlet 5 Turned Off" }, host.Events);
    }

    [Fact]
    public void TileToggleAndOperationsSwitchOutletsAndRaiseTheirEvents()
    {
        var host = start();
        // T03 switches the fake's `On[2]`: tile names count from 1, the fake's array from 0.
        Assert.Equal(OperationResultCode.Success, host.Property("T03", "true").Result);
        Assert.True(_pdu.On[2]);
        Assert.Contains("Router", host.Values("Outlet Off"));
        // The outlet name matches regardless of case, and outlet 1 is sent as "control off 1".
        host.Operation("Outlet Off", "router");
        Assert.False(_pdu.On[0]);
        Assert.Equal(false, host.Properties["T01"]);
        Assert.Equal(new[] { "Outlet 3 Turned On", "Outlet 1 Turned Off" }, host.Events);
        Assert.Equal("control off 1", _pdu.Received.Last());
    }

    [Fact]
    public void UnknownOutletNameIsIgnored()
    {
        var host = start();
        // A name no outlet has sends no control request and raises no event.
        host.Operation("Outlet On", "Toaster");
        Assert.DoesNotContain(_pdu.Received, r => r.StartsWith("control"));
        Assert.Empty(host.Events);
    }

    [Fact]
    public void UnlicensedTileNeitherRefreshesNorSwitches()
    {
        var host = start();
        TestSupport.LicenseOff(host);
        Assert.Equal(OperationResultCode.Error, host.Command("refresh").Result);
        Assert.Equal(OperationResultCode.Error, host.Property("T05", "true").Result);
        // After the licence lapses, nothing is sent beyond the two connect requests.
        Assert.Equal(new[] { "auth", "retrieve" }, _pdu.Received);
        Assert.False(_pdu.On[4]);
    }

    [Fact]
    public void WrongPasswordShowsLoginInvalid()
    {
        var host = start(null, "ipPassword", "wrong");
        Assert.Equal("^LoginInvalid", host.Properties["mainStatus"]);
        // A refused login stops after "auth", so the states are never read.
        Assert.Equal(new[] { "auth" }, _pdu.Received);
    }

    [Fact]
    public void NoDeviceAtTheAddressShowsHttpInvalid()
    {
        // The port of a disposed fake gives an address where nothing listens.
        var gone = IBootPDU8.Start();
        gone.Dispose();
        var host = start("127.0.0.1:" + gone.Port);
        Assert.Equal("^HTTPInvalid", host.Properties["mainStatus"]);
        // A wrong path on a listening PDU gives the same status as no device at all.
        Assert.Equal("^HTTPInvalid", start("127.0.0.1:" + _pdu.Port + "/elsewhere").Properties["mainStatus"]);
    }

    [Fact]
    public void OtherStatusGoesToTheErrorLog()
    {
        // Another device at the address: the Bond Bridge refuses the login with 401.
        using (var bridge = BondBridge.Start())
        {
            var host = start("127.0.0.1:" + bridge.Port);
            // The status can arrive after the icon change that `start` waited for.
            TestSupport.WaitFor(() => TestSupport.Prop(host, "mainStatus") == "Check Error Log");
            Assert.Equal("Check Error Log", host.Properties["mainStatus"]);
            // The error log is written from another thread, so it is read under its lock.
            lock (ErrorLog.Entries) Assert.Contains("Error: DP getToken Unauthorized", ErrorLog.Entries);
        }
    }
}
