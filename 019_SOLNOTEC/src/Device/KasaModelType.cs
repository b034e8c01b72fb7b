/*
 * Lists the device categories; the gateway picks an extension class for each one.
 */
namespace SOLNOTEC.Device
{
    public enum KasaModelType 
    {
        unknown       = 0,
        smartplug     = 1,
        smartswitch   = 2,
        smartdimmer   = 3,
        smartlight    = 4,
        smartlightstrip = 5
    }
}
