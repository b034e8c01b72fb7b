/*
 * Holds a ushort level and raises onAnalog each time it changes. The level can change in three
 * ways: updateAnalog sets it directly, Raise and Lower step it by one per timer tick while held
 * between Min and Max, and Ramp moves it toward a target in roughly two seconds. All three moving
 * paths share one CTimer, and each one stops the running timer before starting, so only the latest
 * motion continues. Static helpers convert between 0–100 percent and the 0–65535 range.
 */
using System;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public delegate void AnalogChanged(ushort analog);

    public class Analog
    {
        //VARIABLES //
        public const ushort Crestron0Percent = 0;
        public const ushort Crestron1Percent = 658;
        /// <summary>
        /// Equals 99 × 658.
        /// </summary>
        public const ushort Crestron99Percent = 65142;
        public const ushort Crestron100Percent = 65535;
        //PROPERTIES //
        public ushort Min { get; set; }
        public ushort Max { get; set; }
        /// <summary>
        /// incrementTimer is the repeat period in milliseconds while a button is held, and
        /// startTimer is the delay before the first repeat.
        /// </summary>
        public ushort incrementTimer { get; set; }
        public ushort startTimer { get; set; }
        public ushort uShortValue { get; set; }
        public override string ToString()
        {
            return base.ToString()+ " : " + uShortValue.ToString();
        }
        public event AnalogChanged onAnalog;

        public Analog()
        {
            // Created and then stopped, so _timer already exists when Stop is first called. The
            // callback is the private Raise(object) overload.
            _timer = new CTimer(Raise, null, 5000, 1000);
            _timer.Stop();

            //default values
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        public void Raise(bool press)
        {
            if (press)
                RaiseStart();
            else
                RaiseStop();
        }
        public void Lower(bool press)
        {
            if (press)
                LowerStart();
            else
                LowerStop();
        }


        public void updateAnalog(ushort analog)
        {
            uShortValue = analog;
            if (onAnalog != null)
                onAnalog(uShortValue);
        }

        #region PROPERTIES
        /// <summary>
        /// Working level for press stepping, copied from uShortValue when each press starts.
        /// </summary>
        private ushort _pressRamp = 0;

        private ushort _rampTarget { get; set; }
        private double _rampDelta { get; set; }
        private bool _ramping { get; set; }
        private bool _rampDirection { get; set; }
        #endregion

        #region METHODS
        /// <summary>
        /// Each tick adds _rampDelta and clamps at the target, then stops once the target is
        /// reached. Going down from 10 to 3 with a delta of -1, the level drops by one per tick
        /// until it equals 3.
        /// </summary>
        private void Ramping(object sender)
        {
            double nextStep = 0;
            if (!_rampDirection)
                nextStep = uShortValue + _rampDelta <= _rampTarget ? _rampTarget : uShortValue + _rampDelta;
            else
                nextStep = uShortValue + _rampDelta >= _rampTarget ? _rampTarget : uShortValue + _rampDelta;
            uShortValue = (ushort)nextStep;
            if (onAnalog != null)
                onAnalog(uShortValue);
            if (uShortValue == _rampTarget)
            {
                Stop();
            }
        }

        /// <summary>
        /// 100 is special-cased because 100 × 658 = 65800 does not fit in a ushort. For example, 50
        /// gives 32900.
        /// </summary>
        public static ushort ToCrestron(int percentage)
        {
            return (ushort)(percentage == 100 ? Crestron100Percent : percentage * Crestron1Percent);
        }

        /// <summary>
        /// Rounds to the nearest percent: 32900 gives 50, 65142 gives 99, 65400 gives 99.89 rounded
        /// down to 99, and 65535 gives 100.
        /// </summary>
        public static ushort FromCrestron(ushort percentage)
        {
            int result;
            if (percentage != Crestron100Percent)
                result = (short)(percentage / (float)Crestron1Percent + 0.5);
            else
                result = 100;
            return (ushort)result;
        }
        /// <summary>
        /// Maps value linearly from the input range to the output range, truncating toward zero.
        /// For example, Scale(5, 0, 10, 0, 100) returns 50.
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
        /// Adds one unless percentage already equals Max.
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage != Max)
                percentage += 1;
            return percentage;
        }

        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage != Min)
                percentage -= 1;
            return percentage;
        }

        private CTimer _timer { get; set; }

        private void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Still notifies with the clamped value. Returns false once Max is reached so the caller
        /// stops the timer.
        /// </summary>
        private bool Increment()
        {
            if (_pressRamp != Max)
                _pressRamp += 1;
            updateAnalog(_pressRamp);
            return !(_pressRamp == Max);
        }
        private bool Decrement()
        {
            if (_pressRamp != Min)
                _pressRamp -= 1;
            updateAnalog(_pressRamp);
            return !(_pressRamp == Min);
        }

        private void Raise(object sender)
        {
            if (!Increment())
                RaiseStop();
        }
        private void RaiseStop()
        {
            Stop();
        }
        /// <summary>
        /// Takes one step at once and schedules repeats only if that step did not already reach
        /// Max.
        /// </summary>
        private void RaiseStart()
        {
            Stop();
            _pressRamp = uShortValue;
            if (Increment())
                _timer = new CTimer(Raise, null, startTimer, incrementTimer);
        }
        private void Lower(object sender)
        {
            if (!Decrement())
                LowerStop();
        }
        private void LowerStop()
        {
            Stop();
        }
        /// <summary>
        /// Mirror of RaiseStart, stepping down toward Min.
        /// </summary>
        private void LowerStart()
        {
            Stop();
            _pressRamp = uShortValue;
            if (Decrement())
                _timer = new CTimer(Lower, null, startTimer, incrementTimer);

        }

        /// <summary>
        /// Aims for about 2000 ms in total. From 0 to 10 this gives 200 ms per tick at a step of 1.
        /// From 0 to 100 it gives 20 ms, which is below the 150 ms floor, so the step becomes
        /// Math.Round(7.5) + 1 = 9 and ticks come every 150 ms. The early return on an equal target
        /// avoids dividing by zero.
        /// </summary>
        public void Ramp(ushort target)
        {
            Stop();
            if (target == uShortValue)
                return;

            _rampTarget = target;
            //find default/fastest ramping time:
            double tempRampTime = (double)2000 / (Math.Abs(_rampTarget - uShortValue));

            //when start ramping:
            _ramping = true;

            //set direction
            
            _rampDirection = (_rampTarget - uShortValue >= 0) ? true : false;
            _rampDelta = (_rampTarget - uShortValue >= 0) ? 1 : -1;
            if (tempRampTime < 150)
            {
                int temp = (int)Math.Round((double)150 / tempRampTime) + 1;
                _rampDelta *= temp;
                tempRampTime = 150;
            }

            // A due time of 0 takes the first step immediately.
            _timer = new CTimer(Ramping, null, 0, (long)tempRampTime);
        }
        #endregion
    }
}
