// Stand-in for Crestron's SDK: the highest value a programmable operation's parameter shows in sequences.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class MaxAttribute : Attribute
    {
        public object Value { get; }
        public MaxAttribute(object value) { Value = value; }
    }
}
