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

        public void UpdateSubControllers(IList<ConfigurableDriverEntity> controllersToAdd, IList<string> controllersToRemove)
        {
            SubControllersChanged?.Invoke(controllersToAdd.ToList(), controllersToRemove.ToList());
        }

        /// <summary>A dictionary property's value: one entry a key, titled with the entry's [EntityProperty] values.</summary>
        public DriverEntityValue CreateValueForEntries<T>(IDictionary<string, T> entries) => Entries((System.Collections.IDictionary)entries);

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
