/*
 * Declares a callback type that hands one unsigned 16-bit analog value to a listener.
 */
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public delegate void AnalogChanged(ushort analog);
}
