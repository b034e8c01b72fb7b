using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.YeeLightPro;

namespace SOLNOTEC.SDK.Extension
    {
    /// <summary>
    /// The YeeLight Pro gateway's driver, the start the gateway protocol (CPLLCYLPro) had none of: the step "Gateway"
    /// takes the gateway's address; applying it links the gateway, and each light it reports is exposed by its node id,
    /// its state as properties and its set methods as commands.
    /// </summary>
    public class Extension : CPLLCSDKExtension
        {
        const string STEP_GATEWAY = "Gateway";
        const string ATT_IP = "ipAddress";

        /// <summary>
        /// This is static, so every instance of this driver shares this one object. It is passed
        /// both to the base constructor and to the registration calls.
        /// </summary>
        static SOLNOTECBaseDevice gatewayDevice = new SOLNOTECBaseDevice()
            {
            debugPrefix = "YLP",
            Name = "YeeLight Pro",
            Manufacturer = "Yeelight",
            hasUi = false,
            isExtension = true
            };

        CPLLCYLPro gateway;
        /// <summary>
        /// Keyed by "light" plus the light's Key, the same prefix that every property and action
        /// name of that light starts with.
        /// </summary>
        readonly Dictionary<string, YLPLight> lights = new Dictionary<string, YLPLight>();

        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
            : base(args, resources, gatewayDevice)
            {
            // A failure while registering is reported, not thrown, so the driver is still created.
            try
                {
                beginExtension(gatewayDevice);
                nd.addStep(STEP_GATEWAY);
                nd.addString(ATT_IP, "Gateway IP", "IP address of the YeeLight Pro gateway", string.Empty, true, false);
                endExtension(gatewayDevice, ApplyConfigurationItems);
                Properties["status"] = new SOLNOTECProperty<string>(this, "status");
                }
            catch (Exception ex)
                {
                onException("Extension.Extension", ex);
                }
            }

        /// <summary>
        /// A new address links a new gateway; its lights take the place of those before.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
            {
            base.ApplyConfigurationItems(action, stepId, values);
            // Links only for the Gateway step, only when no configuration errors are recorded, and
            // only if the address changed or nothing is linked yet. Applying the same address
            // again leaves the current gateway alone.
            if (stepId == STEP_GATEWAY && eDict.Count == 0 && (Attributes[ATT_IP].Changed || gateway == null))
                link(nd.getString(ATT_IP));
            return handleApplyConfigurationItemsReturn();
            }

        void link(string ipAddress)
            {
            // An empty address returns before anything is removed, so the current gateway and its
            // lights stay.
            if (string.IsNullOrEmpty(ipAddress)) return;
            // The entries are cleared after the loop, since changing the dictionary while
            // enumerating its keys would throw.
            foreach (var id in lights.Keys) removeLight(id);
            lights.Clear();

            // gateway points at the new object before any handler can fire. The handlers compare
            // against it, so reports from an earlier gateway no longer add or update lights.
            var linking = new CPLLCYLPro();
            gateway = linking;
            linking.onConsole += onConsole;
            linking.onException += onException;
            linking.onAdd += device => { if (gateway == linking) addLight((YLPLight)device); };
            linking.onUpdate += device => { if (gateway == linking) updateLight((YLPLight)device); };
            linking.onEnd += () => RaiseDefinitionChangedEvent();
            ((SOLNOTECProperty<string>)Properties["status"]).Value = "Linking " + ipAddress;
            // The count is of the lights onAdd delivered before Link returned.
            bool linked = linking.Link(ipAddress, isTesting);
            ((SOLNOTECProperty<string>)Properties["status"]).Value = linked
                ? string.Format("{0} lights", lights.Count)
                : "No gateway at " + ipAddress;
            }

        void addLight(YLPLight light)
            {
            // removeLight and updateLight must build the id the same way.
            string id = "light" + light.Key;
            lights[id] = light;
            light.onConsole += onConsole;
            Properties[id + ":name"] = new SOLNOTECProperty<string>(this, id + ":name") { Value = light.Name };
            Properties[id + ":model"] = new SOLNOTECProperty<string>(this, id + ":model") { Value = light.Model };
            Properties[id + ":isOn"] = new SOLNOTECProperty<bool>(this, id + ":isOn");
            Properties[id + ":isOnline"] = new SOLNOTECProperty<bool>(this, id + ":isOnline");
            Properties[id + ":level"] = new SOLNOTECProperty<long>(this, id + ":level");
            Properties[id + ":temperature"] = new SOLNOTECProperty<long>(this, id + ":temperature");
            Properties[id + ":hue"] = new SOLNOTECProperty<long>(this, id + ":hue");
            Properties[id + ":saturation"] = new SOLNOTECProperty<long>(this, id + ":saturation");

            SOLNOTECAction.SQ(this, Actions, id + ":on", light.Name + " On").onExecuted += (name, args) => { light.setOn(); updateLight(light); };
            SOLNOTECAction.SQ(this, Actions, id + ":off", light.Name + " Off").onExecuted += (name, args) => { light.setOff(); updateLight(light); };
            // Actions exist only for what the light supports; removeLight still tries all five
            // names.
            if (light.isDimmable)
                SOLNOTECAction.get<long>(this, Actions, id + ":setLevel", light.Name + " Level", "level", "%").onExecuted += (name, args) =>
                    {
                    // In an unchecked context the cast keeps only the low 16 bits: 70000 becomes
                    // 4464.
                    light.I = (short)SOLNOTECAction.getLong(args, "level");
                    light.setI();
                    updateLight(light);
                    };
            if (light.isCCT)
                SOLNOTECAction.get<long>(this, Actions, id + ":setTemperature", light.Name + " Temperature", "kelvin", "K").onExecuted += (name, args) =>
                    {
                    light.T = (short)SOLNOTECAction.getLong(args, "kelvin");
                    light.setT();
                    updateLight(light);
                    };
            if (light.isColor)
                {
                // This action has two parameters, so it is built by hand and stored under its name
                // here.
                var color = new SOLNOTECAction(this, id + ":setColor", light.Name + " Color");
                color.AddParameter<long>("hue");
                color.AddParameter<long>("saturation");
                color.Create();
                Actions[id + ":setColor"] = color;
                color.onExecuted += (name, args) =>
                    {
                    light.H = (short)SOLNOTECAction.getLong(args, "hue");
                    light.S = (short)SOLNOTECAction.getLong(args, "saturation");
                    light.setHSV();
                    updateLight(light);
                    };
                }
            updateLight(light);
            }

        void removeLight(string id)
            {
            // These suffixes must match those addLight uses; any suffix left out stays on the
            // driver after a relink.
            foreach (var key in new[] { ":name", ":model", ":isOn", ":isOnline", ":level", ":temperature", ":hue", ":saturation" })
                if (Properties.ContainsKey(id + key)) { Properties[id + key].Remove(); Properties.Remove(id + key); }
            foreach (var key in new[] { ":on", ":off", ":setLevel", ":setTemperature", ":setColor" })
                SOLNOTECAction.Remove(this, Actions, id + key);
            }

        void updateLight(YLPLight light)
            {
            string id = "light" + light.Key;
            // The lookups below assume addLight has already created this light's properties. All
            // six values are set in one batch.
            using (PropertyChangeTracker.StartBatchedUpdate(false))
                {
                ((SOLNOTECProperty<bool>)Properties[id + ":isOn"]).Value = light.isOn;
                ((SOLNOTECProperty<bool>)Properties[id + ":isOnline"]).Value = light.isAvailable;
                ((SOLNOTECProperty<long>)Properties[id + ":level"]).Value = light.I;
                ((SOLNOTECProperty<long>)Properties[id + ":temperature"]).Value = light.T;
                ((SOLNOTECProperty<long>)Properties[id + ":hue"]).Value = light.H;
                ((SOLNOTECProperty<long>)Properties[id + ":saturation"]).Value = light.S;
                }
            }
        }
    }
