/*
 * Exposes a driver entity as a platform extension, builds its property map and publishes a text
 * file's contents as its main-text property. The constructor creates the property, event and
 * action maps, registers executors for DoCommands and SetPropertyValue, and creates the main-text
 * property. Configuration steps arrive through ApplyConfigurationItems, set the pincode, reconnect
 * and IP flags, and then trigger updateFile. updateFile edits the file text according to those
 * flags and the connected flag. Console, exception and disconnect events carry diagnostics
 * outward. onError writes the error properties once and latches until _hasError is cleared.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Basis;
using SOLNOTEC.Instance;

namespace SOLNOTEC.SDK.Platform
{
    public partial class CPLLCSDKPlatformExtension : ReflectedAttributeDriverEntity, IPlatformDevice, IPlatformExtension
    {
        /// <summary>
        /// These events are raised through the on* helpers below, which check for subscribers
        /// first, so raising one with no listener does nothing.
        /// </summary>
        public event sendString onExtensionConsole;
        public event sendException onExtensionException;
        public event sendIPlatformExt onExtensionDisconnect;
        /// <summary>
        /// A null message is forwarded as an empty string, so subscribers never receive null.
        /// </summary>
        protected void onConsole(string message)
        {
			if (onExtensionConsole != null)
				onExtensionConsole(message == null ? string.Empty : message);
		}
        protected void onException(string area, Exception ex)
        {
			if (onExtensionException != null)
				onExtensionException(area, ex);
        }
        protected void onDisconnect(IPlatformExtension ext)
        {
			if (onExtensionDisconnect != null)
				onExtensionDisconnect(ext);
        }
        
        public DataDrivenConfigurationController Controller { get; set; }
        public IComponentLogger Logger { get; set; }
        internal DataDrivenConfigurationController controller;
        internal DriverControllerCreationArgs args;
        internal DriverImplementationResources resources;
        internal CPLLCSDKPlatform owner;
        internal DataDrivenConfigurationControllerArgs createArguments;
        /// <summary>
        /// Licensing starts as granted; only the setter below reacts to a change.
        /// </summary>
        internal bool _isLicensed = true;
        public bool isLicensed
        {
            get { return _isLicensed; }
            // Setting false reports "License Revoked" through onError, while setting true does not
            // clear an error already shown.
            set 
            {
                onConsole($"setting {value}");
                _isLicensed = value;
                if(! _isLicensed)
                    onError("License Revoked", SOLNOTECCode.ICON_ERROR);
            }
        }
        /// <summary>
        /// When true, Link in the light subclass forwards sub-object console output, and
        /// actionColor logs its parameters; it must be set before Link to affect the forwarding.
        /// </summary>
        public bool isTesting { get; set; } = false;
		internal Dictionary<string, ICPLLCProperty> _properties;
		internal Dictionary<string, SOLNOTECEvent> _events;
		internal Dictionary<string, SOLNOTECAction> _actions;
        /// <summary>
        /// Part of the file name built in updateFile, between FN_MAIN and FN_EXT.
        /// </summary>
        internal string cccode = SOLNOTECCode.UNLICENSED;

        /// <summary>
        /// The maps are created before the try block, so they exist even if a later step throws;
        /// such a failure is reported as "constructor 01" instead of being thrown, leaving the
        /// entity without its commands or main text.
        /// </summary>
        public CPLLCSDKPlatformExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : base(id)
        {
            _properties = new Dictionary<string, ICPLLCProperty>();
            _events = new Dictionary<string, SOLNOTECEvent>();
            _actions = new Dictionary<string, SOLNOTECAction>();

            try
            {
                onConsole("constructor");

                this.args = args;
                this.resources = resources;
                this.createArguments = DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId);

                // base driver can execute "DoCommands" where multiple commands are formed as a json collection
                // and "property changes" directed to a specific property without the extended SimplArrayParameters
                ExtensionDoCommandExecutor doInvoker = new ExtensionDoCommandExecutor((c) => GetCommand(c), resources.Logger);
                AddCommand(this, StandardCommands.DoCommands, doInvoker);
                ExtensionSetPropertyValueExecutor propertyInvoker = new ExtensionSetPropertyValueExecutor((c) => GetCommand(c), resources.Logger);
                AddCommand(this, StandardCommands.SetPropertyValue, propertyInvoker);

                // establish the property holding the main text
                establishPropertyMainText();
            }
            catch(Exception e)
            {
                onException("constructor 01", e);
            }
        }
        /// <summary>
        /// Created in the constructor because updateFile always writes this property; the error,
        /// status and pincode groups exist only once a subclass calls the establish methods below.
        /// </summary>
        private void establishPropertyMainText()
        {
            _properties[SOLNOTECCode.PROP_MAIN_TEXT] = new SOLNOTECProperty<string>(this, SOLNOTECCode.PROP_MAIN_TEXT,
                null, null, null, null, false, true, false);
        }
        /// <summary>
        /// onError looks up the icon, message and status entries by key, so this must run before
        /// any error is raised.
        /// </summary>
        protected void establishPropertiesMain()
        {
            _properties[SOLNOTECCode.PROP_ERROR_ICON] = new SOLNOTECProperty<string>(this, SOLNOTECCode.PROP_ERROR_ICON,
                    null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_ERROR_MESSAGE] = new SOLNOTECProperty<string>(this, SOLNOTECCode.PROP_ERROR_MESSAGE,
                null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_ERROR_TITLE] = new SOLNOTECProperty<string>(this, SOLNOTECCode.PROP_ERROR_TITLE,
                null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_STATUS] = new SOLNOTECProperty<string>(this, SOLNOTECCode.PROP_STATUS, 
                    null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_SHOW_ERROR] = new SOLNOTECProperty<bool>(this, SOLNOTECCode.PROP_SHOW_ERROR,
                    null, null, null, null, false, true, false);            
        }
		protected void establishPropertiesPincode()
		{
            _properties[SOLNOTECCode.PROP_IP_ADDRESS] = new SOLNOTECProperty<string>(this, SOLNOTECCode.PROP_IP_ADDRESS,
                null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_CONNECT] = new SOLNOTECProperty<bool>(this, SOLNOTECCode.PROP_CONNECT,
                null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_RECONNECT] = new SOLNOTECProperty<bool>(this, SOLNOTECCode.PROP_RECONNECT,
                null, null, null, null, false, true, false);
            _properties[SOLNOTECCode.PROP_IS_CONNECTED] = new SOLNOTECProperty<bool>(this, SOLNOTECCode.PROP_IS_CONNECTED,
                null, null, null, null, false, true, false);

		}        
        /// <summary>
        /// Returns default(T) when the map is null or lacks the key; for example,
        /// getValue&lt;bool&gt;(values, "x") with no "x" entry gives false.
        /// </summary>
        protected T getValue<T>(IDictionary<string, DriverEntityValue?> values, string key)
        {
            T property = default(T);
            if (values != null && values.ContainsKey(key))
            {
                property = values[key].Value.GetValue<T>();
            }
            return property;
        }
        
        /// <summary>
        /// Every path returns null, so no per-item errors are ever reported back to the controller.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"applying {stepId} with {action}");
            foreach (var i in values)
                onConsole($"->{stepId}->{i.Key}->{i.Value}");

			// Reset first so the file is refreshed only when this call recognised at least one
			// configuration key.
			updateConfig = false;

            // The discovery step is logged but applies nothing and never refreshes the file.
            if (stepId == SOLNOTECCode.STEP_CONFIG_DISC)
                return null;
                
            switch (action)
            {
                case DataDrivenConfigurationController.ApplyConfigurationAction.ApplyConfigurationStep:
                    {
						applyAll(values);
                        break;
                    }
                case DataDrivenConfigurationController.ApplyConfigurationAction.SaveConfiguration:
                    {
						applyAll(values);
                        break;
                    }
                case DataDrivenConfigurationController.ApplyConfigurationAction.ValidateStep:
                    {
                        // Validation accepts everything without applying it, so updateConfig stays
                        // false and the file is untouched.
                        break;
                    }
            }
            if (updateConfig)
                updateFile();
            return null;
        }
        /// <summary>
        /// Keys other than the three configuration entries are ignored; each recognised key stores
        /// its boolean flag and marks the file for refresh.
        /// </summary>
        private void applyAll(IDictionary<string, DriverEntityValue?> values) 
        {
            foreach (var i in values)
            {
                onConsole($"{i.Key} with {i.Value}");
                switch (i.Key)
                {
                    case SOLNOTECCode.ENTITY_CONF_PINCODE:
                        {
                            pincodeStatus = i.Value.Value.GetValue<bool>();
                            updateConfig = true;
                            break;
                        }
					case SOLNOTECCode.ENTITY_CONF_RECONNECT:
                        {
                            disconnectStatus = i.Value.Value.GetValue<bool>();
                            updateConfig = true;
                            break;
                        }
                    case SOLNOTECCode.ENTITY_CONF_IP:
                        {
                            ipStatus = i.Value.Value.GetValue<bool>();
                            updateConfig = true;
                            break;
                        }
                }
            }
        }
		internal bool updateConfig = false;

        internal bool pincodeStatus = false;
        internal bool ipStatus = false;
        internal bool disconnectStatus = false;
        internal bool connectedStatus = false;

		/// <summary>
		/// Builds the path as owner.Directory + FN_MAIN + cccode + FN_EXT, so it depends on owner
		/// being assigned; a missing file returns silently and leaves the main text unchanged.
		/// </summary>
		internal void updateFile()
		{
            try
            {
                string _f = owner.Directory + SOLNOTECCode.FN_MAIN + cccode + SOLNOTECCode.FN_EXT;
                onConsole($"updating file - d{disconnectStatus} p{pincodeStatus} i{ipStatus} f{_f}");
                if (!System.IO.File.Exists(_f))
                    return;
                string all = System.IO.File.ReadAllText(_f);
                // Each step feeds the next. With connected=false, disconnect=false, pincode=true
                // and ip=false, CH_D01 stays, CH_D00 is removed, CH_D23 becomes CH_P01 and CH_D22
                // stays.
                string dAll = connectedStatus ? all.Replace(SOLNOTECCode.CH_D01, string.Empty) : all;
                string dpAll = !disconnectStatus && !connectedStatus ? dAll.Replace(SOLNOTECCode.CH_D00, string.Empty) : dAll;
                string dpiAll = pincodeStatus ? dpAll.Replace(SOLNOTECCode.CH_D23, SOLNOTECCode.CH_P01) : dpAll;
                string dpiiAll = ipStatus ? dpiAll.Replace(SOLNOTECCode.CH_D22, SOLNOTECCode.CH_I01) : dpiAll;
                ((SOLNOTECProperty<string>)_properties[SOLNOTECCode.PROP_MAIN_TEXT]).Value = dpiiAll;
           }
           catch (Exception e)
           {
                onException("update file 01", e);
           }
		}
        protected virtual void onUpdate()
        {
        }
        protected virtual void onClear(string message)
        {
        }
        
        protected bool _hasError { get; set; }
        /// <summary>
        /// The first error wins: while _hasError is true, later calls only log. Passing
        /// hasError=false updates the properties without latching.
        /// </summary>
        protected virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true)
        {
			onConsole($"error message={message} icon={icon} hasError={hasError}");

			if(_hasError)
				return;
				
			_hasError = hasError;
            
			// Batched, so the icon, the cleared message, the status text and onClear's changes are
			// published together.
			using (PropertyChangeTracker.StartBatchedUpdate(false))
			{
				((SOLNOTECProperty<string>)_properties[SOLNOTECCode.PROP_ERROR_ICON]).Value = icon;
				((SOLNOTECProperty<string>)_properties[SOLNOTECCode.PROP_ERROR_MESSAGE]).Value = string.Empty;
				((SOLNOTECProperty<string>)_properties[SOLNOTECCode.PROP_STATUS]).Value = message;
				onClear(message);
			}
        }
        
        public void Update()
        {
            onUpdate();
        }
        /// <summary>
        /// Does nothing by default; subclasses build their properties and sub-entities here.
        /// </summary>
        public virtual void Link()
        {
        }
    }
}
