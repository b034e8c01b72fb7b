using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.Http;
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Extension;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using device = SOLNOTEC.BaseClass.SOLNOTECBaseDevice;
using UX = Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController;

using ErrType = Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors;

using SOLNOTEC.SDK.Platform.Interfaces;

public class Platform : CPLLCSDKPlatform
{
    /// <summary>
    /// This is recreated on every apply of the main step, and the old one is disposed first.
    /// </summary>
    private SOLNOTECSensibo _keeper { get; set; }
    private SOLNOTECPolling _polling { get; set; } = new SOLNOTECPolling();

    private const string cAPI = "The Sensibo API authorization key.  This is obtained from the Sensibo account webpage. Also described in the release notes";
    private const string cCycle = "Number of seconds between each poll of the Sensibo cloud to make certain Crestron Home is in sync with the cloud. Should someone decide to use the mobile app for control and/or manuall tap a switch.  The cloud requires polling to determine if the device state has changed.  If there is no need to poll set the value to zero.";
    private const string ciToken = "apiToken";
    private const string ciCloudUrl = "cloudUrl";


    /// <summary>
    /// Constructed when the driver is loaded/changed/created.  The Args are established 
    /// by Crestron Home.
    /// </summary>
    public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : 
        // Always leave the following statements "as is"
        base(args, resources, _device)
    {
        // Define parameters that compose the driver for the end-user
        establishAttributes();
    }

    public override void Dispose()
    {           
        // Dispose of any module objects created
        _keeper?.Dispose();
        _polling?.Dispose();

        // Always leave the following statements "as is"
        base.Dispose();
    }

    private void establishAttributes()
    {
        // Always leave the following statements "as is"
        cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(Args, Resources, this.ControllerId);
        nd = new CPLLCIO(Attributes, cfgArgs);

        if (isTesting)
        {
            nd.onConsole += onConsole;
        }
        nd.onException += onException;
        // Always leave the above statements "as is"
        
        // Define new user parameters
        // Attributes are defined by name.  They will be available inside driver.
        // The order is in the order they are added by default (i.e. how the user will see them).

        // Create a grouping step for the attributes
        nd.addStep("SOLNOTEC");

        nd.addLM(_device.URL);

        // Define Interface Fill-ins
        nd.addString(ciToken, "Sensibo API Key",  "Sensibo API key can be generated/obtained via the home.sensibo.com webpages.", "", true, false);
        nd.addString(ciCloudUrl, "Sensibo Cloud URL", "Address of the Sensibo cloud", "https://home.sensibo.com", true, false);

        // Enable polling
        //   Time in seconds between each poll
        nd.addPolling(30, 30, 0);

       
        // Always leave the following statements "as is"
        nd.establishLMRequired();
        CPLLCIO.fillIn(nd.Args.Definition.Items, GetType().Assembly);
        ConfigurationController = new DelegateDataDrivenConfigurationController(
            nd.Args,
            new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems),
            null,
            null
            );

