// Stand-in for the Crestron Home host, for the parts written for the DeviceDrivers SDK: it finds the part's entry point
// (a DriverAssemblyEntryPoint), creates the driver controller, applies the configuration values step by step, and
// runs the entities' commands; it keeps the events raised and shows the properties and the published UI definition.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.RAD.Common.BasicDriver;

namespace CrestronHome
{
    public partial class EntityHost : IDisposable
    {
        public const string Help = @"commands (a DeviceDrivers part):
  items                        list the configuration items, step by step, with their values
  set <item> <value>           set a configuration item
  apply                        hand every step's values to the driver (as the installer's Save)
  list                         list the entities with their properties and commands
  do <command> [name=value...] run an entity command with its parameters
  props                        show every property's current value
  ui                           show the published UI definition (extension:uiDefinition)
  events                       show the events raised so far
  errors                       show the error log
  console <text>               run a processor console command the driver registered
  wait <seconds>               wait (for timers)
  children                     list the devices a platform paired (id, class)
  child <id> <command>         run any command above on a paired device
  subs                         list a platform's sub-controllers (its paired devices)
  sub <id> <command>           run any command above on one sub-controller
  help                         this text
  quit                         dispose the driver and leave";

        readonly List<string> _events = new List<string>();
        readonly string _part;

        public DriverController Controller { get; }
        public ConfigurableDriverEntity Root => _child ?? Controller.Entities[0];
        public BaseDriverEntity Entity => Root.Entity;
        public DataDrivenConfigurationController Configuration => Root.ConfigurationController;

        /// <summary>The last errors a step answered with (item id to message), by step.</summary>
        public IDictionary<string, ConfigurationItemErrors> Errors { get; } = new Dictionary<string, ConfigurationItemErrors>();

