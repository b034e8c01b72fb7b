// Stand-in for Crestron's SDK (Crestron.RAD.Common.BasicDriver.ABasicDriver): the common base of the drivers the host
// loads; a gateway hands its paired devices to the host as ABasicDrivers. It keeps the user attributes a driver declares
// for the host, and the driver's settings in one JSON file per driver (its assembly and class, and a paired device's id).
using System;
using System.Collections.Generic;
using System.IO;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Newtonsoft.Json;

namespace Crestron.RAD.Common.BasicDriver
{
    public abstract class ABasicDriver
    {
        /// <summary>Where each driver's settings file lives; CRESTRON_SETTINGS_DIR points it elsewhere.</summary>
        public static string SettingsDirectory { get; set; } =
            Environment.GetEnvironmentVariable("CRESTRON_SETTINGS_DIR") ?? "/user/Data/CrestronHome/Settings";

        readonly List<UserAttribute> _attributes = new List<UserAttribute>();
        Dictionary<string, object> _settings;

        /// <summary>Host side: the attributes declared so far.</summary>
        public IList<UserAttribute> UserAttributes => _attributes.AsReadOnly();

        /// <summary>The parameters carry the names 060 passes them by.</summary>
        protected void AddUserAttribute(UserAttributeType attributeType, string name, string displayName, string description, bool isRequired,
            UserAttributeRequiredForConnectionType requiredForConnection, UserAttributeDataType dataType, string defaultValue, string data = null)
        {
            _attributes.RemoveAll(a => a.Id == name && !string.IsNullOrEmpty(name));
            _attributes.Add(new UserAttribute
            {
                Type = attributeType, Id = name, Label = displayName, Description = description, Persistent = isRequired,
                Required = requiredForConnection, DataType = dataType, DefaultValue = defaultValue, Data = data
            });
        }

        /// <summary>For a device a gateway paired: its id, which keys its settings apart from its siblings'.</summary>
        public string PairedDeviceId { get; internal set; }

        string settingsFile => Path.Combine(SettingsDirectory,
            GetType().Assembly.GetName().Name + "." + GetType().FullName + (PairedDeviceId == null ? "" : "." + PairedDeviceId) + ".json");

        Dictionary<string, object> settings
        {
            get
            {
                if (_settings != null) return _settings;
                _settings = File.Exists(settingsFile)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(settingsFile)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                return _settings;
            }
        }

        protected void SaveSetting(string key, object value)
        {
            lock (this)
            {
                settings[key] = value;
                Directory.CreateDirectory(SettingsDirectory);
                File.WriteAllText(settingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }

        protected object GetSetting(string key)
        {
            lock (this)
            {
                object value;
                return settings.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
