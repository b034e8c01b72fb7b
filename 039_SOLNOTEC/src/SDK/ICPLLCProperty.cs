/*
 * Property contracts: a named, removable property and a typed value holder.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK {
    public interface ICPLLCProperty {
        string Name { get; set; }
        void Remove();
    }
    public interface ICPLLCProperty<T> {
        T Value { get; set; }
    }
}
