// Stand-in for Crestron's SDK: a namespace the parts import and take nothing from; it holds one internal marker so the
// import resolves.
namespace Crestron.RAD.Common.ObjectPooling { internal class NamespaceMarker { } }
