// Stand-in for Crestron's SDK: the default value a programmable operation's parameter shows in sequences.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultAttribute : Attribute
    {
        public object Value { get; }
        public DefaultAttribute(object value) { Value = value; }
    }
}
