using System.Collections.Generic;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.HomeAssistant
{
    /// <summary>
    /// One Home Assistant entity as CPLLCHA keeps it: its states, its place under a parent and how it takes a new
    /// state. ID and Name come from SOLNOTECBaseDevice on every implementer.
    /// </summary>
    public interface IHAEntityState
    {
        string ID { get; }
        string Name { get; }
        IHAEntityState Parent { get; set; }
        CPLLCHA Owner { get; set; }
        string Domain { get; set; }
        string Key { get; set; }
        HAStates State { get; set; }
        CPLLCHAState Prior { get; set; }
        CPLLCHAState Current { get; set; }
        bool Active { get; set; }
        bool Changed { get; set; }
        bool Subordinate { get; set; }
        Dictionary<string, IHAEntityState> SubStates { get; set; }
        void ManageState(IHAEntityState entity);
        SOLNOTECBaseDevice establishObject(CPLLCHAState state);
    }

    /// <summary>
    /// Entity states as Home Assistant writes them (HAExtract.getState parses the state text into these names).
    /// </summary>
    public enum HAStates
    {
        unknown, unavailable, on, off, open, closed, opening, closing, stopped, @true, @false,
        locked, locking, unlocked, unlocking, jammed, home, not_home, above_horizon, below_horizon,
        idle, playing, paused, standby, active
    }

    /// <summary>
    /// The classes CreateDomainObject builds for a domain; a domain without a class here builds nothing.
    /// </summary>
    public static class HAObjects
    {
        public const string Cover = "HACover";
        public const string Switch = "HASwitch";
        public const string Outlet = "HAOutlet";
        public const string Sensor = "HASensor";
        public const string Fan = "HAFan";
        public const string Scene = "HAScene";
        public const string Light = "HALight";
        public const string BinarySensor = "HABinarySensor";
        public const string Select = "HASelect";
        public const string Lock = "HALock";
        public const string Script = "HAScript";
        public const string Boolean = "HAInputBoolean";
        public const string Person = "HAPerson";
        public const string Zone = "HAZone";
        public const string Sun = "HASun";
        public const string Button = "HAButton";
    }

    /// <summary>Home Assistant's cover device classes.</summary>
    public enum HACoverTypes
    {
        unknown, awning, blind, curtain, damper, door, garage, gate, shade, shutter, window
    }

    /// <summary>A service domain the server offers.</summary>
    public class HAService
    {
        public string Domain { get; set; }
        public bool Implemented { get; set; }
    }

    /// <summary>
    /// The body of a service call: the entity it acts on; subclasses add the service's fields.
    /// </summary>
    public class CPLLCHApostState
    {
        public CPLLCHApostState(IHAEntityState device)
        {
            entity_id = device.ID;
        }
        public string entity_id { get; set; }
        public override string ToString()
        {
            return entity_id;
        }
    }

    /// <summary>The API check's answer ({"message": "API running."}).</summary>
    public class CPLLCHAgetAPI
    {
        public string message { get; set; }
    }

    /// <summary>The server's configuration (GET api/config).</summary>
    public class CPLLCHAConfig
    {
        public string location_name { get; set; }
        public string version { get; set; }
        public string time_zone { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public Dictionary<string, string> unit_system { get; set; }
        public List<string> components { get; set; }
    }

    /// <summary>A template to render (POST api/template).</summary>
    public class CPLLCHApostTemplate
    {
        public string template { get; set; }
    }

    /// <summary>One entity of a domain, as the domain template lists it.</summary>
    public class CPLLCHAgetDevices
    {
        public string id { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
    }

    /// <summary>A websocket request without fields.</summary>
    public class CPLLCHAfetchWS
    {
        public int id { get; set; }
        public string type { get; set; }
    }

    /// <summary>The head of every websocket message.</summary>
    public class CPLLCHAWSResponse
    {
        public int id { get; set; }
        public string type { get; set; }
    }

    /// <summary>A state_changed event.</summary>
    public class CPLLCHSWSEvent
    {
        public string event_type { get; set; }
        public CPLLCHSWSEventData data { get; set; }
        public string origin { get; set; }
        public string time_fired { get; set; }
        public CPLLCHAContext context { get; set; }
    }

    /// <summary>The data of a state_changed event.</summary>
    public class CPLLCHSWSEventData
    {
        public string entity_id { get; set; }
        public CPLLCHAState old_state { get; set; }
        public CPLLCHAState new_state { get; set; }
    }

    /// <summary>The context of a state.</summary>
    public class CPLLCHAContext
    {
        public string id { get; set; }
        public string parent_id { get; set; }
        public string user_id { get; set; }
    }

    /// <summary>One field of a service.</summary>
    public class CPLLCHAField
    {
        public string name { get; set; }
        public string description { get; set; }
        public object example { get; set; }
        public bool required { get; set; }
    }
}
