// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): the name a sequence shows for an operation's parameter.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DisplayAttribute : Attribute
    {
        public string Name { get; }
        public DisplayAttribute(string name) { Name = name; }
    }
}
