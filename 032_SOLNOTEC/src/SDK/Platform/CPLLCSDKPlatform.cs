using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Device;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Platform.Base;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The Kasa platform: its settings pick the local (LAN) or cloud keeper and how to reach it; it links the keeper,
    /// pairs a tile for each device the keeper adds (an outlet as a label tile, or with outletTile an input-boolean
    /// or binary-sensor tile; a switch, dimmer, bulb or strip as a light), hands each tile its device's updates, polls
    /// every pollSeconds, and passes the licence state to every tile.
    /// </summary>
    public class CPLLCSDKPlatform : ReflectedAttributeDriverEntity
    {
        internal LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
        internal DriverControllerCreationArgs Args { get; set; }
        internal DriverImplementationResources Resources { get; set; }
        internal DataDrivenConfigurationController ConfigurationController { get; set; }
        internal string _module { get; set; } = "KASA";
        internal CPLLCIO nd { get; set; }
        internal Dictionary<string, ICPLLCAttribute> Attributes { get; set; } = new Dictionary<string, ICPLLCAttribute>();

        public SOLNOTECKasa Keeper { get; private set; }
        readonly Dictionary<string, CPLLCSDKPlatformExtension> _paired = new Dictionary<string, CPLLCSDKPlatformExtension>();
        /// <summary>
        /// A copy taken under the lock, so callers can iterate while pair adds tiles.
        /// </summary>
        public IDictionary<string, CPLLCSDKPlatformExtension> Paired { get { lock (_paired) return new Dictionary<string, CPLLCSDKPlatformExtension>(_paired); } }
        /// <summary>The keeper's last Link, run in the background as it may wait for the broadcast's answers.</summary>
        public Task<bool> Linking { get; private set; } = Task.FromResult(false);
        string _outletTile;

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base("$root")
        {
            Args = args;
            Resources = resources;
            nd = new CPLLCIO(Attributes, DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId));
            nd.addStep("Kasa");
            nd.addString("mode", "Connection", "local (the devices on the LAN) or cloud (the Kasa account)", "local", true, false);
            nd.addLogin("", "", "The Kasa account (cloud)", "Its password", false);
            nd.addString("cloudUrl", "Cloud", "The Kasa cloud's address", GlobalOmKasa.KasaCloudDomain, true, false);
            nd.addString("cloudRegionUrl", "Cloud region", "An account's server outside the US ({0}: its country code)", GlobalOmKasa.KasaCloudRegionUrl, true, false);
            nd.addString("broadcastAddress", "Broadcast", "Where the LAN search is sent", GlobalOmKasa.KasaLocalBroadcastIP, true, false);
            nd.addNumber("port", "Port", "The devices' port", SOLNOTECKasaLocal.DefaultTcpPort, 1, 65535);
            nd.addNumber("maxDevices", "Devices", "The search stops once this many answered", 16, 1, 256);
            // Each search waits 5 seconds, the value link passes.
            nd.addNumber("maxAttempts", "Attempts", "How many searches (5 s each)", 1, 1, 10);
            nd.addNumber("pollSeconds", "Polling", "Seconds between readings of every device (0: never)", 0, 0, 3600);
            nd.addString("outletTile", "Outlet tile", "label, input or sensor", "label", true, false);
            nd.addString("licenseKey", "License Key", "The licence key", "", false, false);
            ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, ApplyConfigurationItems, null, null);
            nd.ConfigurationController = ConfigurationController;
            _license.setID(ControllerId);
            _license.onLicensed += () =>
            {
                // Iterates the Paired copy, so a tile added meanwhile misses this change but takes
                // isLicensed when paired.
                foreach (var tile in Paired.Values) tile.onLicenseStateChanged(_license.isLicensed);
            };
        }

        public void onConsole(string message)
        {
            // Nothing prints before the first keeper exists, or while it is not testing.
            if (Keeper != null && Keeper.isTesting) CrestronConsole.PrintLine("KASA " + message);
        }

        public void onException(string area, Exception ex)
        {
            ErrorLog.Exception("KASA " + area, ex);
        }

        protected ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // A remove applies nothing and reports no error.
            if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Remove) { return null; }
            nd.Update(values);
            // The licence is told only when its key actually changed.
            if (Attributes["licenseKey"].Changed) { _license.Changed(nd.getString("licenseKey")); }
            var mode = nd.getString("mode");
            // The mode is checked before any shared address is written; a bad one returns an error
            // keyed "mode".
            if (mode != "local" && mode != "cloud")
            {
                return new ConfigurationItemErrors(new Dictionary<string, string> { ["mode"] = "local or cloud" }, "local or cloud");
            }
            if (mode == "cloud")
            {
                // These fields are static, shared process-wide. Only the chosen mode's fields are
                // written, and the others keep their earlier values.
                GlobalOmKasa.KasaCloudDomain = nd.getString("cloudUrl");
                GlobalOmKasa.KasaCloudRegionUrl = nd.getString("cloudRegionUrl");
            }
            else
            {
                GlobalOmKasa.KasaLocalBroadcastIP = nd.getString("broadcastAddress");
            }
            // Read before link, so devices the new keeper adds are paired with this choice.
            _outletTile = nd.getString("outletTile");
            link(mode);
            return null;
        }

        /// <summary>A new keeper for the mode, linked in the background; its devices are paired as it adds them.</summary>
        void link(string mode)
        {
            Keeper?.Dispose();
            // The port is set only for a local keeper.
            var local = mode == "local" ? new SOLNOTECKasaLocal { Port = (int)nd.getLong("port") } : null;
            Keeper = local ?? (SOLNOTECKasa)new SOLNOTECKasaCloud();
            Keeper.onConsole += onConsole;
            Keeper.onException += onException;
            Keeper.onAdd += pair;
            Keeper.onUpdate += update;
            Keeper.onError += message => onConsole("Kasa error: " + message);
            Keeper.onInvalidLogin += () => ErrorLog.Error("KASA invalid login");
            // Captured so the link task and the timer keep using this keeper even after a later
            // apply replaces Keeper.
            var keeper = Keeper;
            // Run in the background so the apply returns without waiting for the search or login.
            // Linking ends with Link's result.
            Linking = Task.Run(() => local != null
                ? local.Link((int)nd.getLong("maxDevices"), (int)nd.getLong("maxAttempts"), 5)
                : keeper.Link(nd.getString("Username"), nd.getString("Password")));
            // Zero means no timer. Otherwise a repeating timer reads every device each
            // pollSeconds.
            var seconds = nd.getLong("pollSeconds");
            if (seconds > 0)
            {
                keeper._Polling = (int)seconds;
                keeper._timer = new SOLNOTECTimer(seconds, true);
                keeper._timer.onTimedout += () => poll(keeper);
            }
        }

        /// <summary>Reads every device again.</summary>
        public void poll(SOLNOTECKasa keeper)
        {
            // A snapshot, so the device list can change during the readings.
            foreach (var device in keeper.Devices.ToList()) { keeper.updateDevice(device); }
        }

        /// <summary>Pairs a tile for the device, by its kind, under the device's id.</summary>
        void pair(SOLNOTECBaseDevice device)
        {
            try
            {
                CPLLCSDKPlatformExtension tile;
                lock (_paired)
                {
                    // Checked under the lock, so two adds of the same id make only one tile.
                    if (_paired.ContainsKey(device.ID)) { return; }
                    // The input and sensor choices are tested before the outlet kind, so a relay
                    // takes those tiles when chosen and a label tile otherwise.
                    if (device is SOLNOTECRelayDevice relay && _outletTile == "input") { tile = new CPLLCSDKPairedInputBoolean(this, relay); }
                    else if (device is SOLNOTECRelayDevice sensor && _outletTile == "sensor") { tile = new CPLLCSDKPairedBinarySensor(this, sensor); }
                    else if (device is SOLNOTECOutletDevice outlet) { tile = new CPLLCSDKBase(this, outlet); }
                    else if (device is SOLNOTECLightDevice light) { tile = new CPLLCSDKPairedLight(this, light); }
                    else if (device is SOLNOTECButtonDevice button) { tile = new CPLLCSDKPairedButton(this, button); }
                    else if (device is SOLNOTECTriStateDevice cover) { tile = new CPLLCSDKPairedCover(this, cover); }
                    else { return; }
                    // Registered under the lock; Link, sub-controller registration and the first
                    // Update run outside it.
                    _paired[device.ID] = tile;
                }
                // Set before Link, so the tile starts with the current licence state.
                tile.isLicensed = _license.isLicensed;
                tile.Link();
                UpdateSubControllers(new[] { new ConfigurableDriverEntity(tile.ControllerId, tile, tile.ConfigurationController) }, new string[0]);
                // The first Update pushes the device's current state to the new tile.
                tile.Update();
            }
            catch (Exception e)
            {
                onException("CPLLCSDKPlatform pair " + device.ID, e);
            }
        }

        /// <summary>The keeper reports a physical device (its outlets, switch or light changed) or one of them.</summary>
        void update(SOLNOTECBaseDevice device)
        {
            // A physical Kasa device expands to its outlets, switches and lights, the ids the
            // tiles are kept under. Ids with no tile are skipped.
            var devices = device is SOLNOTECKasaDevice kasa
                ? kasa.Outlets.Cast<SOLNOTECBaseDevice>().Concat(kasa.Switches).Concat(kasa.Lights)
                : new[] { device };
            foreach (var d in devices)
            {
                CPLLCSDKPlatformExtension tile;
                if (Paired.TryGetValue(d.ID, out tile)) { tile.Update(); }
            }
        }

        /// <summary>Used by a tile (CPLLCSDKPairedButton) once its actions are rebuilt.</summary>
        public override void Dispose()
        {
            Keeper?.Dispose();
            _license.Dispose();
        }
    }
}
