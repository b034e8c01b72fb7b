// Stand-in for the DeviceDrivers SDK's sub-controllers: a platform entity hands the host the paired devices it adds and
// the ids of those it removes; the host (stubs/CrestronHome/EntityHost.cs) drives each added one as an entity of its own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract partial class BaseDriverEntity
    {
        /// <summary>Host side: sub-controllers added and removed.</summary>
        public event Action<IList<ConfigurableDriverEntity>, IList<string>> SubControllersUpdated;

        protected void UpdateSubControllers(IEnumerable<ConfigurableDriverEntity> add, IEnumerable<string> remove)
        {
            SubControllersUpdated?.Invoke(add?.ToList() ?? new List<ConfigurableDriverEntity>(), remove?.ToList() ?? new List<string>());
        }
    }
}
