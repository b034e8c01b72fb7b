/*
 * Presents a single light device as a driver entity. Link creates the availability, service-status
 * and mode properties, then adds switched or dimmable control and optional temperature and color
 * control according to the device's capabilities. It also registers a color action. Update copies
 * device state into those sub-objects. actionColor writes the requested values into the device
 * under its lock and asks the device to send them. Both Update and the action do nothing while
 * isLicensed is false.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Kasa.Platform.Local.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.Basis;

namespace SOLNOTEC.SDK.Platform.Light
{
    public class CPLLCSDKLight : CPLLCSDKPlatformDriver
    {
		internal SOLNOTECLightDevice device;
        internal SDKLightSwitched lightSwitch;
        internal SDKLightDimmable lightDim;
        internal SDKLightColor lightColor;
        internal SDKLightTemperature lightCCT;
        /// <summary>
        /// The owner must be set here because updateFile builds its path from owner.Directory.
        /// </summary>
        public CPLLCSDKLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device): base(device.ID)
		{
			this.device = device;
			this.owner = owner;
		}
        /// <summary>
        /// Sub-objects always forward exceptions but forward console output only when isTesting is
        /// already true. Any failure is reported as "link 01", leaving the entity partly built.
        /// </summary>
        public override void Link()
        {
            onConsole($"link - isDimmable={device.isDimmable} isColor={device.isColor} isCCT={device.isCCT}");
            try
            {
                _properties[SOLNOTECCode.PROP_AVAILABLE] = new SOLNOTECProperty<bool>(this, SOLNOTECCode.NAME_AVAILABLE,
                    null, null, null, null, false, true, false);
                _properties[SOLNOTECCode.PROP_SERVICE_STATUS_OK] = new SOLNOTECProperty<bool>(this, SOLNOTECCode.NAME_SERVICE_STATUS_OK,
                    null, null, null, null, false, true, false) {Value = true};
                _properties[SOLNOTECCode.PROP_MODE] = new SOLNOTECProperty<global::Definitions.LightTunableTuningMode>(this, SOLNOTECCode.NAME_MODE,
                    null, null, null, null, false, true, false);

                // Switched and dimmable are exclusive: exactly one of lightSwitch and lightDim is
                // created, and the other stays null.
                if (device.isDimmable)
                {
                    lightDim = new SDKLightDimmable(this);
                    if (isTesting)
                        lightDim.onConsole += onConsole;
                    lightDim.onException += onException;
                    lightDim.Link();
                    RegisterObjectWithAttributes(lightDim);
                }
                else
                {
                    lightSwitch = new SDKLightSwitched(this);
                    if (isTesting)
                        lightSwitch.onConsole += onConsole;
                    lightSwitch.onException += onException;
                    lightSwitch.Link();
                    RegisterObjectWithAttributes(lightSwitch);
                }
                if (device.isCCT)
                {
                    lightCCT = new SDKLightTemperature(this);
                    if (isTesting)
                        lightCCT.onConsole += onConsole;
                    lightCCT.onException += onException;
                    lightCCT.Link();
                    RegisterObjectWithAttributes(lightCCT);
                }
                if (device.isColor)
                {
                    lightColor = new SDKLightColor(this);
                    if (isTesting)
                        lightColor.onConsole += onConsole;
                    lightColor.onException += onException;
                    lightColor.Link();
                    RegisterObjectWithAttributes(lightColor);
                }
                actions[SOLNOTECCode.ACT_COLOR] = 
                    new SOLNOTECAction(this, SOLNOTECCode.NAME_COLOR, null);
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<double>(SOLNOTECCode.PARM_H, null, 
                    SOLNOTECCode.LABEL_H, null, true, true); 
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<double>(SOLNOTECCode.PARM_V, 
                    SOLNOTECCode.LABEL_GOESTO, null, null, true, true);
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<double>(SOLNOTECCode.PARM_S, null, SOLNOTECCode.LABEL_S,
                    null, true, true);
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<long>(SOLNOTECCode.PARM_I, SOLNOTECCode.LABEL_TIMES, 
                    null, null, true, true, SOLNOTECCode.LABEL_MS);
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<long>(SOLNOTECCode.PARM_T,
                    SOLNOTECCode.LABEL_KELVIN, null, null, true, true, SOLNOTECCode.LABEL_MS);
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<long>(SOLNOTECCode.PARM_TIME,
                    null, null, null, true, true, SOLNOTECCode.LABEL_SECONDS);
                actions[SOLNOTECCode.ACT_COLOR].AddParameter<bool>(SOLNOTECCode.PARM_TRANS,
                    null, null, null, true, true);
                // The color action is created only after all its parameters are added; actionColor
                // then handles every execution.
                actions[SOLNOTECCode.ACT_COLOR].Create(false, false);
                actions[SOLNOTECCode.ACT_COLOR].onExecuted += actionColor;
                // Announces the new properties and action before the first Update fills in their
                // values.
                RaiseDefinitionChangedEvent();
                Update();
			}	
            catch (Exception e)
            {
                onException("link 01", e);
            }   		            
        }


        public override void Update()
        {
            // Logs state even when unlicensed, so an idle driver still shows why it is not
            // updating.
            onConsole($"update category={device.Category} i={device.I} isLicensed={isLicensed} isOn={device.isOn} mode={device.Mode} isAvailable={device.isAvailable}");
            if(! isLicensed)
                return;

            try 
            {                        
                using (PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<bool>)_properties[SOLNOTECCode.PROP_AVAILABLE]).Value = device.isAvailable;
                    // Returning inside the using block still disposes the batch, so availability
                    // is published while the other values keep their last state.
                    if(! device.isAvailable) 
                        return;                   
					// Null-conditional calls skip sub-objects that Link did not create.
					if(device.Category != SOLNOTECLightCat.colorHSVTunable) 
					{
						lightSwitch?.updateValue();
						lightDim?.updateValue();
						lightColor?.updateValue();
						lightCCT?.updateValue();
					}
					else 
					{
                        // For an HSV-tunable light, Mode selects which output is refreshed: true
                        // refreshes dim and color, false refreshes dim and temperature.
                        if(device.Mode)
                        {
                            lightDim?.updateValue();
                            lightColor?.updateValue();
                        }
                        else 
                        {
                            lightDim?.updateValue();
                            lightCCT?.updateValue();
                        }
                    }
                }
            }
            catch(Exception e)
            {
                onException("update 01", e);
            }
        }
        
        private void actionColor(string key, IDictionary<string, DriverEntityValue> value) 
        {
            try 
            {                        
                // Each getter yields null for an absent parameter, and the branches below depend
                // on which values are null.
                double? h = SOLNOTECAction.getDoubleNull(value, SOLNOTECCode.PARM_H);
                double? v = SOLNOTECAction.getDoubleNull(value, SOLNOTECCode.PARM_V);
                double? s = SOLNOTECAction.getDoubleNull(value, SOLNOTECCode.PARM_S);
                long? i = SOLNOTECAction.getLongNull(value, SOLNOTECCode.PARM_I);
                long? k = SOLNOTECAction.getLongNull(value, SOLNOTECCode.PARM_T);
                long? tt = SOLNOTECAction.getLongNull(value, SOLNOTECCode.PARM_TIME);
                bool? trans = SOLNOTECAction.getBoolNull(value, SOLNOTECCode.PARM_TRANSITION);
                string _l = string.Empty;
                if(isTesting)
					_l = $" h={SOLNOTECAction.getDoubleDisplay(h)} v={SOLNOTECAction.getDoubleDisplay(v)} s={SOLNOTECAction.getDoubleDisplay(s)}"
						+ $" i={SOLNOTECAction.getLongDisplay(i)} k={SOLNOTECAction.getLongDisplay(k)} tt={SOLNOTECAction.getLongDisplay(tt)}"
						+ $" t={SOLNOTECAction.getBoolDisplay(trans)}]-[{string.Format(BASIS.TXT01,isLicensed)}";
                onConsole($"action <COLOR> with [{_l}]");
                if(! isLicensed)
                    return;

                // The values are set and sent under the light's lock, which the keeper takes to apply a reply: a
                // reply to an earlier command can't overwrite them before they are sent.
                lock (device)
                {
                    // Missing timing falls back to 0; a missing intensity keeps the current level.
                    device.TTsdk = tt ?? 0;
                    device.Isdk = s ?? device.Isdk;
                    // The presence of v selects the HSV path, otherwise k selects the temperature
                    // path, otherwise only the level is sent. For example, h=120, v=50, s=null and
                    // tt=null give TTsdk=0, an unchanged Isdk, Hsdk=120, Ssdk=50 and a setHSV
                    // call.
                    if(v != null)
                    {
                        device.Hsdk = h ?? 0;
                        device.Ssdk = v ?? 0;
                        lightColor.updateValue();
                        lightDim.updateValue();
                        device.setHSV();
                    }
                    else if(k != null)
                    {
                        // The Kelvin value is narrowed to short before it is stored.
                        device.T = (short)k;
                        lightDim.updateValue();
                        lightCCT.updateValue();
                        device.setTV();
                    }
                    else {
                        lightDim.updateValue();
						device.setI();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the action is reported with the action key as its area instead
                // of propagating to the caller.
                onException(SOLNOTECCode.ACT_COLOR, e);
            }
        }
    }
}
