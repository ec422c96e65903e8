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
            SetState(AdapterState.Unavailable);
        }

        void SetState(AdapterState state)
        {
            var oldState = State;
            State = state;
            if (oldState != state)
            {
                StateChanged?.Invoke(this, new AdapterStateChangedArgs(oldState, state));
            }
        }
    }
}
