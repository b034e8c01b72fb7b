// Stand-in for Crestron's SDK (Crestron.SimplSharp): console, error log, timers and environment as the parts call them.
using System;
using System.Collections.Generic;

namespace Crestron.SimplSharp
{
    public enum ConsoleAccessLevelEnum { AccessOperator, AccessProgrammer, AccessAdministrator }

    public delegate void SimplSharpProConsoleCmdFunction(string cmdParameters);

    public static class CrestronConsole
    {
        static readonly Dictionary<string, SimplSharpProConsoleCmdFunction> _commands =
            new Dictionary<string, SimplSharpProConsoleCmdFunction>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every line printed, for the host stand-in and tests to read.</summary>
        public static Action<string> OnLine;

        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
            OnLine?.Invoke(message);
        }
        public static void PrintLine(string format, params object[] args) { PrintLine(string.Format(format, args)); }

        public static bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction function, string name, string help, ConsoleAccessLevelEnum level)
        {
            lock (_commands)
            {
                if (_commands.ContainsKey(name)) return false;
                _commands[name] = function;
                return true;
            }
        }

        /// <summary>Host side: runs a line typed at the processor console ("NAME parameters").</summary>
        public static bool RunCommand(string line)
        {
            var text = (line ?? "").Trim();
            var space = text.IndexOf(' ');
            var name = space < 0 ? text : text.Substring(0, space);
            SimplSharpProConsoleCmdFunction function;
            lock (_commands) { if (!_commands.TryGetValue(name, out function)) return false; }
            function(space < 0 ? "" : text.Substring(space + 1).Trim());
            return true;
        }
    }

    public static class ErrorLog
    {
        /// <summary>Every entry written, for the host stand-in and tests to read.</summary>
        public static readonly List<string> Entries = new List<string>();

        static void write(string level, string message)
        {
            var line = level + ": " + message;
            lock (Entries) Entries.Add(line);
            Console.Error.WriteLine(line);
        }
        public static void Error(string message) { write("Error", message); }
        public static void Error(string format, params object[] args) { write("Error", string.Format(format, args)); }
        public static void Exception(string message, Exception ex) { write("Exception", message + " " + ex); }
    }
}
