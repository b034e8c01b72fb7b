using System.Collections.Generic;
using System.IO;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using CrestronHome;
using SOLNOTEC.Extension;
using Xunit;

// 012 holds no key and none is made here: every check below shows the refusal path (a wrong key, no site licence).
// One class, so the singleton marker in the working folder is never seen by two tests at once.
public class LicenseServerTests
{
    /// <summary>
    /// The SKU is used both as a table entry and as the debug marker's file name.
    /// </summary>
    const string Platform = "PLATFORM_X3-RM-CP3N";

    static DriverHost start(Dictionary<string, string> attributes = null)
    {
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(LicenseServerExtension));
        host.Start(attributes);
        return host;
    }

    [Fact]
    public void SingletonMarkerTurnsLoggingOn()
    {
        var lines = new List<string>();
        // The list is locked because console lines and the asserts may come from different
        // threads.
        System.Action<string> record = l => { lock (lines) lines.Add(l); };
        CrestronConsole.OnLine += record;
        try
        {
            using (start()) { }
            // With no marker file, Connect writes no log line.
            lock (lines) Assert.DoesNotContain(lines, l => l.StartsWith("Connect() -"));
            // The file's presence alone turns logging on; its content is empty.
            File.WriteAllText(@"\User\012_SOLNOTEC.cpz", "");
            using (start()) { }
            lock (lines) Assert.Contains("Connect() - True", lines);
        }
        finally
        {
            CrestronConsole.OnLine -= record;
            // The marker is deleted even on failure, so later tests start with logging off.
            File.Delete(@"\User\012_SOLNOTEC.cpz");
        }
    }

    [Fact]
    public void ConnectListsThePlatformEntryUnlicensedForAWrongCompanyKey()
    {
        using (var host = start(new Dictionary<string, string> { { "data_CompanyId", "0000-1111-2222-3333-4444-5555-6666" } }))
        {
            // No "License Manager" entry: row 1 stays hidden and the table goes on with the platform entry.
            Assert.Equal(false, host.Properties["license_1_enabled"]);
            // The platform row shows its SKU in the _disabled field and its key name in _key.
            Assert.Equal(Platform, host.Properties["license_2_disabled"]);
            Assert.Equal("PlatformLicense", host.Properties["license_2_key"]);
            Assert.Equal("Invalid", host.Properties["license_2_status"]);
            Assert.Equal(true, host.Properties["license_2_enabled"]);
            Assert.Equal(false, host.Properties["license_3_enabled"]);
            // With no valid licence, the bound-device count reads "Invalid".
            Assert.Equal("Invalid", host.Properties["meta_bound_devices"]);
        }
    }

    [Fact]
    public void SelectingALicenceShowsItAndAnUnknownSkuKeepsTheSelection()
    {
        using (var host = start())
        {
            host.Command("CLOUD_ID:SET", Platform);
            Assert.Equal(Platform, host.Properties["selected_license_sku"]);
            Assert.Equal("PlatformLicense", host.Properties["selected_license"]);
            Assert.Equal(true, host.Properties["selected_license_enabled"]);
            Assert.Equal(false, host.Properties["selected_license_disabled"]);
            // An unknown SKU leaves the earlier selection in place.
            host.Command("CLOUD_ID:SET", "NO_SUCH_SKU");
            Assert.Equal(Platform, host.Properties["selected_license_sku"]);
        }
    }

    [Fact]
    public void AWrongKeyIsRefusedWhenCheckedAndWhenSet()
    {
        using (var host = start())
        {
            host.Command("CLOUD_ID:SET", Platform);
            host.Property("license_1_key", "0000-1111-2222-3333-4444-5555-6666");
            // Setting the key field checks it at once, before LICENSE_KEY:SET.
            Assert.Equal("Invalid Key", host.Properties["license_1_status"]);
            host.Command("LICENSE_KEY:SET");
            Assert.Equal("Invalid", host.Properties["license_2_status"]);
            Assert.Equal("Invalid", host.Properties["meta_bound_devices"]);
        }
    }

    [Fact]
    public void DebugMarkerIsWrittenAndDeletedForTheSelectedSkuOnly()
    {
        var marker = @"\User\" + Platform + ".cpz";
        using (var host = start())
        {
            host.Command("LICENSE_DEBUG:ON");
            // With no SKU selected, debug ON writes no file.
            Assert.False(File.Exists(marker));
            host.Command("CLOUD_ID:SET", Platform);
            host.Command("LICENSE_DEBUG:ON");
            Assert.True(File.Exists(marker));
            host.Command("LICENSE_DEBUG:OFF");
            Assert.False(File.Exists(marker));
        }
    }

    [Fact]
    public void UiIsTheCloudFileUntouchedWhileItsFlagsAreOff()
    {
        using (var host = start())
        {
            var ui = host.Ui();
            Assert.Equal(File.ReadAllText(Path.Combine(host.UiFolder, "cloud.json")), ui);
            // Location stays hidden in the unchanged file.
            Assert.Contains("\"location\": {\"hidden\": true}", ui);
        }
    }
}
