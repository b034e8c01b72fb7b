/*
 * Adapts a button device to the owner's driver entity. It registers the entity's attributes,
 * properties, actions and events, turns press, release and pulse actions into device calls, and
 * pushes icon, layout and enabled state into properties. Each establish method calls the owner's
 * matching begin method before its own work. A press that passes the checks in setDevice sets
 * pressPending. The next updateUI that gets past its guards clears the flag and triggers the press
 * event, so the event follows a completed refresh rather than the command itself.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButton : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        #region Actions
        /// <summary>
        /// Receives diagnostic text. Every call site checks for null first, so leaving it unset
        /// silences logging.
        /// </summary>
        public Action<String> onConsole;
        /// <summary>
        /// Receives a context message and the caught exception. When it is unset, exceptions caught
        /// in these methods are dropped without trace.
        /// </summary>
        public Action<String, Exception> onException;
        /// <summary>
        /// Invoked inside establishAttributes after the standard prompt and polling extensions and
        /// before endExtension, so whatever it adds belongs to the same extension.
        /// </summary>
        public Action addAttributes;
        #endregion

        #region Creation
        /// <summary>
        /// Only stores the device and the owner. No property, action or event exists until the
        /// establish methods run.
        /// </summary>
        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device)
        {
            try
            {
                Base = device;
                Parent = owner;
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("Requires instance of CPLLCSDKDeviceButton " + Base.Name + " Exception", ex);
                }
            }
        }
        #endregion

        #region Properties
        SOLNOTECButtonDevice Base { get; set; }
        ICPLLCOwner Parent { get; set; }
        /// <summary>
        /// Set only by a press that gets past the enable and licence checks, and cleared only by
        /// updateUI just before it raises the press event. Several presses before one successful
        /// refresh therefore collapse into a single event.
        /// </summary>
        Boolean pressPending;
        #endregion

        #region Methods
        /// <summary>
        /// updateUIInitialize is not inside a try block, so an exception there leaves Link before
        /// updateUI runs. updateUI repeats the initial step only while isInitialized is still
        /// false.
        /// </summary>
        public void Link()
        {
            updateUIInitialize();
            updateUI();            
        }

        /// <summary>
        /// Stops the polling that handleInitialization starts on the owner.
        /// </summary>
        public void Dispose()
        {  
                Parent.stopPolling();            
        }
        public void licenseStateChanged(Boolean state)
        {            
        }
        /// <summary>
        /// The order is fixed: beginExtension, the step header, standard prompts, polling, the
        /// caller's hook, then endExtension. func is used only by endExtension.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole(string.Format(
                        "{0} {1} H/W TESTING = {2} dev.MODEL = {3} dev.ID = {4} DRIVER = {5}",
                        "Establish Attributes",
                        Base.Name,
                        Parent.isTesting,
                        Base.Model,
                        Base.ID,
                        Parent));
                }

                Parent.beginExtension();
                Parent.nd.addStep("My SDK Modules");
                Parent.standardPromptsExtension();
                Parent.pollingExtension();
                if (addAttributes != null)
                {
                    addAttributes();
                }
                Parent.endExtension(func);
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("establishAttributes " + Base.Name + " Exception", ex);
                }
            }
        }
        /// <summary>
        /// Creates the three properties this button owns, none of which has a range, an
        /// available-value list or units. updateUIInitialize and updateUI write to them later, so
        /// this method must run before either.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                Parent.beginProperties(String.Empty);

                Parent.Properties["IconCurrent"] = new SOLNOTECProperty<String>(
                    Parent.Entity,
                    "IconCurrent",
                    null,//range
                    null,//avail
                    null,//unit
                    null,//typeref
                    false,//prog
                    true,//ui
                    false);//refresh

                Parent.Properties["UICurrent"] = new SOLNOTECProperty<String>(
                    Parent.Entity,
                    "UICurrent",
                    null,//range
                    null,//avail
                    null,//unit
                    null,//typeref 
                    false,//prog
                    true,//ui
                    false);//refresh

                Parent.Properties["ShowControls"] = new SOLNOTECProperty<Boolean>(
                    Parent.Entity,
                    "ShowControls",
                    null,//range
                    null,//avail
                    null,//unit
                    null,//typeref
                    false,//prog
                    true,//ui
                    false);//refresh
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("establishProperties " + Base.Name + " Exception", ex);
                }
            }
        }

        /// <summary>
        /// beginActions runs even when hasActions is false. In that case everything below is
        /// skipped, including the removals.
        /// </summary>
        public void establishActions()
        {
            Parent.beginActions(String.Empty);
            if (!Base.hasActions) return;

            // The removal happens whether or not hasPress is set, so the pulse action only exists
            // again when hasPress holds.
            SOLNOTECAction.Remove(Parent.Entity, Parent.Actions, "PulseControl");
            
            if (Base.hasPress)
            {
                // A pulse is sent as a press followed by a release.
                SOLNOTECAction.SQ(Parent.Entity, Parent.Actions, "PulseControl", Base.coverType + "-PulseControl").onExecuted += delegate (String s, IDictionary<string, DriverEntityValue> d)
                {
                    // Both calls run in one execution. The first sets pressPending and the second
                    // leaves it set, so a pulse still raises the press event at the next
                    // successful updateUI.
                    setDevice(true);
                    setDevice(false);
                };
            }

            SOLNOTECAction.Remove(Parent.Entity, Parent.Actions, "DPress");
            SOLNOTECAction.Remove(Parent.Entity, Parent.Actions, "DRelease");
            if (Base.hasPress)
            {
                // DPress and DRelease let a UI hold the button down: press calls setDevice(true),
                // release calls setDevice(false), and each call asks the owner to refresh.
                SOLNOTECAction.UI(Parent.Entity, Parent.Actions, "DPress").onExecuted += delegate (String s, IDictionary<string, DriverEntityValue> d)
                {
                    setDevice(true);
                };
                SOLNOTECAction.UI(Parent.Entity, Parent.Actions, "DRelease").onExecuted += delegate (String s, IDictionary<string, DriverEntityValue> d)
                {
                    setDevice(false);
                };
            }
        }
        /// <summary>
        /// A disabled or unlicensed owner drops the command after the log line. Then no device call
        /// is made, pressPending stays as it was and no refresh is requested.
        /// </summary>
        void setDevice(Boolean newValue)
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole(string.Format(
                        "{0} {1} Value = {2} Enabled = {3} Licensed = {4} isOn = {5}",
                        "SetDevice",
                        Base.Name,
                        newValue,
                        Parent.isEnabled,
                        Parent.isLicensed,
                        Base.isOn));
                }
                if (!Parent.isEnabled) return;
                if (!Parent.isLicensed) return;

                if (Base.isDevice)
                {
                    if (onConsole != null)
                    {
                        onConsole(string.Format(
                            "{0} {1} dev.ison = {2} ",
                            "SetDevice",
                            Base.Name,
                            Base.isOn));
                    }
                    // setPress and setRelease are reached only when isDevice holds. A release
                    // never touches pressPending.
                    if (newValue)
                    {
                            Base.setPress();
                    }
                    else
                    {
                            Base.setRelease();
                    }
                }
                // The owner refresh runs even when isDevice is false, and raises the press event.
                if (newValue) pressPending = true;
                Parent.Base.onUpdate();
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("SetDevice " + Base.Name + " Exception", ex);
                }
            }
        }
        
        /// <summary>
        /// Each event is removed and then re-created only when its flag holds: press follows
        /// hasPress and release follows hasRelease. The event names are coverType followed by
        /// "-pressed" or "-released".
        /// </summary>
        public void establishEvents()
        {
            Parent.beginEvents(String.Empty);
            SOLNOTECEvent.Remove(Parent.Entity, Parent.Events, "press");
            if (Base.hasPress)
            {
                Parent.Events["press"] = new SOLNOTECEvent(Parent.Entity, "press", Base.coverType + "-pressed", true);
            }
            SOLNOTECEvent.Remove(Parent.Entity, Parent.Events, "release");
            if (Base.hasRelease)
            {
                Parent.Events["release"] = new SOLNOTECEvent(Parent.Entity, "release", Base.coverType + "-released", true);
            }
        }
        /// <summary>
        /// Starts owner polling, which Dispose later stops.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole("HandleInitialization " + Base.Name + " Exception");
                }
                Parent.startPolling();
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("HandleInitialization " + Base.Name + " Exception", ex);
                }
            }
        }
        /// <summary>
        /// Fills the properties that establishProperties creates, so that method must run first.
        /// Setting isInitialized keeps updateUI from repeating this step.
        /// </summary>
        public void updateUIInitialize()
        {
            if (onConsole != null)
            {
                onConsole("UpdateUIInitialize " + Base.Name + " Exception");
            }
            // The using block closes the batch even if a setter throws.
            using (Parent.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<String>)Parent.Properties["IconCurrent"]).Value = Base.pressIcon;
                ((SOLNOTECProperty<String>)Parent.Properties["UICurrent"]).Value = Base.pressUI;
            }
            Parent.isInitialized = true;
        }
        public void updateUI()
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole(string.Format(
                        "{0} {1} HasError = {2} Init = {3} Licensed = {4} Enabled = {5} isOn={6}",
                        "Update",
                        Base.Name,
                        Parent.Base._hasError,
                        Parent.initializing,
                        Parent.isLicensed,
                        Parent.isEnabled,
                        Base.isOn));
                }

                // Nothing is refreshed while the owner reports an error, is still initializing or
                // is unlicensed. pressPending survives such an early return and is handled by the
                // next refresh that gets through.
                if (Parent.Base._hasError || Parent.initializing || !Parent.isLicensed)
                {
                    return;
                }
                if (!Parent.isInitialized)
                {
                    updateUIInitialize();
                }
                // A disabled owner gives ed "true" and col "grayed". An enabled owner gives empty
                // strings for both, which clears the disable flags and the colour.
                var ed = !Parent.isEnabled ? "true" : string.Empty;
                var col = !Parent.isEnabled ? "grayed" : string.Empty;
                // UIColor, UIDisable and UIForceDisable are not created in establishProperties, so
                // they must already be in the owner's Properties. ShowControls becomes true only
                // when the button can press and the owner's showControls is set.
                using (Parent.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    Parent.Base.setSections();

                    ((SOLNOTECProperty<String>)Parent.Properties["IconCurrent"]).Value = Base.pressIcon;
                    ((SOLNOTECProperty<String>)Parent.Properties["UIColor"]).Value = col;
                    ((SOLNOTECProperty<String>)Parent.Properties["UIDisable"]).Value = ed;
                    ((SOLNOTECProperty<String>)Parent.Properties["UIForceDisable"]).Value = ed;

                    ((SOLNOTECProperty<Boolean>)Parent.Properties["ShowControls"]).Value = (Base.hasPress && Parent.Base.showControls);
                }
                // The press event fires on a successful refresh that follows an actual press.
                if (!Base.hasEvents) return;
                if (!pressPending) return;
                // The flag is cleared before Trigger, so an exception from Trigger does not make a
                // later refresh raise the same press again.
                pressPending = false;
                // The press event exists only if hasPress held when establishEvents ran, hence the
                // key check.
                if (Parent.Events.ContainsKey("press"))
                {
                    Parent.Events["press"].Trigger();
                }
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("UpdateUI " + Base.Name + " Exception", ex);
                }
            }
        }
        #endregion
    }
}
