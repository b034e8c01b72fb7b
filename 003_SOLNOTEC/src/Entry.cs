/*
 * Supplies the driver's entry point and a platform that links to a Bond bridge and turns the
 * devices the bridge reports into paired platform devices. CreateDriverControllerInstance builds a
 * Platform and wraps it, with its configuration controller, in a dispatching controller. The
 * Platform constructor registers the configuration items and then installs a delegate controller
 * that routes applied values to ApplyConfigurationItems. When Step1 or an empty step id is applied
 * while the registry is empty, a fresh bridge object is created, its events are wired, and it is
 * linked with the configured address and token. The bridge then raises onAdd for each device, and
 * onAdd picks a paired wrapper by device type.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

using Newtonsoft.Json;

public sealed class EntryPoint : DriverAssemblyEntryPoint
{
    public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
    {
        DriverImplementationResources resources = Crestron.DeviceDrivers.SDK.DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint));
        Platform platformInstance = new Platform(args, resources);
        // The entity is keyed by the platform's controller id and carries the platform's current
        // configuration controller, which is the delegate controller set at the end of the
        // Platform constructor.
        return new DispatchingDeviceController(new ConfigurableDriverEntity(platformInstance.ControllerId, platformInstance, platformInstance.ConfigurationController), args, null);
    }
}
public class Platform : SOLNOTEC.SDK.Platform.CPLLCSDKPlatform
{
    /// <summary>
    /// Replaced each time Step1 is applied, and the old instance is disposed first, so only the
    /// newest bridge keeps these handlers attached.
    /// </summary>
    SOLNOTEC.Devices.SOLNOTECBondBridge BondBridge;
    /// <summary>
    /// Static so it exists before any instance and can be passed to the base constructor; every
    /// Platform instance shares this one descriptor.
    /// </summary>
    static SOLNOTEC.BaseClass.SOLNOTECBaseDevice Device = new SOLNOTEC.BaseClass.SOLNOTECBaseDevice
    {
        debugPrefix = "[microDebug]",
        licenseKey  = "SOLNOTEC.Support.Bondarama.BondBridge",
        URL            = "http://licensing.example/work/Bondarama/Bond-Bridge/Bond-Bridge.php"
    };
    /// <summary>
    /// These three values are read from configuration just before the bridge is linked.
    /// </summary>
    string address                                                      { get; set; }
    string localAddress                                                 { get; set; }
    int port                                                            { get; set; }
    public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, Device)
    {
        // Drive the configuration UI from embedded data_driven_configuration.json
        SetConfigurationController(DataDrivenConfigurationControllerArgs.FromResources(getCreationArgs(), getResources(), ControllerId));

        // Built from the base members _attr and _conf; every SDKIO call below needs this instance.
        SDKIO = new SOLNOTEC.SDK.CPLLCIO(_attr, _conf);

        // Console output is forwarded only when licensed, while exceptions are forwarded in either
        // case.
        if(licensed)
        {
            this.SDKIO.onConsole += onConsole;
        }

        this.SDKIO.onException += onException;
        this.SDKIO.establishIP("CommunicationSettings.IpAddress", 12445);
        // Step1 is also the step id that ApplyConfigurationItems waits for before it creates and
        // links the bridge.
        this.SDKIO.addStep("Step1");
        this.SDKIO.addLM(Device.URL);
        this.SDKIO.addString("CommunicationSettings.IpAddress", "Device IP address", "RE: Bond-Bridge-IP.", string.Empty, true, false);
        // The bridge's local token (its Bond-Token header); the bridge refuses every request without it.
        this.SDKIO.addString("CommunicationSettings.Token", "Bond local token", "RE: Bond-Bridge-Token.", string.Empty, true, true);
        this.SDKIO.establishLMRequired();

        // Runs after all items are registered, so every item added above is part of the definition
        // it receives.
        SOLNOTEC.SDK.CPLLCIO.fillIn(SDKIO.Args.Definition.Items, GetType().Assembly);

        // Apply Configuration on Init() 
        SetConfigurationController(new DelegateDataDrivenConfigurationController(SDKIO.Args, ApplyConfigurationItems, null, null));
        // Assigned after the second SetConfigurationController, so SDKIO gets the delegate
        // controller rather than the one built from embedded resources.
        SDKIO.ConfigurationController = ConfigurationController;
    }
    public override void Dispose()
    {
        // Null-conditional because the bridge exists only after Step1 has been applied.
        BondBridge?.Dispose();
        base.Dispose();
    }
    /// <summary>
    /// Every exception is reported through onException and then swallowed. The DeviceInformation
    /// step returns null early; every other step ends with the value from
    /// handleApplyConfigurationItemsReturn.
    /// </summary>
    protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
    {
        try
        {
            this.onConsole($"[Configuring->{action}:{stepId}][Entry:ApplyConfigurationItems]");

            // get back if this is our wrap.

            if (stepId == "DeviceInformation")
            {
                // Returning here means the base loader never receives DeviceInformation values.
                return null;
            }

            // The base handling runs for every other step before any linking is considered.
            base.ApplyConfigurationItems(action, stepId, values);     // JSON loader will handle this...

            // Linking happens only while registry has no entries; with entries present, reapplying
            // Step1 leaves the current bridge in place.
            if (registry.Count == 0)
            {
                // An empty or null step id is handled the same way as Step1.
                if(stepId == "Step1" || string.IsNullOrEmpty(stepId))
                {
                    this.onConsole($"{Device.debugPrefix} - Linking {Device.Name} {action} -> {stepId}.");

                    // clean up if we are applying new data
                    BondBridge?.Dispose();
                    // A new instance each time, so the handlers below are attached once and never
                    // stack on an earlier bridge.
                    BondBridge = new SOLNOTEC.Devices.SOLNOTECBondBridge();

                    if(licensed)
                    {
                        BondBridge.onConsole += onConsole;
                    }
                    BondBridge.onError      += onError;
                    BondBridge.onException  += onException;
                    BondBridge.onEnd        += onEnd;
                    BondBridge.onUpdate     += onUpdate;
                    BondBridge.onAdd        += onAdd;
                    BondBridge.onInvalidIP    += invalidIPAddress;
                    BondBridge.onInvalidToken += invalidToken;
                    address                  = SDKIO.getString("CommunicationSettings.IpAddress");
                    localAddress             = SDKIO.getString("LocalBindingInformation.LocalInterfaceIp");
                    port                     = (int)SDKIO.getLong("LocalBindingInformation.LocalInterfacePort");

                    // All handlers are wired above before this call, so any device the bridge
                    // reports while linking already reaches onAdd.
                    BondBridge.Link(address, SDKIO.getString("CommunicationSettings.Token"));

                    onConsole(Device.debugPrefix + " - " + Device.Name + " - Link - Complete.");
                    onConsole($"{registry.Count}");
                }
            }
        }
        catch (Exception ex)
        {
            this.onException("BondBridge::ApplyConfigurationItems:", ex);
        }

        return handleApplyConfigurationItemsReturn();
    }
    /// <summary>
    /// Runs for each device the bridge reports. Filtered devices and bidets leave before anything
    /// changes. Every other device gets the bridge as keeper and polling turned off, but only a
    /// matched type gets a registered paired wrapper.
    /// </summary>
    void onAdd(SOLNOTEC.BaseClass.SOLNOTECBaseDevice instance)
    {
        try
        {
            if (filterPairedDevice(instance))
            {
                return;
            }

            SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension platformDevice = null;

            try
            {
                // This test runs first, so a bidet is dropped here even if a later type test would
                // also match it.
                if (instance is SOLNOTEC.Devices.BondBridgeBidet)
                {
                    return;
                }
                else if (instance is SOLNOTEC.Devices.BondBridgeDevice outletDevice)
                {
                    platformDevice = new SOLNOTEC.SDK.Platform.CPLLCSDKPairedOutlet(this, outletDevice, licensed);

                }
                else if (instance is SOLNOTEC.Devices.BondBridgeFan fanDevice)
                {
                    platformDevice = new SOLNOTEC.SDK.Platform.CPLLCSDKPairedFan(this, fanDevice, licensed);

                }
                else if (instance is SOLNOTEC.Devices.BondBridgeFirePlace fireplaceDevice)
                {
                    platformDevice = new SOLNOTEC.SDK.Platform.CPLLCSDKPairedFirePlace(this, fireplaceDevice, licensed);

                }
                // A light, or a fan's or fireplace's light feature spun off as a light of its own.
                else if (instance is SOLNOTEC.BaseClass.SOLNOTECLightDevice lightDevice)
                {
                    platformDevice = new SOLNOTEC.SDK.Platform.CPLLCSDKPairedLight(this, lightDevice, licensed);

                }
                else if (instance is SOLNOTEC.Devices.BondBridgeShades shadeDevice)
                {
                    platformDevice = new SOLNOTEC.SDK.Platform.CPLLCSDKPairedShade(this, shadeDevice, licensed);

                }

                // This applies to every device that gets this far, whether or not a wrapper was
                // built.
                instance.Keeper = BondBridge;
                instance.hasPolling = false;

                // A type that matched no case keeps the keeper and polling settings but gets no
                // platform device.
                if (platformDevice == null)
                {
                    return;
                }

                // The category the wrapper reports for itself is used when registering it.
                establishPairedDevice(platformDevice, instance, platformDevice.UxCategory);
            }
            catch (Exception ex)
            {
                onException("Platform.onAdd", ex);
                return;
            }
        }
        catch (Exception ex)
        {
            onException("Platform.onAdd", ex);
            return;
        }
    }
}
