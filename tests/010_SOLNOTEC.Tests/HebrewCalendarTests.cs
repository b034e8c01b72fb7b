/*
 * Drives the calendar extension through DriverHost against a local Hebcal service, then reads
 * results from host properties, host events and the driver's private calendar, which is reached by
 * reflection. Each test gets a fresh service, and start gives each driver a fresh settings
 * directory, points it at the service and waits until it reports its controls loaded. A clock
 * event is fired by pulling its registered callback out of the scheduler and invoking it, so no
 * test waits for real time. The standalone-calendar tests build a HebCal directly, calling Link
 * before loading and UnLink at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CrestronHome;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp.Scheduler;
using Devices;
using SOLNOTEC.Device;
using SOLNOTEC.Extensions;
using Xunit;

// One class: the calendar's clock events live in one processor-wide scheduler group, so these tests run one at a time.
public class HebrewCalendarTests : IDisposable
{
    /// <summary>
    /// Includes non-public members, for the _calendar property, the scheduler's UserCallBack field
    /// and the calendar's handleEventTriggered method.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// xUnit builds a new instance for each test, so every test has its own service, whose Url goes
    /// to each driver and whose Requests record what the drivers asked for.
    /// </summary>
    readonly Hebcal _service = Hebcal.Start(0);
    readonly List<DriverHost> _hosts = new List<DriverHost>();

    public void Dispose()
    {
        // Hosts are disposed before the service they were pointed at.
        foreach (var host in _hosts) host.Dispose();
        _service.Dispose();
    }

    DriverHost start(Dictionary<string, string> settings = null, bool wait = true)
    {
        // A new directory on each start keeps state a driver persists, such as being disabled,
        // away from the next host; the persistence test builds its second host by hand so that it
        // keeps the same directory.
        AExtensionDevice.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new DriverHost(typeof(HebrewCalendarExtension));
        _hosts.Add(host);
        settings = settings ?? new Dictionary<string, string>();
        // Set after the caller's values are taken, so every driver started here talks to the local
        // service.
        settings["hebcalUrl"] = _service.Url;
        host.Start(settings);
        // Callers pass wait false when loading is meant to fail, because controls then never turns
        // true.
        if (wait) Assert.True(TestSupport.WaitFor(() => loaded(host), 10));
        return host;
    }

    static bool loaded(DriverHost host)
    {
        object controls;
        // TryGetValue covers a property that is not set yet, and true.Equals gives false for null
        // or for a non-boolean value.
        return host.Properties.TryGetValue("controls", out controls) && true.Equals(controls);
    }

    /// <summary>
    /// _calendar is a non-public property rather than a field, so it is read with GetProperty.
    /// </summary>
    static HebCal calendar(DriverHost host) => (HebCal)host.Driver.GetType().GetProperty("_calendar", Any).GetValue(host.Driver);

    static IList<Dictionary<string, object>> dates(DriverHost host) =>
        ((IEnumerable<IDictionary<string, object>>)host.Properties["datesList"]).Select(d => new Dictionary<string, object>(d)).ToList();

    /// <summary>Fires the clock event set for that time, as the processor does when the time comes.</summary>
    static void fire(DateTime at)
    {
        ScheduledEventGroup group;
        Assert.True(ScheduledEventCommon.TryGetEventGroup("CPLLCHC", out group));
        // Events are keyed by the sortable "s" form of their time, so an event at 18:07 is looked
        // up as its date followed by T18:07:00; the time must match a registered event to the
        // second.
        var evt = group.ScheduledEvents[$"{at:s}"];
        // The callback is private, so it is read by reflection and invoked with NormalExpiration,
        // just as when the time is reached.
        var callback = (Delegate)typeof(ScheduledEvent).GetField("UserCallBack", Any).GetValue(evt);
        callback.DynamicInvoke(evt, ScheduledEventCommon.eCallbackReason.NormalExpiration);
    }

    /// <summary>
    /// Only future entries count; First throws if no entry of that type lies ahead in the loaded
    /// months.
    /// </summary>
    static HebrewCalenderEntry next(DriverHost host, eEntryType type) => calendar(host).Entries.First(e => e.Type == type && e.Occurs > DateTime.Now);

    [Fact]
    public void SettingsChooseLocationLanguageAndCalendar()
    {
        var host = start(new Dictionary<string, string>
        {
            ["useZipcode"] = "false", ["latitude"] = "31.7683", ["longitude"] = "35.2137", ["timeZone"] = "Asia/Jerusalem",
            ["useIsreal"] = "true", ["useSephardic"] = "false", ["displayHebrew"] = "true",
        });
        var request = _service.Requests.First(r => r.StartsWith("/hebcal"));
        Assert.Contains("&lg=ah&i=on&geo=pos&latitude=31.7683&longitude=35.2137&tzid=Asia/Jerusalem", request);
        // With displayHebrew on, the tile status is today's Hebrew text.
        Assert.Equal(calendar(host).Entries[0].Hebrew, host.Properties["mainStatus"]);
        Assert.DoesNotContain("of", (string)host.Properties["mainStatus"]);
    }

    [Fact]
    public void ConnectLoadsThreeMonthsOfDaysAndTimedEntries()
    {
        var host = start(new Dictionary<string, string> { ["displayHT"] = "true" });
        var now = DateTime.Now;
        var months = _service.Requests.Where(r => r.StartsWith("/hebcal")).ToList();
        // The load asks for the current month and the two after it; run in November, AddMonths(2)
        // rolls into January, so the third request must carry the next year and month=1.
        Assert.Equal(3, months.Count);
        Assert.Contains($"year={now.AddMonths(2).Year}&month={now.AddMonths(2).Month}&", months[2]);
        Assert.Equal(3, _service.Requests.Count(r => r.StartsWith("/zmanim")));
        var entries = calendar(host).Entries;
        // Day entries sit at one minute past midnight, so the first entry is today at 00:01.
        Assert.Equal(now.Date.AddMinutes(1), entries[0].Occurs);
        Assert.Contains(entries, e => e.Type == eEntryType.sabbathcandle);
        Assert.Contains(entries, e => e.Type == eEntryType.sabbathhavdalah);
        // With displayHT set, today's messages include a sunrise line.
        Assert.Contains(entries[0].Messages, m => m.StartsWith("Sunrise: "));
    }

    [Fact]
    public void TileShowsTodayAndListsTheOtherDatesWithMessages()
    {
        var host = start();
        var today = calendar(host).Entries[0];
        Assert.Equal($"{DateTime.Now:D}", host.Properties["mainTitle"]);
        Assert.Equal(today.HebDate, host.Properties["mainStatus"]);
        // The icon shows whether today has any messages.
        Assert.Equal(today.Messages.Count > 0 ? "icInfo" : "icRadioOff", host.Properties["mainIcon"]);
        var list = dates(host);
        var friday = next(host, eEntryType.sabbathcandle).Occurs.Date;
        // The list keys each day by its short date and names it by its long date; the Friday of
        // the next candle lighting must be in it.
        Assert.Contains(list, d => (string)d["Date"] == $"{friday:d}" && (string)d["Name"] == $"{friday.AddMinutes(1):D}");
        // Today appears on the tile itself and is left out of the list.
        Assert.DoesNotContain(list, d => (string)d["Date"] == $"{DateTime.Now:d}");
    }

    [Fact]
    public void DetailShowsADayAndStepsBetweenDaysWithMessages()
    {
        var host = start();
        var friday = next(host, eEntryType.sabbathcandle).Occurs.Date;
        // A day is chosen by its short date, the same form the list uses for Date.
        host.Command("showDetail", $"{friday:d}");
        Assert.Equal($"{friday:D}", host.Properties["detailTitle"]);
        Assert.StartsWith("Candle lighting @ ", (string)host.Properties["detailTx01"]);
        // detailTx01 and detailV01 are the text and the visibility of the first message line.
        Assert.Equal(true, host.Properties["detailV01"]);
        // right moves to a later day and left returns to the earlier one, checked by parsing the
        // long-date title back.
        host.Command("right");
        var later = DateTime.Parse((string)host.Properties["detailTitle"]);
        Assert.True(later > friday);
        host.Command("left");
        Assert.Equal($"{friday:D}", host.Properties["detailTitle"]);
    }

    [Fact]
    public void DetailOfADayWithoutEntryKeepsThePaneAndFewerMessagesHideTheRest()
    {
        var host = start(new Dictionary<string, string> { ["displayHT"] = "true" });
        var friday = next(host, eEntryType.sabbathcandle).Occurs.Date;
        host.Command("showDetail", $"{friday:d}");
        // With displayHT on, the Friday has at least nine messages, so the ninth line is visible;
        // the Thursday before it has fewer and hides that line.
        Assert.Equal(true, host.Properties["detailV09"]);
        host.Command("showDetail", $"{friday.AddDays(-1):d}");
        Assert.Equal(false, host.Properties["detailV09"]);
        // A day two years out lies beyond the three loaded months; the command still succeeds, but
        // the pane keeps showing the Thursday.
        Assert.Equal(OperationResultCode.Success, host.Command("showDetail", $"{DateTime.Now.AddYears(2):d}").Result);
        Assert.Equal($"{friday.AddDays(-1):D}", host.Properties["detailTitle"]);
    }

    [Fact]
    public void DisableAndEnableRaiseEventsAndPersist()
    {
        var host = start();
        host.Operation("Disable");
        Assert.Equal("icRemoteButtonYellow", host.Properties["mainIcon"]);
        // A Shabbat clock event fired while disabled raises nothing, so the only event is the one
        // raised by Disable.
        fire(next(host, eEntryType.sabbathcandle).Occurs);
        Assert.Equal(new[] { "Disabled" }, host.Events);
        var settings = AExtensionDevice.SettingsDirectory;
        // Built without start so that it reuses the directory the first host saved into; hebcalUrl
        // therefore has to be given here.
        var again = new DriverHost(typeof(HebrewCalendarExtension));
        _hosts.Add(again);
        again.Start(new Dictionary<string, string> { ["hebcalUrl"] = _service.Url });
        Assert.True(TestSupport.WaitFor(() => loaded(again), 10));
        Assert.Equal("icRemoteButtonYellow", again.Properties["mainIcon"]);
        again.Operation("Enable");
        Assert.Equal(new[] { "Enabled" }, again.Events);
        Assert.NotEqual("icRemoteButtonYellow", again.Properties["mainIcon"]);
    }

    /// <summary>The service's candle and havdalah times for the month of that time in 38555 (six hours behind UTC or
    /// less), as this machine's clock reads them.</summary>
    List<DateTime> times(DateTime at)
    {
        // Shifting UTC back six hours gives the month as seen at the service's location: an event
        // at 03:00 UTC on the 1st falls at 21:00 on the previous day there, so the previous month
        // is requested.
        var there = at.ToUniversalTime().AddHours(-6);
        var now = DateTime.Now;
        // The first request is for the current month, so swapping its year and month asks for
        // another month with the same location and settings.
        var month = _service.Requests.First(r => r.StartsWith("/hebcal")).Replace($"year={now.Year}&month={now.Month}&", $"year={there.Year}&month={there.Month}&");
        var answer = new System.Net.WebClient().DownloadString(_service.Url.TrimEnd('/') + month);
        // Dates stay strings so that DateTimeOffset.Parse reads each offset before the conversion
        // to local time.
        var settings = new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None };
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(answer, settings)["items"]
            .Where(i => ((string)i["date"]).Contains("T")).Select(i => DateTimeOffset.Parse((string)i["date"]).LocalDateTime).ToList();
    }

    [Fact]
    public void ClockEventsRaiseShabbatEventsAtTheOffsetTimes()
    {
        // shabbatCandle 5 sets the candle event five minutes before the service's time, and
        // shabbatHavdalah 3 sets havdalah three minutes after it.
        var host = start(new Dictionary<string, string> { ["shabbatCandle"] = "5", ["shabbatHavdalah"] = "3" });
        var candle = next(host, eEntryType.sabbathcandle);
        var havdalah = next(host, eEntryType.sabbathhavdalah);
        // A service candle time of 18:07 gives an entry at 18:02, and a havdalah time of 19:10
        // gives an entry at 19:13.
        Assert.Contains(candle.Occurs.AddMinutes(5), times(candle.Occurs));
        Assert.Contains(havdalah.Occurs.AddMinutes(-3), times(havdalah.Occurs));
        fire(candle.Occurs);
        fire(havdalah.Occurs);
        Assert.Equal(new[] { "Shabbat Candle", "Shabbat Havdalah" }, host.Events);
    }

    [Fact]
    public void EntriesSharingATimeEachRaiseTheirEventOnce()
    {
        // A calendar without a driver, so its triggers are collected through onTrigger.
        var calendar = new HebCal { url = _service.Url, zipcode = "38555" };
        var raised = new List<eEntryType>();
        calendar.onTrigger += raised.Add;
        calendar.Link();
        // Sukkot 5788 starts on the evening of 2027-10-15.
        calendar.establishEntries("2027-09-01");
        var sukkot = calendar.Entries.First(e => e.Type == eEntryType.sukkotcandle);
        // Called directly at the Sukkot time; a holiday candle entry shares that time, and each
        // must be raised exactly once, the holiday one first.
        typeof(HebCal).GetMethod("handleEventTriggered", Any).Invoke(calendar, new object[] { sukkot.Occurs });
        Assert.Equal(new[] { eEntryType.holidaycandle, eEntryType.sukkotcandle }, raised.ToArray());
        calendar.UnLink();
    }

    [Fact]
    public void AnUnreachableServiceEndsTheLoadAfterItsTries()
    {
        // Listening on port 0 lets the system pick a free port, and stopping the listener leaves
        // that port with nothing behind it, so connections to it fail.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        var calendar = new HebCal { url = $"http://127.0.0.1:{((System.Net.IPEndPoint)free.LocalEndpoint).Port}", zipcode = "38555" };
        free.Stop();
        calendar.Link();
        // A background thread cannot keep the test process alive if the load hangs, and Join
        // bounds the wait to ten seconds.
        var load = new System.Threading.Thread(() => calendar.establishEntries()) { IsBackground = true };
        load.Start();
        Assert.True(load.Join(TimeSpan.FromSeconds(10)));
        Assert.Empty(calendar.Entries);
        calendar.UnLink();
    }

    [Fact]
    public void EachNewDayMovesTheTileOnAndTheFirstOfAMonthFetchesAThird()
    {
        var host = start();
        // A day other than the 1st moves the tile on without starting a month fetch.
        var day = calendar(host).Entries.First(e => e.Type == eEntryType.info && e.Occurs > DateTime.Now && e.Occurs.Day != 1).Occurs;
        fire(day);
        Assert.Equal($"{day:D}", host.Properties["mainTitle"]);
        Assert.Equal(day, calendar(host).Entries[0].Occurs);

        // From a day in March this gives 1 April at 00:01, the time of that day's entry; the call
        // below goes straight to the calendar and not through the scheduler.
        var first = new DateTime(day.Year, day.Month, 1, 0, 1, 0).AddMonths(1);
        typeof(HebCal).GetMethod("handleEventTriggered", Any).Invoke(calendar(host), new object[] { first });
        // The 1st of April must fetch June, two months on, so three months stay loaded, and
        // April's day becomes the first entry.
        var third = first.AddMonths(2);
        Assert.Contains(_service.Requests, r => r.Contains($"year={third.Year}&month={third.Month}&"));
        Assert.Equal(first, calendar(host).Entries[0].Occurs);
    }

    [Fact]
    public void LicenceManagerCommandPrintsEveryEntry()
    {
        var host = start();
        var license = TestSupport.License(host);
        // onCommand is a public field holding the console handler, so it is cast and called as a
        // plain delegate.
        var command = (Action<string>)license.GetType().GetField("onCommand").GetValue(license);
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured for the printout and restored in finally, even if the command
        // throws.
        Console.SetOut(output);
        try { command("entries"); }
        finally { Console.SetOut(console); }
        var candle = next(host, eEntryType.sabbathcandle);
        // Each entry prints as its sortable time, then " : ", then its type; today's day entry is
        // included.
        Assert.Contains($"{candle.Occurs:s} : {candle.Type}", output.ToString());
        Assert.Contains($"{DateTime.Now.Date.AddMinutes(1):s} : info", output.ToString());
    }

    [Fact]
    public void UnknownZipcodeShowsInvalidZipcode()
    {
        // The load fails and controls never turns true, so wait is false and the status is polled
        // instead.
        var host = start(new Dictionary<string, string> { ["zipCode"] = "00000" }, wait: false);
        object status = null;
        Assert.True(TestSupport.WaitFor(() => host.Properties.TryGetValue("mainStatus", out status) && (string)status == "^InvalidZipcode", 10));
        Assert.Equal("icRemoteButtonRed", host.Properties["mainIcon"]);
    }

    [Fact]
    public void WithoutLicenceCommandsAreRefusedAndEventsDropped()
    {
        var host = start();
        // With the licence off, commands return Error and every event is dropped, even the one
        // Disable would raise.
        TestSupport.LicenseOff(host);
        Assert.Equal(OperationResultCode.Error, host.Command("right").Result);
        host.Operation("Disable");
        fire(next(host, eEntryType.sabbathcandle).Occurs);
        Assert.Empty(host.Events);
    }
}
