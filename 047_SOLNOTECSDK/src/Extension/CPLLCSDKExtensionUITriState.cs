/*
 * Drives an open/close/stop cover control for one device by combining prompts, transition-time
 * prompts, an OCS block, an auto-close block and a feedback block, and forwarding each lifecycle
 * call to them. OCS transition events maintain the Moving flag, which together with Value picks
 * the label, icon and feedback text reported through getLabel, getIcon, getFB and resetUi.
 * UserState records what started the latest move. The countdown starts only when an opening
 * transition ends while UserState says auto-close, and its expiry asks OCS for state true.
 * Received feedback goes to OCS.setState with true as the second argument.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.Utility;
using o = SOLNOTEC.Utility.SOLNOTECStrings;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITriState : CPLLCSDKExtensionUIBase
    {
        public const int                totalIDs = 5;

        /// <summary>
        /// UserState values are 0 after a stop, 1 after an OCS button press and 2 after the
        /// auto-close button. Only 2 is tested, in OCSOnTransitionStoppedOpening.
        /// </summary>
        private const int kUserStateButton = 1;
        private const int kUserStateAutoClose = 2;

        /// <summary>
        /// Raised by resetUi with getIcon() first and getFB() second.
        /// </summary>
        public System.Action<string, string> onStateChanged;
        public System.Action onButtonPressed;
        
        private string mCoverType;
        private CPLLCSDKUIXButton mButtonOpen;
        private CPLLCSDKUIXButton mButtonClose;
        private CPLLCSDKUIXButton mButtonStop;        
        private long mTimeToOpen;
        private long mTimeToClose;        
        private bool mValue;
        private bool mFeedbackOnly;

        private CPLLCSDKExtensionUIButton mButton;
        private CPLLCSDKExtensionUIPrompts mPrompts;
        private CPLLCSDKExtensionUITransitions mTransitions;
        private CPLLCSDKExtensionUIOCS mOCS;
        private CPLLCSDKExtensionUIAutoClose mAutoClose;
        private CPLLCSDKExtensionUIFeedback mFeedback;
        
        private SOLNOTECTimer mTimerMove;
        private bool mMoving = false;       
        private string mFeedback_Icon;
        private string mFeedback_Label;
        private int mUserState = 0;
        private bool mUsedBefore = false;

        public CPLLCSDKExtensionUITriState(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, int id) : base()
        {
            this.owner = owner;
            this.device = device;
            this.CoverType = device.coverType;
            
            this.ButtonOpen = open;
            this.ButtonClose = close;
            this.ButtonStop = stop;
            this.id = id;
            
            // id acts as a local counter. From N, prompts, transitions and OCS all receive N
            // (transitions take no slots); OCS covers N and N+1, auto-close gets N+2 and N+3, and
            // feedback gets N+4, five in all.
            Prompts = new CPLLCSDKExtensionUIPrompts(this.owner, this.device, id);
            id = id;

            Transitions = new CPLLCSDKExtensionUITransitions(this.owner, this.device, id);
            id = id;
            
            OCS = new CPLLCSDKExtensionUIOCS(this.owner, this.device, ButtonClose, ButtonOpen, ButtonStop, id);
            id += 2;
            
            AutoClose = new CPLLCSDKExtensionUIAutoClose(this.owner, this.device, ButtonClose, ButtonOpen, id, false);
            id += 2;
            
            Feedback = new CPLLCSDKExtensionUIFeedback(this.owner, this.device, ButtonClose, ButtonOpen, id);
            id = id;
        }

        private string CoverType
        {
            get { return mCoverType; }
            set { mCoverType = value; }
        }

        private CPLLCSDKUIXButton ButtonOpen
        {
            get { return mButtonOpen; }
            set { mButtonOpen = value; }
        }

        private CPLLCSDKUIXButton ButtonClose
        {
            get { return mButtonClose; }
            set { mButtonClose = value; }
        }

        private CPLLCSDKUIXButton ButtonStop
        {
            get { return mButtonStop; }
            set { mButtonStop = value; }
        }
        
        private long TimeToOpen
        {
            get { return mTimeToOpen; }
            set { mTimeToOpen = value; }
        }

        private long TimeToClose
        {
            get { return mTimeToClose; }
            set { mTimeToClose = value; }
        }

        /// <summary>
        /// Only written through this setter and not derived from OCS in this class. getLabel,
        /// getIcon and getFB read it to choose between the close and open buttons.
        /// </summary>
        public bool Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public bool FeedbackOnly
        {
            get { return mFeedbackOnly; }
            set { mFeedbackOnly = value; }
        }

        public CPLLCSDKExtensionUIButton Button
        {
            get { return mButton; }
            set { mButton = value; }
        }

        private CPLLCSDKExtensionUIPrompts Prompts
        {
            get { return mPrompts; }
            set { mPrompts = value; }
        }

        private CPLLCSDKExtensionUITransitions Transitions
        {
            get { return mTransitions; }
            set { mTransitions = value; }
        }

        private CPLLCSDKExtensionUIOCS OCS
        {
            get { return mOCS; }
            set { mOCS = value; }
        }

        private CPLLCSDKExtensionUIAutoClose AutoClose
        {
            get { return mAutoClose; }
            set { mAutoClose = value; }
        }

        private CPLLCSDKExtensionUIFeedback Feedback
        {
            get { return mFeedback; }
            set { mFeedback = value; }
        }

        private SOLNOTECTimer TimerMove
        {
            get { return mTimerMove; }
            set { mTimerMove = value; }
        }

        private bool Moving
        {
            get { return mMoving; }
            set { mMoving = value; }
        }

        private string Feedback_Icon
        {
            get { return mFeedback_Icon; }
            set { mFeedback_Icon = value; }
        }

        private string Feedback_Label
        {
            get { return mFeedback_Label; }
            set { mFeedback_Label = value; }
        }
        
        /// <summary>
        /// Moving is set while an OCS transition runs and cleared when it stops.
        /// </summary>
        public bool isMoving { get { return Moving; } }

        public string getLabel()
        {
            // Value true picks the close button's text; false picks the open button's.
            return Value ? ButtonClose.uiText : ButtonOpen.uiText;
        }

        public string getIcon()
        {
            // Moving takes priority over Value for the icon.
            if (Moving)
                return SOLNOTECFeedback.kMoving;

            return Value ? ButtonClose.icon : ButtonOpen.icon;
        }

        /// <summary>
        /// A disabled owner overrides everything; otherwise a move in progress shows the uiMoving
        /// text. Example: enabled, Moving set and Value true gives ButtonClose.uiMoving; with
        /// Moving clear, it gives ButtonClose.uiFeedback.
        /// </summary>
        public string getFB()
        {
            if (!owner.isEnabled)
                return o.kString_StrUiXDisabled;
            
            if (Moving)
                return Value ? ButtonClose.uiMoving : ButtonOpen.uiMoving;

            return Value ? ButtonClose.uiFeedback : ButtonOpen.uiFeedback;
        }

        public void setFeedback(bool state)
        {
            FeedbackOnly         = state;
        }
        public void setTransitionTimes(long open, long close)
        {
            TimeToOpen      = open;
            TimeToClose     = close;
        }
       
        /// <summary>
        /// Each child is disposed behind a null check, in the order the children were built.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kErrorDevDisposed);
            TimerMove?.Dispose();
            Prompts?.Dispose();
            Transitions?.Dispose();
            OCS?.Dispose();
            AutoClose?.Dispose();
            Feedback?.Dispose();
        }

        private int UserState
        {
            get { return mUserState; }
            set { mUserState = value; }
        }
        
        /// <summary>
        /// Unlike the toggle, OCS and auto-close are linked before their handlers are attached. Any
        /// exception thrown while wiring is passed to onException instead of propagating, and the
        /// statements after it are skipped. isTesting defaults to true here, and prompts and
        /// transitions get no Link call.
        /// </summary>
        public override void Link(bool isTesting = true)
        {
            try
            { 
                onConsole?.Invoke(string.Format(o.kLog_busy_link_testing, o.kLogTriState, CoverType, isTesting));
                
                if (isTesting)
                    Prompts.onConsole += onConsole;
                Prompts.onException += onException;

                if (isTesting)
                    OCS.onConsole += onConsole;
                OCS.onException += onException;
                OCS.Link(isTesting);
                OCS.onButtonPressed += OCSOnButtonPressed;
                OCS.onStopButtonPressed += OCSOnStopButtonPressed;
                OCS.onStateChanged += OCSOnStateChanged;
                OCS.onTransitionStarted += OCSOnTransitionStarted;
                OCS.onTransitionStopped += OCSOnTransitionStopped;
                OCS.onTransitionStoppedOpening += OCSOnTransitionStoppedOpening;
                OCS.onTransitionStoppedClosing += OCSOnTransitionStoppedClosing;

                if (isTesting)
                    AutoClose.onConsole += onConsole;
                AutoClose.onException += onException;
                AutoClose.Link(isTesting);
                AutoClose.onButtonPressed += AutoCloseOnButtonPressed;
                // As in the toggle, this adds the delegate that onButtonPressed holds right now,
                // so later subscribers to onButtonPressed are not called on auto-close value
                // changes.
                AutoClose.onValueChanged += onButtonPressed;
                AutoClose.onTimerStarted += AutoCloseOnOnTimerStarted;
                AutoClose.onTimerExpiration += AutoCloseOnOnTimerExpiration;
                AutoClose.onCountDown += AutoCloseOnOnTimerCountDown;

                if (isTesting)
                    Feedback.onConsole += onConsole;
                Feedback.onException += onException;
                Feedback.onFeedbackReceived += FeedbackOnOnFeedbackReceived;
                Feedback?.Link(isTesting);
            }
            catch (Exception ex)
            {
                onException?.Invoke(o.kErrorLinkTriState, ex);
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busyEstablishProperties);

            Prompts?.establishProperties();
            Transitions?.establishProperties();
            OCS.establishProperties();
            // OCS and AutoClose are called without null checks here, in establishAttributes and in
            // retrieveAttributes; the constructor always assigns both.
            AutoClose.establishProperties(600);
            Feedback?.establishProperties();
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busyEstablishAttributes);

            Prompts?.establishAttributes();
            Transitions?.establishAttributes();
            OCS.establishAttributes();
            AutoClose.establishAttributes();
            // The feedback block receives o.kTFB here, while the toggle declares no feedback
            // attributes at all.
            Feedback?.establishAttributes(o.kTFB);
        }
        
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_digitalEnd, o.kLogTriState, CoverType, Value));

            Prompts?.retrieveAttributes();
            Transitions?.retrieveAttributes();
            OCS.retrieveAttributes();
            AutoClose.retrieveAttributes();
            Feedback?.retrieveAttributes();
        }

        public override void establishActions()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busy_establishAction);
            OCS?.establishActions();
            AutoClose?.establishActions();
            Feedback?.establishActions();
        }
        
        private bool UsedBefore
        {
            get { return mUsedBefore; }
            set { mUsedBefore = value; }
        }

        /// <summary>
        /// Only OCS registers events; failures are reported through onException.
        /// </summary>
        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke(o.kLogTriState + CoverType + o.kLog_busy_establishEventsFeedback + Feedback_Icon + o.kStrUiToggleAppend + Feedback_Label);
                OCS?.establishEvents();
            }
            catch (Exception ex)
            {
                onException?.Invoke(o.kErrorEventsTriState, ex);
            }
        }

        public string                createUi(int indent)
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_createString, o.kLogTriState, name, indent, device.hasAuto));            
            // Concatenates the OCS markup with the auto-close markup; a null child contributes an
            // empty string.
            return OCS?.createUI(indent) + AutoClose?.createUI(indent, false);
        }
        
        public override void initializeUI()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busyInitialize);

            OCS?.initializeUI();
            AutoClose?.initializeUI();
            Feedback?.initializeUI();
            Updated         = true;
        }

        /// <summary>
        /// Initialises on the first call, then refreshes OCS and shows the auto-close control
        /// according to device.hasAuto, enabled according to OCS.State().
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {            
            onConsole?.Invoke(string.Format(o.kLog_busy_updateuiOcs, o.kLogTriState, CoverType, Value, Moving, OCS.isMoving, OCS.Value));
            if (!Updated)
            {
                initializeUI(); 
            }
            
            OCS?.updateUI(true);
            AutoClose?.updateUI(device.hasAuto, OCS.State());
        }

        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getFB());
        }

        /// <summary>
        /// Records the auto-close origin before asking OCS for state false, so that when an opening
        /// transition ends, OCSOnTransitionStoppedOpening starts the countdown.
        /// </summary>
        private void AutoCloseOnButtonPressed()
        {
            onConsole?.Invoke(o.kLog_busy_triState + name + o.kLog_busyButtonEnd);
            onButtonPressed?.Invoke();
            UserState          = kUserStateAutoClose;
            OCS.setState(false, false);
        }

        /// <summary>
        /// A manual press replaces the auto-close origin and cancels a running countdown, so a
        /// later end of an opening transition starts no timer.
        /// </summary>
        private void OCSOnButtonPressed()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busyOCSOpen);
            onButtonPressed?.Invoke();
            UserState          = kUserStateButton;
            AutoClose?.cancelTimer();
        }

        /// <summary>
        /// A stop clears UserState, so a later end of an opening transition starts no countdown.
        /// </summary>
        private void OCSOnStopButtonPressed()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busyOCSStop);

            UserState          = 0;
            AutoClose?.cancelTimer();
        }
        
        private void OCSOnStateChanged()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_change_ocs, o.kLogTriState, CoverType, OCS.isMoving, OCS.Value));
            AutoClose?.updateUI(device.hasAuto, OCS.State());
        }

        /// <summary>
        /// The auto-close control is disabled for the whole move. Moving switches getIcon and getFB
        /// to their moving variants until one of the stop handlers clears it.
        /// </summary>
        private void OCSOnTransitionStarted()
        {
            onConsole?.Invoke(o.kLog_busy_triState + CoverType + o.kLog_busyStarted);

            AutoClose.updateUI(device.hasAuto, false);
            Moving = true;
        }

        private void OCSOnTransitionStopped()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_change_ocs_status, o.kLogTriState, CoverType, UserState, OCS.Value));
            Moving = false;
        }

        private void OCSOnTransitionStoppedOpening()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_change_ocs_state, o.kLogTriState, CoverType, UserState));
            Moving = false;

            // UserState keeps its value here, so it stays 2 until a button press or a stop changes
            // it.
            if (UserState == kUserStateAutoClose)
            {
                AutoClose?.startTimer();                                
            }
        }

        private void OCSOnTransitionStoppedClosing()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_change_ocs_stateClosing, o.kLogTriState, CoverType, UserState));
            Moving = false;
        }
        
        private void AutoCloseOnOnTimerStarted()
        {
            onConsole?.Invoke(o.kLog_busy_triState + name + o.kLog_busyTimerStart);
        }

        /// <summary>
        /// Expiry asks OCS for state true with false as the second argument, the counterpart of the
        /// auto-close button's request for false.
        /// </summary>
        private void AutoCloseOnOnTimerExpiration()
        {
            onConsole?.Invoke(o.kLog_busy_triState + name + o.kLog_busyTimerFinish);
            OCS?.setState(true, false);
        }

        /// <summary>
        /// Same batched write as the toggle. The button label is updated when hasUi is set and
        /// Button has been assigned from outside; when Button is null, the ?. skips the argument
        /// too. Otherwise the level and value properties get the time, and there is no list
        /// sub-page write.
        /// </summary>
        private void AutoCloseOnOnTimerCountDown(string countdown)
        {
            using (var changeBlock = ((BaseDriverEntity)owner.Base).PropertyChangeTracker.StartBatchedUpdate())
            {
                if (hasUi)
                {
                    Button?.initializeUI(Button.Value.uiText + o.kStrUiXSeparator + countdown
                                                               + o.kStrUiXSubscribeSub);
                }
                else
                {
                    ((SOLNOTECProperty<string>)owner.Properties[o.kString_level]).Value = countdown;
                    ((SOLNOTECProperty<string>)owner.Properties[o.kString_value]).Value = countdown;
                }
            }
        }
        
        /// <summary>
        /// Feedback only updates OCS, with true as the second argument; unlike the toggle, this
        /// handler starts no timer itself.
        /// </summary>
        private void FeedbackOnOnFeedbackReceived(bool value)
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_feedback_received, o.kLogTriState, name, value));
            OCS.setState(value, true);
        }
    }
}
