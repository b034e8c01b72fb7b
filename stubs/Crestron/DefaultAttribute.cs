// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): describes a programmable operation's
// parameter to the host.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.All)]
    public class DefaultAttribute : Attribute
    {
        public object Value { get; }
        public DefaultAttribute(object value) { Value = value; }
    }
}
