/*
 * Signature for typed attribute-change events, giving the key and new value.
 */
namespace SOLNOTEC.Extensions.Helper
{
    public delegate void AttributeChanged<T>(string key, T value);
}
