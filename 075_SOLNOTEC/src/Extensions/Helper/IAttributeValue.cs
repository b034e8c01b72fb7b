/*
 * Delegate for a typed attribute change, carrying the key and new value.
 */
namespace SOLNOTEC.Extensions.Helper
{
    public delegate void AttributeChanged<T>(string key, T value);
}
