/*
 * Drives a three-button open, stop and close cover control. It wraps the Open, Stop and Close
 * button definitions in button objects with consecutive ids, reacts to their presses, and
 * publishes icon, label and feedback properties for the owner. Presses and actions pass through
 * pressState or handleToggle into the private setState. That method either accepts the value as
 * device feedback or starts a transition timer that marks the control as moving until
 * activateUITimer, a stop or new feedback ends it. Value, isMoving and isWaiting are the shared
 * state that getIcon, getFB and updateUI read. The trigger methods fire owner events only when
 * their step changes, and they stay silent until establishEvents has run.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

using Newtonsoft.Json;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Value false shows the Open button's texts and icon, and true shows the Close button's.
    /// Pressing Open requests false and pressing Close requests true.
    /// </summary>
    public class CPLLCSDKExtensionUIOCS : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Matches the three consecutive button ids (id, id + 1, id + 2) that the constructor hands
        /// out.
        /// </summary>
        public const int totalIDs = 3;
        public Action onStateChanged;
        public Action onButtonPressed;
        public Action onStopButtonPressed;
        public Action onTransitionStarted;
        public Action onTransitionStopped;
        /// <summary>
        /// The stopped-closing event fires when a stop or timer end finds Value true, and
        /// stopped-opening when it finds false. The feedback path in setState follows the same
        /// split.
        /// </summary>
        public Action onTransitionStoppedClosing;
        public Action onTransitionStoppedOpening;

        private bool edited = false;
        private string controlName;
        private CPLLCSDKUIXButton _open;
        private CPLLCSDKUIXButton _close;
        private CPLLCSDKUIXButton _stop;

        private bool alwaysTrigger = false;
        private string _ioOnOffSave;
        /// <summary>
        /// Persisted as "on" for true and "off" for anything else.
        /// </summary>
        private bool _value;
        /// <summary>
        /// Set by a manual request when useOnlyFeedback is on, and cleared only by feedback. While
        /// it is set, getIcon shows "wait" and getFB shows Pending text.
        /// </summary>
        private bool _waiting;
        /// <summary>
        /// True from startUITimer until the timer elapses, Stop is pressed, or feedback or the
        /// public setState clears it. The private setState rejects non-feedback requests while it
        /// is set.
        /// </summary>
        private bool _moving;

        private CPLLCSDKExtensionUIButton _buttonOpen;
        private CPLLCSDKExtensionUIButton _buttonStop;
        private CPLLCSDKExtensionUIButton _buttonClose;

        /// <summary>
        /// Only one transition timer exists at a time, because every path that starts or ends a
        /// move disposes the previous timer first.
        /// </summary>
        private SOLNOTECTimer _uiTimer;

        /// <summary>
        /// Both event names are built from the original id, before the constructor increments
        /// buttonId.
        /// </summary>
        private string _openEvent;
        private string _closeEvent;

        /// <summary>
        /// Last trigger step: 1 opening, 2 stopped, 3 closing, 4 open. It stays 0 until the first
        /// trigger runs.
        /// </summary>
        private int step;
        /// <summary>
        /// False until establishEvents finishes, and no trigger method fires an event while it is
        /// false.
        /// </summary>
        private bool stepProcessed;
        /// <summary>
        /// Buttons get ids id, id + 1 and id + 2 for Open, Stop and Close, and buttonId is left at
        /// id + 2. Attribute keys built later from buttonId therefore use the last id, while the
        /// event names and ioOnOffSave use the first. Example: id 10 gives the events
        /// device-10-opening and device-10-closing, but the save key device-12TextName.
        /// </summary>
        public CPLLCSDKExtensionUIOCS(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, int id, bool isList = false, bool alwaysTrigger = false)
        {
            //Assign Variables
            this.owner = owner;
            this.device = device;
            this.buttonId = id;

            //Get Control Type
            setControlName(this.device.coverType);

            //Get Buttons
            this.Open = open;
            this.Close = close;
            this.Stop = stop;

            this.alwaysTrigger = alwaysTrigger;

            //Check IO Save Type
            this.isList = isList;

            //Hookup Save IO
            this.ioOnOffSave = $"~device-{this.buttonId}OnOffState~";
            _openEvent = $"device-{this.buttonId}-opening";
            _closeEvent = $"device-{this.buttonId}-closing";

            //Create Buttons
            setButtonOpen(new CPLLCSDKExtensionUIButton(this.owner, this.device, this.Open, this.buttonId));
            // Pre-increment, so Stop gets id + 1 and buttonId now holds that value.
            setButtonStop(new CPLLCSDKExtensionUIButton(this.owner, this.device, this.Stop, ++this.buttonId));
            setButtonClose(new CPLLCSDKExtensionUIButton(this.owner, this.device, this.Close, ++this.buttonId));
        }

        #region GETTER SETTER FUNCTIONS
        private bool getEdited() { return edited; }
        private void setEdited(bool b) { edited = b; }
        private string getControlName() { return controlName; }
        private void setControlName(string b) { controlName = b; }

        //Buttons
        public CPLLCSDKUIXButton Open { get { return _open; } set { _open = value; } }
        public CPLLCSDKUIXButton Close { get { return _close; } set { _close = value; } }
        public CPLLCSDKUIXButton Stop { get { return _stop; } set { _stop = value; } }

        private bool getAlwaysTrigger() { return alwaysTrigger; }
        private void setAlwaysTrigger(bool b) { alwaysTrigger = b; }

        //Save IO
        public string ioOnOffSave { get { return _ioOnOffSave; } set { _ioOnOffSave = value; } }
        public bool Value { get { return _value; } set { _value = value; } }
        public bool isWaiting { get { return _waiting; } set { _waiting = value; } }
        public bool isMoving { get { return _moving; } set { _moving = value; } }

        private CPLLCSDKExtensionUIButton getButtonOpen() { return _buttonOpen; }
        private void setButtonOpen(CPLLCSDKExtensionUIButton b) { _buttonOpen = b; }

        private CPLLCSDKExtensionUIButton getButtonStop() { return _buttonStop; }
        private void setButtonStop(CPLLCSDKExtensionUIButton b) { _buttonStop = b; }

        private CPLLCSDKExtensionUIButton getButtonClose() { return _buttonClose; }
        private void setButtonClose(CPLLCSDKExtensionUIButton b) { _buttonClose = b; }

        private SOLNOTECTimer getUITimer() { return _uiTimer; }
        private void setUITimer(SOLNOTECTimer b) { _uiTimer = b; }

        private string getEventOpen() { return _openEvent; }
        private void setEventOpen(string b) { _openEvent = b; }

        private string getEventClose() { return _closeEvent; }
        private void setEventClose(string b) { _closeEvent = b; }
        #endregion

        #region INITIALIZE
        //Get Label
        public string getLabel()
        {
            // Value false returns Open's uiText and true returns Close's. updateUI sets the label
            // from getFB, not from this method.
            if (!Value)
                return this.Open.uiText;
            else
                return this.Close.uiText;
        }

        //Get Icon
        public string getIcon()
        {
            // Moving or waiting forces the "wait" icon whatever Value is.
            if (isMoving || isWaiting)
                return "wait";
            else if (!Value)
                return this.Open.icon;
            else
                return this.Close.icon;
        }

        //Get Feedback
        public string getFB()
        {
            // Waiting text takes the opposite side's feedback from the non-waiting case. Example:
            // with Value false and waiting, it returns "Pending " + Close.uiFeedback + "...".
            if (isMoving)
            {
                // During a manual move this still reads the old Value, because setState updates
                // the UI before saving the new state. Moving from false toward true therefore
                // shows Open.uiMoving.
                if (!Value)
                    return Open.uiMoving;
                else
                    return Close.uiMoving;
            }
            else if (isWaiting)
                return "Pending " + (Value ? Open.uiFeedback : Close.uiFeedback) + "...";
            else if (!Value)
                return Open.uiFeedback;
            else
                return Close.uiFeedback;
        }

        //Get Text
        public bool State()
        {
            // The net result is true only when the control is not moving and Value is true. A
            // moving control reports false either way.
            bool b = !isMoving;

            //If its not moving, then alter the state to be closed. Other UIs only trigger state when not closed
            if (!isMoving && !Value)
                b = false;

            return b;
        }
        #endregion

        #region DISPOSE
        /// <summary>
        /// The null-conditional calls let Dispose run even if the timer was never started.
        /// </summary>
        public override void Dispose()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: Dispose\n");
            getUITimer()?.Dispose();
            getButtonOpen()?.Dispose();
            getButtonStop()?.Dispose();
            getButtonClose()?.Dispose();
        }
        #endregion

        #region LINK
        /// <summary>
        /// Handlers are added with +=, so each call subscribes again, and a later press would then
        /// run its handler once per Link call. Console forwarding is wired only when testing, while
        /// exception and press handlers are always wired. If one button throws, the buttons linked
        /// before it stay linked and the error goes to onException.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            try
            {
                this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: LINK [TESTING-{isTesting}]\n");

                //Assign Button Link
                if (isTesting)
                    getButtonOpen().onConsole += this.onConsole;
                getButtonOpen().onException += this.onException;
                getButtonOpen().onButtonPressed += this.buttonOpen;

                if (isTesting)
                    getButtonClose().onConsole += this.onConsole;
                getButtonClose().onException += this.onException;
                getButtonClose().onButtonPressed += this.buttonClose;

                if (isTesting)
                    getButtonStop().onConsole += this.onConsole;
                getButtonStop().onException += this.onException;
                getButtonStop().onButtonPressed += this.buttonStop;
            }
            catch (Exception e)
            {
                this.onException?.Invoke("___CONTROL___ERROR, Link", e);
            }
        }
        #endregion

        /// <summary>
        /// Ends a move at once. It chooses the stopped-closing or stopped-opening event from Value
        /// before resetting it, then reruns setState with editState true so no new timer starts.
        /// That path calls triggerStopped, and it saves false unless useOnlyFeedback is set.
        /// </summary>
        private void stopUITimer()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: buttonStop\n");
            getUITimer()?.Dispose();
            isMoving = false;
            this.onStopButtonPressed?.Invoke();

            if (Value)
                this.onTransitionStoppedClosing?.Invoke();
            else
                this.onTransitionStoppedOpening?.Invoke();

            // Forced to false whatever the direction of travel, so a stop always settles on the
            // Open-labelled state.
            this.Value = false;
            setState(this.Value, false, true);
        }
        #region BUTTON FUNCTIONS
        /// <summary>
        /// When Stop.active is set, a press during a move goes down the feedback path with false.
        /// That clears moving and waiting, saves false and fires triggerStopped. Without
        /// Stop.active, presses during a move are dropped. When the control is idle, the press
        /// requests the opposite of Value as a manual change.
        /// </summary>
        public void handleToggle()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: handleToggle[{Value}][{isMoving}][{Stop.active}][{owner.isEnabled}]\n");

            //If Disabled or Unlicensed then leave
            if (!owner.isEnabled || !owner.isLicensed)
                return;

            //If it can reverse on press
            if (Stop.active)
            {
                //If If was MOVING and doesn't have priority, then don't follow button press
                if (isMoving)
                {
                    // isFeedback must be true here, because the private setState rejects
                    // non-feedback calls while isMoving is set.
                    setState(false, true, false);
                    return;
                }

                //Else If its not MOVING, follow button press as normal
            }
            else
            {
                //If Stop isn't active and MOVING, EXIT
                if (isMoving)
                    return;
            }

            //Button Pressed
            this.onButtonPressed?.Invoke();

            setState(!this.Value, false, false);
        }

        //Set OPEN/CLOSE State w/o UNI Click
        public void setState(bool state, bool isFeedback = false)
        {
            // Clearing the timer and isMoving first lets this entry point override a move in
            // progress, which the private setState would otherwise reject. With isFeedback false
            // it starts a fresh manual request, which may start a new timer.
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:setInitialState[{state}][{isFeedback}]\n");

            //If it was moving before, stop moving
            getUITimer()?.Dispose();
            isMoving = false;

            setState(state, isFeedback, false);
        }

        //Set OPEN/CLOSE State from a button press
        private void pressState(bool state, bool isFeedback)
        {
            // This path checks neither Stop.active nor isMoving itself, so onButtonPressed fires
            // even when setState then drops the request because a move is running or the owner is
            // disabled.
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:pressState[{state}][{isFeedback}]\n");

            //Button Pressed
            this.onButtonPressed?.Invoke();

            setState(state, isFeedback, false);
        }

        //Set OPEN/CLOSE State
        private void setState(bool state, bool isFeedback, bool editState)
        {
            try
            {
                // With isFeedback true, state is taken as confirmed: waiting and moving are
                // cleared, and the state is saved and shown. Otherwise state is a request: a timer
                // may start, and the value is saved only when useOnlyFeedback is off. In
                // feedback-only mode, Value therefore keeps the old state until feedback arrives.
                this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:setState[STATE-{state}][MOVING-{isMoving}][FEEDBACK-{isFeedback}][USE FEEDBACK-{device.useOnlyFeedback}][EDIT STATE-{editState}]\n");

                if (!owner.isEnabled || !owner.isLicensed)
                    return;

                //If MOVING and its not a FEEDBACK, EXIT
                if (isMoving && !isFeedback)
                    return;

                //Stop ReversingTimer
                getUITimer()?.Dispose();

                //Wait till batches are Send so
                using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    //Stop Moving
                    if (isFeedback)
                    {
                        this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:setState[{state}]:FEEDBACK\n");
                        isWaiting = false;
                        isMoving = false;

                        // Saved before updateUI, so the properties show the confirmed state.
                        saveState(state);
                        updateUI();

                        this.onStateChanged?.Invoke();

                        // Feedback true fires triggerOpen, which fires the Close button's event,
                        // plus stopped-closing. Feedback false fires triggerStopped, which fires
                        // the Open button's event, plus stopped-opening.
                        if (state)
                        {
                            triggerOpen();
                            this.onTransitionStoppedClosing?.Invoke();
                        }
                        else
                        {
                            triggerStopped();
                            this.onTransitionStoppedOpening?.Invoke();
                        }
                    }

                    //If no Feedback, send manual feedback
                    else
                    {
                        this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:setState[{state}]:MANUAL: isMoving[{isMoving}], useOnlyFeedback[{device.useOnlyFeedback}], editState[{editState}]\n");

                        //If we're already moving, don't matter
                        if (isMoving)
                            return;

                        //If useOnlyFeedback is ON, then wait for Feedback
                        isWaiting = device.useOnlyFeedback;

                        // editState true, used after a timer end or a stop, skips the timer so the
                        // state settles immediately.
                        if (!editState)
                            startUITimer(state);

                        // Runs before saveState. Example: Value is false and Close is pressed
                        // (state true) with a non-zero transitionClose. isMoving becomes true, the
                        // icon is "wait", the feedback is Open.uiMoving, the Stop button gets its
                        // moving flag and triggerOpening fires. Value is then saved as true.
                        updateUI();

                        this.onStateChanged?.Invoke();

                        if (isMoving)
                            this.onTransitionStarted?.Invoke();

                        // The trigger depends on the requested state and on whether a timer
                        // started. True gives opening (step 1) or open (step 4), and false gives
                        // closing (step 3) or stopped (step 2).
                        if (state)
                        {
                            if (isMoving)
                                triggerOpening();
                            else
                                triggerOpen();
                        }
                        else
                        {
                            if (isMoving)
                                triggerClosing();
                            else
                                triggerStopped();
                        }

                        //If you dont depend on Feedback (Manual), UPDATE Save IO
                        if (!device.useOnlyFeedback)
                            saveState(state);
                    }
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"___CONTROL___[{getControlName()}]:ERROR, setState", e);
            }
        }

        /// <summary>
        /// Persists under TEXT_controlName, which is built from the final buttonId and is the key
        /// retrieveAttributes reads.
        /// </summary>
        private void saveState(bool state)
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:setState: saveState[{state}]\n");

            Value = state;
            CPLLCIO.SaveValue(owner.Base.ConfigurationController, TEXT_controlName, Value ? "on" : "off");
        }
        #endregion
        private int savedStep
        {
            get
            {
                return step;
            }
            set
            {
                step = value;
            }
        }
        #region TRIGGER EVENTS

        /// <summary>
        /// Each trigger fires only when the step changes and events exist. The step is recorded
        /// even when firing is suppressed, so a step recorded before establishEvents stays silent
        /// if it repeats afterward.
        /// </summary>
        private void triggerOpening()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: triggerOpening\n");

            // Fires the event stored under _closeEvent (device-{id}-closing).
            if (savedStep != 1 && setInitalStateEditFree)
                owner.Events[getEventClose()].Trigger();

            savedStep = 1;
        }

        private void triggerStopped()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: triggerStopped\n");

            // Fires the Open button's own event.
            if (savedStep != 2 && setInitalStateEditFree)
                getButtonOpen().triggerEvent();

            savedStep = 2;
        }

        private void triggerClosing()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: triggerClosing\n");

            // Fires the event stored under _openEvent (device-{id}-opening).
            if (savedStep != 3 && setInitalStateEditFree)
                owner.Events[getEventOpen()].Trigger();

            savedStep = 3;
        }

        private void triggerOpen()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: triggerOpen\n");

            // Fires the Close button's own event.
            if (savedStep != 4 && setInitalStateEditFree)
                getButtonClose().triggerEvent();

            savedStep = 4;
        }

        #endregion
        #region TIMER
        /// <summary>
        /// No move starts if the device does not implement ICPLLCTransition or the chosen length is
        /// 0. In that case isMoving stays false and setState treats the request as immediate. A
        /// requested state of true uses transitionClose, and false uses transitionOpen.
        /// </summary>
        private void startUITimer(bool state)
        {
            //Check for transition. If it doesn't have one, END
            ICPLLCTransition coverState = device as ICPLLCTransition;
            if (coverState == null)
                return;

            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:startUITimer[STATE-{state}][CLOSE-{coverState.transitionClose}][OPEN-{coverState.transitionOpen}]\n");
            long length = state ? coverState.transitionClose : coverState.transitionOpen;//If there's not return time, then END
            if (length == 0)
                return;

            //Start Return Timer
            getUITimer()?.Dispose();
            // activateUITimer is the elapsed callback, and the duration is the transition length
            // cast to int.
            setUITimer(new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(activateUITimer), (int)length, false, false));

            isMoving = true;
        }

        /// <summary>
        /// Ends a timed move and fires the transition-stopped events for the Value now stored. In
        /// feedback-only mode, while still waiting, it only refreshes the UI so the Pending text
        /// stays until feedback arrives. Otherwise it reruns setState with editState true and the
        /// current Value. That fires the final open or stopped trigger without starting another
        /// timer.
        /// </summary>
        private void activateUITimer()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:activateUITimer[{this.device.useOnlyFeedback}]\n");
            this.onTransitionStopped?.Invoke();

            //Stop Return Timer
            getUITimer()?.Dispose();
            isMoving = false;

            if (Value)
                this.onTransitionStoppedClosing?.Invoke();
            else
                this.onTransitionStoppedOpening?.Invoke();

            this.onStateChanged?.Invoke();

            //Wait till batches are Send so
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                if (device.useOnlyFeedback && isWaiting)
                    //Thats It
                    updateUI();
                else
                    //Wait Till Timer is over and send the Events
                    setState(this.Value, false, true);
            }
        }
        #endregion

        #region PROPERTIES
        public override void establishProperties()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:establishProperties\n");

            getButtonClose().establishProperties();
            getButtonStop().establishProperties();
            getButtonOpen().establishProperties();
        }
        #endregion

        #region ATTRIBUTES
        //Determines whether to prompt for a custom name or use the default ui title your entered in bridging builder
        private string promptFieldsID { get { return string.Format("device-{0}-promptFields", buttonId); } }

        //Set Text Status
        private string TEXT_controlName { get { return string.Format("device-{0}TextName", buttonId); } }

        //Determines if you want to ever confirm stop before it makes the device stop
        private string promptStopID { get { return string.Format("device-{0}-promptStop", buttonId); } }

        //Button Attribute Keys
        private string iconID(string b) { return string.Format("device-{0}Icon_{1}", buttonId, b); }
        /// <summary>
        /// Example with buttonId 12: uiTextID("Open") gives "device-12UIText_Open". The other key
        /// helpers follow the same pattern.
        /// </summary>
        private string uiTextID(string b) { return string.Format("device-{0}UIText_{1}", buttonId, b); }
        private string feedbackID(string b) { return string.Format("device-{0}FB_{1}", buttonId, b); }
        private string movingID(string b) { return string.Format("device-{0}Moving_{1}", buttonId, b); }

        //Create Attributes
        public override void establishAttributes()
        {
            // The saved state defaults to "off", and the stop prompt defaults to
            // device.promptStop. The title field (non-list mode only) and the eight per-button
            // fields are added only when promptFields is set, and each defaults to the button's
            // current value.
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:establishAttributes[PROMPT FIELD-{device.promptFields}]\n");

            //Button Type Text
            owner.nd.addData<string>(TEXT_controlName, "off");

            //Stop button status
            owner.nd.addBoolean(promptStopID, "Prompt for Stop", "Device will stop if you double tap.", device.promptStop, true, false);

            if (!device.promptFields)
                return;

            //Type Name
            if (!isList)
            {
                string uiTitle = CPLLCIO.checkTranslation(device.uiTitle);
                this.onConsole?.Invoke($"___CONTROL___[{deviceType}]:create Attribute[UI TITLE-{device.uiTitle}]: TRANSLATION-{uiTitle}");
                owner.nd.addString(promptFieldsID, "Custom UI Button Name", "UI Button name for your device", uiTitle, true, false);
            }

            //Close Button Attributes
            owner.nd.addString(iconID("Close"), deviceType + "_" + Close.uiText + " Icon", "Enter UI Icon filename including extension for " + Close.uiText, Close.icon, true, false);
            owner.nd.addString(uiTextID("Close"), deviceType + "_" + Close.uiText + " UI Text", "Enter UI " + Close.uiText + " Text", Close.uiText, true, false);
            owner.nd.addString(feedbackID("Close"), deviceType + "_" + Close.uiText + " UI FB Text", "Enter UI Feedback Text (IE. Closed) for " + Close.uiText, Close.uiFeedback, true, false);
            // Close.uiMoving is what getFB shows while moving with Value still true, that is, on
            // the way to false, whose label is Open's.
            owner.nd.addString(movingID("Close"), deviceType + "_" + Close.uiText + " > " + Open.uiText, "Enter UI Text while moving to " + Open.uiText, Close.uiMoving, true, false);

            //Open Button Attributes
            owner.nd.addString(iconID("Open"), deviceType + "_" + Open.uiText + " Icon", "Enter UI Icon filename including extension for " + Open.uiText, Open.icon, true, false);
            owner.nd.addString(uiTextID("Open"), deviceType + "_" + Open.uiText + " UI Text", "Enter UI " + Open.uiText + " Text", Open.uiText, true, false);
            owner.nd.addString(feedbackID("Open"), deviceType + "_" + Open.uiText + " UI FB Text", "Enter UI Feedback Text (IE. Opened) for " + Open.uiText, Open.uiFeedback, true, false);
            owner.nd.addString(movingID("Open"), deviceType + "_" + Open.uiText + " > " + Close.uiText, "Enter UI Text while moving to " + Close.uiText, Open.uiMoving, true, false);
        }

        //Retrieve Attributes
        public override void retrieveAttributes()
        {
            // Any stored text other than "on" reads as false.
            Value = (owner.nd.getString(TEXT_controlName) == "on");

            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:retrieveAttributes[VALUE-{Value}]\n");

            // Stop.active comes from the Prompt for Stop setting. It decides whether a toggle
            // during a move stops the move in handleToggle, and it supplies the Stop button's
            // first flag in updateUI.
            Stop.active = owner.nd.getBool(promptStopID);

            if (!device.promptFields)
                return;

            if (!isList)
            {
                // coverType changes here after controlName was captured in the constructor. Log
                // prefixes keep the old name, while labels built from coverType in
                // establishActions and establishEvents use the new title if those methods run
                // afterward.
                device.uiTitle = owner.nd.getString(promptFieldsID);
                device.coverType = device.uiTitle; //Since its single mode, we dont want to set up events with its uiButtonName
            }

            Close.icon = owner.nd.getString(iconID("Close"));
            Close.uiText = owner.nd.getString(uiTextID("Close"));
            Close.uiFeedback = owner.nd.getString(feedbackID("Close"));
            Close.uiMoving = owner.nd.getString(movingID("Close"));

            Open.icon = owner.nd.getString(iconID("Open"));
            Open.uiText = owner.nd.getString(uiTextID("Open"));
            Open.uiFeedback = owner.nd.getString(feedbackID("Open"));
            Open.uiMoving = owner.nd.getString(movingID("Open"));

            // text mirrors uiText for both buttons, so readers of text see the custom names.
            Close.text = Close.uiText;
            Open.text = Open.uiText;

            this.onConsole?.Invoke($"___CONTROL___[{deviceType}]: CLOSE TEXT[{Close.text}], OPEN TEXT[{Open.text}]\n");
        }
        #endregion


        #region ACTIONS
        /// <summary>
        /// Each button's actions get hasActions as their second flag. The toggle action, named from
        /// the final buttonId, exists only when hasActions is set. The shared
        /// "Owner-setInitialState" UI action is always hooked to actionUI.
        /// </summary>
        public override void establishActions()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:establishActions [HAS ACTIONS-{device.hasActions}][{this.controlName}]\n");

            getButtonClose().establishActions(false, device.hasActions, false);
            getButtonOpen().establishActions(false, device.hasActions, false);
            getButtonStop().establishActions(false, device.hasActions, false);

            if (device.hasActions)
            {
                string name = string.Format("device-{0}", buttonId);
                SOLNOTECAction action = SOLNOTECAction.SQ(owner, name, device.coverType + " Trigger");
                action.onExecuted += this.actionSQ;
            }

            SOLNOTECAction.UI(owner, "Owner-setInitialState").onExecuted += this.actionUI;
        }
        #endregion

        #region TIMER_TABLE
        private bool setInitalStateEditFree { get { return stepProcessed; } set { stepProcessed = value; } }
        #endregion

        #region EVENTS
        public override void establishEvents()
        {
            try
            {
                this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:establishEvents[{getEventOpen()},{getEventClose()}]\n");

                //Create Open Event with no parameters
                getButtonClose().establishEvents(false, true, false);

                SOLNOTECEvent.Remove(owner, getEventOpen());
                // Named as the opening event but labelled with Close.uiMoving. triggerClosing is
                // the method that fires it.
                owner.Events[getEventOpen()] = new SOLNOTECEvent(owner, getEventOpen(), device.coverType + " " + Close.uiMoving, true);

                //Create Close Event with no parameters
                getButtonStop().establishEvents(false, true, true);

                SOLNOTECEvent.Remove(owner, getEventClose());
                // triggerOpening fires this event, which is labelled with Open.uiMoving.
                owner.Events[getEventClose()] = new SOLNOTECEvent(owner, getEventClose(), device.coverType + " " + Open.uiMoving, true);

                //Create Button Event with no parameters
                getButtonOpen().establishEvents(false, true, false);

                // Set last, so triggers stay suppressed if any event creation above throws.
                this.setInitalStateEditFree = true;
            }
            catch (Exception e)
            {
                this.onException?.Invoke("___CONTROL___ERROR, establishEvents", e);
            }
        }
        #endregion

        #region UI
        /// <summary>
        /// Buttons are indented 3 past the group, in Open, Stop, Close order.
        /// </summary>
        public override string createUI(int indent)
        {
            //Start Group
            string feedback = CPLLCSDKUIX.uiButtonGroupBegin(indent);

            //Build Buttons
            feedback += getButtonOpen().createUI(indent + 3, true, true);
            feedback += getButtonStop().createUI(indent + 3, true, true);
            feedback += getButtonClose().createUI(indent + 3, true, true);

            //End Group
            feedback += CPLLCSDKUIX.uiButtonGroupEnd(indent);
            return feedback;
        }

        /// <summary>
        /// Clears isMoving, then replays the stored Value as feedback through the public setState.
        /// That disposes any timer, saves the value again, refreshes the properties and fires
        /// triggerOpen or triggerStopped once events exist.
        /// </summary>
        public override void initializeUI()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:initializeUI\n");

            getButtonClose()?.initializeUI();
            getButtonStop()?.initializeUI();
            getButtonOpen()?.initializeUI();

            isMoving = false;
            setState(Value, true);
        }

        //ASSIGN CPLLCPROPERTIES
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            // Each button's first flag is its active setting. The second flag is true for Close
            // when idle with Value false, for Open when idle with Value true, and for Stop only
            // while moving.
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]:updateUI[State-{Value}][Moving-{isMoving}][Stop-{Stop.active}]\n");

            //UPDATE BUTTONS
            getButtonClose()?.updateUI(Close.active, !Value && !isMoving);
            getButtonStop()?.updateUI(Stop.active, isMoving);
            getButtonOpen()?.updateUI(Open.active, Value && !isMoving);

            if (!isList)
                owner.Properties[CONTROL.TYPE].Value = device.uiTitle;

            // Label and Feedback both take getFB. Type is set from uiTitle only in non-list mode.
            owner.Properties[CONTROL.ICON].Value = getIcon();
            owner.Properties[CONTROL.LABEL].Value = getFB();
            owner.Properties[CONTROL.FEEDBACK].Value = getFB();
        }
        #endregion

        #region EVENT FUNCTIONS
        /// <summary>
        /// Open requests false and Close requests true, matching getLabel, where false shows Open.
        /// </summary>
        private void buttonOpen()
        {
            //Called From button Press
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: buttonOpen\n");

            //Button Open Pressed
            pressState(false, false);
        }

        private void buttonClose()
        {
            //Called From button Press
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: buttonClose\n");

            //Button Closed Pressed
            pressState(true, false);
        }

        /// <summary>
        /// Runs stopUITimer even when nothing is moving, so Value is still forced to false and the
        /// stopped trigger path runs.
        /// </summary>
        private void buttonStop()
        {
            //Called From button Press
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: buttonStop\n");

            //Stop Button Pressed
            stopUITimer();
        }
        #endregion

        #region ACTION FUNCTIONS
        /// <summary>
        /// Goes straight to pressState, skipping the Stop.active reversal in handleToggle, so it is
        /// ignored while a move runs.
        /// </summary>
        private void actionSQ(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            //Action Triggered
            pressState(!Value, false);
        }

        /// <summary>
        /// While moving, this stops the move whether or not Stop.active is set. Otherwise
        /// handleToggle's rules apply.
        /// </summary>
        private void actionUI(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            //THIS IS TRIGGER FROM THE CONTROLLER
            this.onConsole?.Invoke($"___CONTROL___[{device.coverType}]: ACTION UI:[hasClick-{device.hasClick}][eatClick-{device.eatClick}]\n");

            //If it doesn't have a CLICK or it will EAT the CLICK
            if (!device.hasClick || device.eatClick)
                return;

            //If it was already moving, stop it
            if (isMoving)
            {
                stopUITimer();
                return;
            }

            handleToggle();
        }

        #endregion
    }
}