        // Always leave this following statement "as is"
        nd.ConfigurationController = ConfigurationController;         
    }

    private String token { get; set; }
    private Boolean pollingEnabled { get; set; } 
    private Int32 pollingSeconds { get; set; } 
        
    private Boolean firstTime { get; set; }
    private static device _device = new device()
    {
        debugPrefix = "SensiboPlatform",
        licenseKey = "sensibop",
        URL = "https://driver-vendor.example/product/sensibo/"
    };

    /// <summary>
    /// An LMRQ step returns at once. Otherwise the keeper and polling are rebuilt only when the
    /// base apply left no errors in eDict.
    /// </summary>
    protected override ConfigurationItemErrors ApplyConfigurationItems(UX.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
    {
        try
        {
            onConsole($"Platform ApplyConfigurationItems {action} {stepId} *** 2 ***");

            //| LM Step
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);

            // Any error from the base apply skips the rebuild, so the last working keeper stays in
            // use.
            if (eDict.Count == 0)
            {
                if (stepId == "SOLNOTEC" || string.IsNullOrEmpty(stepId))
                {
                    onConsole($"{_device.debugPrefix}[{_device.Name}] ApplyConfigurationItems {action}:{stepId} *** 2 ***");

                    // Create the SOLNOTEC Sensibo object
                    _keeper?.Dispose();
                    _keeper = new SOLNOTECSensibo() { URL = nd.getString(ciCloudUrl) };

                    // SIMPLSharp keeper interface requirements
                    _keeper.isTesting = isTesting;
                    if (isTesting)
                    {
                        _keeper.onConsole += onConsole;
                    }
                    _keeper.onError += onError;
                    _keeper.onException += onException;
                    _keeper.onEnd += onEnd;

                    _keeper.onUpdate += (d) => onUpdate(d);

                    // An invalid key adds a configuration error against the token field, at most
                    // once.
                    _keeper.onAPIInvalid += () => 
                    { 
                        onConsole("CPLLCSDKPlatform invalidToken");
                        if (!eDict.ContainsKey(ciToken))
                            eDict.Add(ciToken, "Invalid API Token");

                    };


                    // Provide a call-back for discovered devices
                    _keeper.onAdd += (d) =>
                    {
                        // Devices that are already paired are not paired again. Their tile keeps the device it was
                        // built on, which from now on takes its commands and updates through the new keeper.
                        if (filterPairedDevice(d))
                        {
                            var paired = ((CPLLCSDKPlatformExtension)_paired[d.ID]).Device;
                            paired.Keeper = _keeper;
                            _keeper.Devices[d.ID] = (SensiboHVAC)paired;
                            return;
                        }

                        IPlatformExtension e = null;
                        try
                        {
                            // Only HVAC units are paired; every other discovered type is dropped.
                            if (d is SensiboHVAC aHVAC)
                            {
                                e = new CPLLCSDKPairedHVAC(this, aHVAC, isTesting);
                            }
                            else
                            {
                                return;
                            };
                            d.Keeper = _keeper;
                            // Paired devices do not poll for themselves; the platform timer below
                            // syncs them all through the shared keeper.
                            d.hasPolling = false;

                            establishPairedDevice(e, d, e.UxCategory);
                        }
                        catch (Exception ex)
                        {
                            onException($"Platform ApplyConfigurationItems  onAdd", ex);
                        }
                    };

                    // Configure the keeper to control THIS controller
                    token = nd.getString(ciToken);
                    pollingEnabled = nd.getBool("pollingEnabled");
                    pollingSeconds = (Int32)nd.getLong("pollingSeconds");

                    // Event handlers are attached before Link, so devices found during linking are
                    // not missed.
                    _keeper.Link(token, 0);
                    onConsole($"Sensibo Platform {pollingEnabled} {pollingSeconds}");

                    //| Enable polling        
                    if (pollingEnabled)
                    {
                        onConsole($"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA");
                        // A previous timer is disposed before it is replaced.
                        _polling?.Dispose();
                        _polling = new SOLNOTECPolling();
                        if (isTesting)
                        {
                            _polling.onConsole += onConsole;
                        }
                        _polling.onException += onException;
                        _polling.onTimedout += () =>
                        {
                            // Poll the device for data and update as necessary
                            _keeper?.Sync();
                        };
                        _polling.Start(pollingSeconds);
                    }
                    else
                    {
                        onConsole($"BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB");
                        // Dispose leaves the field set, so the later null check in Dispose still
                        // calls it on an object that is already disposed.
                        _polling?.Dispose();
                    }
                    onConsole($"{_device.debugPrefix}[{_device.Name}] ApplyConfigurationItems Done *** 2 *** ");
                    onConsole($"{eDict.Count}");
                }
            }
        }
        catch (Exception ex)
        {
            onException("Platform ApplyConfigurationItems", ex);
        }
        // Errors gathered in eDict, including the invalid token, are reported back to the
        // configuration UI.
        return handleApplyConfigurationItemsReturn();
    }
}
