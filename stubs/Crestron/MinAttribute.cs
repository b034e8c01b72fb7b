// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes an operation's parameter for the host.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class MinAttribute : Attribute
    {
        public int Value { get; }
        public MinAttribute(int value) { Value = value; }
    }
}
