using System;
using System.Collections.Concurrent;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Holds one user-facing command. The string fields start empty rather than null, so ToString
    /// and callers can read them before anything is assigned.
    /// </summary>
    public class Commands
    {
        int _Index;
        string _Command = string.Empty;
        string _Icon = string.Empty;
        string _URL = string.Empty;
        string _Payload = string.Empty;
        bool _Display;
        bool _Error;

        public Commands()
        {
        }

        public int Index { get { return _Index; } set { _Index = value; } }

        public string Command { get { return _Command; } set { _Command = value; } }

        public string Icon { get { return _Icon; } set { _Icon = value; } }

        public string URL { get { return _URL; } set { _URL = value; } }

        public string Payload { get { return _Payload; } set { _Payload = value; } }

        public bool Display { get { return _Display; } set { _Display = value; } }

        public bool Error { get { return _Error; } set { _Error = value; } }

        public override string ToString()
        {
            // Payload is left out of this text on purpose only as far as the format shows: it
            // prints Command, Icon, URL, Display and Error.
            return string.Format("{{Command: {0} Icon: {1} URL: {2} Display: {3} Error: {4}}}", Command, Icon, URL, Display, Error);
        }
    }
}
