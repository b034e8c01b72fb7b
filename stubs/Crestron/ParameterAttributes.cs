// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): how the host shows an operation's parameter
// in sequences (label, unit, default and range).
using System;
using Crestron.RAD.Common.Enums;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DisplayAttribute : Attribute
    {
        public string Name { get; }
        public DisplayAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class UnitAttribute : Attribute
    {
        public Unit Unit { get; }
        public UnitAttribute(Unit unit) { Unit = unit; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultAttribute : Attribute
    {
        public object Value { get; }
        public DefaultAttribute(object value) { Value = value; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class MinAttribute : Attribute
    {
        public object Value { get; }
        public MinAttribute(object value) { Value = value; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class MaxAttribute : Attribute
    {
        public object Value { get; }
        public MaxAttribute(object value) { Value = value; }
    }
}
