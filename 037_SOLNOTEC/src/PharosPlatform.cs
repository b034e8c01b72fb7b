/*
 * Builds the Pharos driver's root platform: its constructor lays out the configuration steps and
 * the controller-wide actions. Applying the Pharos step, or a whole apply, with a host set,
 * replaces the SOLNOTECPharos link with a new one built from the stored host, port, credentials
 * and the five pairing toggles. Each device the link reports through onAdd either rebinds an
 * already paired light to the new link or becomes a new paired light. The actions and Dispose
 * reach the current link through _pharos and do nothing until a link exists.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.Pharos;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Platform;
using Definitions;

/// <summary>
/// Root platform of the Pharos driver: its settings link a SOLNOTECPharos, and each fixture,
/// group, scene, timeline and trigger it finds is paired as a light.
/// </summary>
public class PharosPlatform : CPLLCSDKPlatform
{
    /// <summary>
    /// Static, so every PharosPlatform instance hands this same base device object to the base
    /// constructor.
    /// </summary>
    private static readonly SOLNOTECBaseDevice _base = new SOLNOTECBaseDevice { Name = "Pharos", debugPrefix = "PharosPlatform", licenseKey = "pharos" };

    /// <summary>
    /// Replaced on each establishLink; null until the first successful apply with a host.
    /// </summary>
    private SOLNOTECPharos _pharos;

    /// <summary>The device object each paired light drives, by device ID.</summary>
    private readonly Dictionary<string, SOLNOTECBaseDevice> _pairedDevices = new Dictionary<string, SOLNOTECBaseDevice>();

    /// <summary>
    /// Holds the wrappers made in establishActions, keyed by action id.
    /// </summary>
    private readonly Dictionary<string, SOLNOTECAction> _actions = new Dictionary<string, SOLNOTECAction>();

    public PharosPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, _base)
    {
        establishAttributes();
        establishActions();
    }

    /// <summary>
    /// The controller-wide calls no paired light reaches: release every override, pause or resume
    /// a timeline by number.
    /// </summary>
    private void establishActions()
    {
        // The null-conditional calls make these actions silent no-ops until a link has been made.
        SOLNOTECAction.SQ(this, _actions, "releaseAll", "Release All Overrides").onExecuted += (a, v) => _pharos?.releaseAll();
        SOLNOTECAction.set<long>(this, _actions, "pauseTimeline").onExecuted += (a, v) => _pharos?.pauseTimeline((int)SOLNOTECAction.getLong(v, "value"));
        SOLNOTECAction.set<long>(this, _actions, "resumeTimeline").onExecuted += (a, v) => _pharos?.resumeTimeline((int)SOLNOTECAction.getLong(v, "value"));
    }

    /// <summary>
    /// The link is disposed before the base, while the platform it reports to still exists.
    /// </summary>
    public override void Dispose()
    {
        _pharos?.Dispose();
        base.Dispose();
    }

    private void establishAttributes()
    {
        _conf = DataDrivenConfigurationControllerArgs.FromResources(getCreationArgs(), getResources(), ControllerId);
        _io = new CPLLCIO(_attr, _conf);
        if (hasConsoleCommands())
        {
            _io.onConsole += onConsole;
        }
        _io.onException = onException;

        _io.establishIP(string.Empty, 80, string.Empty, string.Empty);
        _io.addStep("Pharos");
        _io.addBoolean("useFixtures", "Fixtures", "Pair each fixture as a colour light", true);
        _io.addBoolean("useGroups", "Groups", "Pair each group as a colour light", false);
        _io.addBoolean("useScenes", "Scenes", "Pair each scene (cue stack) as a switch", false);
        _io.addBoolean("useTimelines", "Timelines", "Pair each timeline as a switch", false);
        _io.addBoolean("useTriggers", "Triggers", "Pair each trigger as a switch", false);
        _io.establishLM();
        _io.addDevelopedBy();
        CPLLCIO.fillIn(_io.Args.Definition.Items, GetType().Assembly);

        // Configuration applied by the host is routed to the ApplyConfigurationItems override
        // below.
        _config = new DelegateDataDrivenConfigurationController(_io.Args, ApplyConfigurationItems);
        _io.ConfigurationController = _config;
    }

    /// <summary>
    /// The Pharos step (or a whole apply) links the controller again, with the connection step's
    /// values, and pairs what it finds; devices already paired stay.
    /// </summary>
    protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
    {
        try
        {
            base.ApplyConfigurationItems(action, stepId, values);
            // The base stores the values first, so the getString and getBool calls after it read
            // the newly applied ones; a connection step applied alone does not relink, and an
            // empty host never does.
            if (_errors.Count == 0 && (stepId == "Pharos" || string.IsNullOrEmpty(stepId)) && !string.IsNullOrEmpty(_io.getString("_Host_")))
            {
                establishLink();
            }
        }
        catch (Exception e)
        {
            onException("PharosPlatform ApplyConfigurationItems", e);
        }
        // Runs even after a caught exception, so the host always gets an errors result.
        return handleApplyConfigurationItemsReturn();
    }

    private void establishLink()
    {
        // For example, host h and port 80 give the address "h:80".
        var address = _io.getString("_Host_") + ":" + _io.getLong("_Port_");

        // The old link is disposed before its replacement is made and wired, so only the newest
        // link raises onAdd and onEnd into this platform.
        _pharos?.Dispose();
        _pharos = new SOLNOTECPharos();
        if (hasConsoleCommands())
        {
            _pharos.onConsole += onConsole;
        }
        _pharos.onException += onException;
        _pharos.onInvalidUrl += invalidURL;
        _pharos.onInvalidConnection += invalidIPAddress;
        _pharos.onInvalidLogin += invalidUsernamePassword;
        _pharos.onAdd += add;
        _pharos.onEnd += onEnd;

        _pharos.Link(address, _io.getString("_Username_"), _io.getString("_Password_"), hasConsoleCommands(),
            _io.getBool("useFixtures"), _io.getBool("useGroups"), _io.getBool("useScenes"), _io.getBool("useTimelines"), _io.getBool("useTriggers"));
    }

    private void add(SOLNOTECBaseDevice device)
    {
        // Set before the paired check so a new device's PharosSwitch.Pharos cast reaches the
        // current link.
        device.Keeper = _pharos;
        if (filterPairedDevice(device))
        {
            // A light paired on an earlier link drives its device through the new link.
            _pairedDevices[device.ID].Keeper = _pharos;
            return;
        }
        try
        {
            // Recorded by ID so a later link can rebind this same object's Keeper instead of
            // pairing it again.
            _pairedDevices[device.ID] = device;
            establishPairedDevice(new CPLLCSDKPairedLight(this, (SOLNOTECLightDevice)device), device, DeviceUxCategory.Light);
        }
        catch (Exception e)
        {
            onException("PharosPlatform add", e);
        }
    }
}
