/*
 * Event data holding the raw byte value of an updated characteristic; the value stays settable
 * after construction.
 */
using System;

namespace Zalraria.Services.Bluetooth
{
    public class CharacteristicUpdatedEventArgs : EventArgs
    {
        public byte[] Value { get; set; }

        public CharacteristicUpdatedEventArgs(byte[] value)
        {
            Value = value;
        }
    }
}
