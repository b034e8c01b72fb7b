// Stand-in for Crestron's SDK: the namespace Crestron.RAD.Common.DeviceProvider, which parts import and take nothing from (one marker).
namespace Crestron.RAD.Common.DeviceProvider { internal class NamespaceMarker { } }
