// Stand-in for Crestron's SDK: the namespace Crestron.RAD.Common.Templates, which parts import and take nothing from (one marker).
namespace Crestron.RAD.Common.Templates { internal class NamespaceMarker { } }
