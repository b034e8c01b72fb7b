extern alias Kasa032;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;

using Kasa032::SOLNOTEC.Device;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Kasa.Platform.Local.SDK.Platform;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Light;
using SOLNOTEC.SDK.Platform.Outlet;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Kasa.Local
{
    /// <summary>
    /// The Kasa platform: its step picks the local (LAN) or cloud keeper (032's) and how to reach it, links the keeper,
    /// makes an outlet entity for each outlet and a light entity for each switch, dimmer, bulb or strip the keeper
    /// adds (sub-controllers under the device's id, kept in extensions for the licence), hands each its device's
    /// updates, and reads every device again each pollSeconds.
    /// </summary>
    public class KasaPlatform : CPLLCSDKPlatform
    {
        /// <summary>
        /// This platform's own settings, kept apart from the base's nd and Attributes.
        /// </summary>
        readonly Dictionary<string, ICPLLCAttribute> attributes = new Dictionary<string, ICPLLCAttribute>();
        readonly CPLLCIO io;
        SOLNOTECTimer poller;

        public SOLNOTECKasa Keeper { get; private set; }
        /// <summary>The keeper's last Link, run in the background as it may wait for the broadcast's answers.</summary>
        public Task<bool> Linking { get; private set; } = Task.FromResult(false);
        public DataDrivenConfigurationController ConfigurationController { get { return Controller; } }

        public KasaPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources)
        {
            // className prefixes this platform's log lines, including the invalid-login error.
            className = "KASA";
            channelID = ControllerId;
            io = new CPLLCIO(attributes, DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId));
            io.addStep("Kasa");
            io.addString("mode", "Connection", "local (the devices on the LAN) or cloud (the Kasa account)", "local", true, false);
            io.addLogin("", "", "The Kasa account (cloud)", "Its password", false);
            io.addString("cloudUrl", "Cloud", "The Kasa cloud's address", GlobalOmKasa.KasaCloudDomain, true, false);
            io.addString("broadcastAddress", "Broadcast", "Where the LAN search is sent", GlobalOmKasa.KasaLocalBroadcastIP, true, false);
            io.addNumber("port", "Port", "The devices' port", SOLNOTECKasaLocal.DefaultTcpPort, 1, 65535);
            io.addNumber("maxDevices", "Devices", "The search stops once this many answered", 16, 1, 256);
            io.addNumber("maxAttempts", "Attempts", "How many searches (5 s each)", 1, 1, 10);
            io.addNumber("pollSeconds", "Polling", "Seconds between readings of every device (0: never)", 0, 0, 3600);
            Controller = new DelegateDataDrivenConfigurationController(io.Args, ApplyConfigurationItems, null, null);
            io.ConfigurationController = Controller;
            establishLicense();
        }

        ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Remove) { return null; }
            io.Update(values);
            var mode = io.getString("mode");
            if (mode != "local" && mode != "cloud")
            {
                return new ConfigurationItemErrors(new Dictionary<string, string> { ["mode"] = "local or cloud" }, "local or cloud");
            }
            // Both shared addresses are written whatever the mode. They are static, so this is
            // process-wide.
            GlobalOmKasa.KasaCloudDomain = io.getString("cloudUrl");
            GlobalOmKasa.KasaLocalBroadcastIP = io.getString("broadcastAddress");
            link(mode);
            return null;
        }

        /// <summary>A new keeper for the mode, linked in the background; its devices get entities as it adds them.</summary>
        void link(string mode)
        {
            // The poller goes first, so no tick polls a keeper that is already disposed.
            poller?.Dispose();
            Keeper?.Dispose();
            var local = mode == "local" ? new SOLNOTECKasaLocal { Port = (int)io.getLong("port") } : null;
            var keeper = local ?? (SOLNOTECKasa)new SOLNOTECKasaCloud();
            // Set before any handler fires or Link starts.
            keeper.isTesting = testing;
            keeper.onConsole += onConsole;
            keeper.onException += onException;
            keeper.onError += onError;
            keeper.onInvalidLogin += () => ErrorLog.Error(className + " invalid login");
            keeper.onAdd += add;
            keeper.onUpdate += update;
            // Published only after its handlers are attached.
            Keeper = keeper;
            // Background link, so the apply returns at once. Each search waits 5 seconds.
            Linking = Task.Run(() => local != null
                ? local.Link((int)io.getLong("maxDevices"), (int)io.getLong("maxAttempts"), 5)
                : keeper.Link(io.getString("Username"), io.getString("Password")));
            var seconds = io.getLong("pollSeconds");
            if (seconds > 0)
            {
                // Zero pollSeconds leaves no poller. The tick polls the captured keeper, not
                // whatever Keeper holds later.
                poller = new SOLNOTECTimer(seconds, true);
                poller.onTimedout += () => poll(keeper);
            }
        }

        /// <summary>Reads every device again.</summary>
        public void poll(SOLNOTECKasa keeper)
        {
            foreach (var device in keeper.Devices.ToList()) { keeper.updateDevice(device); }
        }

        /// <summary>An outlet entity for an outlet, a light entity for a switch or light, under the device's id.</summary>
        void add(SOLNOTECBaseDevice device)
        {
            try
            {
                ConfigurableDriverEntity entity;
                lock (extensions)
                {
                    // Keyed by device id, so a repeated add makes no second entity.
                    if (extensions.ContainsKey(device.ID)) { return; }
                    if (device is SOLNOTECOutletDevice outlet)
                    {
                        var tile = new CPLLCSDKOutlet(this, outlet);
                        tile.onExtensionConsole += onConsole;
                        tile.onExtensionException += onException;
                        extensions[device.ID] = tile;
                        entity = new ConfigurableDriverEntity(tile.ControllerId, tile, tile.Controller);
                    }
                    else if (device is SOLNOTECLightDevice light)
                    {
                        var tile = new CPLLCSDKLight(this, light) { isTesting = testing };
                        tile.onExtensionConsole += onConsole;
                        tile.onExtensionException += onException;
                        tile.Link();
                        extensions[device.ID] = tile;
                        entity = new ConfigurableDriverEntity(tile.ControllerId, tile, tile.Controller);
                    }
                    else { return; }
                    platforms.Add(entity);
                }
                // Registered outside the lock.
                UpdateSubControllers(new[] { entity }, new string[0]);
            }
            catch (Exception e)
            {
                onException("KasaPlatform add " + device.ID, e);
            }
        }

        /// <summary>The keeper reports a physical device (its outlets, switches and lights) or one of them.</summary>
        void update(SOLNOTECBaseDevice device)
        {
            var devices = device is SOLNOTECKasaDevice kasa
                ? kasa.Outlets.Cast<SOLNOTECBaseDevice>().Concat(kasa.Switches).Concat(kasa.Lights)
                : new[] { device };
            foreach (var d in devices)
            {
                SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension ext;
                // Looked up under the lock; the Update runs outside it.
                lock (extensions) { if (!extensions.TryGetValue(d.ID, out ext)) { continue; } }
                (ext as CPLLCSDKPlatformExtension)?.Update();
                (ext as CPLLCSDKPlatformDriver)?.Update();
            }
        }

        public override void Dispose()
        {
            // The poller is disposed before the keeper, and the base is disposed last.
            poller?.Dispose();
            Keeper?.Dispose();
            base.Dispose();
        }
    }
}
