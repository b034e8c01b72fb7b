using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using device = SOLNOTEC.BaseClass.SOLNOTECBaseDevice;
using UX = Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController;

/// <summary>
/// The Home Assistant platform: on apply it links a CPLLCHA to the server set in its settings and pairs a tile for
/// each switch, outlet, input_boolean, light, cover, fan, button, lock, binary_sensor, person, zone and sun entity the server reports; state
/// changes reach the tiles.
/// </summary>
public class Platform : CPLLCSDKPlatform
{
    /// <summary>
    /// Recreated on every apply of the main step; the old one is disposed first.
    /// </summary>
    private CPLLCHA _keeper { get; set; }

    /// <summary>
    /// These keys name the settings and are read back in ApplyConfigurationItems; renaming one
    /// loses its stored value.
    /// </summary>
    private const string ciURL = "url";
    private const string ciPort = "port";
    private const string ciHttps = "https";
    private const string ciToken = "token";
    private const string ciFilter = "filter";

    private static device _device = new device()
    {
        debugPrefix = "HomeAssistant",
        licenseKey = "homeassistant",
        URL = "https://driver-vendor.example/product/homeassistant/"
    };

    public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, _device)
    {
        establishAttributes();
    }

    /// <summary>The client of the current link (null before the first apply).</summary>
    public CPLLCHA Keeper => _keeper;

    public override void Dispose()
    {
        _keeper?.Dispose();
        base.Dispose();
    }

    private void establishAttributes()
    {
        cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(Args, Resources, this.ControllerId);
        nd = new CPLLCIO(Attributes, cfgArgs);

        if (isTesting)
        {
            nd.onConsole += onConsole;
        }
        nd.onException += onException;

        // This step id is the one ApplyConfigurationItems waits for before linking.
        nd.addStep("SOLNOTEC");
        nd.addLM(_device.URL);
        nd.addString(ciURL, "Home Assistant Address", "IP address or host name of the Home Assistant server", "", true, false);
        // Range 1 to 65535, so the (int) cast on apply cannot overflow.
        nd.addNumber(ciPort, "Port", "Port of the Home Assistant server", 8123, 1, 65535, true, false);
        nd.addBoolean(ciHttps, "Use HTTPS", "Checked when the server is reached over https (and wss)", false, true, false);
        nd.addString(ciToken, "Long-Lived Access Token", "Created in the Home Assistant user profile", "", true, true);
        nd.addString(ciFilter, "Entity Filter", "Comma-separated entity id patterns (e.g. switch.*,sun.sun); empty pairs every entity", "", false, false);

        nd.establishLMRequired();
        CPLLCIO.fillIn(nd.Args.Definition.Items, GetType().Assembly);
        ConfigurationController = new DelegateDataDrivenConfigurationController(
            nd.Args,
            new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems),
            null,
            null
            );
        nd.ConfigurationController = ConfigurationController;
    }

    protected override ConfigurationItemErrors ApplyConfigurationItems(UX.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
    {
        try
        {
            onConsole($"Platform ApplyConfigurationItems {action} {stepId}");

            // The LMRQ step is accepted without applying or linking.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);

            // The client is rebuilt only when eDict is empty and the step is the main one or
            // unnamed. The old client is disposed first; its handlers are not detached.
            if (eDict.Count == 0 && (stepId == "SOLNOTEC" || string.IsNullOrEmpty(stepId)))
            {
                _keeper?.Dispose();
                _keeper = new CPLLCHA();

                if (isTesting)
                {
                    _keeper.onConsole += onConsole;
                }
                _keeper.onException += onException;
                _keeper.onEnd += onEnd;
                _keeper.onUpdate += (d) => onUpdate(d);
                _keeper.onInvalidToken += invalidToken;
                _keeper.onInvalidURL += invalidURL;
                // A server that is not found, or whose API is not running, is reported the same
                // way as a bad address.
                _keeper.onNotFound += invalidURL;
                _keeper.onAPINotRunning += invalidURL;
                _keeper.onAdd += pair;

                // A missing filter becomes empty, which pairs every entity. The arguments go in
                // the order filter, https, token, address, port, testing.
                _keeper.Link(nd.getString(ciFilter) ?? "", nd.getBool(ciHttps), nd.getString(ciToken), nd.getString(ciURL), (int)nd.getLong(ciPort), isTesting);
            }
        }
        catch (Exception ex)
        {
            // A failure is logged, and the apply still returns through
            // handleApplyConfigurationItemsReturn.
            onException("CPLLCHA ApplyConfigurationItems", ex);
        }
        return handleApplyConfigurationItemsReturn();
    }

    /// <summary>
    /// Pairs a discovered entity with its tile (the light, cover, fan, button, lock and binary sensor tiles are 038's).
    /// </summary>
    private void pair(device d)
    {
        // Entities the filter rejects get no tile.
        if (filterPairedDevice(d)) return;
        try
        {
            IPlatformExtension e;
            // The first matching type wins. A switch and an outlet share the relay tile. Any other
            // type returns unpaired.
            if (d is HASun sun) e = new CPLLCSDKPairedSun(this, sun, isTesting);
            else if (d is HAPerson person) e = new CPLLCSDKPairedPerson(this, person, isTesting);
            else if (d is HAZone zone) e = new CPLLCSDKPairedZone(this, zone, isTesting);
            else if (d is HASwitch || d is HAOutlet) e = new CPLLCSDKPairedSwitch(this, (SOLNOTECRelayDevice)d, isTesting);
            else if (d is HALight light) e = new CPLLCSDKPairedLight(this, light, isTesting);
            else if (d is HACover cover) e = new CPLLCSDKPairedCover(this, cover, isTesting);
            else if (d is HAFan fan) e = new CPLLCSDKPairedFan(this, fan, isTesting);
            else if (d is HAButton button) e = new CPLLCSDKPairedButton(this, button, isTesting);
            else if (d is HALock lockDevice) e = new CPLLCSDKPairedLock(this, lockDevice, isTesting);
            else if (d is HABinarySensor sensor) e = new CPLLCSDKPairedBinarySensor(this, sensor, isTesting);
            else return;
            // hasPolling is cleared only on entities that got a tile.
            d.hasPolling = false;
            establishPairedDevice(e, d, ((CPLLCSDKPlatformExtension)e).UxCategory);
        }
        catch (Exception ex)
        {
            onException("Platform pair", ex);
        }
    }
}
