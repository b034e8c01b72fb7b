/*
 * Wraps a relay-style on/off control with a navigation button, prompts, an auto-close countdown
 * and external feedback, and keeps the names, IDs and lifecycle calls of these parts in step. The
 * constructor gives each child a consecutive block of IDs. The base-class lifecycle methods then
 * pass each call on to the children, and they include the button only when hasUI is set. Button
 * presses toggle the relay. Relay state changes and on-feedback decide whether the auto-close
 * timer starts, and timer expiry switches the relay off. The _isManual flag, shared by these
 * handlers, stops a manual relay press from restarting the countdown, and Link must run first
 * because it wires all of these handlers.
 */
using System;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggle : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Published ID count for this control, read as ClassName.totalIDs in the same way this
        /// class reads its children's counts to advance id.
        /// </summary>
        public const int totalIDs = 6;
        /// <summary>
        /// Raised by resetUi with the relay's icon as the first argument and its feedback text as
        /// the second.
        /// </summary>
        public Action<string, string> onStateChanged;
        /// <summary>
        /// Raised on relay and auto-close button presses. Link also adds the handlers present at
        /// that moment to the auto-close onValueChanged event, so handlers assigned after Link only
        /// see the direct press paths.
        /// </summary>
        public Action onButtonPressed;

        private CPLLCSDKUIXButton _on;
        private CPLLCSDKUIXButton _off;
        private CPLLCSDKUIXButton _nav;
        private string _uiPage;
        /// <summary>
        /// Property key derived from the page by CPLLCSDKUIX.uiPageSubTitle. Countdown ticks write
        /// to it only once _uiForce has been set by the uiPage setter.
        /// </summary>
        private string _uiSub;
        private bool _uiForce;

        /// <summary>
        /// Builds the children in a fixed order and gives each a consecutive ID range: the button
        /// takes id itself, then prompts, relay, auto-close and feedback each start where the
        /// previous block's totalIDs ends. For example, with id 20 the button gets 20, the prompts
        /// start at 21, and the relay starts at 21 plus the prompts' totalIDs. The on and off
        /// buttons are shared by the relay, auto-close and feedback children.
        /// </summary>
        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false)
        {
            Owner = owner;
            Device = device;
            isProp = Device.coverType;

            _on = on;
            _off = off;
            ID = id;
            isProp = isList;

            // The navigation key is built from Name while the object is still being constructed;
            // the Name setter rebuilds it from the name given, so each toggle gets its own key.
            _nav = new CPLLCSDKUIXButton
            {
                active = false,
                navigation = string.Format("aToggle{0}", Name)
            };

            Button = new CPLLCSDKExtensionUIButton(Owner, Device, _nav, id);
            id++;

            prompts = new CPLLCSDKExtensionUIPrompts(Owner, Device, id);
            id += CPLLCSDKExtensionUIPrompts.totalIDs;

            _relay = new CPLLCSDKExtensionUIRelay(Owner, Device, _on, _off, id);
            id += CPLLCSDKExtensionUIRelay.totalIDs;

            _autoClose = new CPLLCSDKExtensionUIAutoClose(Owner, Device, _on, _off, id, true);
            id += CPLLCSDKExtensionUIAutoClose.totalIDs;

            _feedback = new CPLLCSDKExtensionUIFeedback(Owner, device, _on, _off, id);
            id += CPLLCSDKExtensionUIFeedback.totalIDs;
        }

        /// <summary>
        /// Write-only. It stores the page, derives the sub-title property key from it and sets
        /// _uiForce, so later countdown ticks also write that property. The page is also passed on
        /// to the relay.
        /// </summary>
        public string uiPage
        {
            set
            {
                _uiPage = value;
                _uiSub = CPLLCSDKUIX.uiPageSubTitle(value);
                _uiForce = true;

                _relay.uiPage = value;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the relay; this class keeps no copy of the on/off state.
        /// </summary>
        public bool Value
        {
            get { return _relay.Value; }
            set { _relay.Value = value; }
        }

        #region IKeyName Implementation
        /// <summary>
        /// Setting Name rewrites the button's navigation key and renames the relay, auto-close and
        /// feedback children, but not the prompts. It dereferences Button and the children, which
        /// the constructor creates.
        /// </summary>
        public override string Name
        {
            get
            {
                return nameExtension;
            }
            set
            {
                nameExtension = value;
                Button.Value.navigation = string.Format("aToggle{0}", value);
                _relay.Name = value;
                _autoClose.Name = value;
                _feedback.Name = value;
            }
        }
        #endregion

        /// <summary>
        /// Created by the constructor around _nav. Its navigation key is what the Name setter
        /// rewrites and what establishProperties reads.
        /// </summary>
        public CPLLCSDKExtensionUIButton Button { get; set; }
        private CPLLCSDKExtensionUIPrompts prompts;
        private CPLLCSDKExtensionUIRelay _relay;
        private CPLLCSDKExtensionUIAutoClose _autoClose;
        private CPLLCSDKExtensionUIFeedback _feedback;

        /// <summary>
        /// Label, feedback text and icon all come from the relay.
        /// </summary>
        public string getLabel()
        {
            return _relay.getLabel();
        }
        public string getFB()
        {
            return _relay.getFB();
        }
        public string getIcon()
        {
            return _relay.getIcon();
        }

        #region IGenericUI Implementation
        /// <summary>
        /// Disposes each child built in the constructor; the button is disposed even when hasUI is
        /// false, because it is always created.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "Dispose");

            Button?.Dispose();
            prompts?.Dispose();
            _relay?.Dispose();
            _autoClose?.Dispose();
            _feedback?.Dispose();
        }

        /// <summary>
        /// Console handlers are attached only when isTesting is true, while exception handlers are
        /// always attached. The button's press handler is attached only with hasUI. The relay,
        /// auto-close and feedback children are wired first and then linked. Each call adds every
        /// handler again, so a second call would deliver each event twice.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "Link: Started");

            if (hasUI)
            {
                if (isTesting) Button.onConsole += onConsole;
                Button.onException += onException;
                Button.onButtonPressed += _lBTN_onButtonPressed;
            }

            if (isTesting) prompts.onConsole += onConsole;
            prompts.onException += onException;

            if (isTesting) _relay.onConsole += onConsole;
            _relay.onException += onException;
            _relay.onButtonPressed += _relay_onButtonPressed;
            _relay.onStateChanged += _relay_onStateChanged;
            _relay.Link(isTesting);

            if (isTesting) _autoClose.onConsole += onConsole;
            _autoClose.onException += onException;
            _autoClose.onButtonPressed += _autoClose_onButtonPressed;
            // Adds the onButtonPressed handlers present at this moment; later changes to
            // onButtonPressed do not reach this subscription.
            _autoClose.onValueChanged += onButtonPressed;
            _autoClose.onTimerStarted += _lAutoClose_timerStart;
            _autoClose.onTimerExpiration += _lAutoClose_timerExpire;
            _autoClose.onCountDown += _lAutoClose_onCountDown;
            _autoClose?.Link(isTesting);

            if (isTesting) _feedback.onConsole += onConsole;
            _feedback.onException += onException;
            _feedback.onFeedbackReceived += _lFB_onFeedbackReceived;
            _feedback?.Link(isTesting);
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "Establish Properties: Started");

            // The key comes from the button's navigation key, which is "aToggle" followed by the
            // name, and the property starts with a null value.
            string pageSubTitle = CPLLCSDKUIX.uiPageSubTitle(Button.Value.navigation);
            Owner.Properties[pageSubTitle] = new SOLNOTECProperty<string>(Owner, pageSubTitle, null);

            if (hasUI)
            {
                Button?.establishProperties();
            }

            _relay?.establishProperties();
            _autoClose?.establishProperties(600);
            _feedback?.establishProperties();
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\thasUI: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUIToggle", Name, Device.hasUi));
            // Without device UI nothing is established here, including the prompts, relay and
            // auto-close attributes. Feedback attributes are never established by this method.
            if (!Device.hasUi)
            {
                return;
            }

            if (hasUI)
            {
                Button?.establishAttributes(Name + "_UX_VOL", "Toggle", string.Empty);
            }
            prompts?.establishAttributes();
            _relay?.establishAttributes();
            _autoClose?.establishAttributes();
        }

        /// <summary>
        /// The children are read before the button flags are set. The action and navigation flags
        /// are set even when hasUI is false, which relies on Button always existing.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\thasNav: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUIToggle", Name, hasUI));

            if (hasUI)
            {
                Button.retrieveAttributes();
            }

            prompts?.retrieveAttributes();
            _relay?.retrieveAttributes();
            _autoClose?.retrieveAttributes();

            // Exactly one flag ends up true. For example, hasClick true gives action true and
            // navigation false.
            Button.Value.hasAction = Device.hasClick;
            Button.Value.hasNavigation = !Button.Value.hasAction;

            Button.Value.icon = _relay.getIcon();

            if (!hasUI)
            {
                return;
            }

            Button.initializeUI();

            // These assignments rename the children directly rather than through the Name setter,
            // so nameExtension and the navigation key keep the earlier name.
            _relay.Name = Button.Value.uiText;
            _autoClose.Name = Button.Value.uiText;
            _feedback.Name = Button.Value.uiText;
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\thasUI: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUIToggle", Name, hasUI));

            if (hasUI)
            {
                Button?.establishActions();
            }
            _relay?.establishActions();
            _autoClose?.establishActions();
            _feedback?.establishActions();
        }

        private bool _uiActSub;

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "establishEvents: Started");

            // Only the relay registers events; the button, auto-close and feedback children are
            // not called here.
            _relay?.establishEvents();
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\ttabs: {3}\thasAuto: {4}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUIToggle", Name, indent, Device.hasAuto));

            // Concatenates the relay markup and the auto-close markup. A null child contributes
            // nothing, since C# string concatenation treats null as empty.
            return _relay?.createUI(indent) + _autoClose?.createUI(indent, false);
        }

        /// <summary>
        /// Example: uiText "Door" and value "Open" give
        /// "Door&lt;p&gt;&lt;i&gt;Open&lt;/i&gt;&lt;/p&gt;", which is the label followed by the
        /// value as an italic paragraph.
        /// </summary>
        private string formatPrompt(string value)
        {
            return Button.Value.uiText + "<p><i>" + value + "</i></p>";
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "initializeUI: Started" + "\tON: " + _on.text + "\tOFF: " + _off.text);

            if (hasUI)
            {
                // The button's prompt shows the relay's feedback text under its label, together
                // with the relay's icon.
                Button?.initializeUI(formatPrompt(_relay?.getFB()), _relay?.getIcon());
            }

            _relay?.initializeUI();
            _autoClose?.initializeUI();
            _feedback?.initializeUI();
            // Marks initialization so that updateUI does not repeat it.
            _initialized = true;
        }

        /// <summary>
        /// Initializes lazily on the first call, then refreshes the relay and the auto-close. The
        /// auto-close is shown according to Device.hasAuto, with true as its second argument.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: initializeUI: Started\tstatus: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUIToggle", Name, Value));

            if (!_initialized)
            {
                initializeUI();
            }

            _relay?.updateUI();
            _autoClose?.updateUI(Device.hasAuto, true);
        }
        #endregion
        /// <summary>
        /// Runs on each relay state change, and refreshes the auto-close with the negated relay
        /// value as its second argument. The timer starts only if all four conditions hold: for
        /// example, relay on, _isManual false, not waiting and forceFeedback false start it, and
        /// any one of these failing skips it.
        /// </summary>
        private void _relay_onStateChanged()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: _relay_onStateChanged\thasUI: {3}\thasAuto: {4}\tvalue: {5}\tmanual: {6}\twaiting: {7}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUIToggle", Name, hasUI, Device.hasAuto, _relay.Value, _isManual, _relay.isWaiting));

            _autoClose?.updateUI(Device.hasAuto, !_relay.Value);

            // Once the relay is off (not merely waiting for feedback after a press), a later
            // on-transition may start the countdown again.
            if (!_relay.Value && !_relay.isWaiting) _isManual = false;

            if (_relay.Value && !_isManual && !_relay.isWaiting && !Device.forceFeedback)
            {
                _autoClose?.startTimer();
            }
        }

        /// <summary>
        /// Shared by the press, state-change and feedback handlers. A relay press sets it; an
        /// auto-close press, or the relay reaching off while not waiting, clears it.
        /// </summary>
        private bool _isManual;
        /// <summary>
        /// The navigation button's press does nothing here except ask the relay to toggle.
        /// </summary>
        private void _lBTN_onButtonPressed()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "_lBTN_onButtonPressed: Started");

            _relay.handleToggle();
        }

        /// <summary>
        /// A manual relay press marks the state as manual, which suppresses auto-close restarts
        /// until the relay turns off or the auto-close button clears the flag.
        /// </summary>
        private void _relay_onButtonPressed()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "_lRelay_onButtonPressed: Started");

            onButtonPressed?.Invoke();
            _isManual = true;
            _autoClose?.cancelTimer();
        }

        /// <summary>
        /// Turns the relay on with false as the second setRelay argument, whereas feedback passes
        /// true. If the relay is waiting, the timer is left to _lFB_onFeedbackReceived, which
        /// starts it on on-feedback when the state is not manual; clearing _isManual at the end
        /// allows that.
        /// </summary>
        private void _autoClose_onButtonPressed()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "_autoClose_onButtonPressed: Started");
            onButtonPressed?.Invoke();
            _relay.setRelay(true, false);

            if (!_relay.isWaiting)
            {
                _autoClose?.startTimer();
            }

            _isManual = false;
        }

        #region AutoClose
        private void _lAutoClose_timerStart()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "_lAutoClose_timerStart: Started");
        }

        /// <summary>
        /// Turns the relay off when the auto-close countdown runs out; feedback can also turn it
        /// off through _lFB_onFeedbackReceived.
        /// </summary>
        private void _lAutoClose_timerExpire()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "_lAutoClose_timerExpire: Started");

            _relay?.setRelay(false, false);
        }
        #endregion
        /// <summary>
        /// Each countdown tick is written inside a batched update, opened on the owner's property
        /// change tracker and closed by the using block. With hasUI, the tick rewrites the button
        /// prompt and writes the sub-title property only after uiPage has been set. Without UI, the
        /// text goes to the two generic trigger properties instead.
        /// </summary>
        private void _lAutoClose_onCountDown(string value)
        {
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                if (hasUI)
                {
                    Button?.initializeUI(formatPrompt(value));

                    if (_uiForce)
                    {
                        ((SOLNOTECProperty<string>)Owner.Properties[_uiSub]).Value = value;
                    }
                }
                else
                {
                    ((SOLNOTECProperty<string>)Owner.Properties["solnotec.sdk.generic.trigger_ui_state"]).Value = value;
                    ((SOLNOTECProperty<string>)Owner.Properties["solnotec.sdk.generic.trigger_ui_fb"]).Value = value;

                }
            }
        }

        /// <summary>
        /// Feedback sets the relay with true as the second argument, and with
        /// Device.useOnlyFeedback the handler stops there. Otherwise, on-feedback (data true)
        /// starts the countdown unless the state is manual, and off-feedback never starts it.
        /// </summary>
        private void _lFB_onFeedbackReceived(bool data)
        {
            onConsole?.Invoke("CPLLCSDKExtensionUIToggle[" + Name + "]\t" + "_lFB_onFeedbackReceived: Started");

            _relay.setRelay(data, true);

            if (Device.useOnlyFeedback)
            {
                return;
            }

            if (data && !_isManual)
            {
                _autoClose?.startTimer();
            }
        }

        /// <summary>
        /// Re-announces the relay's current icon and feedback text to onStateChanged listeners
        /// without changing any state.
        /// </summary>
        public void resetUi()
        {
            onStateChanged?.Invoke(_relay?.getIcon(), _relay?.getFB());
        }
    }
}
