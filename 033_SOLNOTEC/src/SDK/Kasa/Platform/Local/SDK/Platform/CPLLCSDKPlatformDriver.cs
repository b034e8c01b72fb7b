/*
 * Base driver for platform extensions, exposing console, exception and disconnect events that its
 * protected helpers raise only when a handler is attached. It holds the configuration controller,
 * a logger, a back-reference to the platform, and string-keyed dictionaries of properties, events
 * and actions. A licensed flag is kept both in a field and in a bool property entry, and Update
 * and Link are empty virtual hooks for subclasses to override.
 */
using System;
using System.Collections.Generic;
using Crestron;

using Crestron.SimplSharp;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;

using System.Net.Http;

using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Kasa.Platform.Local.SDK.Platform
{
	public partial class CPLLCSDKPlatformDriver : ReflectedAttributeDriverEntity, IPlatformDevice, IPlatformExtension, IDisposable
	{
		protected CPLLCSDKPlatformDriver(string id) : base(id) { }

		// Console Output
		public event sendString onExtensionConsole;
		// Exception Output
		public event sendException onExtensionException;
		// Disconnect
		public event sendIPlatformExt onExtensionDisconnect;

		/// <summary>
		/// Raises the console event only when a handler exists; a null message is replaced with an
		/// empty string so handlers never receive null.
		/// </summary>
		protected void onConsole(string message)
		{
			if (onExtensionConsole != null)
			{
				if (message == null)
				{
					message = string.Empty;
				}
				onExtensionConsole(message);
			}
		}
		protected void onException(string area, Exception ex)
		{

			if (onExtensionException != null)
			{
				// output extension exception
				onExtensionException(area, ex);
			}
		}
		protected void onDisconnect(IPlatformExtension ext)
		{
			if (onExtensionDisconnect != null)
			{
				onExtensionDisconnect(ext);
			}
		}

		public DataDrivenConfigurationController Controller { get; set; }
		// File Logger or whatever logging mechanism is in place
		public IComponentLogger Logger { get; set; }

		internal CPLLCSDKPlatform platform = null;
		internal Dictionary<string, ICPLLCProperty> properties = new Dictionary<string, ICPLLCProperty>();
		internal Dictionary<string, SOLNOTECEvent> events = new Dictionary<string, SOLNOTECEvent>();
		internal Dictionary<string, SOLNOTECAction> actions = new Dictionary<string, SOLNOTECAction>();
        internal DataDrivenConfigurationControllerArgs config = null;

        /// <summary>
        /// Starts as true and keeps that value until the platform's license callback assigns the
        /// extension's isLicensed.
        /// </summary>
        private bool _licensed = true;
        private bool _testing = false;

        public bool isTesting {
            get { return _testing; }
            set { _testing = value; }
        }

        /// <summary>
        /// The setter needs a SOLNOTECProperty&lt;bool&gt; already registered in properties under
        /// the metadata isLicensed key; a missing key makes the dictionary indexer throw.
        /// </summary>
        public bool isLicensed {
            get { return _licensed;  }
            set
            {                
                _licensed = value;
                (properties[SOLNOTEC.SDK.Kasa.Local.metadata.isLicensed] as SOLNOTECProperty<bool>).Value = value;
            }
        }

		public virtual void Update()
		{

		}
		public virtual void Link()
		{

		}
	}
}
