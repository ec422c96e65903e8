/*
 * Carries the outcome of a Bluetooth exchange to event handlers: a success flag set at
 * construction and an ignition state that can be set afterwards.
 */
using Zalraria.Services.ScooterController;
using System;

namespace Zalraria.Services.Bluetooth
{
    public class BluetoothCommunicationEventArgs : EventArgs
    {
        public bool Successful { get; set; }
        public IgnitionState IgnitionState { get; set; }

        public BluetoothCommunicationEventArgs(bool successful)
        {
            Successful = successful;
        }
    }
}
