/*
 * Event data wrapping a single device in a public, mutable field.
 */
using System;

namespace Zalraria.Services.Bluetooth
{
    public class DeviceEventArgs : EventArgs
    {
        public IDevice Device;

        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
