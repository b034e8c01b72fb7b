/*
 * Checks LicenseKey three ways: a key that does not match ends a zero-day trial with an expiry
 * event and a log line, and a trial of 120 holds with no key at all. The console command lists the
 * keys, turns debugging on, forwards unknown words and forces expiry for a single desc.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crestron.SimplSharp;
using SOLNOTEC.License;
using Xunit;

// The licence table is kept per assembly, so each test registers a different assembly under its own desc.
public class LicenseKeyTests
{
    [Fact]
    public void TrialExpiresWhenTheKeyDoesNotMatch()
    {
        // A trial of 0 leaves no grace, so the mismatched key expires at once.
        var key = new LicenseKey(typeof(LicenseKeyTests).Assembly, "ltrial", 0);
        var expired = new ManualResetEventSlim();
        key.onLicenseExpired += expired.Set;

        key.Link("0000-0000-0000-0000-0000-0000-0000");

        Assert.True(expired.Wait(5000));
        Assert.False(key.isLicensed);
        // The expiry is raised before it is logged, so the log line is waited for.
        Assert.True(TestSupport.WaitFor(() => { lock (ErrorLog.Entries) return ErrorLog.Entries.Contains("Error: SOLNOTEC License expired for 021_SOLNOTECLICENSE.TESTS"); }, 5));
    }

    [Fact]
    public void WithinTheTrialTheLicenceHolds()
    {
        // A different assembly, so its entry does not clash with the other tests.
        var key = new LicenseKey(typeof(Assert).Assembly, "lgrace", 120);
        key.Link("");
        Assert.True(key.isLicensed);
    }

    [Fact]
    public void ConsoleListsDebugsForcesAndForwards()
    {
        var key = new LicenseKey(typeof(LicenseKey).Assembly, "lcons", 120);
        // other must stay licensed when lcons is forced, which shows that force reaches only its
        // own desc.
        var other = new LicenseKey(typeof(FactAttribute).Assembly, "lother", 120);
        key.Link("");
        var debug = new List<bool>();
        var commands = new List<string[]>();
        var expired = 0;
        key.onDebugChanged += debug.Add;
        key.onCommand += commands.Add;
        key.onLicenseExpired += () => expired++;
        other.onCommand += commands.Add;
        var lines = new List<string>();
        CrestronConsole.OnLine += lines.Add;
        try
        {
            Assert.True(CrestronConsole.RunCommand("SOLNOTEC lic"));
            Assert.Contains(lines, l => l.Contains("DLL:021_SOLNOTECLICENSE") && l.Contains("L:False"));

            CrestronConsole.RunCommand("SOLNOTEC lcons debug on");
            Assert.Equal(new[] { true }, debug);
            Assert.True(key.isDebugging);

            CrestronConsole.RunCommand("SOLNOTEC lcons zone 3");
            // Words after the desc that are not built in go to onCommand, split into words with
            // the desc first.
            Assert.Equal(new[] { "lcons", "zone", "3" }, commands.Single());

            CrestronConsole.RunCommand("SOLNOTEC lcons force");
            Assert.Equal(1, expired);
            Assert.False(key.isLicensed);
            Assert.True(other.isLicensed);
        }
        finally { CrestronConsole.OnLine -= lines.Add; }
    }
}
