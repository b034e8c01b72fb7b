using Crestron.SimplSharp;
using Crestron.RAD.Common.Interfaces;

using SOLNOTEC.Device;

namespace SOLNOTEC.Extensions.Helper
{
    /// <summary>
    /// Notifies that the attribute with the given key has changed to the given value.
    /// </summary>
    public delegate void AttributeChanged<T>(string key, T value);
}
