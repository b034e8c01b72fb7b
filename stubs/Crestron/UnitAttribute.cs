// Stand-in for Crestron's SDK: the unit a programmable operation's parameter shows in sequences.
using System;
using Crestron.RAD.Common.Enums;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class UnitAttribute : Attribute
    {
        public Unit Unit { get; }
        public UnitAttribute(Unit unit) { Unit = unit; }
    }
}
