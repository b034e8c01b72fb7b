// Stand-in for the Crestron Home host: the devices a DeviceDrivers platform pairs (its sub-controllers). Each one is
// started as the host starts a device it is given: its configuration gets its saved values (<part>.<id>.config) and
// is applied; then it takes the same commands as the platform.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace CrestronHome
{
    public partial class EntityHost
    {
        readonly ConfigurableDriverEntity _child;
        readonly Dictionary<string, EntityHost> _children = new Dictionary<string, EntityHost>();

        /// <summary>The paired devices by id.</summary>
        public IDictionary<string, EntityHost> Children { get { lock (_children) return new Dictionary<string, EntityHost>(_children); } }

        IEnumerable<ConfigurableDriverEntity> Entities => _child != null ? new[] { _child } : (IEnumerable<ConfigurableDriverEntity>)Controller.Entities;

        /// <summary>A device the platform paired.</summary>
        EntityHost(string part, ConfigurableDriverEntity child)
        {
            _part = part + "." + child.ControllerId;
            _child = child;
            var id = child.ControllerId;
            child.Entity.EventRaised += (name, title) => record(id + " " + name, title);
            if (child.ConfigurationController != null) child.ConfigurationController.ValueSaved += (k, v) => save();
        }

        void pair(IList<ConfigurableDriverEntity> add, IList<string> remove)
        {
            lock (_children) foreach (var id in remove) _children.Remove(id);
            foreach (var c in add)
            {
                lock (_children) if (_children.ContainsKey(c.ControllerId)) continue;
                var child = new EntityHost(_part, c);
                lock (_children) _children[c.ControllerId] = child;
                Console.WriteLine("PAIRED " + c.ControllerId + " (" + c.Entity.GetType().Name + ")");
                child.Start();
            }
        }
    }
}
