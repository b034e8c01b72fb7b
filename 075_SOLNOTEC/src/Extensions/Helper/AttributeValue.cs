/*
 * Holds one typed attribute value behind a non-generic base.
 */
namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValue
    {

    }

    public class AttributeValue<T> : AttributeValue
    {
        public T Value { get; set; }
    }
}
