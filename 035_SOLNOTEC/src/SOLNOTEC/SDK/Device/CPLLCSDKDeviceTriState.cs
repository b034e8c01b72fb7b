/*
 * Drives a cover that can be open, closed or moving between the two, and exposes it through the
 * owner's properties, actions and events. The owner first calls the establish methods, then
 * handleInitialization to restore saved values and start polling; updateUI then pushes the current
 * state. Every command handler goes through handleState, which sets isOn (true means closed) and
 * commands the device. It then starts either a one-shot transition timer or a per-second
 * auto-close countdown. Both timers live in the one _timer field, so starting a move disposes
 * whichever is running. updateUI maps isOn and isMoving to text, icons, button visibility and
 * events, and uses lastTrigger so each state change fires its event once.
 */
#region USING
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Besides the countdown, position, tilt and timer fields, all state sits elsewhere. The device
    /// object holds the flags (isOn, isMoving, hasStop and others) that every method reads and
    /// writes. The owner holds the properties, actions, events and saved data.
    /// </summary>
    public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension
    {
        #region LOCAL VOLATILES

        /// <summary>
        /// Seconds left in the auto-close countdown. startAutoClose sets it and each
        /// invokeAutoClose call lowers it by one until it reaches zero.
        /// </summary>
        private long _timeRemaining = 0;

        /// <summary>
        /// Timeout from the latest handleState call, in minutes or seconds depending on isMinutes;
        /// zero means no auto-close. It is kept so the countdown can start later, from
        /// invokeFinishedMoving, once a transition ends.
        /// </summary>
        private long _autoClose = 0;

        /// <summary>
        /// Last tilt value set or restored. It is mirrored into the SETPOSITIONFEEDBACK property
        /// and into the saved configuration.
        /// </summary>
        private long _tiltPosition = 0;

        //set value from input
        private long _position = 0;

        //timers
        private SOLNOTECTimer _timer;

        #endregion

        /// <summary>
        /// Optional sinks for debug text and caught exceptions. Every call goes through ?.Invoke,
        /// so leaving them unset only silences output.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// The device model whose flags and commands this class drives. The same object is passed
        /// to the owner's update, extension and polling methods, so changes here are seen there.
        /// </summary>
        private SOLNOTECTriStateDevice _device { get; set; }
        private ICPLLCOwner _owner { get; set; }
       
        /// <summary>
        /// Only stores the two collaborators. Later methods dereference both directly, so both must
        /// be non-null.
        /// </summary>
        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
        {
            try
            {
                _device = device;
                _owner = owner;
             }
            catch (Exception ex)
            {
                onException?.Invoke(Constants.SOLNOTEC_LN_HEADER + _device.Name + Constants.SOLNOTEC_LN_CONSTRUCTOR, ex);
            }
        }

        /// <summary>
        /// Pushes the configuration-only labels and icons first, then the state-dependent values.
        /// updateUIInitialize sets isInitialized, so updateUI does not repeat that step.
        /// </summary>
        public void Link()
        {
            updateUIInitialize();
            updateUI();
        }

        /// <summary>
        /// Stops the owner's polling of this device, the counterpart of the startPolling call at
        /// the end of handleInitialization.
        /// </summary>
        public void Dispose()
        {
            _owner.stopPolling(_device);
        }

        public void licenseStateChanged(bool state)
        {

        }

        /// <summary>
        /// Builds the configuration prompts in the order the owner's extension calls need: begin, a
        /// Save step, the standard prompts, the two stored values, then end with the caller's apply
        /// function.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                //DEBUG
                onConsole?.Invoke(string.Format("{0}{1}: isTesting -> [{2}] | [{3}] | ID = [{4}] | OWNER = [{5}]",
                    Constants.SOLNOTEC_LN_TRISTATE,
                    _device.Name,
                    _owner.isTesting,
                    _device.Model,
                    _device.ID,
                    _owner));

                _owner.beginExtension(_device);
                _owner.nd.addStep("Save");
                _owner.standardPromptsExtension(_device);
                // Registers both stored values with 50. These are the keys that
                // handleInitialization reads back into _position and _tiltPosition, and that the
                // set handlers later save to.
                _owner.nd.addData(Constants.SOLNOTEC_GF_FORCETRANSITION, (long)50);
                _owner.nd.addData(Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK, (long)50);
                _owner.endExtension(_device, func);
            }
            catch (Exception ex)
            {
                // Exceptions are reported with the device name and a stage label and are not
                // rethrown, so the caller carries on.
                onException?.Invoke(Constants.SOLNOTEC_LN_HEADER + _device.Name + Constants.SOLNOTEC_LN_ATTRIBUTES, ex);
            }
        }

        /// <summary>
        /// Creates the properties this device adds. It must run before handleInitialization,
        /// updateUIInitialize and updateUI, which look entries up by key and cast them to a fixed
        /// type. Assigning through the indexer replaces any entry from an earlier call instead of
        /// adding a second one.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                _owner.beginProperties(_device, Constants.SOLNOTEC_LN_TRISTATE);
                // The range is built from the device's min, max and step. The AUTOCLOSE property
                // below names this key in its third argument.
                _owner.Properties[Constants.SOLNOTEC_GF_RANGE] = new SOLNOTECProperty<DriverEntityValueRange>(
                    _owner.Entity, Constants.SOLNOTEC_GF_RANGE,
                    null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[Constants.SOLNOTEC_GF_RANGE]).Value =
                    new DriverEntityValueRange(_device.min, _device.max, _device.step);

                _owner.Properties[Constants.SOLNOTEC_GF_AUTOCLOSE] = new SOLNOTECProperty<long>(
                    _owner.Entity, Constants.SOLNOTEC_GF_AUTOCLOSE,
                    Constants.SOLNOTEC_GF_RANGE, null, null, null, false, true, false);

                // Position and tilt share a fixed range of 0 to 100 with step 1, and both
                // FORCETRANSITION and SETPOSITIONFEEDBACK name this key.
                _owner.Properties[Constants.SOLNOTEC_GF_SETPOSITION] =
                    new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, Constants.SOLNOTEC_GF_SETPOSITION,
                    null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[Constants.SOLNOTEC_GF_SETPOSITION]).Value =
                    new DriverEntityValueRange(0, 100, 1);

                _owner.Properties[Constants.SOLNOTEC_GF_FORCETRANSITION] = new SOLNOTECProperty<long>(
                    _owner.Entity, Constants.SOLNOTEC_GF_FORCETRANSITION,
                    Constants.SOLNOTEC_GF_SETPOSITION, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK] = new SOLNOTECProperty<long>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK,
                    Constants.SOLNOTEC_GF_SETPOSITION, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_DEFAUTOCLOSE] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_DEFAUTOCLOSE,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_OPENASSET] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_OPENASSET,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_CLOSEASSET] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_CLOSEASSET,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_STOPASSET] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_STOPASSET,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWCLOSED] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWCLOSED,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SETCLOSEASSET] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SETCLOSEASSET,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_OPENFEEDBACK] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_OPENFEEDBACK,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_STOPFEEDBACK] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_STOPFEEDBACK,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_CLOSEFEEDBACK] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_CLOSEFEEDBACK,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_AUTOCLOSETEXT] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_AUTOCLOSETEXT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_CLOSETEXT] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_CLOSETEXT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_STOPTEXT] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_STOPTEXT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_OPENTEXT] = new SOLNOTECProperty<string>(
                    _owner.Entity, Constants.SOLNOTEC_GF_OPENTEXT,
                    null, null, null, null, false, true, false);

                _owner.Properties[Constants.SOLNOTEC_GF_SHOWSETPOSITION] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWSETPOSITION,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWOPENTILT] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWOPENTILT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWCLOSETILT] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWCLOSETILT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWSTOPTILT] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWSTOPTILT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWSETTILT] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWSETTILT,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWOPEN] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWOPEN,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWCLOSE] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWCLOSE,
                    null, null, null, null, false, true, false);
                _owner.Properties[Constants.SOLNOTEC_GF_SHOWSTOP] = new SOLNOTECProperty<bool>(
                    _owner.Entity, Constants.SOLNOTEC_GF_SHOWSTOP,
                    null, null, null, null, false, true, false);

            }
            catch (Exception ex)
            {
                onException?.Invoke(Constants.SOLNOTEC_LN_HEADER + _device.Name + Constants.SOLNOTEC_LN_PROPERTIES, ex);
            }
        }

        /// <summary>
        /// Some action groups are added only once, guarded by ContainsKey, so a rebuild does not
        /// subscribe their handlers a second time. The others are removed and re-added on every
        /// call, so changes to hasStop, useOnlyFeedback, hasAuto and the position flags take
        /// effect. Every group also requires hasActions.
        /// </summary>
        public void establishActions()
        {
            //THIS VALUE NEEDS TO BE CHECKED ANY TIME ACTIONS ARE REBUILT
            _owner.beginActions(_device, Constants.SOLNOTEC_LN_TRISTATE);

            // The check on OPEN stands for the whole open, close and toggle group, since the three
            // are always added together.
            if (!_owner.Actions.ContainsKey(Constants.SOLNOTEC_GF_OPEN) &&
               _device.hasActions)
            {
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_OPEN, _device.coverType + " - " + _device.textOpen).onExecuted +=
                             handleOpen;
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_CLOSE, _device.coverType + " - " + _device.textClose).onExecuted +=
                             handleClose;
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_TOGGLE, _device.coverType + " - " + _device.textToggle).onExecuted +=
                             handleToggle;
            }

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_STOP);
            if (_device.hasStop &&
               _device.hasActions)
            {
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_STOP, _device.coverType + " - " + _device.textStop).onExecuted +=
                             handleStop;
            }

            // Both feedback-only actions are removed first, so turning useOnlyFeedback off drops
            // them on the next rebuild.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_OPENONLY);
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_CLOSEONLY);
            if (_device.useOnlyFeedback &&
               _device.hasActions)
            {
                // The F-labelled actions call handleState with callAuto true, which in
                // feedback-only mode is what saves the state and refreshes the UI.
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_OPENONLY, _device.coverType + " - F - " + _device.textOpen).onExecuted +=
                             handleFakeOpen;
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_CLOSEONLY, _device.coverType + " - F - " + _device.textClose).onExecuted +=
                             handleFakeClose;
            }

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_SETAUTOCLOSE);
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_AUTOCLOSETIMER);
            if (_device.hasAuto &&
               _device.hasActions)
            {
                SOLNOTECAction.set<long>(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_SETAUTOCLOSE).onExecuted +=
                           handleSetAutoClose;
                // The timer action offers minutes or seconds to match isMinutes, and
                // handleAutoClose reads that same field back.
                SOLNOTECAction.get<long>(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_AUTOCLOSETIMER,
                    _device.coverType + " - " + _device.textOpen + "-" + _device.textClose,
                    _device.isMinutes ? Constants.SOLNOTEC_JOIN_MINUTES : Constants.SOLNOTEC_JOIN_SECONDS,
                    _device.isMinutes ? Constants.SOLNOTEC_JOIN_MINUTES : Constants.SOLNOTEC_JOIN_SECONDS).onExecuted +=
                                        handleAutoClose;
            }

            // As with the OPEN group, the three UI actions are added once and checked through
            // OPENASSET alone.
            if (!_owner.Actions.ContainsKey(Constants.SOLNOTEC_GF_OPENASSET) &&
               _device.hasActions)
            {
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_OPENASSET).onExecuted +=
                               handleUIOpen;
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_CLOSEASSET).onExecuted +=
                               handleUIClose;
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_TOGGLEASSET).onExecuted +=
                               handleUIToggle;
            }

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_STOPASSET);
            if (_device.hasStop &&
               _device.hasActions)
            {
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_STOPASSET).onExecuted +=
                               handleUIStop;
            }

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_SETCLOSEASSET);
            // SETAUTOCLOSE is cleared again after its registration above. The registration that
            // follows, bound to handleSetAutoClose2, is therefore the last one made under that key
            // in this method.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_SETAUTOCLOSE);
            if (_device.hasAuto &&
               _device.hasActions)
            {
                SOLNOTECAction.UI(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_SETCLOSEASSET).onExecuted +=
                               handleUISetClose;
                SOLNOTECAction.set<long>(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_SETAUTOCLOSE).onExecuted +=
                           handleSetAutoClose2;
            }

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_SETCOVERPOSITION);
            if (_device.hasSetPosition &&
               _device.hasActions)
            {
                SOLNOTECAction.set<long>(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_SETCOVERPOSITION).onExecuted +=
                           handleSetPosition;
            }

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, Constants.SOLNOTEC_GF_SETTILTPOSITION);
            if (_device.hasSetTiltPosition &&
               _device.hasActions)
            {
                SOLNOTECAction.set<long>(_owner.Entity, _owner.Actions,
                    Constants.SOLNOTEC_GF_SETTILTPOSITION).onExecuted +=
                           handleSetTiltPosition;
            }
        }

        /// <summary>
        /// Halts the cover where it is. It fires ONSTOP and disposes whichever timer is running
        /// (transition or countdown), then records the cover as not moving and not closed.
        /// Unlicensed calls do nothing.
        /// </summary>
        private void forceStateChange()
        {
            //DEBUG
            onConsole?.Invoke(string.Format("{0}: isOn = [{1}], licensed = [{2}], isMoving = [{3}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.isOn,
                _owner.isLicensed,
                _device.isMoving));

            if (!_owner.isLicensed) { return; }

            // establishEvents adds ONSTOP only when hasStop is true. Every caller in this class is
            // bound or gated on hasStop, matching that condition.
            _owner.Events[Constants.SOLNOTEC_GF_ONSTOP].Trigger();

            _timer?.Dispose();

            // isOn false is the open state, so a stopped cover reports open. The next updateUI
            // fires ONOPEN if the last event fired was a different one.
            _device.isOn = false;
            _device.isMoving = false;
            _owner.Base.onUpdate();
        }

        /// <summary>
        /// Central path for open, close, toggle and timed commands. openclose is the new isOn value
        /// (true means closed), timeout is the auto-close delay (zero for none), and callAuto only
        /// matters in feedback-only mode. Commands are ignored while the owner is disabled or
        /// unlicensed, or while the cover is moving, so a second command during a transition is
        /// dropped.
        /// </summary>
        private void handleState(bool openclose, long timeout, bool callAuto)
        {
            try
            {
                //DEBUG
                onConsole?.Invoke(string.Format("{0}{1}: openclose = [{2}], fromState = [{3}], isEnabled = [{4}], isLicensed = [{5}], isOn = [{6}]",
                    Constants.SOLNOTEC_LN_TRISTATE,
                    _device.Name,
                    openclose,
                    timeout,
                    _owner.isEnabled,
                    _owner.isLicensed,
                    _device.isOn));

                if (!_owner.isEnabled || _device.isMoving || !_owner.isLicensed)
                { return; }

                // isOn is set before the device command and before startMoving, so both act on the
                // new target.
                _device.isOn = openclose;

                if (_device.isDevice)
                {
                    onConsole?.Invoke(string.Format("{0}{1}: isOn = [{2}]",
                        Constants.SOLNOTEC_LN_TRISTATE,
                        _device.Name,
                        _device.isOn));
                    // isOn true sends setClose and false sends setOpen, the same mapping used
                    // throughout this class.
                    if (_device.isOn)
                    {
                        _device.setClose();
                    }
                    else
                    {
                        _device.setOpen();
                    }
                }

                // Feedback-only mode starts no timer or countdown. With callAuto false the method
                // stops after commanding the device, leaving the saved state and UI untouched; the
                // F actions pass true and so save and refresh.
                if (_device.useOnlyFeedback)
                {
                    if (!callAuto)
                    {
                        return;
                    }
                    _owner.nd.updateSaveState(openclose);
                    _owner.Base.onUpdate();
                }
                else
                {
                    //start timer
                    _owner.Base.timerStart();

                    // Stored for startAutoClose, which may run now or later from
                    // invokeFinishedMoving.
                    _autoClose = timeout;

                    // The argument to startMoving is isOn: opening passes false and gets
                    // transitonOpen, closing passes true and gets transitionClose.
                    startMoving(_device.isOn);
                    // If startMoving set isMoving, this returns at once and the countdown waits
                    // for the transition to end; with no transition it starts here. For example,
                    // opening with timeout 5, isMinutes true and no transition starts a 300-tick
                    // countdown immediately.
                    startAutoClose();

                    // The saved state is updated only after the timers are set up, and the owner
                    // refresh comes last so it sees isMoving and isOn already in place.
                    _owner.nd.updateSaveState(openclose);
                    _owner.Base.onUpdate();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke(Constants.SOLNOTEC_LN_HANDLESTATE, ex);
            }
        }

        /// <summary>
        /// Starts the transition timer for the given direction and marks the cover moving. It
        /// returns false and leaves isMoving unchanged when there is no transition or that
        /// direction's time is zero. With hasMultiState, no timer is created but isMoving is still
        /// set, so invokeFinishedMoving is not scheduled for that move.
        /// </summary>
        private bool startMoving(bool openclose)
        {
            //DEBUG
            onConsole?.Invoke(string.Format("{0}{1}: openclose = [{2}], hasTransition = [{3}], hasMultiState = [{4}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                openclose,
                _device.hasTransition,
                _device.hasMultiState));

            // Disposing here also cancels a running auto-close countdown, since both timers use
            // _timer.
            _timer?.Dispose();

            if (!_device.hasMultiState)
            {
                if (!_device.hasTransition)
                {
                    return false;
                }
                //this is now open
                if (!openclose)
                {
                    if (_device.transitonOpen == 0)
                    {
                        return false;
                    }
                    // The transition time is cast to int before the double, so any fraction is
                    // lost. Its unit is whatever SOLNOTECTimer expects.
                    _timer = new SOLNOTECTimer(invokeFinishedMoving, (double)(int)_device.transitonOpen, false, false);
                }
                else
                {
                    if (_device.transitionClose == 0)
                    {
                        return false;
                    }
                    _timer = new SOLNOTECTimer(invokeFinishedMoving, (double)(int)_device.transitionClose, false, false);
                }
            }

            _device.isMoving = true;

            return true;
        }

        /// <summary>
        /// Starts a repeating countdown when auto-close is enabled, a timeout was given and the
        /// cover is not moving. Minutes are turned into seconds: _autoClose 2 with isMinutes gives
        /// 120 ticks, and 45 without it gives 45.
        /// </summary>
        private void startAutoClose()
        {
            //DEBUG
            onConsole?.Invoke(string.Format("{0}{1}: hasAuto = [{2}], _autoClose = [{3}], isMinutes = [{4}], isOn = [{5}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasAuto,
                _autoClose,
                _device.isMinutes,
                _device.isOn));

            if (!_device.hasAuto || _autoClose == 0 || _device.isMoving)
            {
                return;
            }

            _timeRemaining = _device.isMinutes ?
                _autoClose * 60 : _autoClose;

            // Replaces _timer. When this runs from invokeFinishedMoving, the transition timer it
            // held is the one whose callback is running.
            _timer = new SOLNOTECTimer(invokeAutoClose, 1.0, true, false);
        }

        /// <summary>
        /// Called on each countdown tick. At zero it disposes the countdown and closes with timeout
        /// 0, so a close never schedules another countdown; a starting value of 1 closes on the
        /// first tick. Otherwise it writes the default label and the remaining time into NAME and
        /// NAMEFEEDBACK.
        /// </summary>
        private void invokeAutoClose()
        {
            long t = _timeRemaining;
            _timeRemaining = t - 1;
            if (_timeRemaining == 0)
            {
                _timer?.Dispose();
                // handleState still applies its guards. If the owner is disabled or unlicensed, or
                // the cover is moving at this point, the close is skipped and the countdown is
                // already gone.
                handleState(true, 0, false);
            }
            else
            {
                // Each tick counts as one second here. For example, 125 remaining formats as
                // 00:02:05, shown after defAuto and a dash.
                TimeSpan remainingTimes = TimeSpan.FromSeconds(_timeRemaining);
                string countDownValue = string.Format("{0} - {1}", _device.defAuto, remainingTimes);
                ((ICPLLCProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_NAME]).Value =
                    countDownValue;
                ((ICPLLCProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_NAMEFEEDBACK]).Value =
                    countDownValue;
            }
        }

        /// <summary>
        /// Transition timer callback. It clears isMoving and refreshes the owner so the settled
        /// state shows, then starts the countdown that startAutoClose skipped while the cover was
        /// moving.
        /// </summary>
        private void invokeFinishedMoving()
        {
            _device.isMoving = false;
            _owner.Base.onUpdate();
            startAutoClose();
        }

        /// <summary>
        /// The open, opening, closing and closed events are added together once, guarded by ONOPEN.
        /// ONSTOP is removed and re-added on every call according to hasStop and, unlike the
        /// others, does not depend on hasEvents.
        /// </summary>
        public void establishEvents()
        {
            //THIS VALUE NEEDS TO BE CHECKED ANY TIME EVENTS ARE REBUILT
            _owner.beginEvents(_device, Constants.SOLNOTEC_LN_TRISTATE);
            if (!_owner.Events.ContainsKey(Constants.SOLNOTEC_GF_ONOPEN) &&
               _device.hasEvents)
            {
                _owner.Events[Constants.SOLNOTEC_GF_ONOPEN] = new SOLNOTECEvent(
                    _owner.Entity,
                    Constants.SOLNOTEC_GF_ONOPEN,
                    _device.coverType + Constants.SOLNOTEC_EV_OPEN,
                    true
                );
                _owner.Events[Constants.SOLNOTEC_GF_ONOPENING] = new SOLNOTECEvent(
                    _owner.Entity,
                    Constants.SOLNOTEC_GF_ONOPENING,
                    _device.coverType + Constants.SOLNOTEC_EV_OPENING,
                    true
                );
                _owner.Events[Constants.SOLNOTEC_GF_ONCLOSING] = new SOLNOTECEvent(
                    _owner.Entity,
                    Constants.SOLNOTEC_GF_ONCLOSING,
                    _device.coverType + Constants.SOLNOTEC_EV_CLOSING,
                    true
                );
                _owner.Events[Constants.SOLNOTEC_GF_ONCLOSED] = new SOLNOTECEvent(
                    _owner.Entity,
                    Constants.SOLNOTEC_GF_ONCLOSED,
                    _device.coverType + Constants.SOLNOTEC_EV_CLOSED,
                    true
                );
            }

            SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, Constants.SOLNOTEC_GF_ONSTOP);
            if (_device.hasStop)
            {
                _owner.Events[Constants.SOLNOTEC_GF_ONSTOP] = new SOLNOTECEvent(
                    _owner.Entity,
                    Constants.SOLNOTEC_GF_ONSTOP,
                    _device.coverType + Constants.SOLNOTEC_EV_STOP,
                    true
                );
            }
        }

        /// <summary>
        /// Reads the saved auto-close flag and caches it on the device, where startAutoClose,
        /// establishActions and updateUI read it.
        /// </summary>
        public bool handleHasAuto()
        {
            _device.hasAuto = _owner.nd.getBool(Constants.SOLNOTEC_GF_HASAUTOCLOSE);
            return _device.hasAuto;
        }

        /// <summary>
        /// Changes hasStop only when promptStop is true; then the saved flag or forceStop turns it
        /// on. Otherwise the existing device value is returned as it is.
        /// </summary>
        public bool handleHasStop()
        {
            if (_device.promptStop)
            {
                _device.hasStop = _owner.nd.getBool(Constants.SOLNOTEC_GF_HASSTOP) || _device.forceStop;
            }
            return _device.hasStop;
        }

        /// <summary>
        /// Caches the saved feedback-only flag. It selects the no-timer branch in handleState and
        /// the F actions in establishActions.
        /// </summary>
        public bool handleUseFeedbackOnly()
        {
            _device.useOnlyFeedback = _owner.nd.getBool(Constants.SOLNOTEC_GF_HASONLY);
            return _device.useOnlyFeedback;
        }

        /// <summary>
        /// Loads the saved position and tilt values, applies the owner's settings, then fires the
        /// event for the restored direction and starts polling.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                //intialize
                onConsole?.Invoke(Constants.SOLNOTEC_LN_HEADER + _device.Name + Constants.SOLNOTEC_LN_INITIALIZE);

                // Reads the value saved under FORCETRANSITION, the key that establishAttributes
                // registered and handleSetPosition saves, and shows it in the matching property.
                _position =
                    _owner.nd.getLong(Constants.SOLNOTEC_GF_FORCETRANSITION);
                ((SOLNOTECProperty<long>)_owner.Properties[Constants.SOLNOTEC_GF_FORCETRANSITION]).Value =
                    _position;

                // Same as above for tilt, under the SETPOSITIONFEEDBACK key that
                // handleSetTiltPosition saves.
                _tiltPosition =
                    _owner.nd.getLong(Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK);
                ((SOLNOTECProperty<long>)_owner.Properties[Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK]).Value =
                    _tiltPosition;

                // The owner's enable state, settings, auto-close, transition and state updates all
                // run before the event branch below reads isOn.
                _owner.Base.establishEnableDisableState();
                _owner.updateUISettings(_device);
                _owner.updateAutoClose(_device);
                _owner.updateTransition(_device);
                _owner.updateState(_device);

                // isOn true means closed, so on start-up the restored state is reported as closing
                // or opening, not as its settled event. Without events no event fires; polling
                // starts either way.
                if (_owner.Events.ContainsKey(Constants.SOLNOTEC_GF_ONCLOSING) &&
                    _device.hasEvents)
                {
                    if (_device.isOn)
                    {
                        _owner.Events[Constants.SOLNOTEC_GF_ONCLOSING].Trigger();
                    }
                    else
                    {
                        _owner.Events[Constants.SOLNOTEC_GF_ONOPENING].Trigger();
                    }
                }

                _owner.startPolling(_device);
            }
            catch (Exception ex)
            {
                onException?.Invoke(Constants.SOLNOTEC_LN_HEADER + _device.Name + Constants.SOLNOTEC_LN_INITIALIZE, ex);
            }
        }

        /// <summary>
        /// Writes the labels and icons that depend only on configuration, inside one batched update
        /// so the changes are grouped. Afterwards it sets isInitialized, which makes updateUI skip
        /// this step.
        /// </summary>
        public void updateUIInitialize()
        {
            //DEBUG
            onConsole?.Invoke(string.Format("{0}{1}: hasStop = [{2}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasStop));
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_CLOSEFEEDBACK]).Value =
                    _device.iconClose;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_CLOSETEXT]).Value =
                    _device.uiClose;

                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_STOPFEEDBACK]).Value =
                    _device.iconStop;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_STOPTEXT]).Value =
                    _device.uiStop;

                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_OPENFEEDBACK]).Value =
                    _device.iconOpen;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_OPENTEXT]).Value =
                    _device.uiOpen;

                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_TITLE]).Value =
                    _device.uiTitle;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_DEFAUTOCLOSE]).Value =
                    _device.isMinutes ? Constants.SOLNOTEC_GF_DEFAUTOHOUR : Constants.SOLNOTEC_GF_DEFAUTOMIN;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_AUTOCLOSETEXT]).Value =
                    _device.isMinutes ? _device.uiAutoMinutes : _device.uiAutoSeconds;
            }

            _owner.isInitialized = true;
        }
        /// <summary>
        /// Refreshes the state-dependent properties and fires the matching event. It does nothing
        /// while the owner has an error, is initializing or is unlicensed. While moving, the icon
        /// is NA and the name is the opening or closing text; otherwise both follow isOn. A
        /// disabled owner shows FEEDBACKDO with the ERR style.
        /// </summary>
        public void updateUI()
        {
            //DEBUG
            onConsole?.Invoke(string.Format("{0}{1}: _hasError = [{2}], initializing = [{3}], isLicensed = [{4}], isEnabled = [{5}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _owner.Base._hasError,
                _owner.initializing,
                _owner.isLicensed,
                _owner.isEnabled));

            if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed)
            { return; }

            if (!_owner.isInitialized)
            { updateUIInitialize(); }

            var icon = string.Empty;
            var name = string.Empty;

            if (_device.isMoving)
            {
                icon = Constants.SOLNOTEC_GF_NA;
                name = !_device.isOn ? _device.uiOpening : _device.uiClosing;
            }
            else
            {
                icon = !_device.isOn ? _device.iconOpen : _device.iconClose;
                name = !_device.isOn ? _device.uiOpenFeedback : _device.uiCloseFeedback;
            }

            // mode, not name, is written to NAME and NAMEFEEDBACK, so each refresh replaces any
            // countdown text that invokeAutoClose put there until its next tick.
            var mode = !_owner.isEnabled ? Constants.SOLNOTEC_GF_FEEDBACKDO : name;
            var style = !_owner.isEnabled ? Constants.SOLNOTEC_GF_ERR : string.Empty;

            //DEBUG
            onConsole?.Invoke(string.Format("{0}{1}: hasOpen = [{2}], hasStop = [{3}], hasClose = [{4}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasOpen,
                _device.hasStop,
                _device.hasClose));
            onConsole?.Invoke(string.Format("{0}{1}: hasOpenTilt = [{2}], hasStopTilt = [{3}], hasCloseTilt = [{4}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasOpenTilt,
                _device.hasStopTilt,
                _device.hasCloseTilt));
            onConsole?.Invoke(string.Format("{0}{1}: hasSetPosition = [{2}], hasSetTiltPosition = [{3}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasSetPosition,
                _device.hasSetTiltPosition));
            onConsole?.Invoke(string.Format("{0}{1}: hasAuto = [{2}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasAuto));
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                // setSections runs inside the same batch as the property writes, so all of them
                // are grouped together.
                _owner.Base.setSections();
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_MODE]).Value =
                    icon;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_MODEFEEDBACK]).Value =
                    style;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_NAME]).Value =
                    mode;
                ((SOLNOTECProperty<string>)_owner.Properties[Constants.SOLNOTEC_GF_NAMEFEEDBACK]).Value =
                    mode;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_OPENASSET]).Value =
                    _device.isOn && !_device.isMoving;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_CLOSEASSET]).Value =
                    !_device.isOn && !_device.isMoving;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWCLOSED]).Value =
                    _device.isOn && !_device.isMoving;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SETCLOSEASSET]).Value =
                    _device.hasAuto && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWSETPOSITION]).Value =
                    _device.hasSetPosition && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWOPENTILT]).Value =
                    _device.hasOpenTilt && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWCLOSETILT]).Value =
                    _device.hasCloseTilt && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWSTOPTILT]).Value =
                    _device.hasStopTilt && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWSETTILT]).Value =
                    _device.hasSetTiltPosition && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWCLOSE]).Value =
                    _device.hasClose && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWOPEN]).Value =
                    _device.hasOpen && _owner.Base.showControls;
                ((SOLNOTECProperty<bool>)_owner.Properties[Constants.SOLNOTEC_GF_SHOWSTOP]).Value =
                    _device.hasStop && _owner.Base.showControls;
            }

            //DEBUG
            onConsole?.Invoke(string.Format("{0}{1}: hasEvents = [{2}], isMoving = [{3}], isOn = [{4}], lastTrigger = [{5}]",
                Constants.SOLNOTEC_LN_TRISTATE,
                _device.Name,
                _device.hasEvents,
                _device.isMoving,
                _device.isOn,
                _device.lastTrigger));
            // The guard checks ONCLOSED alone; establishEvents adds the other three events with
            // it.
            if (!_owner.Events.ContainsKey(Constants.SOLNOTEC_GF_ONCLOSED) ||
                !_device.hasEvents)
            { return; }

            // lastTrigger records the last event fired (1 closing, 2 opening, 3 closed, 4 open),
            // so repeated calls in the same state fire nothing new. For example, during a close
            // with a transition, the first updateUI fires ONCLOSING and sets 1. A call after
            // invokeFinishedMoving sees isMoving false, fires ONCLOSED and sets 3.
            if (_device.isMoving)
            {
                if (_device.isOn)
                {
                    if (_device.lastTrigger != 1)
                    { _owner.Events[Constants.SOLNOTEC_GF_ONCLOSING].Trigger(); }
                    _device.lastTrigger = 1;
                }
                else
                {
                    if (_device.lastTrigger != 2)
                    { _owner.Events[Constants.SOLNOTEC_GF_ONOPENING].Trigger(); }
                    _device.lastTrigger = 2;
                }
            }
            else
            {
                if (_device.isOn)
                {
                    if (_device.lastTrigger != 3)
                    { _owner.Events[Constants.SOLNOTEC_GF_ONCLOSED].Trigger(); }
                    _device.lastTrigger = 3;
                }
                else
                {
                    if (_device.lastTrigger != 4)
                    { _owner.Events[Constants.SOLNOTEC_GF_ONOPEN].Trigger(); }
                    _device.lastTrigger = 4;
                }
            }
        }
        /// <summary>
        /// handleOpen passes false, which opens under isOn-means-closed. handleClose passes true.
        /// The UI handlers below use the same mapping.
        /// </summary>
        private void handleOpen(string asset, IDictionary<string, DriverEntityValue> items)
        {
            handleState(false, 0, false);
        }
        private void handleClose(string asset, IDictionary<string, DriverEntityValue> items)
        {
            handleState(true, 0, false);
        }
        private void handleToggle(string asset, IDictionary<string, DriverEntityValue> items)
        {
            // Toggle flips isOn. During a move, handleState drops it.
            handleState(!_device.isOn, 0, false);
        }
        private void handleStop(string asset, IDictionary<string, DriverEntityValue> items)
        {
            // Bound only when hasStop was true as establishActions ran.
            forceStateChange();
        }
        private void handleFakeOpen(string asset, IDictionary<string, DriverEntityValue> items)
        {
            // callAuto true makes feedback-only mode save and refresh. Outside that mode it has no
            // effect.
            handleState(false, 0, true);
        }
        private void handleFakeClose(string asset, IDictionary<string, DriverEntityValue> items)
        {
            handleState(true, 0, true);
        }
        /// <summary>
        /// Stores the new auto-close time on the device, shows it in AUTOCLOSE and saves it. It
        /// does not move the cover.
        /// </summary>
        private void handleSetAutoClose(string asset, IDictionary<string, DriverEntityValue> items)
        {
            _device.autoClose = SOLNOTECAction.getLong(items, Constants.SOLNOTEC_JOIN_VALUE);
            ((SOLNOTECProperty<long>)_owner.Properties[Constants.SOLNOTEC_GF_AUTOCLOSE]).Value = _device.autoClose;
            _owner.nd.updateSaveAutoClose(_device.autoClose);
        }
        /// <summary>
        /// The value is read from the minutes or seconds field to match isMinutes, and the cover
        /// then opens with it as the timeout, so the countdown closes it again.
        /// </summary>
        private void handleAutoClose(string asset, IDictionary<string, DriverEntityValue> items)
        {
            long time = SOLNOTECAction.getLong(items, _device.isMinutes ?
                Constants.SOLNOTEC_JOIN_MINUTES :
                Constants.SOLNOTEC_JOIN_SECONDS);

            handleState(false, time, false);
        }
        private void handleUIOpen(string asset, IDictionary<string, DriverEntityValue> items)
        {
            handleState(false, 0, false);
        }
        private void handleUIClose(string asset, IDictionary<string, DriverEntityValue> items)
        {
            handleState(true, 0, false);
        }
        private void handleUIToggle(string asset, IDictionary<string, DriverEntityValue> items)
        {
            // When stop is available, toggling during a move stops the cover instead of reversing
            // it. Without stop, the move has to finish first, since handleState ignores commands
            // while moving.
            if (_device.hasStop && _device.isMoving)
            {
                forceStateChange();
                return;
            }
            handleState(!_device.isOn, 0, false);
        }
        private void handleUIStop(string asset, IDictionary<string, DriverEntityValue> items)
        {
            forceStateChange();
        }
        private void handleUISetClose(string asset, IDictionary<string, DriverEntityValue> items)
        {
            // Opens with the stored autoClose as the timeout, the value set by the SETAUTOCLOSE
            // handlers.
            handleState(false, _device.autoClose, false);
        }
        /// <summary>
        /// Same steps as handleSetAutoClose, plus the owner's timerStart. It is the handler
        /// registered last under SETAUTOCLOSE in establishActions.
        /// </summary>
        private void handleSetAutoClose2(string asset, IDictionary<string, DriverEntityValue> items)
        {
            _device.autoClose = SOLNOTECAction.getLong(items, Constants.SOLNOTEC_JOIN_VALUE);
            ((SOLNOTECProperty<long>)_owner.Properties[Constants.SOLNOTEC_GF_AUTOCLOSE]).Value = _device.autoClose;
            _owner.nd.updateSaveAutoClose(_device.autoClose);
            _owner.Base.timerStart();
        }
        /// <summary>
        /// Stores the requested position, shows it in the FORCETRANSITION property, and saves it as
        /// text built with JN_MSGN. It then commands the device with the value cast to int and
        /// restarts the owner's timer. The property's declared range is 0 to 100, which fits in an
        /// int, and handleInitialization reads the saved value back.
        /// </summary>
        private void handleSetPosition(string asset, IDictionary<string, DriverEntityValue> items)
        {
            _position = SOLNOTECAction.getLong(items, Constants.SOLNOTEC_JOIN_VALUE);
            ((SOLNOTECProperty<long>)_owner.Properties[Constants.SOLNOTEC_GF_FORCETRANSITION]).Value = _position;
            CPLLCIO.SaveValue(_owner.ConfigurationController,
                Constants.SOLNOTEC_GF_FORCETRANSITION,
                string.Format(Constants.SOLNOTEC_JN_MSGN,
                _position));
            _device.setPosition((int)_position);
            _owner.Base.timerStart();
        }
        /// <summary>
        /// Same sequence for tilt, using SETPOSITIONFEEDBACK for the property and the saved key.
        /// handleInitialization restores it into _tiltPosition.
        /// </summary>
        private void handleSetTiltPosition(string asset, IDictionary<string, DriverEntityValue> items)
        {
            _tiltPosition = SOLNOTECAction.getLong(items, Constants.SOLNOTEC_JOIN_VALUE);
            ((SOLNOTECProperty<long>)_owner.Properties[Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK]).Value = _tiltPosition;
            CPLLCIO.SaveValue(_owner.ConfigurationController,
                Constants.SOLNOTEC_GF_SETPOSITIONFEEDBACK,
                string.Format(Constants.SOLNOTEC_JN_MSGN,
                _tiltPosition));
            _device.setTiltPosition((int)_tiltPosition);
            _owner.Base.timerStart();
        }
    }
}
