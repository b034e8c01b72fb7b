/*
 * Holds one ushort level and reports each change through onAnalog. The level can move in three
 * ways: updateAnalog sets it directly, Raise and Lower step it by one per timer tick while held,
 * and Ramp glides it to a target in about two seconds. The press and ramp paths share the single
 * _timer. Each start path stops the running timer before replacing it, so only one motion runs at
 * a time. Static helpers convert between 0–100 percent and the 0–65535 Crestron analog range.
 */
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.Support
{
    public delegate void AnalogChanged(ushort analog);
    public class Analog
    {

        public const ushort Crestron0Percent = 0;
        public const ushort Crestron1Percent = 658; // 1% = 658
        public const ushort Crestron99Percent = 65142; // 99% = 65142
        public const ushort Crestron100Percent = 65535; // 100% = 65535

        public event AnalogChanged onAnalog;


        private ushort _pressRamp = 0;

        public Analog()
        {
            // This timer is stopped at once; it only gives _timer a value so that Stop can be
            // called before any press or ramp.
            _timer = new CTimer(new CTimerCallbackFunction(Raise), null, 5 * 1000, (1 * 1000));
            _timer.Stop();
            // Press stepping is bounded by Min and Max, 0 to 100 by default. Holding repeats after
            // startTimer ms, then every incrementTimer ms.
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        public ushort Min { get; set; }
        public ushort Max { get; set; }
        public ushort incrementTimer { get; set; }
        public ushort startTimer { get; set; }
        public ushort uShortValue { get; set; }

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
            if (press)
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
            if (onAnalog != null)
                onAnalog(uShortValue);
        }

        #region Analog Ramping

        private ushort _rampTarget { get; set; }
        private double _rampDelta { get; set; }
        private bool _ramping { get; set; }
        private bool _rampDirection { get; set; }

        /// <summary>
        /// Each tick moves by _rampDelta and clamps to the target so a multi-unit step never
        /// overshoots. For example, at 95 heading up to 100 with a delta of 9, 104 is clamped to
        /// 100 and the timer stops.
        /// </summary>
        private void Ramping(object sender)
        {
            double v = 0;
            if (!_rampDirection)
                v = uShortValue + _rampDelta <= _rampTarget ? _rampTarget : uShortValue + _rampDelta;
            else
                v = uShortValue + _rampDelta >= _rampTarget ? _rampTarget : uShortValue + _rampDelta;

            uShortValue = (ushort)v;
            if (onAnalog != null)
                onAnalog(uShortValue);
            if (uShortValue == _rampTarget)
            {
                Stop();
                return;
            }
        }

        public static ushort ToCrestron(int percentage)
        {
            // For example, 50 gives 50 × 658 = 32900. 100 is special-cased to 65535 because 100 ×
            // 658 = 65800 would not fit in a ushort.
            return (ushort)(percentage == 100 ? Crestron100Percent : (percentage * Crestron1Percent));
        }

        public static ushort FromCrestron(ushort percentage)
        {
            // Divides by 658 and adds 0.5 to round. For example, 32900 gives 50.5, which truncates
            // to 50, and 65535 maps straight to 100.
            return (ushort)(percentage == Crestron100Percent ? 100 : (short)((percentage / ((float)Crestron1Percent)) + .5));
        }

        /// <summary>
        /// Linear remap from one range to another, truncated when cast to short; Scale(50, 0, 100,
        /// 0, 1000) gives 500.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            float numer = (value - inLow);
            float denom = (inHigh - inLow);

            float norm = numer / denom;

            float outRange = outHigh - outLow;

            return (short)((norm * outRange) + outLow);
        }

        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage != Max)
            {
                percentage++;
            }
            return percentage;
        }

        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage != Min)
            {
                percentage--;
            }
            return percentage;
        }


        private void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Returns whether there is still room to move, which tells the timer callbacks when to
        /// stop. The value is published even when it is already at Max.
        /// </summary>
        private bool Increment()
        {
            if (_pressRamp != Max)
            {
                _pressRamp++;
            }
            updateAnalog(_pressRamp);
            return _pressRamp != Max;
        }

        private bool Decrement()
        {
            if (_pressRamp != Min)
            {
                _pressRamp--;
            }
            updateAnalog(_pressRamp);
            return _pressRamp != Min;
        }


        private CTimer _timer { get; set; }

        /// <summary>
        /// Timer callback while raise is held; it stops the timer once Max is reached.
        /// </summary>
        private void Raise(object sender)
        {
            if (!Increment())
            {
                RaiseStop();
            }
        }

        private void RaiseStop()
        {
            Stop();
        }

        /// <summary>
        /// Seeds from the current value and takes one step at once. The repeating timer is created
        /// only if that step did not reach Max.
        /// </summary>
        private void RaiseStart()
        {
            Stop();
            _pressRamp = uShortValue;
            if (Increment())
                _timer = new CTimer(new CTimerCallbackFunction(Raise), null, startTimer, incrementTimer);
        }

        /// <summary>
        /// Timer callback while lower is held; it stops the timer once Min is reached.
        /// </summary>
        private void Lower(object sender)
        {
            if (!Decrement())
            {
                LowerStop();
            }
        }

        private void LowerStop()
        {
            Stop();
        }

        /// <summary>
        /// Mirrors RaiseStart, with the timer created only if the first step did not reach Min.
        /// </summary>
        private void LowerStart()
        {
            Stop();
            _pressRamp = uShortValue;
            if (Decrement())
                _timer = new CTimer(new CTimerCallbackFunction(Lower), null, startTimer, incrementTimer);
        }
        #endregion

        public void Ramp(ushort target)
        {
            Stop();
            if (target == uShortValue)
                return;
            _rampTarget = target;

            // figure out the speed
            double interval = 2000.0 / Math.Abs(_rampTarget - uShortValue);

            // check if going up or down
            _ramping = true;
            // True when moving up; Ramping uses it to choose which clamp test applies.
            _rampDirection = (_rampTarget - uShortValue) >= 0;
            _rampDelta = ((_rampTarget - uShortValue) >= 0) ? 1 : -1;

            // how often are we incrementing? reset the speed to 150ms
            if (interval < 150)
            {
                // The ramp aims for about 2000 ms in total at one unit per tick, but ticks never
                // come faster than every 150 ms, so the step grows instead. From 0 to 100:
                // 2000/100 = 20 ms, Math.Round(7.5) = 8, plus 1 gives a step of 9 every 150 ms.
                int faster = (int)Math.Round(150.0 / interval) + 1;
                _rampDelta *= faster;
                interval = 150;
            }
            // A due time of 0 makes the first step happen at once.
            _timer = new CTimer(new CTimerCallbackFunction(Ramping), null, 0, (long)interval);
        }
    }
}
