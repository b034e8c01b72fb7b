// Stand-in for Crestron's SDK: Crestron.SimplSharp.Reflection.Assembly, the SIMPL# wrapper of an assembly (012 reads the
// executing assembly's full name). Called members only.
using System.Runtime.CompilerServices;

namespace Crestron.SimplSharp.Reflection
{
    public class Assembly
    {
        readonly System.Reflection.Assembly _assembly;

        Assembly(System.Reflection.Assembly assembly) { _assembly = assembly; }

        public string FullName { get { return _assembly.FullName; } }

        /// <summary>The assembly of the code that calls this.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Assembly GetExecutingAssembly() { return new Assembly(System.Reflection.Assembly.GetCallingAssembly()); }
    }
}
