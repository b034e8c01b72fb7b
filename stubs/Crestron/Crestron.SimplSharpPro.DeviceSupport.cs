// Stand-in for Crestron's SDK: the namespace Crestron.SimplSharpPro.DeviceSupport, which parts import and take nothing
// from; one internal marker so the import resolves.
namespace Crestron.SimplSharpPro.DeviceSupport { internal class NamespaceMarker { } }
