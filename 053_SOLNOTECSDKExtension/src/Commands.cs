/*
 * Holds one command entry as a plain mutable record, with strings starting empty, Index at zero
 * and flags false, and renders all its fields as one line of text.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class Commands
    {
        int _Index;
        /// <summary>
        /// String fields start as empty strings rather than null, so readers see "" until a setter
        /// runs; the setters store any value, null included, unchecked.
        /// </summary>
        string _Command = string.Empty;
        string _Icon = string.Empty;
        string _URL = string.Empty;
        string _Payload = string.Empty;
        bool _Display;
        bool _Error;

        public Commands()
        { }

        public int Index
        {
            get { return _Index; }
            set { _Index = value; }
        }
        public string Command
        {
            get { return _Command; }
            set { _Command = value; }
        }
        public string Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        public string Payload
        {
            get { return _Payload; }
            set { _Payload = value; }
        }
        public bool Display
        {
            get { return _Display; }
            set { _Display = value; }
        }
        public bool Error
        {
            get { return _Error; }
            set { _Error = value; }
        }

        public override string ToString()
        {
            // Payload is placed last; a null string set through a property prints as empty text,
            // and the flags print as True or False.
            return string.Format("Index:{0} Command:{1} Icon:{2} URL:{3} Display:{4} Error:{5} Payload:{6}", Index, Command, Icon, URL, Display, Error, Payload);
        }
    }
}
