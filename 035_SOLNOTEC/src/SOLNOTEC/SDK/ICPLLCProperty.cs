/*
 * Declares the value-type tags for properties and the property contracts: a named property that
 * can be removed, and a typed value holder.
 */
namespace SOLNOTEC.SDK
{
    public enum PropertyTypes
    {
        Unknown,
        String,
        Double,
        Int16,
        Int32,
        Int64,
        Boolean,
        DriverEntityValueRange,
        DriverEntityValueRelativeRange,
        List,
        CommandFunction,
        LightTunableTuningMode
    }

    public interface ICPLLCProperty
    {
        string Name { get; set; }

        void Remove();
    }

    public interface ICPLLCProperty<T>
    {
        T Value { get; set; }
    }
}
