/*
 * Holds one typed value under a name, keeping the previous value and whether the latest assignment
 * changed it. The PropertyTypes tag is derived from the CLR name of T and falls back to Unknown
 * when that name is not a member.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECAttribute<T> : ICPLLCAttribute<T>, ICPLLCAttribute
    {
        public override string ToString()
        {
            return string.Format("ID:[{0,-21}]  C:[{1,-5}]  V:[{2}]", this.Name, this.Changed, this._value);
        }

        public SOLNOTECAttribute(string key)
        {
            Name = key;
            _value = default(T);
            Original = default(T);

            try
            {
                Type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception) { Type = PropertyTypes.Unknown; }
        }

        public string Name { get; set; }

        public T Original { get; set; }

        public bool Changed { get; set; }

        public PropertyTypes Type { get; set; }

        private T _value { get; set; }

        public T Value
        {
            get => _value;
            set
            {
                // Original becomes the value held before this assignment, so Changed reflects only
                // the latest set: 0→5 gives true, then setting 5 again gives false.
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
