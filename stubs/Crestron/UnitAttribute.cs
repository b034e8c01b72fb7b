// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): the unit of a programmable operation's
// parameter, as the host shows it.
using System;
using Crestron.RAD.Common.Enums;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.All)]
    public class UnitAttribute : Attribute
    {
        public Unit Unit { get; }
        public UnitAttribute(Unit unit) { Unit = unit; }
    }
}
