// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes a programmable operation's
// parameter to the host.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayAttribute : Attribute
    {
        public string Name { get; }
        public DisplayAttribute(string name) { Name = name; }
    }
}
