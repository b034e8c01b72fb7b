/*
 * Holds one named value of type T together with its previous value and a changed flag. Type is the
 * PropertyTypes member whose name matches T's simple type name, or Unknown. Each assignment to
 * Value shifts the current value into Original and recomputes Changed.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECAttribute<T> : ICPLLCAttribute<T>
    {
        public override string ToString()
        {
            return String.Format("ID:[{0,-21}]  C:[{1,-5}]  V:[{2}]", Name, Changed, _value);
        }

        public SOLNOTECAttribute(string key)
        {
            Name = key;
            _value = default(T);
            Original = default(T);
            try
            {
                // Array names are not stripped here, so int[] ("Int32[]") fails to parse and
                // becomes Unknown.
                Type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception)
            {
                Type = PropertyTypes.Unknown;
            }



        }

        public string Name { get; set; }
        public T Original { get; set; }

        public bool Changed { get; set; }

        public PropertyTypes Type { get; set; }

        private T _value { get; set; }
        public T Value
        {
            get { return _value; }
            set
            {
                this.Original = this._value;

                this._value = value;
                // Only the last two values are compared: setting 3 then 5 gives Changed true, and
                // setting 5 again makes Original 5 and Changed false.
                this.Changed = !EqualityComparer<T>.Default.Equals(this._value, this.Original);

            }
        }

        public void Remove() { }
    }
}
