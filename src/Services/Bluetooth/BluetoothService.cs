using System;

namespace Zalraria.Services.Bluetooth
{
    /// <summary>
    /// Bluetooth of a device with no Bluetooth LE: the adapter is unavailable and the FakeAdapter
    /// answers every operation.
    /// </summary>
    public class BluetoothService : IBluetoothService
    {
        public event EventHandler<AdapterStateChangedArgs> StateChanged;

        public AdapterState State { get; private set; }

        public IAdapter Adapter { get; private set; }

        public BluetoothService()
        {
        }

        public void Initialize()
        {
            Adapter = new FakeAdapter();
            State = AdapterState.Unavailable;
        }
    }
}
