/*
 * Pairs a success flag with an error text so that a Bluetooth operation can report both in one
 * value.
 */
namespace Zalraria.Services.Bluetooth
{
    public class BluetoothCommunicationResult
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public BluetoothCommunicationResult(bool success, string error)
        {
            Success = success;
            Error = error;
        }
    }
}
