/*
 * Treats a Home Assistant input_boolean as an HAOutlet, changing only its service name and log
 * label.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class HAInputBoolean: HAOutlet
    {
        public HAInputBoolean(CPLLCHA owner):base(owner)
        {
            Object = "HAInputBoolean";
            Service = "input_boolean";
            useSaveState = false;
        }
    }
}
