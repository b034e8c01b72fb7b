// Stand-in for Crestron's SDK (Crestron.RAD.Common.Attributes.Programming): marks what the host offers in sequences.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ProgrammableOperationAttribute : Attribute
    {
        public string Name { get; }
        public ProgrammableOperationAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Event)]
    public class ProgrammableEventAttribute : Attribute
    {
        public string Name { get; }
        public ProgrammableEventAttribute(string name) { Name = name; }
    }
}
