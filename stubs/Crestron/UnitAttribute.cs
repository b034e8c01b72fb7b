// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): the unit a sequence shows for a parameter.
using System;
using Crestron.RAD.Common.Enums;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class UnitAttribute : Attribute
    {
        public Unit Value { get; }
        public UnitAttribute(Unit value) { Value = value; }
    }
}
