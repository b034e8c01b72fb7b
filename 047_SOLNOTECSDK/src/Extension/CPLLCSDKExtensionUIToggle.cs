/*
 * Drives a two-state relay control with an optional auto-close countdown for one device, built
 * from child blocks: a wrapper button, prompts, a relay, an auto-close block and a feedback block.
 * Each lifecycle call (Link, establishProperties, establishAttributes, retrieveAttributes,
 * establishActions, initializeUI, updateUI) fans out to the children, and the wrapper button is
 * included only when hasUi is set. Relay presses, relay state changes and received feedback decide
 * whether the auto-close timer starts, using the mAlreadyClicked flag that those handlers share.
 * When the timer expires, the relay is switched off. Link wires every child handler, so it has to
 * run before child events can reach this class.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.Utility;

using o = SOLNOTEC.Utility.SOLNOTECStrings;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggle : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Matches the IDs the constructor hands out: one for the button, two for the relay, two
        /// for the auto-close block and one for the feedback.
        /// </summary>
        public const int totalIDs = 6;

        /// <summary>
        /// Raised by resetUi with the relay's icon first and its feedback text second.
        /// </summary>
        public System.Action<string, string> onStateChanged;
        /// <summary>
        /// Raised on relay and auto-close button presses. Link also adds the delegate held here at
        /// that moment to AutoClose.onValueChanged, so handlers attached to this field after Link
        /// are not reached through that path.
        /// </summary>
        public System.Action onButtonPressed;
        private CPLLCSDKUIXButton mButtonOn;
        private CPLLCSDKUIXButton mButtonOff;
        private CPLLCSDKUIXButton mOriginalButton;
        private string mUserPage;
        private string mUserSubPage;
        private bool mIsList;
        private CPLLCSDKExtensionUIButton mButton;
        private CPLLCSDKExtensionUIPrompts mPrompts;
        private CPLLCSDKExtensionUIRelay mRelay;
        private CPLLCSDKExtensionUIAutoClose mAutoClose;
        private CPLLCSDKExtensionUIFeedback mFeedback;
        /// <summary>
        /// Set when the user presses the relay, so that the on-transition that follows does not
        /// start the auto-close timer. Cleared when the relay is fully off (not waiting) or when
        /// the auto-close button is pressed.
        /// </summary>
        private bool mAlreadyClicked = false;
        private bool mAttributesRead = false;

        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false) : base()
        {
            this.owner = owner;
            this.device = device;
            coverType = device.coverType;
            ButtonOn = on;
            ButtonOff = off;
            this.id = id;
            this.isList = isList;

            // The wrapper button starts inactive, with its navigation formatted from subTitle as
            // it stands during construction.
            OriginalButton = new CPLLCSDKUIXButton { active = false, navigation = string.Format(SOLNOTECStringsUI.kUiPageDialogue, subTitle) };

            // The id parameter acts as a local counter. Starting from N, the button gets N, the
            // prompts and relay get N+1 (the relay spans N+1 and N+2), auto-close gets N+3 and
            // N+4, and feedback gets N+5; this.id keeps N.
            Button = new CPLLCSDKExtensionUIButton(this.owner, this.device, OriginalButton, id);
            id++;
            
            Prompts = new CPLLCSDKExtensionUIPrompts(this.owner, this.device, id);
            id = id;

            Relay = new CPLLCSDKExtensionUIRelay(this.owner, this.device, ButtonOn, ButtonOff, id);
            id += 2;

            AutoClose = new CPLLCSDKExtensionUIAutoClose(this.owner, this.device, ButtonOn, ButtonOff, id, true);
            id += 2;

            Feedback = new CPLLCSDKExtensionUIFeedback(this.owner, this.device, ButtonOn, ButtonOff, id);
            id = id;
        }

        private CPLLCSDKUIXButton ButtonOn
        {
            get { return mButtonOn; }
            set { mButtonOn = value; }
        }

        private CPLLCSDKUIXButton ButtonOff
        {
            get { return mButtonOff; }
            set { mButtonOff = value; }
        }

        private CPLLCSDKUIXButton OriginalButton
        {
            get { return mOriginalButton; }
            set { mOriginalButton = value; }
        }

        private string UserPage
        {
            get { return mUserPage; }
            set { mUserPage = value; }
        }

        private string UserSubPage
        {
            get { return mUserSubPage; }
            set { mUserSubPage = value; }
        }

        private bool IsList
        {
            get { return mIsList; }
            set { mIsList = value; }
        }

        /// <summary>
        /// Write-only. It stores the page and its sub-title and sets IsList, and this is the only
        /// place that turns IsList on. From then on, the countdown handler also writes into
        /// owner.Properties[UserSubPage], so that entry has to exist by then.
        /// </summary>
        public string uiPage
        {
            set
            {
                UserPage = value;
                UserSubPage = CPLLCSDKUIX.uiPageSubTitle(value);                
                IsList = true;

                Relay.uiPage = value;
            }
        }

        /// <summary>
        /// Reads and writes go straight through to the relay block; this class keeps no copy.
        /// </summary>
        public bool Value
        {
            get { return Relay.Value; }
            set { Relay.Value = value; }
        }

        /// <summary>
        /// The name is pushed to relay, auto-close and feedback, but not to the wrapper button or
        /// prompts. When hasUi is set, retrieveAttributes later replaces those child names with the
        /// button's uiText.
        /// </summary>
        public override string Name
        {
            get { return name; }
            set
            {
                name = value;                
                Relay.Name = value;
                AutoClose.Name = value;
                Feedback.Name = value;
            }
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

        private CPLLCSDKExtensionUIRelay Relay
        {
            get { return mRelay; }
            set { mRelay = value; }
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

        public string getLabel()
        {
            return Relay.getLabel();
        }

        public string getFB()
        {
            return Relay.getFB();
        }

        public string getIcon()
        {
            return Relay.getIcon();
        }

        /// <summary>
        /// Children are disposed in the order they were built, each behind a null check.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kErrorDevDisposed);
            Button?.Dispose();
            Prompts?.Dispose();
            Relay?.Dispose();
            AutoClose?.Dispose();
            Feedback?.Dispose();
        }

        private bool AlreadyClicked
        {
            get { return mAlreadyClicked; }
            set { mAlreadyClicked = value; }
        }
        
        /// <summary>
        /// Console output is forwarded only when isTesting is set, while exceptions are always
        /// forwarded. Each child's handlers are attached before its own Link call, and the prompts
        /// block gets no Link call here. Calling Link again would attach every handler a second
        /// time.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyLinkingDevice);

            if (hasUi)
            {
                if (isTesting)
                    Button.onConsole += onConsole;
                Button.onException += onException;
                Button.onButtonPressed += ButtonOnButtonPressed;                
            }
            
            if (isTesting)
                Prompts.onConsole += onConsole;
            Prompts.onException += onException;

            if (isTesting)
                Relay.onConsole += onConsole;
            Relay.onException += onException;
            Relay.onButtonPressed += RelayOnButtonPressed;
            Relay.onStateChanged += onRelayStateChanged;
            Relay.Link(isTesting);

            if (isTesting)
                AutoClose.onConsole += onConsole;
            AutoClose.onException += onException;
            AutoClose.onButtonPressed += AutoCloseOnButtonPressed;
            AutoClose.onValueChanged += onButtonPressed;
            AutoClose.onTimerStarted += AutoCloseOnOnTimerStarted;
            AutoClose.onTimerExpiration += AutoCloseOnOnTimerExpiration;
            AutoClose.onCountDown += AutoCloseOnOnTimerCountDown;
            AutoClose?.Link(isTesting);

            if (isTesting)
                Feedback.onConsole += onConsole;
            Feedback.onException += onException;
            Feedback.onFeedbackReceived += FeedbackOnOnFeedbackReceived;
            Feedback?.Link(isTesting);
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyEstablishProperties);

            // The page property key is the sub-title of the wrapper button's navigation. It is
            // registered before any child adds its own properties, and even when there is no UI.
            var pageName = CPLLCSDKUIX.uiPageSubTitle(Button.Value.navigation);
            owner.Properties[pageName] = new SOLNOTECProperty<string>(owner.Entity, pageName);

            if (hasUi)
            {
                Button?.establishProperties();
            }

            Relay?.establishProperties();
            AutoClose?.establishProperties(600);
            Feedback?.establishProperties();
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_digital, o.kLogToggle, name, device.hasUi));

            // A device without UI declares nothing at all. Otherwise the wrapper button is added
            // only when this control has its own UI, and the feedback block declares no attributes
            // here.
            if (!device.hasUi) return;
            if (hasUi)
            {
                Button?.establishAttributes(name + o.kStringSufix_Button, o.kStringSufix_ButtonDescription, string.Empty, false);
            }
            Prompts.establishAttributes();
            Relay?.establishAttributes();
            AutoClose?.establishAttributes();
        }
        
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_digitalEnd, o.kLogToggle, name, hasUi));

            if (hasUi)
            {
                Button.retrieveAttributes();
            }
            
            Prompts.retrieveAttributes();
            Relay.retrieveAttributes();
            AutoClose.retrieveAttributes();
            
            // These button flags are set even without UI: hasNavigation is always the opposite of
            // hasAction, which mirrors device.hasClick, and the icon comes from the relay.
            Button.Value.hasAction      = device.hasClick;
            Button.Value.hasNavigation  = !Button.Value.hasAction;
            Button.Value.icon           = Relay.getIcon();
            
            // Without UI, the child names stay as they were set through Name.
            if (!hasUi)
                return;
            
            Button.initializeUI();
            // From here on, the children label themselves with the button's uiText, overriding the
            // value given through Name.
            Relay.Name = Button.Value.uiText;
            AutoClose.Name = Button.Value.uiText;
            Feedback.Name = Button.Value.uiText;
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_establish_digitalAction, o.kLogToggle, name, hasUi));

            if (hasUi)
            {
                Button?.establishActions(false);
            }
            
            Relay?.establishActions();
            AutoClose?.establishActions();
            Feedback?.establishActions();
        }

        private bool AttributesRead
        {
            get { return mAttributesRead; }
            set { mAttributesRead = value; }
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(o.kLogToggle + name + o.kLog_busy_establishEvents);
            Relay?.establishEvents();
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_createString, o.kLogToggle, name, indent, device.hasAuto));            
            // If both children are null, the concatenation yields an empty string rather than
            // null.
            return Relay?.createUI(indent) + AutoClose?.createUI(indent, false);
        }

        /// <summary>
        /// Builds uiText + separator + state + subscribe suffix. The countdown handler builds the
        /// same shape, with the remaining time in place of the state.
        /// </summary>
        private string UiText(string state)
        {
            return Button.Value.uiText + o.kStrUiXSeparator + state + o.kStrUiXSubscribeSub;
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyInitializeToggle + ButtonOn.text + o.kStrUiToggleAppend + ButtonOff.text);

            if (hasUi)
            {
                Button?.initializeUI(UiText(Relay?.getFB()), Relay?.getIcon());
            }

            Relay?.initializeUI();
            AutoClose?.initializeUI();
            Feedback?.initializeUI();
            // Updated lets updateUI run this initialisation only on its first call.
            Updated = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {            
            onConsole?.Invoke(string.Format(o.kLog_busy_updateui, o.kLogToggle, name, Value));

            if (!Updated)
            {
                initializeUI();
            }

            // The relay is always refreshed, and the auto-close block is shown according to
            // device.hasAuto.
            Relay?.updateUI(true);
            AutoClose?.updateUI(device.hasAuto, true);
        }

        public void resetUi()
        {
            onStateChanged?.Invoke(Relay?.getIcon(), Relay?.getFB());
        }

        private void ButtonOnButtonPressed()
        {            
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyButtonHandleToggle);

            Relay.handleToggle();
        }

        /// <summary>
        /// A direct relay press marks the state as user-chosen and cancels a running countdown, so
        /// the switch-on that follows does not start auto-close.
        /// </summary>
        private void RelayOnButtonPressed()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyRelayButton);
            onButtonPressed?.Invoke();
            mAlreadyClicked = true;
            AutoClose?.cancelTimer();
        }

        private void onRelayStateChanged()
        {
            onConsole?.Invoke(string.Format(o.kLog_busy_status, o.kLogToggle, name, hasUi, device.hasAuto, Relay.Value, mAlreadyClicked, Relay.isWaiting));
            
            // Enables the auto-close control only while the relay is off.
            AutoClose?.updateUI(device.hasAuto, !Relay.Value);

            // Once the relay is off (not merely waiting for feedback after a press), a later
            // on-transition may start the countdown again.
            if (!Relay.Value && !Relay.isWaiting) mAlreadyClicked = false;

            // Example: feedback turns the relay on while mAlreadyClicked is false and nothing is
            // waiting, so the timer starts. The same change after RelayOnButtonPressed leaves the
            // timer idle, and so does device.forceFeedback.
            if (Relay.Value && !mAlreadyClicked && !Relay.isWaiting && !device.forceFeedback)
            {
                AutoClose?.startTimer();
            }
        }

        /// <summary>
        /// Switches the relay on and starts the countdown at once, unless the relay is waiting for
        /// feedback. Clearing mAlreadyClicked lets the state change or feedback that ends the wait
        /// start the timer instead.
        /// </summary>
        private void AutoCloseOnButtonPressed()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyButtonEnd);
            onButtonPressed?.Invoke();
            Relay.setRelay(true, false);

            if (!Relay.isWaiting)
            {
                AutoClose?.startTimer();
            }
            mAlreadyClicked = false;
        }

        private void AutoCloseOnOnTimerStarted()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyTimerStart);
        }

        private void AutoCloseOnOnTimerExpiration()
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyTimerFinish);
            // When the countdown runs out, the relay is switched off.
            Relay?.setRelay(false, false);
        }

        /// <summary>
        /// All writes happen inside one batched update from the entity's PropertyChangeTracker,
        /// which is closed when the using block ends. With UI, the button label shows the remaining
        /// time in UiText's format, and the list sub-page property also gets it when IsList is set.
        /// Without UI, the level and value properties both carry it.
        /// </summary>
        private void AutoCloseOnOnTimerCountDown(string countdown)
        {
            using (var changeBlock = ((BaseDriverEntity)owner.Base).PropertyChangeTracker.StartBatchedUpdate())
            {
                if (hasUi)
                {
                    Button?.initializeUI(Button.Value.uiText + o.kStrUiXSeparator + countdown
                                                               + o.kStrUiXSubscribeSub);
                    
                    if(IsList)
                    {
                        ((SOLNOTECProperty<string>)owner.Properties[UserSubPage]).Value = countdown;
                    }
                        
                }
                else
                {
                    ((SOLNOTECProperty<string>)owner.Properties[o.kString_level]).Value = countdown;
                    ((SOLNOTECProperty<string>)owner.Properties[o.kString_value]).Value = countdown;
                }
            }
        }

        /// <summary>
        /// Feedback always sets the relay, with true as the second argument, unlike the timer and
        /// button paths. With device.useOnlyFeedback the timer logic is skipped; otherwise an
        /// on-value without a prior user press starts the countdown.
        /// </summary>
        private void FeedbackOnOnFeedbackReceived(bool value)
        {
            onConsole?.Invoke(o.kLog_busy_toggle + name + o.kLog_busyReceivedFeedback);

            Relay.setRelay(value, true);

            if (device.useOnlyFeedback)
                return;

            if (value && !mAlreadyClicked)
            {
                AutoClose?.startTimer();
            }
        }
    }
}
