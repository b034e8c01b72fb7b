/*
 * Drives an open/stop/close cover control for one device. Presses on its three child buttons all
 * pass through manageState, which either starts a timed transition or commits the new state at
 * once, then refreshes the buttons and the owner's main title, icon and status properties. Value
 * true stands for closed and false for open, and it is saved to configuration as "on" or "off". A
 * timer built from the device's transition times ends a move, while feedback-only devices wait
 * until setValue or setState(…, true) reports the real position. Triggers stay silent until
 * establishEvents succeeds, and presses reach manageState only after Link wires the buttons.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOCS : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIOCS";
        bool _useEnabled { get; set; }
        string _OCSStateType { get; set; }
        public CPLLCSDKUIXButton Open { get; set; }
        public CPLLCSDKUIXButton Close { get; set; }
        public CPLLCSDKUIXButton Stop { get; set; }
        bool _alwaysTrigger { get; set; }
        public string ioOnOffSave { get; set; }
        public bool Value { get; set; }
        public bool isWaiting { get; set; }
        public bool isMoving { get; set; }
        CPLLCSDKExtensionUIButton OpenButton { get; set; }
        CPLLCSDKExtensionUIButton CloseButton { get; set; }
        CPLLCSDKExtensionUIButton StopButton { get; set; }
        SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Matches the three child buttons: Open takes the given id, Stop id + 1 and Close id + 2.
        /// </summary>
        public const int totalIDs = 3;

        string _ceClosing { get; set; }
        string _ceOpening { get; set; }
        public Action onStateChanged;
        public Action onButtonPressed;
        public Action onStopButtonPressed;
        public Action onTransitionStarted;
        public Action onTransitionStopped;
        public Action onTransitionStoppedClosing;
        public Action onTransitionStoppedOpening;


        public string getLabel()
        {
            // Returns the Close text while Value is true (closed) and the Open text otherwise.
            return Value ? Close.uiText : Open.uiText;
        }

        public string getIcon()
        {
            // Shows a spinner both during a timed move and while a feedback-only device waits for
            // its position report.
            return (isMoving || isWaiting) ? "icSpinner" : Value ? Close.icon : Open.icon;
        }

        public string getFB()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] getFB M:{2} W:{3} V:{4}", UIX, this._OCSStateType, isMoving, isWaiting, Value));
            // Picks in order: moving, then waiting, then the settled label. Example: Value true,
            // waiting, so it reads "Waiting for " + Open.uiFeedback + " Feedback". Inside
            // manageState this runs before Value is written, so Value is still the state being
            // left.
            return isMoving ? Value ? Close.uiMoving : Open.uiMoving : isWaiting ? "Waiting for " + (Value ? Open.uiFeedback : Close.uiFeedback) + " Feedback" : Value ? Close.uiFeedback : Open.uiFeedback;
        }

        public eTriStateType getType()
        {
            // While moving, Value true reports Opening: inside manageState the refresh runs before
            // Value changes, so leaving closed reads as Opening.
            return isMoving ? Value ? eTriStateType.Opening : eTriStateType.Closing : Value ? eTriStateType.Closed : eTriStateType.Opened;
        }

        public bool State()
        {
            // Net result is true only when idle and Value is true; any moving state gives false.
            bool result = !isMoving;
            if (!isMoving && !Value) result = false;
            return result;
        }

        public CPLLCSDKExtensionUIOCS(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, int id, bool isList = false, bool alwaysTrigger = false)
        {
            _owner = owner;
            _device = device;
            _OCSStateType = _device.coverType;
            Open = open;
            Close = close;
            Stop = stop;
            _alwaysTrigger = alwaysTrigger;
            _isList = isList;
            _id = id;
            Value = _device.isOn;
            // These three keys use the id as passed, with three digits, so id 5 gives "oc005Save",
            // "oc005Closing" and "oc005Opening".
            ioOnOffSave = string.Format("oc{0:000}Save", _id);
            _ceClosing = string.Format("oc{0:000}Closing", _id);
            _ceOpening = string.Format("oc{0:000}Opening", _id);

            OpenButton = new CPLLCSDKExtensionUIButton(_owner, _device, Open, _id);
            // The pre-increments leave _id at id + 2. With id 5 the buttons get 5, 6 and 7, and
            // the get* keys and toggle action below are formatted from 7, for example
            // "007ocsSave".
            StopButton = new CPLLCSDKExtensionUIButton(_owner, _device, Stop, ++_id);
            CloseButton = new CPLLCSDKExtensionUIButton(_owner, _device, Close, ++_id);
        }

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] Dispose");
            // The pending transition timer goes first, then the three child buttons.
            _timer?.Dispose();
            OpenButton?.Dispose();
            StopButton?.Dispose();
            CloseButton?.Dispose();
        }

        public override void Link(bool isTesting = false)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] Link  {2}", UIX, _OCSStateType, isTesting));

                // Console output is forwarded only when testing; exceptions are always forwarded.
                if (isTesting) OpenButton.onConsole += onConsole;
                OpenButton.onException += onException;
                OpenButton.onButtonPressed += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] openButtonPressed");
                    // Open maps to false because false is the open state.
                    handleButtonPress(false);
                };

                if (isTesting) CloseButton.onConsole += onConsole;
                CloseButton.onException += onException;
                CloseButton.onButtonPressed += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] closeButtonPressed");
                    // Close maps to true, the closed state.
                    handleButtonPress(true);
                };

                if (isTesting) StopButton.onConsole += onConsole;
                StopButton.onException += onException;
                StopButton.onButtonPressed += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] stopButtonPressed");
                    handleStop();
                };
            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}[{_OCSStateType}] Link", e);
            }
        }

        void handleStop()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] handleStop");
            // The enable check runs before anything changes, so an unlicensed or disabled owner
            // leaves the move running.
            if (!_owner.isLicensed || !_owner.isEnabled) return;

            // Moving must be cleared before manageState below, or its moving guard would drop the
            // non-feedback call.
            _timer?.Dispose();
            
            isMoving = false;

            onStopButtonPressed?.Invoke();

            // Value here is the state the move was heading for when it is not feedback-only, so
            // stopping a close fires onTransitionStoppedClosing.
            if (Value) onTransitionStoppedClosing?.Invoke();
            else onTransitionStoppedOpening?.Invoke();
            
            // A stop always lands on open (false). hasTransitionCompleted skips a new timer, so
            // the normal path fires Opened and, unless the device is feedback-only, saves "off".
            Value = false;
            manageState(isFeedback: false, state: Value, hasTransitionCompleted: true);
        }

        public void handleToggle()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] handleToggle {2}:{3}:{4}:{5}", UIX, _OCSStateType, Value, isMoving, Stop.active, _owner.isEnabled));
            if (!_owner.isEnabled || !_owner.isLicensed) return;
            // With Stop enabled, a toggle during a move is passed in as feedback false: it ends
            // the move and commits open. Without Stop, toggles during a move are ignored.
            if (Stop.active)
            {
                if (isMoving)
                {
                    manageState(false, true);
                    return;
                }

            }
            else
            {
                if (isMoving) return;
            }

            onButtonPressed?.Invoke();

            // The request targets the opposite of the current Value and may start a timed
            // transition.
            manageState(!Value);
        }

        /// <summary>
        /// The timer is disposed and the move ended, so manageState takes a non-feedback call made
        /// while moving too.
        /// </summary>
        public void setState(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] setState {2}:{3}", UIX, _OCSStateType, state, isFeedback));
            _timer?.Dispose();
            isMoving = false;
            manageState(state, isFeedback);
        }

        void handleButtonPress(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] handleButtonPress {2}:{3}", UIX, _OCSStateType, state, isFeedback));
            // onButtonPressed fires even when manageState then drops the request because a move is
            // running.
            onButtonPressed?.Invoke();
            manageState(state, isFeedback);
        }

        /// <summary>
        /// Central state machine. A non-feedback request is dropped while moving, so only feedback
        /// (or setState, which ends the move first) can interrupt a running transition. The feedback path always clears moving and waiting
        /// and commits the state. The normal path may start a timed transition, and it commits
        /// Value only when the device does not rely solely on feedback.
        /// </summary>
        void manageState(bool state, bool isFeedback = false, bool hasTransitionCompleted = false)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] manageState S:{2} M:{3} F:{4} FO:{5} HTC:{6}", UIX, _OCSStateType, state, isMoving, isFeedback, _device.useOnlyFeedback, hasTransitionCompleted));
                onConsole?.Invoke(string.Format("{0}[{1}] manageState E:{2} L:{3}", UIX, _OCSStateType, _owner.isEnabled, _owner.isLicensed));

                if (!_owner.isEnabled || !_owner.isLicensed) return;

                if (isMoving && !isFeedback) return;

                // Cancels any pending stopTransition so a feedback report mid-move ends the move
                // itself.
                _timer?.Dispose();

                // Groups the property writes from updateUI into one batched update.
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    if (isFeedback)
                    {
                        onConsole?.Invoke(string.Format("{0}[{1}] manageState Feedback Only {2}", UIX, this._OCSStateType, state));
                        isWaiting = false;
                        isMoving = false;
                        updateState(state);
                        updateUI();
                        onStateChanged?.Invoke();
                     
                        // Feedback true means closed, so the Closed trigger and the
                        // closing-stopped callback fire.
                        if (state)
                        {
                            triggerClosed();
                            onTransitionStoppedClosing?.Invoke();
                        }
                        else
                        {
                            triggerOpened();
                            onTransitionStoppedOpening?.Invoke();
                        }
                    }
                    else
                    {
                        onConsole?.Invoke(string.Format("{0}[{1}] manageState Normal {2}:{3}:{4}:{5}", UIX, _OCSStateType, isMoving, state, _device.useOnlyFeedback, hasTransitionCompleted));
                        if (isMoving) return;
                        // Feedback-only devices enter waiting, which keeps the spinner and the
                        // "Waiting for" status until feedback arrives.
                        isWaiting= _device.useOnlyFeedback;
                        // Example: Value true (closed) and Open pressed gives state false. The
                        // timer takes transitionOpen, and if that is nonzero isMoving becomes
                        // true. updateUI then shows Close.uiMoving, triggerClosing fires, and
                        // Value is set to false at the end.
                        if (!hasTransitionCompleted)
                            startTransition(state);

                        updateUI();
                        onStateChanged?.Invoke();

                        if (isMoving) onTransitionStarted?.Invoke();

                        if (state)
                        {
                            // While moving, the event named for the state being left fires. A
                            // close request (true) fires the Opening event, whose text comes from
                            // Open.uiMoving.
                            if (isMoving) triggerOpening();
                            else triggerClosed();
                        }
                        else
                        {
                            if (isMoving) triggerClosing();
                            else triggerOpened();
                        }

                        // Feedback-only devices keep the old Value here; only the feedback path
                        // changes it.
                        if (!_device.useOnlyFeedback)
                            updateState(state);
                    }

                }


            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] handleButtonPress", e);
            }
        }

        void updateState(bool state)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] updateState {2}", UIX, _OCSStateType, state));

            // The saved key is the one retrieveAttributes reads back, so the state survives a
            // restart.
            Value = state;

            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, getSave(), Value ? "on" : "off");
        }

        /// <summary>
        /// Holds the last trigger sent: 1 opening, 2 opened, 3 closing, 4 closed. The same trigger
        /// twice in a row is sent once. The value is recorded even before events exist, so the
        /// first trigger after establishEvents is skipped if it matches.
        /// </summary>
        int _lastTrigger{ get; set; }
        void triggerOpening()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] triggerOpening");
            if (_lastTrigger != 1 && _eventsExist) _owner.Events[_ceOpening].Trigger();
            _lastTrigger = 1;
        }

        void triggerOpened()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] triggerOpened");
            // Opened and Closed reuse the Open and Close buttons' events rather than events of
            // their own.
            if (_lastTrigger != 2 && _eventsExist) OpenButton.triggerEvent();
            _lastTrigger = 2;
        }

        void triggerClosing()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] triggerClosing");
            if (_lastTrigger != 3 && _eventsExist) _owner.Events[_ceClosing].Trigger();
            _lastTrigger = 3;
        }

        void triggerClosed()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] triggerClosed");
            if (_lastTrigger != 4 && _eventsExist) CloseButton.triggerEvent();
            _lastTrigger = 4;
        }

        void startTransition(bool direction)
        {

            // A device without transition times never moves; its state applies at once.
            ICPLLCTransition transition = _device as ICPLLCTransition;
            if (transition == null) return;

            onConsole?.Invoke(string.Format("{0}[{1}] startTransition {2} [{3}:{4}]", UIX, _OCSStateType, direction, transition.transitionClose, transition.transitionOpen));

            // Direction true means closing, so it uses transitionClose.
            var transitionTime = direction ? transition.transitionClose : transition.transitionOpen;

            // A zero time leaves isMoving false, so manageState treats the change as instant.
            if (transitionTime == 0) return;

            _timer?.Dispose();
            // The timer calls stopTransition once transitionTime has elapsed; a previous timer is
            // disposed first so only one is pending.
            _timer = new SOLNOTECTimer(stopTransition, (int)transitionTime);
            isMoving = true;
        }

        void stopTransition()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] stopTransition {2}", UIX, _OCSStateType, _device.useOnlyFeedback));
            onTransitionStopped?.Invoke();
            _timer?.Dispose();
            // isMoving is cleared before calling manageState so its moving guard lets the
            // completion through.
            isMoving = false;

            if (Value) onTransitionStoppedClosing?.Invoke();
            else onTransitionStoppedOpening?.Invoke();

            onStateChanged?.Invoke();
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                // A feedback-only device still waiting only redraws and keeps Value. Otherwise the
                // move completes through manageState with hasTransitionCompleted, which fires
                // Opened or Closed from Value without starting another timer.
                if (_device.useOnlyFeedback && isWaiting)
                {
                    updateUI();
                } 
                else
                {
                    manageState(Value, false, hasTransitionCompleted: true);
                }
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] establishProperties");
            CloseButton.establishProperties();
            StopButton.establishProperties();
            OpenButton.establishProperties();
        }

        string getSave()
        {
            // The following keys are all formatted from _id as it stands after construction (id +
            // 2).
            return string.Format("{0:000}ocsSave", _id);
        }

        string getTitle()
        {
            return string.Format("{0:000}ocsHeader", _id);
        }

        string getStop()
        {
            return string.Format("{0:000}ocsStop", _id);
        }

        string getIcon(string command)
        {
            return string.Format("{0:000}ocsIcon{1}", _id, command);
        }

        string getText(string command)
        {
            return string.Format("{0:000}ocsText{1}", _id, command);
        }

        string getFeed(string command)
        {
            return string.Format("{0:000}ocsFeed{1}", _id, command);
        }

        string getMove(string command)
        {
            return string.Format("{0:000}ocsMove{1}", _id, command);
        }
        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes {2}", UIX, this._OCSStateType, _device.promptFields));

            // The saved state defaults to "off", which reads back as open.
            _owner.nd.addData(getSave(), "off");
            // The Stop checkbox is offered only when the device asks for it, and its default is
            // that same flag.
            if(_device.promptStop)
                _owner.nd.addBoolean(getStop(), "Enable Stop Button", "If checked, display the stop button", _device.promptStop, true, false);

            // Without promptFields only the save key and stop option exist, and retrieveAttributes
            // stops at the same point.
            if (!_device.promptFields) return;

            // List entries get no page title field.
            if (!_isList)
            {
                string checkTitle = CPLLCIO.checkTranslation(_device.uiTitle);
                onConsole?.Invoke("CPLLCSDKXUIOCS[" + _type + "] establishAttributes " + _device.uiTitle + "::::" + checkTitle);
                _owner.nd.addString(getTitle(), "Control Page Title", "Control Page Title to Display", checkTitle, true, false);
            }

            //CLOSE
            _owner.nd.addString(getIcon("Close"), _type + " " + Close.uiText + " Icon", "Icon to display when toggled " + Close.uiText, Close.icon, true, false);
            _owner.nd.addString(getText("Close"), _type + " " + Close.uiText + " Text", "Text to display on the UI " + Close.uiText + " button", Close.uiText, true, false);
            _owner.nd.addString(getFeed("Close"), _type + " " + Close.uiText + " Feedback", "Feedback to display when toggle " + Close.uiText, Close.uiFeedback, true, false);
            // The Close moving text describes the move toward Open, matching how getFB shows
            // Close.uiMoving while leaving closed.
            _owner.nd.addString(getMove("Close"), _type + " " + Close.uiText + " Transition to " + Open.uiText, "Feedback to display when transitioning to " + Open.uiText, Close.uiMoving, true, false);

            //OPEN
            _owner.nd.addString(getIcon("Open"), _type + " " + Open.uiText + " Icon", "Icon to display when toggled " + Open.uiText, Open.icon, true, false);
            _owner.nd.addString(getText("Open"), _type + " " + Open.uiText + " Text", "Text to display on the UI " + Open.uiText + " button", Open.uiText, true, false);
            _owner.nd.addString(getFeed("Open"), _type + " " + Open.uiText + " Feedback", "Feedback to display when toggled " + Open.uiText, Open.uiFeedback, true, false);
            _owner.nd.addString(getMove("Open"), _type + " " + Open.uiText + " Transition to " + Close.uiText, "Feedback to display when transitioning to " + Close.uiText, Open.uiMoving, true, false);
        }

        public override void retrieveAttributes()
        {
            // Any stored text other than "on" reads as open (false).
            Value = _owner.nd.getString(getSave()) == "on";
            onConsole?.Invoke(string.Format("{0}[{1}] retrieveAttributes {2}", UIX, _OCSStateType, Value));

            Stop.active = _owner.nd.getBool(getStop());

            if (!_device.promptFields) return;

            if (!_isList)
            {
                _device.uiTitle = _owner.nd.getString(getTitle());
                // coverType takes the new title and is used by later event and action names, while
                // the log tag _OCSStateType keeps its constructor value.
                _device.coverType = _device.uiTitle;
            }
            //CLOSE
            Close.icon = _owner.nd.getString(getIcon("Close"));
            Close.uiText = _owner.nd.getString(getText("Close"));
            Close.uiFeedback = _owner.nd.getString(getFeed("Close"));
            Close.uiMoving = _owner.nd.getString(getMove("Close"));

            //OPEN
            Open.icon = _owner.nd.getString(getIcon("Open"));
            Open.uiText = _owner.nd.getString(getText("Open"));
            Open.uiFeedback = _owner.nd.getString(getFeed("Open"));
            Open.uiMoving = _owner.nd.getString(getMove("Open"));

            //passed by reference back to buttons
            Close.text = Close.uiText;
            Open.text = Open.uiText;

            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _type + "] retrieveAttributes Close[" + Close.text + "] Open[" + Open.text + "] ");

        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishActions {2}:[{3}]**************", UIX, this._OCSStateType, _device.hasActions, this._OCSStateType));

            CloseButton.establishActions(hasActions: _device.hasActions);
            OpenButton.establishActions(hasActions: _device.hasActions);
            StopButton.establishActions(hasActions: _device.hasActions);

            if (_device.hasActions)
            {
                string actionCommand = string.Format("{0:000}ocsTog", _id);
                // This toggle goes through handleButtonPress, so it is dropped by manageState
                // during a move instead of stopping it.
                SOLNOTECAction.SQ(_owner, actionCommand, _device.coverType + " Toggle").onExecuted += (a, v) => handleButtonPress(!Value);
            }

            SOLNOTECAction.UI(_owner, "toggle").onExecuted += (a, v) =>
                {
                    onConsole?.Invoke(string.Format("{0}[{1}]  toggle {2}:{3}", UIX, _device.coverType, _device.hasClick, _device.eatClick));
                    // A tap during a move stops it even when the Stop button is disabled.
                    if (!_device.hasClick || _device.eatClick) return;
                    if (isMoving) handleStop();
                    else handleToggle();
                };
        }


        public void setValue(bool state)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] setValue S:{2} M:{3}", UIX, _type, state, isMoving));
            // Feedback arriving during a timed move is ignored here; setState(…, true) ends the
            // move instead.
            if (isMoving) return;
            manageState(state, true);
        }

        bool _eventsExist { get; set; }

        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke(UIX + _OCSStateType + "] establishEvents " + _ceClosing + ":" + _ceOpening);
                CloseButton.establishEvents(false, true, false);
                // Each event is removed before being recreated, so repeated calls replace it.
                SOLNOTECEvent.Remove(_owner, _ceClosing);
                _owner.Events[_ceClosing] = new SOLNOTECEvent(_owner.Entity, _ceClosing, _device.coverType + " is " + Close.uiMoving);

                StopButton.establishEvents(false, true, true);

                SOLNOTECEvent.Remove(_owner, _ceOpening);
                _owner.Events[_ceOpening] = new SOLNOTECEvent(_owner.Entity, _ceOpening, _device.coverType + " is " + Open.uiMoving);
                OpenButton.establishEvents(false, true, false);
                // Enables the triggers. It stays false if anything above throws, which keeps them
                // silent.
                _eventsExist = true;
            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}{_OCSStateType}] establishEvents ", e);
            }
        }

        public override string createUI(int indent)
        {
            // The group lists Open, then Stop, then Close.
            return CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                OpenButton.createUI(indent + 3,true) +
                StopButton.createUI(indent + 3, true) +
                CloseButton.createUI(indent + 3, true) +
                CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIOCS[" + _OCSStateType + "] initializeUI");
            CloseButton?.initializeUI();
            StopButton?.initializeUI();
            OpenButton?.initializeUI();
            // Replays the stored Value through the feedback path, which clears waiting, redraws,
            // fires Opened or Closed and saves the value again.
            isMoving = false;
            setState(Value, true);
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] updateUI {2}:{3}  {4}", UIX, this._OCSStateType, Value, isMoving, Stop.active));
            // Each button gets its own active flag and a condition: Close only when open and idle,
            // Open only when closed and idle, Stop only while moving.
            CloseButton?.updateUI(Close.active, !Value && !isMoving );
            StopButton?.updateUI(Stop.active, isMoving);
            OpenButton?.updateUI(Open.active, Value && !isMoving);

                if (!_isList)
                    (_owner.Properties["mainTitle"] as SOLNOTECProperty<string>).Value = _device.uiTitle;
                (_owner.Properties["mainIcon"] as SOLNOTECProperty<string>).Value = getIcon();
                (_owner.Properties["mainStatus"] as SOLNOTECProperty<string>).Value = getFB();
                (_owner.Properties["pinCode"] as SOLNOTECProperty<string>).Value = getFB();
        }
    }
}
