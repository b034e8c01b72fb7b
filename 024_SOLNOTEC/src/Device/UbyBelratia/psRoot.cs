/*
 * Top-level state record that nests the other shapes: data holds a psData, reboot_counts a
 * psRebootCounts and last_reset_info a psLastResetInfo, next to flat identity, version, timing and
 * radio fields. Every reference field starts null and every numeric one starts at 0 until set, so
 * readers must check the nested objects before going into them.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class psRoot
    {
        // Private fields ---------------------------------------------------------------------
        private string _source;
        private string _model;
        private string _serialNumber;
        private string _identifier;
        private string _currentFirmwareVersion;
        private string _vfwVersion;
        private string _rpkgVersion;
        private string _wfwVersion;
        /// <summary>
        /// number_of_outlets is a separate int that nothing here ties to the length of the outlets
        /// list inside data, so the two can disagree; don't index one by the other without
        /// checking.
        /// </summary>
        private int _numberOfOutlets;
        private int _uptime;
        /// <summary>
        /// uptime and utc_time are 32-bit ints, so either can reach at most int.MaxValue
        /// (2,147,483,647); this class does not fix their units.
        /// </summary>
        private int _utcTime;
        private int _rssi;
        private int _snr;
        private string _wifiNetwork;
        private bool _homekitCapable;
        private bool _homekitPaired;
        private string _type;
        private psData _data;
        private psRebootCounts _rebootCounts;
        private psLastResetInfo _lastResetInfo;

        // Public properties ---------------------------------------------------------------------
        public string source { get { return this._source; } set { this._source = value; } }
        public string model { get { return this._model; } set { this._model = value; } }
        public string serial_number { get { return this._serialNumber; } set { this._serialNumber = value; } }
        public string identifier { get { return this._identifier; } set { this._identifier = value; } }
        public string current_firmware_version { get { return this._currentFirmwareVersion; } set { this._currentFirmwareVersion = value; } }
        public string vfw_version { get { return this._vfwVersion; } set { this._vfwVersion = value; } }
        public string rpkg_version { get { return this._rpkgVersion; } set { this._rpkgVersion = value; } }
        public string wfw_version { get { return this._wfwVersion; } set { this._wfwVersion = value; } }
        public int number_of_outlets { get { return this._numberOfOutlets; } set { this._numberOfOutlets = value; } }
        public int uptime { get { return this._uptime; } set { this._uptime = value; } }
        public int utc_time { get { return this._utcTime; } set { this._utcTime = value; } }
        public int rssi { get { return this._rssi; } set { this._rssi = value; } }
        public int snr { get { return this._snr; } set { this._snr = value; } }
        public string wifi_network { get { return this._wifiNetwork; } set { this._wifiNetwork = value; } }
        public bool homekit_capable { get { return this._homekitCapable; } set { this._homekitCapable = value; } }
        public bool homekit_paired { get { return this._homekitPaired; } set { this._homekitPaired = value; } }
        /// <summary>
        /// type is a bare string, and this class enforces no set of allowed values for it.
        /// </summary>
        public string type { get { return this._type; } set { this._type = value; } }
        /// <summary>
        /// The three nested objects are held by reference, so assigning a new psData replaces the
        /// whole snapshot rather than merging into it.
        /// </summary>
        public psData data { get { return this._data; } set { this._data = value; } }
        public psRebootCounts reboot_counts { get { return this._rebootCounts; } set { this._rebootCounts = value; } }
        public psLastResetInfo last_reset_info { get { return this._lastResetInfo; } set { this._lastResetInfo = value; } }
    }
}
