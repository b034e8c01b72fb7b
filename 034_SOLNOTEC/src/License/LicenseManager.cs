/*
 * Tracks license entries per SKU and decides whether each one is licensed by comparing its key
 * with a value derived from the SKU and the controller's MAC address. Link starts an SSDP
 * announcer and two network endpoints, a CPLLCNPServer and a SOLNOTECUdp client. Data from both
 * goes into lmQueue, and ProcessLicenseMessage creates or updates entries from it and broadcasts
 * their status back out. A site key that matches the PLATFORM_X3-RM-CP3N SKU marks every entry
 * licensed. A timer re-sends NOTIFY announcements and lengthens its interval over time unless the
 * debug file is present. The lm and licManager console commands list entries, toggle debugging,
 * remove entries or forward text to them.
 */
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SOLNOTEC.License {
    /// <summary>
    /// Mutable record of one SKU's license state. LicenseManager looks entries up by sku, and key
    /// starts empty rather than null.
    /// </summary>
    public class LicenseEntry {
        public LicenseEntry() { }

        private string _id;
        private string _sku;
        private string _key = string.Empty;
        private bool _isDebugging;
        private bool _isLicensed;
        private bool _isConnected;
        private bool _testMachine;

        public string id {
            get { return _id; }
            set { _id = value; }
        }

        public string sku {
            get { return _sku; }
            set { _sku = value; }
        }

        public string key {
            get { return _key; }
            set { _key = value; }
        }

        public bool isDebugging {
            get { return _isDebugging; }
            set { _isDebugging = value; }
        }

        public bool isLicensed {
            get { return _isLicensed; }
            set { _isLicensed = value; }
        }

        public bool isConnected {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        public bool testMachine {
            get { return _testMachine; }
            set { _testMachine = value; }
        }

        public override string ToString() {
            // Used for console listings. It includes the key and leaves out testMachine.
            return string.Format($"SKU Entry: id: {id}, SKU: {sku}, key:{key}, Debugging: {isDebugging}, isLicensed: {isLicensed}, isConnected: {isConnected}");
        }
    }

    /// <summary>
    /// The Action fields are the only outlet for logging, errors and change notices. onUpdate fires
    /// after network messages change entries, after a site license is applied and after a console
    /// delete. Link must run before any network data can arrive, because it creates the endpoints
    /// and attaches ProcessLicenseMessage to the queue.
    /// </summary>
    public class LicenseManager : IDisposable {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onUpdate;
        public Action<bool, bool> onDebugging;
        private List<LicenseEntry> _Licenses = new List<LicenseEntry>();
        private string _mcAddress;
        private string _mcIP;
        private int _mcPortNumber;
        private string _mcPort;
        private string _mcSearch;
        private SOLNOTECUdp _npMain;
        private CPLLCNPServer _npServer;
        private SOLNOTECTimer _checkConnectedTimer;
        private bool _hasSiteLicense;
        /// <summary>
        /// Both receive paths enqueue here, and Link attaches ProcessLicenseMessage as its
        /// onDequeued handler.
        /// </summary>
        private PCQueue<string> _lmQueue = new PCQueue<string>("lmQueue", ThreadPriority.Normal, 100);
        private SOLNOTECSsdp _mcServer = new SOLNOTECSsdp();
        private string _multicastAddress;
        /// <summary>
        /// qty counts timer ticks since the last interval change. delta is the current interval
        /// given to SOLNOTECTimer, stepping 15, 30, 60, 600, 1800.
        /// </summary>
        private int qty;
        private int delta;
        /// <summary>
        /// Lock object used by establishLicenseEntryEX around its lookup and insert into Licenses.
        /// </summary>
        private object _dictLock = string.Empty;

        public LicenseManager() {
            // The MAC address of adapter 0, upper-cased, is the value every generated key is bound
            // to. Despite the field's name, it holds no multicast address.
            multicastAddress = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0).ToUpper();
            // Both command names route to ConsoleCommand and require administrator access.
            CrestronConsole.AddNewConsoleCommand(ConsoleCommand, "lm", string.Empty, ConsoleAccessLevelEnum.AccessAdministrator);
            CrestronConsole.AddNewConsoleCommand(ConsoleCommand, "licManager", string.Empty, ConsoleAccessLevelEnum.AccessAdministrator);
            // These properties only expose the debug file's values. Link reads the same keys again
            // into _mcIP and _mcPortNumber rather than using these properties.
            mcAddress = mcServer.devFlags.getParameter("mcAddress", string.Empty);
            mcPort = mcServer.devFlags.getParameter("mcPort", string.Empty);
        }

        private string multicastAddress {
            get { return _multicastAddress; }
            set { _multicastAddress = value; }
        }

        public List<LicenseEntry> Licenses {
            get { return _Licenses; }
            set { _Licenses = value; }
        }

        private SOLNOTECSsdp mcServer {
            get { return _mcServer; }
            set { _mcServer = value; }
        }

        private string mcIP {
            get { return _mcIP; }
            set { _mcIP = value; }
        }

        private int mcPortNumber {
            get { return _mcPortNumber; }
            set { _mcPortNumber = value; }
        }

        private string mcSearch {
            get { return _mcSearch; }
            set { _mcSearch = value; }
        }

        private SOLNOTECUdp npMain {
            get { return _npMain; }
            set { _npMain = value; }
        }

        private CPLLCNPServer npServer {
            get { return _npServer; }
            set { _npServer = value; }
        }

        private SOLNOTECTimer checkConnectedTimer {
            get { return _checkConnectedTimer; }
            set { _checkConnectedTimer = value; }
        }

        /// <summary>
        /// True when at least one entry is licensed, whether by its own key or through the site
        /// license.
        /// </summary>
        public bool hasAny {
            get {
                return Licenses.Exists(x => x.isLicensed == true);
            }
        }

        public bool hasSiteLicense {
            get { return _hasSiteLicense; }
            set { _hasSiteLicense = value; }
        }

        /// <summary>
        /// Reflects only whether the debug file exists, read through the SSDP object's Developing
        /// instance.
        /// </summary>
        public bool isDeveloping {
            get { return mcServer.devFlags.isDeveloping; }
        }

        public string mcAddress {
            get { return _mcAddress; }
            set { _mcAddress = value; }
        }

        public string mcPort {
            get { return _mcPort; }
            set { _mcPort = value; }
        }

        private PCQueue<string> lmQueue {
            get { return _lmQueue; }
            set { _lmQueue = value; }
        }
        public bool isTesting {get; set;}

        /// <summary>
        /// Starts the SSDP sender, the server and the UDP client, then begins periodic NOTIFY
        /// announcements. ip and port are defaults that the debug file's mcAddress and mcPort
        /// override. An exception at any step is reported through onException and leaves the later
        /// steps undone.
        /// </summary>
        public void Link(string ip, int port, int delta = 30) {
            _mcIP = ip;
            _mcPortNumber = port;
            if(delta == 0) {
                delta = 30;
            }
            try {
                onConsoleAction(String.Format("Link - MutlicastIP: {0}, MulticastPort: {1}, UDP Timer: {2} - {3}", ip, port, delta, multicastAddress));
                if(isTesting) {
                    mcServer.onConsole += onConsoleAction;
                }
                mcServer.onException += onException;
                // Start(false, false) opens the sockets but starts neither receive loop, so
                // mcServer is used here only for sending.
                mcServer.Start(false, false);
                this._mcIP = mcServer.devFlags.getParameter("mcAddress", ip);
                _mcPortNumber = mcServer.devFlags.getParameter("mcPort", port);
                // Defaults to the same string that SOLNOTECSsdp.Start reads for its own receive
                // filter.
                _mcSearch = mcServer.devFlags.getParameter("mcSearch", "SOLNOTEC_LMI");
                onConsoleAction(String.Format("LicenseMgr Multicast - ip: {0}, port: {1}, SS: {2}", _mcIP, _mcPortNumber, _mcSearch));
                npServer = new CPLLCNPServer();
                if(isTesting) {
                    npServer.onConsole += onConsoleAction;
                }
                npServer.onException += onException;
                // Server data goes to ProcessNetworkMessage, which only enqueues it.
                npServer.onDataReceived += ProcessNetworkMessage;
                npServer.Start();

                npMain = new SOLNOTECUdp(_mcIP, _mcPortNumber, true, false, true);
                if(isTesting) {
                    npMain.onConsole += onConsoleAction;
                }
                npMain.onException += onException;
                npMain.onDataString += NpMain_onDataString;
                npMain?.Start();

                qty = 0;
                // The announce schedule starts at interval 15 with zero ticks counted.
                // onTimerElapsed then lengthens it.
                this.delta = 15;

                onConsoleAction(String.Format("Time updating? {0}", DateTime.Now));
                // One NOTIFY goes out immediately, before the first timer tick.
                mcServer.Notify(mcIP, _mcPortNumber, mcSearch);
                checkConnectedTimer = new SOLNOTECTimer(onTimerElapsed, this.delta, true);
                lmQueue.onDequeued += ProcessLicenseMessage;
            } catch(Exception ex) {
                onException?.Invoke("Linking", ex);
            }
        }

        /// <summary>
        /// Prefixes each message and shields callers from exceptions thrown by the onConsole
        /// subscriber. Such exceptions are printed straight to the console instead.
        /// </summary>
        private void onConsoleAction(string message) {
            try {
                onConsole?.Invoke("LicenseManager - OnConsole: " + message);
            } catch(Exception ex) {
                CrestronConsole.PrintLine("LicenseManager - OnConsole exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Each tick re-sends NOTIFY. After the 11th tick at one interval (qty passes 10), the
        /// timer is replaced with a longer one and the count resets: 15 becomes 30 after 11 ticks,
        /// then 60, 600 and 1800. At 1800 no case matches, so the interval stays. When the debug
        /// file exists the interval never grows.
        /// </summary>
        private void onTimerElapsed() {
            onConsoleAction(String.Format("Updating time {0}", DateTime.Now));

            mcServer.Notify(mcIP, _mcPortNumber, mcSearch);
            int tempQty = qty;
            qty = tempQty + 1;

            if(qty > 10 && !mcServer.devFlags.isDeveloping) {
                // The running timer is disposed before a replacement with the new interval is
                // created.
                checkConnectedTimer?.Dispose();
                switch(delta) {
                    case 15:
                        delta = 30;
                        break;

                    case 30:
                        delta = 60;
                        break;

                    case 60:
                        delta = 600;
                        break;

                    case 600:
                        delta = 1800;
                        break;
                }
                onConsoleAction(String.Format("onTimeElapsed - Timer extended to {0}", delta));

                checkConnectedTimer = new SOLNOTECTimer(onTimerElapsed, delta, true);
                qty = 0;
            }
        }

        /// <summary>
        /// Compares slKey, ignoring case, with the key derived for PLATFORM_X3-RM-CP3N and this
        /// MAC. A mismatch clears slKey so the wrong key is not stored. On a match every existing
        /// entry is marked licensed and announced as NpNotification with lm, then onUpdate fires.
        /// </summary>
        public void initializeLicenses(string slKey) {

            onConsole?.Invoke("InitializeLicense - " + slKey);

            try {
                SOLNOTECFile.checkDirectory();
                string temp = GenerateLicense("PLATFORM_X3-RM-CP3N", _multicastAddress);
                if(mcServer.devFlags.isDeveloping) {
                    // The expected key is written to the console only when the debug file is
                    // present.
                    onConsole?.Invoke($"LicenseManager - Check {temp} vs {slKey} ");
                }
                hasSiteLicense = string.Equals(temp, slKey, StringComparison.OrdinalIgnoreCase);
                onConsole?.Invoke($"LicenseManager - HasSiteLicense {hasSiteLicense}");

                if(!hasSiteLicense) {
                    slKey = string.Empty;
                }
                string licenseHost = "PLATFORM_X3";
                onConsole?.Invoke("SiteLicense - PF/RM/KY : " + licenseHost);
                onConsole?.Invoke($"Check for platform");

                // Finds or creates the platform entry, storing the key upper-cased. establishKey
                // then re-checks that key, does nothing when it is empty, and otherwise may set
                // hasSiteLicense again.
                LicenseEntry PlatformEntry = establishLicenseEntryEX("PlatformLicense", "PLATFORM_X3-RM-CP3N", slKey);
                establishKey(PlatformEntry, slKey);
                if(Licenses.All(x => x.sku != "PLATFORM_X3-RM-CP3N")) {
                    Licenses.Add(new LicenseEntry {
                        id = "PlatformLicense",
                        sku = "PLATFORM_X3-RM-CP3N",
                        key = slKey ?? string.Empty,
                        isLicensed = hasSiteLicense
                    });
                }
                if(hasSiteLicense) {
                    foreach(LicenseEntry entry in Licenses) {
                        entry.isLicensed = true;
                        netMessage(entry.id, "lm", entry.isLicensed);
                    }
                    onUpdate?.Invoke();
                }

            } catch(Exception ex) {
                onException?.Invoke("initializeLicenses", ex);
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison, unlike establishKey and initializeLicenses.
        /// The result is stored on the entry as well as returned.
        /// </summary>
        public bool checkKey(LicenseEntry entry, string key) {
            onConsole?.Invoke("checkKey: " + key + " - " + entry.sku);
            string computeKey = GenerateLicense(entry.sku, _multicastAddress);
            entry.isLicensed = computeKey == key;
            return entry.isLicensed;
        }

        /// <summary>
        /// Tears down in order: the queue, the announce timer, the SSDP sockets, then the UDP
        /// client.
        /// </summary>
        public void Dispose() {
            onConsole?.Invoke("Dispose");
            lmQueue?.Dispose();
            checkConnectedTimer?.Dispose();
            mcServer.Stop();
            npMain?.Stop();
        }

        /// <summary>
        /// Messages are split on '|': field 0 is a command id, 1 an entry id, 2 the action, 3 the
        /// SKU and, for NP_DISCONNECT and NP_REQUEST, 4 the key. A message whose first field is lm
        /// is ignored. For example, x|Room1|NP_REQUEST|SKU|KEY marks SKU connected, and licensed if
        /// KEY matches its derived key ignoring case or a site license is held. Messages with too
        /// few fields throw, and the exception is reported through onException.
        /// </summary>
        private void ProcessLicenseMessage(string data) {
            try {
                onConsoleAction($"ProcessLicenseMessage - Message ({data.Length}): {data}");
                string[] splitData = data.Split(new[] { '|' });
                string cmdId = splitData[0];
                if(cmdId == "lm") {
                    return;
                }
                switch(splitData[2]) {
                    case "NP_CONNECT":
                        // A connect message carries no key, so an existing entry keeps its stored
                        // key. isLicensed is only forced true here when a site license is held; it
                        // is not recomputed.
                        LicenseEntry temp = establishLicenseEntryEX(splitData[1], splitData[3], string.Empty);
                        temp.isConnected = true;
                        if(hasSiteLicense) {
                            temp.isLicensed = true;
                        }
                        newConnection(temp);
                        onUpdate?.Invoke();
                        break;

                    case "NP_DISCONNECT":
                    case "NP_REQUEST":
                        LicenseEntry updatedEntry = establishLicenseEntryEX(splitData[1], splitData[3], splitData[4]);
                        string computeKey = GenerateLicense(splitData[3], _multicastAddress);
                        updatedEntry.isLicensed = string.Equals(computeKey, splitData[4], StringComparison.CurrentCultureIgnoreCase) || hasSiteLicense;
                        // NP_DISCONNECT keeps the entry but marks it disconnected, while
                        // NP_REQUEST marks it connected.
                        updatedEntry.isConnected = splitData[2] == "NP_REQUEST";
                        newConnection(updatedEntry);
                        onUpdate?.Invoke();
                        break;
                }
            } catch(Exception ex) {
                onException?.Invoke("ProcessLicenseMessage", ex);
            }
        }

        /// <summary>
        /// Sends two plain-text status lines for the entry to both the server's clients and the UDP
        /// peer.
        /// </summary>
        private void newConnection(LicenseEntry entry) {
            string statusMessage = string.Format($"License Status: {entry.id}, isLicensed: {entry.isLicensed}");
            string debugMessage = string.Format($"License Debugging: {entry.id}, isDebugging: {entry.isDebugging}");
            npServer?.broadcastMessage(statusMessage);
            npServer?.broadcastMessage(debugMessage);
            npMain?.Send(statusMessage);
            npMain?.Send(debugMessage);
        }

        /// <summary>
        /// Builds NpNotification|id|killer|isLicensed, for example
        /// NpNotification|PlatformLicense|lm|True, and sends it on both channels.
        /// </summary>
        private void netMessage(string id, string killer, bool isLicensed) {
            npMain?.Send(String.Format("NpNotification|{0}|{1}|{2}", id, killer, isLicensed));
            npServer?.broadcastMessage(String.Format("NpNotification|{0}|{1}|{2}", id, killer, isLicensed));
        }

        /// <summary>
        /// Forwards console text as lm|id|text. If such a message is received,
        /// ProcessLicenseMessage ignores it because of the lm prefix.
        /// </summary>
        private void processMessage(string id, string killer) {
            npMain?.Send("lm|" + id + "|" + killer);
            npServer?.broadcastMessage("lm|" + id + "|" + killer);
        }

        private object dictLock {
            get { return _dictLock; }
            set { _dictLock = value; }
        }

        /// <summary>
        /// Looks the entry up by SKU (the killer argument), not by id, so a second id with the same
        /// SKU reuses the first entry and keeps its id. A new entry starts licensed only if a site
        /// license is held. A non-empty key is upper-cased and overwrites the stored key, and an
        /// empty key leaves it unchanged. A null key throws at ToUpper.
        /// </summary>
        private LicenseEntry establishLicenseEntryEX(string id, string killer, string key) {
            onConsole?.Invoke(string.Format($"establishLicenseEntryEx: License: {hasSiteLicense}, {id} - {killer} - {key}"));
            string sku = killer;
            string keyTemp = key.ToUpper();
            LicenseEntry retVal = new LicenseEntry();
            lock(dictLock) {
                retVal = Licenses.Find(x => x.sku == killer);
                if(retVal == null) {
                    retVal = new LicenseEntry {
                        id = id,
                        sku = sku,
                        key = keyTemp,
                        isLicensed = hasSiteLicense
                    };
                    Licenses.Add(retVal);
                    onConsole?.Invoke(String.Format("New entry: ({0}) created {1}", Licenses.Count, retVal));
                } else {
                    if(!String.IsNullOrEmpty(keyTemp)) {
                        retVal.key = keyTemp;
                    }
                    onConsole?.Invoke(String.Format("Existing entry: ({0}) found {1}", Licenses.Count, retVal));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Recomputes all licensed flags from the stored keys. It first sets hasSiteLicense from
        /// the platform entry, then marks each entry licensed on an exact key match or a site
        /// license. It expects the platform entry to exist, for example after initializeLicenses.
        /// Otherwise siteLicense is null and the access throws.
        /// </summary>
        public void validateLicenses() {

            onConsole?.Invoke("EstablishSiteLicense");
            LicenseEntry siteLicense = Licenses.Find(x => x.sku == "PLATFORM_X3-RM-CP3N");
            hasSiteLicense = siteLicense.key == GenerateLicense(siteLicense.sku, _multicastAddress);
            siteLicense.isLicensed = hasSiteLicense;

            foreach(LicenseEntry entry in Licenses) {
                string computed = GenerateLicense(entry.sku, _multicastAddress);
                entry.isLicensed = computed == entry.key || hasSiteLicense;
                onConsole?.Invoke(String.Format("Entry: {0}", entry));
            }
        }

        /// <summary>
        /// A null or empty key does nothing. Otherwise the entry is licensed if the key matches
        /// ignoring case or a site license is held. A failing key is cleared, and the result is
        /// announced as NpNotification with NP_DISCONNECT. For the platform SKU, hasSiteLicense
        /// then takes the entry's result.
        /// </summary>
        public void establishKey(LicenseEntry entry, string key) {
            onConsole?.Invoke(String.Format($"establishKey: {key}, {entry}"));
            if(String.IsNullOrEmpty(key)) {
                return;
            }
            string computceKey = GenerateLicense(entry.sku, _multicastAddress);
            entry.isLicensed = (string.Equals(key, computceKey, StringComparison.CurrentCultureIgnoreCase) || hasSiteLicense);
            entry.key = entry.isLicensed == true ? key : string.Empty;
            netMessage(entry.id, "NP_DISCONNECT", entry.isLicensed);
            if(entry.sku != "PLATFORM_X3-RM-CP3N") {
                return;
            }
            if(!entry.isLicensed) {
                entry.key = string.Empty;
            }
            hasSiteLicense = entry.isLicensed;
        }

        /// <summary>
        /// Derives the expected key as the MD5 hex of the SKU and MAC, cut to 28 characters in
        /// dashed groups. Any exception yields an empty string.
        /// </summary>
        private static string GenerateLicense(string sku, string boardMac) {
            try {
                string serial = RemoveNonAlpha(GetMd5(sku, boardMac));
                return serial;
            } catch(Exception) {

            }
            return String.Empty;
        }

        private static string GetMd5(string sku, string mac) {
            // Both parts are upper-cased and joined with '-', so the result does not depend on the
            // case of the inputs.
            string boardMac = sku.ToUpper() + "-" + mac.ToUpper();

            // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so the hash
            // differs from one computed over UTF-8 bytes.
            Encoder unicodeEncoder = Encoding.Unicode.GetEncoder();
            byte[] unicodeMac = new byte[boardMac.Length * 2];
            unicodeEncoder.GetBytes(boardMac.ToCharArray(), 0, boardMac.Length, unicodeMac, 0, true);

            MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
            byte[] md5 = MD5.ComputeHash(unicodeMac);
            StringBuilder sb = new StringBuilder();
            foreach(byte item in md5) {
                // Lower-case hex with two characters per byte, so the 16 hash bytes give 32
                // characters.
                sb.Append(item.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Despite its name it removes nothing. It copies the first 28 of the 32 hex characters as
        /// seven groups of four joined by dashes, giving 34 characters shaped like
        /// aaaa-bbbb-cccc-dddd-eeee-ffff-0000.
        /// </summary>
        private static string RemoveNonAlpha(string md5) {
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < 28; i = i + 4) {
                int j = i;
                for(j = i; j < 4 + i; j++) {
                    sb.Append(md5[j]);
                }
                // j reaches 28 only after the seventh group, so no dash follows the last group.
                if(j == 28) {
                    break;
                }
                sb.Append('-');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty input lists all entries. Otherwise the first word selects an entry by id. -g
        /// true|false sets debugging, except for PlatformLicense, where the flag goes to
        /// onDebugging. -f only sends the notification and works only when the debug file is
        /// present. -d removes the entry. Any other text is forwarded with processMessage. For
        /// example, 'room1 -g true' turns debugging on for the entry with id Room1.
        /// </summary>
        private void ConsoleCommand(string myString) {
            try {
                onConsole?.Invoke("ConsoleCommand - Command: " + myString + " ");
                if(myString.Length == 0) {
                    displaySkuManager();
                    return;
                }

                // Lower-casing lets flags and 'true' match in any case, and forwarded text reaches
                // processMessage in lower case.
                string[] splitSTr = myString.ToLower().Split(' ');

                // The input is lowercased, so the ids (PlatformLicense, ...) are matched without case.
                LicenseEntry entry = Licenses.Find(x => string.Equals(x.id, splitSTr[0], StringComparison.OrdinalIgnoreCase));
                if(entry == null) {
                    onConsole?.Invoke("LicenseManager: No id  : " + splitSTr[0]);
                    return;
                }

                if(splitSTr.Length >= 3 && splitSTr[1].StartsWith("-g")) {
                    // Any value other than true, in any case, turns debugging off.
                    bool debugFlag = (splitSTr[2] == "true");
                    if(entry.id == "PlatformLicense") {
                        onDebugging?.Invoke(debugFlag, false);
                    } else {
                        entry.isDebugging = debugFlag;
                        netMessage(entry.id, "-g", debugFlag);
                    }
                    return;
                }
                if(splitSTr.Length >= 3 && splitSTr[1].StartsWith("-f")) {
                    if(mcServer.devFlags.isDeveloping == false) {
                        return;
                    }
                    bool debugFlag = (splitSTr[2] == "true");
                    netMessage(entry.id, "-g", debugFlag);
                    return;
                }

                if(splitSTr.Length >= 2 && splitSTr[1].StartsWith("-d")) {
                    Licenses.Remove(entry);
                    onUpdate?.Invoke();
                    return;
                }

                onConsole?.Invoke("ConsoleCommand - Commands: " + myString);
                string cmdString = string.Empty;
                // Rejoins the words after the id with spaces, then trims the trailing space.
                for(int i = 1; i < splitSTr.Length; i++) {
                    cmdString = cmdString + splitSTr[i] + " ";
                }
                processMessage(entry.id, cmdString.Trim());
            } catch(Exception ex) {
                onException?.Invoke("ConsoleCommand", ex);
            }
        }

        private void displaySkuManager() {
            CrestronConsole.PrintLine(String.Format("SKU Manager ({0}), License: {1}", Licenses.Count, multicastAddress));
            foreach(LicenseEntry entry in Licenses) {
                CrestronConsole.PrintLine(String.Format("\t{0}", entry));
            }
        }

        /// <summary>
        /// Both receive paths only enqueue. Parsing happens in ProcessLicenseMessage when the queue
        /// dequeues.
        /// </summary>
        private void ProcessNetworkMessage(string data) {
            onConsoleAction("Server: ReceivedData");
            lmQueue.Enqueue(data);
        }


        private void NpMain_onDataString(System.Net.IPEndPoint source, string data) {
            onConsoleAction("OnDataString");
            lmQueue.Enqueue(data);
        }
    }
}
