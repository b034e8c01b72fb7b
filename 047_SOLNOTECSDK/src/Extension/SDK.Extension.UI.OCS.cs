/*
 * Drives a three-button open/close/stop cover control built on three CPLLCSDKExtensionUIButton
 * children: Enable wraps the Open button, Disable the Stop button and Toggle the Close button.
 * Button presses, the remote input action and the UpdateUI click action all end in the
 * three-argument toggle. That method either applies a confirmed state at once or starts a move
 * timer from the device's transition lengths, and Timer_Finished settles the move later. Value is
 * true on the Close side, is saved as "on" or "off" through CPLLCIO.SaveValue, and is read back by
 * retrieveAttributes. lastStateSet stops the same resting or moving event from firing twice in a
 * row, and no event fires until establishEvents has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Interfaces;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOCS : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Number of consecutive ids the constructor hands out: id for Enable, id+1 for Disable and
        /// id+2 for Toggle.
        /// </summary>
        public const int totalIDs = 3;
        public Action onStateChanged;
        /// <summary>
        /// handleToggle raises this after its own checks, but the two-argument toggle raises it
        /// before any check, so button and remote presses report even when toggle then ignores
        /// them.
        /// </summary>
        public Action onButtonPressed;
        public Action onStopButtonPressed;
        /// <summary>
        /// Raised only when toggle has actually started a move timer, not for instant switches.
        /// </summary>
        public Action onTransitionStarted;
        public Action onTransitionStopped;
        /// <summary>
        /// The two stopped events take their side from Value at the time: true reports Closing and
        /// false reports Opening, whether the move ended, was stopped or was confirmed by feedback.
        /// </summary>
        public Action onTransitionStoppedClosing;
        public Action onTransitionStoppedOpening;

        private bool m_coverCapable;
        private string m_coverType;

        private CPLLCSDKUIXButton m_Open;
        private CPLLCSDKUIXButton m_Close;
        private CPLLCSDKUIXButton m_Stop;

        private bool m_stopActive;
        private string m_ioOnOffSave;
        private bool m_Value;
        /// <summary>
        /// True while useOnlyFeedback is set and a requested change has not yet been confirmed
        /// through setState with isFeedback true.
        /// </summary>
        private bool m_isWaiting;
        /// <summary>
        /// Set only by startTimer once a timer exists; cleared by Timer_Finished, a stop, setState
        /// or confirmed feedback. While it is set, toggle refuses every request without isFeedback.
        /// </summary>
        private bool m_isMoving;
        private CPLLCSDKExtensionUIButton m_Enable;
        private CPLLCSDKExtensionUIButton m_Disable;
        private CPLLCSDKExtensionUIButton m_Toggle;
        private SOLNOTECTimer m_timer;
        private string m_eventNameOpening;
        private string m_eventNameClosing;

        /// <summary>
        /// Code of the last event sent: 1 closing, 2 Enable resting, 3 opening, 4 Disable resting.
        /// It starts at 0, so the first event always passes the repeat check.
        /// </summary>
        private int m_lastStateSet;

        /// <summary>
        /// Stays false until establishEvents has finished, which keeps the four event methods from
        /// indexing events before they are registered.
        /// </summary>
        private bool m_triggerEvents;

        public CPLLCSDKExtensionUIOCS(
            ICPLLCOwner owner,
            SOLNOTECBaseDevice device,
            CPLLCSDKUIXButton close,
            CPLLCSDKUIXButton open,
            CPLLCSDKUIXButton stop,
            int id,
            bool isList = false,
            bool alwaysTrigger = false)
        {
            this.owner(owner);
            this.device(device);

            // This copy is taken once. Later changes to device().coverType made by
            // retrieveAttributes do not reach it, and it only labels console and exception
            // messages.
            coverType(this.device().coverType);

            Open = open;
            Close = close;
            Stop = stop;
            stopActive(alwaysTrigger);

            this.isList(isList);
            this.idNumber(id);

            // These names use the original id before it is advanced below; for example, id 5 gives
            // "cpl_5", "cpl_5Opening" and "cpl_5Closing".
            ioOnOffSave = string.Format("cpl_{0}",
                this.idNumber());
            eventOpening = string.Format("cpl_{0}{1}",
                this.idNumber(),
                "Opening");
            eventClosing = string.Format("cpl_{0}{1}",
                this.idNumber(),
                "Closing");

            Enable = new CPLLCSDKExtensionUIButton(
                this.owner(),
                this.device(),
                Open,
                this.idNumber());

            // Advancing idNumber gives each child its own id. After the constructor it stays at
            // id+2, so every "P{n} - ..." key and the remote action name use id+2; for example, id
            // 5 gives "P7 - HasAdditionalFields".
            this.idNumber(this.idNumber() + 1);

            Disable = new CPLLCSDKExtensionUIButton(
                this.owner(),
                this.device(),
                Stop,
                this.idNumber());

            this.idNumber(this.idNumber() + 1);

            Toggle = new CPLLCSDKExtensionUIButton(
                this.owner(),
                this.device(),
                Close,
                this.idNumber());
        }

        #region Parameters

        private bool coverCapable()
        {
            return m_coverCapable;
        }

        private void coverCapable(bool b)
        {
            m_coverCapable = b;
        }

        private string coverType()
        {
            return m_coverType;
        }

        private void coverType(string b)
        {
            m_coverType = b;
        }

        public CPLLCSDKUIXButton Open
        {
            get
            {
                return m_Open;
            }
            set
            {
                m_Open = value;
            }
        }

        public CPLLCSDKUIXButton Close
        {
            get
            {
                return m_Close;
            }
            set
            {
                m_Close = value;
            }
        }

        public CPLLCSDKUIXButton Stop
        {
            get
            {
                return m_Stop;
            }
            set
            {
                m_Stop = value;
            }
        }

        private bool stopActive()
        {
            return m_stopActive;
        }

        private void stopActive(bool b)
        {
            m_stopActive = b;
        }

        public string ioOnOffSave
        {
            get
            {
                return m_ioOnOffSave;
            }
            set
            {
                m_ioOnOffSave = value;
            }
        }

        public bool Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }

        public bool isWaiting
        {
            get
            {
                return m_isWaiting;
            }
            set
            {
                m_isWaiting = value;
            }
        }

        public bool isMoving
        {
            get
            {
                return m_isMoving;
            }
            set
            {
                m_isMoving = value;
            }
        }

        private CPLLCSDKExtensionUIButton Enable
        {
            get
            {
                return m_Enable;
            }
            set
            {
                m_Enable = value;
            }
        }

        private CPLLCSDKExtensionUIButton Disable
        {
            get
            {
                return m_Disable;
            }
            set
            {
                m_Disable = value;
            }
        }

        private CPLLCSDKExtensionUIButton Toggle
        {
            get
            {
                return m_Toggle;
            }
            set
            {
                m_Toggle = value;
            }
        }

        private SOLNOTECTimer moveTimer
        {
            get
            {
                return m_timer;
            }
            set
            {
                m_timer = value;
            }
        }

        private string eventOpening
        {
            get
            {
                return m_eventNameOpening;
            }
            set
            {
                m_eventNameOpening = value;
            }
        }

        private string eventClosing
        {
            get
            {
                return m_eventNameClosing;
            }
            set
            {
                m_eventNameClosing = value;
            }
        }

        #endregion Parameters

        /// <summary>
        /// Value false shows the Open button's text and Value true the Close button's text.
        /// </summary>
        public string getLabel()
        {
            if (!Value)
            {
                return Open.uiText;
            }
            else
            {
                return Close.uiText;
            }
        }

        /// <summary>
        /// The fixed "waiting" icon covers both a running timer and an unconfirmed request.
        /// Otherwise Value picks Open's icon for false and Close's icon for true.
        /// </summary>
        public string getIcon()
        {
            if (isMoving || isWaiting)
            {
                return "waiting";
            }
            else
            {
                if (!Value)
                {
                    return Open.icon;
                }
                else
                {
                    return Close.icon;
                }
            }
        }

        /// <summary>
        /// Moving text is chosen from Value at the moment the UI refreshes. toggle refreshes before
        /// it saves the new Value, so a move from Value false toward true shows Open.uiMoving.
        /// </summary>
        public string getFB()
        {
            if (isMoving)
            {
                if (!Value)
                {
                    return Open.uiMoving;
                }
                else
                {
                    return Close.uiMoving;
                }
            }
            else if (isWaiting)
            {
                // While waiting, Value still holds the state from before the request, so the
                // opposite side's feedback is shown with an ellipsis; for example, Value true
                // gives Open.uiFeedback followed by "...".
                return string.Format("{0}...",
                    Value ? Open.uiFeedback : Close.uiFeedback);
            }
            else
            {
                if (!Value)
                {
                    return Open.uiFeedback;
                }
                else
                {
                    return Close.uiFeedback;
                }
            }
        }

        /// <summary>
        /// Equivalent to !isMoving &amp;&amp; Value: false during any move, otherwise the stored
        /// Value.
        /// </summary>
        public bool State()
        {
            bool nextState = !isMoving;

            if (!isMoving && !Value)
            {
                nextState = false;
            }

            return nextState;
        }

        /// <summary>
        /// Releases the move timer and the three child buttons; the Open, Close and Stop
        /// descriptions themselves are not disposed here.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].Dispose()",
                coverType()));

            moveTimer?.Dispose();

            Enable?.Dispose();
            Disable?.Dispose();
            Toggle?.Dispose();
        }

        /// <summary>
        /// Handlers are added with +=, so a second call would run each press handler twice. Console
        /// forwarding to the children is added only in testing mode; exception forwarding is always
        /// added.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            try
            {
                onConsole?.Invoke(string.Format(
                    "CPLLCSDKExtensionUIUIOCS[{0}].Link(isTesting:{1})",
                    coverType(),
                    isTesting));

                if (isTesting)
                {
                    Enable.onConsole += onConsole;
                }

                Enable.onException += onException;

                Enable.onButtonPressed += this.Enable_Pressed;

                if (isTesting)
                {
                    Disable.onConsole += onConsole;
                }

                Disable.onException += onException;

                Disable.onButtonPressed += this.Disable_Pressed;

                if (isTesting)
                {
                    Toggle.onConsole += onConsole;
                }

                Toggle.onException += onException;

                Toggle.onButtonPressed += this.Toggle_Pressed;
            }
            catch (Exception e)
            {
                onException?.Invoke(
                    "CPLLCSDKExtensionUIOCS.Link()",
                    e);
            }
        }

        /// <summary>
        /// Ends a move without waiting for the timer. The stopped event is chosen from Value before
        /// Value is cleared. A manual toggle then refreshes the UI, fires the Enable resting event
        /// and, unless useOnlyFeedback is set, saves "off". If the owner is disabled or unlicensed,
        /// Value is still cleared but nothing is refreshed or saved.
        /// </summary>
        private void StopButton_Pressed()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].StopButton_Pressed()",
                coverType()));

            moveTimer?.Dispose();

            isMoving = false;

            onStopButtonPressed?.Invoke();

            if (Value)
            {
                onTransitionStoppedClosing?.Invoke();
            }
            else
            {
                onTransitionStoppedOpening?.Invoke();
            }

            // Set directly rather than through setValue, so any save happens only inside the
            // toggle call below.
            Value = false;

            toggle(Value, false, true);
        }

        /// <summary>
        /// Click path. With Stop active, a click during a move is treated as confirmed feedback of
        /// false, which settles on the Open side at once. Without Stop, clicks during a move are
        /// dropped. Otherwise the click requests the opposite of Value.
        /// </summary>
        public void handleToggle()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].handleToggle() => Value:{1} isMoving:{2} stopActive:{3} isEnabled:{4}",
                coverType(),
                Value, isMoving, Stop.active, owner().isEnabled));

            if (!owner().isEnabled ||
                !owner().isLicensed)
            {
                return;
            }

            if (Stop.active)
            {
                if (isMoving)
                {
                    // isFeedback true lets this call pass toggle's moving check; it cancels the
                    // timer, clears waiting and saves false.
                    toggle(false, true, false);

                    return;
                }
            }
            else if (isMoving)
            {
                return;
            }

            onButtonPressed?.Invoke();

            toggle(!Value, false, false);
        }

        /// <summary>
        /// Entry point for external state. isMoving is cleared first because toggle drops any
        /// request without isFeedback while a move is running. With isFeedback false this behaves
        /// like a fresh request and may start a new timer.
        /// </summary>
        public void setState(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].setState(state:{1},isFeedback:{2})",
                coverType(),
                state, isFeedback));

            moveTimer?.Dispose();

            isMoving = false;

            toggle(state, isFeedback, false);
        }

        /// <summary>
        /// Press and remote path: reports onButtonPressed, then requests state with the move timer
        /// allowed.
        /// </summary>
        private void toggle(bool state, bool isFeedback)
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].toggle(b:{1},e:{2})",
                coverType(),
                state, isFeedback));

            onButtonPressed?.Invoke();
            toggle(state, isFeedback, false);
        }

        /// <summary>
        /// state is the target value. isFeedback set to true applies state at once as confirmed
        /// feedback. isManual set to true skips starting the transition timer. All UI and property
        /// updates below are grouped into one batched change.
        /// </summary>
        private void toggle(bool state, bool isFeedback, bool isManual)
        {
            try
            {
                onConsole?.Invoke(string.Format(
                    "CPLLCSDKExtensionUIOCS[{0}].toggle(b:{1},isMoving:{2},e:{3},hasFeedback:{4},isManual:{5})",
                    coverType(),
                    state, isMoving, isFeedback, device().useOnlyFeedback, isManual));

                if (!owner().isEnabled ||
                    !owner().isLicensed)
                {
                    return;
                }

                // A running move blocks new requests; only confirmed feedback may interrupt it.
                if (isMoving && !isFeedback)
                {
                    return;
                }

                moveTimer?.Dispose();

                using (this.owner().Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // Confirmed state: clears waiting and moving, stores and saves state, then fires
                    // the matching event once.
                    if (isFeedback)
                    {
                        onConsole?.Invoke(string.Format(
                            "CPLLCSDKExtensionUIOCS[{0}].toggle(b:{1},e:true)",
                            coverType(), state));

                        isWaiting = false;
                        isMoving = false;
                        setValue(state);

                        updateUI(true, true);

                        onStateChanged?.Invoke();

                        // true settles on the Close side through the Toggle child's event and the
                        // closing stop event; false settles on the Open side.
                        if (state)
                        {
                            Disable_Fired();
                            onTransitionStoppedClosing?.Invoke();
                        }
                        else
                        {
                            Enable_Fired();
                            onTransitionStoppedOpening?.Invoke();
                        }
                    }
                    else
                    {
                        onConsole?.Invoke(string.Format(
                            "CPLLCSDKExtensionUIOCS[{0}].toggle(isMoving:{1},b:{2},e:false,hasFeedback:{3},isManual:{4})",
                            coverType(), isMoving, state, device().useOnlyFeedback, isManual));

                        if (isMoving)
                        {
                            return;
                        }

                        // With useOnlyFeedback set, the control waits for confirmation and Value
                        // stays unchanged here. It is applied later only through the isFeedback path.
                        isWaiting = device().useOnlyFeedback;

                        // Manual calls (stop and timer end) skip the timer so they cannot start
                        // another move. startTimer sets isMoving only when the device has a
                        // non-zero length for this direction.
                        if (!isManual)
                        {
                            startTimer(state);
                        }

                        // This runs before setValue below, so the refresh still reflects the side
                        // being left. For example, from Value false with state true and a timer,
                        // Stop becomes enabled and the feedback shows Open.uiMoving.
                        updateUI(true, true);

                        onStateChanged?.Invoke();

                        if (isMoving)
                        {
                            onTransitionStarted?.Invoke();
                        }

                        // A timed move fires the directional moving event. An instant switch fires
                        // the resting event for the side that state selects.
                        if (state)
                        {
                            if (isMoving)
                            {
                                EventClosing();
                            }
                            else
                            {
                                Disable_Fired();
                            }
                        }
                        else
                        {
                            if (isMoving)
                            {
                                EventOpening();
                            }
                            else
                            {
                                Enable_Fired();
                            }
                        }

                        // Without useOnlyFeedback the requested state is saved now, even while the
                        // timer runs, so Timer_Finished later settles on the new Value.
                        if (!device().useOnlyFeedback)
                        {
                            setValue(state);
                        }
                    }
                }
            }
            catch (Exception e_p)
            {
                onException?.Invoke(
                    "CPLLCSDKExtensionUIOCS[" + coverType() + "].toggle()",
                    e_p);
            }
        }

        /// <summary>
        /// Each change is stored immediately as "on" or "off" under the "has fields" entry, which
        /// retrieveAttributes reads back into Value.
        /// </summary>
        private void setValue(bool b)
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].setValue(b:{1})",
                coverType(), b));

            Value = b;

            CPLLCIO.SaveValue(
                owner().Base.ConfigurationController,
                extP_hasFields(),
                Value ? "on" : "off");
        }

        private int lastStateSet()
        {
            return m_lastStateSet;
        }

        private void lastStateSet(int b)
        {
            m_lastStateSet = b;
        }

        /// <summary>
        /// Fires the "cpl_{id}Opening" event only when the previous event was different and events
        /// are registered. The code 3 is recorded either way, so a suppressed event is not sent
        /// later.
        /// </summary>
        private void EventOpening()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].EventOpening()",
                coverType()));

            if (lastStateSet() != 3)
            {
                if (triggerEvents())
                {
                    owner().Events[eventOpening].Trigger();
                }
            }

            lastStateSet(3);
        }

        /// <summary>
        /// Resting event on the Open side, sent through the Enable child; code 2 suppresses an
        /// immediate repeat.
        /// </summary>
        private void Enable_Fired()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].Enable_Fired()",
                coverType()));

            if (lastStateSet() != 2)
            {
                if (triggerEvents())
                {
                    Enable.triggerEvent();
                }
            }

            lastStateSet(2);
        }

        /// <summary>
        /// Moving event toward the Close side, named "cpl_{id}Closing"; code 1 suppresses an
        /// immediate repeat.
        /// </summary>
        private void EventClosing()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].EventClosing()",
                coverType()));

            if (lastStateSet() != 1)
            {
                if (triggerEvents())
                {
                    owner().Events[eventClosing].Trigger();
                }
            }

            lastStateSet(1);
        }

        /// <summary>
        /// Resting event on the Close side, sent through the Toggle child rather than Disable; code
        /// 4 suppresses an immediate repeat.
        /// </summary>
        private void Disable_Fired()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].Disable_Fired()",
                coverType()));

            if (lastStateSet() != 4)
            {
                if (triggerEvents())
                {
                    Toggle.triggerEvent();
                }
            }

            lastStateSet(4);
        }

        /// <summary>
        /// Only devices implementing ICPLLCTransition have move times. If the device does not
        /// implement it, or the length for the direction is 0, no timer starts and toggle treats
        /// the change as instant. true reads transitionClose and false reads transitionOpen.
        /// </summary>
        private void startTimer(bool b)
        {
            ICPLLCTransition t = device() as ICPLLCTransition;

            if (t == null)
            {
                return;
            }

            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].startTimer({1}) - Close:{2}, Open:{3}",
                coverType(), b,
                t.transitionClose, t.transitionOpen));

            long length = b ? t.transitionClose : t.transitionOpen;

            if (length == 0)
            {
                return;
            }

            moveTimer?.Dispose();

            moveTimer = new SOLNOTECTimer(
                Timer_Finished,
                (double)(int)length,
                false,
                false);

            isMoving = true;
        }

        /// <summary>
        /// End of a timed move. It clears isMoving and reports the stop for the side in Value,
        /// which is already the target unless useOnlyFeedback is set. It then either keeps waiting
        /// for feedback or runs a manual toggle of the current Value to fire the resting event and
        /// save it again.
        /// </summary>
        private void Timer_Finished()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].Timer_Finished() hasFeedback:{1}",
                coverType(), device().useOnlyFeedback));

            onTransitionStopped?.Invoke();

            moveTimer?.Dispose();

            isMoving = false;

            if (Value)
            {
                onTransitionStoppedClosing?.Invoke();
            }
            else
            {
                onTransitionStoppedOpening?.Invoke();
            }

            onStateChanged?.Invoke();

            using (this.owner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                // With useOnlyFeedback set, the end of the timer does not confirm the state. Only
                // the UI is refreshed, and isWaiting stays set until setState arrives with
                // isFeedback true.
                if (device().useOnlyFeedback && isWaiting)
                {
                    updateUI(true, true);

                    return;
                }

                toggle(Value, false, true);
            }
        }

        /// <summary>
        /// Registers the children's properties only. updateUI also writes Cover, Cover_Icon,
        /// Cover_label and Cover_Value, which must already exist as string properties.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].establishProperties()",
                coverType()));

            Toggle.establishProperties();
            Disable.establishProperties();
            Enable.establishProperties();
        }

        /// <summary>
        /// All storage keys share the "P{n}" prefix with n = id+2 and differ by suffix. extL, extI,
        /// extF and extM append the side name, for example "P7 - Icon - Close".
        /// </summary>
        private string extP_hasFields()
        {
            return string.Format(
                "P{0} - HasAdditionalFields",
                this.idNumber());
        }

        private string extP_coverType()
        {
            return string.Format(
                "P{0} - CoverType",
                this.idNumber());
        }

        private string extP_hasStop()
        {
            return string.Format(
                "P{0} - HasStop",
                this.idNumber());
        }

        string extL(string b)
        {
            return string.Format(
                "P{0} - Label - {1}",
                this.idNumber(), b);
        }

        private string extI(string b)
        {
            return string.Format(
                "P{0} - Icon - {1}",
                this.idNumber(), b);
        }

        string extF(string b)
        {
            return string.Format(
                "P{0} - Feedback - {1}",
                this.idNumber(), b);
        }

        string extM(string b)
        {
            return string.Format(
                "P{0} - Moving - {1}",
                this.idNumber(), b);
        }
        /// <summary>
        /// The "has fields" entry holds the saved state, "off" at first. retrieveAttributes reads it
        /// back into Value. The label, icon and text fields are added only when the device prompts for them.
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].establishAttributes() - AdditionalFields:{1}",
                coverType(), device().promptFields));

            owner().nd.addData<string>(extP_hasFields(), "off");

            // Stop's default comes from device().promptStop; retrieveAttributes copies the stored
            // value into Stop.active.
            owner().nd.addBoolean(
                extP_hasStop(),
                "Additional Fields",
                "Has Stop",
                device().promptStop, true, false);


            if (!device().promptFields)
            {
                return;
            }

            // A control inside a list gets no title field, and retrieveAttributes then leaves
            // device().uiTitle as it is.
            if (!isList())
            {
                string title = CPLLCIO.checkTranslation(device().uiTitle);

                onConsole?.Invoke(string.Format(
                    "SDK.Extension.UI.OCS[{0}].establishAttributes() - UITitle:{1}, translatedTitle:{2}",
                    uiName(),
                    device().uiTitle,
                    title));

                owner().nd.addString(
                    extP_coverType(),
                    "Field Title",
                    "UI Title",
                    title,
                true, false);
            }

            owner().nd.addString(
                extI("Close"),
                uiName() + " - " + Close.uiText + " - Icon",
                "UI Icon - " + Close.uiText,
                Close.icon,
                true, false);

            owner().nd.addString(
                extL("Close"),
                uiName() + " - " + Close.uiText + " - Text",
                "UI Text - " + Close.uiText + " - Label",
                Close.uiText,
                true, false);

            owner().nd.addString(
                extF("Close"),
                uiName() + " - " + Close.uiText + " - Feedback",
                "UI Feedback - " + Close.uiText,
                Close.uiFeedback,
                true, false);

            // The Close side's moving text is labelled as moving to Open, matching getFB: a move
            // that starts on the Close side shows Close.uiMoving.
            owner().nd.addString(
                extM("Close"),
                uiName() + " - " + Close.uiText + " - Moving to " + Open.uiText,
                "UI Moving - " + Open.uiText,
                Close.uiMoving,
                true, false);

            owner().nd.addString(
                extI("Open"),
                uiName() + " - " + Open.uiText + " - Icon",
                "UI Icon - " + Open.uiText,
                Open.icon,
                true, false);

            owner().nd.addString(
                extL("Open"),
                uiName() + " - " + Open.uiText + " - Text",
                "UI Text - " + Open.uiText + " - Label",
                Open.uiText,
                true, false);

            owner().nd.addString(
                extF("Open"),
                uiName() + " - " + Open.uiText + " - Feedback",
                "UI Feedback - " + Open.uiText,
                Open.uiFeedback,
                true, false);

            owner().nd.addString(
                extM("Open"),
                uiName() + " - " + Open.uiText + " - Moving to " + Close.uiText,
                "UI Moving - " + Close.uiText,
                Open.uiMoving,
                true, false);
        }

        /// <summary>
        /// Any stored text other than exactly "on" reads as false.
        /// </summary>
        public override void retrieveAttributes()
        {
            Value = owner().nd.getString(extP_hasFields()) == "on";

            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].retrieveAttributes() - Value:{1}",
                coverType(), Value));

            Stop.active = owner().nd.getBool(extP_hasStop());

            if (!device().promptFields)
            {
                return;
            }

            if (!isList())
            {
                // Overwrites both the device title and device().coverType. establishEvents and
                // establishActions read the device's value when they run, so their names follow
                // whichever title is loaded by then.
                device().uiTitle = owner().nd.getString(extP_coverType());

                device().coverType = device().uiTitle;
            }

            Close.icon = owner().nd.getString(extI("Close"));
            Close.uiText = owner().nd.getString(extL("Close"));
            Close.uiFeedback = owner().nd.getString(extF("Close"));
            Close.uiMoving = owner().nd.getString(extM("Close"));

            Open.icon = owner().nd.getString(extI("Open"));
            Open.uiText = owner().nd.getString(extL("Open"));
            Open.uiFeedback = owner().nd.getString(extF("Open"));
            Open.uiMoving = owner().nd.getString(extM("Open"));

            Close.text = Close.uiText;
            Open.text = Open.uiText;

            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].retrieveAttributes() -" +
                " CloseTxt:{1}, OpenTxt:{2}",
                uiName(),
                Close.text, Open.text));
        }

        /// <summary>
        /// The remote input action is named "cpl_{n}" with n = id+2 and flips Value through the
        /// two-argument toggle. The UpdateUI action is registered regardless of hasActions and
        /// routes host clicks to UpdateUI_WithData.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].establishActions() - HasActions:{1} coverType:{2}",
                coverType(),
                device().hasActions,
                coverType()));

            Toggle.establishActions(false, device().hasActions, false);
            Enable.establishActions(false, device().hasActions, false);
            Disable.establishActions(false, device().hasActions, false);

            if (device().hasActions)
            {
                string actionName = string.Format("cpl_{0}", this.idNumber());

                SOLNOTECAction remoteSQ = SOLNOTECAction.SQ(
                    owner().Entity,
                    owner().Actions,
                    actionName,
                    device().coverType + " Input Set");

                remoteSQ.onExecuted += SetOCS_WithData;
            }

            SOLNOTECAction.UI(owner().Entity,
                owner().Actions, "UpdateUI")
                .onExecuted += UpdateUI_WithData;
        }

        private bool triggerEvents()
        {
            return m_triggerEvents;
        }

        private void triggerEvents(bool b)
        {
            m_triggerEvents = b;
        }

        /// <summary>
        /// Each moving event is removed and re-created. Its label is device().coverType plus the
        /// moving text of the side being left; the opening event uses Close.uiMoving. triggerEvents
        /// is set last, so if any step throws, events stay switched off.
        /// </summary>
        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke(string.Format(
                    "SDK.Extension.UI.OCS[{0}].establishEvents() - eventOpening:{1}, eventClosing:{2}",
                    coverType(), eventOpening, eventClosing));

                Toggle.establishEvents(false, true, false);

                SOLNOTECEvent.Remove(owner().Entity,
                    owner().Events,
                    eventOpening);

                owner().Events[eventOpening] =
                    new SOLNOTECEvent(owner().Entity,
                    eventOpening,
                    device().coverType + "/" + Close.uiMoving,
                    true);

                Disable.establishEvents(false, false, false);

                SOLNOTECEvent.Remove(owner().Entity,
                    owner().Events,
                    eventClosing);

                owner().Events[eventClosing] =
                    new SOLNOTECEvent(owner().Entity,
                    eventClosing,
                    device().coverType + "/" + Open.uiMoving,
                    true);

                Enable.establishEvents(false, true, false);

                triggerEvents(true);
            }
            catch (Exception e_p)
            {
                onException?.Invoke("CPLLCSDKExtensionUIOCS.establishEvents()", e_p);
            }
        }

        /// <summary>
        /// Emits the children in Open, Stop, Close order, each indented three more than the group
        /// markers.
        /// </summary>
        public override string createUI(int indent)
        {
            return CPLLCSDKUIX.uiButtonGroupBegin(indent) +
            Enable.createUI(indent + 3, true, true) +
            Disable.createUI(indent + 3, true, true) +
            Toggle.createUI(indent + 3, true, true) +
            CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        /// <summary>
        /// Replays the stored Value as confirmed feedback, so the UI, the save and the first
        /// resting event match what retrieveAttributes loaded.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].initializeUI()",
                coverType()));

            Toggle?.initializeUI();
            Disable?.initializeUI();
            Enable?.initializeUI();

            isMoving = false;

            setState(Value, true);
        }

        /// <summary>
        /// The arguments are not used. Each child's visibility comes from its button's active flag.
        /// At rest only one of Open and Close is enabled: Close when Value is false, Open when
        /// Value is true. Stop is enabled only while moving. The owner properties are cast to
        /// SOLNOTECProperty&lt;string&gt;, so they must exist under these exact names.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OCS[{0}].updateUI() - CurState:{1} isMoving:{2} stopActive:{3}",
                coverType(),
                Value, isMoving, Stop.active));

            Toggle?.updateUI(Close.active, !Value && !isMoving);
            Disable?.updateUI(Stop.active, isMoving);
            Enable?.updateUI(Open.active, Value && !isMoving);

            if (!isList())
            {
                ((SOLNOTECProperty<string>)owner().Properties["Cover"]).Value = device().uiTitle;
            }

            ((SOLNOTECProperty<string>)owner().Properties["Cover_Icon"]).Value = getIcon();
            ((SOLNOTECProperty<string>)owner().Properties["Cover_label"]).Value = getFB();
            ((SOLNOTECProperty<string>)owner().Properties["Cover_Value"]).Value = getFB();
        }

        /// <summary>
        /// The Open button requests false, Toggle_Pressed requests true, and the Stop button goes
        /// through StopButton_Pressed.
        /// </summary>
        private void Enable_Pressed()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].Enable_Pressed()",
                coverType()));

            toggle(false, false);
        }

        private void Toggle_Pressed()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].Toggle_Pressed()",
                coverType()));

            toggle(true, false);
        }

        private void Disable_Pressed()
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].Disable_Pressed()",
                coverType()));

            StopButton_Pressed();
        }

        /// <summary>
        /// The remote action ignores its input data and always requests the opposite of Value.
        /// </summary>
        private void SetOCS_WithData(
            string t,
            IDictionary<string, DriverEntityValue> _in)
        {
            toggle(!Value, false);
        }

        /// <summary>
        /// Host click on the control. It is ignored unless the device has clicks and does not eat
        /// them. Otherwise a click stops a running move, or else acts like a toggle press through
        /// handleToggle.
        /// </summary>
        private void UpdateUI_WithData(
            string t,
            IDictionary<string, DriverEntityValue> _in)
        {
            onConsole?.Invoke(string.Format(
                "CPLLCSDKExtensionUIOCS[{0}].UpdateUI_WithData() - hasClick:{1} eatClick:{2}",
                device().coverType,
                device().hasClick,
                device().eatClick));

            if (!device().hasClick || device().eatClick)
            {
                return;
            }

            if (isMoving)
            {
                StopButton_Pressed();
            }
            else
            {
                handleToggle();
            }
        }
    }
}
