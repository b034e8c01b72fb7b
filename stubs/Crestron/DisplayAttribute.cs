// Stand-in for Crestron's SDK: the name a programmable operation's parameter shows in sequences.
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
