/*
 * Empty class with no members, so instances carry no data.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHApostService
    {
        public CPLLCHApostService()
        {

        }
    }
}
