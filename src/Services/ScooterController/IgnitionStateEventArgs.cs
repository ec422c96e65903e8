/*
 * Event data carrying the ignition state a change moved to, set once at construction.
 */
using System;

namespace Zalraria.Services.ScooterController
{
    #region Engine

    public class IgnitionStateEventArgs : EventArgs
    {
        public IgnitionState NewState { get; }

        public IgnitionStateEventArgs(IgnitionState newState)
        {
            NewState = newState;
        }
    }
    #endregion
}
