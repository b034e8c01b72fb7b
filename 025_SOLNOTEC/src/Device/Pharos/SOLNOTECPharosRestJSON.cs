/*
 * Plain data classes whose lowercase property names match the JSON fields of the Pharos REST API.
 * The get classes are filled from responses that SOLNOTECPharos reads, and the post classes are
 * sent as request bodies. Each wrapper class, such as the controllers or scenes one, holds the
 * single list that one endpoint returns.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Device.Pharos
{



    /// <summary>
    /// Read by getSystem only to confirm that the controller answers; the memory and storage values
    /// are typed as strings.
    /// </summary>
    public class PharosJSONgetSystem
    {
        public String hardware_type { get; set; }
        public Int32 channel_capacity { get; set; }
        public String serial_number { get; set; }
        public String memory_total { get; set; }
        public String memory_used { get; set; }
        public String memory_free { get; set; }
        public String storage_size { get; set; }
        public String bootloader_version { get; set; }
        public String firmware_version { get; set; }
        public String reset_reason { get; set; }
        public String last_boot_time { get; set; }
        public String ip_address { get; set; }
        public String subnet_mask { get; set; }
        public String broadcast_address { get; set; }
        public String default_gateway { get; set; }
    }

    /// <summary>
    /// getControllers takes the name from the first element of this list.
    /// </summary>
    public class PharosJSONgetControllers
    {
        public List<PharosJSONgetController> controllers { get; set; }
    }

    public class PharosJSONgetController
    {
        public Int32 num { get; set; }
        public String type { get; set; }
        public String name { get; set; }
        public String serial { get; set; }
        public String ip_address { get; set; }
        public Boolean online { get; set; }
        public Boolean is_network_primary { get; set; }
    }

    public class PharosJSONgetTimelines
    {
        public List<PharosJSONgetTimeline> timelines { get; set; }
    }

    /// <summary>
    /// Declares no members, so custom_properties keeps none of that object's fields.
    /// </summary>
    public class PharosJSONgetTimelinesCP
    {
   

    }

    /// <summary>
    /// Only num and name are copied into Timeline; the other fields are not used by SOLNOTECPharos.
    /// </summary>
    public class PharosJSONgetTimeline
    {
        public Int32 num { get; set; }
        public String name { get; set; }
        public String group { get; set; }
        public Int32 length { get; set; }
        public String source_bus { get; set; }
        public String timecode_format { get; set; }
        public Int32 audio_band { get; set; }
        public String audio_channel { get; set; }
        public Boolean audio_peak { get; set; }
        public Int32 time_offset { get; set; }
        public String state { get; set; }
        public Boolean onstage { get; set; }
        public Int32 position { get; set; }
        public String priority { get; set; }
        public PharosJSONgetTimelinesCP custom_properties { get; set; }
    }

    /// <summary>
    /// Body for timeline posts; SOLNOTECPharos sets action to start, release, pause or resume.
    /// </summary>
    public class PharosJSONpostTimeline
    {
        public String action { get; set; }
        public Int32 num { get; set; }
    }

    /// <summary>
    /// Carries an action with no number, for requests that apply to every timeline.
    /// </summary>
    public class PharosJSONpostTimelineAll
    {
        public String action { get; set; }
    }

    public class PharosJSONgetScenes
    {
        public List<PharosJSONgetScene> scenes { get; set; }
    }

    /// <summary>
    /// num identifies the scene in posts; a missing or empty name makes getScenes skip the scene.
    /// </summary>
    public class PharosJSONgetScene
    {
        public String name { get; set; }
        public Int32 num { get; set; }
        public String state { get; set; }
        public Boolean onstage { get; set; }
    }

    /// <summary>
    /// SOLNOTECPharos sets action to start or release.
    /// </summary>
    public class PharosJSONpostScene
    {
        public String action { get; set; }
        public Int32 num { get; set; }
    }

    /// <summary>
    /// Fetched by getGroups but not copied into any list.
    /// </summary>
    public class PharosJSONgetGroups
    {
        public List<PharosJSONgetGroup> groups { get; set; }
    }

    public class PharosJSONgetGroup
    {
        public Int32 num { get; set; }
        public String name { get; set; }
        public Int32 level { get; set; }
    }

    /// <summary>
    /// Same action and num shape as the other post bodies, for a group.
    /// </summary>
    public class PharosJSONpostGroup
    {
        public String action { get; set; }
        public Int32 num { get; set; }
    }




}
