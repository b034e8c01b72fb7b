/*
 * Driver extension that shows license status on a generated UI page. A static device descriptor
 * holds the options and is changed by configuration. The constructor checks for a .clz file,
 * registers the configuration options, prepares 60 status buttons and sets up their properties.
 * Applying configuration reads the Home/Room options and the SKUs string into the descriptor. It
 * then links the license manager to this processor's address and loads the licenses for those
 * SKUs. It then rebuilds the UI program. Later license updates come back through onUpdate, which
 * rebuilds the UI and writes each license's SKU, id and ACTIVE/INACTIVE status into the button at
 * the same position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class Extension : CPLLCSDKExtensionLM
    {
        /// <summary>
        /// Static, so the one descriptor is passed to the base class and shared by every Extension
        /// instance. ApplyConfigurationItems overwrites hasHome, hasRoom and licenseKey on it.
        /// </summary>
        private static SOLNOTECBaseDevice device = new SOLNOTECBaseDevice
        {
            debugPrefix = "EXT",
            licenseKey = "LI:DL:SOLNOTEC:SDK:LM",
            Name = "SOLNOTEC SDK License Manager",
            ui = "SDKLicenseManager.ui",
            URL = "https://vendor.example/license-manager.git",
            isExtension = true,
            isSerial = false,
            promptScreen = true,
            promptPin = false,
            promptClick = false,
            promptTileOnly = false,
            promptTransition = false,
            promptAuto = false,
            promptStop = false,
            promptFields = false,
            promptFeedback = false,
            promptIcons = true,
            promptPolling = false,
            defClick = false,
            defFeedback = false,
            defHome = false,
            defRoom = true,
            defTileOnly = false
        };
        private LicenseManager _licenseFile = new LicenseManager();
        /// <summary>
        /// One status button per displayable license. createUI and onUpdate index this list by
        /// license position, so only 60 licenses fit; a 61st would index past the list and throw.
        /// </summary>
        private List<CPLLCSDKExtensionUIStatusButton> licenseUIStatusButtonList = new List<CPLLCSDKExtensionUIStatusButton>();
        private bool _isCompiled { get; set; }
        private bool _hasClzFile { get; set; }
        private string baseURL = "https://vendor.example/User/";
        private int basePort = 57601;
        private int baseDelay = 30;

        private LicenseManager licenseFile
        {
            get { return _licenseFile; }
            set { _licenseFile = value; }
        }

        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources )
            : base(args, resources, device)
        {
            try
            {
                onConsole ( "Extension Class" );
                checkForHidden();
                cfgStandardOptions();
                // Button indexes run from 0 to 59 and button ids from 100 to 159. Each button
                // starts empty and inactive until onUpdate fills it.
                for (int i = 0; i < 60; i++ )
                {
                    var button = new CPLLCSDKUIXButton
                    {
                        index = i,
                        id = string.Empty,
                        icon = string.Empty,
                        text = string.Empty,
                        uiText = string.Empty,
                        uiFeedback = string.Empty,
                        uiMoving = string.Empty,
                        active = false,
                        hasAction = false,
                        actionParameters = string.Empty,
                        hasNavigation = false,
                        navigation = string.Empty,
                        navigationParameters = string.Empty,
                        noAttributes = false,
                        hasStatusIcon = false
                    };
                    var statusButton = new CPLLCSDKExtensionUIStatusButton(this, device, button, 100 + i);
                    // Same as +=: exceptions raised by each status button are forwarded to this
                    // driver's onException.
                    statusButton.onException = (Action<string, Exception>)Delegate.Combine(statusButton.onException, (Action<string, Exception>)((s, e) => onException(s, e)));

                    licenseUIStatusButtonList.Add(statusButton);
                }
                // license test begins here...
                checkForLicense();
            }
            catch (Exception e)
            {
                onException ( "CLASS" , e );
            }
        }
        private void checkForHidden()
        {
            onConsole("CheckForHidden");

            // The assembly full name is split at commas, and the first part is the simple assembly
            // name. For example, "Driver, Version=..." gives "Driver", and the file looked for is
            // "Driver.clz" in the vendor data directory.
            string[] locString = Assembly.GetExecutingAssembly().FullName.Split(',');
            var versFile = new FileInfo($"{SOLNOTECFile.getSOLNOTECDirectory}{locString[0]}.clz");
            // The flag never goes back to false once set; _isCompiled simply mirrors it.
            _hasClzFile = versFile.Exists || _hasClzFile;
            _isCompiled = _hasClzFile;
            onConsole(string.Format ("Device {0} compiled {1} src {2}", "EXT" , _hasClzFile, _isCompiled ));
        }
        private void cfgStandardOptions()
        {
            try
            {
                onConsole(string.Format("Device {0} isExtension {1} isTesting {2}", "EXT", Device.isExtension, isTesting));

                ioValues = new CPLLCIO(this.Attributes, this.cfgArgs );
                // Console messages from the option helper are forwarded only in testing mode,
                // while its exceptions are always forwarded.
                if ( isTesting) ioValues.onConsole += onConsole;
                ioValues.onException += onException;
                ioValues.addStep("Configuration");
                ioValues.addURL("Distributor", Distributor, "Licenses are available from this URL" , device.URL , "https://vendor.example");
                // The SKUs string entered here becomes device.licenseKey and is passed to
                // initializeLicenses when configuration is applied.
                ioValues.addString("SKUs", "License SKUs are found under this section", "...", string.Empty, false, false);
                ioValues.addBoolean("Home Options", "Screen located on Home Screen" , "...", false, true, false);
                ioValues.addBoolean("Room Options", "Screen located on Room Screen", "...", true, true, false);
                // Configuration steps are sent back to ApplyConfigurationItems below, which reads
                // these same option names back out.
                ConfigurationController = new DelegateDataDrivenConfigurationController(ioValues.Args,
                    ApplyConfigurationItems);
            }
            catch (Exception ex)
            {
                onException ( "Error in Standard Option Configuration" , ex );
            }
        }

        private void checkForLicense()
        {
            try
            {
                onConsole ("CheckForLicense ");
                establishPropertiesMain();
                for (int i = 0; i < 60; i++)
                {
                   licenseUIStatusButtonList[i].establishProperties();
                }
            }
            catch ( Exception e )
            {
                onException( "Error in checkForLicense" , e );
            }
        }

        /// <summary>
        /// Order matters: the base class applies the values first, so the getBool/getString calls
        /// that follow read the new settings. Licenses are loaded before createUI, because the UI
        /// gets one row per loaded license.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole(string.Format("{0} ApplyConfigurationItems {1} {2}", "EXT", action, stepId)); 
                base.ApplyConfigurationItems(action, stepId, values);
                // Option names must match the names registered in cfgStandardOptions exactly.
                device.hasHome = ioValues.getBool("Home Options");
                device.hasRoom = ioValues.getBool("Room Options");
                device.licenseKey = ioValues.getString("SKUs");

                licenseFile.onException += onException;
                licenseFile.onUpdate += onUpdate;
                // The UDP bus and the SSDP LOCATION take this processor's address (baseURL is no IP).
                licenseFile.Link(CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0), basePort, baseDelay);
                licenseFile.initializeLicenses(device.licenseKey);
                createUI();
                onEnd(); 
                onConsole(string.Format("{0} ApplyConfigurationItems {1} {2}", "EXT", action, stepId));
            }
            catch (Exception e)
            {
                onException ( "Error in Apply Configuration" , e );
            }
            // Runs even after a caught exception, so the configuration framework always gets an
            // error result to act on.
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Builds the whole program as header + default page "Main Matter" + one status row per
        /// license + page end + footer. The text is stored in uiProgram inside one batched update,
        /// and the three map properties are cleared. With no licenses, the page has no rows.
        /// </summary>
        public void createUI()
        {
            onConsole(string.Format("createUI {0} {1}", Device, device.Name));
            var title = CPLLCSDKUIX.uiHeader(device.hasHome, device.hasRoom, device.hasClick, device.hasTileOnly, device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("Main Matter", true);
            var element = new StringBuilder();
            var count = 0;   
            foreach (var license in licenseFile.Licenses)
            {
                // Each row uses indent 12. The count-th button is paired with the count-th
                // license, so the order of rows follows licenseFile.Licenses.
                element.Append(licenseUIStatusButtonList[count].createUI(12, true, true));
                count++;
            }
            string lines = element.ToString();
            var trailer = CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter() ;
            onConsole ( title + lines + trailer );
            using ( ((BaseDriverEntity)Base).PropertyChangeTracker.StartBatchedUpdate())
            
            {
                ((SOLNOTECProperty<string>)Properties["uiProgram"]).Value = title + lines + trailer;
                ((SOLNOTECProperty<string>)Properties["booleanJoinsMap"]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties["uiMapping"]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties["analogJoinMap"]).Value = string.Empty;
            }

        }
    
     
   
        /// <summary>
        /// Skipped while in error or still initializing. Otherwise it sets the initial status text:
        /// "PROCESSING LICENSES" when any license is present, else "LICENSE FILE MISSING". It then
        /// marks the driver initialized, both as a property and as a field.
        /// </summary>
        public override void onInitialize()
        {
            try
            {
                 onConsole(string.Format("_hasError:{0} initializing:{1}", _hasError, initializing));

                if (_hasError) return;
                if (initializing) return;

                ((SOLNOTECProperty<string>)Properties["licenseText"]).Value =  licenseFile.hasAny ? "PROCESSING LICENSES" : "LICENSE FILE MISSING";
                ((SOLNOTECProperty<string>)Properties["booleanJoinsMap"]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties["uiMapping"]).Value = "Remaining";
                ((SOLNOTECProperty<string>)Properties["analogJoinMap"]).Value = string.Empty;
                ((SOLNOTECProperty<bool>)Properties["isInitialized"]).Value = true;
                isInitialized = true;

            }
            catch (Exception e)
            {
                onException ( "Error in onInitialize", e);
            }

        }

        /// <summary>
        /// Callback from the license manager. The UI is regenerated before the status rows are
        /// written, so each updateUI call targets a row that exists in the new program. All changes
        /// go out as one batched update.
        /// </summary>
        public override void onUpdate()
        {

            onConsole(string.Format("_hasError:{0} initializing:{1}", _hasError, initializing));
            if (_hasError) return;
            if (initializing) return;
           
            try
            {
                using ( PropertyChangeTracker.StartBatchedUpdate())
                {
                    createUI();
                    onInitialize();
                    var count = 0;
                    foreach (var license in licenseFile.Licenses)
                    {
                        onConsole ($@"{count} {license}");
                        var status = license.isLicensed ? "ACTIVE" : "INACTIVE";
                        // The id field is left empty, and the active flag is passed as true
                        // whether or not the license is valid. The licensed state shows only in
                        // the ACTIVE/INACTIVE text.
                        licenseUIStatusButtonList[count].updateUI(license.sku,license.id,string.Empty,status, true, true);
                        count++;
                    }

                }
            }
            catch (Exception e)
            {
                onException ( "Error in onUpdate" , e);  
            }
        }
    }
}
