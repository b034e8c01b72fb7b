/*
 * Data shapes for JSON bodies exchanged with the controller. Each class is only private fields
 * behind get/set properties, with no checks, conversions or other logic. Collection classes each
 * wrap a single list of an item class, and some items nest further types, such as the colour
 * inside the override body or the condition and action lists inside a trigger. Until set, every
 * string, list and nested object is null, every number is 0 and every bool is false.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.Pharos
{

    /// <summary>
    /// Holds a single text value. This type is the element of PharosJSONgetTrigger.conditions, and
    /// its name is used exactly as spelled there.
    /// </summary>
    public class PharosJSOHgetTriggersC
    {
        string _text;

        public string text
        {
            get
            {
                return _text;
            }

            set
            {
                _text = value;
            }
        }
    }

    /// <summary>
    /// Hue and saturation are held as ints with no range check, so any value, negative included, is
    /// kept as given. This type is nested as the colour of PharosJSONputOverride.
    /// </summary>
    public class PharosJSONColor
    {
        int _hue;
        int _saturation;

        public int hue
        {
            get
            {
                return _hue;
            }

            set
            {
                _hue = value;
            }
        }

        public int saturation
        {
            get
            {
                return _saturation;
            }

            set
            {
                _saturation = value;
            }
        }
    }

    /// <summary>
    /// Has no members, so an instance carries no data.
    /// </summary>
    public class PharosJSONResponse
    {
    }

    /// <summary>
    /// Holds one token string, null until assigned.
    /// </summary>
    public class PharosJSONToken
    {
        string _token;

        public string token
        {
            get
            {
                return _token;
            }

            set
            {
                _token = value;
            }
        }
    }

    /// <summary>
    /// Target and num name what is addressed, and fade is a float that stays 0 unless set.
    /// </summary>
    public class PharosJSONdeleteRGB
    {
        string _target;
        /// <summary>
        /// num is 0 when unset, so a body built without assigning it carries 0.
        /// </summary>
        int _num;
        float _fade;

        public string target
        {
            get
            {
                return _target;
            }

            set
            {
                _target = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public float fade
        {
            get
            {
                return _fade;
            }

            set
            {
                _fade = value;
            }
        }
    }

    /// <summary>
    /// Holds only an integer version, which is 0 when never assigned.
    /// </summary>
    public class PharosJSONgetAPI
    {
        int _version;

        public int version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
            }
        }
    }

    /// <summary>
    /// One controller entry and the item type of PharosJSONgetControllers.controllers; no
    /// constructor fills any field.
    /// </summary>
    public class PharosJSONgetController
    {
        int _num;
        string _type;
        string _name;
        string _serial;
        /// <summary>
        /// The address is kept as a string, and no parsing or format check happens here.
        /// </summary>
        string _ip_address;
        /// <summary>
        /// Both flags default to false, so an entry whose online or is_network_primary value was
        /// never set reads as offline and not primary.
        /// </summary>
        bool _online;
        bool _is_network_primary;

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public string type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public string serial
        {
            get
            {
                return _serial;
            }

            set
            {
                _serial = value;
            }
        }

        public string ip_address
        {
            get
            {
                return _ip_address;
            }

            set
            {
                _ip_address = value;
            }
        }

        public bool online
        {
            get
            {
                return _online;
            }

            set
            {
                _online = value;
            }
        }

        public bool is_network_primary
        {
            get
            {
                return _is_network_primary;
            }

            set
            {
                _is_network_primary = value;
            }
        }
    }

    /// <summary>
    /// Wraps the controller list. The list is null until set, so a caller that loops over
    /// controllers must check for null first.
    /// </summary>
    public class PharosJSONgetControllers
    {
        List<PharosJSONgetController> _controllers;

        public List<PharosJSONgetController> controllers
        {
            get
            {
                return _controllers;
            }

            set
            {
                _controllers = value;
            }
        }
    }

    /// <summary>
    /// Fixture-add body made of type, the rdm_device_uids string list and custom_properties.
    /// </summary>
    public class PharosJSONgetFixAdd
    {
        string _type;
        /// <summary>
        /// This list is null until set, and an empty list and a missing list are separate states
        /// that a reader has to tell apart.
        /// </summary>
        List<string> _rdm_device_uids;
        /// <summary>
        /// Typed as object, so it accepts any value, and a reader must test its runtime type before
        /// using it.
        /// </summary>
        object _custom_properties;

        public string type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public List<string> rdm_device_uids
        {
            get
            {
                return _rdm_device_uids;
            }

            set
            {
                _rdm_device_uids = value;
            }
        }

        public object custom_properties
        {
            get
            {
                return _custom_properties;
            }

            set
            {
                _custom_properties = value;
            }
        }
    }

    /// <summary>
    /// Describes one fixture, with groups and patch as string lists and updated_at as a plain
    /// string.
    /// </summary>
    public class PharosJSONgetFixture
    {
        /// <summary>
        /// Groups and patch are null until set, so a reader must handle both null and an empty
        /// list.
        /// </summary>
        List<string> _groups;
        string _manufacturer;
        string _name;
        /// <summary>
        /// This is an int like PharosFixture's Number, so the two can be assigned directly; nothing
        /// in this class does so.
        /// </summary>
        int _number;
        List<string> _patch;
        string _protocol;
        string _status;
        /// <summary>
        /// Kept as a string, so no date parsing or validation happens in this class, and comparing
        /// two values compares text.
        /// </summary>
        string _updated_at;

        public List<string> groups
        {
            get
            {
                return _groups;
            }

            set
            {
                _groups = value;
            }
        }

        public string manufacturer
        {
            get
            {
                return _manufacturer;
            }

            set
            {
                _manufacturer = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public int number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
            }
        }

        public List<string> patch
        {
            get
            {
                return _patch;
            }

            set
            {
                _patch = value;
            }
        }

        public string protocol
        {
            get
            {
                return _protocol;
            }

            set
            {
                _protocol = value;
            }
        }

        public string status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
            }
        }

        public string updated_at
        {
            get
            {
                return _updated_at;
            }

            set
            {
                _updated_at = value;
            }
        }
    }

    /// <summary>
    /// One group entry; num and level are ints like PharosGroup's Number and Level, so they can be
    /// assigned across directly, though nothing here does so.
    /// </summary>
    public class PharosJSONgetGroup
    {
        int _num;
        string _name;
        /// <summary>
        /// The level is stored as given, with no range check.
        /// </summary>
        int _level;

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public int level
        {
            get
            {
                return _level;
            }

            set
            {
                _level = value;
            }
        }
    }

    /// <summary>
    /// Wraps the group list, which is null until set.
    /// </summary>
    public class PharosJSONgetGroups
    {
        List<PharosJSONgetGroup> _groups;

        public List<PharosJSONgetGroup> groups
        {
            get
            {
                return _groups;
            }

            set
            {
                _groups = value;
            }
        }
    }

    /// <summary>
    /// One scene entry: state is free text, and onstage is a bool that is false by default.
    /// </summary>
    public class PharosJSONgetScene
    {
        string _name;
        int _num;
        /// <summary>
        /// Because state is free text, comparing against it is an exact string match, with case and
        /// spelling as stored.
        /// </summary>
        string _state;
        bool _onstage;

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public string state
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
            }
        }

        public bool onstage
        {
            get
            {
                return _onstage;
            }

            set
            {
                _onstage = value;
            }
        }
    }

    /// <summary>
    /// Wraps the scene list, which is null until set.
    /// </summary>
    public class PharosJSONgetScenes
    {
        List<PharosJSONgetScene> _scenes;

        public List<PharosJSONgetScene> scenes
        {
            get
            {
                return _scenes;
            }

            set
            {
                _scenes = value;
            }
        }
    }

    /// <summary>
    /// System details; every value is a string except channel_capacity.
    /// </summary>
    public class PharosJSONgetSystem
    {
        string _hardware_type;
        /// <summary>
        /// The capacity is 0 when unset, which cannot be told apart from a real capacity of 0.
        /// </summary>
        int _channel_capacity;
        string _serial_number;
        /// <summary>
        /// The three memory figures and storage_size are strings, so working out used against total
        /// needs parsing first, and nothing here checks that the figures add up.
        /// </summary>
        string _memory_total;
        string _memory_used;
        string _memory_free;
        string _storage_size;
        string _bootloader_version;
        string _firmware_version;
        string _reset_reason;
        /// <summary>
        /// The boot time is a string, not a DateTime, so no time zone or format handling happens
        /// here.
        /// </summary>
        string _last_boot_time;
        /// <summary>
        /// The four network values are strings, with no address parsing or checks.
        /// </summary>
        string _ip_address;
        string _subnet_mask;
        string _broadcast_address;
        string _default_gateway;

        public string hardware_type
        {
            get
            {
                return _hardware_type;
            }

            set
            {
                _hardware_type = value;
            }
        }

        public int channel_capacity
        {
            get
            {
                return _channel_capacity;
            }

            set
            {
                _channel_capacity = value;
            }
        }

        public string serial_number
        {
            get
            {
                return _serial_number;
            }

            set
            {
                _serial_number = value;
            }
        }

        public string memory_total
        {
            get
            {
                return _memory_total;
            }

            set
            {
                _memory_total = value;
            }
        }

        public string memory_used
        {
            get
            {
                return _memory_used;
            }

            set
            {
                _memory_used = value;
            }
        }

        public string memory_free
        {
            get
            {
                return _memory_free;
            }

            set
            {
                _memory_free = value;
            }
        }

        public string storage_size
        {
            get
            {
                return _storage_size;
            }

            set
            {
                _storage_size = value;
            }
        }

        public string bootloader_version
        {
            get
            {
                return _bootloader_version;
            }

            set
            {
                _bootloader_version = value;
            }
        }

        public string firmware_version
        {
            get
            {
                return _firmware_version;
            }

            set
            {
                _firmware_version = value;
            }
        }

        public string reset_reason
        {
            get
            {
                return _reset_reason;
            }

            set
            {
                _reset_reason = value;
            }
        }

        public string last_boot_time
        {
            get
            {
                return _last_boot_time;
            }

            set
            {
                _last_boot_time = value;
            }
        }

        public string ip_address
        {
            get
            {
                return _ip_address;
            }

            set
            {
                _ip_address = value;
            }
        }

        public string subnet_mask
        {
            get
            {
                return _subnet_mask;
            }

            set
            {
                _subnet_mask = value;
            }
        }

        public string broadcast_address
        {
            get
            {
                return _broadcast_address;
            }

            set
            {
                _broadcast_address = value;
            }
        }

        public string default_gateway
        {
            get
            {
                return _default_gateway;
            }

            set
            {
                _default_gateway = value;
            }
        }
    }

    /// <summary>
    /// One timeline entry and the item type of PharosJSONgetTimelines.timelines; length,
    /// audio_band, time_offset and position are ints, while state and priority are strings.
    /// </summary>
    public class PharosJSONgetTimeline
    {
        int _num;
        string _name;
        string _group;
        /// <summary>
        /// Length, time_offset and position are plain ints with no unit stated in this class, so a
        /// reader must know the unit before converting.
        /// </summary>
        int _length;
        string _source_bus;
        string _timecode_format;
        int _audio_band;
        string _audio_channel;
        bool _audio_peak;
        int _time_offset;
        string _state;
        bool _onstage;
        int _position;
        /// <summary>
        /// Priority is a string, not a number, so sorting timelines by it sorts text, and "10"
        /// comes before "9".
        /// </summary>
        string _priority;
        /// <summary>
        /// Typed as PharosJSONgetTimelinesCP, which has no members, so this object holds no values
        /// of its own.
        /// </summary>
        PharosJSONgetTimelinesCP _custom_properties;

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public string group
        {
            get
            {
                return _group;
            }

            set
            {
                _group = value;
            }
        }

        public int length
        {
            get
            {
                return _length;
            }

            set
            {
                _length = value;
            }
        }

        public string source_bus
        {
            get
            {
                return _source_bus;
            }

            set
            {
                _source_bus = value;
            }
        }

        public string timecode_format
        {
            get
            {
                return _timecode_format;
            }

            set
            {
                _timecode_format = value;
            }
        }

        public int audio_band
        {
            get
            {
                return _audio_band;
            }

            set
            {
                _audio_band = value;
            }
        }

        public string audio_channel
        {
            get
            {
                return _audio_channel;
            }

            set
            {
                _audio_channel = value;
            }
        }

        public bool audio_peak
        {
            get
            {
                return _audio_peak;
            }

            set
            {
                _audio_peak = value;
            }
        }

        public int time_offset
        {
            get
            {
                return _time_offset;
            }

            set
            {
                _time_offset = value;
            }
        }

        public string state
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
            }
        }

        public bool onstage
        {
            get
            {
                return _onstage;
            }

            set
            {
                _onstage = value;
            }
        }

        public int position
        {
            get
            {
                return _position;
            }

            set
            {
                _position = value;
            }
        }

        public string priority
        {
            get
            {
                return _priority;
            }

            set
            {
                _priority = value;
            }
        }

        public PharosJSONgetTimelinesCP custom_properties
        {
            get
            {
                return _custom_properties;
            }

            set
            {
                _custom_properties = value;
            }
        }
    }

    /// <summary>
    /// Wraps the timeline list, which is null until set.
    /// </summary>
    public class PharosJSONgetTimelines
    {
        List<PharosJSONgetTimeline> _timelines;

        public List<PharosJSONgetTimeline> timelines
        {
            get
            {
                return _timelines;
            }

            set
            {
                _timelines = value;
            }
        }
    }

    /// <summary>
    /// Has no members; it is used as the type of PharosJSONgetTimeline.custom_properties.
    /// </summary>
    public class PharosJSONgetTimelinesCP
    {
    }

    /// <summary>
    /// One trigger entry. The conditions are PharosJSOHgetTriggersC items, each with a text value,
    /// while the actions are PharosJSONgetTriggersA items that have no members.
    /// </summary>
    public class PharosJSONgetTrigger
    {
        string _type;
        int _num;
        string _name;
        string _description;
        /// <summary>
        /// This is one string for the whole trigger and is separate from the text held by each item
        /// in conditions.
        /// </summary>
        string _trigger_text;
        List<PharosJSOHgetTriggersC> _conditions;
        /// <summary>
        /// Each action item is an empty class, so this list can report how many actions exist but
        /// no detail about any of them.
        /// </summary>
        List<PharosJSONgetTriggersA> _actions;

        public string type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public string description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }

        public string trigger_text
        {
            get
            {
                return _trigger_text;
            }

            set
            {
                _trigger_text = value;
            }
        }

        public List<PharosJSOHgetTriggersC> conditions
        {
            get
            {
                return _conditions;
            }

            set
            {
                _conditions = value;
            }
        }

        public List<PharosJSONgetTriggersA> actions
        {
            get
            {
                return _actions;
            }

            set
            {
                _actions = value;
            }
        }
    }

    /// <summary>
    /// Wraps the trigger list, which is null until set.
    /// </summary>
    public class PharosJSONgetTriggers
    {
        List<PharosJSONgetTrigger> _triggers;

        public List<PharosJSONgetTrigger> triggers
        {
            get
            {
                return _triggers;
            }

            set
            {
                _triggers = value;
            }
        }
    }

    /// <summary>
    /// Has no members; it is the element type of PharosJSONgetTrigger.actions.
    /// </summary>
    public class PharosJSONgetTriggersA
    {
    }

    /// <summary>
    /// An action string plus a number. PharosJSONpostScene and PharosJSONpostTimeline have the same
    /// two members but are separate types, so one cannot stand in for another without copying the
    /// values.
    /// </summary>
    public class PharosJSONpostGroup
    {
        /// <summary>
        /// The action is free text, and nothing here checks its value.
        /// </summary>
        string _action;
        int _num;

        public string action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }
    }

    public class PharosJSONpostScene
    {
        string _action;
        int _num;

        public string action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }
    }

    public class PharosJSONpostTimeline
    {
        string _action;
        int _num;

        public string action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }
    }

    /// <summary>
    /// Carries only action, with no num, unlike PharosJSONpostTimeline.
    /// </summary>
    public class PharosJSONpostTimelineAll
    {
        string _action;

        public string action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }
    }

    /// <summary>
    /// Holds a username and password as plain strings, each null until set.
    /// </summary>
    public class PharosJSONpostToken
    {
        string _username;
        string _password;

        public string username
        {
            get
            {
                return _username;
            }

            set
            {
                _username = value;
            }
        }

        public string password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
            }
        }
    }

    /// <summary>
    /// Here conditions is a single bool, false by default, unlike the list of condition items in
    /// PharosJSONgetTrigger.
    /// </summary>
    public class PharosJSONpostTrigger
    {
        int _num;
        /// <summary>
        /// The name var is legal for a C# member because var is a contextual keyword, not a
        /// reserved one.
        /// </summary>
        string _var;
        bool _conditions;

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public string var
        {
            get
            {
                return _var;
            }

            set
            {
                _var = value;
            }
        }

        public bool conditions
        {
            get
            {
                return _conditions;
            }

            set
            {
                _conditions = value;
            }
        }
    }

    /// <summary>
    /// Override body: target and num choose what is addressed, intensity and temperature are ints,
    /// colour nests a PharosJSONColor, fade is a float and path is a string.
    /// </summary>
    public class PharosJSONputOverride
    {
        /// <summary>
        /// The Target of PharosFixture and PharosGroup starts as sACNinput, but this target starts
        /// null, and nothing in this class fills it in.
        /// </summary>
        string _target;
        int _num;
        /// <summary>
        /// Intensity and temperature are stored as given; nothing here converts or limits them.
        /// </summary>
        int _intensity;
        /// <summary>
        /// Null until assigned, so a body built without setting colour carries no hue or saturation
        /// at all, which is not the same as a hue of 0.
        /// </summary>
        PharosJSONColor _colour;
        int _temperature;
        /// <summary>
        /// Fade is 0 when not set.
        /// </summary>
        float _fade;
        string _path;

        public string target
        {
            get
            {
                return _target;
            }

            set
            {
                _target = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public int intensity
        {
            get
            {
                return _intensity;
            }

            set
            {
                _intensity = value;
            }
        }

        public PharosJSONColor colour
        {
            get
            {
                return _colour;
            }

            set
            {
                _colour = value;
            }
        }

        public int temperature
        {
            get
            {
                return _temperature;
            }

            set
            {
                _temperature = value;
            }
        }

        public float fade
        {
            get
            {
                return _fade;
            }

            set
            {
                _fade = value;
            }
        }

        public string path
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }
    }

    /// <summary>
    /// Has the same fields as PharosJSONputOverride, except that colour is given as separate red,
    /// green and blue ints rather than a nested object.
    /// </summary>
    public class PharosJSONputRGB
    {
        string _target;
        int _num;
        int _intensity;
        /// <summary>
        /// No clamping is done, so a value such as 300 or -5 is stored unchanged.
        /// </summary>
        int _red;
        int _green;
        int _blue;
        int _temperature;
        /// <summary>
        /// Fade and temperature both have no initializer, so each is 0 unless assigned.
        /// </summary>
        float _fade;
        string _path;

        public string target
        {
            get
            {
                return _target;
            }

            set
            {
                _target = value;
            }
        }

        public int num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }

        public int intensity
        {
            get
            {
                return _intensity;
            }

            set
            {
                _intensity = value;
            }
        }

        public int red
        {
            get
            {
                return _red;
            }

            set
            {
                _red = value;
            }
        }

        public int green
        {
            get
            {
                return _green;
            }

            set
            {
                _green = value;
            }
        }

        public int blue
        {
            get
            {
                return _blue;
            }

            set
            {
                _blue = value;
            }
        }

        public int temperature
        {
            get
            {
                return _temperature;
            }

            set
            {
                _temperature = value;
            }
        }

        public float fade
        {
            get
            {
                return _fade;
            }

            set
            {
                _fade = value;
            }
        }

        public string path
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }
    }

    /// <summary>
    /// Release body with an action, a float fade and groups as a single string, not a list as in
    /// PharosJSONgetFixture.groups.
    /// </summary>
    public class PharosJSONreleaseAll
    {
        string _action;
        /// <summary>
        /// The class treats this as opaque text, so how several groups are separated within it is
        /// up to whoever sets it.
        /// </summary>
        string _groups;
        float _fade;

        public string action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }

        public string groups
        {
            get
            {
                return _groups;
            }

            set
            {
                _groups = value;
            }
        }

        public float fade
        {
            get
            {
                return _fade;
            }

            set
            {
                _fade = value;
            }
        }
    }
}
