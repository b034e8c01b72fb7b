/*
 * Declares callback delegate shapes and the attribute contracts. The plain interface carries a
 * name, a changed flag and a PropertyTypes tag, while the generic one holds a typed value next to
 * its original.
 */
using System;

namespace SOLNOTEC.SDK
{
    public delegate void sendBool(bool state);
    public delegate void sendException(string area, Exception ex);
    public delegate void sendNothing();
    public delegate void sendString(string message);
    public delegate void ParamsAction(params object[] arguments);

    public interface ICPLLCAttribute
    {
        string Name { get; set; }
        bool Changed { get; set; }
        PropertyTypes Type { get; set; }
    }

    public interface ICPLLCAttribute<T>
    {
        T Value { get; set; }
        T Original { get; set; }
        bool Changed { get; set; }
    }
}
