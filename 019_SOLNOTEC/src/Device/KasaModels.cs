/*
 * Defines the data shapes that Newtonsoft.Json reads from Kasa device replies: system information
 * for outlets, switches and lights, and the short replies to relay and light-state commands. Most
 * classes nest one level of the reply, as in system, then get_sysinfo, then the device fields.
 * Properties are named after the JSON keys so the serializer binds them by name. The two dotted
 * service keys need JsonProperty because a C# identifier cannot contain dots. Keys absent from a
 * reply leave the property at its default: 0 for ints and null for strings and objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Crestron.SimplSharp;

using SOLNOTEC.Support;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// Outlet system information; unlike the switch and light forms, it carries a children list and
    /// child_num alongside relay_state.
    /// </summary>
    public class KasaJSgSIOutlet
    {
        public string sw_ver { get; set; }
        public string hw_ver { get; set; }
        public string model { get; set; }
        public string deviceId { get; set; }
        public string oemId { get; set; }
        public string hwId { get; set; }
        public int    rssi { get; set; }
        public int    longitude_i { get; set; }
        public int    latitude_i { get; set; }
        public string alias { get; set; }
        public string status { get; set; }
        public string mic_type { get; set; }
        public string feature { get; set; }
        public string mac { get; set; }
        public int    updating { get; set; }
        public int    led_off { get; set; }
        /// <summary>
        /// Stays null when the reply has no children key.
        /// </summary>
        public List<KasaJSgCh>   children { get; set; }
        public int    child_num { get; set; }
        public int    ntc_state { get; set; }
        public int    err_code { get; set; }
        public int    relay_state { get; set; }
    }

    /// <summary>
    /// One child entry of an outlet, each with its own id, state, alias and on_time.
    /// </summary>
    public class KasaJSgCh
    {
        public string id { get; set; }
        public int    state { get; set; }
        public string alias { get; set; }
        public int    on_time { get; set; }
        public KasaJSgNA next_action { get; set; }
    }
    /// <summary>
    /// Wraps the next_action object; type is its only bound field.
    /// </summary>
    public class KasaJSgNA
    {
        public int type { get; set; }
    }

    /// <summary>
    /// Top of a switch get_sysinfo reply, read as system, then get_sysinfo.
    /// </summary>
    public class KasaJSgSwitch
    {
        public KasaJSgSSys system { get; set; }
    } 
    public class KasaJSgSSys
    {
        public KasaJSgSISwitch get_sysinfo { get; set; }
    } 
    /// <summary>
    /// Switch system information; besides relay_state it carries brightness, on_time and
    /// next_action.
    /// </summary>
    public class KasaJSgSISwitch
    {
        public string sw_ver { get; set; }
        public string hw_ver { get; set; }
        public string model { get; set; }
        public string deviceId { get; set; }
        public string oemId { get; set; }
        public string hwId { get; set; }
        public int    rssi { get; set; }
        public int    longitude_i { get; set; }
        public int    latitude_i { get; set; }
        public string alias { get; set; }
        public string status { get; set; }
        public string obd_src { get; set; }
        public string mic_type { get; set; }
        public string feature { get; set; }
        public string mac { get; set; }
        public int    updating { get; set; }
        public int    led_off { get; set; }
        public int    relay_state { get; set; }
        public int    brightness { get; set; }
        public int    on_time { get; set; }
        public string icon_hash { get; set; }
        public string dev_name { get; set; }
        public string active_mode { get; set; }
        public KasaJSgNA next_action { get; set; }
        public int    err_code { get; set; }
    }


    /// <summary>
    /// Top of a light get_sysinfo reply, read as system, then get_sysinfo.
    /// </summary>
    public class KasaJSgLight
    {
        public KasaJSgLSys system { get; set; }
    } 
    public class KasaJSgLSys
    {
        public KasaJSgSILight get_sysinfo { get; set; }
    } 
    /// <summary>
    /// Light system information; the current lamp values sit in light_state, and capability flags
    /// such as is_color are ints, not booleans.
    /// </summary>
    public class KasaJSgSILight
    {
        public string sw_ver { get; set; }
        public string hw_ver { get; set; }
        public string model { get; set; }
        public string deviceId { get; set; }
        public string oemId { get; set; }
        public string hwId { get; set; }
        public int    rssi { get; set; }
        public int    longitude_i { get; set; }
        public int    latitude_i { get; set; }
        public string alias { get; set; }
        public string status { get; set; }
        public string obd_src { get; set; }
        public string description { get; set; }
        public string mic_type { get; set; }
        public string mic_mac { get; set; }
        public string dev_state { get; set; }
        public Boolean is_factory { get; set; }
        public string disco_ver { get; set; }
        public KasaJSCP control_protocols { get; set; }
        public string active_mode { get; set; }
        public int    is_dimmable { get; set; }
        public int    is_color { get; set; }
        public int    is_variable_color_temp { get; set; }
        public string LEF { get; set; }
        public int    length { get; set; }
        public KasaJSLS light_state { get; set; }
        public KasaJSLES lihging_effect_state { get; set; }
        /// <summary>
        /// One entry per preferred state, each identified by index.
        /// </summary>
        public List<KasaJSPS> preferred_state { get; set; }
        public int    err_code { get; set; }
    }

    /// <summary>
    /// Name and version of a control protocol reported by a light.
    /// </summary>
    public class KasaJSCP
    {
        public string name { get; set; }
        public string version { get; set; }
    }

    /// <summary>
    /// Current light values; on_off is an int, and mode, hue, saturation, color_temp and brightness
    /// sit alongside it.
    /// </summary>
    public class KasaJSLS
    {
        public int    on_off { get; set; }
        public string mode { get; set; }
        public int    hue { get; set; }
        public int    saturation { get; set; }
        public int    color_temp { get; set; }
        public int    brightness { get; set; }
    }

    /// <summary>
    /// Lighting effect state reported by a light, with its own enable flag and brightness.
    /// </summary>
    public class KasaJSLES
    {
        public int    enable { get; set; }
        public string name { get; set; }
        public int    custom { get; set; }
        public string id { get; set; }
        public int    brightness { get; set; }
    }

    public class KasaJSPS
    {
        public int index { get; set; }
        public int hue { get; set; }
        public int saturation { get; set; }
        public int color_temp { get; set; }
        public int brightness { get; set; }
    }

    /// <summary>
    /// Reply to an outlet relay command, read as system, then set_relay_state, then err_code.
    /// </summary>
    public class KasaJSpOutletResponse 
    {
        public KasaJSSystem system { get; set; }
    }
    public class KasaJSSetRelayState
    {
        public int    err_code { get; set; }
    }
    /// <summary>
    /// Shared by the outlet and switch replies, so both read err_code the same way.
    /// </summary>
    public class KasaJSSystem
    {
        public KasaJSSetRelayState set_relay_state { get; set; }
    }


    /// <summary>
    /// Has the same shape as the outlet reply.
    /// </summary>
    public class KasaJSpSwitchResponse
    {
        public KasaJSSystem system { get; set; }
    } 

    /// <summary>
    /// Reply to a light-state command; whichever of the two keys is absent from the reply leaves
    /// its property null.
    /// </summary>
    public class KasaJSpLightResponse 
    {
        /// <summary>
        /// JsonProperty maps the dotted key, which cannot be written as a C# property name.
        /// </summary>
        [JsonProperty("smartlife.iot.smartbulb.lightingservice")]
        public KasaJSSBLS    smartlifeiotsmartbulblightingservice  { get; set; }
        /// <summary>
        /// A light strip's reply to set_light_state.
        /// </summary>
        [JsonProperty("smartlife.iot.lightStrip")]
        public KasaJSLSLS    smartlifeiotlightStrip  { get; set; }
    }

    public class KasaJSLSLS
    {
        public KasaJSTRLS set_light_state { get; set; }
    }

    /// <summary>
    /// Bulb reply wrapper holding transition_light_state.
    /// </summary>
    public class KasaJSSBLS
    {
        public KasaJSTRLS transition_light_state { get; set; }
    }


    /// <summary>
    /// Light state echoed back after a command, with err_code for the result; the bulb and strip
    /// replies both use it.
    /// </summary>
    public class KasaJSTRLS
    {
        public int    on_off { get; set; }
        public string mode { get; set; }
        public int    brightness { get; set; }
        public int    hue { get; set; }
        public int    saturation { get; set; }
        public int    color_temp { get; set; }
        public int    err_code { get; set; }
    }
}
