// Stand-in for the Crestron Home host: creates a part's entry class as the host does, applies its settings, connects
// it, and runs tile commands, programmable operations and property changes; it keeps the events raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.ProTransports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;

namespace CrestronHome
{
    public class DriverHost : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly List<string> _events = new List<string>();
        readonly List<DriverHost> _children = new List<DriverHost>();

        public object Driver { get; private set; }
        public AExtensionDevice Extension => Driver as AExtensionDevice;
        public AGateway Gateway => Driver as AGateway;
        public ABasicVideoDisplay Display => Driver as ABasicVideoDisplay;
        /// <summary>An AV switcher or AV receiver driver.</summary>
        public AAVDeviceDriver AVDevice => Driver as AAVDeviceDriver;

        /// <summary>For a serial driver (ISerialComport): the COM port the host gave it.</summary>
        public ComPort ComPort { get; private set; }
        /// <summary>For a TCP driver (ITcp): the address the host gave it.</summary>
        public IPEndPoint TcpAddress { get; private set; }
        public string UiFolder { get; }

        /// <summary>For a device a gateway paired: what the gateway reports of it.</summary>
        public GatewayPairedDeviceInformation Information { get; private set; }

        public DriverHost(Type entryType) : this(Activator.CreateInstance(entryType)) { }

        /// <summary>Hosts a driver already created: an entry class, or a device a gateway paired.</summary>
        public DriverHost(object driver)
        {
            var asm = driver.GetType().Assembly;
            // CodeBase, not Location: a test runner may run a shadow copy of the assembly.
            UiFolder = Path.Combine(Path.GetDirectoryName(new Uri(asm.CodeBase).LocalPath), "UI", asm.GetName().Name);
            Driver = driver;
            if (Gateway != null)
            {
                Gateway.PairedDeviceAdded += paired;
                Gateway.PairedDeviceRemoved += id => { lock (_children) _children.RemoveAll(c => c.Information.Id == id); };
            }
            Driver.GetType().GetMethod("Initialize", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)?.Invoke(Driver, null);
            foreach (var e in Driver.GetType().GetEvents(Any))
            {
                var attribute = e.GetCustomAttribute<ProgrammableEventAttribute>();
                if (attribute != null) e.AddEventHandler(Driver, recorder(e.EventHandlerType, attribute.Name));
            }
        }

        /// <summary>Loads a part (NNN_Name, optionally NNN_Name:ClassName, or a path to its dll) and creates its entry class.</summary>
        public static DriverHost Load(string part)
        {
            var className = part.Contains(":") ? part.Substring(part.IndexOf(':') + 1) : null;
            if (className != null) part = part.Substring(0, part.IndexOf(':'));
            var dll = part.EndsWith(".dll") ? part : Path.Combine(RootFolder, part, "bin", "Debug", "net472", part + ".dll");
            var asm = Assembly.LoadFrom(dll);
            var candidates = asm.GetTypes().Where(t => t.IsPublic && !t.IsAbstract
                && (typeof(AExtensionDevice).IsAssignableFrom(t) || typeof(AGateway).IsAssignableFrom(t) || typeof(ISerialComport).IsAssignableFrom(t) || typeof(ITcp).IsAssignableFrom(t))
                && t.GetConstructor(Type.EmptyTypes) != null && (className == null || t.Name == className)).ToList();
            if (candidates.Count == 0) throw new InvalidOperationException("No entry class in " + dll);
            return new DriverHost(candidates[0]);
        }

        internal static string RootFolder
        {
            get
            {
                var dir = Path.GetDirectoryName(typeof(DriverHost).Assembly.Location);
                while (dir != null && !File.Exists(Path.Combine(dir, "SOLNOTEC.sln"))) dir = Path.GetDirectoryName(dir);
                return dir ?? Directory.GetCurrentDirectory();
            }
        }

        Delegate recorder(Type handlerType, string name)
        {
            var invoke = handlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var call = Expression.Call(Expression.Constant(this), typeof(DriverHost).GetMethod(nameof(record), Any), Expression.Constant(name));
            return Expression.Lambda(handlerType, call, parameters).Compile();
        }

        void record(string name)
        {
            lock (_events) _events.Add(name);
            Console.WriteLine("EVENT " + name);
        }

        /// <summary>The programmable events raised so far, oldest first.</summary>
        public IList<string> Events { get { lock (_events) return _events.ToList(); } }

