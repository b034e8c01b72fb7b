// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): marks a programmable operation's parameter
// whose choices the host asks the driver for, by calling the named method of the named class.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    public enum OperationType { Action, Array, Get, Method, Operation, Set, Button }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DynamicAvailableValuesAttribute : Attribute
    {
        public string ClassName { get; }
        public string MethodName { get; }
        public OperationType Type { get; }
        public DynamicAvailableValuesAttribute(string className, string methodName, OperationType type = OperationType.Operation)
        {
            ClassName = className;
            MethodName = methodName;
            Type = type;
        }
    }
}
