// Stand-in for Crestron's DeviceDrivers SDK: the driver's entry point and controller (Crestron.DeviceDrivers.EntityModel),
// the resources and logger it is handed (Crestron.DeviceDrivers.SDK), and the entities with their properties, commands
// and events (Crestron.DeviceDrivers.SDK.EntityModel). An entity keeps what it declares and raises where the host
// stand-in reads it: property values, commands to run, events raised, definition changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>What the host hands a driver when it creates one: where its data lives, and its logger.</summary>
    public class DriverControllerCreationArgs
    {
        public string DriverDataDirectoryPath { get; set; }
        public string DeviceModel { get; set; }
        public string ControllerId { get; set; } = "$root";
        public IComponentLogger Logger { get; set; }
    }

    /// <summary>One driver instance, as the host sees it: its entities, each with its configuration controller.</summary>
    public abstract class DriverController : IDisposable
    {
        public abstract IList<ConfigurableDriverEntity> Entities { get; }
        public virtual void Dispose() { }
    }

    /// <summary>The class a driver assembly exports; the host creates it and asks it for each driver instance.</summary>
    public abstract class DriverAssemblyEntryPoint
    {
        public abstract DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args);
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    public interface IComponentLogger
    {
        void Log(string message);
    }

    /// <summary>Prints each line on the console, as the processor's log would show it.</summary>
    public class ConsoleComponentLogger : IComponentLogger
    {
        public void Log(string message) => Crestron.SimplSharp.CrestronConsole.PrintLine(message);
    }

    public class DriverImplementationResources
    {
        public IComponentLogger Logger { get; private set; }
        public string DriverDataDirectoryPath { get; private set; }
        public Assembly Assembly { get; private set; }

        public static DriverImplementationResources FromCreationArgs(DriverControllerCreationArgs args, Type entryPoint)
        {
            return new DriverImplementationResources
            {
                Logger = args.Logger ?? new ConsoleComponentLogger(),
                DriverDataDirectoryPath = args.DriverDataDirectoryPath,
                Assembly = entryPoint.Assembly
            };
        }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>A command an entity offers; Execute runs it and reports through the callback.</summary>
    public abstract class CommandInstance
    {
        protected CommandInstance(string id, DriverEntityCommandDefinition definition, DriverEntityCommandMetadata metadata)
        {
            Id = id; Definition = definition; Metadata = metadata;
        }
        public string Id { get; }
        public DriverEntityCommandDefinition Definition { get; }
        public DriverEntityCommandMetadata Metadata { get; }
        public abstract void Execute(object instance, IDictionary<string, DriverEntityValue> args, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback);
    }

    public class DelegateCommandInstance : CommandInstance
    {
        public delegate void ExecuteMethod(string commandId, object instance, IDictionary<string, DriverEntityValue> args, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback);

        readonly ExecuteMethod _execute;

        public DelegateCommandInstance(string id, DriverEntityCommandDefinition definition, DriverEntityCommandMetadata metadata, ExecuteMethod execute, IEnumerable<string> parameterNames)
            : base(id, definition, metadata)
        {
            _execute = execute;
        }

        public override void Execute(object instance, IDictionary<string, DriverEntityValue> args, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback)
            => _execute(Id, instance, args, typeLookup, resultCallback);
    }

    /// <summary>"extension:doCommand": runs the entity command named by the "command" parameter (a tile's command:NAME).</summary>
    public class ExtensionDoCommandExecutor : CommandInstance
    {
        readonly Func<string, CommandInstance> _getCommand;

        public ExtensionDoCommandExecutor(Func<string, CommandInstance> getCommand, IComponentLogger logger)
            : base("extension:doCommand", new DriverEntityCommandDefinition(null, null, null, null), new DriverEntityCommandMetadata(false, true))
        {
            _getCommand = getCommand;
        }

        public override void Execute(object instance, IDictionary<string, DriverEntityValue> args, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback)
        {
            var name = args["command"].GetValue<string>();
            var command = _getCommand(name);
            if (command == null) { resultCallback?.Invoke(DriverEntityCommandResult.Failed); return; }
            var rest = args.Where(a => a.Key != "command").ToDictionary(a => a.Key, a => a.Value);
            command.Execute(instance, rest, typeLookup, resultCallback);
        }
    }

    /// <summary>"extension:setPropertyValue": runs the entity command named by the "key" parameter with its "value".</summary>
    public class ExtensionSetPropertyValueExecutor : CommandInstance
    {
        readonly Func<string, CommandInstance> _getCommand;

        public ExtensionSetPropertyValueExecutor(Func<string, CommandInstance> getCommand, IComponentLogger logger)
            : base("extension:setPropertyValue", new DriverEntityCommandDefinition(null, null, null, null), new DriverEntityCommandMetadata(false, true))
        {
            _getCommand = getCommand;
        }

        public override void Execute(object instance, IDictionary<string, DriverEntityValue> args, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback)
        {
            var command = _getCommand(args["key"].GetValue<string>());
            if (command == null) { resultCallback?.Invoke(DriverEntityCommandResult.Failed); return; }
            command.Execute(instance, new Dictionary<string, DriverEntityValue> { { "value", args["value"] } }, typeLookup, resultCallback);
        }
    }

    public abstract class PropertyInstance
    {
        protected PropertyInstance(DriverEntityPropertyDefinition definition, DriverEntityPropertyMetadata metadata) { Definition = definition; Metadata = metadata; }
        public DriverEntityPropertyDefinition Definition { get; }
        public DriverEntityPropertyMetadata Metadata { get; }
        public abstract DriverEntityValue? GetValue(object instance, EntityTypeLookup typeLookup);
    }

    /// <summary>A property whose value the driver hands out through a delegate each time it is read.</summary>
    public class DelegatePropertyInstance : PropertyInstance
    {
        public delegate DriverEntityValue? GetValueMethod(object instance, EntityTypeLookup typeLookup);

        readonly GetValueMethod _get;

        public DelegatePropertyInstance(DriverEntityPropertyDefinition definition, DriverEntityPropertyMetadata metadata, GetValueMethod get)
            : base(definition, metadata)
        {
            _get = get;
        }

        public override DriverEntityValue? GetValue(object instance, EntityTypeLookup typeLookup) => _get(instance, typeLookup);
    }

    /// <summary>A property declared on the entity class with [EntityProperty].</summary>
    class DeclaredPropertyInstance : PropertyInstance
    {
        readonly PropertyInfo _property;
        public DeclaredPropertyInstance(PropertyInfo property) : base(null, new DriverEntityPropertyMetadata(false, true, false)) { _property = property; }

        public override DriverEntityValue? GetValue(object instance, EntityTypeLookup typeLookup)
        {
            var value = _property.GetValue(instance);
            if (value == null) return null;
            if (value is bool) return new DriverEntityValue((bool)value);
            if (value is double || value is float || value is decimal) return new DriverEntityValue(Convert.ToDouble(value));
            if (value is long || value is int || value is short || value is byte || value is ushort || value is uint) return new DriverEntityValue(Convert.ToInt64(value));
            if (value is DriverEntityValueRange) return new DriverEntityValue((DriverEntityValueRange)value);
            return new DriverEntityValue(value.ToString());
        }
    }

    public abstract class EventInstance
    {
        protected EventInstance(string id, DriverEntityEventDefinition definition, DriverEntityEventMetadata metadata) { Id = id; Definition = definition; Metadata = metadata; }
        public string Id { get; }
        public DriverEntityEventDefinition Definition { get; }
        public DriverEntityEventMetadata Metadata { get; }
        internal BaseDriverEntity Owner { get; set; }
    }

    /// <summary>An event the driver raises itself; the raise reaches the host through the entity that holds it.</summary>
    public class ManuallyRaisedEventInstance : EventInstance
    {
        public ManuallyRaisedEventInstance(string id, DriverEntityEventDefinition definition, DriverEntityEventMetadata metadata) : base(id, definition, metadata) { }

        public void RaiseEvent(IDictionary<string, DriverEntityValue> args)
        {
            Owner?.OnEventRaised(this, args);
        }
    }

    /// <summary>The current property values of an entity.</summary>
    public class DriverEntityState
    {
        public DriverEntityState(IDictionary<string, DriverEntityValue> propertyValues) { PropertyValues = propertyValues; }
        public IDictionary<string, DriverEntityValue> PropertyValues { get; }
    }

    /// <summary>An entity: an id, and the properties, commands and events registered on it.</summary>
    public abstract partial class BaseDriverEntity
    {
        readonly object _lock = new object();
        readonly Dictionary<string, PropertyInstance> _properties = new Dictionary<string, PropertyInstance>();
        readonly Dictionary<string, CommandInstance> _commands = new Dictionary<string, CommandInstance>();
        readonly Dictionary<string, EventInstance> _events = new Dictionary<string, EventInstance>();

        protected BaseDriverEntity(string controllerId)
        {
            ControllerId = controllerId;
            PropertyChangeTracker = new PropertyChangeTracker(this);
        }

        /// <summary>Holds property change notifications back while a batch of changes is made.</summary>
        public PropertyChangeTracker PropertyChangeTracker { get; }

        public string ControllerId { get; }

        /// <summary>The host disposes each entity as it removes the driver; an entity frees what it holds here.</summary>
        public virtual void Dispose() { }

        /// <summary>Host side: a property's new value, an event raised (id, title), the definition changed.</summary>
        public event Action<string, DriverEntityValue?> PropertyChanged;
        public event Action<string, string> EventRaised;
        public event Action DefinitionChanged;

        public void AddProperty(object instance, string id, PropertyInstance property) { lock (_lock) _properties[id] = property; }
        public void RemoveProperty(string id) { lock (_lock) _properties.Remove(id); }
        public void AddCommand(object instance, string id, CommandInstance command) { lock (_lock) _commands[id] = command; }
        public void RemoveCommand(string id) { lock (_lock) _commands.Remove(id); }

        public void AddEvent(object instance, string id, EventInstance e)
        {
            e.Owner = this;
            lock (_lock) _events[id] = e;
        }

        public void RemoveEvent(string id) { lock (_lock) _events.Remove(id); }

        public CommandInstance GetCommand(string id)
        {
            lock (_lock) return _commands.TryGetValue(id, out var command) ? command : null;
        }

        public IDictionary<string, CommandInstance> Commands { get { lock (_lock) return new Dictionary<string, CommandInstance>(_commands); } }
        public IDictionary<string, PropertyInstance> Properties { get { lock (_lock) return new Dictionary<string, PropertyInstance>(_properties); } }
        public IDictionary<string, EventInstance> Events { get { lock (_lock) return new Dictionary<string, EventInstance>(_events); } }

        /// <summary>Every property's value as its instance gives it now.</summary>
        public DriverEntityState GetState()
        {
            var values = new Dictionary<string, DriverEntityValue>();
            foreach (var p in Properties)
            {
                var v = p.Value.GetValue(this, null);
                if (v.HasValue) values[p.Key] = v.Value;
            }
            return new DriverEntityState(values);
        }

        public void NotifyPropertyChanged(string id, DriverEntityValue? value)
        {
            if (!PropertyChangeTracker.Hold(id, value)) PropertyChanged?.Invoke(id, value);
        }

        internal void Flush(IList<KeyValuePair<string, DriverEntityValue?>> changes)
        {
            foreach (var c in changes) PropertyChanged?.Invoke(c.Key, c.Value);
        }

        public void RaiseDefinitionChangedEvent() => DefinitionChanged?.Invoke();

        internal void OnEventRaised(EventInstance e, IDictionary<string, DriverEntityValue> args)
        {
            lock (_lock) if (!_events.ContainsKey(e.Id)) return;
            EventRaised?.Invoke(e.Id, e.Definition?.Title?.ToString());
        }
    }

    /// <summary>While a batch is open, property changes wait; the last batch closed hands them on in order.</summary>
    public class PropertyChangeTracker
    {
        readonly BaseDriverEntity _entity;
        readonly List<KeyValuePair<string, DriverEntityValue?>> _held = new List<KeyValuePair<string, DriverEntityValue?>>();
        int _depth;

        internal PropertyChangeTracker(BaseDriverEntity entity) { _entity = entity; }

        public IDisposable StartBatchedUpdate(bool usePropertyUpdateTimer = true)
        {
            lock (_held) _depth++;
            return new Batch(this);
        }

        internal bool Hold(string id, DriverEntityValue? value)
        {
            lock (_held)
            {
                if (_depth == 0) return false;
                _held.Add(new KeyValuePair<string, DriverEntityValue?>(id, value));
                return true;
            }
        }

        void end()
        {
            List<KeyValuePair<string, DriverEntityValue?>> changes;
            lock (_held)
            {
                if (--_depth > 0) return;
                changes = _held.ToList();
                _held.Clear();
            }
            _entity.Flush(changes);
        }

        class Batch : IDisposable
        {
            PropertyChangeTracker _tracker;
            public Batch(PropertyChangeTracker tracker) { _tracker = tracker; }
            public void Dispose() { _tracker?.end(); _tracker = null; }
        }
    }

    /// <summary>An entity whose members marked [EntityProperty] are properties, beside those added at run time.</summary>
    public class ReflectedAttributeDriverEntity : BaseDriverEntity
    {
        public ReflectedAttributeDriverEntity(string controllerId) : base(controllerId)
        {
            foreach (var p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var a = p.GetCustomAttribute<EntityPropertyAttribute>();
                if (a != null) AddProperty(this, a.Id ?? p.Name, new DeclaredPropertyInstance(p));
            }
        }
    }

    /// <summary>An entity together with the configuration controller the host applies its settings through.</summary>
    public class ConfigurableDriverEntity
    {
        public ConfigurableDriverEntity(string controllerId, BaseDriverEntity entity, DataDrivenConfigurationController configurationController)
        {
            ControllerId = controllerId; Entity = entity; ConfigurationController = configurationController;
        }
        public string ControllerId { get; }
        public BaseDriverEntity Entity { get; }
        public DataDrivenConfigurationController ConfigurationController { get; }
    }

    /// <summary>A driver controller that hands the host's requests to its entities.</summary>
    public class DispatchingDeviceController : DriverController
    {
        readonly List<ConfigurableDriverEntity> _entities;

        public DispatchingDeviceController(ConfigurableDriverEntity entity, DriverControllerCreationArgs args)
        {
            _entities = new List<ConfigurableDriverEntity> { entity };
            Args = args;
        }

        /// <summary>The form 039's entry point calls, with a third argument it passes as null.</summary>
        public DispatchingDeviceController(ConfigurableDriverEntity entity, DriverControllerCreationArgs args, object unused) : this(entity, args) { }

        public DriverControllerCreationArgs Args { get; }
        public override IList<ConfigurableDriverEntity> Entities => _entities;

        public override void Dispose() { foreach (var e in _entities) e.Entity.Dispose(); }
    }
}
