// Stand-in for Crestron's SDK (Crestron.RAD.Common.Enums.DeviceTypes): the kinds of device a paired device reports.
namespace Crestron.RAD.Common.Enums
{
    public enum DeviceTypes
    {
        Gateway
    }
}
