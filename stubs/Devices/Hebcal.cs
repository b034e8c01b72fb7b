// Stand-in for the hebcal.com calendar service (used by 010_SOLNOTEC): its REST calls `/hebcal` (a month of Jewish
// calendar items) and `/zmanim` (halachic times per day), with JSON, over HTTP on 127.0.0.1. Hebrew dates come from
// .NET's HebrewCalendar; the holidays are those on fixed Hebrew dates (no parashat); sunrise and sunset are worked out
// for the location (the NOAA sunrise equation), candle lighting `b` minutes before Friday's and a festival eve's sunset,
// havdalah 42 minutes after sunset, and the other halachic times as fixed offsets from them. Locations: a few zip
// codes, or a latitude, longitude and tz database id; an unknown one answers 404.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class Hebcal : JsonHttpDevice
    {
        class Place { public string Title, TzId; public double Latitude, Longitude; }

        static readonly Dictionary<string, Place> zips = new Dictionary<string, Place>
        {
            ["38555"] = new Place { Title = "Crossville, TN 38555", Latitude = 35.9489, Longitude = -85.0269, TzId = "America/Chicago" },
            ["10001"] = new Place { Title = "New York, NY 10001", Latitude = 40.7506, Longitude = -73.9972, TzId = "America/New_York" },
            ["90210"] = new Place { Title = "Beverly Hills, CA 90210", Latitude = 34.0901, Longitude = -118.4065, TzId = "America/Los_Angeles" },
        };

        // Festivals on fixed Hebrew dates: name, month, day, days kept (outside Israel, in Israel), major or minor.
        class Holiday { public string Name, Month; public int Day, Days, DaysIsrael; public bool Major; }
        /// <summary>
        /// Tish'a B'Av stays on 9 Av even when that day is a Sabbath, whereas hebcal.com moves it
        /// to the Sunday as Tish'a B'Av (observed).
        /// </summary>
        static readonly Holiday[] holidays =
        {
            new Holiday { Name = "Rosh Hashana", Month = "Tishrei", Day = 1, Days = 2, DaysIsrael = 2, Major = true },
            new Holiday { Name = "Yom Kippur", Month = "Tishrei", Day = 10, Days = 1, DaysIsrael = 1, Major = true },
            new Holiday { Name = "Sukkot", Month = "Tishrei", Day = 15, Days = 2, DaysIsrael = 1, Major = true },
            new Holiday { Name = "Shmini Atzeret / Simchat Torah", Month = "Tishrei", Day = 22, Days = 2, DaysIsrael = 1, Major = true },
            new Holiday { Name = "Chanukah", Month = "Kislev", Day = 25, Days = 8, DaysIsrael = 8 },
            new Holiday { Name = "Tu BiShvat", Month = "Sh'vat", Day = 15, Days = 1, DaysIsrael = 1 },
            new Holiday { Name = "Purim", Month = "Adar", Day = 14, Days = 1, DaysIsrael = 1 },
            new Holiday { Name = "Pesach", Month = "Nisan", Day = 15, Days = 2, DaysIsrael = 1, Major = true },
            new Holiday { Name = "Pesach VII", Month = "Nisan", Day = 21, Days = 2, DaysIsrael = 1, Major = true },
            new Holiday { Name = "Lag BaOmer", Month = "Iyyar", Day = 18, Days = 1, DaysIsrael = 1 },
            new Holiday { Name = "Shavuot", Month = "Sivan", Day = 6, Days = 2, DaysIsrael = 1, Major = true },
            new Holiday { Name = "Tish'a B'Av", Month = "Av", Day = 9, Days = 1, DaysIsrael = 1 },
        };
        static readonly string[] months = { "Tishrei", "Cheshvan", "Kislev", "Tevet", "Sh'vat", "Adar", "Nisan", "Iyyar", "Sivan", "Tamuz", "Av", "Elul" };
        static readonly string[] leapMonths = { "Tishrei", "Cheshvan", "Kislev", "Tevet", "Sh'vat", "Adar I", "Adar II", "Nisan", "Iyyar", "Sivan", "Tamuz", "Av", "Elul" };
        static readonly Dictionary<string, string> hebrewMonths = new Dictionary<string, string>
        {
            ["Tishrei"] = "תִּשְׁרֵי", ["Cheshvan"] = "חֶשְׁוָן", ["Kislev"] = "כִּסְלֵו", ["Tevet"] = "טֵבֵת", ["Sh'vat"] = "שְׁבָט",
            ["Adar"] = "אַדָר", ["Adar I"] = "אַדָר א׳", ["Adar II"] = "אַדָר ב׳", ["Nisan"] = "נִיסָן", ["Iyyar"] = "אִיָיר",
            ["Sivan"] = "סִיוָן", ["Tamuz"] = "תָּמוּז", ["Av"] = "אָב", ["Elul"] = "אֱלוּל",
        };
        static readonly HebrewCalendar hebrew = new HebrewCalendar();

        readonly List<string> _requests = new List<string>();

        /// <summary>The requests served so far (path and query), oldest first.</summary>
        public IList<string> Requests { get { lock (_requests) return _requests.ToList(); } }

        /// <summary>Serves on 127.0.0.1 (port 8096 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var service = Start(port == 0 ? 8096 : port))
            {
                Console.WriteLine("hebcal service on " + service.Url + ", zip codes " + string.Join(", ", zips.Keys));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static Hebcal Start(int port) { return new Hebcal(port); }

        Hebcal(int port) : base(port) { }

        protected override JObject error(string message) { return new JObject { ["error"] = message }; }

        protected override void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var query = request.QueryString;
            lock (_requests) _requests.Add(request.Url.PathAndQuery);
            Console.WriteLine("GET " + request.Url.PathAndQuery);
            Place place;
            if (query["zip"] != null)
            {
                if (!zips.TryGetValue(query["zip"], out place)) { reply(context, 404, error("Sorry, can't find ZIP code: " + query["zip"])); return; }
            }
            else
            {
                place = new Place { Title = query["latitude"] + ", " + query["longitude"], TzId = query["tzid"] };
                double lat, lng;
                if (!double.TryParse(query["latitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                    || !double.TryParse(query["longitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out lng) || zone(place.TzId) == null)
                {
                    reply(context, 404, error("Sorry, can't find location: " + place.Title + " " + place.TzId));
                    return;
                }
                place.Latitude = lat;
                place.Longitude = lng;
            }
            switch (request.Url.AbsolutePath)
            {
                case "/hebcal":
                    var year = int.Parse(query["year"]);
                    var month = int.Parse(query["month"]);
                    reply(context, 200, new JObject
                    {
                        ["title"] = "Hebcal " + place.Title + " " + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month) + " " + year,
                        ["date"] = DateTime.UtcNow.ToString("o"),
                        ["location"] = location(place),
                        ["items"] = new JArray(calendar(place, year, month, query["i"] == "on", query["c"] == "on", int.Parse(query["b"] ?? "18"))),
                    });
                    break;
                case "/zmanim":
                    var start = DateTime.Parse(query["start"], CultureInfo.InvariantCulture);
                    var end = DateTime.Parse(query["end"], CultureInfo.InvariantCulture);
                    reply(context, 200, new JObject
                    {
                        ["date"] = new JObject { ["start"] = query["start"], ["end"] = query["end"] },
                        ["location"] = location(place),
                        ["times"] = zmanim(place, start, end),
                    });
                    break;
                default:
                    reply(context, 404, error("Not found: " + request.Url.AbsolutePath));
                    break;
            }
        }

        static JObject location(Place place)
        {
            return new JObject { ["title"] = place.Title, ["city"] = place.Title, ["tzid"] = place.TzId, ["latitude"] = place.Latitude, ["longitude"] = place.Longitude };
        }

        static TimeZoneInfo zone(string tzid)
        {
            try { return string.IsNullOrEmpty(tzid) ? null : TimeZoneInfo.FindSystemTimeZoneById(tzid); }
            catch (Exception) { return null; }
        }

        static string monthName(DateTime day)
        {
            var y = hebrew.GetYear(day);
            return (hebrew.IsLeapYear(y) ? leapMonths : months)[hebrew.GetMonth(day) - 1];
        }

        static string ordinal(int n)
        {
            var suffix = (n % 100 >= 11 && n % 100 <= 13) ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th";
            return n + suffix;
        }

        /// <summary>The festival day that falls on this civil day (with its number among the days kept), if any.</summary>
        static Holiday holidayOn(DateTime day, bool israel, out int dayOf)
        {
            var name = monthName(day);
            if (name == "Adar II") name = "Adar";
            var d = hebrew.GetDayOfMonth(day);
            foreach (var h in holidays)
            {
                var days = israel ? h.DaysIsrael : h.Days;
                // A festival may run into the next month (Chanukah into Tevet): count back from its first day.
                for (var k = 0; k < days; k++)
                {
                    var first = day.AddDays(-k);
                    var firstName = monthName(first) == "Adar II" ? "Adar" : monthName(first);
                    if (firstName == h.Month && hebrew.GetDayOfMonth(first) == h.Day && !(h.Month == "Adar" && monthName(first) == "Adar I"))
                    {
                        dayOf = k + 1;
                        return h;
                    }
                }
            }
            dayOf = 0;
            return null;
        }

        static string timed(Place place, DateTime localTime)
        {
            var offset = zone(place.TzId).GetUtcOffset(localTime);
            return new DateTimeOffset(localTime, offset).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        static IEnumerable<JObject> calendar(Place place, int year, int month, bool israel, bool candles, int candleMinutes)
        {
            for (var day = new DateTime(year, month, 1); day.Month == month; day = day.AddDays(1))
            {
                var date = day.ToString("yyyy-MM-dd");
                var name = monthName(day);
                var d = hebrew.GetDayOfMonth(day);
                var y = hebrew.GetYear(day);
                yield return new JObject
                {
                    ["title"] = $"{ordinal(d)} of {name}, {y}", ["date"] = date, ["category"] = "hebdate",
                    ["hebrew"] = $"{d} {hebrewMonths[name]} {y}",
                };
                if ((d == 1 && name != "Tishrei") || d == 30)
                {
                    var next = monthName(day.AddDays(d == 30 ? 1 : 0));
                    yield return new JObject { ["title"] = "Rosh Chodesh " + next, ["date"] = date, ["category"] = "roshchodesh", ["hebrew"] = "ראש חודש " + hebrewMonths[next] };
                }
                int dayOf;
                var holiday = holidayOn(day, israel, out dayOf);
                if (holiday != null)
                {
                    var title = holiday.Days > 1 && holiday.Name.IndexOf(' ') < 0 ? holiday.Name + " " + roman(dayOf) : holiday.Name;
                    // A holiday's hebrew field repeats the English title here; hebcal.com gives
                    // the name in Hebrew.
                    yield return new JObject { ["title"] = title, ["date"] = date, ["category"] = "holiday", ["subcat"] = holiday.Major ? "major" : "minor", ["hebrew"] = title, ["yomtov"] = holiday.Major };
                }
                if (!candles) continue;
                int tomorrowOf;
                var tomorrow = holidayOn(day.AddDays(1), israel, out tomorrowOf);
                var festivalEve = tomorrow != null && tomorrow.Major && tomorrowOf == 1;
                var festivalEnd = holiday != null && holiday.Major && (tomorrow != holiday);
                var sunset = sun(place, day, false);
                // Candles are lit only on the eve of a festival's first day, so the second night
                // of a two-day festival gets no item; hebcal.com gives a candle lighting time
                // then, at nightfall.
                if (day.DayOfWeek == DayOfWeek.Friday || festivalEve)
                {
                    var time = sunset.AddMinutes(-candleMinutes);
                    yield return new JObject
                    {
                        ["title"] = $"Candle lighting: {time.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLower()}", ["date"] = timed(place, time),
                        ["category"] = "candles", ["hebrew"] = "הדלקת נרות", ["memo"] = festivalEve ? "Erev " + tomorrow.Name : "",
                    };
                }
                if ((day.DayOfWeek == DayOfWeek.Saturday && !(tomorrow != null && tomorrow.Major)) || (festivalEnd && day.DayOfWeek != DayOfWeek.Friday))
                {
                    var time = sunset.AddMinutes(42);
                    yield return new JObject
                    {
                        ["title"] = $"Havdalah: {time.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLower()}", ["date"] = timed(place, time),
                        ["category"] = "havdalah", ["hebrew"] = "הבדלה", ["memo"] = festivalEnd ? holiday.Name : "",
                    };
                }
            }
        }

        static string roman(int n) { return new[] { "I", "II", "III", "IV", "V", "VI", "VII", "VIII" }[n - 1]; }

        static JObject zmanim(Place place, DateTime start, DateTime end)
        {
            // Each time: minutes from sunrise (false) or sunset (true), or a share of the day between them (hours of 12).
            var fromSunrise = new Dictionary<string, double> { ["dawn"] = -72, ["alotHaShachar"] = -72, ["misheyakir"] = -52, ["misheyakirMachmir"] = -45, ["sunrise"] = 0 };
            var fromSunset = new Dictionary<string, double> { ["sunset"] = 0, ["dusk"] = 25, ["tzeit7083deg"] = 30, ["tzeit85deg"] = 36, ["tzeit42min"] = 42, ["tzeit50min"] = 50, ["tzeit72min"] = 72 };
            var hours = new Dictionary<string, double> { ["sofZmanShma"] = 3, ["sofZmanTfilla"] = 4, ["chatzot"] = 6, ["minchaGedola"] = 6.5, ["minchaKetana"] = 9.5, ["plagHaMincha"] = 10.75, ["chatzotNight"] = 18 };
            var times = new JObject();
            foreach (var key in fromSunrise.Keys.Concat(fromSunset.Keys).Concat(hours.Keys).Concat(new[] { "sofZmanShmaMGA", "sofZmanTfillaMGA" }))
                times[key] = new JObject();
            for (var day = start.Date; day <= end.Date; day = day.AddDays(1))
            {
                var date = day.ToString("yyyy-MM-dd");
                var sunrise = sun(place, day, true);
                var sunset = sun(place, day, false);
                var hour = (sunset - sunrise).TotalMinutes / 12;
                var hourMGA = (sunset - sunrise).TotalMinutes / 12 + 12;
                foreach (var t in fromSunrise) times[t.Key][date] = timed(place, sunrise.AddMinutes(t.Value));
                foreach (var t in fromSunset) times[t.Key][date] = timed(place, sunset.AddMinutes(t.Value));
                foreach (var t in hours) times[t.Key][date] = timed(place, sunrise.AddMinutes(t.Value * hour));
                times["sofZmanShmaMGA"][date] = timed(place, sunrise.AddMinutes(-72 + 3 * hourMGA));
                times["sofZmanTfillaMGA"][date] = timed(place, sunrise.AddMinutes(-72 + 4 * hourMGA));
            }
            return times;
        }

        /// <summary>Local sunrise or sunset at the place on that day, to the minute (the NOAA sunrise equation).</summary>
        static DateTime sun(Place place, DateTime day, bool rise)
        {
            Func<double, double> rad = x => x * Math.PI / 180, deg = x => x * 180 / Math.PI;
            var lngHour = place.Longitude / 15;
            var t = day.DayOfYear + ((rise ? 6 : 18) - lngHour) / 24;
            var m = 0.9856 * t - 3.289;
            var l = (m + 1.916 * Math.Sin(rad(m)) + 0.020 * Math.Sin(rad(2 * m)) + 282.634 + 360) % 360;
            var ra = (deg(Math.Atan(0.91764 * Math.Tan(rad(l)))) + 360) % 360;
            ra = (ra + Math.Floor(l / 90) * 90 - Math.Floor(ra / 90) * 90) / 15;
            var sinDec = 0.39782 * Math.Sin(rad(l));
            var cosDec = Math.Cos(Math.Asin(sinDec));
            var cosH = (Math.Cos(rad(90.833)) - sinDec * Math.Sin(rad(place.Latitude))) / (cosDec * Math.Cos(rad(place.Latitude)));
            var h = (rise ? 360 - deg(Math.Acos(cosH)) : deg(Math.Acos(cosH))) / 15;
            var ut = ((h + ra - 0.06571 * t - 6.622 - lngHour) % 24 + 24) % 24;
            var utc = DateTime.SpecifyKind(day.Date.AddMinutes(Math.Round(ut * 60)), DateTimeKind.Utc);
            // The equation's UT can fall on the day before or after the local day: bring it back to that day.
            var local = TimeZoneInfo.ConvertTimeFromUtc(utc, zone(place.TzId));
            return DateTime.SpecifyKind(local.AddDays((day.Date - local.Date).TotalDays), DateTimeKind.Unspecified);
        }
    }
}
