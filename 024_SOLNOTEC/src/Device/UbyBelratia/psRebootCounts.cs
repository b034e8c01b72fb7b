/*
 * Holds a set of reboot counters as one nested object of psRoot, which reaches it through
 * reboot_counts. Every counter is a plain int with no validation, so a counter that is never
 * assigned stays 0, and nothing tells an absent count apart from a real zero.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class psRebootCounts
    {
        // Private fields ---------------------------------------------------------------------
        private int _total;
        /// <summary>
        /// These are the twenty-five private int fields, one behind each public property; none is
        /// computed from another.
        /// </summary>
        private int _fwUpgrade;
        private int _powerSave;
        private int _provisioning;
        private int _user;
        private int _watchdog;
        private int _admin;
        private int _settings;
        private int _factoryReset;
        private int _provisionReset;
        private int _hkPairingReset;
        private int _pusherTimeout;
        private int _buttonTask;
        private int _ioxIrqHandlerTask;
        private int _ledTask;
        private int _ntpClientTask;
        private int _pusherClientTask;
        private int _pusherTask;
        private int _wsTask;
        private int _wsRecvTask;
        private int _uiScreenTask;
        private int _rsaKeyGenTask;
        private int _masterTask;
        private int _showerCtrlTask;
        private int _valveCommTask;

        // Public properties ---------------------------------------------------------------------
        public int total { get { return this._total; } set { this._total = value; } }
        /// <summary>
        /// No attributes rename these properties, so their own spellings, including the mix of
        /// snake_case and camelCase, are the names any name-based JSON mapping matches. Respelling
        /// one, for example by dropping an underscore, changes which key fills it. total is set on
        /// its own like the rest and is never checked against the other counters, so readers must
        /// not assume they add up.
        /// </summary>
        public int fw_upgrade { get { return this._fwUpgrade; } set { this._fwUpgrade = value; } }
        public int power_save { get { return this._powerSave; } set { this._powerSave = value; } }
        public int provisioning { get { return this._provisioning; } set { this._provisioning = value; } }
        public int user { get { return this._user; } set { this._user = value; } }
        public int watchdog { get { return this._watchdog; } set { this._watchdog = value; } }
        public int admin { get { return this._admin; } set { this._admin = value; } }
        public int settings { get { return this._settings; } set { this._settings = value; } }
        public int factory_reset { get { return this._factoryReset; } set { this._factoryReset = value; } }
        public int provision_reset { get { return this._provisionReset; } set { this._provisionReset = value; } }
        public int hk_pairing_reset { get { return this._hkPairingReset; } set { this._hkPairingReset = value; } }
        public int pusher_timeout { get { return this._pusherTimeout; } set { this._pusherTimeout = value; } }
        /// <summary>
        /// From here on the counters carry Task in their names; they are stored and exposed exactly
        /// like the counters above, with no grouping or sum kept for them.
        /// </summary>
        public int buttonTask { get { return this._buttonTask; } set { this._buttonTask = value; } }
        public int ioxIrqHandlerTask { get { return this._ioxIrqHandlerTask; } set { this._ioxIrqHandlerTask = value; } }
        public int ledTask { get { return this._ledTask; } set { this._ledTask = value; } }
        public int ntpClientTask { get { return this._ntpClientTask; } set { this._ntpClientTask = value; } }
        public int pusherClientTask { get { return this._pusherClientTask; } set { this._pusherClientTask = value; } }
        public int pusherTask { get { return this._pusherTask; } set { this._pusherTask = value; } }
        public int wsTask { get { return this._wsTask; } set { this._wsTask = value; } }
        public int wsRecvTask { get { return this._wsRecvTask; } set { this._wsRecvTask = value; } }
        public int uiScreenTask { get { return this._uiScreenTask; } set { this._uiScreenTask = value; } }
        public int rsaKeyGenTask { get { return this._rsaKeyGenTask; } set { this._rsaKeyGenTask = value; } }
        public int masterTask { get { return this._masterTask; } set { this._masterTask = value; } }
        public int showerCtrlTask { get { return this._showerCtrlTask; } set { this._showerCtrlTask = value; } }
        public int valveCommTask { get { return this._valveCommTask; } set { this._valveCommTask = value; } }
    }
}
