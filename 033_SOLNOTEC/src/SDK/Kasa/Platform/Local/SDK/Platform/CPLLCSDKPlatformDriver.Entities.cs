using System.Collections.Generic;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Kasa.Platform.Local.SDK.Platform
{
    /// <summary>
    /// The driver's property and action dictionaries under the names the light entity and its capabilities use, and
    /// its platform as the light's owner.
    /// </summary>
    public partial class CPLLCSDKPlatformDriver
    {
        internal Dictionary<string, ICPLLCProperty> _properties { get { return properties; } }
        internal new Dictionary<string, ICPLLCProperty> Properties { get { return properties; } }
        internal Dictionary<string, SOLNOTECAction> Actions { get { return actions; } }
        internal new Dictionary<string, SOLNOTECAction> Commands { get { return actions; } }
        internal CPLLCSDKPlatform owner { get { return platform; } set { platform = value; } }
    }
}
