/*
 * Connects one light device to an entity owner: it registers the entity's properties and actions,
 * pushes the device's state back into those properties, and turns incoming actions into device
 * calls. Link runs first and builds an Available/Power/LightTuningMode base. It then adds a
 * dimmable or switched set, a tunable set for CCT lights, a colour set for colour lights, and a
 * stair action when either of those two is present. Action handlers write target values onto the
 * device, call one of its set methods, and then refresh feedback through updateIntensity,
 * updateTemperature or the hue/saturation methods. Most handlers return early while
 * owner.isLicensed is false. One timer field drives the press-and-hold ramps for both intensity
 * and temperature.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;
using Newtonsoft.Json;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.Anchor;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
	/// <summary>
	/// SOLNOTEC Light Device
	/// </summary>
	public class CPLLCSDKDeviceLight : ICPLLCDevice
	{
		/// <summary>
		/// Light model shared with the handlers; its Isdk, Hsdk, Ssdk, T and TTsdk fields are
		/// written here before each set call sends them.
		/// </summary>
		internal SOLNOTECLightDevice device { get; set; }

		internal ICPLLCOwner owner { get; set; }

		/// <summary>
		/// Holds the single active ramp timer. Both intensity and temperature Start commands
		/// dispose and replace it, so starting one ramp ends any ramp already running.
		/// </summary>
		private SOLNOTECTimer timer { get; set; }

		/// <summary>
		/// Diagnostic text sink; every invocation is null-conditional, so leaving any of these
		/// callbacks unassigned just drops the output.
		/// </summary>
		public Action<string> onConsole;

		public Action<string, Exception> onException;

		/// <summary>
		/// Raised by establishProperty_Power with the requested on/off state, after the device call
		/// has been made.
		/// </summary>
		public Action<bool> onStateChanged;

		#region Constructor

		public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device)
		{
			this.owner = owner;

			this.device = device;
		}

		#endregion

		#region Link

		/// <summary>
		/// Run once per device before polling begins. If any step throws, the properties and
		/// actions registered so far remain, and the error goes to onException.
		/// </summary>
		public void Link()
		{
			onConsole?.Invoke(string.Format("Linking Light {0}: isDimmable:{1} isColor:{2} isCCT:{3}", this.device.Name,
				device.isDimmable, device.isColor, device.isCCT));

			try
			{
				owner.Properties["Available"] = new SOLNOTECProperty<bool>(owner.Entity, "Available", null, null, null, null, false, true, false);
				// Switched lights replace this entry in linkLight_Switched with a new Power
				// property that has no initial value.
				owner.Properties["Power"] = new SOLNOTECProperty<bool>(owner.Entity, "Power", null, null, null, null, false, true, false) { Value = true };
				owner.Properties["LightTuningMode"] = new SOLNOTECProperty<Definitions.LightTunableTuningMode>(owner.Entity, "LightTuningMode", null, null, null, null, false, true, false);

				// we have different properties for each category
				if (this.device.isDimmable)
				{
					// Exactly one of the dimmable or switched sets is registered. The CCT and
					// colour sets are then added on top, so a colour CCT light gets all three
					// groups.
					linkLight_Dimmable();
				}
				else
				{
					linkLight_Switched();
				}

				if (this.device.isCCT)
				{
					linkLight_Tunable();
				}

				if (this.device.isColor)
				{
					linkLight_Colorable();
				}

				if (this.device.isCCT || this.device.isColor)
				{
					establishStairs();
				}

				// Raised only after every property and action has been added, so the definition
				// that is announced includes the whole category-dependent set.
				owner.Entity.RaiseDefinitionChangedEvent();

				// Pushes current device values into the new properties before polling starts
				// producing updates.
				Update();

				owner.startPolling();
			}
			catch (Exception e)
			{
				onException?.Invoke("Error establishing device: " + this.device.Name + ".", e);
			}
		}

		/// <summary>
		/// Writes the licence state straight into Available, bypassing the availability check in
		/// Update.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
			((SOLNOTECProperty<bool>)owner.Properties["Available"]).Value = state;
		}

		public void Dispose()
		{
			owner.stopPolling();
		}

		/// <summary>
		/// Does nothing for devices without polling. Otherwise it declares a GET step and the
		/// polling interval between beginExtension and endExtension, and that bracket must stay in
		/// this order around the two additions.
		/// </summary>
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				if (!this.device.hasPolling)
					return;

				onConsole?.Invoke(string.Format("Establishing Device {0}: isTesting:{1} Model:{2} ID:{3}", this.device.Name,
					owner.isTesting, this.device.Model, this.device.ID));

				owner.beginExtension();

				owner.nd.addStep("GET");
				owner.nd.addPolling(this.device.pollingSeconds);

				owner.endExtension(func);
			}
			catch (Exception e)
			{
				onException?.Invoke("Error establishing device: " + this.device.Name + ".", e);
			}
		}

		public void establishActions()
		{
		}

		public void establishEvents()
		{
			onConsole?.Invoke(string.Format("Establishing Events {0}", this.device.Name));
		}

		/// <summary>
		/// Starts polling again. Link also calls startPolling, so both paths leave polling running.
		/// </summary>
		public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke("Establishing Initialization: " + this.device.Name + ".");
				owner.startPolling();
			}
			catch (Exception e)
			{
				onException?.Invoke("Error establishing Initialization: " + this.device.Name + ".", e);
			}
		}

		#endregion

		#region Feedback

		/// <summary>
		/// Refreshes the entity from the device's current fields. It does nothing while unlicensed,
		/// and it stops right after setting Available when the device is unavailable. The using
		/// block still ends the batch on that early return.
		/// </summary>
		public void Update()
		{
			onConsole?.Invoke(string.Format("Updating {0} cat:{1} I:{2} licensed:{3} on:{4} mode:{5} avail:{6}",
				this.device.Name, this.device.Category, this.device.I, owner.isLicensed, this.device.isOn, this.device.Mode, this.device.isAvailable));

			if (!owner.isLicensed)
				return;

			try
			{
				// for visibility
				using (owner.Entity.PropertyChangeTracker.StartBatchedUpdate(false)) // Notice the false argument.  
				{
					((SOLNOTECProperty<bool>)owner.Properties["Available"]).Value = this.device.isAvailable;

					if (!this.device.isAvailable)
						return;

					// The category picks which feedback is written. For example, dimmableTunable
					// refreshes intensity and temperature, while switched only copies isOn into
					// Power.
					switch (this.device.Category)
					{
						case SOLNOTECLightCat.switched:
							((SOLNOTECProperty<bool>)owner.Properties["Power"]).Value = this.device.isOn;
							break;
						case SOLNOTECLightCat.dimmable:
							updateIntensity();
							break;
						case SOLNOTECLightCat.dimmableTunable:
							updateIntensity();
							updateTemperature();
							break;
						case SOLNOTECLightCat.colorHSV:
							updateIntensity();
							establishHueLevel();
							establishSaturationLevel();
							break;
						case SOLNOTECLightCat.colorHSVTunable:
							// For colorHSVTunable, Mode chooses the colour path (hue and
							// saturation) when true and the white path (temperature) when false.
							// Each path also sets LightTuningMode to match.
							if (this.device.Mode)
							{
								updateIntensity();
								establishHueLevel();
								establishSaturationLevel();
							}
							else
							{
								updateIntensity();
								updateTemperature();
							}
							break;
					}
				}

			}
			catch (Exception e)
			{
				onException?.Invoke("Error Update " + this.device.Name + ".", e);
				return;
			}
		}

		#endregion

		#region Establish Stair

		/// <summary>
		/// Builds the LightStair action for CCT or colour lights. executeLightStair reads its
		/// parameters by these display names, so a renamed parameter here must be renamed there
		/// too.
		/// </summary>
		private void establishStairs()
		{
			onConsole?.Invoke("Updating " + this.device.Name + " stairs.");

			owner.Actions["LightStair"] = new SOLNOTECAction(owner.Entity, "LightStair", null);
			owner.Actions["LightStair"].AddParameter<double>("Intensity", null, "Ramp Duration", null, true, true, null);
			owner.Actions["LightStair"].AddParameter<double>("Delay Duration", "DelayDuration", null, null, true, true, null);
			owner.Actions["LightStair"].AddParameter<double>("Final Intensity", null, "Target Intensity", null, true, true, null);
			owner.Actions["LightStair"].AddParameter<long>("Temperature", "Temperature", null, null, true, true, "Light Temperature");
			owner.Actions["LightStair"].AddParameter<long>("Final Temperature", "FinalTemperature", null, null, true, true, "Light Temperature");
			owner.Actions["LightStair"].AddParameter<long>("Transition Time", null, null, null, true, true, "Light Transition Time");
			owner.Actions["LightStair"].AddParameter<bool>("Night Light", null, null, null, true, true, null);
			owner.Actions["LightStair"].Create(false, false);
			owner.Actions["LightStair"].onExecuted += this.executeLightStair;
		}

		/// <summary>
		/// Registers Hue and Saturation properties with their level actions. Both actions carry
		/// their level in a parameter keyed "Intensity", and executeLightH and executeLightS read
		/// that key.
		/// </summary>
		private void linkLight_Colorable()
		{
			onConsole?.Invoke("Establishing " + this.device.Name + " hue.");

			owner.Properties["Saturation"] = new SOLNOTECProperty<double>(owner.Entity, "Saturation", null, null, null, null, false, true, false);
			owner.Properties["Hue"] = new SOLNOTECProperty<double>(owner.Entity, "Hue", null, null, null, null, false, true, false);

			owner.Actions["LightSaturationLevel"] = new SOLNOTECAction(owner.Entity, "LightSaturationLevel", null);
			owner.Actions["LightSaturationLevel"].AddParameter<double>("Intensity", null, "DelayDuration", null, false, false);
			owner.Actions["LightSaturationLevel"].AddParameter<long>("Transition Time", null, null, null, true, true, "Light Transition Time");
			owner.Actions["LightSaturationLevel"].Create(false, false);
			owner.Actions["LightSaturationLevel"].onExecuted += this.executeLightS;

			owner.Actions["LightHueLevel"] = new SOLNOTECAction(owner.Entity, "LightHueLevel", null);
			owner.Actions["LightHueLevel"].AddParameter<double>("Intensity", null, "Ramp Duration", null, false, false);
			owner.Actions["LightHueLevel"].AddParameter<long>("Transition Time", null, null, null, true, true, "Light Transition Time");
			owner.Actions["LightHueLevel"].Create(false, false);
			owner.Actions["LightHueLevel"].onExecuted += this.executeLightH;

		}

		/// <summary>
		/// Saturation is written only while the light is on, which keeps the last shown value when
		/// it is off. The tuning mode is set to Color either way.
		/// </summary>
		private void establishSaturationLevel()
		{
			onConsole?.Invoke(string.Format("Updating {0} saturation, Ssdk:{1} isOn:{2} isLicensed:{3} on:{4}",
				this.device.Name, this.device.Ssdk, this.device.isOn, owner.isLicensed, this.device.isOn));

			if (this.device.isOn)
				((SOLNOTECProperty<double>)owner.Properties["Saturation"]).Value = this.device.Ssdk;

			((SOLNOTECProperty<Definitions.LightTunableTuningMode>)owner.Properties["LightTuningMode"]).Value = Definitions.LightTunableTuningMode.Color;
		}

		/// <summary>
		/// Same rule as establishSaturationLevel, applied to Hue from Hsdk.
		/// </summary>
		private void establishHueLevel()
		{
			onConsole?.Invoke(string.Format("Updating {0} hue {1} {2} {3} {4}",
				this.device.Name, this.device.Hsdk, this.device.isOn, owner.isLicensed, this.device.isOn));

			if (this.device.isOn)
				((SOLNOTECProperty<double>)owner.Properties["Hue"]).Value = this.device.Hsdk;

			((SOLNOTECProperty<Definitions.LightTunableTuningMode>)owner.Properties["LightTuningMode"]).Value = Definitions.LightTunableTuningMode.Color;
		}

		#endregion

		#region Dimmable

		/// <summary>
		/// Last intensity taken from device.Isdk by updateIntensity. The dimmer ramps step from
		/// this value rather than from the displayed property.
		/// </summary>
		double dimmerRate { get; set; }

		/// <summary>
		/// Registers LightIntensity in percent, plus an absolute level action and
		/// DimmerUp/DimmerDown actions that take a Start or Stop function.
		/// </summary>
		private void linkLight_Dimmable()
		{
			onConsole?.Invoke("Dimmable light " + this.device.Name + " was created.");

			owner.Properties["LightIntensity"] = new SOLNOTECProperty<double>(owner.Entity, "LightIntensity", "%", null, null, null, false, true, false);

			// Create up commands
			owner.Actions["LightIntensityLevel"] = new SOLNOTECAction(owner.Entity, "LightIntensityLevel", null);
			owner.Actions["LightIntensityLevel"].AddParameter<double>("Intensity", null, "Intensity Level", null, false, false);
			owner.Actions["LightIntensityLevel"].AddParameter<long>("Transition Time", null, null, null, true, true, "Light Transition Time");
			owner.Actions["LightIntensityLevel"].Create(false, false);
			owner.Actions["LightIntensityLevel"].onExecuted += this.executeLightI;

			owner.Actions["LightIntensityDimmerUp"] = new SOLNOTECAction(owner.Entity, "LightIntensityDimmerUp", null);
			owner.Actions["LightIntensityDimmerUp"].AddParameter<Definitions.CommandFunction>("Function", null, null, null, false, false);
			owner.Actions["LightIntensityDimmerUp"].Create(false, false);
			owner.Actions["LightIntensityDimmerUp"].onExecuted += this.executeIUp;

			owner.Actions["LightIntensityDimmerDown"] = new SOLNOTECAction(owner.Entity, "LightIntensityDimmerDown", null);
			owner.Actions["LightIntensityDimmerDown"].AddParameter<Definitions.CommandFunction>("Function", null, null, null, false, false);
			owner.Actions["LightIntensityDimmerDown"].Create(false, false);
			owner.Actions["LightIntensityDimmerDown"].onExecuted += this.executeIDown;
		}

		/// <summary>
		/// Start replaces the shared timer with one that calls lightStart on each timeout, and Stop
		/// disposes it. Any other function value is ignored.
		/// </summary>
		private void executeIUp(string name, IDictionary<string, DriverEntityValue> e)
		{
			if (!owner.isLicensed)
				return;

			var command = e["Function"].ToString();

			if (command == "Start")
			{
				// A Start disposes any timer already held in the field before replacing it, so
				// only one ramp runs at a time and a later Stop ends it.
				this.timer?.Dispose();
				this.timer = new SOLNOTECTimer(250, true, true);
				this.timer.onTimedout += lightStart;
			}
			else if (command == "Stop")
			{
				this.timer?.Dispose();
			}
		}

		/// <summary>
		/// Each tick raises the level by 0.01 and does nothing once dimmerRate reaches 1.0. For
		/// example, 0.50 becomes 0.51, and updateIntensity then stores 0.51 back into dimmerRate
		/// for the next tick.
		/// </summary>
		private void lightStart()
		{
			if (this.dimmerRate >= 1.0)
				return;

			lightSetValue(this.dimmerRate + 0.01, null);
		}

		/// <summary>
		/// Mirror of executeIUp: Start wires the replacement timer to lightStop, which lowers the
		/// level.
		/// </summary>
		private void executeIDown(string name, IDictionary<string, DriverEntityValue> e)
		{
			if (!owner.isLicensed)
				return;

			var command = e["Function"].ToString();

			if (command == "Start")
			{
				this.timer?.Dispose();
				this.timer = new SOLNOTECTimer(250, true, true);
				this.timer.onTimedout += lightStop;
			}
			else if (command == "Stop")
			{
				this.timer?.Dispose();
			}
		}

		/// <summary>
		/// Lowers the level by 0.01 per tick and stops stepping once dimmerRate is at or below 0.0.
		/// A level of 0.005 would therefore step to -0.005.
		/// </summary>
		private void lightStop()
		{
			if (this.dimmerRate <= 0.0)
				return;

			lightSetValue(this.dimmerRate - 0.01, null);
		}

		/// <summary>
		/// LightIntensity shows 0 while the light is off, but dimmerRate still copies Isdk. For
		/// example, an off light with Isdk 0.6 displays 0, and a DimmerUp tick sends 0.61.
		/// </summary>
		public void updateIntensity()
		{
			onConsole?.Invoke(string.Format("Updating lightIntensityLevel {0} {1} {2} {3}", this.device.Name, this.device.Isdk, owner.isLicensed, this.device.isOn));

			if (this.device.isOn)
				((SOLNOTECProperty<double>)owner.Properties["LightIntensity"]).Value = this.device.Isdk;
			else
				((SOLNOTECProperty<double>)owner.Properties["LightIntensity"]).Value = 0;

			this.dimmerRate = this.device.Isdk;
		}

		/// <summary>
		/// Stores the target and a transition time of 0 when none is given. It then calls setI and
		/// refreshes feedback, so the displayed value follows the device call.
		/// </summary>
		private void lightSetValue(double IntensityLevel, long? TransitionTime)
		{
			try
			{
				onConsole?.Invoke(string.Format("Updating {0} LightIntensityLevel {1} {2} {3}", this.device.Name,
					SOLNOTECAction.getDoubleDisplay(IntensityLevel), SOLNOTECAction.getLongDisplay(TransitionTime), owner.isLicensed));

				this.device.Isdk = IntensityLevel;
				this.device.TTsdk = TransitionTime ?? 0;

				// computations
				this.device.setI();

				// feedback
				updateIntensity();
			}
			catch (Exception e)
			{
				onException?.Invoke("LightIntensityLevel", e);
			}
		}

		#endregion

		#region Switchable

		/// <summary>
		/// Switched lights get a Power property and two LightPowerOn/LightPowerOff actions created
		/// by the SOLNOTECAction.UI helper, each routed to establishProperty_Power.
		/// </summary>
		private void linkLight_Switched()
		{
			onConsole?.Invoke("Switched light " + this.device.Name + " was created.");

			owner.Properties["Power"] = new SOLNOTECProperty<bool>(owner.Entity, "Power", null, null, null, null, false, true, false);

			SOLNOTECAction.UI(owner.Entity, owner.Actions, "LightPowerOn").onExecuted += this.executeOn;
			SOLNOTECAction.UI(owner.Entity, owner.Actions, "LightPowerOff").onExecuted += this.executeOff;
		}

		/// <summary>
		/// Ignores the request while Available is false or the owner is unlicensed. Otherwise it
		/// sets Power, clears TTsdk, calls setOn or setOff, and then raises onStateChanged.
		/// </summary>
		private void establishProperty_Power(bool b)
		{
			try
			{
				onConsole?.Invoke(string.Format("Updating {0} Power level isOn:{1} new:{2} licensed:{3}", this.device.Name, this.device.isOn, b, owner.isLicensed));

				if (((SOLNOTECProperty<bool>)owner.Properties["Available"]).Value == false || !owner.isLicensed)
					return;

				((SOLNOTECProperty<bool>)owner.Properties["Power"]).Value = b;
				this.device.TTsdk = 0;

				// for now 
				if (b)
					this.device.setOn();
				else
					this.device.setOff();

				onStateChanged?.Invoke(b);
			}
			catch (Exception e)
			{
				onException?.Invoke("Error Updating " + this.device.Name + ".", e);
				return;
			}
		}

		#endregion

		#region Tunable

		/// <summary>
		/// Range built from the device's Warm and Cool values. The temperature ramps use its
		/// Minimum, Maximum and StepSize.
		/// </summary>
		DriverEntityValueRange temperatureRange { get; set; }

		private void linkLight_Tunable()
		{
			onConsole?.Invoke("Tunable light " + this.device.Name + " was created.");

			owner.Properties["LightTemperature"] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, "LightTemperature", null, null, null, null, false, true, false);

			this.temperatureRange = new DriverEntityValueRange(this.device.Warm, this.device.Cool, 100);
			((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties["LightTemperature"]).Value = this.temperatureRange;

			// LightTemperatureVal carries the current temperature, while LightTemperature above
			// carries only the range.
			owner.Properties["LightTemperatureVal"] = new SOLNOTECProperty<long>(owner.Entity, "LightTemperatureVal", "LightTemperature", null, "Light Temperature", null, false, true, false);

			owner.Actions["LightTemperatureLevel"] = new SOLNOTECAction(owner.Entity, "LightTemperatureLevel", null);
			owner.Actions["LightTemperatureLevel"].AddParameter<long>("Temperature", "LightTemperature", null, null, false, false, "Light Temperature");
			owner.Actions["LightTemperatureLevel"].AddParameter<long>("Transition Time", null, null, null, true, true, "Light Transition Time");
			owner.Actions["LightTemperatureLevel"].Create(false, false);
			owner.Actions["LightTemperatureLevel"].onExecuted += this.executeLightT;

			//temperature
			owner.Actions["LightTemperatureRateUp"] = new SOLNOTECAction(owner.Entity, "LightTemperatureRateUp", null);
			owner.Actions["LightTemperatureRateUp"].AddParameter<Definitions.CommandFunction>("Function", null, null, null, false, false);
			owner.Actions["LightTemperatureRateUp"].Create(false, false);
			owner.Actions["LightTemperatureRateUp"].onExecuted += this.executeLightTUp;

			owner.Actions["LightTemperatureRateDown"] = new SOLNOTECAction(owner.Entity, "LightTemperatureRateDown", null);
			owner.Actions["LightTemperatureRateDown"].AddParameter<Definitions.CommandFunction>("Function", null, null, null, false, false);
			owner.Actions["LightTemperatureRateDown"].Create(false, false);
			owner.Actions["LightTemperatureRateDown"].onExecuted += this.executeLightTDown;
		}

		/// <summary>
		/// Last temperature copied from device.T by updateTemperature. Both temperature ramps step
		/// from it, not only the up ramp.
		/// </summary>
		private long OldTemperatureRateUpValue { get; set; }

		/// <summary>
		/// Same Start/Stop handling as the intensity dimmer, but its ticks call
		/// OldTemperatureUpLoop.
		/// </summary>
		private void executeLightTUp(string name, IDictionary<string, DriverEntityValue> e)
		{
			if (!owner.isLicensed)
				return;

			var command = e["Function"].ToString();

			if (command == "Start")
			{
				this.timer?.Dispose();
				this.timer = new SOLNOTECTimer(250, true, true);
				this.timer.onTimedout += OldTemperatureUpLoop;
			}
			else if (command == "Stop")
			{
				this.timer?.Dispose();
			}

			return;
		}

		/// <summary>
		/// Each tick adds one StepSize and stops once the tracked value reaches Maximum. The step
		/// is added without clamping, so a value one partial step below Maximum can pass it.
		/// </summary>
		private void OldTemperatureUpLoop()
		{
			if (this.OldTemperatureRateUpValue >= this.temperatureRange.Maximum)
				return;

			lightSetTVal(this.OldTemperatureRateUpValue + (long)this.temperatureRange.StepSize, null);
		}

		private void executeLightTDown(string name, IDictionary<string, DriverEntityValue> e)
		{
			if (!owner.isLicensed)
				return;

			var command = e["Function"].ToString();

			if (command == "Start")
			{
				this.timer?.Dispose();
				this.timer = new SOLNOTECTimer(250, true, true);
				this.timer.onTimedout += OldTemperatureDownLoop;
			}
			else if (command == "Stop")
			{
				this.timer?.Dispose();
			}

			return;
		}

		/// <summary>
		/// Subtracts one StepSize per tick and does nothing once the tracked value is at or below
		/// Minimum.
		/// </summary>
		private void OldTemperatureDownLoop()
		{
			if (this.OldTemperatureRateUpValue <= this.temperatureRange.Minimum)
				return;

			lightSetTVal(this.OldTemperatureRateUpValue - (long)this.temperatureRange.StepSize, null);
		}

		/// <summary>
		/// The temperature property is written only while the light is on.
		/// OldTemperatureRateUpValue and the White tuning mode are updated either way.
		/// </summary>
		public void updateTemperature()
		{
			onConsole?.Invoke(string.Format("Updating {0} temperature {1} {2} {3} {4} {5} {6} {7}",
				this.device.Name, this.OldTemperatureRateUpValue, this.device.T, this.device.isOn, this.temperatureRange.Minimum, this.temperatureRange.Maximum, owner.isLicensed, this.device.isOn));

			if (this.device.isOn)
				((SOLNOTECProperty<long>)owner.Properties["LightTemperatureVal"]).Value = this.device.T;

			this.OldTemperatureRateUpValue = this.device.T;
			((SOLNOTECProperty<Definitions.LightTunableTuningMode>)owner.Properties["LightTuningMode"]).Value = Definitions.LightTunableTuningMode.White;
		}

		/// <summary>
		/// Here feedback is refreshed before setT is called, the reverse of lightSetValue. The
		/// value passed as Mode is the target temperature.
		/// </summary>
		private void lightSetTVal(long Mode, long? TransitionTime)
		{
			try
			{
				onConsole?.Invoke(string.Format("Updating {0} temperature targetT {1} licensed {2}", this.device.Name,
					SOLNOTECAction.getLongDisplay(TransitionTime), owner.isLicensed));

				// The long target is narrowed to short by the cast before it is stored on the
				// device.
				this.device.T = (short)Mode;
				this.device.TT = TransitionTime ?? 0;

				updateTemperature();

				this.device.setT();
			}
			catch (Exception e)
			{
				onException?.Invoke("temperature: " + this.device.Name + ".", e);
			}
		}

		#endregion

		#region Action Execution

		/// <summary>
		/// Reads every parameter as nullable, logs them when testing, and then requires licence and
		/// availability. Exactly one device call is made, chosen by which optional values were
		/// supplied.
		/// </summary>
		private void executeLightStair(string sender, IDictionary<string, DriverEntityValue> e)
		{

			try
			{
				double? targetIntensity;
				double? rate;
				double? finalIntensity;
				long? Temperature;
				long? finalTemperature;
				long? TransitionTime;

				// get the values
				targetIntensity = SOLNOTECAction.getDoubleNull(e, "Intensity");
				rate = SOLNOTECAction.getDoubleNull(e, "Delay Duration");
				finalIntensity = SOLNOTECAction.getDoubleNull(e, "Final Intensity");
				Temperature = SOLNOTECAction.getLongNull(e, "Temperature");
				finalTemperature = SOLNOTECAction.getLongNull(e, "Final Temperature");
				TransitionTime = SOLNOTECAction.getLongNull(e, "Transition Time");

				bool? nightlight = SOLNOTECAction.getBoolNull(e, "Night Light");

				if (owner.isTesting)
				{
					var values = "targetIntensity:" + SOLNOTECAction.getDoubleDisplay(targetIntensity)
						+ " rate:" + SOLNOTECAction.getDoubleDisplay(rate)
						+ " targetTemperature:" + SOLNOTECAction.getDoubleDisplay(finalIntensity)
						+ " Temperature:" + SOLNOTECAction.getLongDisplay(Temperature)
						+ " TransitionTime:" + SOLNOTECAction.getLongDisplay(finalTemperature)
						+ " Hue:" + SOLNOTECAction.getLongDisplay(TransitionTime)
						+ " Saturation:" + SOLNOTECAction.getBoolDisplay(nightlight)
						+ " licensed:" + String.Format("{0}", owner.isLicensed);

					onConsole?.Invoke("Executing " + this.device.Name + " Stair:" + values + ".");
				}

				if (!owner.isLicensed)
					return;

				if (((SOLNOTECProperty<bool>)owner.Properties["Available"]).Value == false)
					return;

				// The comparisons are lifted over nullables, so a missing value never equals 0.
				// This return only fires when TransitionTime and Final Intensity are both given as
				// 0 and the light is off.
				if (TransitionTime == 0 && finalIntensity == 0 && !this.device.isOn)
					return;

				using (owner.Entity.PropertyChangeTracker.StartBatchedUpdate(false)) // Notice the false argument.  
				{
					// Transition time and intensity are written before any branch, so every path
					// below sends them with its own device call; a missing intensity keeps the level.
					this.device.TTsdk = TransitionTime ?? 0;
					this.device.Isdk = finalIntensity ?? this.device.Isdk;

					// With a Delay Duration value, the Intensity value goes to Hsdk and the Delay
					// Duration value to Ssdk before setHSV. A missing Intensity sends 0.
					if (rate != null)
					{
						this.device.Hsdk = targetIntensity ?? 0;
						this.device.Ssdk = rate ?? 0;

						// for now
						this.device.setHSV();

						establishHueLevel();
						establishSaturationLevel();
						updateIntensity();
					}
					else if (finalTemperature != null)
					{
						// Without Delay Duration, a Final Temperature selects setTV with the
						// narrowed temperature. With neither value, only setI is sent.
						this.device.T = (short)finalTemperature.GetValueOrDefault();

						// for now
						this.device.setTV();

						updateIntensity();
						updateTemperature();
					}
					else
					{
						// for now
						this.device.setI();

						updateIntensity();
					}
				}
			}
			catch (Exception _e)
			{
				onException?.Invoke("Error executing " + this.device.Name + "'.", _e);
			}
		}

		/// <summary>
		/// Requires a licence, stores the hue and transition time (0 when absent), refreshes the
		/// hue feedback, and then calls setH.
		/// </summary>
		private void executeLightH(string sender, IDictionary<string, DriverEntityValue> e)
		{
			try
			{
				if (!owner.isLicensed)
					return;

				// The hue arrives in the parameter named "Intensity" that linkLight_Colorable gave
				// this action.
				var Hue = SOLNOTECAction.getDouble(e, "Intensity");
				var TransitionTime = SOLNOTECAction.getLongNull(e, "Transition Time");

				onConsole?.Invoke(string.Format("Updating {0} LightHueLevel {1} {2} {3}", this.device.Name, SOLNOTECAction.getDoubleDisplay(Hue), SOLNOTECAction.getLongDisplay(TransitionTime), owner.isLicensed));

				this.device.Hsdk = Hue;
				this.device.TTsdk = TransitionTime ?? 0;

				establishHueLevel();

				// for now
				this.device.setH();
			}
			catch (Exception e1)
			{
				onException?.Invoke("LightHueLevel", e1);
			}
		}

		/// <summary>
		/// Power actions share establishProperty_Power, which does its own licence and availability
		/// checks.
		/// </summary>
		private void executeOn(string sender, IDictionary<string, DriverEntityValue> e)
		{
			establishProperty_Power(true);
		}

		private void executeOff(string sender, IDictionary<string, DriverEntityValue> e)
		{
			establishProperty_Power(false);
		}

		/// <summary>
		/// Unlike the other setters, this one does not check Available, only the licence, before
		/// passing through to lightSetTVal.
		/// </summary>
		private void executeLightT(string sender, IDictionary<string, DriverEntityValue> e)
		{
			if (!owner.isLicensed)
				return;

			var Temperature = SOLNOTECAction.getLong(e, "Temperature");
			var TransitionTime = SOLNOTECAction.getLongNull(e, "Transition Time");

			lightSetTVal(Temperature, TransitionTime);
		}

		/// <summary>
		/// Sets an absolute level through lightSetValue; it requires both a licence and Available.
		/// </summary>
		private void executeLightI(string sender, IDictionary<string, DriverEntityValue> e)
		{
			try
			{
				if (((SOLNOTECProperty<bool>)owner.Properties["Available"]).Value == false || !owner.isLicensed)
					return;

				var intensity = SOLNOTECAction.getDouble(e, "Intensity");
				var TransitionTime = SOLNOTECAction.getLongNull(e, "Transition Time");

				lightSetValue(intensity, TransitionTime);

			}
			catch (Exception e1)
			{
				onException?.Invoke("error:", e1);
			}

			return;
		}

		/// <summary>
		/// Saturation counterpart of executeLightH: it reads the "Intensity" parameter, refreshes
		/// the saturation feedback, and then calls setS.
		/// </summary>
		private void executeLightS(string sender, IDictionary<string, DriverEntityValue> e)
		{

			try
			{
				if (!owner.isLicensed)
					return;

				var Saturation = SOLNOTECAction.getDouble(e, "Intensity");
				var TransitionTime = SOLNOTECAction.getLongNull(e, "Transition Time");

				onConsole?.Invoke(string.Format("Updating {0} LightSaturationLevel {1} {2} {3}", this.device.Name, SOLNOTECAction.getDoubleDisplay(Saturation), SOLNOTECAction.getLongDisplay(TransitionTime), owner.isLicensed));

				this.device.Ssdk = Saturation;
				this.device.TTsdk = TransitionTime ?? 0;

				establishSaturationLevel();

				// for now 
				this.device.setS();
			}
			catch (Exception e1)
			{
				onException?.Invoke("LightSaturationLevel", e1);
			}
		}

		#endregion
	}
}
