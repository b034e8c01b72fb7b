/*
 * Holds one named value of type T and tracks whether the last assignment changed it. Each time
 * Value is set, the previous value is copied to Original and Changed is worked out with the
 * default equality comparer. Type is derived once from T's CLR name in the constructor.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;

using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       				// For Basic SIMPL#Pro classes

using Crestron.DeviceSupport.Events;
using Crestron.DeviceSupport.Enumerations;
using Crestron.DeviceSupport.Parameters;
using Crestron.DeviceSupport.Resources;
using Crestron.DeviceSupport.Responses;
using Crestron.DeviceSupport.Common;
using Crestron.DeviceSupport.Types;
using Crestron.DeviceSupport.Device;
using Crestron.DeviceSupport.Instance;
using Crestron.DeviceSupport.Templates;
using Crestron.DeviceSupport.Exceptions;
using Crestron.DeviceSupport.Protocol;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECAttribute<T> : ICPLLCAttribute<T>, ICPLLCAttribute
    {
        private string Name_Internal { get; set; }
        public string Name
        {
            get { return Name_Internal; }
            set { Name_Internal = value; }
        }

        private T Original_Internal { get; set; }
        public T Original
        {
            get { return Original_Internal; }
            set { this.Original_Internal = value; }
        }

        private bool Changed_Internal = false;
        public bool Changed
        {
            get { return Changed_Internal; }
            set { this.Changed_Internal = value; }
        }

        private PropertyTypes Type_Internal = PropertyTypes.String;
        public PropertyTypes Type
        {
            get { return Type_Internal; }
            set { Type_Internal = value; }
        }
        /// <summary>
        /// Backing field for Value; the constructor writes it through Value_set so Changed is not
        /// updated there.
        /// </summary>
        private T value_internal;                                   // non shown variable, used for setting/getting of `T Value`
        private T Value_get() { return value_internal; }            // getter
        private void Value_set(T b) { value_internal = b; }         // setter

        /// <summary>
        /// Changed reflects only the last assignment, e.g. from 5, setting 7 gives Original 5 and
        /// Changed true, and setting 7 again gives Original 7 and Changed false.
        /// </summary>
        public T Value
        {
            get { return Value_get(); }
            set             // turned into a method to set Changed variable based on Value_set() equality
            {
                // setup original value
                Original = Value_get();
                // setup new Value
                Value_set(value);
                // updates the Changed dependent on if the last value != current value
                Changed = !EqualityComparer<T>.Default.Equals(Value_get(), Original);
            }
        }


        /** CONSTRUCTOR **/
        public SOLNOTECAttribute(string key)
        {
            // Name is set directly, while Value and Original both start at default(T) and Changed
            // stays false.
            this.Name = key;
            this.Value_set(default(T));
            this.Original = default(T);

            // T's CLR name must match a PropertyTypes member, e.g. Int32 maps to
            // PropertyTypes.Int32; a type with no matching member becomes Unknown.
            try { this.Type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name); } catch (Exception) { this.Type = PropertyTypes.Unknown; }
        }
        public override string ToString()
        {
            // Value is inserted with its ToString output, so a null value shows as empty quotes.
            return string.Format(@"<Attribute Name={0} Changed={1} Value='{2}' />", Name, Changed, Value);
        }

        public void Remove()
        {
        }
    }
}
