using System;
using Xamarin.Forms;

namespace Zalraria.Utils
{
    /// <summary>
    /// Countdown timer: Ticked is raised every interval with RemainTime updated, and Completed once
    /// when the time runs out. Both are raised on the main thread.
    /// </summary>
    public class TimerPlus
    {
        private DateTime _endTime;
        private int _run;

        public event Action Ticked;
        public event Action Completed;

        /// <summary>
        /// Seconds left, never below zero.
        /// </summary>
        public double RemainTime => Math.Max(0, (_endTime - DateTime.Now).TotalSeconds);

        public void StartUpdating(double totalSeconds, double intervalSeconds = 1)
        {
            var run = ++_run;
            _endTime = DateTime.Now.AddSeconds(totalSeconds);

            Device.StartTimer(TimeSpan.FromSeconds(intervalSeconds), () =>
            {
                // A restart or a stop ends the previous run's callbacks.
                if (run != _run)
                    return false;

                Ticked?.Invoke();
                if (RemainTime > 0)
                    return true;

                _run++;
                Completed?.Invoke();
                return false;
            });
        }

        public void StopUpdating()
        {
            _run++;
        }
    }
}
