/*
 * Holds a sensor's suggested_unit_of_measurement option as plain text.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEWSSensorP
    {
        public CPLLCHAEWSSensorP()
        {

        }
        public string suggested_unit_of_measurement { get; set; }
    }
}
