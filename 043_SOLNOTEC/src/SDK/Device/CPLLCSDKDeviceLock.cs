/*
 * Exposes a lock device through an owner's entity model by creating properties, actions and events
 * in the owner's dictionaries according to the device's capability flags. It then keeps the State
 * and Readiness properties in step with the device. Construction registers a poller entry with the
 * owner's base. Link adds actions and events, raises the definition-changed event and runs Update
 * once. Update and the action handlers look up property keys that only establishProperties adds,
 * so establishProperties has to run before them. Action handlers copy the requested value into the
 * matching property, report no error and, for lock and unlock only, forward the request to the
 * device.
 */
namespace SOLNOTEC.SDK.Device
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Crestron.SimplSharp;
    using System.Collections.Generic;
    using Definitions = SOLNOTEC.SDK.Definitions;

    /// <summary>
    /// Bridges one lock device to one owner. All entity state lives in the owner's Properties,
    /// Actions and Events dictionaries, not in this class.
    /// </summary>
    public class CPLLCSDKDeviceLock : ICPLLCDevice
    {
        /// <summary>
        /// Source of the capability flags (hasAutoLock, hasPrivacyMode, hasPinCodes, hasVolume,
        /// hasTracking, hasDoorbell, hasOverride) that decide which entries exist, and of the isOn,
        /// isMoving and isAvailable flags that Update maps to State.
        /// </summary>
        private SOLNOTEC.BaseClass.SOLNOTECLockDevice
            device;

        /// <summary>
        /// Holds the Properties, Actions and Events dictionaries, the attribute builder and the
        /// isLicensed flag that gates Update.
        /// </summary>
        private ICPLLCOwner
            owner;

        private SOLNOTEC.Support.SOLNOTECTimer
            controlTimer;

        /// <summary>
        /// Invoked with the null-conditional operator, so leaving it unset silences logging.
        /// establishActions adds the delegate held at that moment to the lock and unlock actions,
        /// so assigning a new delegate afterwards does not reach those actions.
        /// </summary>
        public System.Action<string>
            onConsole;
        public System.Action<string, System.Exception>
            onException;
        public System.Action<bool>
            onStateChanged;
        public System.Action<bool>
            onMoving;

        private CPLLCSDKDeviceEntry
            entry;

        /// <summary>
        /// Stores owner and device before registering the poller. A registration failure is only
        /// printed, so the object is still constructed and usable.
        /// </summary>
        public CPLLCSDKDeviceLock(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECLockDevice device)
        {
            this.owner = owner;
            this.device = device;

            try
            {
                // The poller entry is keyed by the owner's controller id and registered with the
                // owner's base, so its attributes join the owner's.
                SOLNOTEC.SDK.Enhancers.CPLLCSDKEnhancerEntry
                    poller = new SOLNOTEC.SDK.Enhancers.CPLLCSDKEnhancerEntry(this.owner.Base.ControllerId);

                this.owner.Base.RegisterObjectWithAttributes(poller);
            }
            catch (System.Exception ex)
            {
                // Prints straight to the console because the callback fields cannot have been
                // assigned yet while the constructor runs.
                CrestronConsole.PrintLine("The poller entry registration threw: " + ex.Message);
            }
        }

        // Link is used to create the attributes, properties, actions, and events
        // and also perform ID assignments that influence how the tree is built.
        public void Link()
        {
            onConsole?.Invoke(string.Format("{0}: Device {1} linking device... driver has entry {2}, and is in test mode {3}.", SOLNOTEC.Events.isEvent, this.device.Name, this.device.hasEntry, this.device.isTesting));

            try
            {
                // Actions come before events, and both come before the definition-changed event,
                // so one notification covers everything that was added.
                establishActions();
                establishEvents();

                this.owner.Entity.RaiseDefinitionChangedEvent();

                // Pushes the current device state into the new entity. It has no effect while the
                // owner is unlicensed.
                Update();
            }
            catch (System.Exception ex)
            {
                // One catch covers all steps. For example, if establishActions throws, no events
                // are created and Update does not run.
                onException?.Invoke("Device " + this.device.Name + " had an exception during linking.", ex);
            }
        }

        public void licenseStateChanged(bool state)
        {
            // Writes the license flag straight into Readiness. The next licensed Update overwrites
            // it with device.isAvailable, so Readiness reflects the license only until then.
            owner.Properties[Definitions.Readiness].Value = state;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds the configuration attributes between beginExtension and endExtension. The
        /// framework callback is handed to endExtension, which closes the sequence.
        /// </summary>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}: Device {1}, establishAttributes... this.owner.isTesting {2}, has model {3} id {4} and owner is {5}",
                    SOLNOTEC.Events.isEvent, this.device.Name, this.owner.isTesting, this.device.Model, this.device.ID, this.owner));

                // Call these next 2 lines in any case unless you know what you're doing.
                this.owner.beginExtension();
                // The protect-trigger-lock step is added after beginExtension and ahead of the
                // standard prompts, which fixes its position in the attribute sequence.
                this.owner.am.addStep(Definitions.AttributeDescriptionProtectTriggerLock);

                this.owner.standardPromptsExtension();

                // Call these last 2 lines in any case unless you know what you're doing.
                this.owner.endExtension(func);
            }
            catch (System.Exception ex)
            {
                // If any step throws, endExtension is skipped and func is never passed on.
                onException?.Invoke("establishAttributes for " + this.device.Name + " had an exception.", ex);
            }
        }

        public void RetrieveAttributes()
        {
        }

        public void establishProperties()
        {
            // Creates the property set. Readiness, availability and State exist for every device;
            // the rest depend on capability flags. Each assignment replaces any earlier entry with
            // the same key.
            onConsole?.Invoke(string.Format("{0}: Device {1}, attempting to establish Available, State, Enabled, Event, EventType, LastUpdated, AutoLock, PinCode, Volume... {2}",
                SOLNOTEC.Events.isEvent, this.device.Name, this.owner));

            // Readiness and availability start true, so the entity reads as ready until Update or
            // licenseStateChanged says otherwise.
            this.owner.Properties[Definitions.Readiness] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(this.owner, Definitions.Readiness)
            {
                Value = true
            };

            this.owner.Properties[Definitions.isAvailable] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(this.owner, Definitions.isAvailable)
            {
                Value = true
            };

            // This is _technically_ incorrect, but the default value for Crestron's type of lock is failsafe
            this.owner.Properties[Definitions.PropertyState] = new SOLNOTEC.BaseClass.SOLNOTECProperty<Definitions.LockState>(this.owner, Definitions.PropertyState, defaultValue: "Locked");

            // Only the boolean auto-lock flag is created here. The numeric auto-lock value and its
            // range are added further down in a second hasAutoLock block, so an auto-lock device
            // ends up with three properties.
            if (this.device.hasAutoLock)
            {
                this.owner.Properties[Definitions.isAutoLocked] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(this.owner, Definitions.isAutoLocked);
            }

            if (this.device.hasPrivacyMode)
            {
                this.owner.Properties[Definitions.isPrivacyMode] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(this.owner, Definitions.isPrivacyMode);
            }

            if (this.device.hasTracking)
            {
                // With tracking, the device gets the last event and a collection of event types.
                // Nothing shown here writes to them.
                this.owner.Properties[Definitions.PropertyEvent] = new SOLNOTEC.BaseClass.SOLNOTECProperty<SOLNOTEC.SDK.Definitions.LockEvent>(this.owner, Definitions.PropertyEvent);
                this.owner.Properties[Definitions.PropertyEventType] = new SOLNOTEC.BaseClass.SOLNOTECProperty<ICollection<SOLNOTEC.SDK.Definitions.LockEventType>>(this.owner, Definitions.PropertyEventType);
            }

            if (this.device.hasAutoLock)
            {
                // The range property is created before the numeric property because the numeric
                // property names it by key, which ties the allowed values to that range. The
                // auto-lock action parameter uses the same key.
                this.owner.Properties[Definitions.iAutoLockValues] = new SOLNOTEC.BaseClass.SOLNOTECProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>(this.owner, Definitions.iAutoLockValues)
                {
                    Value = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(0.0, 10, 1)
                };
                this.owner.Properties[Definitions.iAutoLock] = new SOLNOTEC.BaseClass.SOLNOTECProperty<long>(this.owner, Definitions.iAutoLock, Definitions.iAutoLockValues);
            }

            if (this.device.hasPinCodes)
            {
                // The PIN flag starts false, while the PIN count uses its own range key, which the
                // PIN action parameter also uses.
                this.owner.Properties[Definitions.isPIN] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(this.owner, Definitions.isPIN)
                {
                    Value = false,
                };

                this.owner.Properties[Definitions.iPinCodesValues] = new SOLNOTEC.BaseClass.SOLNOTECProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>(this.owner, Definitions.iPinCodesValues)
                {
                    Value = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(0.0, 10, 1),
                };
                this.owner.Properties[Definitions.iPinCodes] = new SOLNOTEC.BaseClass.SOLNOTECProperty<long>(this.owner, Definitions.iPinCodes, Definitions.iPinCodesValues);
            }

            if (this.device.hasVolume)
            {
                // The volume range is built from 0.0, 100 and 1, while the auto-lock and PIN
                // ranges use 10 in place of 100.
                this.owner.Properties[Definitions.iVolumeValues] = new SOLNOTEC.BaseClass.SOLNOTECProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>(this.owner, Definitions.iVolumeValues)
                {
                    Value = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(0.0, 100, 1)
                };
                this.owner.Properties[Definitions.iVolume] = new SOLNOTEC.BaseClass.SOLNOTECProperty<long>(this.owner, Definitions.iVolume, Definitions.iVolumeValues);
            }
        }

        public void establishActions()
        {
            // The lock and unlock actions are always created. Each optional action needs its
            // capability flag and the range key created by establishProperties.
            onConsole?.Invoke(string.Format("{0}: Device {1}, establishActions... {2}",
                SOLNOTEC.Events.isEvent, this.device.Name, this.owner));

            // The set action must not be created twice.
            if (this.owner.Actions.ContainsKey(Definitions.ActionSetLock))
            {
                // Returning here skips every action, optional ones included. A repeat call
                // therefore adds nothing, even if capability flags changed since the first call.
                return;
            }

            // Order per action: construct, attach logging, declare the return, Create, then
            // subscribe the handler. Parameters and returns are declared before Create.
            this.owner.Actions[Definitions.ActionSetLock] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetLock);
            // Only lock and unlock get the logging and exception callbacks. The optional actions
            // report through neither.
            this.owner.Actions[Definitions.ActionSetLock].onConsole += this.onConsole;
            this.owner.Actions[Definitions.ActionSetLock].onException += this.onException;
            this.owner.Actions[Definitions.ActionSetLock].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
            this.owner.Actions[Definitions.ActionSetLock].Create();
            this.owner.Actions[Definitions.ActionSetLock].onExecuted += actionSetLock;

            this.owner.Actions[Definitions.ActionSetUnlock] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetUnlock);
            this.owner.Actions[Definitions.ActionSetUnlock].onConsole += this.onConsole;
            this.owner.Actions[Definitions.ActionSetUnlock].onException += this.onException;
            this.owner.Actions[Definitions.ActionSetUnlock].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
            this.owner.Actions[Definitions.ActionSetUnlock].Create();
            this.owner.Actions[Definitions.ActionSetUnlock].onExecuted += actionSetUnlock;

            if (this.device.hasAutoLock)
            {
                this.owner.Actions[Definitions.ActionSetAutoLock] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetAutoLock);
                // Auto-lock and privacy-mode share the PARAMETER key, and their handlers read that
                // key with getBool.
                this.owner.Actions[Definitions.ActionSetAutoLock].AddParameter<bool>(Definitions.PARAMETER);
                this.owner.Actions[Definitions.ActionSetAutoLock].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
                this.owner.Actions[Definitions.ActionSetAutoLock].Create();
                this.owner.Actions[Definitions.ActionSetAutoLock].onExecuted += actionSetAutoLock;

                this.owner.Actions[Definitions.ActionSetAutoLockValue] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetAutoLockValue);
                // The auto-lock parameter is bound to the iAutoLockValues range key and carries a
                // description. The PIN and volume parameters further down are bound to their own
                // range keys without one.
                this.owner.Actions[Definitions.ActionSetAutoLockValue].AddParameter<long>(Definitions.PARAMETERAUTOLOCK, Definitions.iAutoLockValues, description: Definitions.AutoLockDescription);
                this.owner.Actions[Definitions.ActionSetAutoLockValue].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
                this.owner.Actions[Definitions.ActionSetAutoLockValue].Create();
                this.owner.Actions[Definitions.ActionSetAutoLockValue].onExecuted += actionSetAutoLockValue;
            }

            if (this.device.hasPrivacyMode)
            {
                this.owner.Actions[Definitions.ActionSetPrivacyMode] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetPrivacyMode);
                this.owner.Actions[Definitions.ActionSetPrivacyMode].AddParameter<bool>(Definitions.PARAMETER);
                this.owner.Actions[Definitions.ActionSetPrivacyMode].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
                this.owner.Actions[Definitions.ActionSetPrivacyMode].Create();
                this.owner.Actions[Definitions.ActionSetPrivacyMode].onExecuted += actionSetPrivacyMode;
            }

            if (this.device.hasPinCodes)
            {
                this.owner.Actions[Definitions.ActionSetPinCodesValue] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetPinCodesValue);
                this.owner.Actions[Definitions.ActionSetPinCodesValue].AddParameter<long>(Definitions.PARAMETERPINCODES, Definitions.iPinCodesValues);
                this.owner.Actions[Definitions.ActionSetPinCodesValue].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
                this.owner.Actions[Definitions.ActionSetPinCodesValue].Create();
                this.owner.Actions[Definitions.ActionSetPinCodesValue].onExecuted += actionSetPinCodesValue;
            }

            if (this.device.hasVolume)
            {
                this.owner.Actions[Definitions.ActionSetVolumeValue] = new SOLNOTEC.BaseClass.SOLNOTECAction(this.owner, Definitions.ActionSetVolumeValue);
                this.owner.Actions[Definitions.ActionSetVolumeValue].AddParameter<long>(Definitions.PARAMETERVOLUME, Definitions.iVolumeValues);
                this.owner.Actions[Definitions.ActionSetVolumeValue].AddReturn<Definitions.LockErrorCode>(Definitions.RETURN);
                this.owner.Actions[Definitions.ActionSetVolumeValue].Create();
                this.owner.Actions[Definitions.ActionSetVolumeValue].onExecuted += actionSetVolumeValue;
            }
        }

        /// <summary>
        /// Writes the requested flag to device.isOn and derives State from it: true gives Locked
        /// and false gives Unlocked. Because isMoving is ignored, Locking and Unlocking never
        /// result here.
        /// </summary>
        private void setDeviceState(bool state)
        {
            onConsole?.Invoke(string.Format("{0}: Device {1}, got requested state of device... isOn {2} isMoving {3} state {4} and license active... {5}.",
                SOLNOTEC.Events.isEvent, this.device.Name, this.device.isOn, this.device.isMoving, state, this.owner.isLicensed));

            this.device.isOn = state;

            this.owner.Properties[Definitions.PropertyState].Value =
                this.device.isOn ? Definitions.LockState.Locked : Definitions.LockState.Unlocked;

            onConsole?.Invoke(string.Format("updated...{0} -> {1}", this.device.isOn, this.owner.Properties[Definitions.PropertyState].Value));
        }

        public void establishEvents()
        {
            // Each event key is removed before it is recreated, so repeated Link calls replace
            // events instead of duplicating them.
            onConsole?.Invoke(string.Format("{0}: Device {1} establishEvents... {2} {3}",
                SOLNOTEC.Events.isEvent, this.device.Name, this.owner, this.device.users.Count));

            if (this.device.hasDoorbell)
            {
                // The doorbell and override events are created only when their capability flags
                // are set. The trailing true is passed the same way for every event.
                SOLNOTEC.BaseClass.SOLNOTECEvent.Remove(owner, Definitions.EventDoorbell);
                this.owner.Events[Definitions.EventDoorbell] = new SOLNOTEC.BaseClass.SOLNOTECEvent(this.owner, Definitions.EventDoorbell, Definitions.EventDoorbellDescription, true);
            }

            if (this.device.hasOverride)
            {
                SOLNOTEC.BaseClass.SOLNOTECEvent.Remove(owner, Definitions.EventOverride);
                this.owner.Events[Definitions.EventOverride] = new SOLNOTEC.BaseClass.SOLNOTECEvent(this.owner, Definitions.EventOverride, Definitions.EventOverrideDescription, true);
            }

            // One event per user, keyed by user id and described by user name. Two users with the
            // same id leave only the later one.
            foreach (SOLNOTEC.BaseClass.SOLNOTECLockDeviceUsers p in device.users)
            {
                SOLNOTEC.BaseClass.SOLNOTECEvent.Remove(owner, p.id);
                this.owner.Events[p.id] = new SOLNOTEC.BaseClass.SOLNOTECEvent(this.owner, p.id, p.name, true);
            }
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("Device " + this.device.Name + " begun handling initialization.");
                // Polling is started on the owner. A failure is reported with the same text as the
                // start message, plus the exception.
                this.owner.startPolling();
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("Device " + this.device.Name + " begun handling initialization.", ex);
            }
        }

        /// <summary>
        /// Maps device flags to entity properties. Unlicensed means nothing changes; unavailable
        /// means only Readiness changes; otherwise State gets one of four values.
        /// </summary>
        public void Update()
        {
            onConsole?.Invoke(string.Format("{0}: Device {1} begun Update, license state is {2}. state {3}, moving {4}, available {5}",
                SOLNOTEC.Events.isEvent, this.device.Name, this.owner.isLicensed, device.isOn, device.isMoving, device.isAvailable));

           // The return comes before Readiness is touched, so an unlicensed owner keeps whatever
           // Readiness licenseStateChanged last wrote.
           if (this.owner.isLicensed == false)
            {
                return;
            }

            try
            {
                this.owner.Properties[Definitions.Readiness].Value = this.device.isAvailable;

                // When the device is unavailable, State keeps its previous value and is not
                // cleared.
                if (this.device.isAvailable == false)
                {
                    return;
                }

                // isOn is read as the lock direction. For example, isMoving true with isOn false
                // gives Unlocking, and isMoving false with isOn false gives Unlocked.
                if (this.device.isMoving)
                {
                    if (this.device.isOn)
                    {
                        this.owner.Properties[Definitions.PropertyState].Value = SDK.Definitions.LockState.Locking;
                    }
                    else
                    {
                        this.owner.Properties[Definitions.PropertyState].Value = SDK.Definitions.LockState.Unlocking;
                    }
                }
                else
                {
                    if (this.device.isOn)
                    {
                        this.owner.Properties[Definitions.PropertyState].Value = SDK.Definitions.LockState.Locked;
                    }
                    else
                    {
                        this.owner.Properties[Definitions.PropertyState].Value = SDK.Definitions.LockState.Unlocked;
                    }
                }
            }

            #region exceptions

            catch (System.Exception ex)
            {
                onException?.Invoke("Device " + this.device.Name + " had an exception on its Update commands.", ex);
            }

            #endregion
        }

        /// <summary>
        /// Sets State to Locked before the device is asked to lock, and always reports no error. A
        /// later Update can change State to Locking if the device then reports moving.
        /// </summary>
        private void actionSetLock(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke(SOLNOTEC.Events.isEvent + ": Device " + this.device.Name + " actionSetLock...");

            this.owner.Properties[Definitions.PropertyState].Value = Definitions.LockState.Locked;
            
            this.owner.Actions[Definitions.ActionSetLock].returnedValue = Definitions.LockErrorCode.None;
            // The device call comes after the property and return value are set, so an exception
            // here leaves State already showing Locked.
            this.device.setLock();
        }

        private void actionSetUnlock(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke(SOLNOTEC.Events.isEvent + ": Device " + this.device.Name + " actionSetUnlock...");

            // Same pattern as lock: State shows Unlocked before the device is asked, and no error
            // is reported regardless of the outcome.
            this.owner.Properties[Definitions.PropertyState].Value = Definitions.LockState.Unlocked;

            this.owner.Actions[Definitions.ActionSetUnlock].returnedValue = Definitions.LockErrorCode.None;
            this.device.setUnlock();
        }

        /// <summary>
        /// Only the auto-lock flag property changes. No device method is called, so the device does
        /// not receive the request here.
        /// </summary>
        private void actionSetAutoLock(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke("actionSetAutoLock callback.");

            var tmpBool = SOLNOTEC.BaseClass.SOLNOTECAction.getBool(actionParameters, Definitions.PARAMETER);
            this.owner.Properties[Definitions.isAutoLocked].Value = tmpBool;
            this.owner.Actions[Definitions.ActionSetAutoLock].returnedValue = Definitions.LockErrorCode.None;
        }

        private void actionSetAutoLockValue(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke("actionSetAutoLockValue callback.");

            // The value is read from the auto-lock parameter key and written unchanged into
            // iAutoLock. No device method is called.
            var tmplong = SOLNOTEC.BaseClass.SOLNOTECAction.getLong(actionParameters, Definitions.PARAMETERAUTOLOCK);
            this.owner.Properties[Definitions.iAutoLock].Value = tmplong;
            this.owner.Actions[Definitions.ActionSetAutoLockValue].returnedValue = Definitions.LockErrorCode.None;
        }

        private void actionSetPrivacyMode(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke("actionSetPrivacyMode callback.");

            // The privacy flag is read from the shared PARAMETER key and stored in the property
            // only.
            var tmpBool = SOLNOTEC.BaseClass.SOLNOTECAction.getBool(actionParameters, Definitions.PARAMETER);
            this.owner.Properties[Definitions.isPrivacyMode].Value = tmpBool;
            this.owner.Actions[Definitions.ActionSetPrivacyMode].returnedValue = Definitions.LockErrorCode.None;
        }

        private void actionSetPinCodesValue(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke("actionSetPinCodesValue callback.");

            // The PIN count is stored in iPinCodes as received. Nothing is forwarded to the
            // device.
            var tmplong = SOLNOTEC.BaseClass.SOLNOTECAction.getLong(actionParameters, Definitions.PARAMETERPINCODES);
            this.owner.Properties[Definitions.iPinCodes].Value = tmplong;
            this.owner.Actions[Definitions.ActionSetPinCodesValue].returnedValue = Definitions.LockErrorCode.None;
        }

        private void actionSetVolumeValue(string actionName, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> actionParameters)
        {
            onConsole?.Invoke("actionSetVolumeValue callback.");

            // The volume is stored in iVolume as received. Nothing is forwarded to the device, and
            // the result always reports no error.
            var tmplong = SOLNOTEC.BaseClass.SOLNOTECAction.getLong(actionParameters, Definitions.PARAMETERVOLUME);
            this.owner.Properties[Definitions.iVolume].Value = tmplong;
            this.owner.Actions[Definitions.ActionSetVolumeValue].returnedValue = Definitions.LockErrorCode.None;
        }
    }
}
