/*
 * Derives per-assembly license keys from the controller's MAC address and checks keys passed in by
 * the programs that use them. Each LicenseKey instance registers its assembly in a shared static
 * list of LicenseEntry objects, and all instances share one site entry and one site-licensed flag.
 * After construction, Link must be called with a key; if it does not match, a timer later rechecks
 * and raises onLicenseExpired. A single console command, registered once, lists entries and sends
 * debug, force-expire and other commands to instances through static events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

namespace SOLNOTEC.License
{
    public class LicenseEntry
    {
        /// <summary>
        /// The key is computed once, here, from the assembly name and MAC; a failure while
        /// computing it leaves an empty Key.
        /// </summary>
        public LicenseEntry(string desc, string dll, string mac)
        {
            Desc = desc;
            DLL = dll.ToUpper();
            Key = getKey(dll, mac);
        }
        public bool Licensed { get; set; } = false;
        public bool Debugging { get; set; } = false;

        public int Count { get; set; } = 0;

        private static string getKey(string dll, string mac)
        {
            try
            {
                return formatKey(createKey(dll, mac));
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("getKey Exception " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Uppercases both inputs, joins them around a fixed separator and hashes the UTF-16 bytes
        /// (two per char) with MD5, giving 32 uppercase hex characters.
        /// </summary>
        private static string createKey(string product, string mac)
        {
            string key = product.ToUpper() + "RJ" + mac.ToUpper();
            Encoder encoder = Encoding.Unicode.GetEncoder();
            byte[] unicodeBytes = new byte[key.Length * 2];
            encoder.GetBytes(key.ToCharArray(), 0, key.Length, unicodeBytes, 0, true);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(unicodeBytes);
            StringBuilder sb = new StringBuilder();
            foreach (byte b in result)
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        /// <summary>
        /// Keeps only the first 28 hex characters, in seven groups of four joined by dashes, e.g.
        /// "0123-4567-…-ABCD". There is no trailing dash because the loop stops once j reaches 28,
        /// so the result has 34 characters.
        /// </summary>
        private static string formatKey(string key)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 28; i += 4)
            {
                int j = 0;
                for (j = i; j < 4 + i; j++)
                    sb.Append(key[j]);
                if (j == 28)
                    break;
                sb.Append("-");
            }
            return sb.ToString();
        }
        public string DLL { get; set; }
        public string Key { get; set; }
        public string Desc { get; set; }
    }
    public class LicenseKey
    {
        public static string MAC { get; set; } = "";
        public static Action<string> onConsole;
        public static Action<string> onConsoleDebug;
        public static Action<string> onConsoleExpired;

        public Action<bool> onDebugChanged;
        public Action onLicenseExpired;
        public Action<string[]> onCommand;

        private static CCriticalSection _cs { get; set; } = new CCriticalSection();
        private static bool _initialized { get; set; } = false;
        private static bool _siteLicensed { get; set; } = false;

        public bool isLicensed { get; set; } = true;
        public bool isDebugging { get; set; } = false;
        /// <summary>
        /// Order matters: a key that matches the assembly sticks in app.Licensed, and a key that
        /// matches the site entry sets the shared flag, which then licenses every assembly. An
        /// assembly with no entry depends only on that site flag.
        /// </summary>
        private static bool checkLicense(string key, string dll)
        {
            //check App
            LicenseEntry app = _entries.Find(x => x.DLL == dll);
            if (app == null)
                return _siteLicensed;

            if (app.Licensed)
                return true;

            app.Licensed = key == app.Key;
            // Once the site is licensed this always returns true.
            if (_siteLicensed)
                return app.Licensed || _siteLicensed;
            //check Site
            LicenseEntry site = _entries.Find(x => x.Key == key && x.DLL == "SOLNOTEC.SOLNOTEC.SITE");
            // With no site match, the result is just whether the key matched the assembly's own
            // key.
            if (site == null)
                return app.Licensed || _siteLicensed;

            _siteLicensed = true;
            site.Licensed = true;
            return _siteLicensed;
        }

        private string _key { get; set; }
        private CTimer _timer { get; set; }
        private int _minutes { get; set; }
        private string _dll { get; set; }
        private string _desc { get; set; }

        private static List<LicenseEntry> _entries { get; set; } = new List<LicenseEntry>();
        private static Dictionary<string, bool> _debug { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// The default of 120 minutes is how long a program may run unlicensed before it is marked
        /// expired. The handlers are attached to static events, so this instance stays reachable
        /// until Remove is called.
        /// </summary>
        public LicenseKey(Assembly sender, string desc, int minutes = 2 * 60)
        {
            _minutes = minutes;
            _desc = desc;
            _dll = Initialize(sender, _desc);
            onConsole += handleConsole;
            onConsoleDebug += handleConsoleDebug;
            onConsoleExpired += handleConsoleExpired;
            // The entry is looked up by description here, while Initialize matched it by assembly
            // name.
            _entry = _entries.Find(x => x.Desc == desc);
            LicenseEntry itm = _entries.FirstOrDefault(x => x.Desc == _desc);
            if (itm != null)
                isDebugging = itm.Debugging;
        }

        private LicenseEntry _entry { get; set; }
        private void handleConsole(string command)
        {
            // This is a prefix test, so an instance whose description is a prefix of another's
            // also receives that other instance's commands.
            if (!command.StartsWith(_desc))
                return;
            onCommand?.Invoke(command.Split(' '));
        }
        private void handleConsoleDebug(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            // The new state was already stored on the shared entry by handleCommand; this copies
            // it to the instance.
            isDebugging = _entry.Debugging;
            onDebugChanged?.Invoke(_entry.Debugging);
        }
        private void handleConsoleExpired(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            isLicensed = false;
            onLicenseExpired?.Invoke();
        }
        /// <summary>
        /// Undoes one constructor call: it lowers the entry's instance count and detaches the
        /// static event handlers.
        /// </summary>
        public void Remove()
        {
            _entry.Count--;
            onConsole -= handleConsole;
            onConsoleDebug -= handleConsoleDebug;
            onConsoleExpired -= handleConsoleExpired;
        }
        /// <summary>
        /// A matching key returns at once. Otherwise no error is raised yet: isLicensed stays true
        /// until the timer, due after _minutes minutes (7,200,000 ms by default), rechecks.
        /// </summary>
        public void Link(string key)
        {
            try
            {
                _key = key;
                if (checkLicense(_key, _dll))
                    return;
                _timer = new CTimer(handleExpiredTimer, 60 * 1000 * _minutes);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("License Link Exception " + ex.Message);
             }
        }
        private void handleExpiredTimer(object sender)
        {
            // The recheck can now pass if another instance has since licensed the site.
            if (checkLicense(_key, _dll))
                return;
            isLicensed = false;
            onLicenseExpired?.Invoke();
            ErrorLog.Error("SOLNOTEC License expired for " + _dll);
        }

        /// <summary>
        /// The lock covers only the one-time setup: reading the MAC of adapter 0, registering the
        /// console command and adding the site entry.
        /// </summary>
        private static string Initialize(Assembly sender, string desc)
        {
            try
            {
                _cs.Enter();
                if (!_initialized)
                {
                    MAC = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0).ToUpper();
                    CrestronConsole.AddNewConsoleCommand(handleCommand, "SOLNOTEC", "", ConsoleAccessLevelEnum.AccessOperator);
                    _entries.Add(new LicenseEntry("site", "SOLNOTEC.SOLNOTEC.SITE", MAC));
                    _initialized = true;
                }
                _cs.Leave();
                // The assembly name is the part of FullName before the first comma, uppercased.
                // Later instances from the same assembly reuse its entry, and Count tracks how
                // many exist.
                string[] ss = sender.FullName.Split(',');
                string dll = ss[0].ToUpper();

                LicenseEntry ent = _entries.Find(x => x.DLL == dll);
                if (ent == null)
                {
                    ent = new LicenseEntry(desc, dll, MAC);
                    _entries.Add(ent);
                }

                ent.Count++;
                return ent.DLL;
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("License Initialize Exception " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Receives the arguments typed after the registered console command.
        /// </summary>
        private static void handleCommand(string command)
        {
            try
            {
                // Anything starting with "lic" prints the site flag and one row per entry, then
                // stops.
                if (command.StartsWith("lic"))
                {
                    CrestronConsole.PrintLine("");
                    CrestronConsole.PrintLine(string.Format("Site License: {0}", _siteLicensed));
                    foreach (LicenseEntry item in _entries)
                        CrestronConsole.PrintLine(string.Format("{0,2} L:{1,-6} D:{2,-6} DLL:{3,-20}", item.Count, item.Licensed, item.Debugging, item.DLL));
                    return;
                }
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("dump License exception " + ex.Message);
                return;
            }

            //debug command
            string[] parts = command.Split(' ');
            // Expects "<desc> debug <on|off>". Any value other than "on" turns debugging off, and
            // instances are notified only when the state changes.
            if (parts.Length > 2 && parts[1] == "debug")
            {
                LicenseEntry item = _entries.Find(x => x.Desc == parts[0]);
                if (item != null)
                {
                    bool curr = item.Debugging;
                    item.Debugging = parts[2] == "on";
                    if (curr == item.Debugging)
                        return;
                    CrestronConsole.PrintLine(string.Format("Debugging {0} {1}", item.Desc, item.Debugging));
                    onConsoleDebug?.Invoke(command);
                    return;
                }
            }
            // "<desc> force" clears the entry's license flag and notifies the matching instances
            // that their license has expired.
            if (parts.Length >= 2 && parts[1] == "force")
            {
                CrestronConsole.PrintLine(parts[0] + " " + parts[1]);
                LicenseEntry item = _entries.Find(x => x.Desc == parts[0]);
                if (item != null)
                {
                    item.Licensed = false;
                    CrestronConsole.PrintLine(string.Format("License Expired {0} {1}", item.Desc, item.Licensed));
                    onConsoleExpired?.Invoke(command);
                    return;
                }
            }
            // Any other command goes to every instance, which checks the description prefix and
            // passes the space-split words to onCommand.
            onConsole?.Invoke(command);
        }
    }
}
