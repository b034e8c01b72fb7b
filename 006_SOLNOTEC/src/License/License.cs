/*
 * Tracks license state per calling assembly in a static entry list shared by every LicenseKey.
 * Each new LicenseKey registers its assembly through Initialize, which reads the MAC and registers
 * the console command once, under a critical section. Link then checks a key. If the check fails,
 * a timer rechecks later and raises onLicenseExpired when the check still fails. Console text goes
 * through handleCommand to static delegates, and each instance reacts only to commands that start
 * with its own description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
    #region public class LicenseKey

    public class LicenseEntry
    {
        /// <summary>
        /// DLL is stored upper-cased to match the upper-cased assembly names that Initialize looks
        /// up; the key is derived from the DLL name and the MAC.
        /// </summary>
        public LicenseEntry(string desc, string dll, string mac)
        {
            Desc = desc;
            DLL = dll.ToUpper();
            Key = getKey(dll, mac);
        }

        public string DLL { get; set; }
        public string Key { get; set; }

        public string Desc { get; set; }

        public bool Licensed { get; set; } = false;
        public bool Debugging { get; set; } = false;
        /// <summary>
        /// Number of LicenseKey instances registered for this DLL: Initialize adds one per instance
        /// and Remove takes one away.
        /// </summary>
        public int Count { get; set; } = 0;

        /// <summary>
        /// An exception while building the key is printed to the console and gives an empty key, so
        /// it doesn't escape the constructor.
        /// </summary>
        private static string getKey(string dll, string mac)
        {
            string s;
            try
            {
                s = formatKey(createKey(dll, mac));
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"getKey Exception {ex.Message}");
                s = "";
            }
            return s;
        }

        private static string createKey(string product, string mac)
        {
            return "";
        }

        private static string formatKey(string key)
        {
            return "";
        }
    }

    public class LicenseKey
    {
        /// <summary>
        /// Read once, upper-cased, by the first Initialize and passed to every LicenseEntry created
        /// after that.
        /// </summary>
        public static string MAC { get; set; } = "";
        /// <summary>
        /// Static routing points shared by all instances. handleCommand calls them, and each
        /// LicenseKey subscribes its own handler, which ignores commands that don't start with its
        /// description.
        /// </summary>
        public static Action<string> onConsole = null;
        public static Action<string> onConsoleDebug = null;
        public static Action<string> onConsoleExpired = null;
        public Action<bool> onDebugChanged = null;
        public Action onLicenseExpired = null;
        public Action<string[]> onCommand = null;

        /// <summary>
        /// Starts true and becomes false only when the check in the expiry timer fails.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isDebugging { get; set; } = false;

        private static CCriticalSection _cs { get; set; } = new CCriticalSection();
        private static bool _initialized { get; set; } = false;
        /// <summary>
        /// Once a matching key sets this, every later checkLicense returns true, for any DLL.
        /// </summary>
        private static bool _siteLicensed { get; set; } = false;
        private static List<LicenseEntry> _entries { get; set; } = new List<LicenseEntry>();

        private static Dictionary<string, bool> _debug { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// Checks in order. An unknown DLL gets the site flag, and an already licensed entry
        /// passes. Otherwise the key is compared with this entry's key. Without the site flag, the
        /// key is then looked up among all entries. A match on any entry, this one included,
        /// licenses that entry and sets the site flag, so every later check passes for every DLL.
        /// </summary>
        private static bool checkLicense(string key, string dll)
        {
            LicenseEntry e = _entries.Find(x => x.DLL == dll);
            if (e == null)
                return _siteLicensed;
            if (e.Licensed)
                return true;
            e.Licensed = key == e.Key;
            if (_siteLicensed)
                return (e.Licensed || _siteLicensed);
            LicenseEntry l = _entries.Find(x => x.Key == key);
            if (l == null)
                return (e.Licensed || _siteLicensed);
            _siteLicensed = true;
            l.Licensed = true;
            return _siteLicensed;
        }

        private string _key { get; set; }

        private CTimer _timer { get; set; }

        private int _minutes { get; set; }

        private string _dll { get; set; }

        private string _desc { get; set; }

        private LicenseEntry _entry { get; set; }

        /// <summary>
        /// Registers the calling assembly, subscribes this instance to the static console routing,
        /// and copies the entry's Debugging flag once. Later debug changes arrive only through
        /// onDebugChanged.
        /// </summary>
        public LicenseKey(Assembly sender, string desc, int minutes = 120)
        {
            _minutes = minutes;
            _desc = desc;
            _dll = Initialize(sender, _desc);
            onConsole += handleConsole;
            onConsoleDebug += handleConsoleDebug;
            onConsoleExpired += handleConsoleExpired;
            _entry = _entries.Find(x => x.Desc == desc);
            LicenseEntry e = (from x in _entries where x.Desc == _desc select x).FirstOrDefault();
            if (e != null)
                isDebugging = e.Debugging;
        }

        /// <summary>
        /// Passes the whole command split on spaces, so word 0 is the description.
        /// </summary>
        private void handleConsole(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            onCommand?.Invoke(command.Split(' '));
        }

        private void handleConsoleDebug(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            // Reports the entry's Debugging flag, which handleCommand has already updated.
            onDebugChanged?.Invoke(_entry.Debugging);
        }

        private void handleConsoleExpired(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            onLicenseExpired?.Invoke();
        }

        /// <summary>
        /// Lowers the entry's instance count and detaches this instance's console and debug
        /// handlers.
        /// </summary>
        public void Remove()
        {
            _entry.Count--;
            onConsole -= handleConsole;
            onConsoleDebug -= handleConsoleDebug;
        }

        /// <summary>
        /// A key that passes at once needs no timer. Otherwise the timer runs handleExpiredTimer
        /// after _minutes × 60 × 1000 ms; the default of 120 minutes gives 7,200,000 ms.
        /// </summary>
        public void Link(string key)
        {
            try
            {
                _key = key;
                if (checkLicense(_key, _dll))
                    return;
                _timer = new CTimer(handleExpiredTimer, (long)(_minutes * 60 * 1000));
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"License Link Exception {ex.Message}");
            }
        }

        private void handleExpiredTimer(object sender)
        {
            // The second check can pass if another DLL's key set the site flag in the meantime.
            if (checkLicense(_key, _dll))
                return;
            isLicensed = false;
            onLicenseExpired?.Invoke();
            ErrorLog.Error($"SOLNOTEC License expired for {_dll}");
        }

        /// <summary>
        /// The critical section makes the MAC read and the console command registration happen
        /// once, even when several instances start together. The product is the assembly full name
        /// up to the first comma, upper-cased: "My.Driver, Version=..." gives MY.DRIVER. One entry
        /// is kept per product, and each call adds one to its Count.
        /// </summary>
        private static string Initialize(Assembly sender, string desc)
        {
            string s;
            try
            {
                _cs.Enter();
                if (!_initialized)
                {
                    MAC = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS,
                        (short)0).ToUpper();
                    CrestronConsole.AddNewConsoleCommand(handleCommand, "MMSF", "",
                        ConsoleAccessLevelEnum.AccessOperator);
                    _initialized = true;
                }
                _cs.Leave();
                string[] a = sender.FullName.Split(',');
                string product = a[0].ToUpper();
                LicenseEntry licenseEntry = _entries.Find(x => x.DLL == product);
                if (licenseEntry == null)
                {
                    licenseEntry = new LicenseEntry(desc, product, MAC);
                    _entries.Add(licenseEntry);
                }
                licenseEntry.Count++;
                s = licenseEntry.DLL;
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"License Initialize Exception {ex.Message}");
                s = "";
            }
            return s;
        }

        /// <summary>
        /// Handles the registered console command. "lic" prints the site flag and one row per
        /// entry. "&lt;desc&gt; debug on" or "&lt;desc&gt; debug off" sets that entry's Debugging,
        /// where any word other than on means off, and raises onConsoleDebug only on a change. All
        /// other text, including debug commands for an unknown description, goes to onConsole.
        /// </summary>
        private static void handleCommand(string command)
        {
            try
            {
                if (command.StartsWith("lic"))
                {
                    CrestronConsole.PrintLine("");
                    CrestronConsole.PrintLine($"Site License: {_siteLicensed}");
                    foreach (LicenseEntry e in _entries)
                        CrestronConsole.PrintLine($"{e.Count,2} L:{e.Licensed,-6} D:{e.Debugging,-6} DLL:{e.DLL,-20}");
                    return;
                }
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine($"dump License exception {e.Message}");
                return;
            }
            string[] c = command.Split(' ');
            if (c.Length > 2 && c[1] == "debug")
            {
                LicenseEntry le = _entries.Find(z => z.Desc == c[0]);
                if (le != null)
                {
                    bool o = le.Debugging;
                    le.Debugging = (c[2] == "on");
                    if (o == le.Debugging)
                        return;

                    CrestronConsole.PrintLine($"Debugging {le.Desc} {le.Debugging}");
                    onConsoleDebug?.Invoke(command);
                    return;
                }
            }
            onConsole?.Invoke(command);
        }
    }

    #endregion public class LicenseKey
}
