// Stand-in for Crestron's SDK: the lowest value a programmable operation's parameter shows in sequences.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class MinAttribute : Attribute
    {
        public object Value { get; }
        public MinAttribute(object value) { Value = value; }
    }
}
