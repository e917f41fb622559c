/*
 * Divides one 0–100 progress bar into slices and hands out an IProgress<int> per slice. Each
 * slice's own 0–100 reports are rescaled into that slice before they reach the target. Slices come
 * either from an equal split by StepsCount, taken in creation order, or from explicit bounds. A
 * shared counter and lock tie the two ways together.
 */
using System;

namespace Core
{
    public class CumulatedProgress
    {
        readonly Action<int> _handler;
        object _lock = new object();
        private const int MIN_PROGRESS_VALUE = 0;
        private const int MAX_PROGRESS_VALUE = 100;

        /// <summary>
        /// Counts the step progresses handed out by either overload. The parameterless overload
        /// uses it as the index of the next equal slice.
        /// </summary>
        private int _createdStepProgresses;

        // 0 - 100
        public CumulatedProgress(IProgress<int> target, int stepsCount = 1)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            if (stepsCount < 1)
                throw new ArgumentOutOfRangeException("The value is out of range, it should be greater than 0.");

            this.StepsCount = stepsCount;

            _handler = v => { target.Report(v); };
        }

        /// <summary>
        /// Linear rescale with truncation: in a 50–75 slice, 40 gives 40 × 0.25 + 50 = 60. Nothing
        /// clamps the input, so 120 gives 80.
        /// </summary>
        private static int Map(int value, int min, int max)
        {
            return (int) ((value) * ((max - min) / (double) MAX_PROGRESS_VALUE) + min);
        }

        private double Fraction
        {
            get
            {
                if (StepsCount > 1) return (double) MAX_PROGRESS_VALUE / StepsCount;
                else
                    return 1;
            }
        }

        public IProgress<int> GetStepProgress()
        {
            if (StepsCount > 1)
            {
                // With 4 steps, Fraction is 25, so the third call (counter 2) gets 50–75. A fifth
                // call would get 100–125, and the range check below throws.
                int min = (int) Math.Floor(_createdStepProgresses * Fraction);
                int max = (int) Math.Floor((_createdStepProgresses + 1) * Fraction);

                return GetStepProgress(min, max);
            }
            else
                return GetStepProgress(0, MAX_PROGRESS_VALUE);
        }

        public IProgress<int> GetStepProgress(int min, int max)
        {
            if (min < MIN_PROGRESS_VALUE || max > MAX_PROGRESS_VALUE)
                throw new ArgumentOutOfRangeException(string.Format("The value is out of range, it should be between {0} and {1}.", MIN_PROGRESS_VALUE, MAX_PROGRESS_VALUE));

            // Progress<int> invokes this on the synchronization context captured when it is
            // constructed, not on the thread that reports.
            Action<int> action = p => { Report(Map(p, min, max)); };

            lock (_lock)
            {
                _createdStepProgresses += 1;
                return new Progress<int>(action);
            }
        }

        public void Report(int value)
        {
            // Serializes calls into the target, so concurrent slices never report at the same
            // moment.
            lock (_lock)
            {
                _handler(value);
            }
        }

        public int StepsCount { get; set; }
    }
}
