// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes an operation's parameter.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DisplayAttribute : Attribute
    {
        public string Value { get; }
        public DisplayAttribute(string value) { Value = value; }
    }
}
