/*
 * Builds and keeps up a rolling Jewish-calendar schedule from the hebcal web service.
 * establishEntries fetches three months of calendar items, plus optional zmanim, into Calendar.
 * refresh then rebuilds Entries from Calendar: one 00:01 info entry per day holds the display
 * messages, and separate timed entries mark candle lighting and havdalah. The entries falling in
 * the next eight days are scheduled on the Scheduler. When a scheduled time arrives,
 * handleEventTriggered raises onTrigger for timed entries, and each daily info entry refreshes
 * again, fetching one more month on the 1st, so the schedule rolls forward. Link prepares
 * _restClient, through which every request goes, and UnLink disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.Support;
using System.Net.Http;
using System.Net;

namespace SOLNOTEC.Device
{
    public class HebCal
    {
        /// <summary>
        /// The Scheduler is created with this group name, and refresh resets the same group before
        /// it schedules new events.
        /// </summary>
        const string Group = "CPLLCHC";
        /// <summary>
        /// Used unless url is set; url is read when Link runs.
        /// </summary>
        public const string DefaultUrl = "https://www.hebcal.com";
        /// <summary>
        /// The calendar service's address; the extension's hebcalUrl setting changes it.
        /// </summary>
        public string url { get; set; } = DefaultUrl;
        /// <summary>
        /// Every callback is invoked with ?., so any of them may be left null.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// onBegin and onEnd bracket each rebuild in establishEntries, handleNewDay and
        /// addThirdMonth. onEnd is always passed false here, and an early return or an exception
        /// skips it.
        /// </summary>
        public Action onBegin;
        public Action<bool> onEnd;

        public Action onInitialize;
        /// <summary>
        /// Raised with the entry's type when a candle-lighting or havdalah entry's time arrives,
        /// including the pesach and sukkot types.
        /// </summary>
        public Action<eEntryType> onTrigger;
        public Action<string> onInvalidZipcode;
        public Action<string, Exception> onException;
        public Action<string, string, string> onInvalidLocation;
        public Action onInvalidHTTP;
        public Action<string> onErrorLog;

        /// <summary>
        /// Each flag adds one query option to the calendar request built in retrieveHebCal; all of
        /// them default to on.
        /// </summary>
        public bool onMajor { get; set; } = true;
        public bool onMinor { get; set; } = true;
        public bool onRosh { get; set; } = true;
        public bool onOmer { get; set; } = true;
        public bool onMinorFast { get; set; } = true;
        public bool onSpecShab { get; set; } = true;
        public bool onModern { get; set; } = true;
        public bool onParashat { get; set; } = true;
        public bool onCandle { get; set; } = true;

        /// <summary>
        /// Together with onDisplayHebrew, picks the lg value of the calendar request.
        /// </summary>
        public bool onTransliteration { get; set; } = true;

        /// <summary>
        /// onDisplayHebrew also switches messages to the items' hebrew text. onDisplayHT turns on
        /// the zmanim request, and onDisplayHTP adds the extended set of times to it.
        /// </summary>
        public bool onDisplayHebrew { get; set; } = false;
        public bool onDisplayHT { get; set; } = false;
        public bool onDisplayHTP { get; set; } = false;

        /// <summary>
        /// Picks either zipcode or latitude, longitude and timeZone as the location in both
        /// requests. onIsrael sets the i option of the calendar request.
        /// </summary>
        public bool useZipcode { get; set; } = true;
        public bool onIsrael { get; set; } = false;

        /// <summary>
        /// Minutes, from 0 to 65535. Candle adjustments move a trigger earlier and havdalah
        /// adjustments move it later, while the displayed time stays unadjusted. The item's memo
        /// decides whether the Shabbat or the holiday value applies.
        /// </summary>
        public ushort adjustShabettCandle { get; set; } = 0;
        public ushort adjustShabettHavdalah { get; set; } = 0;
        public ushort adjustHolidayCandle { get; set; } = 0;
        public ushort adjustHolidayHavdalah { get; set; } = 0;
        /// <summary>
        /// Rebuilt from Calendar by establishCalendar and sorted by Occurs. Info entries sit at
        /// 00:01 of their day, and timed entries sit at their trigger time.
        /// </summary>
        public List<HebrewCalenderEntry> Entries { get; set; } = new List<HebrewCalenderEntry>();
        /// <summary>
        /// Handed to _restClient in Link; UnLink disposes both.
        /// </summary>
        HttpClient _client { get; set; } = new HttpClient();
        SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();
        /// <summary>
        /// Creates the scheduler for Group and routes the events it fires to handleEventTriggered.
        /// </summary>
        public HebCal()
        {
            _clock = new Scheduler(Group);
            _clock.onException += onException;
            _clock.onEventTriggered += handleEventTriggered;
        }
        /// <summary>
        /// Adds the callback delegates to _restClient and links it to url with the JSON media type.
        /// Returns false if that link fails or throws. Delegates are combined by their value at
        /// this call, so handlers must be set on this object before Link if they are to reach the
        /// rest client.
        /// </summary>
        public bool Link() 
        { 
            onConsole?.Invoke("HebCal Link");
            try {
                _restClient.onConsole += onConsole;
                _restClient.onException += onException;
                _restClient.onInvalidConnection += onInvalidHTTP;
                _restClient.onInvalidUri += onInvalidHTTP;
                if(!_restClient.Link(_client, url, 180,"application/json" ))
                    return false;
                return true;
            }
            catch (Exception e) { onException?.Invoke("HebCal Link", e); }
            return false;
        }
        /// <summary>
        /// Disposes the rest client first, then the HttpClient it was linked with.
        /// </summary>
        public void UnLink() 
        { 
            onConsole?.Invoke("HebCal UnLink");
            _restClient?.Dispose();
            _client?.Dispose();
        }
        Scheduler _clock { get; set; }
        public string zipcode { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string timeZone { get; set; }
        /// <summary>
        /// Raw items of the fetched months, plus locally built halachic items, sorted by their date
        /// text as a string. addThirdMonth appends items without sorting again; this works because
        /// every establish method sorts its own selection.
        /// </summary>
        public List<HebCalItem> Calendar { get; set; }
        /// <summary>
        /// Called by the Scheduler with the time of the event it fired.
        /// </summary>
        void handleEventTriggered(DateTime date)
        {
            try
            {
                // Matched by exact Occurs. Two entries with the same time, such as a candle entry
                // and its sukkot twin, share one event and each is handled.
                foreach (HebrewCalenderEntry entry in Entries.FindAll(x => x.Occurs == date))
                {
                    onErrorLog?.Invoke($"HebCal handleEventTrigger {entry.Type} triggered");
                    switch (entry.Type)
                    {
                        case eEntryType.holidaycandle:
                        case eEntryType.sabbathcandle:
                        case eEntryType.pesachcandle:
                        case eEntryType.sukkotcandle:
                        case eEntryType.holidayhavdalah:
                        case eEntryType.sabbathhavdalah:
                        case eEntryType.sukkothavdalah:
                            onTrigger?.Invoke(entry.Type);
                            break;
                        // Info entries sit at 00:01, so this branch runs once a day. On the 1st it
                        // fetches the month two ahead, which also refreshes; on other days it only
                        // refreshes. For example, the 00:01 event of 1 March calls addThirdMonth,
                        // and that of 2 March calls handleNewDay.
                        case eEntryType.info:
                            if (entry.Occurs.Day == 1)
                                addThirdMonth(date);
                            else
                                handleNewDay(date);
                            break;

                        default: break;
                    }
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("HebCal handleEventTrigger", e);
            }
        }
        /// <summary>
        /// Matches on the current culture's short date text, so date must be in that same form.
        /// Returns the first matching entry in list order, or null if none matches.
        /// </summary>
        public HebrewCalenderEntry getEntry(string date) { return Entries.Find(x => x.Occurs.ToString("d") == date); }
        /// <summary>
        /// Exact match on Occurs, time included; returns null when no entry matches.
        /// </summary>
        public HebrewCalenderEntry getEntry(DateTime date) { return Entries.Find(x => x.Occurs == date); }
        /// <summary>
        /// startDate is parsed with Convert.ToDateTime, so it follows the current culture; an empty
        /// value means now. When local is true only Calendar is built, and Entries and the
        /// scheduler are left untouched.
        /// </summary>
        public void establishEntries(string startDate="", bool local=false)
        {
            try
            {
                onConsole?.Invoke("HebCal establishEntries");
                onBegin?.Invoke();
                DateTime start = string.IsNullOrEmpty(startDate) ? DateTime.Now : Convert.ToDateTime(startDate);
                // Months come from start through AddMonths, which rolls the year over. A start of
                // 20 Nov 2024 fetches Nov 2024, Dec 2024 and Jan 2025.
                HebCalJSON firstValue = retrieveHebCal(start.Year, start.Month);
                List<HebCalItem> firstHTValue = retrieveHalachicTimes(start.Year, start.Month);
                // A failed month ends the build after onBegin but without onEnd, and Calendar
                // keeps its previous contents.
                if (firstValue == null)
                    return;
                DateTime next = start.AddMonths(1);
                HebCalJSON secondValue = retrieveHebCal(next.Year, next.Month);
                List<HebCalItem> secondHTValue = retrieveHalachicTimes(next.Year, next.Month);
                if (secondValue == null)
                    return;
                DateTime third = next.AddMonths(1);
                HebCalJSON thirdValue = retrieveHebCal(third.Year, third.Month);
                List<HebCalItem> thirdHTValue = retrieveHalachicTimes(third.Year, third.Month);
                if (thirdValue == null)
                    return;
                // A null zmanim list, as returned on NotFound, makes AddRange throw; the catch
                // below reports it.
                List<HebCalItem> combined = new List<HebCalItem>();
                combined.AddRange(firstValue.items);
                combined.AddRange(firstHTValue);
                combined.AddRange(secondValue.items);
                combined.AddRange(secondHTValue);
                combined.AddRange(thirdValue.items);
                combined.AddRange(thirdHTValue);
                // Sorted by the date text, not by a parsed time.
                Calendar = combined.OrderBy(x => x.date).ToList();
                // Rebuilds and schedules as of the actual current time, even when startDate named
                // another day.
                if(!local) refresh(DateTime.Now);
                onEnd?.Invoke(false);
            }
            catch (Exception e)
            {
                onException?.Invoke("HebCal establishEntries", e);
            }
        }
        /// <summary>
        /// Removes the first entry, then rebuilds as of the fired event's time. refresh clears
        /// Entries whenever Calendar has items, so the removal only outlasts it when Calendar is
        /// null or empty. This method has no catch, so a RemoveAt on an empty list throws into
        /// handleEventTriggered's catch.
        /// </summary>
        void handleNewDay(DateTime asOfDate)
        {
            onConsole?.Invoke("HebCal handleNewDay");
            onBegin?.Invoke();
            List<HebrewCalenderEntry> firstEntries = Entries;
            firstEntries.RemoveAt(0);
            Entries = firstEntries.ToList();
            refresh(asOfDate);
            onEnd?.Invoke(false);
        }
        /// <summary>
        /// Fetches the calendar month two after asOfDate, appends its items and rebuilds. Fired at
        /// 00:01 on 1 March it fetches May, which keeps the current month and the next two in
        /// Calendar. No zmanim are fetched here. If the fetch returns null, third.items throws and
        /// the catch reports it; Calendar and the existing schedule are then kept.
        /// </summary>
        void addThirdMonth(DateTime asOfDate)
        {
            onConsole?.Invoke("HebCal addThirdMonth");
            try
            {
                onBegin?.Invoke();
                DateTime next = asOfDate.AddMonths(2);
                HebCalJSON third = retrieveHebCal(next.Year, next.Month);
                List<HebCalItem> first = Calendar;
                first.AddRange(third.items);
                Calendar = first;
                refresh(asOfDate);
                onEnd?.Invoke(false);
            }
            catch (Exception e) { onException?.Invoke("HebCal addThirdMonth", e); }
        }
        /// <summary>
        /// The scheduler group is reset before anything else. establishTriggers reads the rebuilt
        /// Entries, so establishCalendar must run before it.
        /// </summary>
        void refresh(DateTime asOfDate)
        {
            _clock.schedulerReset(HebCal.Group);
            establishCalendar(asOfDate);
            establishTriggers(asOfDate);
        }
        /// <summary>
        /// Schedules every entry after asOfDate up to and including eight days later, naming each
        /// event by its sortable time text, such as 2024-03-15T18:32:00. Leaving out asOfDate
        /// itself keeps the entry that just fired from being scheduled again. From 10 March 00:01,
        /// for example, the window ends at 18 March 00:01.
        /// </summary>
        void establishTriggers(DateTime asOfDate)
        {
            foreach (HebrewCalenderEntry entry in Entries.Where(e => e.Occurs > asOfDate && e.Occurs <= asOfDate.AddDays(8)))
            {
                _clock.scheduleEvent($"{entry.Occurs:s}", entry.Occurs);
            }
        }
        /// <summary>
        /// Loops until the service answers OK (returns data) or NotFound (returns null after
        /// reporting the location). Any other status or an exception causes an immediate retry, up
        /// to the 5 tries the request gives getJSON; after the last it returns null, as on NotFound.
        /// </summary>
        HebCalJSON retrieveHebCal(int year, int month)
        {
            for (int tries = 0; tries < 5; tries++)
                try
                {
                    string path = $"/hebcal?v=1&cfg=json&year={year}&month={month}&d=on";
                    if (onMajor) path += "&maj=on";
                    if (onMinor) path += "&min=on";
                    if (onRosh) path += "&nx=on";
                    if (onOmer) path += "&o=on";
                    if (onCandle) path += "&c=on&b=18&M=on";
                    if (onParashat) path += "&s=on";
                    if (onMinorFast) path += "&mf=on";
                    if (onSpecShab) path += "&ss=on";
                    if (onModern) path += "&mod=on";
                    // The language code comes from two flags: with Hebrew display it is sh or ah,
                    // otherwise s or a, taking the first of each pair when onTransliteration is
                    // on. The defaults give s.
                    if (onDisplayHebrew) path += "&lg=" + (onTransliteration? "sh" : "ah"); else path += "&lg=" + (onTransliteration ? "s" : "a");
                    path += "&i=" + (onIsrael ? "on" : "off");
                    if (useZipcode)
                        path += "&geo=zip&zip=" + zipcode;
                    else
                        path += $"&geo=pos&latitude={latitude}&longitude={longitude}&tzid={timeZone}";
                    onConsole?.Invoke($"HebCal URL:[{path}]");
                    HebCalJSON result = _restClient.getJSON<HebCalJSON>(path, 5);
                    switch (_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return result;
                        case HttpStatusCode.NotFound:
                            onConsole?.Invoke("Hebacl Location not located");
                            if (useZipcode)
                            {
                                onInvalidZipcode?.Invoke(zipcode);
                                onErrorLog?.Invoke($"SOLNOTEC HC Invalid Zipcode: {zipcode}");
                            }
                            else
                            {
                                onInvalidLocation?.Invoke(latitude, longitude, timeZone);
                                onErrorLog?.Invoke($"SOLNOTEC HC Invalid Location: {latitude}:{longitude}:{timeZone}");
                            }
                            return null;
                        default:
                            onErrorLog?.Invoke($"SOLNOTEC HC HttpStatus: {_restClient.Response.StatusCode}");
                            // This continue applies to the for loop, so the next try starts.
                            continue;
                    }
                }
                catch (Exception e)
                {
                    onException?.Invoke("retrieveHebCal", e);
                }
            return null;
        }
        
        /// <summary>
        /// Fetches zmanim for a window about one month long when onDisplayHT is on; otherwise it
        /// returns an empty list. Unlike retrieveHebCal, it makes a single try. OK gives the items,
        /// NotFound reports the location and returns null, and any other status or an exception
        /// returns whatever was gathered so far.
        /// </summary>
        public List<HebCalItem> retrieveHalachicTimes(int year, int month)
        {
            List<HebCalItem> items = new List<HebCalItem>();
            if (!onDisplayHT) return items;
                try
                {
                    // The window starts at today's day number, clamped to the month's length, and
                    // ends one day before the same date in the next month. For Feb 2024 on the
                    // 31st of a month, it runs from 29 Feb to 28 Mar.
                    DateTime first = new DateTime(year, month, Math.Min(DateTime.Now.Day, DateTime.DaysInMonth(year, month)));
                    DateTime second = first.AddMonths(1).AddDays(-1);
                    string path = $"/zmanim?cfg=json&start={first.Year}-{first.Month:00}-{first.Day:00}&end={second.Year}-{second.Month:00}-{second.Day:00}";
                    if (useZipcode)
                        path += "&zip=" + zipcode;
                    else
                        path += $"&latitude={latitude}&longitude={longitude}&tzid={timeZone}";
                    onConsole?.Invoke($"HebCal URL:[{path}]");
                    HalachicJSON result = _restClient.getJSON<HalachicJSON>(path, 5);
                    switch(_restClient.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                                // The seven basic times are always added. A null dictionary makes
                                // addItems throw, and the catch then returns only the items added
                                // before it.
                                addItems(items, result.times.dawn, "Dawn");
                                addItems(items, result.times.sunrise, "Sunrise");
                                addItems(items, result.times.sofZmanShmaMGA, "Latest Shema (MGA)");
                                addItems(items, result.times.sofZmanTfillaMGA, "Latest Shachris (MGA)");
                                addItems(items, result.times.chatzot, "Midday - Chatzot");
                                addItems(items, result.times.sunset, "Sunset");
                                addItems(items, result.times.tzeit72min, "Tzeit 72 Minutes");
                                if (onDisplayHTP)
                                {
                                    addItems(items, result.times.chatzotNight, "Midnight - Chatzot");
                                    addItems(items, result.times.alotHaShachar, "Dawn - Alot haShachar");
                                    addItems(items, result.times.misheyakir, "Misheyakir");
                                    addItems(items, result.times.misheyakirMachmir, "Misheyakir Machmir");
                                    addItems(items, result.times.sofZmanShma, "Latest Schema (Gra)");
                                    addItems(items, result.times.sofZmanTfilla, "Latest Scacharit (Gra)");
                                    addItems(items, result.times.minchaGedola, "Mincha Gedola");
                                    addItems(items, result.times.minchaKetana, "Mincha Ketana");
                                    addItems(items, result.times.plagHaMincha, "Plag haMincha");
                                    addItems(items, result.times.dusk, "Dusk");
                                    addItems(items, result.times.tzeit7083deg, "Tzeit 7.083");
                                    addItems(items, result.times.tzeit85deg, "Tzeit 8.5");
                                    addItems(items, result.times.tzeit42min, "Tzeit 42 minutes");
                                    addItems(items, result.times.tzeit50min, "Tzeit 50 minutes");
                                }
                                return items;
                            case HttpStatusCode.NotFound:
                                onConsole?.Invoke("Hebcal Location not located");
                                if (useZipcode)
                                {
                                    onInvalidZipcode?.Invoke(zipcode);
                                    onErrorLog?.Invoke($"SOLNOTEC HC Invalid Zipcode: {zipcode}");
                                }
                                else
                                {
                                    onInvalidLocation?.Invoke(latitude, longitude, timeZone);
                                    onErrorLog?.Invoke($"SOLNOTEC HC Invalid Location: {latitude}:{longitude}:{timeZone}");
                                }
                                return null;
                            default:
                                onErrorLog?.Invoke($"SOLNOTEC HC HttpStatus: {_restClient.Response.StatusCode}");
                                break;
                        }
                }
                catch (Exception e) { onException?.Invoke("retrieveHebCal", e); }
                return items;
        }
        /// <summary>
        /// Turns each value of a zmanim dictionary into a halachic item and ignores the keys. The
        /// title shows the hour unpadded with a lowercase designator: 06:42 gives Sunrise: 6:42am
        /// under a culture that uses AM/PM. date keeps the raw text, which establishHalachic parses
        /// again. No caller passes hebrew, so it stays empty.
        /// </summary>
        void addItems(List<HebCalItem> items, Dictionary<string, string> times, string description, string hebrew = "")
        {
            foreach (string time in times.Values)
            {
                DateTime date = Convert.ToDateTime(time);
                string pm = date.ToString("tt").ToLower();
                HebCalItem item = new HebCalItem()
                {
                    title = $"{description}: {date:h:mm}{pm}",
                    date = time,
                    category = "halachic",
                    subcat = description,
                    title_orig = "",
                    hebrew = hebrew,
                    link = "",
                    memo = "",
                    leyning = null,
                    yomtov = false
                };
                items.Add(item);
            }
        }
        /// <summary>
        /// Rebuilds Entries from Calendar as of asOfDate; a null or empty Calendar leaves Entries
        /// as they are. Messages are appended in the order of the calls below, which sets their
        /// order within each day.
        /// </summary>
        void establishCalendar(DateTime asOfDate)
        {
            try
            {
                if (Calendar == null || Calendar.Count == 0)
                    return;
                Entries.Clear();
                establishHebDate();
                establishMajor();
                establishMinor();
                establishRoshchodesh();
                establishFast();
                establishShabbat();
                establishParashat();
                establishMevarchim();
                establishOmer();
                establishCandles();
                establishHavdalah();
                establishHalachic();
                // Entries from before midnight of asOfDate are dropped, so earlier entries on the
                // same day are kept. OrderBy is stable, which keeps a candle entry ahead of its
                // sukkot twin.
                DateTime cutoff = new DateTime(asOfDate.Year, asOfDate.Month, asOfDate.Day, 0, 0, 0);
                Entries.RemoveAll(x => x.Occurs < cutoff);
                Entries = Entries.OrderBy(x => x.Occurs).ToList();
                // Holiday candle entries whose memo contains Pesach become pesachcandle, except
                // those containing Pesach VI. That substring also matches Pesach VII, so both of
                // those stay holidaycandle.
                List<HebrewCalenderEntry> pesach = Entries.FindAll(x => !string.IsNullOrEmpty(x.Holiday) && x.Holiday.Contains("Pesach") && !x.Holiday.Contains("Pesach VI") && x.Type == eEntryType.holidaycandle);
                pesach.ForEach(x => x.Type = eEntryType.pesachcandle);
            }
            catch (Exception e) { onException?.Invoke("establishCaledar", e); }
        }
        /// <summary>
        /// Gives the day of each hebdate item an info entry and sets its Hebrew date text. A later
        /// item for the same day overwrites an earlier one.
        /// </summary>
        void establishHebDate()
        {
            onConsole?.Invoke("HebCal establishHebDate");
            List<HebCalItem> hebDates = Calendar.FindAll(x => x.category == "hebdate").OrderBy(x => x.date).ToList();
            foreach (HebCalItem item in hebDates)
            {
                DateTime date = Convert.ToDateTime(item.date);
                HebrewCalenderEntry entry = establishInfo(date);
                entry.HebDate = item.title;
                entry.Hebrew = item.hebrew;
            }
        }
        /// <summary>
        /// For each candle-lighting item, adds a display message to its day and a timed trigger
        /// entry. An empty memo, or one containing Parashat, counts as Shabbat. For example, a
        /// Shabbat candle at 18:42 with adjustShabettCandle 10 triggers at 18:32 but still shows
        /// 06:42PM.
        /// </summary>
        void establishCandles()
        {
            onConsole?.Invoke("HebCal establishCandles");
            List<HebCalItem> candles = Calendar.FindAll(x => x.category == "candles").OrderBy(x => x.date).ToList();
            foreach (HebCalItem item in candles)
            {
                bool isShabbat = string.IsNullOrEmpty(item.memo) || item.memo.Contains("Parashat");
                ushort adjustCandle = isShabbat ? adjustShabettCandle : adjustHolidayCandle;
                DateTime entryDate = Convert.ToDateTime(item.date);
                DateTime entryOccurs = entryDate.AddMinutes(-1 * adjustCandle);
                // A candle lighting on a Saturday also gets a note on Friday's entry, which shows
                // the same clock time.
                if (entryDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    string holiday = item.memo.Replace("Erev ", "");
                    DateTime prevDay = entryDate.AddDays(-1);
                    HebrewCalenderEntry pe = establishInfo(prevDay);
                    pe.Messages.Add($"{holiday} candle lighting tomorrow @ {prevDay:hh:mmtt}");
                }
                HebrewCalenderEntry existing = establishInfo(entryDate);
                existing.Messages.Add($"{(onDisplayHebrew ? item.hebrew : "Candle lighting")} @ {entryDate:hh:mmtt}");
                HebrewCalenderEntry entry = new HebrewCalenderEntry() { Occurs = entryOccurs, Type = isShabbat ? eEntryType.sabbathcandle : eEntryType.holidaycandle, Holiday=item.memo };
                onConsole?.Invoke($"HebCal {item.date} : {item.memo} : {entry.Type}");
                Entries.Add(entry);
                // Sukkot candle items add a second entry at the same time with type sukkotcandle,
                // so one event fires both.
                if (string.IsNullOrEmpty(item.memo) || !item.memo.Contains("Sukkot"))
                    continue;
                HebrewCalenderEntry sukkot = new HebrewCalenderEntry() { Occurs = entryOccurs, Type = eEntryType.sukkotcandle, Holiday = item.memo };
                Entries.Add(sukkot);
            }
        }
        /// <summary>
        /// Havdalah is announced on the previous day's entry and triggers the adjust minutes after
        /// its time; an empty memo means Shabbat. With onDisplayHebrew, the message is the hebrew
        /// text followed by the time, without the tomorrow wording. A memo containing Simchat Torah
        /// adds a sukkothavdalah twin.
        /// </summary>
        void establishHavdalah()
        {
            onConsole?.Invoke("HebCal establishHavdalah");
            List<HebCalItem> havdalahs = Calendar.FindAll(x => x.category == "havdalah").OrderBy(x => x.date).ToList();
            foreach (HebCalItem item in havdalahs)
            {
                ushort adjust = string.IsNullOrEmpty(item.memo) ? adjustShabettHavdalah : adjustHolidayHavdalah;
                DateTime entryDate = Convert.ToDateTime(item.date);
                DateTime entryOccurs = entryDate.AddMinutes(adjust);
                DateTime prevDay = entryDate.AddDays(-1);
                HebrewCalenderEntry pe = establishInfo(prevDay);
                pe.Messages.Add($"{(onDisplayHebrew ? item.hebrew : "Havdalah tomorrow @")} {entryDate:hh:mmtt}");
                HebrewCalenderEntry entry = new HebrewCalenderEntry() { Occurs = entryOccurs, Type=string.IsNullOrEmpty(item.memo) ? eEntryType.sabbathhavdalah : eEntryType.holidayhavdalah, Holiday=item.memo };
                Entries.Add(entry); 
                if (string.IsNullOrEmpty(item.memo) || !item.memo.Contains("Simchat Torah"))
                    continue;
                HebrewCalenderEntry sukkot = new HebrewCalenderEntry() { Occurs = entryOccurs, Type = eEntryType.sukkothavdalah, Holiday = item.memo };
                Entries.Add(sukkot);
            }
        }
        /// <summary>
        /// Adds fast times as messages on the fast day's info entry; these times schedule no
        /// trigger of their own.
        /// </summary>
        void establishFast()
        {
            onConsole?.Invoke("HebCal establishFast");
            List<HebCalItem> fasts = Calendar.FindAll(x => x.category == "zmanim" && x.subcat == "fast").OrderBy(x => x.date).ToList();
            foreach (HebCalItem item in fasts)
            {
                DateTime entryDate = Convert.ToDateTime(item.date);
                HebrewCalenderEntry entry = establishInfo(entryDate);
                entry.Messages.Add($"{item.memo} {item.title} @ {entryDate:hh:mmtt}");
            }
        }
        /// <summary>
        /// Puts each halachic item's title, which already holds its time, on its day's entry.
        /// </summary>
        void establishHalachic()
        {
            onConsole?.Invoke("HebCal establishFast");
            List<HebCalItem> halachics = Calendar.FindAll(x => x.category == "halachic").OrderBy(x => x.date).ToList();
            foreach (HebCalItem item in halachics)
            {
                DateTime entryDate = Convert.ToDateTime(item.date);
                HebrewCalenderEntry entry = establishInfo(entryDate);
                entry.Messages.Add($"{item.title ?? ""}");
            }
        }
        /// <summary>
        /// An offset of -1 puts parashat, omer, Shabbat holiday and mevarchim messages on the day
        /// before the item's date; a Saturday parashat, for example, lands on Friday's entry. Rosh
        /// chodesh and the holidays use offset 0.
        /// </summary>
        void establishParashat()
        {
            establishCategoriesTitles("parashat", "", "", -1);
        }
        void establishOmer()
        {
            establishCategoriesTitles("omer", "", "Tonight is the ", -1);
        }
        void establishShabbat()
        {
            establishCategoriesTitles("holiday", "shabbat", "", -1);
        }
        void establishMevarchim()
        {
            establishCategoriesTitles("mevarchim", "", "", -1);
        }
        void establishRoshchodesh()
        {
            establishCategoriesTitles("roshchodesh", "", "", 0);
        }
        void establishMinor()
        {
            establishCategoriesTitles("holiday", "minor", "", 0);
        }
        void establishMajor()
        {
            establishCategoriesTitles("holiday", "major", "", 0);
        }
        /// <summary>
        /// Finds or creates a day's info entry, keyed by 00:01 on that date. The time part of date
        /// is ignored, so all of a day's messages land on one entry, which also fires at 00:01.
        /// </summary>
        HebrewCalenderEntry establishInfo(DateTime date)
        {
            HebrewCalenderEntry existing = Entries.Find(x => x.Occurs == new DateTime(date.Year, date.Month, date.Day, 0, 1, 0));
            if (existing != null)
                return existing;
            existing = new HebrewCalenderEntry() { Occurs = new DateTime(date.Year, date.Month, date.Day, 0, 1, 0), Type = eEntryType.info};
            Entries.Add(existing);
            return existing;
        }
        /// <summary>
        /// Adds one message per item of category, narrowed by subcat when one is given, to the info
        /// entry adjustday days from the item's date. The text is prefix followed by hebrew or
        /// title, as onDisplayHebrew selects.
        /// </summary>
        void establishCategoriesTitles(string category, string subcat = "", string prefix = "", int adjustday = 0)
        {
            if (Calendar == null)
                return;
            List<HebCalItem> items = string.IsNullOrEmpty(subcat) ? Calendar.FindAll(x => x.category == category).OrderBy(x => x.date).ToList() : Calendar.FindAll(x => x.category == category && x.subcat == subcat).OrderBy(x => x.date).ToList();
            foreach (HebCalItem item in items)
            {
                DateTime date = Convert.ToDateTime(item.date).AddDays(adjustday);
                HebrewCalenderEntry entry = establishInfo(date);
                entry.Messages.Add($"{prefix}{(onDisplayHebrew ? item.hebrew : item.title)}");
            }
        }
    }
}
