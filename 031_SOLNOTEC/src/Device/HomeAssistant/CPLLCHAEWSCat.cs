/*
 * Stands for an entity's categories object, but declares no keys to bind.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEWSCat
    {
        public CPLLCHAEWSCat()
        {

        }
    }
}
