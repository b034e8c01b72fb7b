/*
 * Drives a two-state device (on, shown as closed, versus off, shown as open) with optional timed
 * transitions, a stop command and an auto countdown. The owner calls establishAttributes,
 * establishProperties, establishActions and establishEvents to register configuration items,
 * properties, actions and events; handleInitialization then restores saved state, and updateUI
 * publishes it. Action handlers funnel into feedback, which flips isOn, starts a transition timer
 * through sendMoving and an auto countdown through trackAuto; sendTimer and timerCount are the
 * callbacks that end those phases. Both timers share the timerAuto field, so sendMoving disposes
 * whatever runs there and trackAuto replaces it. updateUI reads the device's isOn, isMoving and
 * lastTrigger to pick display text and to fire each feedback event once per state change.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device
{
  public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension
  {
    /// <summary>
    /// Diagnostic sinks invoked with the null-conditional operator, so leaving them unset silences
    /// logging and exception reports instead of throwing.
    /// </summary>
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    private SOLNOTECTriStateDevice _device;
    private ICPLLCOwner _owner;
    /// <summary>
    /// Seconds left in the auto countdown; timerCount decrements it once per tick and formats it
    /// with TimeSpan.FromSeconds.
    /// </summary>
    private long _autoTime;
    /// <summary>
    /// Auto duration as requested, in minutes or seconds depending on device.isMinutes; zero means
    /// no countdown.
    /// </summary>
    private long _autoCount;
    /// <summary>
    /// Value set by the SetTransition actions, published as the stateTransition property and saved
    /// as text so handleInitialization can reload it.
    /// </summary>
    private long _stateTransition;
    /// <summary>
    /// Transition durations in milliseconds, loaded only when the device has transitions; zero
    /// makes sendMoving skip the moving phase for that direction.
    /// </summary>
    private long _transitionOn;
    private long _transitionOff;
    /// <summary>
    /// Holds either the one-shot transition timer or the repeating countdown timer, never both at
    /// once.
    /// </summary>
    private SOLNOTECTimer _timerAuto;
    /// <summary>
    /// Only stores the device and owner; onException cannot be set yet at this point, so the catch
    /// here reports nothing.
    /// </summary>
    public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
    {
      try
      {
        this.device = device;
        this.owner = owner;
      }
      catch (Exception ex)
      {
        onException?.Invoke("Exception : " + this.device.Name + " : Construct", ex);
      }
    }
    internal SOLNOTECTriStateDevice device { get => this._device; set => this._device = value; }
    internal ICPLLCOwner owner { get => this._owner; set => this._owner = value; }

    #region ICPLLCDevice - General
    public void Link() { }
    public void licenseStateChanged(bool state) { }

    /// <summary>
    /// Configuration items are added between beginExtension and endExtension, and func is handed to
    /// endExtension, so every item must be added inside that bracket to be applied.
    /// </summary>
    public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
    {
      try
      {
        onConsole?.Invoke(string.Format("Main.{0} : attribuites : {1} : {2} : {3} : {4}", this.device.Name, this.owner.isTesting, this.device.Model, this.device.ID, this.owner));
        this.owner.beginExtension(this.device);

        this.owner.nd.addStep("Configure");
        if (this.device.isExtension) { this.owner.nd.addLM(this.device.URL); };

        if (this.device.hasScreen)
        {
          this.owner.nd.addScreen(false, true);
        }
        if (this.device.hasClick) { this.owner.nd.addClick(); };
        if (this.device.hasTileOnly) { this.owner.nd.addTileOnly(); }
        if (this.device.hasPin) { this.owner.nd.addPinCode(); }

        this.owner.nd.addMissingUI(this.device.defHome, this.device.defRoom, this.device.defClick, this.device.defFeedback, this.device.defTileOnly);

        // These two numbers feed transitionOn and transitionOff, which sendMoving uses as
        // millisecond timer intervals.
        if (this.device.hasTransition)
        {
          this.owner.nd.addNumber("transitionOn", "Transition On", "Time In Milliseconds", 5, true, false);
          this.owner.nd.addNumber("transitionOff", "Transition Off", "Time In Milliseconds", 5, true, false);
        }
        // The stored hasAuto and hasStop booleans are read back by handleHasAuto and
        // handleHasStop, which overwrite the device flags that decide which actions and events get
        // registered.
        if (this.device.hasAuto)
        {
          this.owner.nd.addBoolean("hasAuto", "Evaluate Auto", "catalog.table.error.code", false);
        }
        if (this.device.hasStop)
        {
          this.owner.nd.addBoolean("hasStop", "Evaluate Stop", "catalog.table.description", false);
        }
        this.owner.nd.addData<long>("stateTransition", 5);
        this.owner.nd.addSaveEnabled();
        this.owner.nd.addSaveState();
        this.owner.nd.addSavePinCode();
        this.owner.endExtension(this.device, func);
      }
      catch (Exception ex)
      {
        onException?.Invoke("Exception : " + this.device.Name + " : establishAttributes", ex);
      }
    }
    /// <summary>
    /// Registers the properties that updateUI and the action handlers later cast and write; a key
    /// used there but missing from Properties throws KeyNotFoundException.
    /// </summary>
    public void establishProperties()
    {
      try
      {
        onConsole?.Invoke(String.Format("Main.{0} : properties : {1}", this.device.Name, this.owner));
        this.owner.Base.establishPropertiesMain();
        this.owner.Base.establishPropertiesPincode();
        // The transition range takes its bounds from the device's min, max and step.
        this.owner.Properties["transition"] = new SOLNOTECProperty<DriverEntityValueRange>(this.owner.Entity, "transition");
        ((SOLNOTECProperty<DriverEntityValueRange>)this.owner.Properties["transition"]).Value = new DriverEntityValueRange(this.device.min, this.device.max, this.device.step);
        this.owner.Properties["stateTransition"] = new SOLNOTECProperty<long>(this.owner.Entity, "stateTransition", "transition");
        this.owner.Properties["isStop"] = new SOLNOTECProperty<bool>(this.owner.Entity, "isStop");
        this.owner.Properties["isUp"] = new SOLNOTECProperty<bool>(this.owner.Entity, "isUp");
        this.owner.Properties["isDown"] = new SOLNOTECProperty<bool>(this.owner.Entity, "isDown");
        this.owner.Properties["ui_StopShow"] = new SOLNOTECProperty<bool>(this.owner.Entity, "ui_StopShow");
        this.owner.Properties["ui_AutoShow"] = new SOLNOTECProperty<bool>(this.owner.Entity, "ui_AutoShow");
        this.owner.Properties["uiClose"] = new SOLNOTECProperty<string>(this.owner.Entity, "uiClose");
        this.owner.Properties["uiStop"] = new SOLNOTECProperty<string>(this.owner.Entity, "uiStop");
        this.owner.Properties["iconClose"] = new SOLNOTECProperty<string>(this.owner.Entity, "iconClose");
        this.owner.Properties["iconOpen"] = new SOLNOTECProperty<string>(this.owner.Entity, "iconOpen");
        this.owner.Properties["uiOpen"] = new SOLNOTECProperty<string>(this.owner.Entity, "uiOpen");
        this.owner.Properties["iconStop"] = new SOLNOTECProperty<string>(this.owner.Entity, "iconStop");
        this.owner.Properties["htmlAuto"] = new SOLNOTECProperty<string>(this.owner.Entity, "htmlAuto");
        this.owner.Properties["timeType"] = new SOLNOTECProperty<string>(this.owner.Entity, "timeType");
      }
      catch (Exception ex)
      {
        onException?.Invoke("Exception : " + this.device.Name + " : establishProperties", ex);
      }
    }

    private long autoTime { get => this._autoTime; set => this._autoTime = value; }
    private long autoCount { get => this._autoCount; set => this._autoCount = value; }
    private long stateTransition { get => this._stateTransition; set => this._stateTransition = value; }
    private long transitionOn { get => this._transitionOn; set => this._transitionOn = value; }
    private long transitionOff { get => this._transitionOff; set => this._transitionOff = value; }
    private SOLNOTECTimer timerAuto { get => this._timerAuto; set => this._timerAuto = value; }
    #endregion
    #region Actions
    /// <summary>
    /// Safe to run repeatedly: Up, Down and the UI buttons are added only once, while Stop, Auto
    /// and the show actions are removed and re-added so they track the current hasStop and hasAuto
    /// flags.
    /// </summary>
    public void establishActions()
    {
      onConsole?.Invoke(String.Format("Main.{0} : actions : {1}", this.device.Name, this.owner));
      this.owner.Base.establishActionsEnableDisable("State");
      this.owner.Base.establishActionsPinCode();
      // Without hasActions only the enable/disable and pin-code actions exist.
      if (!this.device.hasActions) { return; }
      //--Device Feedback Actions
      if (!this.owner.Actions.ContainsKey("Up"))
      {
        SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, "Up", this.device.coverType + " : " + this.device.textOpen).onExecuted += onUp;
        SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, "Down", this.device.coverType + " : " + this.device.textClose).onExecuted += onDn;
      }
      // Removal comes first so a device whose hasStop was turned off loses the action it had
      // earlier.
      SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, "Stop");
      if (this.device.hasStop) { SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, "Stop", this.device.coverType + " : " + this.device.textStop).onExecuted += onStop; }
      SOLNOTECAction.set<long>(this.owner.Entity, this.owner.Actions, "SetTransition").onExecuted += onSetTransition;
      SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, "Auto");
      if (this.device.hasAuto)
      {
        // The Auto parameter is named Minutes or Seconds to match isMinutes, and onAuto reads it
        // back under that same name.
        SOLNOTECAction.get<long>(this.owner.Entity, this.owner.Actions, "Auto", this.device.coverType + " : " + this.device.textOpen + " : " + this.device.textClose, this.device.isMinutes ? "Minutes" : "Seconds", this.device.isMinutes ? "Minutes" : "Seconds", null).onExecuted += onAuto;
      }
      //--HTML Actions
      if (!this.owner.Actions.ContainsKey("ui_Up"))
      {
        SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "ui_Up").onExecuted += onUIOpen;
        SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "ui_Dn").onExecuted += onUIClose;
        SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "Button Auto").onExecuted += onUIAuto;
      }
      SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, "ui_StopShow");
      if (this.device.hasStop) { SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "ui_StopShow").onExecuted += onUIStop; }
      SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, "ui_AutoShow");
      if (this.device.hasAuto)
      {
        SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "ui_AutoShow").onExecuted += onUIAutoShow;
        SOLNOTECAction.set<long>(this.owner.Entity, this.owner.Actions, "SetTransition").onExecuted += onUISetAutoTime;
      }
    }
    #region FB Actions
    /// <summary>
    /// Ends any motion or countdown immediately: disposing timerAuto keeps sendTimer and timerCount
    /// from firing later, and both state flags are cleared. The onStop event exists only when
    /// hasStop is set, and every caller here is reachable only with hasStop.
    /// </summary>
    private void onStop()
    {
      onConsole?.Invoke(String.Format("onStop {0} {1} {2}", this.device.isOn, this.owner.isLicensed, this.device.isMoving));
      if (!this.owner.isLicensed) { return; }
      this.owner.Events["onStop"].Trigger();
      this.timerAuto?.Dispose();
      this.device.isOn = false;
      this.device.isMoving = false;
      this.owner.Base.onUpdate();
    }
    #endregion
    #region HTML Actions
    /// <summary>
    /// Central state change. It is ignored while disabled, unlicensed or moving, and when the state
    /// already matches, so repeated commands cause no extra transitions. Example: feedback(true, 5)
    /// while off sets isOn, starts the transitionOff timer if one is configured, records autoCount
    /// 5 and begins the countdown once motion ends.
    /// </summary>
    private void feedback(bool IsON, long autoCount)
    {
      try
      {
        onConsole?.Invoke(String.Format("Main.{0} : feedback : {1} : {2} : {3} : {4} : {5}", device.Name, IsON, autoCount, this.owner.isEnabled, this.owner.isLicensed, this.device.isOn));
        if (!this.owner.isEnabled || this.device.isMoving || !this.owner.isLicensed) { return; }
        if (device.isOn == IsON) { return; }
        this.device.isOn = IsON;
        // For a physical device, on maps to setClose and off to setOpen.
        if (this.device.isDevice)
        {
          onConsole?.Invoke(String.Format("{0} : feedback : {1}", this.device.Name, this.device.isOn));
          if (this.device.isOn) { device.setClose(); }
          else { device.setOpen(); }
        }
        this.owner.Base.timerStart();
        this.autoCount = autoCount;
        // Turning off counts as opening, so the transitionOn time applies; turning on uses
        // transitionOff.
        if (!this.device.isOn) { sendMoving(true); }
        else { sendMoving(false); }
        // Runs right away only when sendMoving left isMoving false; otherwise sendTimer calls
        // trackAuto after the transition ends.
        trackAuto();
        this.owner.nd.updateSaveState(IsON);
        this.owner.Base.onUpdate();
      }
      catch (Exception ex) { onException?.Invoke("Main : feedback", ex); }
    }
    /// <summary>
    /// Returns whether a moving phase began. Without multi-state, it needs hasTransition and a
    /// non-zero duration, and it starts a one-shot timer that calls sendTimer. With multi-state, no
    /// timer is started and isMoving is set directly, so only onStop or sendTimer clears it.
    /// </summary>
    private bool sendMoving(bool IsOpen)
    {
      onConsole?.Invoke(String.Format("Main.{0} : sendMoving : {1} : {2} : {3}", this.device.Name, IsOpen, this.device.hasTransition, this.device.hasMultiState));
      if (!this.device.hasMultiState)
      {
        if (!this.device.hasTransition) { return false; }
        // Disposing here cancels any running countdown or earlier transition before the new timer
        // is stored.
        this.timerAuto?.Dispose();
        if (IsOpen)
        {
          if (this.transitionOn == 0) { return false; }
          this.timerAuto = new SOLNOTECTimer(this.sendTimer, (int)this.transitionOn);
        }
        else
        {
          if (this.transitionOff == 0) { return false; }
          this.timerAuto = new SOLNOTECTimer(this.sendTimer, (int)this.transitionOff);
        }
      }
      this.device.isMoving = true;
      return true;
    }
    /// <summary>
    /// Needs hasAuto, a non-zero count and no motion. Example: autoCount 5 with isMinutes gives
    /// autoTime 300, and without isMinutes it gives 5.
    /// </summary>
    private void trackAuto()
    {
      if (!this.device.hasAuto || this.autoCount == 0 || this.device.isMoving) { return; }
      this.autoTime = this.device.isMinutes ? this.autoCount * 60 : this.autoCount;
      this.timerAuto = new SOLNOTECTimer(this.timerCount, 1.0f, true);
    }
    /// <summary>
    /// Each tick counts down by one; reaching zero stops the timer and turns the device off through
    /// feedback.
    /// </summary>
    private void timerCount()
    {
      long count = this.autoTime;
      this.autoTime = count - 1;
      // Example: autoTime 1 becomes 0 on the first tick and ends the countdown without a display
      // update; autoTime 300 becomes 299, shown as 00:04:59.
      if (this.autoTime == 0)
      {
        this.timerAuto?.Dispose();
        this.feedback(false, 0);
        return;
      }
      TimeSpan t = TimeSpan.FromSeconds(this.autoTime);
      string answer = string.Format("{0}", t);
      ((SOLNOTECProperty<string>)this.owner.Properties["uiCurrent"]).Value = answer;
      ((SOLNOTECProperty<string>)this.owner.Properties["uiAuto"]).Value = answer;
    }
    /// <summary>
    /// Transition timer callback: clears motion, refreshes the UI and starts any pending auto
    /// countdown.
    /// </summary>
    private void sendTimer()
    {
      this.device.isMoving = false;
      this.owner.Base.onUpdate();
      this.trackAuto();
    }
    #endregion
    #endregion
    #region Events
    /// <summary>
    /// Like establishActions, it creates the four feedback events once and rebuilds onStop from the
    /// current hasStop flag.
    /// </summary>
    public void establishEvents()
    {
      onConsole?.Invoke("Main : establishEvents");
      this.owner.Base.establishEventsEnableDisable("State");
      if (!this.owner.Events.ContainsKey("isOff") && this.device.hasEvents)
      {
        this.owner.Events["isOff"] = new SOLNOTECEvent(this.owner.Entity, "isOff", this.device.coverType + " : Off");
        this.owner.Events["isUp"] = new SOLNOTECEvent(this.owner.Entity, "isUp", this.device.coverType + " : Open");
        this.owner.Events["isDn"] = new SOLNOTECEvent(this.owner.Entity, "isDn", this.device.coverType + " : Close");
        this.owner.Events["isOn"] = new SOLNOTECEvent(this.owner.Entity, "isOn", this.device.coverType + " : On");
      }
      SOLNOTECEvent.Remove(this.owner.Entity, this.owner.Events, "onStop");
      if (this.device.hasStop) { this.owner.Events["onStop"] = new SOLNOTECEvent(this.owner.Entity, "onStop", this.device.coverType + " : onStop"); }
    }
    #endregion
    #region Handle Fields
    /// <summary>
    /// Copies the saved configuration choice onto the device, so later establishActions and
    /// establishEvents calls follow it.
    /// </summary>
    public bool handleHasAuto()
    {
      this.device.hasAuto = this.owner.nd.getBool("hasAuto");
      return this.device.hasAuto;
    }
    public bool handleHasStop()
    {
      this.device.hasStop = this.owner.nd.getBool("hasStop");
      return this.device.hasStop;
    }
    #endregion
    #region Handle Initialization
    /// <summary>
    /// Restores saved values, then fires isDn when saved as on and isUp when off; those events must
    /// already exist, otherwise the lookup throws and onException reports it.
    /// </summary>
    public void handleInitialization()
    {
      try
      {
        onConsole?.Invoke("Main." + this.device.Name + " : handleInitialization");
        this.stateTransition = this.owner.nd.getLong("stateTransition");
        ((SOLNOTECProperty<long>)this.owner.Properties["stateTransition"]).Value = this.stateTransition;
        this.owner.Base.establishEnableDisableState();
        if (this.device.hasTransition)
        {
          this.transitionOn = this.owner.nd.getLong("transitionOn");
          this.transitionOff = this.owner.nd.getLong("transitionOff");
        }
        this.device.isOn = this.owner.nd.getBool("IsOn");
        if (this.device.isOn) { this.owner.Events["isDn"].Trigger(); }
        else { this.owner.Events["isUp"].Trigger(); }
      }
      catch (Exception ex)
      {
        onException?.Invoke("Main." + this.device.Name + " : handleInitialization", ex);
      }
    }
    #endregion
    #region Update UI
    /// <summary>
    /// Writes the static labels and icons in one batch and sets isInitialized, so updateUI does
    /// this only on its first successful run.
    /// </summary>
    public void updateUIInitialize()
    {
      onConsole?.Invoke("Exception : " + this.device.Name + " : updateUIInitialize");
      using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
      {
        ((SOLNOTECProperty<string>)this.owner.Properties["iconClose"]).Value = this.device.iconClose;
        ((SOLNOTECProperty<string>)this.owner.Properties["uiClose"]).Value = this.device.uiClose;
        ((SOLNOTECProperty<string>)this.owner.Properties["iconStop"]).Value = this.device.iconStop;
        ((SOLNOTECProperty<string>)this.owner.Properties["uiStop"]).Value = this.device.uiStop;
        ((SOLNOTECProperty<bool>)this.owner.Properties["ui_StopShow"]).Value = this.device.hasStop;

        ((SOLNOTECProperty<string>)this.owner.Properties["iconOpen"]).Value = this.device.iconOpen;
        ((SOLNOTECProperty<string>)this.owner.Properties["uiOpen"]).Value = this.device.uiOpen;
        ((SOLNOTECProperty<string>)this.owner.Properties["uiTitle"]).Value = this.device.uiTitle;
        ((SOLNOTECProperty<string>)this.owner.Properties["timeType"]).Value = this.device.isMinutes ? "Minutes" : "Seconds";
        ((SOLNOTECProperty<string>)this.owner.Properties["htmlAuto"]).Value = this.device.isMinutes ? this.device.uiAutoMinutes : this.device.uiAutoSeconds;
      }
      this.owner.isInitialized = true;
    }
    /// <summary>
    /// Skips all output while in error, initializing or unlicensed. Otherwise it computes icon and
    /// text, overrides the text when disabled, publishes everything in one batch and then fires
    /// feedback events.
    /// </summary>
    public void updateUI()
    {
      onConsole?.Invoke(String.Format("Main.{0} : updateUI : {1} : {2} : {3} : {4}", this.device.Name, this.owner.Base._hasError, this.owner.initializing, this.owner.isLicensed, this.owner.isEnabled));
      if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed) { return; } //-- critical return from alarm or enable
      if (!this.owner.isInitialized) { updateUIInitialize(); } //-- critical
      string iconShow = string.Empty;
      string uiShow = string.Empty;
      // While moving, the icon pulsates, and the text says opening when isOn is false or closing
      // when it is true.
      if (this.device.isMoving)
      {
        iconShow = "pulsate";
        uiShow = !device.isOn ? device.uiOpening : device.uiClosing;
      }
      else
      {
        iconShow = !device.isOn ? device.iconOpen : device.iconClose;
        uiShow = !device.isOn ? device.uiOpen : device.uiClose;
      }
      //-- FB
      string status = string.Empty;
      // A disabled device shows FUNCTION BLOCK whatever its state.
      if (!this.owner.isEnabled)
      {
        status = "function";
        uiShow = "FUNCTION BLOCK";
      }
      //-- HTML
      using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
      {
        this.owner.Base.setSections();
        ((SOLNOTECProperty<string>)this.owner.Properties["iconCurrent"]).Value = iconShow;
        ((SOLNOTECProperty<string>)this.owner.Properties["iconStatus"]).Value = status;
        ((SOLNOTECProperty<string>)this.owner.Properties["uiCurrent"]).Value = uiShow;
        ((SOLNOTECProperty<string>)this.owner.Properties["uiAuto"]).Value = uiShow;
        ((SOLNOTECProperty<bool>)this.owner.Properties["isUp"]).Value = !this.device.isOn && !this.device.isMoving;
        ((SOLNOTECProperty<bool>)this.owner.Properties["isDown"]).Value = this.device.isOn && !this.device.isMoving;
        ((SOLNOTECProperty<bool>)this.owner.Properties["isStop"]).Value = !this.device.isOn && !this.device.isMoving;
        ((SOLNOTECProperty<bool>)this.owner.Properties["ui_AutoShow"]).Value = this.device.hasAuto && this.owner.Base.showControls;
      }
      onConsole?.Invoke(String.Format("Main.{0} : updateUI Events : {1} : {2} : {3} : {4}", this.device.Name, device.hasEvents, device.isMoving, device.isOn, device.lastTrigger));
      //-- evaluate feedback events
      if (!this.device.hasEvents) { return; }
      // Moving while on fires isDn and moving while off fires isUp; once motion ends, isOn or
      // isOff follows on the next update.
      if (this.device.isMoving)
      {
        if (this.device.isOn)
        {
          if (this.device.lastTrigger != 1) { this.owner.Events["isDn"].Trigger(); }
          this.device.lastTrigger = 1;
          return;
        }
        if (this.device.lastTrigger != 2) { this.owner.Events["isUp"].Trigger(); }
        this.device.lastTrigger = 2;
        return;
      }
      if (this.device.isOn)
      {
        if (this.device.lastTrigger != 3) { this.owner.Events["isOn"].Trigger(); }
        this.device.lastTrigger = 3;
      }
      else
      {
        if (device.lastTrigger != 4) { this.owner.Events["isOff"].Trigger(); }
        this.device.lastTrigger = 4;
      }
    }
    #endregion
    #region Action Events
    //-- Open device
    private void onUp(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      this.feedback(true, 0);
    }
    //-- Close device
    private void onDn(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      this.feedback(false, 0);
    }
    //-- Stop
    private void onStop(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      onStop();
    }
    //-- Set device state transition
    private void onSetTransition(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      // Reads the value argument, publishes it and saves it as text under stateTransition for
      // handleInitialization to reload.
      stateTransition = SOLNOTECAction.getLong(args, "value");
      ((SOLNOTECProperty<long>)this.owner.Properties["stateTransition"]).Value = stateTransition;
      CPLLCIO.SaveValue(this.owner.ConfigurationController, "stateTransition", String.Format("{0}", stateTransition));
    }
    //-- Auto Apply
    private void onAuto(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      // The argument name matches the one chosen in establishActions; the device is turned on with
      // this count, so the countdown later turns it off.
      long auto = SOLNOTECAction.getLong(args, this.device.isMinutes ? "Minutes" : "Seconds");
      feedback(true, auto);
    }
    //-- HTML Actions
    private void onUIOpen(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      feedback(false, 0);
    }
    private void onUIClose(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      feedback(true, 0);
    }
    private void onUIStop(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      onStop();
    }
    /// <summary>
    /// The toggle button acts as stop while moving when stop is available; otherwise it flips the
    /// current state.
    /// </summary>
    private void onUIAuto(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      if (this.device.hasStop && this.device.isMoving)
      {
        onStop();
        return;
      }
      feedback(!this.device.isOn, 0);
    }
    private void onUIAutoShow(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      // Passes the saved stateTransition value as the auto count.
      feedback(false, this.stateTransition);
    }
    private void onUISetAutoTime(String anEvent, IDictionary<String, DriverEntityValue> args)
    {
      // Same update and save as onSetTransition; both handlers hang off the same SetTransition
      // action.
      this.stateTransition = SOLNOTECAction.getLong(args, "value");
      ((SOLNOTECProperty<long>)this.owner.Properties["stateTransition"]).Value = this.stateTransition;
      CPLLCIO.SaveValue(this.owner.ConfigurationController, "stateTransition", String.Format("{0}", this.stateTransition));
    }
    #endregion
  }
}
