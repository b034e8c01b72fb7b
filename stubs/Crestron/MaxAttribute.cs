// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes an operation's parameter.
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
