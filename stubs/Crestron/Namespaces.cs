// Stand-in for Crestron's SDK: namespaces the parts import and take nothing from; each holds one internal marker so the
// import resolves.
namespace Crestron.RAD.Common { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.ExtensionBase { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.Logging { internal class NamespaceMarker { } }
namespace Crestron.SimplSharpPro { internal class NamespaceMarker { } }
namespace Crestron.RAD.Common.Exceptions { internal class NamespaceMarker { } }
