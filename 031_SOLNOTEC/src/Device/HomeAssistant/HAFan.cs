/*
 * Wraps a Home Assistant fan entity as a SOLNOTEC fan device. It turns HA state snapshots into fan
 * fields and fan commands into HA service posts. establishObject reads the name, feature flags and
 * step size once, attaches an optional whoosh switch, then calls establishValues; later snapshots
 * arrive through ManageState, which calls establishValues again. Commands pass from the set*
 * overrides to private Handle methods. Each Handle method writes the wanted value into a field
 * first, builds a post object that copies that field, and sends it to Keeper's postService under
 * the Service prefix. The whoosh switch is kept in SubStates and Owner.Devices and reports back
 * through its onChanged event.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HAFan : SOLNOTECFanDevice, IHAEntityState
    {
        /// <summary>
        /// The percentage one speed step covers (percentage_step).
        /// </summary>
        public double speedStep { get; set; }

        /// <summary>
        /// Prefix for the fan's service paths; the Handle methods append an action name, giving for
        /// example "fan/turn_on".
        /// </summary>
        private string service = "fan/";
        /// <summary>
        /// Used as the prefix of console and exception messages and of ToString.
        /// </summary>
        private string objectName = "HAFan";
        private IHAEntityState _Parent;
        private CPLLCHA _Owner;
        private string _Domain;
        private string _Key;
        private HAStates _State;
        private CPLLCHAState _Prior;
        private CPLLCHAState _Current;
        private bool _Active;
        private bool _Changed;
        private bool _Subordinate;
        /// <summary>
        /// addWoosh stores the whoosh switch here, keyed by its entity id.
        /// </summary>
        private Dictionary<string, IHAEntityState> _SubStates = new Dictionary<string, IHAEntityState>();
        /// <summary>
        /// Entity id of the companion whoosh switch, written by addWoosh through whooshKey(string);
        /// null until establishObject has run.
        /// </summary>
        private string _speedKey;

        public HAFan(CPLLCHA owner)
        {
            // useSaveState is switched off and isDevice on for every fan built here.
            this.Owner = owner;
            this.useSaveState = false;
            this.isDevice = true;
        }

        public IHAEntityState Parent { get => _Parent; set => _Parent = value; }
        public CPLLCHA Owner { get => _Owner; set => _Owner = value; }
        public string Domain { get => _Domain; set => _Domain = value; }
        public string Key { get => _Key; set => _Key = value; }
        public HAStates State { get => _State; set => _State = value; }
        public CPLLCHAState Prior { get => _Prior; set => _Prior = value; }
        public CPLLCHAState Current { get => _Current; set => _Current = value; }
        public bool Active { get => _Active; set => _Active = value; }
        public bool Changed { get => _Changed; set => _Changed = value; }
        public bool Subordinate { get => _Subordinate; set => _Subordinate = value; }
        public Dictionary<string, IHAEntityState> SubStates { get => _SubStates; set => _SubStates = value; }
        public string Service { get => service; set => service = value; }
        public string Object { get => objectName; set => objectName = value; }

        /// <summary>
        /// Each set* override forwards to a private Handle method that posts to Home Assistant.
        /// </summary>
        public override void setFanOn()
        {
            HandleOn();
        }
        public override void setFanOff()
        {
            HandleOff();
        }
        public override void setFanToggle()
        {
            HandleToggle();
        }
        public override void setFanOscillation(bool oscillation)
        {
            HandleSpeedUsingOscillation(oscillation);
        }
        /// <summary>
        /// speed is a step number, not a percentage: HandleSpeedUsing multiplies it by speedStep.
        /// </summary>
        public override void setFanSpeed(double speed)
        {
            HandleSpeedUsing(speed);
        }
        /// <summary>
        /// The tile's speed slider (0..speedSteps) hands its step here, as a long.
        /// </summary>
        public override void setFanSpeed(long speed)
        {
            HandleSpeedUsing(speed);
        }
        public override void setFanWhoosh(bool state)
        {
            HandleSpeedUsingWhoosh(state);
        }
        public override string ToString()
        {
            return $"{Object}: {Name} On: {isOn} State: {State} ID: {ID}";
        }

        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke($"{Object} ({Name}): Manage State - Begin"); // logging
                // The cast throws for an entity that is not an HAFan; the catch below reports that
                // through onException instead of letting it escape.
                HAFan haf = (HAFan)entity;
                // Only the state field is compared, so Changed stays false when only values such
                // as the percentage differ; establishValues refreshes those either way.
                haf.Changed = entity.Current.state != entity.Prior.state;
                // The values go into this object, while Changed was set on the entity passed in.
                establishValues(entity.Current);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Object} - ManageState()", e);
            }
        }

        // establish FanObject
        public SOLNOTECBaseDevice establishObject(CPLLCHAState js)
        {
            try
            {
                onConsole?.Invoke($"{Object}: establish FanObject - {Name}"); // logging
                // The "HA: " prefix marks the display name as coming from Home Assistant.
                this.Name = "HA: " + HAExtract.getAttribute(js, "friendly_name", string.Empty);
                // supported_features is a bitmask: 1 set speed, 2 oscillate, 4 direction, 8 preset
                // modes. Example: 13 = 8+4+1 gives speed, direction and presets but no
                // oscillation.
                int supportedFeatures = HAExtract.getAttribute(js, "supported_features", 0);
                hasDirection = (supportedFeatures & 4) != 0;
                hasOscillation = (supportedFeatures & 2) != 0;
                hasPresetModes = (supportedFeatures & 8) != 0;
                hasSetSpeed = (supportedFeatures & 1) != 0;
                // Home Assistant names the percentage of one speed step percentage_step.
                speedStep = HAExtract.getAttribute(js, "percentage_step", 0.0);
                // Key must be set before addWoosh, which derives the switch id from it.
                Key = js.entity_id;
                addWoosh();
                // Runs last so that speedStep is already known when the step counts are derived.
                establishValues(js);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Object}: establish FanObject - {Name}", e);
            }
            // Returned even after an exception, so the caller may get a partly set up fan.
            return this;
        }
        /// <summary>
        /// Copies one HA state snapshot into the fan fields; shared by establishObject and
        /// ManageState.
        /// </summary>
        private void establishValues(CPLLCHAState b)
        {
            State = HAExtract.getState(b);
            Key = b.entity_id;
            isOn = State == HAStates.on;
            // The percentage is cut to an int, dropping any fraction.
            speedCurrent = (int)HAExtract.getAttribute(b, "percentage", 0.0);
            // Any direction other than "forward", including a missing one, reads as false.
            speedDirection = HAExtract.getAttribute(b, "direction", string.Empty) == "forward";
            // Example: percentage_step 33.33 gives 100/33.33 = 3.0003, which rounds to 3 steps.
            speedSteps = (int)Math.Round(100 / speedStep, MidpointRounding.ToEven);
            // Example: percentage 67 with step 33.33 gives 2.01, so the current step is 2.
            speedCurrentStep = (int)Math.Round((speedCurrent/speedStep), MidpointRounding.ToEven);
            // The slider range runs 0..speedSteps in steps of 1, so it counts speed steps rather
            // than percent.
            min = 0;
            max = speedSteps;
            step = 1;
            // Only the unavailable state counts as not available; an off fan stays available.
            isAvailable = State != HAStates.unavailable;
        }
        
        /// <summary>
        /// Getter and setter pair for _speedKey.
        /// </summary>
        private string whooshKey()
        {
            return _speedKey;
        }
        private void whooshKey(string k)
        {
            _speedKey = k;
        }
        private void addWoosh()
        {
            onConsole?.Invoke($"{Object}: addWoosh - Begin"); // logging
            // Example: fan.bedroom becomes switch.bedroom_whoosh. Replace changes every "fan." in
            // the id, not only the domain prefix.
            whooshKey(Key.Replace("fan.","switch.")+"_whoosh");
            // Stops the same switch being added twice when establishObject runs again; hasWhoosh
            // then keeps its earlier value.
            if (SubStates.ContainsKey(whooshKey())) { return; }
            // The switch is only built when the owner's entity list holds that id; otherwise
            // hasWhoosh is false and nothing is added.
            hasWhoosh = Owner.EntityDB.ContainsKey(whooshKey());
            if (!hasWhoosh) { return; }
            _ = Owner.EntityDB[whooshKey()];
            // Subordinate marks the switch as belonging to this fan; it takes the fan's Keeper,
            // manufacturer and model and points back to the fan through Parent.
            HASwitch whooshSwitch = new HASwitch(Owner) { 
                Parent = this, 
                ID = whooshKey(),
                Name="Whoosh",
                Keeper = Keeper, 
                Manufacturer = Manufacturer, 
                Model = Model,
                isDevice = true,
                Subordinate= true
            };
            SubStates.Add(whooshSwitch.ID, whooshSwitch);
            // Console output is passed on only while testing, whereas exceptions are passed on in
            // every case.
            if (isTesting)
                whooshSwitch.onConsole += onConsole;
            whooshSwitch.onException += onException;
            // Keeps speedWoosh in step when the switch changes state.
            whooshSwitch.onChanged += WhooshSwitch_onChanged;
            // Seeds the switch from the current HA state; with no state yet, the switch and
            // speedWoosh keep their defaults.
            CPLLCHAState js = Owner.getState(whooshKey());
            if (js != null)
            {
                whooshSwitch.State = HAExtract.getState(js);
                whooshSwitch.isOn = whooshSwitch.State == HAStates.on;
                speedWoosh = whooshSwitch.isOn;
            }
            // The switch is also registered with the owner as a device of its own.
            Owner.Devices.Add(whooshSwitch);
        }
        private void HandleOn()
        {
            onConsole?.Invoke($"{Object}: HandleOn to {this}"); // logging
            ((CPLLCHA)Keeper).postService(Service + "turn_on", new CPLLCHApostState(this));
            // isOn is set without waiting for HA's reply; the next ManageState replaces it with
            // the reported state.
            isOn = true;
        }
        private void HandleOff()
        {
            onConsole?.Invoke($"{Object}: HandleOff to {this}"); // logging
            ((CPLLCHA)Keeper).postService(Service + "turn_off", new CPLLCHApostState(this));
            isOn = false;
        }
        private void HandleToggle()
        {
            onConsole?.Invoke($"{Object}: HandleToggle to {this}"); // logging
            ((CPLLCHA)Keeper).postService(Service + "toggle", new CPLLCHApostState(this));
            // Flips the local flag to the expected result until HA reports back.
            isOn = !isOn;
        }
        /// <summary>
        /// Turns a step number into a percentage and posts set_percentage. Example: step 2 with
        /// speedStep 33.33 gives 66.66, cut to 66; step 0 gives 0 and marks the fan off.
        /// </summary>
        private void HandleSpeedUsing(double speed)
        {
            onConsole?.Invoke($"{Object}: HandleSpeedUsing ({speed}) \t to {this}"); // logging
            // Must come before the post object, whose constructor copies speedCurrent.
            speedCurrent = (int)(speed * speedStep);
            var _post = new postFanPercentage(this);
            ((CPLLCHA)Keeper).postService(Service + "set_percentage", _post);
            isOn = speedCurrent == 0?false:true;
        }
        private void HandleSpeedUsingOscillation(bool oscillation)
        {
            onConsole?.Invoke($"{Object}: HandleSpeedUsingOscillation ({oscillation}) \t to {this}"); // logging
            // Set first because postFanOscillation reads speedOscillation when it is built.
            speedOscillation = oscillation;
            postFanOscillation _post = new postFanOscillation(this);
            ((CPLLCHA)Keeper).postService(Service + "oscillate", _post);
        }
        private void HandleSpeedUsingDirection()
        {
            onConsole?.Invoke($"{Object}: HandleSpeedUsingDirection \t to {this}"); // logging
            CPLLCHApostState _post = new CPLLCHApostState(this);
            ((CPLLCHA)Keeper).postService(Service + "set_direction", _post);
        }
        private void HandleSpeedUsingPreset()
        {
            onConsole?.Invoke($"{Object}: HandleSpeedUsingPreset \t to {this}"); // logging
            ((CPLLCHA)Keeper).postService(Service + "set_preset_mode", new CPLLCHApostState(this));
        }
        private void HandleSpeedUsingWhoosh(bool set)
        {
            onConsole?.Invoke($"{Object}: HandleSpeedUsingWhoosh ({set}) \t to {this}"); // logging
            // Does nothing when the fan has no whoosh switch. Otherwise true calls the switch's
            // setClose and false its setOpen, and speedWoosh is then set locally.
            if (!SubStates.ContainsKey(whooshKey())) { return; }
            if (set)
                ((HASwitch)SubStates[whooshKey()]).setClose();
            else
                ((HASwitch)SubStates[whooshKey()]).setOpen();
            speedWoosh = set;
        }
        /// <summary>
        /// Handler for the whoosh switch's onChanged event: copies the switch's isOn into
        /// speedWoosh.
        /// </summary>
        private void WhooshSwitch_onChanged()
        {
            speedWoosh = ((HASwitch)SubStates[whooshKey()]).isOn;
        }

        /// <summary>
        /// set_percentage payload: the base entity fields plus percentage, copied from speedCurrent
        /// when built; later changes to the fan do not reach an object already made.
        /// </summary>
        private sealed class postFanPercentage : CPLLCHApostState
        {
            private int _percentage;
            public int percentage { get => _percentage; set => _percentage = value; }
            public postFanPercentage(HAFan device) : base(device)
            {
                percentage = device.speedCurrent;
            }
            public override string ToString()
            {
                return $"{entity_id}: percentage {percentage}";
            }
        }

        /// <summary>
        /// Carries direction as "forward" or "reverse", the reverse of how establishValues reads
        /// the direction attribute.
        /// </summary>
        private sealed class postFanDirection : CPLLCHApostState
        {
            private string _direction;
            public string direction { get => _direction; set => _direction = value; }
            public postFanDirection(HAFan device) : base(device)
            {
                direction = device.speedDirection ? "forward" : "reverse";
            }
        }

        /// <summary>
        /// Carries oscillating, copied from speedOscillation when the object is built.
        /// </summary>
        private sealed class postFanOscillation : CPLLCHApostState
        {
            private bool _oscillating;
            public bool oscillating { get => _oscillating; set => _oscillating = value; }
            public postFanOscillation(HAFan device) : base(device)
            {
                oscillating = device.speedOscillation;
            }
        }
    }
}
