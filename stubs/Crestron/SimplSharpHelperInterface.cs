// Stand-in for Crestron's SimplSharpHelperInterface assembly: 029 imports the namespace and takes nothing from it; one
// internal marker so the import resolves.
namespace SimplSharpHelperInterface { internal class NamespaceMarker { } }
