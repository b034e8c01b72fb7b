// Stand-in for Crestron's SDK: the namespace Crestron.RAD.ProgramLibrary.Constants, which parts import and take nothing from (one marker).
namespace Crestron.RAD.ProgramLibrary.Constants { internal class NamespaceMarker { } }
