// Stand-in for Crestron's SDK: namespaces the parts import and take nothing from (073's LogicAndExtension); each holds
// one internal marker so the import resolves.
namespace Crestron.RAD.ConfigurationLib { internal class NamespaceMarker { } }
namespace Crestron.RAD.ConfigurationLib.Settings { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.BaseClass { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.Enums.DiagnosticMonitoring { internal class NamespaceMarker { } }
