/*
 * Constants shared by the Bluetooth code: single-byte command codes, the frame start and end
 * delimiter bytes, and UUID strings that identify a descriptor, a service and its transmit and
 * receive characteristics.
 */
namespace Zalraria.Services.Bluetooth
{
    public static class BluetoothKeys
    {
        public const byte CMD_STATUS_SCOOTER = 0x0A;
        public const byte CMD_ON_SCOOTER = 0x0B;
        public const byte CMD_OFF_SCOOTER = 0x1B;
        public const byte CMD_OK_SCOOTER = 0x3C;

        public static byte FRAME_STX => 0x02;
        public static byte FRAME_ETX => 0x03;

        public const string ANDROID_CCCD = "00002902-0000-1000-8000-00805f9b34fb";
        public const string ZALRARIA_SERVICE = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        public const string TX_CHARACTERISTIC = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        public const string RX_CHARACTERISTIC = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
    }
}
