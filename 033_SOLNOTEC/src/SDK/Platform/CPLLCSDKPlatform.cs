/*
 * Root platform entity: its constructor stores the creation arguments and resources, reads testing
 * mode from the assembly, and records the driver data directory. Console messages reach the logger
 * only in testing mode, while exceptions are also written to the Crestron console and the error
 * log in every mode. establishLicense passes channelID to the license key and subscribes
 * onLicensed. That callback then copies the resulting license state onto every extension in the
 * extensions dictionary, so extensions must be registered there to receive it.
 */
using System;
using System.IO;

using System.Security.Cryptography.X509Certificates;

using System.Collections;
using System.Collections.Generic;

using Formatting = Newtonsoft.Json.Formatting;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

using Crestron;
using Crestron.SimplSharp;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.Support;
using SOLNOTEC.License;

namespace SOLNOTEC.SDK.Platform
{
	public partial class CPLLCSDKPlatform : ReflectedAttributeDriverEntity
	{
		/// <summary>
		/// Created from the executing assembly; its isLicensed value is read in establishLicense
		/// and again whenever onLicensed runs.
		/// </summary>
		LicenseKey license = new LicenseKey(System.Reflection.Assembly.GetExecutingAssembly(), 60);

		bool _testing = false;
		internal bool testing { get { return _testing; } set { _testing = value; } }

		internal readonly List<ConfigurableDriverEntity> platforms = new List<ConfigurableDriverEntity>();
        internal Dictionary<string, IPlatformExtension> extensions = new Dictionary<string, IPlatformExtension>();
		internal DataDrivenConfigurationController Controller { get; set; } = null;

				
		IDictionary<string, global::Definitions.PlatformManagedDevice> _ManagedDevices = new Dictionary<string, global::Definitions.PlatformManagedDevice>();
		[EntityProperty(Id = "platform:managedDevices")]
		public IDictionary<string, global::Definitions.PlatformManagedDevice> ManagedDevices
		{
			get
			{
				return _ManagedDevices;
			}
			set
			{
				_ManagedDevices = value;
			}
		}

		string _Directory = null;
		public string Directory
		{
			get
			{
				return _Directory;
			}
			set
			{
				_Directory = value;
			}
		}
       
		internal string className = null;
		internal string channelID = null;
		internal DriverControllerCreationArgs args = null;
		internal DriverImplementationResources resources = null;
		internal SOLNOTECLogger logger = new SOLNOTECLogger();

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(SDK.Kasa.Local.metadata.PlatformID)
        {
            this.args = args;
			this.resources = resources;
			this.testing = CPLLCIO.isTesting(GetType().Assembly);

			// The logger is started and its displayMessage routed to the Crestron console only in
			// testing mode; otherwise onConsole discards everything, including the two startup
			// messages that follow.
			if (testing)
			{
				this.logger.Start();
				this.logger.displayMessage += message => CrestronConsole.PrintLine(message);
			}

            onConsole(String.Format(SDK.Kasa.Local.metadata.platformStarted, testing));
            onConsole(SDK.Kasa.Local.metadata.platformInit);

			Directory = args.DriverDataDirectoryPath;
		}
		/// <summary>
		/// channelID defaults to null, so it has to be assigned before this runs. The handler is
		/// added with +=, so calling this twice would make each license event run onLicensed twice.
		/// </summary>
		protected void establishLicense()
		{
			onConsole(String.Format(SDK.Kasa.Local.metadata.licenseStatus, license.isLicensed));
			license.setID(channelID);
			license.onLicensed += onLicensed;
		}

        protected void onConsole(string message)
		{
			if (!testing)
			{
				return;
			}
			this.logger.Log(message);
		}
		/// <summary>
		/// Builds "area exception: message" once per target, for example area "Link" with message
		/// "timeout" gives "Link exception: timeout". Only the onError copy depends on testing
		/// mode.
		/// </summary>
		protected void onException(string area, Exception ex)
		{
			onError(area + " exception: " + ex.Message);
			CrestronConsole.PrintLine(area + " exception: " + ex.Message);
			ErrorLog.Error(area + " exception: " + ex.Message);
		}
		protected void onError(string message)
		{
			// Frames the message between two separator lines prefixed with className; a null
			// className simply adds nothing to the concatenation.
			onConsole("\r\n" + className + "-----");
			onConsole("\r\n" + className + " exception: " + message);
			onConsole("\r\n" + className + "-----");
		}
		/// <summary>
		/// Licensing
		/// </summary>
		private void onLicensed()
		{
			onConsole(String.Format(SDK.Kasa.Local.metadata.licenseStatus, license.isLicensed));
			if (license.isLicensed)
			{
				onConsole("\r\n" + className + "-----");
			}
			else
			{
				onError("\r\n" + className + "LICENSED: " + SDK.Kasa.Local.metadata.License);
			}
			
			// Runs whether or not licensing succeeded, so extensions are also switched to
			// unlicensed when the check fails.
			foreach (KeyValuePair<string, IPlatformExtension> platform in extensions)
			{
				platform.Value.isLicensed = license.isLicensed;
			}
		}
	}
}
