// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): a parameter's highest value in a sequence.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class MaxAttribute : Attribute
    {
        public double Value { get; }
        public MaxAttribute(double value) { Value = value; }
    }
}