        /// <summary>Applies the settings (each attribute's default where none is given), then connects.</summary>
        public void Start(IDictionary<string, string> settings = null)
        {
            // A serial driver gets its COM port first, set up as its ComSpec asks; the host setting comPort (the device
            // stand-in's TCP port, or host:port) says what is attached to it.
            var serial = Driver as ISerialComport;
            if (serial != null && ComPort == null)
            {
                string address = null;
                settings?.TryGetValue("comPort", out address);
                ComPort = ComPort.Parse(address);
                ComPort.SetComPortSpec(serial.ComSpec);
                serial.Initialize(ComPort);
            }
            // A TCP driver gets its device's address first: the host setting tcpAddress ("port" or "host:port"; without
            // it, 127.0.0.1 at the driver's own port).
            var tcp = Driver as ITcp;
            if (tcp != null && TcpAddress == null)
            {
                string address = null;
                settings?.TryGetValue("tcpAddress", out address);
                var colon = address?.LastIndexOf(':') ?? -1;
                TcpAddress = new IPEndPoint(IPAddress.Parse(colon < 0 ? "127.0.0.1" : address.Substring(0, colon)),
                    string.IsNullOrEmpty(address) ? tcp.Port : int.Parse(address.Substring(colon + 1)));
                tcp.Initialize(TcpAddress.Address, TcpAddress.Port);
            }
            foreach (var attribute in attributes.ToList())
            {
                if (string.IsNullOrEmpty(attribute.Id)) continue;
                string value;
                if (settings == null || !settings.TryGetValue(attribute.Id, out value)) value = attribute.DefaultValue;
                if (value != null) Set(attribute.Id, value);
            }
            Connect();
        }

        public void Connect()
        {
            if (Gateway != null) Gateway.Connect();
            else if (Display != null) Display.Connect();
            else if (AVDevice != null) AVDevice.Connect();
            else Extension.Connect();
        }

        IList<UserAttribute> attributes => ((ABasicDriver)Driver).UserAttributes;

        /// <summary>Sets a user attribute the way the host hands it to the driver: through its protocol, typed.</summary>
        public void Set(string id, string value)
        {
            var attribute = attributes.FirstOrDefault(a => a.Id == id);
            var protocol = Gateway != null ? Gateway.Protocol : Display != null ? Display.DisplayProtocol : AVDevice != null ? AVDevice.Protocol : (ABaseDriverProtocol)Extension.DeviceProtocol;
            if (protocol == null) throw new InvalidOperationException("The driver has no DeviceProtocol to take " + id);
            switch (attribute?.DataType)
            {
                case UserAttributeDataType.Boolean: case UserAttributeDataType.BOOLEAN: case UserAttributeDataType.Bool:
                case UserAttributeDataType.BOOL: case UserAttributeDataType.BooleanType:
                    protocol.SetUserAttribute(id, string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1");
                    break;
                case UserAttributeDataType.UShort: case UserAttributeDataType.Ushort: case UserAttributeDataType.UInt16:
                case UserAttributeDataType.Number: case UserAttributeDataType.Numeric: case UserAttributeDataType.Unsigned:
                case UserAttributeDataType.UnsignedInteger: case UserAttributeDataType.UINT: case UserAttributeDataType.Int16:
                case UserAttributeDataType.Int: case UserAttributeDataType.Integer: case UserAttributeDataType.PositiveInteger:
                    protocol.SetUserAttribute(id, string.IsNullOrEmpty(value) ? (ushort)0 : ushort.Parse(value));
                    break;
                default:
                    protocol.SetUserAttribute(id, value);
                    break;
            }
        }

        /// <summary>A tile command (DoCommand).</summary>
        public IOperationResult Command(string command, params string[] parameters)
        {
            var method = Driver.GetType().GetMethod("DoCommand", Any, null, new[] { typeof(string), typeof(string[]) }, null);
            if (method == null) return action(command, parameters ?? new string[0]);
            return (IOperationResult)invoke(method, command, parameters ?? new string[0]);
        }

        /// <summary>A driver without tile commands (a display): the host calls its public action of that name (PowerOn,
        /// SetInputSource Hdmi1, ...), each argument converted to its parameter's type.</summary>
        IOperationResult action(string name, string[] args)
        {
            var method = Driver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            if (method == null) throw new ArgumentException("No action " + name + " taking " + args.Length + " argument(s)");
            var parameters = method.GetParameters();
            invoke(method, args.Select((a, i) => parameters[i].ParameterType.IsEnum ? Enum.Parse(parameters[i].ParameterType, a, true)
                : Convert.ChangeType(a, parameters[i].ParameterType)).ToArray());
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>A tile property change (SetDriverPropertyValue), typed from the text.</summary>
        public IOperationResult Property(string key, string text)
        {
            object value = text;
            bool b; int i;
            if (bool.TryParse(text, out b)) value = b;
            else if (int.TryParse(text, out i)) value = i;
            var method = Driver.GetType().GetMethods(Any).First(m => m.Name == "SetDriverPropertyValue" && m.GetParameters().Length == 2)
                .MakeGenericMethod(value.GetType());
            return (IOperationResult)invoke(method, key, value);
        }

        /// <summary>The programmable operations the driver offers, by name (those marked IsSupported only while the
        /// driver's named method answers true).</summary>
        public IList<string> Operations => Driver.GetType().GetMethods(Any).Where(supported)
            .Select(m => m.GetCustomAttribute<ProgrammableOperationAttribute>()?.Name).Where(n => n != null).ToList();

        bool supported(MemberInfo member)
        {
            var attribute = member.GetCustomAttribute<IsSupportedAttribute>();
            return attribute == null || (bool)invoke(Driver.GetType().GetMethod(attribute.MethodName, Any, null, Type.EmptyTypes, null));
        }

        /// <summary>Runs a programmable operation; each argument is converted to its parameter's type.</summary>
        public object Operation(string name, params string[] args)
        {
            var method = Driver.GetType().GetMethods(Any).FirstOrDefault(m => m.GetCustomAttribute<ProgrammableOperationAttribute>()?.Name == name);
            if (method == null) throw new ArgumentException("No operation " + name);
            var parameters = method.GetParameters();
            // Words beyond the parameters belong to a last text parameter (a choice such as "Movie Night").
            if (args.Length > parameters.Length && parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(string))
                args = args.Take(parameters.Length - 1).Concat(new[] { string.Join(" ", args.Skip(parameters.Length - 1)) }).ToArray();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                values[i] = i < args.Length ? (type.IsEnum ? Enum.Parse(type, args[i], true) : Convert.ChangeType(args[i], type))
                    : parameters[i].GetCustomAttribute<DefaultAttribute>() != null ? Convert.ChangeType(parameters[i].GetCustomAttribute<DefaultAttribute>().Value, type)
                    : (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null));
            }
            return invoke(method, values);
        }

