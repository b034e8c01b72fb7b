// Stand-in for Crestron's DeviceDrivers SDK: the sub-controllers a platform driver adds for its paired devices
// (UpdateSubControllers), kept where the host stand-in reads them, and a value made of a dictionary's entries.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract partial class BaseDriverEntity
    {
        readonly List<ConfigurableDriverEntity> _subControllers = new List<ConfigurableDriverEntity>();

        /// <summary>Host side: the paired devices' entities this entity added, and when the list changes.</summary>
        public IList<ConfigurableDriverEntity> SubControllers { get { lock (_subControllers) return _subControllers.ToList(); } }
        public event Action SubControllersChanged;

        /// <summary>Adds the entities given and removes those with the ids given (an id added twice is kept once).</summary>
        public void UpdateSubControllers(IEnumerable<ConfigurableDriverEntity> add, IEnumerable<string> remove)
        {
            lock (_subControllers)
            {
                _subControllers.RemoveAll(s => remove.Contains(s.ControllerId));
                foreach (var s in add)
                    if (!_subControllers.Any(x => x.ControllerId == s.ControllerId)) _subControllers.Add(s);
            }
            SubControllersChanged?.Invoke();
        }

        /// <summary>A value listing a dictionary's entries, one "key: v1, v2, ..." each (the entry's public properties).</summary>
        public DriverEntityValue CreateValueForEntries<T>(IDictionary<string, T> entries)
        {
            return new DriverEntityValue(string.Join("; ", entries.Select(e => e.Key + ": " +
                string.Join(", ", typeof(T).GetProperties().Select(p => p.GetValue(e.Value))))));
        }
    }
}
