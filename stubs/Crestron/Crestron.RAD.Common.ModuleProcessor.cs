// Stand-in for Crestron's SDK: a namespace the parts import and take nothing from; one internal marker so the import resolves.
namespace Crestron.RAD.Common.ModuleProcessor { internal class NamespaceMarker { } }
