/*
 * Holds the should_expose flag from an entity's Alexa options block.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEWSAlexa
    {
        public CPLLCHAEWSAlexa()
        {

        }
        public bool should_expose { get; set; }
    }
}
