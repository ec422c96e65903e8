/*
 * Event data that carries an adapter's previous and new state, both fixed at construction and
 * read-only afterwards.
 */
using System;

namespace Zalraria.Services.Bluetooth
{
    public class AdapterStateChangedArgs : EventArgs
    {
        public AdapterState OldState { get; }
        public AdapterState NewState { get; }

        public AdapterStateChangedArgs(AdapterState oldState, AdapterState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }
}
