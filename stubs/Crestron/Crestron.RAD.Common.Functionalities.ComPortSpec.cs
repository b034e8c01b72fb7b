// Stand-in for Crestron's SDK: the namespace Crestron.RAD.Common.Functionalities.ComPortSpec, which parts import and take nothing from (one marker).
namespace Crestron.RAD.Common.Functionalities.ComPortSpec { internal class NamespaceMarker { } }
