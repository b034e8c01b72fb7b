/*
 * Plain data classes that Newtonsoft.Json fills from the water-shutoff cloud's JSON, or writes out
 * as JSON. FbyMgetDevice is the root of a device record and reaches the nested status, threshold,
 * telemetry and health-test objects through its properties. FbyMsetValue and FbyMTarget nest a
 * single target string. The classes hold no logic and no shared state. Newtonsoft binds by
 * property name, ignoring case when reading, so each name must match its JSON key. Under default
 * settings a missing key leaves the .NET default (false, 0, null or DateTime.MinValue), and a JSON
 * key with no matching property is dropped without error.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Crestron.SimplSharp;

namespace SOLNOTEC.Device.FlobyBelratia {
    /// <summary>
    /// Pairs one location id with its role strings. If the JSON omits roles, the list stays null
    /// rather than empty, so code that iterates it must check for null first.
    /// </summary>
    public class FbyMLocRole {
        public string locationId { get; set; }
        public List<string> roles { get; set; }         //["ref.role.rw"]
    }
    
    /// <summary>
    /// Same shape as FbyMLocRole but keyed by account. An empty JSON array gives an empty list, and
    /// a missing key gives null.
    /// </summary>
    public class FbyMAcctRole {
        public string accountId { get; set; }
        public List<string> roles { get; set; }         //["ref.role.rw"]
    }
    
    /// <summary>
    /// Root of one device record. Each nested section is its own class, so a section missing from
    /// the JSON leaves that property null, and a chained read such as telemetry.Current.psi then
    /// throws NullReferenceException.
    /// </summary>
    public class FbyMgetDevice {
        public bool isConnected { get; set; }  //false
        public string fwVersion { get; set; }  //"v1.78.16"
        /// <summary>
        /// Under Newtonsoft's default date handling, an ISO 8601 string ending in Z loads as a
        /// DateTime whose Kind is Utc. A JSON null here throws, because DateTime is not nullable.
        /// </summary>
        public DateTime lastHeardFromTime { get; set; } //"2020-04-04T04:58:41.000Z"
        public FbyMFwProperties fwProperties { get; set; }
        public string id { get; set; }
        public string macAddress { get; set; }    //null
        public string nickname { get; set; }   //"Main Drain"
        public bool isPaired { get; set; }     //true
        public string deviceModel { get; set; }   //"flo"
        public string deviceType { get; set; }   //"flo_device_075_v2"
        public string irrigationType { get; set; } //"standardIrrigation"
        public FbyMSystemMode systemMode { get; set; }
        public FbyMValve valve { get; set; }
        public FbyMInstallStatus installStatus { get; set; }
        public FbyMLearning learning { get; set; }
        public FbyMNotifications notifications { get; set; }
        public FbyMHardwareThresholds hardwareThresholds { get; set; }
        public FbyMConnectivity connectivity { get; set; }
        public FbyMTelemetry telemetry { get; set; }
        public FbyMHealthTest healthTest { get; set; }
        public FbyMShutoff shutoff { get; set; }
        /// <summary>
        /// Elements are untyped: a JSON object element arrives as a Newtonsoft JObject and a plain
        /// number or string arrives as its CLR value, so a reader must cast or call ToObject.
        /// </summary>
        public List<Object> actionRules { get; set; }              //[]
        public FbyMLocation location { get; set; }
    }
    
    /// <summary>
    /// Flat bag whose snake_case property names must equal the firmware keys exactly, so renaming
    /// one without a JsonProperty attribute silently stops it loading. Types follow the sample
    /// values: int for whole numbers, double where a fractional value appears. A JSON integer above
    /// 2147483647 cannot load into an int property and throws.
    /// </summary>
    public class FbyMFwProperties {
        public bool alarm_away_high_flow_rate_shut_off_enabled { get; set; }  //true
        public bool alarm_away_high_water_use_shut_off_enabled { get; set; }  //true
        public bool alarm_away_long_flow_event_shut_off_enabled { get; set; } //true
        public bool alarm_away_v2_shut_off_enabled { get; set; }      //true
        /// <summary>
        /// The three home alarm kinds each pair an enabled flag with a deferment int. The away
        /// kinds above carry only enabled flags.
        /// </summary>
        public int alarm_home_high_flow_rate_shut_off_deferment { get; set; } //45
        public bool alarm_home_high_flow_rate_shut_off_enabled { get; set; }  //true
        public int alarm_home_high_water_use_shut_off_deferment { get; set; } //360
        public bool alarm_home_high_water_use_shut_off_enabled { get; set; }  //true
        public int alarm_home_long_flow_event_shut_off_deferment { get; set; } //3600
        public bool alarm_home_long_flow_event_shut_off_enabled { get; set; } //true
        public bool alarm_shut_off_enabled { get; set; }      //false
        public string alarm_shutoff_id { get; set; }       //null
        public int alarm_shutoff_time_epoch_sec { get; set; }          //0
        public bool alarm_snooze_enabled { get; set; }        //false
        public int alarm_suppress_duplicate_duration { get; set; }     //0
        public bool alarm_suppress_until_event_end { get; set; }      //false
        public int device_data_free_mb { get; set; }               //29
        public int device_data_mb { get; set; }                    //43
        public bool device_installed { get; set; }            //true
        public int device_mem_available_kb { get; set; }           //62988
        public int device_rootfs_free_kb { get; set; }             //95024
        /// <summary>
        /// Epoch seconds held as int. The sample 1586005200 is below the int limit of 2147483647,
        /// so it loads without overflow.
        /// </summary>
        public int device_timestamp { get; set; }                  //1586005200
        public int device_uptime_sec { get; set; }                 //2230896
        public string feature_mode { get; set; }           //"prod"
        public bool flodetect_post_enabled { get; set; }      //true
        public int flodetect_post_frequency { get; set; }              //86400
        public int flodetect_storage_days { get; set; }                //2
        public string flosense_action { get; set; }        //"run"
        public string flosense_deployment_result { get; set; } //"success"
        public string flosense_link { get; set; }          //"flosense-flolev-1.13.13-hw01/hw01:flosense-flolev-refdata-1.13.13-hw01/hw01"
        public bool flosense_shut_off_enabled { get; set; }   //true
        public int flosense_shut_off_level { get; set; }               //2
        public string flosense_state { get; set; }         //"operating"
        public string flosense_version_app { get; set; }   //"v1.16.5"
        public string flosense_version_model { get; set; } //"v1.13.13"
        public string fw_ver { get; set; }                 //"v1.78.16"
        public string fw_ver_a { get; set; }               //"kernel:v1.0.4 bootloader:v1.0.1 rootfs:v1.69.5"
        public string fw_ver_b { get; set; }               //""
        public int heartbeat_frequency { get; set; }               //300
        public int ht_attempt_interval { get; set; }               //900
        public double ht_check_window_max_pressure_decay_limit { get; set; }  //1.2
        public int ht_check_window_width { get; set; }                 //30
        public bool ht_ignore_flow_checking { get; set; }     //false
        public int ht_max_open_closed_pressure_decay_pct_limit { get; set; }  //5
        public int ht_max_pressure_growth_limit { get; set; }          //12
        public int ht_max_pressure_growth_pct_limit { get; set; }      //2
        public int ht_max_valve_closures_per_24h { get; set; }         //15
        public int ht_min_computable_point_limit { get; set; }         //600
        public int ht_min_pressure_limit { get; set; }                 //40
        public double ht_min_r_squared_limit { get; set; }                //0.2
        public double ht_min_slope_limit { get; set; }                    //-0.1
        /// <summary>
        /// Phases 1 to 4 each carry a time index and two decay limits. The sample indexes run 0,
        /// 180, 480 and 900, with limits that are negative or zero. int holds negative values, so
        /// those load unchanged. Phase 4's absolute limit is declared double and accepts a
        /// fractional value.
        /// </summary>
        public int ht_phase_1_max_pressure_decay_limit { get; set; }   //-12
        public int ht_phase_1_max_pressure_decay_pct_limit { get; set; } //-6
        public int ht_phase_1_time_index { get; set; }                 //0
        public int ht_phase_2_max_pressure_decay_limit { get; set; }   //-6
        public int ht_phase_2_max_pressure_decay_pct_limit { get; set; } //-4
        public int ht_phase_2_time_index { get; set; }                 //180
        public int ht_phase_3_max_pressure_decay_limit { get; set; }   //-6
        public int ht_phase_3_max_pressure_decay_pct_limit { get; set; } //-2
        public int ht_phase_3_time_index { get; set; }                 //480
        public double ht_phase_4_max_pressure_decay_limit { get; set; }   //0
        public int ht_phase_4_max_pressure_decay_pct_limit { get; set; } //0
        public int ht_phase_4_time_index { get; set; }                 //900
        public int ht_pre_delay { get; set; }                      //60
        public int ht_recent_flow_event_cool_down { get; set; }        //1800
        public int ht_retry_on_fail_interval { get; set; }             //90
        /// <summary>
        /// The scheduler times are kept as text rather than TimeSpan, so no format check happens on
        /// load, and comparing two of them compares strings, not times.
        /// </summary>
        public string ht_scheduler_end { get; set; }       //"08:00"
        public string ht_scheduler_start { get; set; }     //"04:00"
        public string ht_scheduler_ultima_allotted_time_1 { get; set; } //"04:00"
        public string ht_scheduler_ultima_allotted_time_2 { get; set; } //"05:30"
        public string ht_scheduler_ultima_allotted_time_3 { get; set; } //"07:00"
        public int ht_times_per_day { get; set; }                      //3
        /// <summary>
        /// This is a running byte counter, so it grows over time. It is declared long so that it
        /// still loads once it passes the int range noted on alarm_shutoff_time_epoch_sec.
        /// </summary>
        public long log_bytes_sent { get; set; }                    //453321740
        public bool log_enabled { get; set; }                 //true
        public int log_frequency { get; set; }                         //60
        public bool log_send { get; set; }                    //true
        public bool mender_check { get; set; }                //false
        public string mender_host { get; set; }            //null
        public string mender_parts_link { get; set; }      //null
        public int mender_ping_delay { get; set; }                     //3600
        public string mender_signature { get; set; }       //null
        public int motor_delay_close { get; set; }                     //0
        public int motor_delay_open { get; set; }                      //0
        public int motor_retry_count { get; set; }                     //10
        public int motor_timeout { get; set; }                         //10
        public string mqtt_host { get; set; }              //"mqtt.flosense.flocloud.co"
        public int mqtt_port { get; set; }                             //1883
        public int pes_away_max_duration { get; set; }                 //3600
        public int pes_away_max_pressure { get; set; }                 //100
        public int pes_away_max_temperature { get; set; }              //140
        public int pes_away_max_volume { get; set; }                   //10
        public int pes_away_min_pressure { get; set; }                 //10
        public int pes_away_min_pressure_duration { get; set; }        //300
        public int pes_away_min_temperature { get; set; }              //32
        public int pes_away_min_temperature_duration { get; set; }     //14400
        public int pes_away_v1_high_flow_rate { get; set; }            //3
        public int pes_away_v1_high_flow_rate_duration { get; set; }   //240
        public double pes_away_v2_high_flow_rate { get; set; }            //0.5
        public int pes_away_v2_high_flow_rate_duration { get; set; }   //240
        public int pes_home_high_flow_rate { get; set; }               //10
        public int pes_home_high_flow_rate_duration { get; set; }      //240
        public int pes_home_max_duration { get; set; }                 //360
        public int pes_home_max_pressure { get; set; }                 //100
        public int pes_home_max_temperature { get; set; }              //140
        public int pes_home_max_volume { get; set; }                   //480
        public int pes_home_min_pressure { get; set; }                 //10
        public int pes_home_min_pressure_duration { get; set; }        //0
        public int pes_home_min_pressure_resolve { get; set; }         //40
        public int pes_home_min_pressure_resolve_duration { get; set; } //28800
        public int pes_home_min_temperature { get; set; }              //32
        public int pes_home_min_temperature_duration { get; set; }     //14400
        public int pes_home_min_temperature_resolve { get; set; }      //30
        public int pes_home_min_temperature_resolve_duration { get; set; } //7200
        public int pes_max_pressure_under_pt_state_tcorrection { get; set; } //100
        public int pes_min_pressure_under_pt_state_tcorrection { get; set; } //35
        public int pes_moderately_high_pressure { get; set; }          //65
        public int pes_moderately_high_pressure_count { get; set; }    //3
        public int pes_moderately_high_pressure_delay { get; set; }    //220
        public int pes_moderately_high_pressure_period { get; set; }   //7200
        public string player_action { get; set; }          //"pressure-sensor"
        public int player_flow { get; set; }                           //1500
        public int player_min_pressure { get; set; }                   //35
        public int player_pressure { get; set; }                       //36
        public int player_temperature { get; set; }                    //16000
        public int power_downtime_last_24h { get; set; }               //0
        public int power_downtime_last_7days { get; set; }             //0
        public int power_downtime_last_reboot { get; set; }            //0
        public string pt_state { get; set; }               //"wait-pt-power"
        public int reboot_count { get; set; }                          //128
        public int reboot_count_7days { get; set; }                    //2
        public string reboot_reason { get; set; }          //"normal"
        public string s3_bucket_host { get; set; }         //"flo.s3.flocloud.co"
        public string serial_number { get; set; }
        /// <summary>
        /// A numeric mode kept inside the firmware properties, separate from
        /// FbyMgetDevice.systemMode, which is an object. Nothing here keeps the two in step.
        /// </summary>
        public int system_mode { get; set; }                           //2
        public string tag { get; set; }                    //"system-set-mode-home"
        public bool telemetry_batched_enabled { get; set; }   //true
        public bool telemetry_batched_hf_enabled { get; set; } //false
        public int telemetry_batched_hf_interval { get; set; } //60
        public int telemetry_batched_hf_poll_rate { get; set; } //1500
        public int telemetry_batched_interval { get; set; }            //120
        public int telemetry_batched_pending_storage { get; set; }     //0
        public int telemetry_batched_sent_storage { get; set; }        //360000
        public int telemetry_flow_rate { get; set; }                   //0
        public double telemetry_pressure { get; set; }                    //69.762794
        public int telemetry_realtime_change_gpm { get; set; }         //1
        public int telemetry_realtime_change_psi { get; set; }         //0
        public bool telemetry_realtime_enabled { get; set; }  //true
        public int telemetry_realtime_interval { get; set; }           //1
        public int telemetry_realtime_packet_uptime { get; set; }      //132412
        /// <summary>
        /// Declared long, unlike the other epoch-style fields here, so it accepts values past the
        /// int limit.
        /// </summary>
        public long telemetry_realtime_session_last_epoch { get; set; }       //0
        public int telemetry_realtime_sessions_7days { get; set; }     //0
        public int telemetry_realtime_timeout { get; set; }            //2000
        public int telemetry_temperature { get; set; }                 //16
        public int valve_actuation_count { get; set; }                 //5860
        public int valve_actuation_timeout_count { get; set; }         //0
        /// <summary>
        /// A numeric valve state, independent of the text target and lastKnown in FbyMValve. Both
        /// can be present in one record with no cross-check.
        /// </summary>
        public int valve_state { get; set; }                           //1
        public bool vpn_enabled { get; set; }                 //true
        public string vpn_ip { get; set; }
        public bool water_event_enabled { get; set; }         //true
        public int water_event_min_duration { get; set; }              //30
        public double water_event_min_gallons { get; set; }            //0.1
        public int wifi_bytes_received { get; set; }               //554381
        public int wifi_bytes_sent { get; set; }                   //989871
        public int wifi_disconnections { get; set; }               //129
        public int wifi_rssi { get; set; }                         //-48
        public string wifi_sta_country { get; set; }       //"US"
        public string wifi_sta_enc { get; set; }           //"wpa2-psk"
        public string wifi_sta_ip { get; set; }
        public string wifi_sta_ssid { get; set; }
        public int zit_auto_count { get; set; }                    //6
        public int zit_manual_count { get; set; }                  //1
    }
    
    /// <summary>
    /// Both values are free strings with no enum behind them, so any text the cloud sends is kept.
    /// Comparing them with == is ordinal and case-sensitive, so "Open" does not equal "open".
    /// </summary>
    public class FbyMValve {
        public string target { get; set; }         //"open"
        public string lastKnown { get; set; }      //"open"
    }
    
    public class FbyMInstallStatus {
        public bool isInstalled { get; set; }  //true
    }

    public class FbyMLearning {
        public bool enabled { get; set; }      //false
    }

    public class FbyMNotifications {
        public FbyMPending pending { get; set; }
    }

    /// <summary>
    /// Holds one FbyMValues per unit, all with the same four-int shape. A unit absent from the JSON
    /// leaves its property null.
    /// </summary>
    public class FbyMHardwareThresholds {
        public FbyMValues gpm { get; set; }
        public FbyMValues psi { get; set; }
        public FbyMValues lpm { get; set; }
        public FbyMValues kPa { get; set; }
        public FbyMValues tempF { get; set; }
        public FbyMValues tempC { get; set; }
    }
    
    /// <summary>
    /// Stores whatever arrives. Nothing enforces okMin &lt;= okMax, or that the ok range sits
    /// inside minValue to maxValue.
    /// </summary>
    public class FbyMValues {
        public int okMin { get; set; }       //1
        public int okMax { get; set; }       //13
        public int minValue { get; set; }    //1
        public int maxValue { get; set; }    //13
    }

    /// <summary>
    /// rssi is a signed int, so negative sample values such as -51 load as they are.
    /// </summary>
    public class FbyMConnectivity {
        public int rssi { get; set; }                 //-51
        public string ssid { get; set; }
    }

    /// <summary>
    /// Current is capitalised, but Newtonsoft matches names case-insensitively when reading, so a
    /// lowercase "current" key still binds. Serialising writes the key as "Current".
    /// </summary>
    public class FbyMTelemetry {
        public FbyMCurrent Current { get; set; }
    }

    /// <summary>
    /// Latest reading. tempF is a whole number, so a fractional value in the JSON would not fit
    /// this int. gpm and psi keep decimals, for example 69.76.
    /// </summary>
    public class FbyMCurrent {
        public double gpm { get; set; }                  //0
        public double psi { get; set; }                //69.76
        public int tempF { get; set; }                //69
        /// <summary>
        /// Loads like lastHeardFromTime: a Z-suffixed string gives a Utc DateTime, and a JSON null
        /// throws.
        /// </summary>
        public DateTime updated { get; set; }       //"2020-04-04T04:59:00.000Z"
    }

    /// <summary>
    /// Config binds from a lowercase key for the same case-insensitive reason as Current.
    /// </summary>
    public class FbyMHealthTest {
        public FbyMConfig Config { get; set; }
    }

    /// <summary>
    /// start and end are plain strings, like the ht_scheduler pair in the firmware properties. The
    /// two copies are loaded separately and nothing links them.
    /// </summary>
    public class FbyMConfig {
        public bool enabled { get; set; }      //true
        public int timesPerDay { get; set; }           //3
        public string start { get; set; }      //"04:00"
        public string end { get; set; }        //"08:00"
    }

    public class FbyMShutoff {
        /// <summary>
        /// Binds only to a JSON key with this exact spelling, case aside. A key spelled differently
        /// is ignored, and the property stays DateTime.MinValue.
        /// </summary>
        public DateTime shceduledAt { get; set; }  //"1970-01-01T00:00:00.000Z"
    }

    /// <summary>
    /// Every member is a string, so isInternalAlarm holds the text "true" or "false", and status or
    /// severity hold a comma-joined set in one value, such as "OPEN,CLOSED". With default settings,
    /// an unset member serialises as null.
    /// </summary>
    public class fbyMgetAlertsParameters {
        public string isInternalAlarm { get; set; }   //true false
        public string locationId { get; set; }
        public string status { get; set; }            //"OPEN,CLOSED,REJECTED,ACKNOWLEDGED"
        public string severity { get; set; }          //"INFO,WARNING,CRITICAL"
    }
    
    public class FbyMgetAlerts {
    }

    public class FbyMNull {
    }

    public class FbyMgetValve {
    }
    
    /// <summary>
    /// With default settings and target set to "open", this serialises to
    /// {"valve":{"target":"open"}}. Leaving valve null writes "valve":null instead.
    /// </summary>
    public class FbyMsetValue {
        public FbyMTarget valve { get; set; }
    }
    
    /// <summary>
    /// Uses the same key name as FbyMValve.target but is its own class, with that one field only.
    /// </summary>
    public class FbyMTarget {
        public string target { get; set; }         //"open"
    }
}
