/*
 * Holds one ushort level and publishes changes through onAnalog. Raise and Lower drive a
 * press-and-hold ramp: a press takes one step at once, then a timer steps again after startTimer
 * ms and every incrementTimer ms until release or a Min/Max limit. Ramp moves toward a target in
 * about two seconds on the same shared timer, so starting any ramp, or calling Stop, cancels the
 * one running. Static helpers convert whole percentages to and from the 0 to 65535 scale.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class Analog
    {
        public event AnalogChanged onAnalog;
        public const ushort Crestron0Percent = 0;

        public const ushort Crestron1Percent = 658;

        public const ushort Crestron99Percent = 65142;

        public const ushort Crestron100Percent = 65535;

        /// <summary>
        /// Defaults give a 0 to 100 range, a first repeat after 250 ms and later repeats every 100
        /// ms; the idle timer lets Stop run before any ramp.
        /// </summary>
        public Analog()
        {
            _timer = new Timer();
            _timer.Stop();
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        public ushort Min
        {
            get; set; 
        }
        public ushort Max
        {
            get; set; 
        }
        public ushort incrementTimer
        {
            get; set;
        }
        public ushort startTimer
        {
            get; set;
        }

        /// <summary>
        /// Setting this directly raises no event; updateAnalog and the ramps set it and then raise
        /// onAnalog.
        /// </summary>
        public ushort uShortValue
        {
            get; set; 
        }

        public override string ToString()
        {
            return base.ToString() + " : " + uShortValue.ToString();
        }

        public void Raise(bool press)
        {
            if (press)
            {
                RaiseStart();
            }
            else
            {
                RaiseStop();
            }
        }

        public void Lower(bool press)
        {
            if(press)
            {
                LowerStart();
            }
            else
            {
                LowerStop();
            }
        }

        public void updateAnalog(ushort analog)
        {
            uShortValue = analog;
            onAnalog?.Invoke(uShortValue);
            
        }
        ushort _rampTarget { get; set; }
        double _rampDelta { get; set; }
        bool _ramping { get; set; }
        bool _rampDirection { get; set; } //up or down
        /// <summary>
        /// Working level for a press-and-hold ramp, seeded from uShortValue at each press.
        /// </summary>
        ushort _pressRamp = 0;
        /// <summary>
        /// Multiplies by 658 per percent, with 100 mapped to the full 65535: 50 gives 32900, 99
        /// gives 65142.
        /// </summary>
        public static ushort ToCrestron(int percentage)
        {
            return (ushort)(percentage == 100 ? Crestron100Percent : (percentage) * Crestron1Percent);
        }

        /// <summary>
        /// Divides by 658 and rounds to nearest by adding 0.5 before truncating: 32900 gives 50,
        /// 329 gives 1, and 65535 maps straight to 100.
        /// </summary>
        public static ushort FromCrestron(ushort percentage)
        {
            return (ushort)(percentage == Crestron100Percent ? 100 : (short)((percentage / (float)Crestron1Percent) + 0.5));
        }

        /// <summary>
        /// Maps value linearly from the input range onto the output range and truncates toward
        /// zero: Scale(3, 0, 8, 0, 100) gives 37, from 37.5.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            float distance = value - inLow;
            float sourcerange = inHigh - inLow;
            float normalized = distance / sourcerange;
            float targetrange = outHigh - outLow;
            return (short)(normalized * targetrange + outLow);
        }

        /// <summary>
        /// Only equality with Max stops the step; the value is passed in and returned, and
        /// uShortValue is left unchanged.
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage != Max)
            {
                percentage += 1;
            }
            return percentage;
        }

        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage != Min)
            {
                percentage -= 1;
            }
            return percentage;
        }

        private Timer _timer { get; set; }
        //TIMER Section - This entire block used by the TIMED Increment /decrement functions
        private void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Publishes the level even when already at Max, and returns false once Max is reached so
        /// the caller ends the ramp.
        /// </summary>
        private bool Increment()
        {
            if (_pressRamp != Max)
            { _pressRamp++; }
            updateAnalog(_pressRamp);
            return _pressRamp != Max;
        }

        private bool Decrement()
        {
            if (_pressRamp != Min)
            { _pressRamp--; }
            updateAnalog(_pressRamp);
            return _pressRamp != Min;
        }

        private void RaiseStop()
        {
            Stop();
        }

        /// <summary>
        /// With the defaults, a press at 40 gives 41 at once, 42 after 250 ms, then one more every
        /// 100 ms until Max or release.
        /// </summary>
        private void RaiseStart()
        {
            Stop();
            _pressRamp = uShortValue;
            if (!Increment()) return;
            _timer = new Timer(startTimer);
            _timer.AutoReset = false;
            // The first firing is one-shot; it then switches the same timer to repeat at
            // incrementTimer.
            _timer.Elapsed += delegate
            {
                if (!Increment()) RaiseStop();
                else
                {
                    _timer.Interval = incrementTimer;
                    _timer.AutoReset = true;
                    _timer.Start();
                }
            };
            _timer.Start();
        }

        private void LowerStop()
        {
            Stop();
        }

        private void LowerStart()
        {
            Stop();
            _pressRamp = uShortValue;
            if (!Decrement()) return;
            _timer = new Timer(startTimer);
            _timer.AutoReset = false;
            _timer.Elapsed += delegate
            {
                if (!Decrement()) LowerStop();
                else
                {
                    _timer.Interval = incrementTimer;
                    _timer.AutoReset = true;
                    _timer.Start();
                }
            };
            _timer.Start();
        }

        /// <summary>
        /// Steps toward target at an interval of 2000 ms divided by the distance, never below 150
        /// ms, raising the step size instead.
        /// </summary>
        public void Ramp(ushort target)
        {
            Stop();
            _rampTarget = target;
            if (_rampTarget == uShortValue) return;
            // From 0 to 10 the interval is 200 ms with steps of 1; from 0 to 100 it would be 20
            // ms, so the step becomes round(7.5)+1 = 9 at 150 ms, reaching 100 in 12 ticks.
            double timer = 2000d / Math.Abs(_rampTarget - uShortValue);
            _ramping = true;
            _rampDirection = _rampTarget - uShortValue >= 0; //is Higher?
            _rampDelta = _rampTarget - uShortValue >= 0 ? 1 : -1; //+1 or -1
            if (timer < 150)
            {
                int divisor = (int)Math.Round(150 / timer) + 1;
                _rampDelta *= divisor;
                timer = 150;
            }
            _timer = new Timer(timer);
            _timer.AutoReset = true;
            _timer.Elapsed += delegate
            {
                double _temp = 0;
                if (!_rampDirection) //going down
                {
                    // Each tick clamps to the target so the last step lands exactly on it: 99 plus
                    // 9 gives 100, not 108.
                    _temp = uShortValue + _rampDelta <= _rampTarget ? _rampTarget : uShortValue + _rampDelta;
                }
                else //going up
                {
                    _temp = uShortValue + _rampDelta >= _rampTarget ? _rampTarget : uShortValue + _rampDelta;
                }
                uShortValue = (ushort)_temp;
                onAnalog?.Invoke(uShortValue);
                if (uShortValue == _rampTarget)
                {
                    Stop();
                }
            };
            _timer.Start();
        }

    }
}
