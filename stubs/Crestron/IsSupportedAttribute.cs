// Stand-in for Crestron's SDK: marks a programmable operation the sequence editor offers only where the named method of
// the named driver class answers true.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Method)]
    public class IsSupportedAttribute : Attribute
    {
        public string ClassName { get; }
        public string MethodName { get; }
        public IsSupportedAttribute(string className, string methodName) { ClassName = className; MethodName = methodName; }
    }
}
