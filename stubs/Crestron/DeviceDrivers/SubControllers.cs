// Stand-in for Crestron's DeviceDrivers SDK, the sub-controllers of a platform driver: an entity (the platform) hands
// the host the entities of its paired devices (UpdateSubControllers), and the dispatching controller takes them in
// beside the root entity, tells the host (SubControllersAdded) and disposes them with the rest.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract partial class BaseDriverEntity
    {
        /// <summary>Host side: the entities added and the controller ids removed.</summary>
        public event Action<IList<ConfigurableDriverEntity>, IList<string>> SubControllersChanged;

        protected void UpdateSubControllers(IList<ConfigurableDriverEntity> add, IList<string> remove)
        {
            SubControllersChanged?.Invoke((add ?? new List<ConfigurableDriverEntity>()).ToList(), (remove ?? new List<string>()).ToList());
        }
    }

    public partial class DispatchingDeviceController
    {
        /// <summary>Host side: sub-controllers taken in, each to be configured as the host pairs it.</summary>
        public event Action<ConfigurableDriverEntity> SubControllerAdded;

        void watch(ConfigurableDriverEntity entity)
        {
            entity.Entity.SubControllersChanged += (add, remove) =>
            {
                lock (_entities) _entities.RemoveAll(e => remove.Contains(e.ControllerId));
                foreach (var e in add)
                {
                    lock (_entities)
                    {
                        if (_entities.Any(x => x.ControllerId == e.ControllerId)) continue;
                        _entities.Add(e);
                    }
                    watch(e);
                    SubControllerAdded?.Invoke(e);
                }
            };
        }
    }
}
