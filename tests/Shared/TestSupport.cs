using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CrestronHome;

/// <summary>Helpers that every test project shares (compiled into each by tests/Directory.Build.props).</summary>
public static class TestSupport
{
    /// <summary>A new, empty settings folder under the temp path, for AExtensionDevice.SettingsDirectory.</summary>
    public static string NewSettingsDirectory() => Path.Combine(Path.GetTempPath(), "solnotec-tests", Guid.NewGuid().ToString());

    /// <summary>The driver's licence client: its non-public `_license`, declared on its class or a base class.</summary>
    public static object License(DriverHost host) =>
        host.Driver.GetType().GetProperty("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Driver);

    /// <summary>Turns the driver's licence off, as when it lapses, and returns it. Never turns one on.</summary>
    public static object LicenseOff(DriverHost host)
    {
        var license = License(host);
        license.GetType().GetProperty("isLicensed").SetValue(license, false);
        return license;
    }

    /// <summary>Polls until done holds or the seconds pass; returns whether it holds.</summary>
    public static bool WaitFor(Func<bool> done, double seconds = 10)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < until) Thread.Sleep(20);
        return done();
    }

    /// <summary>A property as the tile shows it, as text (null before the tile first commits it).</summary>
    public static string Prop(DriverHost host, string key) => host.Properties.TryGetValue(key, out var value) ? value?.ToString() : null;

    /// <summary>The events raised after the first count.</summary>
    public static string[] EventsAfter(DriverHost host, int count) => host.Events.Skip(count).ToArray();

    /// <summary>Types the digits on the tile's keypad, one keypress each.</summary>
    public static void Keys(DriverHost host, string digits)
    {
        foreach (var digit in digits) host.Command("keypress", digit.ToString());
    }
}
