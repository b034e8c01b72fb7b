// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): a parameter's lowest value in a sequence.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class MinAttribute : Attribute
    {
        public double Value { get; }
        public MinAttribute(double value) { Value = value; }
    }
}
