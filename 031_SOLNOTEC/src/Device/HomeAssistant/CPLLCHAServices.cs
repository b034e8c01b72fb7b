/*
 * Groups the services of one domain, keyed by service name.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAServices
    {
        public CPLLCHAServices()
        {

        }
        public string domain { get; set; }
        public Dictionary<string, CPLLCHAService> services { get; set; }
        /// <summary>
        /// services must be set first; n0 adds group separators, so 1200 services print as 1,200
        /// under an English culture.
        /// </summary>
        public override string ToString()
        {
            return $"{domain} x {services.Count:n0}";
        }
    }
}
