using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
    {
    /// <summary>
    /// An auto-off timer with a timeout slider and a cancel button. It occupies two consecutive
    /// ids: the slider takes id and the cancel button takes id + 1.
    /// </summary>
    public class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
        {
        /// <summary>
        /// Matches the two ids consumed per instance, the slider and the cancel button.
        /// </summary>
        public const int totalIDs = 2;

        //  Properties
        public long Value { get; set; }
        public override string Name { get { return this.idName; } 
            // The rename is pushed to the cancel button and the feedback text is rebuilt, so all
            // three stay consistent.
            set { Set(value); this.autoCloseCancel.Name = value; updateNames(); } }

        public bool isRunning { get; set; }

        private CPLLCSDKExtensionUISlider<long> autoClose { get; set; }
        private CPLLCSDKExtensionUIButton autoCloseCancel { get; set; }

        private bool isRelay { get; set; }
        private CPLLCSDKUIXButton toggleOn { get; set; }
        private CPLLCSDKUIXButton toggleOff { get; set; }
        private CPLLCSDKUIXButton feedback { get; set; }

        private SOLNOTECTimer perSecTimer { get; set; }

        // Events
        public Action onTimerStarted, onTimerExpiration, onButtonPressed, onValueChanged;
        public Action<string> onCountDown;

        // Constructor
        public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isRelay = true)
            {
            // Establish Properties
            this.owner = owner;
            this.device = device;
            // Reads device.coverType, so device must be non-null before anything else runs.
            this.type = device.coverType;
            this.isRelay = isRelay;
            this.id = id;

            // establish required objects
            this.toggleOn = on;
            this.toggleOff = off;
            this.autoClose = new CPLLCSDKExtensionUISlider<long>(owner, "Timeout", "Timeout",id) { };
            this.feedback = new CPLLCSDKUIXButton()
                {
                noAttributes = true,
                icon = this.isRelay ? this.toggleOn.icon : this.toggleOff.icon,
                uiFeedback = this.isRelay ? this.toggleOn.text : this.toggleOff.text
                };
            // Must run after feedback exists and before the cancel button is built, because the
            // button receives this feedback object.
            updateNames();

            // object has UI component
            this.autoCloseCancel = new CPLLCSDKExtensionUIButton(this.owner,this.device,this.feedback, id = id + 1 );
            }

        // State Name
        private void updateNames()
            {
            this.feedback.uiMoving = this.isRelay ? this.toggleOn.uiMoving : this.toggleOff.uiMoving;
            // standard name
            this.feedback.text = this.isRelay ?
                $"{this.device.coverType} is Timed {this.toggleOn.text}, {this.toggleOff.text}" :
                    $"{this.device.coverType} is Timed {this.toggleOff.text}, {this.toggleOn.text}";
            // ui name
            this.feedback.uiText = this.isRelay ?
                $"{this.device.coverType} is Timed {this.toggleOn.text}, {this.toggleOff.text}" :
                    $"{this.device.coverType} is Timed {this.toggleOff.text}, {this.toggleOn.text}";
            }

        // Dispose
        public override void Dispose()
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} disposed]");
            this.perSecTimer?.Dispose();
            }

        // Connect Button on and off
        // The associated button to close as pressed when use watches the slider change
        public override void Link(bool isTesting = false)
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: connect:{this.idName}, Testing: {isTesting}]");
            // Establish Properties
            this.isTesting = isTesting;

            // Setup debugging
            if (isTesting) { autoClose.onConsole += this.onConsole; }
            autoClose.onException += this.onException;
               
            // Watch for the timeout slider change
            autoClose.onSliderChanged += new Action<long>((t) => 
                {
                // Only stores the timeout; a running countdown is not restarted by a slider move.
                this.Value = t;                                  // this will set the timeout
                this.onValueChanged?.Invoke(); // this will trigger a parameter by event 
                });

            // Cancel Button
            if (isTesting) { this.autoCloseCancel.onConsole += this.onConsole; }
            this.autoCloseCancel.onException += this.onException;

            // Cancel Button Pressed
            this.autoCloseCancel.onButtonPressed += new Action(() =>
            {
                onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: cancel/dismiss clicked:{this.idName}]");
                // save off the state of the slider
                this.Value = this.autoClose.Value;
                this.onButtonPressed?.Invoke();
            });
            }

        // Start of the App
        // Create a state feedback
        public override void establishAttributes()
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} added]");
            this.autoClose.establishAttributes(5);
            this.autoCloseCancel.establishAttributes();
            }

        // Retrieve attributes
        // Normal state is off (false) we know from startup
        public override void retrieveAttributes()
            {
            updateNames();
            this.autoClose.retrieveAttributes();      // name can be changed at any time
            this.autoCloseCancel.retrieveAttributes();
            // for auto close, assign state
            this.autoCloseCancel.Value.icon = toggleOn.icon;
            }

        // Establish Properties
        public void establishProperties(long maxTime = 600)
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} added]");
            // Slider range 1 to maxTime in steps of 1; by default that is 1 to 600.
            this.autoClose.establishProperties(1, maxTime, 1);
            this.autoCloseCancel.establishProperties();
            }

        // UI: Create autoClose menu
        // Create Device Cancel UI
        public string createUI(int indent = 15, bool includeControlGroup = true)
            {
            // Add Some debugging
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} {this.idText} autoclose createUI: includeControlGroup = {includeControlGroup}]");
            // Without a control group the indent shrinks by 3, e.g. 15 becomes 12. The cancel
            // button always sits 3 deeper than the slider.
            var subIndent = includeControlGroup ? indent : indent - 3;
            var groupBegin = includeControlGroup ? CPLLCSDKUIX.uiControlGroupBegin(subIndent) : string.Empty;
            var groupEnd = includeControlGroup ? CPLLCSDKUIX.uiControlGroupEnd(subIndent) : string.Empty;
            return groupBegin + this.autoClose.createUI(subIndent, true, false) +
                this.autoCloseCancel.createUI(subIndent + 3, true,true) + groupEnd; 
            }

        //  UI: Will draw the elements from initializeUI
        // will design the values and expected states
        public override void initializeUI()
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} initializeUI]");
            this.autoClose?.initializeUI("Timeout");
            this.autoCloseCancel?.initializeUI();
            this.visible = true;
            }

        // UI: Update the values and states
        public override void updateUI(bool visible = true, bool enabled = true)
            {
            // Add Some debugging
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} updateUI: Visible: {visible}, Enabled: {enabled}]");
            // Update the values and states
            this.autoClose?.updateUI(visible, enabled);
            this.autoCloseCancel?.updateUI(visible, enabled);
            }

        // Timer: Timer Per Second
        private long localTime { get; set; }
        public void startTimer()
            {
            // Uses the slider's unit flag, so the stored Value is read in minutes or seconds
            // accordingly.
            this.startTimer(this.Value, this.autoClose.Units);
            }

        // Timer: Start
        // Timer calculations and seconds tick timer start
        public void startTimer(long value, bool units = true /* true = minutes, false = seconds*/)
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} startTimer]");
            // value can come from slider or json
            this.localTime = value * (units ? 60 : 1);

            // Per Second Timer
            this.perSecTimer?.Dispose();
            this.perSecTimer = new SOLNOTECTimer(perSecond_callback, 1.0, true, false);

            // public flag
            this.isRunning = true;

            // trigger event
            this.onTimerStarted?.Invoke();
            }

        // Timer: Cancel
        // cancel timer used w/roomview note
        public void cancelTimer()
            {
            // Also called from the tick callback while the timer is disposing itself, so any
            // exception is reported rather than thrown.
            try
                {
                this.onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} cancelTimer {this.isRunning}]");
                this.perSecTimer?.Dispose();
                // public flag
                this.isRunning = false;
                }
            catch (Exception e)
                {
                this.onException?.Invoke($"[CPLLCSDKExtensionAutoClose.canceltimer]", e);
                }
            }

        // Timer: Per Second Timer
        private void perSecond_callback()
            {
            var target = this.localTime;         // capture time
            // Decrements before the comparison, so a start of 300 gives 299 countdown reports and
            // expiry on the 300th tick.
            this.localTime = target - 1;        // deduct
            if (this.localTime <= 0)            // comparison
                {
                this.onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} localCounter expired {this.isRunning}]");
                // public flag
                this.isRunning = false;
                 // isRunning is already false here; cancelTimer only disposes the timer. Expiry
                 // fires after the disposal, so a handler may safely call startTimer.
                 this.cancelTimer();
                // Support option to capture end of timer
                this.onTimerExpiration?.Invoke();
                }
            else
                {
                this.onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: {this.idName} perSecond Counter {this.localTime}]");
                var ts = TimeSpan.FromSeconds(this.localTime);
                // Remaining time is formatted as a TimeSpan, e.g. 125 seconds gives 00:02:05.
                var end = string.Format(CPLLCSDKUIX.instHTML, this.feedback.uiMoving, ts);
                this.onCountDown?.Invoke(end);
                }
            }

        // Create Actions
        // Create Cancel Actions
        public override void establishActions()
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose established Actions for {this.idName}: has actions = {this.device.hasActions}]");
            // updated names
            var feedbackName = string.Format($"{CPLLCSDKExtensionUIAutoClose.suffixGet}{this.idText}");

            // remove existing actions for names
            SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, feedbackName);

            // bool to enable
            if (!this.device.hasActions) { return; }

            // Actions
            var get = SOLNOTECAction.get<long>(this.owner.Entity, this.owner.Actions, feedbackName, this.feedback.text, "Timeout", "Timeout", this.autoClose.prSliderRange, null);
            // watch for updates
            get.onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((b, e) => 
                {
                // inbound set
                var target = SOLNOTECAction.getLong(e, "Timeout");
                this.onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: Action {this.idName} Value: {target}]");
                // update
                this.Value = target;
                // kickoff event
                this.onButtonPressed?.Invoke();
                });

            // establish actions
            this.autoClose?.establishActions(false);
            // this action adds another set of controls
            this.autoCloseCancel?.establishActions(false, false, false);
            }

        // Create Events
        public override void establishEvents(bool useEvents)
            {
            onConsole?.Invoke($"[CPLLCSDKExtensionAutoClose: establishUIPEvents {this.idName}]");
            }
        }
    }
