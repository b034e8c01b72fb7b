namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Extension UI implementation for a toggleSwitch control
    /// The following values of ioSwitchSave, acSwitchGetOn, ... are
    /// defined to be unique at the object level
    /// </summary>
    using System;
    using System.Collections.Generic;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    /// <summary>
    /// Toggle control for one device: holds an on/off value, persists it under ioSwitchSave and
    /// exposes it to the touch screen through the PR_, IO_ and AC_ names built in the constructor.
    /// </summary>
    public class CPLLCSDKExtensionUIToggleSwitch : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Raised from SwitchTo inside the batched property update, after the value has been saved,
        /// with the new state.
        /// </summary>
        public Action<bool> onStateChanged;

        private bool _Value = false;
        public bool Value { get { return _Value; } set { _Value = value; } }
        /// <summary>
        /// Constructor and methods never read this count; it stays 1 unless set from outside.
        /// </summary>
        private int _totalIDs = 1;         // there is always one (1) ID field (for now)
        public int totalIDs { get { return _totalIDs; } set { _totalIDs = value; } }

        private string _switchType;
        private string switchType() { return _switchType; }
        private void switchType(string value) { _switchType = value; }

        private string _on;
        private string switchOn() { return _on; }
        private void switchOn(string value) { _on = value; }

        private string _off;
        private string switchOff() { return _off; }
        private void switchOff(string value) { _off = value; }

        public string prSwitchID { get; set; }
        public string prSwitchValue { get; set; }
        public string prSwitchVisible { get; set; }
        public string prSwitchLabel { get; set; }
        public string prSwitchSecondary { get; set; }
        public string prSwitchEnable { get; set; }
        public string ioSwitchSave { get; set; }
        public string acSwitchGetOn { get; set; }
        public string acSwitchGetOff { get; set; }
        public string acSwitchToggle { get; set; }

        /// <summary>
        /// The owner and id must be set before any name is built, since every name embeds
        /// uniqueID(); two switches giving the same unique ID would share properties, actions and
        /// the saved value.
        /// </summary>
        public CPLLCSDKExtensionUIToggleSwitch(ICPLLCOwner owner,
            string switchType,
            string switchOn,
            string switchOff,
            int id
            )
        {
            this.owner(owner);
            this.switchType(switchType);
            this.switchOn(switchOn);
            this.switchOff(switchOff);
            this.id(id);
            // Starts off; the saved state replaces it only when retrieveAttributes runs.
            Value = false;
            prSwitchID = String.Format("PR_{0}_switchObjectID", uniqueID());
            prSwitchLabel = String.Format("PR_{0}_switchObjectLabel", uniqueID());
            prSwitchValue = String.Format("PR_{0}_switchObjectValue", uniqueID());
            prSwitchSecondary = String.Format("PR_{0}_switchObjectSecondary", uniqueID());
            prSwitchVisible = String.Format("PR_{0}_switchObjectVisible", uniqueID());
            prSwitchEnable = String.Format("PR_{0}_switchObjectEnable", uniqueID());
            ioSwitchSave = String.Format("IO_{0}_switchObjectSave", uniqueID());
            acSwitchGetOn = String.Format("AC_{0}_switchObjectGetOn", uniqueID());
            acSwitchGetOff = String.Format("AC_{0}_switchObjectGetOff", uniqueID());
            acSwitchToggle = String.Format("AC_{0}_switchObjectSetValue", uniqueID());
        }

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] disposed");
        }

        /// <summary>
        /// Establishes the stored switch value in the configuration so that
        /// the last known state is kept between restarts.
        /// </summary>
        public override void establishAttributes()
        {
            // Registers the saved value with a default of false, so a device with no stored state
            // starts off.
            owner().nd.addData<bool>(ioSwitchSave, false);
        }

        /// <summary>
        /// Retrieves the stored switch value from the configuration and
        /// loads it as the current value.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] retrieving config from MC3");

            // Overwrites Value without touching the UI properties; they show it only after
            // initializeUI or the next SwitchTo.
            Value = owner().nd.getBool(ioSwitchSave);
        }

        /// <summary>
        /// Establishes the constant properties used in the device database.
        /// These properties provide the linkage between the HTML and the SIMPL
        /// program in the control system.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] establishing properties");
            // These indexers assign rather than add, so running this again replaces the existing
            // properties instead of failing on a duplicate key.
            owner().Properties[prSwitchLabel] = new SOLNOTECProperty<string>(owner(), prSwitchLabel);
            owner().Properties[prSwitchValue] = new SOLNOTECProperty<bool>(owner(), prSwitchValue);
            owner().Properties[prSwitchSecondary] = new SOLNOTECProperty<string>(owner(), prSwitchSecondary);
            owner().Properties[prSwitchEnable] = new SOLNOTECProperty<bool>(owner(), prSwitchEnable);
            owner().Properties[prSwitchVisible] = new SOLNOTECProperty<bool>(owner(), prSwitchVisible);
        }

        /// <summary>
        /// Establishes the device database actions which the SIMPL program
        /// can execute.  Actions may execute a sub-routine within the object
        /// or be linked to a property for transferring data from the device
        /// database to the SIMPL program.
        /// </summary>
        /// <param name="useSQ">when true, the on / off get actions are registered</param>
        public override void establishActions(bool useSQ = false)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] establishing actions");
            // Both get actions are removed on every call, so calling this again with useSQ false
            // leaves none registered and calling it with true does not register them twice.
            SOLNOTECAction.Remove(owner(), acSwitchGetOn);
            SOLNOTECAction.Remove(owner(), acSwitchGetOff);
            if (useSQ)
            {
                // The action text is switchType plus ".GetTo" plus the on word; for a type "Light"
                // and on word "On" this gives "Light.GetToOn".
                SOLNOTECAction.SQ(owner(), acSwitchGetOn, switchType() + ".GetTo" + switchOn())
                    .onExecuted += AC_switchObjectGetOn_onExecuted;
                SOLNOTECAction.SQ(owner(), acSwitchGetOff, switchType() + ".GetTo" + switchOff())
                    .onExecuted += AC_switchObjectGetOff_onExecuted;
            }
            // Removed before being added again so repeated calls do not stack a second handler on
            // the toggle action.
            SOLNOTECAction.Remove(owner(), acSwitchToggle);
            SOLNOTECAction.set<bool>(owner(), acSwitchToggle)
                .onExecuted += AC_switchObjectToggle_onExecuted;
        }

        /// <summary>
        /// Sets the switch value and updates database properties to
        /// let the SIMPL program know the value has changed.
        /// </summary>
        /// <param name="state">new switch value</param>
        /// <param name="fromAction">true when requested by a device database action</param>
        private void SwitchTo(bool state, bool fromAction)
        {
            // Unlicensed or disabled owners drop the request entirely: Value, the UI properties,
            // the saved value and onStateChanged all stay as they were.
            if (!owner().isLicensed || !owner().isEnabled) return;
            Value = state;
            // Batching makes the value, the secondary label and the saved value reach the control
            // system as one update rather than several.
            using (((BaseDriverEntity)owner().Base).PropertyChangeTracker.StartBatchedUpdate(false))
            {
                (owner().Properties[prSwitchValue] as SOLNOTECProperty<bool>).Value = Value;
                (owner().Properties[prSwitchSecondary] as SOLNOTECProperty<string>).Value = Value ? switchOn() : switchOff();
                // Saved as the text of the bool, such as "True" or "False", through String.Format.
                CPLLCIO.SaveValue(owner().Base.ConfigurationController, ioSwitchSave, String.Format("{0}", Value));
                onStateChanged?.Invoke(Value);
            }
        }

        /// <summary>
        /// Program provided method to set the switch to a value.  This method
        /// calls the underlying switch object and actions that occur due to the
        /// change for the object.
        /// </summary>
        /// <param name="state">bool</param>
        public void setValue(bool state)
        {
            onConsole?.Invoke(String.Format("{0} CPLLCSDKExtensionUIToggleSwitch [{1}] state changed to {2}", IGLOBALS.infoIcon, switchType(), state));
            // Goes through the same license and enable check as the actions, so a program call can
            // also be ignored.
            SwitchTo(state, false);
        }

        /// <summary>
        /// Establishes the event handlers for the UI (outbound) messages and watch
        /// properties.  When the device database processes a request to modify a
        /// property with such an event, the device database will execute an event.
        /// Note that events also occur due to the Initialize() method being called.
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] establishing events");
        }

        /// <summary>
        /// Retrieves the UI in HTML format to be passed to the SIMPL device database
        /// when requested.  The UI is formatted to look like a switch (on / off) UI
        /// that is common in residential and commercial applications.
        /// </summary>
        /// <param name="indent">indentation of the generated row</param>
        /// <returns>the UI row for the switch</returns>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] creating UI");
            // The row is indented 3 more than the indent given, so the default of 15 yields 18.
            return (
                CPLLCSDKUIX.uiBeginOfLine("SwitchRow", indent + 3) +
                CPLLCSDKUIX.uiId(prSwitchID) +
                CPLLCSDKUIX.uiLabel(prSwitchLabel) +
                CPLLCSDKUIX.uiSecondaryLabel(prSwitchSecondary) +
                CPLLCSDKUIX.uiValue(prSwitchValue) +
                CPLLCSDKUIX.uiVisible(prSwitchVisible) +
                CPLLCSDKUIX.uiEnabled(prSwitchEnable) +
                CPLLCSDKUIX.uiEndofLine(true)
                );
        }

        /// <summary>
        /// Extended version of the initialize UI to include additional information
        /// </summary>
        public void initializeUI(string sliderLabel)
        {
            // Must run after establishProperties; the casts assume the properties exist with the
            // matching generic types.
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] initializing UI with " + sliderLabel);
            (owner().Properties[prSwitchLabel] as SOLNOTECProperty<string>).Value = sliderLabel;
            (owner().Properties[prSwitchSecondary] as SOLNOTECProperty<string>).Value = Value ? switchOn() : switchOff();
            (owner().Properties[prSwitchValue] as SOLNOTECProperty<bool>).Value = Value;
        }

        /// <summary>
        /// Updates the UI to let the SIMPL program know whether certain UI features
        /// are visible and enabled.  These features are dynamic.
        /// </summary>
        /// <param name="visible">whether the switch is shown</param>
        /// <param name="enabled">whether the switch can be used</param>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(String.Format("{0} CPLLCSDKExtensionUIToggleSwitch updateUI({1},{2})", IGLOBALS.infoIcon, visible, enabled));
            (owner().Properties[prSwitchEnable] as SOLNOTECProperty<bool>).Value = enabled;
            (owner().Properties[prSwitchVisible] as SOLNOTECProperty<bool>).Value = visible;
        }

        /// <summary>Event handler: AC_switchObjectGetOn.onExecuted</summary>
        /// <param name="sqName">name of the executed action</param>
        /// <param name="d">action parameters</param>
        private void AC_switchObjectGetOn_onExecuted(string sqName, IDictionary<string, DriverEntityValue> d)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] AC_switchObjectGetTo handler started: " + switchOn());
            SwitchTo(true, true);
        }

        /// <summary>Event handler: AC_switchObjectGetOff.onExecuted</summary>
        /// <param name="sqName">name of the executed action</param>
        /// <param name="d">action parameters</param>
        private void AC_switchObjectGetOff_onExecuted(string sqName, IDictionary<string, DriverEntityValue> d)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggleSwitch [" + switchType() + "] AC_switchObjectGetTo handler started: " + switchOff());
            SwitchTo(false, true);
        }

        /// <summary>Event handler: AC_switchObjectToggle.onExecuted</summary>
        /// <param name="sqName">name of the executed action</param>
        /// <param name="d">action parameters</param>
        private void AC_switchObjectToggle_onExecuted(string sqName, IDictionary<string, DriverEntityValue> d)
        {
            // Reads the command parameter as bool; a missing key throws before the state is
            // changed.
            bool state = d[SOLNOTECAction.commandParameter].GetValue<bool>();
            onConsole?.Invoke(String.Format("{0} CPLLCSDKExtensionUIToggleSwitch [{1}] switchObjectToggle AC_switchObjectToggle = {2}", IGLOBALS.infoIcon, switchType(), state));
            SwitchTo(state, true);
        }
    }
}
