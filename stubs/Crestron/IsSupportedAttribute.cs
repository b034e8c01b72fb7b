// Stand-in for Crestron's SDK: marks a programmable operation the sequence editor offers only where the named method of
// the named driver class answers true.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Event)]
    public class IsSupportedAttribute : Attribute
    {
        public string ClassName { get; }
        public string MethodName { get; }
        public OperationType Type { get; }
        public IsSupportedAttribute(string className, string methodName, OperationType type = OperationType.Method)
        {
            ClassName = className;
            MethodName = methodName;
            Type = type;
        }
    }
}
