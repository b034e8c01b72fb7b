/*
 * Holds the shared state of a device record: identity and capability properties with defaults,
 * plus console, exception and change callbacks. Static helpers read typed values from a parameter
 * dictionary. SOLNOTECBaseActions is a disposable holder for callbacks such as begin, end, add,
 * update, invalid IP, invalid login and error.
 */
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections;                           				// For Generic Collection.
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Globalization;


namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECBase
    {
        public System.Action<string> onConsole;
        public System.Action<string, Exception> onException;
        public System.Action onChanged;

        public SOLNOTECBaseActions Keeper { get; set; }

        public bool hasChanged { get; set; } = false;
        public bool isOn { get; set; } = false;
        public bool isTesting { get; set; } = false;
        public bool isExtension { get; set; } = false;
        public bool isSerial { get; set; } = false;
        public bool isDevice { get; set; } = false;
        public bool hasPolling { get; set; } = false;
        public int pollingSeconds { get; set; }
        public bool isWildcard { get; set; } = false;
        public bool doRemove { get; set; } = false;
        public int lastTrigger { get; set; } = 0;
        public bool hasMultiState { get; set; } = false;
        public string ID { get; set; } = "";
        public string Name { get; set; } = "";
        public string Address { get; set; } = "";
        public string URL { get; set; } = "";
        public string Manufacturer { get; set; } = "";
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string IPAddress { get; set; } = "";
        public bool isAvailable { get; set; } = true;
        public bool hasActions { get; set; } = true;
        public bool hasEvents { get; set; } = true;
        public bool useSaveState { get; set; } = true;
        public bool hasEnableDisable  { get; set; } = true;
        public string licenseKey { get; set; } = "";
        public string debugPrefix { get; set; } = "";
        public string ui { get; set; } = "UiDefinition";
        public bool hasUi  { get; set; } = true;

        public virtual void pollingUpdate() { }
        /// <summary>
        /// This is a pure key lookup: a key that is present with a null value still counts as
        /// present. A null key makes Dictionary throw ArgumentNullException.
        /// </summary>
        public static bool hasParameter(Dictionary<string, Object> dictionary, string key)
        {
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Missing keys and null values give default(T), such as 0 for int or null for string.
        /// Other values go through Convert.ChangeType with the invariant culture, so "1.5" becomes
        /// 1.5 as a double on any locale and "8080" becomes 8080 as an int. Text that cannot
        /// convert throws, for example a FormatException for "abc" as int.
        /// </summary>
        public static T getValue<T>(Dictionary<string, Object> dictionary, string key)
        {
            T value = default(T); ;
            if (hasParameter(dictionary, key))
            {
                var parameter = dictionary[key];
                if (parameter != null)
                    value = (T)Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
    public class SOLNOTECBaseActions : IDisposable
    {
        public System.Action<string> onConsole;
        public System.Action<string, Exception> onException;
        public System.Action onBegin;
        public System.Action onEnd;
        public System.Action<SOLNOTECBaseDevice> onAdd;
        public System.Action<SOLNOTECBaseDevice> onUpdate;
        public System.Action onInvalidIP;
        public System.Action onInvalidLogin;
        public System.Action<string> onError;

        /// <summary>
        /// Virtual and empty, so subclasses can override it.
        /// </summary>
        public virtual void Dispose() { }
    }
}