        /// <summary>The choices the host offers for an operation's parameter marked DynamicAvailableValues: it calls the
        /// method the attribute names on the driver.</summary>
        public IList<string> Values(string operation)
        {
            var method = Driver.GetType().GetMethods(Any).FirstOrDefault(m => m.GetCustomAttribute<ProgrammableOperationAttribute>()?.Name == operation);
            var attribute = method?.GetParameters().Select(p => p.GetCustomAttribute<DynamicAvailableValuesAttribute>()).FirstOrDefault(a => a != null);
            if (attribute == null) throw new ArgumentException("No operation with dynamic values " + operation);
            // The driver may be refilling its list on another thread; read it again then.
            for (var tries = 0; ; tries++)
            {
                var values = invoke(Driver.GetType().GetMethod(attribute.MethodName, Any, null, Type.EmptyTypes, null)) as System.Collections.IEnumerable;
                try { return values == null ? new List<string>() : values.Cast<object>().Select(v => v?.ToString()).ToList(); }
                catch (InvalidOperationException) when (tries < 10) { System.Threading.Thread.Sleep(20); }
            }
        }

        /// <summary>The tile's UI definition, as GetUiDefinition returns it for the part's UI folder.</summary>
        public string Ui()
        {
            var method = Driver.GetType().GetMethod("GetUiDefinition", Any, null, new[] { typeof(string) }, null);
            return (string)invoke(method, UiFolder);
        }

        /// <summary>Each property's value as of the driver's last Commit.</summary>
        public IDictionary<string, object> Properties => Extension?.CommittedProperties ?? Display?.State ?? AVDevice?.State ?? new Dictionary<string, object>();

        /// <summary>The devices a gateway has paired, each hosted as a driver of its own.</summary>
        public IList<DriverHost> Children { get { lock (_children) return _children.ToList(); } }

        /// <summary>The paired device with that id.</summary>
        public DriverHost Child(string id)
        {
            var child = Children.FirstOrDefault(c => c.Information.Id == id);
            if (child == null) throw new ArgumentException("No paired device " + id);
            return child;
        }

        /// <summary>As the host does with a device a gateway pairs: starts it as a driver (Initialize, settings, Connect).</summary>
        void paired(GatewayPairedDevice device)
        {
            var child = new DriverHost((object)device.Driver) { Information = device.Information };
            lock (_children) _children.Add(child);
            Console.WriteLine("PAIRED " + device.Information.Id + " (" + device.Information.Name + ")");
            try { child.Start(); }
            catch (Exception e) { Console.WriteLine("error: starting " + device.Information.Id + ": " + e.Message); }
        }

        object invoke(MethodInfo method, params object[] args)
        {
            try { return method.Invoke(Driver, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public void Dispose()
        {
            foreach (var child in Children) child.Dispose();
            (Driver as IDisposable)?.Dispose();
            ComPort?.Dispose();
        }
    }
}
