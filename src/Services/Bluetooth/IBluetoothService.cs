/*
 * Exposes the current AdapterState, raises StateChanged for state changes, and hands out the
 * IAdapter.
 */
using System;

namespace Zalraria.Services.Bluetooth
{
    public interface IBluetoothService
    {
        event EventHandler<AdapterStateChangedArgs> StateChanged;
        AdapterState State { get; }
        IAdapter Adapter { get; }
    }
}
