// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.ExtensionDevice): the extension device base, its properties
// and results. The host side is plain: attributes and committed property values are kept for the host to read, and
// settings persist in one JSON file per driver.
using System;
using System.Collections.Generic;
using System.IO;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Newtonsoft.Json;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class OperationResult : IOperationResult
    {
        public OperationResultCode Result { get; }
        public string Message { get; }
        public OperationResult(OperationResultCode result, string message = "")
        {
            Result = result;
            Message = message;
        }
        public override string ToString() { return string.IsNullOrEmpty(Message) ? Result.ToString() : Result + " " + Message; }
    }

    public class PropertyDefinition
    {
        public string Key { get; }
        public string Label { get; }
        public DevicePropertyType Type { get; }
        public object Minimum { get; }
        public object Maximum { get; }
        public object Step { get; }
        public IList<IPropertyAvailableValue> AvailableValues { get; }

        public PropertyDefinition(string key, string label, DevicePropertyType type)
        {
            Key = key;
            Label = label;
            Type = type;
        }
        public PropertyDefinition(string key, string label, DevicePropertyType type, object minimum, object maximum, object step)
            : this(key, label, type)
        {
            Minimum = minimum;
            Maximum = maximum;
            Step = step;
        }
        public PropertyDefinition(string key, string label, DevicePropertyType type, IList<IPropertyAvailableValue> availableValues)
            : this(key, label, type)
        {
            AvailableValues = availableValues;
        }
    }

    public class PropertyValue<T> : IPropertyValue
    {
        public PropertyDefinition Definition { get; }
        public string Key => Definition.Key;
        public T Value { get; set; }
        public object ObjectValue => Value;
        object IPropertyValue.Value { get { return Value; } set { Value = (T)value; } }
        public PropertyValue(PropertyDefinition definition) { Definition = definition; }
    }

    /// <summary>One user attribute as the driver declared it, for the host to show and set.</summary>
    public class UserAttribute
    {
        public UserAttributeType Type { get; set; }
        public string Id { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public bool Persistent { get; set; }
        public UserAttributeRequiredForConnectionType Required { get; set; }
        public UserAttributeDataType DataType { get; set; }
        public string DefaultValue { get; set; }
        public string Data { get; set; }
    }

    public abstract class AExtensionDevice : ABasicDriver, IDisposable
    {
        readonly List<IPropertyValue> _created = new List<IPropertyValue>();
        readonly Dictionary<string, object> _committed = new Dictionary<string, object>();

        public bool Connected { get; set; }
        public ISerialTransport ConnectionTransport { get; set; }
        public ABaseDriverProtocol DeviceProtocol { get; set; }
        public object DriverData { get; set; }

        /// <summary>Host side: each property's value as of the last Commit.</summary>
        public IDictionary<string, object> CommittedProperties
        {
            get { lock (_committed) return new Dictionary<string, object>(_committed); }
        }

        public virtual void Connect() { Connected = true; }
        public virtual void Disconnect() { Connected = false; }
        public virtual void Dispose() { }

        protected abstract IOperationResult DoCommand(string command, string[] parameters);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);

        protected virtual string GetUiDefinition(string uiFolderPath)
        {
            return File.ReadAllText(Path.Combine(uiFolderPath, "UiDefinition.xml"));
        }

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition definition)
        {
            var value = new PropertyValue<T>(definition);
            _created.RemoveAll(p => p.Key == definition.Key);
            _created.Add(value);
            return value;
        }

        protected void Commit()
        {
            lock (_committed)
                foreach (var p in _created) _committed[p.Key] = p.ObjectValue;
        }
    }
}
