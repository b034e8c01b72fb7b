using System.Linq;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Device.HomeAssistant
{
    public partial class HALight
    {
        /// <summary>
        /// True when the light's supported_color_modes attribute lists the mode given ("hs", "rgb", "color_temp", ...).
        /// </summary>
        public bool doesAttributeEqual(CPLLCHAState state, string mode)
        {
            if (state?.attributes == null || !state.attributes.TryGetValue("supported_color_modes", out var modes)) return false;
            return modes is JArray list && list.Any(m => (string)m == mode);
        }
    }
}
