// Stand-in for Crestron's DeviceDrivers SDK: a platform entity's sub-controllers (the paired devices it publishes to the
// host) and the dictionary-valued properties (a platform's managed-device list). The host stand-in reads them here.
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Newtonsoft.Json;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract partial class BaseDriverEntity
    {
        readonly List<ConfigurableDriverEntity> _subControllers = new List<ConfigurableDriverEntity>();

        /// <summary>The sub-controllers published so far, by controller id.</summary>
        public IList<ConfigurableDriverEntity> SubControllers { get { lock (_subControllers) return _subControllers.ToList(); } }

        /// <summary>Publishes the sub-controllers now present (replacing those with the same id) and drops the removed ids.</summary>
        public void UpdateSubControllers(IEnumerable<ConfigurableDriverEntity> present, IEnumerable<string> removed)
        {
            lock (_subControllers)
            {
                foreach (var id in removed ?? Enumerable.Empty<string>()) _subControllers.RemoveAll(s => s.ControllerId == id);
                foreach (var sub in present ?? Enumerable.Empty<ConfigurableDriverEntity>())
                {
                    _subControllers.RemoveAll(s => s.ControllerId == sub.ControllerId);
                    _subControllers.Add(sub);
                }
            }
        }

        /// <summary>A dictionary property's value: one entry per key, its value as JSON.</summary>
        public DriverEntityValue? CreateValueForEntries<T>(IDictionary<string, T> entries)
        {
            if (entries == null) return null;
            return new DriverEntityValue(entries.Select(e => new DriverEntityAvailableValue(e.Key,
                new DriverEntityLocalizedString(JsonConvert.SerializeObject(e.Value), null), false)).ToList());
        }
    }
}
