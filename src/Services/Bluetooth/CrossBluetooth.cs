/*
 * Process-wide access point for IBluetoothService. The service is created and initialized lazily
 * on first use of Current. With PublicationOnly, concurrent first calls may each build one, but
 * every caller receives the same published instance.
 */
using System;

namespace Zalraria.Services.Bluetooth
{
    public class CrossBluetooth
    {
        static Lazy<IBluetoothService> implementation = new Lazy<IBluetoothService>(() => CreateBluetoothService(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static IBluetoothService Current => implementation.Value;

        static IBluetoothService CreateBluetoothService()
        {
            var bluetoothService = new BluetoothService();

            bluetoothService.Initialize();

            return bluetoothService;
        }
    }
}
