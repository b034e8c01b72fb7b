using System;
using System.Collections.Generic;
using System.Globalization;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Base Device Class
    /// </summary>
    public class SOLNOTECBase
    {
        #region Fields

        /// <summary>
        /// Unique Identifier for Device
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Name of Device
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Address of Device
        /// </summary>
        public string Address { get; set; } = "";

        /// <summary>
        /// URL of Device
        /// </summary>
        public string URL { get; set; } = "";

        /// <summary>
        /// Device's Manufacturer
        /// </summary>
        public string Manufacturer { get; set; } = "";

        /// <summary>
        /// Device's Model
        /// </summary>
        public string Model { get; set; } = "";

        /// <summary>
        /// Device's Serial Number
        /// </summary>
        public string SerialNumber { get; set; } = "";

        /// <summary>
        /// Device's IP Address
        /// </summary>
        public string IPAddress { get; set; } = "";

        /// <summary>
        /// Is Device Available?
        /// </summary>
        public bool isAvailable { get; set; } = true;

        /// <summary>
        /// Console output callback
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Exception callback
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Callback to Main Device
        /// </summary>
        public Action onChanged;

        /// <summary>
        /// Callback(s)
        /// </summary>
        public SOLNOTECBaseActions Keeper { get; set; }

        /// <summary>
        /// Has something changed
        /// </summary>
        public bool hasChanged { get; set; }

        /// <summary>
        /// Is Device Enabled
        /// </summary>
        public bool isOn { get; set; }

        /// <summary>
        /// Is Device Being Tested
        /// </summary>
        public bool isTesting { get; set; }

        /// <summary>
        /// Is Sub-Device (Not Used)
        /// </summary>
        public bool isExtension { get; set; }

        /// <summary>
        /// Is serial Device
        /// </summary>
        public bool isSerial { get; set; }

        /// <summary>
        /// Is Device
        /// </summary>
        public bool isDevice { get; set; }

        /// <summary>
        /// Has Polling
        /// </summary>
        public bool hasPolling { get; set; }

        /// <summary>
        /// Has Polling Seconds
        /// </summary>
        public int pollingSeconds { get; set; }

        /// <summary>
        /// Polling Minimum
        /// </summary>
        public int pollingMin { get; set; } = 30;

        /// <summary>
        /// Has Polling Maximum
        /// </summary>
        public int pollingMax { get; set; } = 300;

        /// <summary>
        /// Can this be used with a wildcard device
        /// </summary>
        public bool isWildcard { get; set; }

        /// <summary>
        /// License Key for device
        /// </summary>
        public string licenseKey { get; set; } = "";

        /// <summary>
        /// The Last Time the device Triggered
        /// </summary>
        public int lastTrigger { get; set; }

        /// <summary>
        /// Prefix for debug output
        /// </summary>
        public string debugPrefix { get; set; } = "";

        /// <summary>
        /// Name of the UI definition this device uses when hasUi is true.
        /// </summary>
        public string ui { get; set; } = "UiDefinition";

        public bool hasUi { get; set; } = true;

        /// <summary>
        /// If Device Exists but isn;t found any more?
        /// </summary>
        public bool doRemove { get; set; }

        /// <summary>
        /// Does Device require Enable/Disable and Available/Unavailable Buttons
        /// </summary>
        public bool hasEnableDisable { get; set; } = true;

        /// <summary>
        /// Does Device require Actions
        /// </summary>
        public bool hasActions { get; set; } = true;

        /// <summary>
        /// Does Device require Events
        /// </summary>
        public bool hasEvents { get; set; } = true;

        /// <summary>
        /// Does Device require Save State
        /// </summary>
        public bool useSaveState { get; set; } = true;

        /// <summary>
        /// Off by default; subclasses with more than on/off states set it.
        /// </summary>
        public bool hasMultiState { get; set; } = false;

        #endregion

        /// <summary>
        /// Empty hook; a driver that sets hasPolling overrides this to refresh state on each
        /// polling interval.
        /// </summary>
        public virtual void pollingUpdate()
        {

        }

        #region Static Methods

        /// <summary>
        /// Throws ArgumentNullException when dictionary or key is null; an absent key gives false.
        /// </summary>
        public static bool hasParameter(Dictionary<string, object> dictionary, string key) => dictionary.ContainsKey(key);

        /// <summary>
        /// Returns default(T) when the key is absent or its value is null, so a missing parameter
        /// reads as 0, false or null.
        /// </summary>
        public static T getValue<T>(Dictionary<string, object> dictionary, string key)
        {
            var value = default(T);
            if (!hasParameter(dictionary, key)) return value;
            var parameter = dictionary[key];
            // Conversion uses the invariant culture, so "1.5" parses the same on any locale. A
            // value that cannot convert throws InvalidCastException or FormatException to the
            // caller.
            if (parameter != null) value = (T)Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture);
            return value;
        }

        #endregion
    }

    /// <summary>
    /// Base Callbacks Class
    /// </summary>
    public partial class SOLNOTECBaseActions : IDisposable
    {
        /// <summary>
        /// Callback set handed to a device through Keeper. Every delegate may be null, so callers
        /// must check before invoking.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onBegin;
        public Action onEnd;
        /// <summary>
        /// onAdd and onUpdate pass the device that was found or refreshed.
        /// </summary>
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;
        public Action onInvalidIP;
        public Action onInvalidLogin;
        public Action<string> onError;

        /// <summary>
        /// Empty, so disposing releases nothing; subclasses holding resources override it.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
