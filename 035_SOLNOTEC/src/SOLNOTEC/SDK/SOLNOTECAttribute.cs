/*
 * Holds one named value of type T with change tracking. Each assignment to Value records the
 * previous value in Original and sets Changed when the two differ by EqualityComparer<T>.Default.
 * The constructor derives Type from T's name, as action parameters do, falling back to Unknown.
 */
namespace SOLNOTEC.SDK
{
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.Models;

	public class SOLNOTECAttribute<T> : ICPLLCAttribute<T>, ICPLLCAttribute
    {
        public string Name { get; set; }
        public T Original { get; set; }
        public bool Changed { get; set; }
        public PropertyTypes Type { get; set; }
        private T _value { get; set; }

		public SOLNOTECAttribute(string key)
		{
            Name = key;

            this._value = default(T);
            this.Original = default(T);

            //everything is a string already
            try
            {
                // For T = int the name is "Int32". Array names such as "String[]" cannot match an
                // enum member, so they become Unknown.
                this.Type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception)
            {
                this.Type = PropertyTypes.Unknown;
            }
        }

		public override string ToString()
		{
            return string.Format("{0} ({1}) - {2}", this.Name, this.Changed, this._value);
		}

        public T Value
        {
            get
            {
                return _value;
            }
            // Changed reflects only the latest assignment: setting 5 and then 5 again leaves
            // Original 5 and Changed false.
            set
            {
                Original = _value;
                _value = value;
                Changed = !EqualityComparer<T>.Default.Equals(_value, Original);
            }
        }

        public void Remove()
		{
		}
	}
}
