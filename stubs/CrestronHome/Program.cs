// Stand-in for the Crestron Home host: a console program that loads one part and takes typed commands on stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crestron.SimplSharp;

namespace CrestronHome
{
    public static class Program
    {
        const string Help = @"commands:
  set <attribute> <value>     set a user attribute (a setting)
  connect                     connect the driver again
  command <name> [params...]  run a tile command (DoCommand); on a display, its action (PowerOn, SetInputSource Hdmi1)
  prop <key> <value>          change a tile property (SetDriverPropertyValue)
  op <operation> [args...]    run a programmable operation (ops lists them)
  ops                         list the programmable operations
  values <operation>          list the choices the driver offers for an operation's parameter
  props                       show every property as last committed
  ui                          show the tile's UI definition
  events                      show the programmable events raised so far
  console <text>              type a processor console command
  errors                      show the error log
  wait <seconds>              wait (for timers and devices)
  children                    list the devices a gateway has paired
  child <id> <command...>     run one of these commands on a paired device (set, connect, command, prop, op, ops,
                              props, ui, events), e.g. child Shade 1 op Shades Open
  help                        this text
  quit                        dispose the driver and leave";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: CrestronHome.exe NNN_Name[:Class] [settings file]\n" + Help);
                return 2;
            }
            var settings = args.Length > 1 ? ReadSettings(args[1]) : new Dictionary<string, string>();
            var entryPoint = EntityHost.EntryPointOf(args[0]);
            if (entryPoint != null) return EntityHost.Run(entryPoint, settings);
            var host = DriverHost.Load(args[0]);
            Console.WriteLine("loaded " + host.Driver.GetType().FullName);
            host.Start(settings);
            Console.WriteLine("connected");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try
                {
                    if (!Run(host, line)) break;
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

        /// <summary>A settings file holds one "attribute=value" a line; '#' starts a comment.</summary>
        public static Dictionary<string, string> ReadSettings(string path)
        {
            return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#") && l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
        }

        static bool Run(DriverHost host, string line)
        {
            var verb = line.Split(' ')[0].ToLowerInvariant();
            var rest = line.Substring(verb.Length).Trim();
            var words = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "quit": case "exit": return false;
                case "help": Console.WriteLine(Help); break;
                case "set": host.Set(words[0], rest.Substring(words[0].Length).Trim()); Console.WriteLine("ok"); break;
                case "connect": host.Connect(); Console.WriteLine("ok"); break;
                case "command": Console.WriteLine(host.Command(words[0], words.Skip(1).ToArray())); break;
                case "prop": Console.WriteLine(host.Property(words[0], rest.Substring(words[0].Length).Trim())); break;
                case "ops": foreach (var o in host.Operations) Console.WriteLine(o); break;
                case "op":
                    // The longest operation name that starts the line wins; the words after it are its arguments.
                    var name = host.Operations.Where(o => rest == o || rest.StartsWith(o + " ")).OrderByDescending(o => o.Length).FirstOrDefault();
                    if (name == null) { Console.WriteLine("error: no operation " + rest); break; }
                    var result = host.Operation(name, rest.Substring(name.Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    Console.WriteLine(result == null ? "ok" : result.ToString());
                    break;
                case "values": foreach (var v in host.Values(rest)) Console.WriteLine(v); break;
                case "props": foreach (var p in host.Properties) Console.WriteLine(p.Key + " = " + p.Value); break;
                case "ui": Console.WriteLine(host.Ui()); break;
                case "events": foreach (var e in host.Events) Console.WriteLine(e); break;
                case "console": if (!CrestronConsole.RunCommand(rest)) Console.WriteLine("error: no console command " + rest); break;
                case "errors": lock (ErrorLog.Entries) foreach (var e in ErrorLog.Entries) Console.WriteLine(e); break;
                case "wait": System.Threading.Thread.Sleep((int)(double.Parse(rest) * 1000)); break;
                case "children":
                    foreach (var c in host.Children)
                        Console.WriteLine(c.Information.Id + " : " + c.Information.Name + " (" + c.Driver.GetType().Name + ")");
                    break;
                case "child":
                    // The longest paired-device id that starts the line wins (ids may hold spaces); the rest is the command.
                    var child = host.Children.Where(c => rest.StartsWith(c.Information.Id + " ")).OrderByDescending(c => c.Information.Id.Length).FirstOrDefault();
                    if (child == null) { Console.WriteLine("error: no paired device in " + rest + " (children lists them)"); break; }
                    Run(child, rest.Substring(child.Information.Id.Length).Trim());
                    break;
                default: Console.WriteLine("error: unknown command " + verb + " (help lists them)"); break;
            }
            return true;
        }
    }
}
