// Stand-in for Crestron's SDK (Crestron.RAD.Common.BasicDriver.ABasicDriver): the common base of the drivers the host
// loads; a gateway hands its paired devices to the host as ABasicDrivers.
namespace Crestron.RAD.Common.BasicDriver
{
    public abstract class ABasicDriver
    {
    }
}
