// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): a parameter's starting value in a sequence.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultAttribute : Attribute
    {
        public double Value { get; }
        public DefaultAttribute(double value) { Value = value; }
    }
}
