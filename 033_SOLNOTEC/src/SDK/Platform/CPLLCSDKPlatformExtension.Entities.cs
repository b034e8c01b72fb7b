using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The entity's property, action and event dictionaries and its configuration under the names the outlet entity
    /// uses, and the display properties it sets.
    /// </summary>
    public partial class CPLLCSDKPlatformExtension
    {
        internal new Dictionary<string, ICPLLCProperty> Properties { get { return _properties; } }
        internal Dictionary<string, SOLNOTECAction> Actions { get { return _actions; } }
        internal new Dictionary<string, SOLNOTECEvent> Events { get { return _events; } }
        internal DataDrivenConfigurationController IoController { get { return Controller; } set { Controller = value; } }
        internal DataDrivenConfigurationControllerArgs deviceEntity { get { return createArguments; } }

        protected void setLastProperty(bool value) { setProperty("Last", value); }
        protected void setSelectedProperty(bool value) { setProperty("Selected", value); }
        protected void setHiddenProperty(bool value) { setProperty("Hidden", value); }
        protected void setVisibleProperty(bool value) { setProperty("Visible", value); }
        protected void setGroupNameProperty(string value) { setProperty("GroupName", value); }

        /// <summary>
        /// The device properties every update writes: its name, whether it is online, and the connection texts.
        /// </summary>
        protected void setDefaultProperties()
        {
            setProperty("FriendlyName", string.Empty);
            setProperty("Online", false);
            setProperty("CommunicationErrorDetails", string.Empty);
            setProperty("ConnectionErrorDetails", string.Empty);
        }

        void setProperty<T>(string id, T value)
        {
            if (!_properties.ContainsKey(id))
                _properties[id] = new SOLNOTECProperty<T>(this, id, null, null, null, null, false, true, false);
            ((SOLNOTECProperty<T>)_properties[id]).Value = value;
        }
    }
}
