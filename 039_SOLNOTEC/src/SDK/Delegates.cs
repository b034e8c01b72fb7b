/*
 * Delegate signatures for callbacks that take nothing, a flag, a message, an exception or any
 * arguments.
 */
using System;

namespace SOLNOTEC.SDK {
    public delegate void sendNothing();
    public delegate void sendBool(bool state);
    public delegate void sendString(string message);
    public delegate void sendException(string area, Exception ex);
    public delegate void ParamsAction(params object[] arguments);
}
