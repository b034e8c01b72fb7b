/*
 * Defines the kinds of value an attribute can hold. It also defines a non-generic attribute
 * interface with a name, a type and a changed flag, and a generic one that keeps the current Value
 * alongside its Original and a Changed flag.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK {
    public enum PropertyTypes {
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
        LightTunableTuningMode,
    }
    public interface ICPLLCAttribute {
        string Name { get; set; }
        bool Changed { get; set; }
        PropertyTypes Type { get; set; }
    }
    public interface ICPLLCAttribute<T> {
        T Value { get; set; }
        T Original { get; set; }
        bool Changed { get; set; }
    }
}
