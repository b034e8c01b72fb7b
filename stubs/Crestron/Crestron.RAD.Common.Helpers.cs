// Stand-in for Crestron's SDK: a namespace the parts import and take nothing from (026's PushoverExtension); one
// internal marker so the import resolves.
namespace Crestron.RAD.Common.Helpers { internal class NamespaceMarker { } }
