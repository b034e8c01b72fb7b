/*
 * Defines the objects that serialize with Newtonsoft.Json into trigger messages. tsTrigger wraps a
 * tsAction: an action name plus a "params" object, which is either an empty tsPresetOff or a
 * tsPreset carrying a preset number. ttTrigger wraps a ttAction whose action is always
 * "set_temperature" and whose "params" hold a target_temperature. Both trigger constructors fix
 * the type to "MESSAGE_RECEIVED" and build their nested data, so one constructor call yields a
 * complete payload.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    using Newtonsoft.Json;

    public class tsAction
    {
        private string _action;
        private tsPresetOff _parameters;

        public string action
        {
            get { return _action; }
            set { _action = value; }
        }
        /// <summary>
        /// The attribute maps this property to the JSON key "params".
        /// </summary>
        [JsonProperty("params")]
        public tsPresetOff parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }
    
        public tsAction(string actionName, int presetNumber = -1)
        {
            action = actionName;
            // "preset_off" always gets empty params. Any other name gets empty params when
            // presetNumber is the default -1, and a tsPreset otherwise. For example, ("preset", 3)
            // gives a preset of 3, while ("preset_off", 3) ignores the 3.
            parameters = actionName == "preset_off" ? new tsPresetOff() : presetNumber == -1 ? new tsPresetOff() : new tsPreset(presetNumber);
        }
    };

    /// <summary>
    /// Inherits the empty tsPresetOff, so an instance fits the tsAction.parameters property typed
    /// as the base class.
    /// </summary>
    public class tsPreset : tsPresetOff
    {
        private int _preset;

        public int preset
        {
            get { return _preset; }
            set { _preset = value; }
        }
    
        public tsPreset(int presetNumber)
        {
            preset = presetNumber;
        }
    }
    
    /// <summary>
    /// Has no members, so as params it serializes to an empty JSON object.
    /// </summary>
    public class tsPresetOff
    {
    }

    public class tsTrigger
    {
        private string _type;
        private tsAction _data;

        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
    
        public tsAction data
        {
            get { return _data; }
            set { _data = value; }
        }
    
        public tsTrigger(string actionName, int presetNumber = -1)
        {
            type = "MESSAGE_RECEIVED";
            data = new tsAction(actionName, presetNumber);
        }
    };

    public class ttAction
    {
        private string _type;
        private ttTemperature _parameters;

        /// <summary>
        /// The getter and setter use the _type field, but the property name "action" is what
        /// becomes the JSON key.
        /// </summary>
        public string action
        {
            get { return _type; }
            set { _type = value; }
        }
        [JsonProperty("params")]
        public ttTemperature parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public ttAction(int tempNumber)
        {
            action = "set_temperature";
            parameters = new ttTemperature(tempNumber);
        }
    };

    public class ttTemperature
    {
        private int _parameters;

        public int target_temperature
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public ttTemperature(int tempNumber)
        {
            target_temperature = tempNumber;
        }
    }
    
    public class ttTrigger
    {
        private string _type;
        private ttAction _data;

        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
    
        public ttAction data
        {
            get { return _data; }
            set { _data = value; }
        }
    
        public ttTrigger(int tempNumber)
        {
            type = "MESSAGE_RECEIVED";
            data = new ttAction(tempNumber);
        }
    };
}