        /// <summary>The part's entry point type, where its assembly holds one.</summary>
        public static Type EntryPoint(Assembly asm) =>
            asm.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(DriverAssemblyEntryPoint).IsAssignableFrom(t));

        /// <summary>The entry point of a part (NNN_Name or a path to its dll) written for the DeviceDrivers SDK; null for the others.</summary>
        public static Type EntryPointOf(string part)
        {
            if (part.Contains(":")) return null;
            var dll = part.EndsWith(".dll") ? part : Path.Combine(DriverHost.RootFolder, part, "bin", "Debug", "net472", part + ".dll");
            return File.Exists(dll) ? EntryPoint(Assembly.LoadFrom(dll)) : null;
        }

        /// <summary>Creates the driver as the host does: the entry point, its controller, and each entity's configuration.</summary>
        public EntityHost(Type entryPoint)
        {
            var asm = entryPoint.Assembly;
            _part = asm.GetName().Name;
            var args = new DriverControllerCreationArgs
            {
                // The part's UI/ folder is copied beside its assembly: its data directory (uidefinitions/ and the like).
                DriverDataDirectoryPath = Path.Combine(Path.GetDirectoryName(new Uri(asm.CodeBase).LocalPath), "UI", _part),
                DeviceModel = _part
            };
            Controller = ((DriverAssemblyEntryPoint)Activator.CreateInstance(entryPoint)).CreateDriverControllerInstance(args);
            foreach (var e in Controller.Entities)
            {
                var id = e.ControllerId;
                e.Entity.EventRaised += (name, title) => record(id == "$root" ? name : id + " " + name, title);
                e.Entity.DefinitionChanged += () => Console.WriteLine("DEFINITION CHANGED " + id);
                if (e.ConfigurationController != null) e.ConfigurationController.ValueSaved += (k, v) => save();
            }
            Entity.SubControllersChanged += pair;
        }

        readonly Dictionary<string, EntityHost> _subs = new Dictionary<string, EntityHost>();

        EntityHost(ConfigurableDriverEntity sub, string part)
        {
            _part = part + "." + sub.ControllerId;
            Controller = new DispatchingDeviceController(sub, null);
            sub.Entity.EventRaised += (name, title) => record(name, title);
        }

        /// <summary>A sub-controller the root published (a platform's paired device), driven as a host of its own.</summary>
        public EntityHost Sub(string id)
        {
            lock (_subs)
            {
                if (_subs.TryGetValue(id, out var host)) return host;
                var sub = Entity.SubControllers.FirstOrDefault(s => s.ControllerId == id);
                if (sub == null) throw new ArgumentException("No sub-controller " + id + " (subs lists them)");
                return _subs[id] = new EntityHost(sub, _part);
            }
        }

        void record(string name, string title)
        {
            var line = string.IsNullOrEmpty(title) ? name : name + ": " + title;
            lock (_events) _events.Add(line);
            Console.WriteLine("EVENT " + line);
        }

        /// <summary>The events raised so far, oldest first ("name: title").</summary>
        public IList<string> Events { get { lock (_events) return _events.ToList(); } }

        /// <summary>Where the configuration values persist, one "item=value" a line.</summary>
        string file => Path.Combine(ABasicDriver.SettingsDirectory, _part + ".config");

        /// <summary>The saved values, then the settings given, become the items' values; then every step is applied.</summary>
        public void Start(IDictionary<string, string> settings = null)
        {
            // A saved item the driver no longer declares is passed over.
            if (File.Exists(file))
                foreach (var kv in Program.ReadSettings(file).Where(kv => Items.Any(i => i.Id == kv.Key))) Set(kv.Key, kv.Value);
            if (settings != null)
                foreach (var kv in settings) Set(kv.Key, kv.Value);
            Apply();
        }

        public IEnumerable<ConfigurationItemDefinition> Items => Configuration?.Definition.Items ?? new List<ConfigurationItemDefinition>();

        public void Set(string id, string value)
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            if (item == null) throw new ArgumentException("No configuration item " + id);
            item.CurrentValue = value;
        }

        /// <summary>Hands each step's values to the driver, first step first; returns whether every step took them.</summary>
        public bool Apply()
        {
            if (Configuration == null) return true;
            Errors.Clear();
            foreach (var step in Configuration.OrderedSteps())
            {
                var errors = Configuration.ApplyStep(step);
                if (errors != null) Errors[step.StepId] = errors;
            }
            save();
            return Errors.Count == 0;
        }

        // A driver may save from its own threads (a device's pushed state) while the host saves: one write at a time.
        readonly object _saving = new object();

        void save()
        {
            lock (_saving)
            {
                Directory.CreateDirectory(ABasicDriver.SettingsDirectory);
                File.WriteAllLines(file, Items.Where(i => i.Persistent && i.CurrentValue != null)
                    .Select(i => i.Id + "=" + i.CurrentValue.Replace("\r", " ").Replace("\n", " ")));
            }
        }

        /// <summary>Every property's current value, as its entity hands it out now.</summary>
        public IDictionary<string, DriverEntityValue> Properties => Entity.GetState().PropertyValues;

        public string Prop(string id) => Properties.TryGetValue(id, out var v) ? v.ToString() : null;

        public string Ui() => Prop("extension:uiDefinition");

        /// <summary>Runs an entity command; each "name=value" argument is typed by the parameter's definition.</summary>
        public DriverEntityCommandResult Do(string command, IDictionary<string, string> args = null)
        {
            var instance = Entity.GetCommand(command);
            if (instance == null) throw new ArgumentException("No command " + command + " (list shows them)");
            var values = new Dictionary<string, DriverEntityValue>();
            foreach (var a in args ?? new Dictionary<string, string>())
            {
                DriverEntityParameterDefinition p = null;
                instance.Definition?.Parameters?.TryGetValue(a.Key, out p);
                values[a.Key] = typed(a.Value, p?.Type?.ValueType ?? DriverEntityValueType.Void);
            }
            DriverEntityCommandResult result = null;
            instance.Execute(Entity, values, null, r => result = r);
            return result;
        }

        static DriverEntityValue typed(string text, DriverEntityValueType type)
        {
            long l; double d; bool b;
            switch (type)
            {
                case DriverEntityValueType.Integer: return new DriverEntityValue(long.Parse(text, CultureInfo.InvariantCulture));
                case DriverEntityValueType.Number: case DriverEntityValueType.Float: return new DriverEntityValue(double.Parse(text, CultureInfo.InvariantCulture));
                case DriverEntityValueType.Boolean: return new DriverEntityValue(bool.Parse(text));
                case DriverEntityValueType.String: return new DriverEntityValue(text);
            }
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new DriverEntityValue(l);
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new DriverEntityValue(d);
            if (bool.TryParse(text, out b)) return new DriverEntityValue(b);
            return new DriverEntityValue(text);
        }

        /// <summary>The entities, each with its properties (and values) and its commands (and parameters).</summary>
        public IEnumerable<string> List()
        {
            foreach (var e in Entities)
            {
                yield return "entity " + e.ControllerId + " (" + e.Entity.GetType().FullName + ")";
                var values = e.Entity.GetState().PropertyValues;
                foreach (var p in e.Entity.Properties.OrderBy(p => p.Key, StringComparer.Ordinal))
                    yield return "  property " + p.Key + " = " + (values.TryGetValue(p.Key, out var v) ? v.ToString() : "(none)");
                foreach (var c in e.Entity.Commands.OrderBy(c => c.Key, StringComparer.Ordinal))
                {
                    var ps = c.Value.Definition?.Parameters?.Select(p => p.Key + ":" + p.Value.Type) ?? Enumerable.Empty<string>();
                    var title = c.Value.Definition?.Title?.ToString();
                    yield return "  command " + c.Key + (ps.Any() ? " " + string.Join(" ", ps) : "")
                        + (string.IsNullOrEmpty(title) ? "" : "  \"" + title + "\"")
                        + (c.Value.Metadata != null && c.Value.Metadata.IsProgrammable ? "  (programmable)" : "");
                }
                foreach (var ev in e.Entity.Events.OrderBy(x => x.Key, StringComparer.Ordinal))
                    yield return "  event " + ev.Key + "  \"" + ev.Value.Definition?.Title + "\"";
            }
        }

        /// <summary>Reads commands on stdin until quit, as Program does for the other parts.</summary>
        public static int Run(Type entryPoint, IDictionary<string, string> settings)
        {
            var host = new EntityHost(entryPoint);
            Console.WriteLine("loaded " + entryPoint.FullName + " (" + host.Entity.GetType().FullName + ")");
            host.Start(settings);
            foreach (var e in host.Errors) Console.WriteLine("step " + e.Key + " refused: " + e.Value.Message);
            Console.WriteLine("configured");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try
                {
                    if (!host.Run(line)) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            host.Dispose();
            Environment.Exit(0);
            return 0;
        }

        bool Run(string line)
        {
            var verb = line.Split(' ')[0].ToLowerInvariant();
            var rest = line.Substring(verb.Length).Trim();
            var words = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "quit": case "exit": return false;
                case "help": Console.WriteLine(Help); break;
                case "items":
                    foreach (var step in Configuration.OrderedSteps())
                    {
                        Console.WriteLine("step " + step.StepId);
                        foreach (var id in step.Items)
                        {
                            var i = Items.First(x => x.Id == id);
                            Console.WriteLine("  " + i.Id + " (" + i.ValueType + ") = " + (i.CurrentValue ?? i.DefaultValue) + (string.IsNullOrEmpty(i.Title) ? "" : "  \"" + i.Title + "\""));
                        }
                    }
                    break;
                case "set": Set(words[0], rest.Substring(words[0].Length).Trim()); Console.WriteLine("ok"); break;
                case "apply":
                    var ok = Apply();
                    foreach (var e in Errors)
                        Console.WriteLine("step " + e.Key + " refused: " + e.Value.Message + " (" + string.Join(", ", e.Value.ItemErrors.Keys) + ")");
                    Console.WriteLine(ok ? "ok" : "refused");
                    break;
                case "list": foreach (var l in List()) Console.WriteLine(l); break;
                case "do":
                    // A value holding spaces goes on until the next name=value word; a "quoted" word keeps its spaces
                    // (a command or parameter named with spaces).
                    words = System.Text.RegularExpressions.Regex.Matches(rest, "\"([^\"]*)\"|\\S+").Cast<System.Text.RegularExpressions.Match>()
                        .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
                    var args = new Dictionary<string, string>();
                    // Words before the first name=value belong to its name (a parameter named "Fan Mode").
                    string last = null, name = null;
                    foreach (var w in words.Skip(1))
                    {
                        if (w.Contains("=")) { last = (name == null ? "" : name + " ") + w.Substring(0, w.IndexOf('=')); args[last] = w.Substring(w.IndexOf('=') + 1); name = null; }
                        else if (last != null) args[last] += " " + w;
                        else name = name == null ? w : name + " " + w;
                    }
                    Console.WriteLine(Do(words[0], args)?.ToString() ?? "no result");
                    break;
                case "props": foreach (var p in Properties.OrderBy(p => p.Key, StringComparer.Ordinal)) Console.WriteLine(p.Key + " = " + p.Value); break;
                case "ui": Console.WriteLine(Ui()); break;
                case "events": foreach (var e in Events) Console.WriteLine(e); break;
                case "console": if (!Crestron.SimplSharp.CrestronConsole.RunCommand(rest)) Console.WriteLine("error: no console command " + rest); break;
                case "errors": lock (Crestron.SimplSharp.ErrorLog.Entries) foreach (var e in Crestron.SimplSharp.ErrorLog.Entries) Console.WriteLine(e); break;
                case "children": foreach (var c in Children) Console.WriteLine(c.Key + " (" + c.Value.Entity.GetType().Name + ")"); break;
                case "child": return Children[words[0]].Run(rest.Substring(words[0].Length).Trim());
                case "wait": System.Threading.Thread.Sleep((int)(double.Parse(rest, CultureInfo.InvariantCulture) * 1000)); break;
                case "subs": foreach (var s in Entity.SubControllers) Console.WriteLine(s.ControllerId + " (" + s.Entity.GetType().FullName + ")"); break;
                case "sub": return Sub(words[0]).Run(rest.Substring(words[0].Length).Trim());
                default: Console.WriteLine("error: unknown command " + verb + " (help lists them)"); break;
            }
            return true;
        }

        public void Dispose() => Controller?.Dispose();
    }
}
