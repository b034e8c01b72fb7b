// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes an operation's parameter for the host.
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
