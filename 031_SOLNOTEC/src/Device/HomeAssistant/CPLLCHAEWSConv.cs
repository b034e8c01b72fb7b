/*
 * Holds the should_expose flag from an entity's conversation options block.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEWSConv
    {
        public CPLLCHAEWSConv()
        {

        }
        public bool should_expose { get; set; }
    }
}
