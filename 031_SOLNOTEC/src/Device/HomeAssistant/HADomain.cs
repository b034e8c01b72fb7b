using System;

namespace SOLNOTEC.Device.HomeAssistant
{
    /// <summary>
    /// Describes one hub domain and how it maps to a class; by default a domain is implemented, not
    /// ignored, and filtered.
    /// </summary>
    public class HADomain
    {
        public HADomain(string key, string objectName, bool implemented = true, bool ignore = false, bool filtered = true)
        {
            Key = key;
            Object = objectName;
            Implemented = implemented;
            Ignore = ignore;
            Filtered = filtered;
        }

        /// <summary>
        /// The domains, as Home Assistant names them (the part of an entity id before the '.')
        /// </summary>
        public const string DVcover = "cover";
        public const string DVswitch = "switch";
        public const string DVoutlet = "outlet";
        public const string DVsensor = "sensor";
        public const string DVfan = "fan";
        public const string DVscene = "scene";
        public const string DVlight = "light";
        public const string DVbinarysensor = "binary_sensor";
        public const string DVselect = "select";
        public const string DVlock = "lock";
        public const string DVscripts = "script";
        public const string DVinputboolean = "input_boolean";
        public const string DVperson = "person";
        public const string DVzone = "zone";
        public const string DVsun = "sun";
        public const string DVbutton = "button";

        /// <summary>
        /// Unique key for the Domain
        /// </summary>
        string _Key;
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// Object that The Domain Holds
        /// </summary>
        string _Object;
        public string Object
        {
            get { return _Object; }
            set { _Object = value; }
        }

        /// <summary>
        /// True if the Domain has an object defined
        /// </summary>
        bool _implemented;
        public bool Implemented
        {
            get { return _implemented; }
            set { _implemented = value; }
        }

        /// <summary>
        /// True if the domain should be ignored
        /// </summary>
        bool _ignore;
        public bool Ignore
        {
            get { return _ignore; }
            set { _ignore = value; }
        }

        /// <summary>
        /// For troubleshooting, sets if the Domain is used or not.
        /// This is how SOLNOTEC Filters the Domains
        /// </summary>
        bool _filtered;
        public bool Filtered
        {
            get { return _filtered; }
            set { _filtered = value; }
        }

        /// <summary>
        /// Builds the class named after the domain, passing owner to its constructor; the class
        /// must have a constructor taking a CPLLCHA. Returns null when no type is found.
        /// </summary>
        public static Object CreateDomainObject(string domain, CPLLCHA owner)
        {
            // First tries the name qualified with this namespace in the calling or core assembly.
            Type type = Type.GetType("SOLNOTEC.Device.HomeAssistant." + domain);

            // did Simpl Plus find the assembly
            if (type != null)
            {
                return Activator.CreateInstance(type, new object[] { owner });
            }

            // not found yet, search the loaded assemblies
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The fallback looks up the name qualified with this namespace, then the bare
                // domain name for types declared with no namespace or already qualified.
                type = assembly.GetType("SOLNOTEC.Device.HomeAssistant." + domain) ?? assembly.GetType(domain);
                if (type != null)
                    break;
            }

            if (type != null)
                return Activator.CreateInstance(type, new object[] { owner });

            return null;
        }
    }
}
