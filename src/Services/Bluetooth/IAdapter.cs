/*
 * Defines the Bluetooth adapter contract and its power-state enum. The adapter exposes busy,
 * scanning and connecting flags and a list of discovered device names. PerformConnectionAsync
 * takes a one-byte command and a target device name and returns a BluetoothCommunicationResult,
 * while connect, disconnect, close and reset are separate calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.Bluetooth
{

    /// <summary>
    /// Each member is one more than the previous, so values run from Unknown at 0 to PoweredOff at
    /// 6; for example, PoweredOn is 4.
    /// </summary>
    public enum AdapterState : int
    {
        Unknown = 0,
        Unavailable = Unknown + 1,
        Unauthorized = Unavailable + 1,
        TurningOn = Unauthorized + 1,
        PoweredOn = TurningOn + 1,
        TurningOff = PoweredOn + 1,
        PoweredOff = TurningOff + 1,
    }

    public interface IAdapter
    {
        bool IsBusy { get; }
        bool IsScanning { get; }
        bool IsConnecting { get; }
        event System.EventHandler FailFirstIntentBluetooth;
        IList<string> DiscoveredDevices { get; }
        Task<BluetoothCommunicationResult> PerformConnectionAsync(byte executionCommand, string targetDeviceName);
        Task ConnectDevice();
        Task DisconnectDevice();
        void CloseConnection(bool success, string error);
        Task Reset();
    }
}
