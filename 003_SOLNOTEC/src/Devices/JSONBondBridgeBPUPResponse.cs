/*
 * Holds one parsed message as plain settable fields: eleven string values under single-letter
 * keys, a free-form JToken payload, and an error id and message pair. It has no logic of its own.
 * The public parameterless constructor and the get/set pairs let Newtonsoft.Json create an
 * instance and fill each property from the JSON key of the same name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeBPUPResponse
    {
        private String _B;
        private String _d;
        private String _v;
        private String _t;
        private String _i;
        private String _s;
        private String _m;
        private String _f;
        private String _x;
        private String _U;
        /// <summary>
        /// Typed as JToken rather than a class so the payload can be an object, an array or a bare
        /// value; callers must check its Type before reading it as any one shape.
        /// </summary>
        private JToken _b;
        /// <summary>
        /// The error details sit beside the normal fields, so one instance can carry both; when
        /// filled from JSON, err_id stays null if its key is absent.
        /// </summary>
        private String _err_id;
        private String _err_msg;

        public JSONBondBridgeBPUPResponse() {}

        public string B
        {
            get { return this._B; }
            set { this._B = value; }
        }

        public string d
        {
            get { return this._d; }
            set { this._d = value; }
        }

        public string v
        {
            get { return this._v; }
            set { this._v = value; }
        }

        public string t
        {
            get { return this._t; }
            set { this._t = value; }
        }

        public string i
        {
            get { return this._i; }
            set { this._i = value; }
        }

        public string s
        {
            get { return this._s; }
            set { this._s = value; }
        }

        public string m
        {
            get { return this._m; }
            set { this._m = value; }
        }

        public string f
        {
            get { return this._f; }
            set { this._f = value; }
        }

        public string x
        {
            get { return this._x; }
            set { this._x = value; }
        }

        public string U
        {
            get { return this._U; }
            set { this._U = value; }
        }

        public JToken b
        {
            get { return this._b; }
            set { this._b = value; }
        }

        public string err_id
        {
            get { return this._err_id; }
            set { this._err_id = value; }
        }

        public string err_msg
        {
            get { return this._err_msg; }
            set { this._err_msg = value; }
        }
    }
}
