/*
 * Registers a Hebrew calendar extension for the host's extension framework. It exposes user
 * settings, on-screen properties, a dates list and programmable operations and events. The host
 * pushes settings through onStrings, onBools and onUShorts, which cache them in private fields.
 * Connect then starts spinUp on a new thread. spinUp links the licence, builds a HebCal object
 * from those cached values, subscribes to its events, and calls Link and establishEntries. After
 * that, the calendar's callbacks (onInitialize, onEnd, onTrigger and the invalid-input handlers)
 * drive what the tiles show and which events fire. Most UI entry points read _calendar.Entries,
 * with Entries[0] taken as the current day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Device;


namespace  SOLNOTEC.Extensions
{
    /// <summary>
    /// Nearly every public or host-called path checks _license.isLicensed first: DoCommand, Enable,
    /// Disable, handleTrigger and handleDetail. An unlicensed instance therefore shows data but
    /// rejects commands and never raises calendar events.
    /// </summary>
    public class HebrewCalendarExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// en is passed to the base constructor and is also the prefix of most console and
        /// exception messages in this class.
        /// </summary>
        private const string en = "HebrewCalender";
        /// <summary>
        /// ei and et are passed to the base constructor together with en, in that order.
        /// </summary>
        private const string ei = "hc";
        private const bool et = false; 

        /// <summary>
        /// These strings are the help texts shown beside each user attribute registered in
        /// establishAttributes; each one is paired there with the key of the same setting.
        /// </summary>
        private const string    cObtainTZ = @"Clicking the link on the right, bring's up the list of TZ database time zones.";
        private const string    cUseIsreal = @"Indicates if the Israel holiday schedules are to be used";
        private const string    cUseSephardic = @"If checked, the Sephardic transliterations is to be used.  If unchecked, the Ashkenazis transliterations will be used.";
        private const string    cDisplayHalachic = @"If checked, a minimule subset of halachic times will be displayed.";
        private const string    cDisplayHalachicP = @"If checked, all of the halachic times will be displayed.";
        private const string    cDisplayHebrew = @"If checked, display Hebrew language.  If unchecked, English will be displayed.";
        private const string    cUseZipcode = @"Indicates if the zipcode isused to determine Sunrise and Sunset times";
        private const string    cZipcode = @"The house's zipcode which is used to determine the Sunrise and Sunset times";
        private const string    cLatitude = @"The house's latitude which is used to determine the Sunrise and Sunset times";
        private const string    cLongitude = @"The house's longitude which is used to determine the Sunrise and Sunset times";
        private const string    cTimeZone = @"The house's timezone, used to determine the Sunrise and Sunset times, needs to be pulled from TZ Database list and can be obtained by clicking the above link.";
        private const string    cShabbatCandle = @"Shabbat Candle offset is the number of minutes before candle lighting to fire the event";
        private const string    cShabbatHavdalah = @"Shabbat Havdalah offset is the number of minutes after the emergence of three stars to fire the event";
        private const string    cHolidayCandle = @"Holiday Candle offset is the number of minutes before candle lighting to fire the event";
        private const string    cHolidayHavdalah = @"Holiday Havdalah offset is the number of minutes after the emergence of three stars to fire the event";
        private const string    cDefaultTZ = @"https://en.wikipedia.org/wiki/List_of_tz_database_time_zones";
        private const string    cHebcalUrl = @"The address of the hebcal.com calendar service.";



        /// <summary>
        /// _class defines the Name/Date shape of each row, and _list is the datesList property
        /// filled by onInitialize. Both are created in establishProperties.
        /// </summary>
        private ClassDefinition _class;
        private ObjectList      _list;

        /// <summary>
        /// Attributes are registered before properties, and both steps happen here, before the host
        /// can call Connect.
        /// </summary>
        public HebrewCalendarExtension ()
            : base(ei, en, et)
        {
            // Any exception in setup is logged through onException and not rethrown, so
            // construction still completes even if it fails partway.
            try
            {
                onConsole("HebrewCalender Constructor");
                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException($"{en} Constructor", e);
            }
        }
        /// <summary>
        /// Dumps every calendar entry to the console, one line per entry: a sortable timestamp and
        /// the entry type, then each message indented below it. It reads _calendar directly, so it
        /// relies on spinUp having already created the calendar.
        /// </summary>
        protected override void onCommand(string command)
        {
            CrestronConsole.PrintLine("");
            foreach (HebrewCalenderEntry entry in _calendar.Entries)
            {
                CrestronConsole.PrintLine($"{entry.Occurs:s} : {entry.Type}");
                if (entry.Messages.Count > 0)
                {
                    foreach (string message in entry.Messages)
                        CrestronConsole.PrintLine($"    {message}");
                }
            }
        }

        /// <summary>
        /// Sets up the licence and screen attributes from the base class first, then the custom
        /// settings. All custom settings are marked as required after connection. Their keys must
        /// match the cases in onBools, onStrings and onUShorts, or the values never reach the
        /// private fields.
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense("https://licensing.example/?product=hebrew-calendar");
            establishAttributesScreen();

            // Boolean defaults are passed as the strings "false" or "true". Only useSephardic and
            // useZipcode start out checked.
            AddUserAttribute(UserAttributeType.Custom , "useIsreal"     , "Check to use Israel holiday schedules", cUseIsreal, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Custom , "displayHT"     , "Check to display Halachic times", cDisplayHalachic, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Custom , "displayHTP"    , "Check to display all Halachic times", cDisplayHalachicP, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Custom , "useSephardic"  , "Check to use Sephardic Transliterations", cUseSephardic, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Boolean, "true");
            AddUserAttribute(UserAttributeType.Custom , "displayHebrew" , "Check to display Hebrew", cDisplayHebrew, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Custom , "useZipcode"    , "Check to use Zipcode", cUseZipcode, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Boolean, "true");
            AddUserAttribute(UserAttributeType.Custom , "zipCode"       , "Zipcode", cZipcode, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "38555");
            AddUserAttribute(UserAttributeType.Custom , "latitude"      , "Latitude", cLatitude, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "37.8136");
            AddUserAttribute(UserAttributeType.Custom , "longitude"     , "Longitide", cLongitude, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "144.9631");
            // This Link attribute only opens the time-zone list for the user. Its value is not
            // handled in onStrings, so it never reaches HebCal.
            AddUserAttribute(UserAttributeType.Link   , "obtainTZ"      , "Obtain Time Zone", cObtainTZ, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, cDefaultTZ, "TZ Database");
            AddUserAttribute(UserAttributeType.Custom , "timeZone"      , "TZ Database Timezone", cTimeZone, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "Australia/Melbourne");
            // The four offsets are Number attributes. They arrive through onUShorts, so only whole
            // minutes from 0 to 65535 can be stored.
            AddUserAttribute(UserAttributeType.Custom , "shabbatCandle" , "Shabbat Candle Offset", cShabbatCandle, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "0");
            AddUserAttribute(UserAttributeType.Custom , "shabbatHavdalah", "Shabbat Havdalah Offset", cShabbatHavdalah, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "0");
            AddUserAttribute(UserAttributeType.Custom , "holidayCandle" , "Holiday Candle Offset", cHolidayCandle, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "0");
            AddUserAttribute(UserAttributeType.Custom , "holidayHavdalah", "Holiday Havdalah Offset", cHolidayHavdalah, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "0");
            // The default service address comes from HebCal.DefaultUrl, the same value that
            // initialises _hebcalUrl. The calendar therefore uses that address even if the host
            // never sends this setting.
            AddUserAttribute(UserAttributeType.Custom , "hebcalUrl"     , "Calendar Service URL", cHebcalUrl, true
                            ,UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, HebCal.DefaultUrl);

            // _onClick and _onlyTile are base-class fields, reset to false here after the
            // attributes are registered.
            _onClick   = false;
            _onlyTile  = false;
        }
        /// <summary>
        /// Creates every property the screen binds to. The numbered rows are fixed slots that later
        /// code only shows, hides or fills, so the slot count here is the upper limit for messages
        /// per day.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();

            // mainSubTitle is created here, in addition to the main properties from
            // establishPropertiesMain. onClear and onInitialize write to it.
            _properties["mainSubTitle"] = CreateProperty<string>(new PropertyDefinition("mainSubTitle", "", DevicePropertyType.String));

            // Creates 30 numbered slots with two-digit suffixes, so keys run from mainTx01/mainV01
            // to mainTx30/mainV30, and the same for the detail slots. Every later loop that builds
            // these keys relies on this fixed range.
            for (int i = 1; i < 31; i++)
            {
                _properties[$"mainTx{i:00}"]    = CreateProperty<string>(new PropertyDefinition($"mainTx{i:00}", "", DevicePropertyType.String));
                _properties[$"mainV{i:00}"]     = CreateProperty<bool>  (new PropertyDefinition($"mainV{i:00}" , "", DevicePropertyType.Bool));

                _properties[$"detailTx{i:00}"]  = CreateProperty<string>(new PropertyDefinition($"detailTx{i:00}", "", DevicePropertyType.String));
                _properties[$"detailV{i:00}"]   = CreateProperty<bool>  (new PropertyDefinition($"detailV{i:00}" , "", DevicePropertyType.Bool));
            }

            _properties["detailTitle"]    = CreateProperty<string>(new PropertyDefinition("detailTitle"   , "", DevicePropertyType.String));
            _properties["detailSubTitle"] = CreateProperty<string>(new PropertyDefinition("detailSubTitle", "", DevicePropertyType.String));

            // Each datesList row holds two strings. Name is the long date, and Date is the short
            // date that showDetail later parses back.
            _class = CreateClassDefinition("dates");
            _class.AddProperty(new PropertyDefinition("Name", "", DevicePropertyType.String));
            _class.AddProperty(new PropertyDefinition("Date", "", DevicePropertyType.String));
            _list  = CreateList(new PropertyDefinition("datesList", "", DevicePropertyType.List, _class));
        }

        /// <summary>
        /// Handles commands sent from the screen. When the instance is unlicensed, it returns an
        /// error result and nothing else runs.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"{en} DoCommand C:{command} L:{_license.isLicensed}");
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "Invalid License Key");

            // An unrecognised command falls through the switch and still returns Success.
            switch (command)
            {
                // showDetail reads parameters[0], the short date from a datesList row, so the
                // caller must supply at least one parameter.
                case "showDetail":
                    handleDetail(parameters[0]);
                    break;
                case "left":
                    handleDetailLeft();
                    break;
                case "right":
                    handleDetailRight();
                    break;
            }

            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Turns event firing back on and saves the flag so the next Connect restores it through
        /// getSetting.
        /// </summary>
        [ProgrammableOperation("Enable")]
        public void Enable()
        {
            onConsole($"{en} Enable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed)
                return;

            _isEnabled = true;
            SaveSetting("isEnabled", _isEnabled);

            // While the base class is still initialising, onEnd is not called here. Outside that
            // window, calling onEnd refreshes the tiles right away.
            if (!_initializing)
                onEnd();

            Enabled?.Invoke();
        }
        /// <summary>
        /// Turns event firing off and saves the flag. The calendar keeps updating, but
        /// handleTrigger ignores its triggers until Enable is called.
        /// </summary>
        [ProgrammableOperation("Disable")]
        public void Disable()
        {
            onConsole($"{en} Disable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed)
                return;

            _isEnabled = false;
            SaveSetting("isEnabled", _isEnabled);

            ((PropertyValue<string>)_properties["mainIcon"]).Value = "icRemoteButtonYellow";
            // The yellow icon is committed right away. onUpdate chooses the same icon while
            // _isEnabled is false.
            Commit();

            Disabled?.Invoke();
        }

        /// <summary>
        /// These events are raised only from Enable, Disable and handleTrigger. A null check on
        /// each invoke lets them be raised with no subscribers.
        /// </summary>
        [ProgrammableEvent("Enabled")]
        public event Action Enabled;
        [ProgrammableEvent("Disabled")]
        public event Action Disabled;
        /// <summary>
        /// Each calendar event below maps to exactly one eEntryType case in handleTrigger.
        /// </summary>
        [ProgrammableEvent("Shabbat Candle")]
        public event Action shabbatCandle;
        [ProgrammableEvent("Shabbat Havdalah")]
        public event Action shabbatHavdalah;
        [ProgrammableEvent("Holiday Candle")]
        public event Action holidayCandle;
        [ProgrammableEvent("Holiday Havdalah")]
        public event Action holidayHavdalah;
        [ProgrammableEvent("Pesach Candle")]
        public event Action pesachCandle;
        [ProgrammableEvent("Sukkot Candle")]
        public event Action sukkotCandle;
        [ProgrammableEvent("Sukkot Havdalah")]
        public event Action sukkotHavdalah;

        /// <summary>
        /// HebCal raises onTrigger with an entry type, and this method turns that type into the
        /// matching programmable event. It does nothing unless the instance is both licensed and
        /// enabled.
        /// </summary>
        private void handleTrigger(eEntryType trigger)
        {
            if (!_license.isLicensed || !_isEnabled)
                return;

            onConsole($"{en}  Trigger {trigger}");
            // Any entry type without a case here, for example info, is ignored.
            switch (trigger)
            {
                case eEntryType.shabbatcandle:
                    shabbatCandle?.Invoke();
                    break;
                case eEntryType.shabbathavdalah:
                    shabbatHavdalah?.Invoke();
                    break;
                case eEntryType.holidaycandle:
                    holidayCandle?.Invoke();
                    break;
                case eEntryType.holidayhavdalah:
                    holidayHavdalah?.Invoke();
                    break;
                case eEntryType.pesachcandle:
                    pesachCandle?.Invoke();
                    break;
                case eEntryType.sukkotcandle:
                    sukkotCandle?.Invoke();
                    break;
                case eEntryType.sukkothavdalah:
                    sukkotHavdalah?.Invoke();
                    break;

            }


        }


        /// <summary>
        /// These cached string settings are copied into the HebCal instance only when spinUp runs.
        /// Changing them later does not affect a calendar that has already been built.
        /// </summary>
        private string _zipcode { get; set; }
        private string _latitude { get; set; }
        private string _longitude { get; set; }
        private string _timeZone { get; set; }
        private string _hebcalUrl { get; set; } = HebCal.DefaultUrl;
        /// <summary>
        /// The base handler runs first, and then only the keys listed here are cached. Any other
        /// key is left to the base class alone.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);
            switch (key)
            {
                case "zipCode":
                    _zipcode = value;
                    break;
                case "latitude":
                    _latitude = value;
                    break;
                case "longitude":
                    _longitude = value;
                    break;
                case "timeZone":
                    _timeZone = value;
                    break;
                case "hebcalUrl":
                    _hebcalUrl = value;
                    break;
            }
        }
        /// <summary>
        /// These flags, like the strings above, only reach the calendar through the object
        /// initialiser in spinUp.
        /// </summary>
        private bool _useIsreal { get; set; }
        private bool _useSephardic { get; set; }
        private bool _useZipcode { get; set; }
        private bool _displayHebrew { get; set; }
        private bool _displayHT { get; set; }
        private bool _displayHTP { get; set; }
        protected override void onBools(string key, bool value)
        {
            base.onBools(key, value);
            switch (key)
            {
                case "useIsreal":
                    _useIsreal = value;
                    break;
                case "useSephardic":
                    _useSephardic = value;
                    break;
                case "useZipcode":
                    _useZipcode = value;
                    break;
                case "displayHebrew":
                    _displayHebrew = value;
                    break;
                case "displayHT":
                    _displayHT = value;
                    break;
                case "displayHTP":
                    _displayHTP = value;
                    break;
            }
        }
        /// <summary>
        /// Offsets in minutes for the candle and havdalah events. They are passed to HebCal's
        /// adjust properties in spinUp.
        /// </summary>
        private ushort _shabbatCandle { get; set; }
        private ushort _shabbatHavdalah { get; set; }
        private ushort _holidayCandle { get; set; }
        private ushort _holidayHavdalah { get; set; }
        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);
            switch (key)
            {
                case "shabbatCandle":
                    _shabbatCandle = value;
                    break;
                case "shabbatHavdalah":
                    _shabbatHavdalah = value;
                    break;
                case "holidayCandle":
                    _holidayCandle = value;
                    break;
                case "holidayHavdalah":
                    _holidayHavdalah = value;
                    break;
            }
        }

        /// <summary>
        /// Marks the extension as connected and restores the saved enabled flag, which defaults to
        /// true when no setting exists yet. It then hands the slow startup work to a separate
        /// thread so Connect returns straight away.
        /// </summary>
        public override void Connect()
        {
            onConsole("HebrewCalender Connect");
            try
            {
                Connected = true;
                _isEnabled = getSetting("isEnabled", true);

                // spinUp catches its own exceptions, so a failure on this thread is logged instead
                // of escaping.
                System.Threading.Thread thread = new System.Threading.Thread(spinUp);
                thread.Start();
            }
            catch (Exception e)
            {
                onException("HebrewCalender Connect", e);
            }
        }

        /// <summary>
        /// Stays null until spinUp assigns it, which is why Dispose uses a null-conditional call on
        /// it.
        /// </summary>
        private HebCal _calendar { get; set; }
        /// <summary>
        /// The order of steps matters. The licence is linked first, then the calendar is built from
        /// the cached settings, then every handler is subscribed, and only then are Link and
        /// establishEntries called, so no event raised during setup is missed.
        /// </summary>
        private void spinUp()
        {
            try
            {
                onConsole("HebrewCalender spinUp");
                _license.Link(_licenseKey);
                // Each cached setting is copied into the matching HebCal property. For example,
                // _useSephardic becomes onTransliteration and _shabbatCandle becomes
                // adjustShabettCandle.
                _calendar = new HebCal()
                {
                    onIsrael                    = _useIsreal,
                    onTransliteration           = _useSephardic,
                    onDisplayHebrew             = _displayHebrew,
                    useZipcode                  = _useZipcode,
                    zipcode                     = _zipcode,
                    latitude                    = _latitude,
                    longitude                   = _longitude,
                    timeZone                    = _timeZone,
                    adjustShabettCandle         = _shabbatCandle,
                    adjustShabettHavdalah       = _shabbatHavdalah,
                    adjustHolidayCandle         = _holidayCandle,
                    adjustHolidayHavdalah       = _holidayHavdalah,
                    onDisplayHT                 = _displayHT,
                    onDisplayHTP                = _displayHTP,
                    url                         = _hebcalUrl
                };
                // onBegin, onEnd and onInitialize are how the calendar pushes fresh data to the
                // tiles. onTrigger feeds handleTrigger.
                _calendar.onBegin               += onBegin;
                _calendar.onEnd                 += onEnd;
                _calendar.onInitialize          += onInitialize;
                _calendar.onTrigger             += handleTrigger;
                _calendar.onInvalidZipcode      += handleInvalidZipcode;
                _calendar.onInvalidLocation     += handleInvalidLocation;
                _calendar.onConsole             += onConsole;
                _calendar.onException           += onException;
                _calendar.onErrorLog            += onErrorLog;
                _calendar.onInvalidHTTP         += handleInvalidHTTP;

                // establishEntries runs after Link, and the entry list it fills is what every
                // display method in this class reads.
                _calendar.Link();
                _calendar.establishEntries();
            }
            catch (Exception e)
            {
                onException("HebrewCalender spinUp", e);
            }
        }

        /// <summary>
        /// Unlinks the calendar, if spinUp got far enough to create it, before the base class
        /// disposes.
        /// </summary>
        public override void Dispose()
        {
            onConsole("HebrewCalender Dispose");
            // Uses a null-conditional call because Dispose can run before spinUp has created the
            // calendar.
            _calendar?.UnLink();
            base.Dispose();
        }

        /// <summary>
        /// The three invalid-input handlers ignore their arguments. Each one passes a
        /// caret-prefixed key and the red icon to onError.
        /// </summary>
        private void handleInvalidHTTP()
        {
            onError("^InvalidHTTP", "icRemoteButtonRed");
        }

        private void handleInvalidZipcode(string zipcode)
        {
            onError("^InvalidZipcode", "icRemoteButtonRed");
        }
        private void handleInvalidLocation(string lat, string lng, string tz)
        {
            onError("^InvalidLocation", "icRemoteButtonRed");
        }

        /// <summary>
        /// Hides the controls and every main and detail row, and shows the message as the subtitle.
        /// It does not clear the text in the rows or the dates list, so onInitialize and
        /// handleDetail overwrite them later.
        /// </summary>
        protected override void onClear(string message)
        {
            onConsole(nameof(onClear) + " " + message);
            ((PropertyValue<string>)_properties["mainSubTitle"]).Value = message;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            // Uses the same 01 to 30 range created in establishProperties.
            for (int i = 1; i < 31; i++)
            {
                ((PropertyValue<bool>)_properties[$"mainV{i:00}"]).Value   = false;
                ((PropertyValue<bool>)_properties[$"detailV{i:00}"]).Value = false;
            }
            ((PropertyValue<string>)_properties["detailTitle"]).Value = "";
            ((PropertyValue<string>)_properties["detailSubTitle"]).Value = "";

        }

        /// <summary>
        /// Rebuilds the dates list and both panes through onInitialize before the base class
        /// finishes its end handling.
        /// </summary>
        protected override void onEnd(bool reset)
        {
            onConsole($"{nameof(onEnd)} {reset}");
            onInitialize();
            base.onEnd(reset);
        }
        /// <summary>
        /// Refreshes the main tile from Entries[0]. For example, when the instance is enabled and
        /// the day has two messages, the icon becomes icInfo, and mainV01/mainV02 are shown with
        /// those texts.
        /// </summary>
        protected override void onUpdate()
        {
            onConsole($"{en} onUpdate");
            
            ((PropertyValue<bool>)_properties["controls"]).Value = true;

            // Assumes the calendar holds at least one entry. Entries[0] is taken as the current
            // day.
            HebrewCalenderEntry entry = _calendar.Entries[0];

            ((PropertyValue<string>)_properties["mainIcon"]).Value = (!_isEnabled) ? "icRemoteButtonYellow" : (entry.Messages.Count > 0) ? "icInfo" : "icRadioOff";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = (!_displayHebrew)
                                                                                ? (_calendar.Entries[0].HebDate ?? "")
                                                                                : (_calendar.Entries[0].Hebrew ?? "");
            // Only the slots for the current messages are set, and there are only 30 slots. Rows
            // left visible from an earlier update stay as they were until onClear or onInitialize
            // hides them.
            for (int i = 1; i < entry.Messages.Count + 1; i++)
            {
                ((PropertyValue<bool>)_properties[$"mainV{i:00}"]).Value = true;
                ((PropertyValue<string>)_properties[$"mainTx{i:00}"]).Value = entry.Messages[i - 1];
            }

            Commit();
        }

        /// <summary>
        /// Rebuilds the dates list from the info entries, then sets the main tile from Entries[0],
        /// then moves the detail pane to the first later day that has messages. Any exception is
        /// logged instead of rethrown.
        /// </summary>
        private void onInitialize()
        {
            try
            {
                onConsole($"{en} onInitilize");
                // The list is cleared first so a repeated call does not add duplicate rows.
                _list.Clear();

                DateTime _now = DateTime.Now;
                foreach (HebrewCalenderEntry entry in _calendar.Entries)
                {
                    // A row is added only for info entries that have at least one message.
                    if (entry.Type != eEntryType.info)
                        continue;

                    if (entry.Messages.Count == 0)
                        continue;

                    // Entries that fall on today's month and day are left out of the list, because
                    // the main tile already shows them. Only month and day are compared, not the
                    // year.
                    if ((_now.Month == entry.Occurs.Month) && (_now.Day == entry.Occurs.Day))
                        continue;

                    // Name gets the long date pattern and Date gets the short date pattern.
                    // handleDetail later parses the short form back.
                    ObjectValue value = CreateObject(_class);
                    value.GetValue<string>("Name").Value  = $"{entry.Occurs:D}";
                    value.GetValue<string>("Date").Value  = $"{entry.Occurs:d}";
                    _list.AddObject(value);
                }

                // The same Entries[0] that onUpdate reads is used here as the current day.
                HebrewCalenderEntry main                = _calendar.Entries[0];

                onConsole($"{en} {_displayHebrew} {main.Hebrew} {main.HebDate}");

                ((PropertyValue<string>)_properties["mainStatus"]).Value = (!_displayHebrew) 
                                                                                ? (main.HebDate ?? "") 
                                                                                : (main.Hebrew ?? "");
                ((PropertyValue<string>)_properties["mainTitle"]).Value    = $"{main.Occurs:D}";
                ((PropertyValue<string>)_properties["mainSubTitle"]).Value = (!_displayHebrew)
                                                                                ? (main.HebDate ?? "")
                                                                                : (main.Hebrew ?? "");
                // All 30 main rows are hidden before the current day's messages are written, so no
                // row from an earlier day stays visible.
                for (int i = 1; i < 31; i++)
                    ((PropertyValue<bool>)_properties[$"mainV{i:00}"]).Value = false;

                for (int i = 1; i < main.Messages.Count + 1; i++)
                {
                    ((PropertyValue<bool>)_properties[$"mainV{i:00}"]).Value = true;
                    ((PropertyValue<string>)_properties[$"mainTx{i:00}"]).Value = main.Messages[i - 1];
                }
                // Starting the search from the current entry means handleDetailRight shows the
                // first later day with messages, not today.
                _lastDetail = main.Occurs;
                handleDetailRight();
                Commit();
            }
            catch (Exception e)
            {
                onException("HebrewCalender onInitialize", e);
            }
        }
        /// <summary>
        /// Walks backwards one day at a time from _lastDetail, skipping days whose info entry has
        /// no messages. It stops when a day has no info entry at all, and then the pane stays
        /// unchanged.
        /// </summary>
        private void handleDetailLeft()
        {
            DateTime    date    = _lastDetail;
            while (true)
            {
                date = date.AddDays(-1);
                // The match uses an exact timestamp, so the search only works because _lastDetail
                // keeps the one-minute-past-midnight time set in handleDetail, or the time of
                // Entries[0] when called from onInitialize.
                HebrewCalenderEntry entry = _calendar.Entries.Find(x => x.Occurs == date && x.Type == eEntryType.info);
                onConsole($"{en} handleDetailLeft {date:d} {entry}");
                // A day with no info entry ends the walk, so the first gap in the entries is the
                // limit of navigation.
                if (entry == null)
                    return;

                // Days that exist but have no messages are skipped, and the walk moves to the next
                // day.
                if (entry.Messages.Count == 0)
                    continue;

                handleDetail($"{entry.Occurs:d}");
                return;
            }
        }
        /// <summary>
        /// Mirrors handleDetailLeft but steps forward one day at a time. It also stops at the first
        /// day with no info entry.
        /// </summary>
        private void handleDetailRight()
        {
            DateTime    date = _lastDetail;
            while (true)
            {
                // Adding whole days keeps the time of day, so the lookup stays aligned with the
                // entries' timestamps.
                date = date.AddDays(1);
                HebrewCalenderEntry entry = _calendar.Entries.Find(x => x.Occurs == date && x.Type == eEntryType.info);
                onConsole($"{en} handleDetailRight {date:d} {entry}");
                if (entry == null)
                    return;

                if (entry.Messages.Count == 0)
                    continue;

                handleDetail($"{entry.Occurs:d}");
                return;
            }

        }

        /// <summary>
        /// Holds the timestamp of the day the detail pane last tried to show. Left and right
        /// navigation start from it.
        /// </summary>
        private DateTime _lastDetail { get; set; }
        /// <summary>
        /// Receives a date string and parses it with Convert.ToDateTime, which uses the current
        /// culture. It then looks for the info entry at one minute past midnight of that day. For
        /// example, a short date parses to 00:00 and becomes 00:01, and only an entry whose Occurs
        /// is exactly 00:01 on that day matches.
        /// </summary>
        private void handleDetail(string date)
        {
            onConsole($"{en} handleDetail:{date} L:{_license.isLicensed}");
            if (!_license.isLicensed)
                return;

            // _lastDetail is set before the lookup, so navigation moves to this day even if no
            // entry is found.
            DateTime infoTime = Convert.ToDateTime(date).AddMinutes(1);
            _lastDetail = infoTime;
            HebrewCalenderEntry entry = _calendar.Entries.Find(x => x.Occurs == infoTime && x.Type == eEntryType.info);

            // Find returns null when no info entry has this exact timestamp: the detail pane stays.
            if (entry == null)
                return;
            // From here the entry is known to exist, and the title, subtitle and rows are filled
            // from it.
            onConsole($"{en} entry: {entry} {entry.Hebrew} {entry.HebDate}");
            
            ((PropertyValue<string>)_properties["detailTitle"]).Value = $"{entry.Occurs:D}";
            ((PropertyValue<string>)_properties["detailSubTitle"]).Value = (!_displayHebrew) 
                                                                                ? (entry.HebDate ?? "") 
                                                                                : (entry.Hebrew ?? "");
            // All 30 detail slots are hidden before refilling, so a day with fewer messages than
            // the previous one leaves no stale rows.
            for (int i = 1; i < 31; i++)
                ((PropertyValue<bool>)_properties[$"detailV{i:00}"]).Value = false;

            // Each message goes into detailTx01 and upward. Only 30 slots exist, so a day with
            // more than 30 messages would ask for a key that was never created.
            for (int i = 1; i < entry.Messages.Count + 1; i++)
            {
                ((PropertyValue<bool>)_properties[$"detailV{i:00}"]).Value = true;
                ((PropertyValue<string>)_properties[$"detailTx{i:00}"]).Value = entry.Messages[i - 1];
            }
            // Commit publishes every property change made above in one step.
            Commit();
        }
    }
}
