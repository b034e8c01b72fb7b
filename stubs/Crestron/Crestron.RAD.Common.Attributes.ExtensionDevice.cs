// Stand-in for Crestron's SDK: a namespace the parts import and take nothing from; one internal marker lets the import
// resolve.
namespace Crestron.RAD.Common.Attributes.ExtensionDevice { internal class NamespaceMarker { } }
