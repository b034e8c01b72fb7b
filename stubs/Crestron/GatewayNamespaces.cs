// Stand-in for Crestron's SDK: namespaces the gateway parts import and take nothing from; each holds one internal
// marker so the import resolves.
namespace Crestron.RAD.Common.Interfaces.Driver { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.TxRx { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.Worker { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.DeviceInterfaces { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.ExtensionMethods { internal class NamespaceMarker { } }
