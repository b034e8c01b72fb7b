/*
 * Typed value boxes that share one non-generic base for mixed-type storage.
 */
namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValue { }
    public class AttributeValue<T> : AttributeValue
    {
        public T Value { get; set; }
    }
}
