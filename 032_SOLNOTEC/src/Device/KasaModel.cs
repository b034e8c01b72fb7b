using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SOLNOTEC.Device
{
    /// <summary>A catalogue entry: the model's key, its kind, and a bulb's lowest and highest colour temperature.</summary>
    public class KasaModel
    {
        public string Key { get; }
        public KasaModelType Model { get; }
        public int KLow { get; }
        public int KHigh { get; }

        public KasaModel(string key, KasaModelType type, int kLow, int kHigh)
        {
            Key = key;
            Model = type;
            KLow = kLow;
            KHigh = kHigh;
        }
    }

    /// <summary>
    /// A device's answer to get_sysinfo on the LAN, kept as JSON until its kind is known, then read as an outlet,
    /// switch or light.
    /// </summary>
    public class KasaJSONGetInfo
    {
        public JObject system { get; set; }

        public T As<T>() { return new JObject { ["system"] = system }.ToObject<T>(); }
    }

    /// <summary>A light strip's answer to set_light_state.</summary>
    public class KasaJSpLightStripResponse
    {
        [JsonProperty("smartlife.iot.lightStrip")]
        public KasaJSLSLS sils { get; set; }
    }
}
