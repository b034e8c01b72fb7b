/*
 * Holds sensor options; display_precision is object, so it takes null or a number.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEWSSensor
    {
        public CPLLCHAEWSSensor()
        {

        }
        public object display_precision { get; set; }
    }
}
