// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes an operation's parameter.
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
