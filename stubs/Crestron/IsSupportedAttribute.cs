// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): marks a programmable operation or event
// that the host offers only while the named method of the named class answers true.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Event, AllowMultiple = false)]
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
