/*
 * Base for a Bluetooth device that sends one command frame and reacts to the device's reply.
 * Subclasses supply the native write and disposal. BuildExecutionCommandFrame builds the bytes to
 * write. ParseCharacteristicUpdatedValue, fed each reply, records the outcome and resends through
 * WriteCharacteristicAsync when the reply is unrecognised. It calls Dispose once it accepts a
 * reply or gives up.
 */
using System.Collections.Generic;
using Zalraria.Services.Bluetooth.Exceptions;
using System.Linq;
using System.Threading.Tasks;
using System;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Logger;

namespace Zalraria.Services.Bluetooth
{
    public abstract class DeviceBase : IDevice
    {
        protected readonly IAdapter Adapter;
        /// <summary>
        /// Command that is framed whenever BuildExecutionCommandFrame is called with no command or
        /// with 0.
        /// </summary>
        public readonly byte UserRequestedCommand;

        /// <summary>
        /// Number of resends since the last accepted reply; it is reset to 0 both on success and on
        /// giving up.
        /// </summary>
        private int _retryWritesCount;

        public DeviceBase(IAdapter adapter, byte executionCommand)
        {
            Adapter = adapter;
            UserRequestedCommand = executionCommand;
        }

        public abstract object NativeDevice { get; }

        public abstract Task WriteCharacteristicAsync();
        public abstract void Dispose();

        public string Name { get; protected set; }

        public bool LastConnectionWasSuccessful { get; set; }
        public string LastConnectionErrorMessage { get; set; }

        protected byte[] BuildExecutionCommandFrame(byte command = 0)
        {
            // Because 0 selects UserRequestedCommand, a command byte of 0 can never itself be
            // framed.
            var currentCommand = command == 0 ? UserRequestedCommand : command;
            var dataLength = new byte[] { 0xFF, 0xFF };

            var frame = new List<byte>
            {
                BluetoothKeys.FRAME_STX,
                0,
                dataLength[0],
                dataLength[1],
                currentCommand,
                BluetoothKeys.FRAME_ETX
            };

            byte checkSum = 0;
            // The checksum XORs every byte after STX, ETX included. The two 0xFF length bytes
            // cancel out and the second byte is 0, so the result equals the command XOR ETX.
            for (var j = 1; j < frame.Count; j++)
                checkSum = (byte)(frame[j] ^ checkSum);
            frame.Add(checkSum);
            // The hex text is built only for the debug trace and does not affect the returned
            // frame.
            var completeFrameDebug = string.Empty;
            foreach(var b in frame)
            {
                completeFrameDebug += $"{b:X} ";
            }
            Locator.Instance.Resolve<ILoggerService>().Trace($"Frame request = {completeFrameDebug}",
                new LoggerData() {Level = "debug", Type = "manual"});
            return frame.ToArray();
        }

        protected async Task ParseCharacteristicUpdatedValue(byte[] response)
        {
            string completeFrameDebug = string.Empty;
            foreach (var b in response)
            {
                completeFrameDebug += $"{b:X} ";
            }
            Locator.Instance.Resolve<ILoggerService>().Trace($"Device response = {completeFrameDebug}",
                new LoggerData() { Level = "debug", Type = "manual" });

            // Replies too short to hold the command byte at index 4 are ignored, which leaves the
            // state unchanged and the device undisposed.
            if (response.Length < 5) return;

            var responseCommand = response[4];

            switch (responseCommand)
            {
                // These codes count as acceptance: the outcome is stored as successful, and the
                // device is disposed after the switch.
                case 10:
                case 26:
                case BluetoothKeys.CMD_OK_SCOOTER:
                    LastConnectionWasSuccessful = true;
                    LastConnectionErrorMessage = string.Empty;
                    _retryWritesCount = 0;
                    break;
                default:
                    LastConnectionWasSuccessful = false;
                    LastConnectionErrorMessage = "Comando de respuesta desconocido o no implementado.";
                    // Allows up to three resends. The fourth unrecognised reply in a row finds the
                    // count at 3, so the count is reset and the device is disposed.
                    if (_retryWritesCount < 3)
                    {
                        // The count rises before the resend, so a reply handled during that await
                        // already sees it.
                        _retryWritesCount++;
                        await WriteCharacteristicAsync();
                    }
                    else
                    {
                        _retryWritesCount = 0;
                        Dispose();
                    }
                    // Returning here skips the Dispose below, so after a resend the device stays
                    // open for the reply to the resent command.
                    return;
            }

            Dispose();
        }
    }
}
