// Stand-in for Crestron's SDK: the namespace Crestron.RAD.Common.Functionalities.Uart, which parts import and take nothing from (one marker).
namespace Crestron.RAD.Common.Functionalities.Uart { internal class NamespaceMarker { } }
