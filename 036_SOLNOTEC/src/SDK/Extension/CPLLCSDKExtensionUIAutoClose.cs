/*
 * Builds an auto-close control from a minutes slider and one button, plus a countdown that fires
 * when the chosen time runs out. The constructor builds the button description from the on and off
 * buttons, then creates the slider at the given id and the inner button at id + 1, which is why
 * totalIDs is 2. Link connects the children: a slider change stores its value, and a press copies
 * the slider value into Value and raises onButtonPressed. startTimer turns that value into seconds
 * and starts a timer. Each tick counts down and reports the remaining time through onCountDown,
 * and at the end onTimerExpiration is raised.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIAutoClose";
        public const int totalIDs = 2;

        public Action onTimerStarted;
        public Action onTimerExpiration;
        public Action onButtonPressed;
        public Action onValueChanged;
        public Action<string> onCountDown;

        private const string _sliderLabel = "Minutes";

        /// <summary>
        /// Chosen time, taken from the slider or from the action; startTimer treats it as minutes
        /// when the slider's Units is true and as seconds otherwise.
        /// </summary>
        public long Value { get; set; }

        #region Properties     

        public override string Name
        {
            get
            {
                return _type;
            }
            // Renaming rebuilds the button texts, so action and event names follow the new name.
            set
            {
                _type = value;
                _button.Name = value;
              establishButton();
            }
        }

        #endregion

        #region Private Members

        private bool _isRelay { get; set; }
        private CPLLCSDKUIXButton _on { get; set; }
        private CPLLCSDKUIXButton _off { get; set; }

        private CPLLCSDKUIXButton _but { get; set; }

        public bool isRunning { get; set; }

        private CPLLCSDKExtensionUISlider<long> _slider { get; set; }
        private CPLLCSDKExtensionUIButton _button { get; set; }
        #endregion

        #region Constructor
        public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isRelay = true)
        {
            _owner = owner;
            _device = device;
            // _type is set directly rather than through Name, because the Name setter touches
            // _button, which is only created at the end of the constructor.
            _type = _device.coverType;
            _isRelay = isRelay;
           _id = id;
            _on = on;
            _off = off;

            _slider = new CPLLCSDKExtensionUISlider<long>(owner, _sliderLabel, _sliderLabel,id);
            // noAttributes stops the inner button from storing or reading its own attribute; icon
            // and feedback come from the on button for a relay and from the off button otherwise.
            _but = new CPLLCSDKUIXButton()
            {
              noAttributes = true,
              icon =_isRelay? on.icon : off.icon,
              uiFeedback =_isRelay? on.text :off.text,
            };
            establishButton();              
            // The inner button takes the next id, e.g. id 7 gives the slider 7 and the button 8,
            // while _id keeps 7.
            _button = new CPLLCSDKExtensionUIButton(_owner, _device, _but, id=id + 1);
        }
        #endregion
        /// <summary>
        /// Builds the button texts from the current _type, e.g. a relay with _type "Shade", on text
        /// "Open" and off text "Close" gives "Shade Open w/Auto Close", and a non-relay gives
        /// "Shade Close w/Auto Open".
        /// </summary>
        private void establishButton()
        {
          _but.uiMoving = _isRelay? _on.uiMoving : _off.uiMoving;
          _but.text = _isRelay? $"{_type} {_on.text} w/Auto {_off.text}" : $"{_type} {_off.text} w/Auto {_on.text}"; //needed for event names and action ids
          _but.uiText = _isRelay? $"{_type} {_on.text} w/Auto {_off.text}" : $"{_type} {_off.text} w/Auto {_on.text}";//needed for UI event names and action ids
        }
        #region Overrides

        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}] Dispose");
            _timer?.Dispose();
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] Link {isTesting}");
            _isTesting = isTesting;

            if (_isTesting)
            {
                // Slider log messages are forwarded only in test mode; exceptions are always
                // forwarded.
                _slider.onConsole += onConsole;
            }
            _slider.onException += onException;
            _slider.onSliderChanged += v =>
            {
                Value = v;
                onValueChanged?.Invoke();
            };

            //button
            if (_isTesting)
            {
                _button.onConsole += onConsole;
            }
            _button.onException += onException;
            _button.onButtonPressed += () =>
            {
                onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}]  onButtonPressed");
                // A press reads the slider again, so Value matches the slider even if no change
                // event arrived.
                Value = _slider.Value;
                onButtonPressed?.Invoke();
            };
        }

        #endregion

        #region Timer

        private long _seconds { get; set; }
        private SOLNOTECTimer _timer { get; set; } = null;

        public void startTimer()
        {
            startTimer(Value,_slider.Units);
        }

        public void startTimer(long value, bool units = true)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}] startTimer");
            // Converts to seconds, e.g. 5 with units true gives 300, and with units false gives 5.
            _seconds = value * (units?60:1); //is Minutes
            // Any earlier timer is disposed first, so only one countdown drives handleUITimer.
            _timer?.Dispose();
            _timer = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(handleUITimer), 1, true, false);
            isRunning = true;
            onTimerStarted?.Invoke();
        }

        public void cancelTimer()
        {
            try
            {
                onConsole?.Invoke($"{UIX}[{_type}] cancelTimer {isRunning}");
                _timer?.Dispose();
                isRunning = false;
            }
            catch(Exception ex)
            {
                onException?.Invoke("Cancel Timer", ex);
            }

        }

        /// <summary>
        /// Fires each second after timer is started 
        /// </summary>
        private void handleUITimer()
        {
            // Each tick removes one second. At zero or below the countdown stops before
            // onTimerExpiration is raised, so handlers see isRunning as false.
            _seconds--;

            if (_seconds <= 0)
            {
                onConsole?.Invoke($"{UIX}[{_type}] handleUITimer {isRunning}");
                isRunning = false;
                cancelTimer();
                onTimerExpiration?.Invoke();
            }
            else
            {
                onConsole?.Invoke($"{UIX}[{_type}] handleUITimer S:{_seconds}");
                // Remaining time uses the TimeSpan constant format, e.g. 119 seconds left gives
                // "{uiMoving} in 00:01:59".
                TimeSpan t = TimeSpan.FromSeconds(_seconds);

                string answer = string.Format("{0} in {1:c}", _but.uiMoving, t);

                onCountDown?.Invoke(answer);
            }
        }

        #endregion

        #region Attributes           

        public override void establishAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}] establishProperties");
            // The inner button stores no attribute because noAttributes is set on its description.
            _slider.establishAttributes(5);
            _button.establishAttributes();
        }

        public override void retrieveAttributes()
        {
          // Texts are rebuilt first so they match _type before the children read their attributes;
          // afterwards the button icon is set to the on button's icon.
          establishButton();
            _slider.retrieveAttributes();
            _button.retrieveAttributes();
            _button.Value.icon = _on.icon;
        }

        #endregion

        #region Properties

        public void establishProperties(long maxTime =600)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}] establishProperties");
            _slider.establishProperties(1, maxTime, 1);
            _button.establishProperties();
        }

        #endregion

        #region Actions

        public override void establishActions()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishActions {_device.hasActions}");

            // The action id comes from _id, e.g. 7 gives "ac007oo". The action is removed first so
            // running this again leaves no stale action, and it stays removed when the device has
            // no actions.
            string buID = $"ac{_id:000}oo";
            SOLNOTECAction.Remove(_owner, buID);

            if (!_device.hasActions) { return; }

            // The action carries a value named Minutes within the slider's range; running it sets
            // Value and raises onButtonPressed, as a press would.
            SOLNOTECAction.get<long>(_owner, buID, _but.text, _sliderLabel, _sliderLabel, _slider.prSliderRange).onExecuted += (a, v) =>
            {
                Value = SOLNOTECAction.getLong(v, _sliderLabel);
                onConsole?.Invoke($"{UIX}[{_type}] establishActions getMinutes {Value}");
                onButtonPressed?.Invoke();
            };


            _slider?.establishActions(false);
            // The button gets hasActions false, so only its UI action is registered, not the named
            // one.
            _button?.establishActions(false, false, false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Registers no events; the call only logs.
        /// </summary>
        public override void establishEvents(bool useEvents)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}] establishActions");
        }

        #endregion

        #region UI

        public string createUI(int indent = 15, bool includeControlGroup = true)
        {
            onConsole?.Invoke($"{UIX}[{_type}] createUI {_id:00}:{includeControlGroup}");

            // Without a control group the slider moves three columns left, e.g. indent 15 puts the
            // slider at 12 and the button at 15; with the group they sit at 15 and 18.
            int i = includeControlGroup ? indent : indent - 3;
            return
                (includeControlGroup ? CPLLCSDKUIX.uiControlGroupBegin(i) : "") +
                _slider.createUI(i, true, false) +
                _button.createUI(i + 3, true, true) +
                (includeControlGroup ? CPLLCSDKUIX.uiControlGroupEnd(i) : "");
        }

        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_type}] initializeUI");
            _slider?.initializeUI(_sliderLabel);
            _button?.initializeUI();
            // _isInitialized is set only after both children have written their starting values.
            _isInitialized = true;
        }

        public override void updateUI(bool visible=true, bool enabled =true)
        {
            onConsole?.Invoke($"{UIX}[{_type}] updateUI  {visible}:{enabled}");
            _slider?.updateUI(visible, enabled);
            _button?.updateUI(visible, enabled);
        }

        #endregion
    }
}
