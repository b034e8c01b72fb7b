// Stand-in for Crestron's DeviceDrivers SDK: a platform entity's sub-controllers (the devices it pairs, each an entity
// with its own configuration) and a dictionary property's value, as 038's platform hands them to the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract partial class BaseDriverEntity
    {
        /// <summary>Host side: the sub-controllers the entity adds and the ids it removes.</summary>
        public event Action<IList<ConfigurableDriverEntity>, IList<string>> SubControllersChanged;

        readonly List<ConfigurableDriverEntity> _subControllers = new List<ConfigurableDriverEntity>();

        /// <summary>Host side: the sub-controllers published so far.</summary>
        public IList<ConfigurableDriverEntity> SubControllers { get { lock (_subControllers) return _subControllers.ToList(); } }

        public void UpdateSubControllers(IEnumerable<ConfigurableDriverEntity> controllersToAdd, IEnumerable<string> controllersToRemove)
        {
            var add = (controllersToAdd ?? Enumerable.Empty<ConfigurableDriverEntity>()).ToList();
            var remove = (controllersToRemove ?? Enumerable.Empty<string>()).ToList();
            lock (_subControllers)
            {
                _subControllers.RemoveAll(s => remove.Contains(s.ControllerId) || add.Any(a => a.ControllerId == s.ControllerId));
                _subControllers.AddRange(add);
            }
            SubControllersChanged?.Invoke(add, remove);
        }

        /// <summary>A dictionary property's value: one entry a key, titled with the entry's [EntityProperty] values.</summary>
        public DriverEntityValue? CreateValueForEntries<T>(IDictionary<string, T> entries) => entries == null ? (DriverEntityValue?)null : Entries((System.Collections.IDictionary)entries);

        internal static DriverEntityValue Entries(System.Collections.IDictionary entries)
        {
            return new DriverEntityValue(entries.Keys.Cast<object>().Select(k => new DriverEntityAvailableValue(k.ToString(),
                new DriverEntityLocalizedString(describe(entries[k]), null), false)));
        }

        static string describe(object entry)
        {
            var values = entry.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetCustomAttribute<EntityPropertyAttribute>() != null)
                .Select(p => p.Name + ":" + p.GetValue(entry));
            return "{" + string.Join(" ", values) + "}";
        }
    }
}
