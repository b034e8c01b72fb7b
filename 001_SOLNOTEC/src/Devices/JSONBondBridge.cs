/*
 * Data classes that Newtonsoft.Json fills from the bridge's JSON replies. Property names are kept
 * as the snake_case keys so that they bind by name without attributes; featgure_light is the only
 * property with an attribute. The device classes read the state classes in their Link methods,
 * turning integer flags into booleans by comparing them with 1. JSONBondBridgeProperties supplies
 * max_speed for the fan.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeToken
    {
        public int locked { get; set; }
        public int pin_attempts_left { get; set; }
        public string token { get; set; }
        public string nonce { get; set; }
        public string v1_nonce { get; set; }
        public string account_code { get; set; }
        public string v1_email { get; set; }
        public bool disable { get; set; }
    }

    public class JSONBondBridgeDevice
    {
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        /// <summary>
        /// A list of names, kept in the same order as the reply.
        /// </summary>
        public List<string> actions { get; set; }
    }

    public class JSONBondBridgeFanState
    {
        public int power { get; set; }
        public int speed { get; set; }
        public int direction { get; set; }
        public int light { get; set; }
        public int up_light { get; set; }
        public int down_light { get; set; }
        public int brightness { get; set; }
        public int up_light_brightness { get; set; }
        public int down_light_brightness { get; set; }
        /// <summary>
        /// breeze is an array; BondBridgeFan.Link reads only its first element and skips a null or
        /// empty array.
        /// </summary>
        public int[] breeze { get; set; }
    }

    public class JSONBondBridgeFirePlaceState
    {
        public int power { get; set; }
        public int light { get; set; }
        /// <summary>
        /// BondBridgeFirePlace maps the values 50 and 100 to levels 2 and 3, and any other value to
        /// level 1; fpfan_speed is mapped the same way.
        /// </summary>
        public int flame { get; set; }
        public int fpfan_power { get; set; }
        public int fpfan_speed { get; set; }
    }

    public class JSONBondBridgeGenericState
    {
        public int power { get; set; }
    }

    public class JSONBondBridgeBidetState
    {
        public int power { get; set; }
    }

    public class JSONBondBridgeLightState
    {
        public int power { get; set; }
        public int brightness { get; set; }
        public int counter1 { get; set; }
        public int counter2 { get; set; }
    }

    public class JSONBondBridgeShadesState
    {
        public int open { get; set; }
        /// <summary>
        /// BondBridgeShades reads only open, not position.
        /// </summary>
        public int position { get; set; }
    }

    public class JSONBondBridgeProperties
    {
        /// <summary>
        /// BondBridgeFan copies this into FanMaxSpeed, which is the upper bound for
        /// increaseFanSpeed.
        /// </summary>
        public int max_speed { get; set; }
        /// <summary>
        /// Spelled as it stands; the JsonProperty attribute binds it to the feature_light key.
        /// </summary>
        [JsonProperty("feature_light")]
        public Boolean featgure_light { get; set; }
        public Boolean feature_up_down_light { get; set; }
        public Boolean feature_brightness { get; set; }
        public int low_end_trim { get; set; }
        public int max_color_temp { get; set; }
        public int min_color_temp { get; set; }
        public Boolean feature_position { get; set; }
        public int course_time { get; set; }
        public Boolean trust_state { get; set; }
    }

    public class JSONBondBridgeCommand
    {
        public string name { get; set; }
        public string action { get; set; }
        /// <summary>
        /// Declared as object so that a number, string or nested JSON value can all deserialize
        /// into it.
        /// </summary>
        public object argument { get; set; }
        public string button_type { get; set; }
        public string category_name { get; set; }
        public string feedback { get; set; }
        public string icon { get; set; }
        public Boolean hidden { get; set; }
    }

    public class JSONBondBridgeActionCommands
    {
        /// <summary>
        /// The property named _ binds to a JSON key named "_"; the same name is used in the three
        /// classes that follow and in JSONBondBridgeActions.
        /// </summary>
        public string _ { get; set; }
    }

    public class JSONBondBridgeActionState
    {
        public string _ { get; set; }
    }

    public class JSONBondBridgeActionProperties
    {
        public string _ { get; set; }
    }

    public class JSONBondBridgeActionSkeds
    {
        public string _ { get; set; }
    }

    public class JSONBondBridgeActions
    {
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public List<string> actions { get; set; }
        public string _ { get; set; }
        /// <summary>
        /// Each of these four nested objects holds only its _ value.
        /// </summary>
        public JSONBondBridgeActionCommands commands { get; set; }
        public JSONBondBridgeActionState state { get; set; }
        public JSONBondBridgeActionProperties properties { get; set; }
        public JSONBondBridgeActionSkeds skeds { get; set; }

    }
};
