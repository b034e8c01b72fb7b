// Stand-in for Crestron's SDK: namespaces the parts import and take nothing from (026's PushoverExtension); each holds
// one internal marker so the import resolves.
namespace Crestron.RAD.ProTransport { internal class NamespaceMarker { } }
namespace Crestron.RAD.ProTransport.TcpSsl { internal class NamespaceMarker { } }
