// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes an operation's parameter for the host.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class MaxAttribute : Attribute
    {
        public int Value { get; }
        public MaxAttribute(int value) { Value = value; }
    }
}
