/*
 * ICommand that ignores repeat executions while a lock is held. Execute takes the lock, runs the
 * action synchronously and then waits LockReleaseDelayMilliseconds before clearing it, so taps
 * within that window are dropped. CanExecute consults only the optional predicate, not the lock.
 * The generic subclass wraps typed delegates by casting the parameter to T.
 */
using System;
using System.Windows.Input;

namespace Zalraria.Extensions
{
    public class SingleTapCommand<T> : SingleTapCommand
    {
        /// <summary>
        /// The parameter cast throws when the command receives a value that is not a T.
        /// </summary>
        public SingleTapCommand(Action<T> execute) : base(execute: parameter => execute((T)parameter))
        {
            // The lambda handed to the base captures execute, so a null caught here is rejected
            // before anything can call it.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public SingleTapCommand(Action<T> execute, Func<T, bool> canExecute) : base(execute: parameter => execute((T)parameter),
            canExecute: parameter => canExecute((T)parameter))
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }
    }

    public class SingleTapCommand : ICommand
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _execute;
        private int _countTaps;

        /// <summary>
        /// Public, so outside code can lock or unlock the command directly.
        /// </summary>
        public bool Locked { get; set; }
        /// <summary>
        /// 0 or a negative value clears the lock right after the action without waiting.
        /// </summary>
        public int LockReleaseDelayMilliseconds { get; set; } = 400;

        public SingleTapCommand(Action<object> execute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            _execute = execute;
        }

        public SingleTapCommand(Action execute) : this(execute: parameter => execute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public SingleTapCommand(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));

            _canExecute = canExecute;
        }

        public SingleTapCommand(Action execute, Func<bool> canExecute) : this(execute: parameter => execute(),
            canExecute: parameter => canExecute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The finally clause releases the lock even when the action throws.
        /// </summary>
        public async void Execute(object parameter)
        {
            _countTaps++;

            if (TryLockTap())
            {
                try
                {
                    // The action is a synchronous delegate, so the release delay starts once its
                    // synchronous part returns.
                    _execute(parameter);
                }
                finally
                {
                    await ReleaseTapLock();
                }
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged so bound controls query CanExecute again.
        /// </summary>
        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true, and sets Locked, only when the lock was clear.
        /// </summary>
        public bool TryLockTap()
        {
            if (!Locked)
                return Locked = true;

            return false;
        }

        public async System.Threading.Tasks.Task ReleaseTapLock()
        {
            if (LockReleaseDelayMilliseconds > 0)
                await System.Threading.Tasks.Task.Delay(LockReleaseDelayMilliseconds);

            Locked = false;
        }
    }
}
