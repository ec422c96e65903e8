/*
 * Adapter for phones without Bluetooth LE. Every native override only logs a warning and closes
 * the connection as failed, so no radio work is attempted.
 */
using Zalraria.ViewModels.Base;
using Zalraria.Services.Logger;
using Zalraria.Services.ScooterController;
using System;
using System.Threading.Tasks;

namespace Zalraria.Services.Bluetooth
{
    public class FakeAdapter : AdapterBase
    {
        public FakeAdapter() { }

        protected override void ConnectDeviceNative()
        {
            Trace();
        }

        protected override Task DisconnectDeviceNative()
        {
            Trace();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns a null result rather than a BluetoothCommunicationResult; by that point the
        /// connection has already been closed as failed.
        /// </summary>
        protected override Task PerformConnectionNativeAsync(byte executionCommand, string targetDeviceName)
        {
            Trace();
            return Task.FromResult((BluetoothCommunicationResult)null);
        }

        protected override Task ResetNative()
        {
            Trace();
            // Reports false after the failed close instead of performing a reset.
            return Task.FromResult(false);

        }

        private void Trace()
        {
            Locator.Instance.Resolve<ILoggerService>().Trace("Bluetooth LE no soportado",
                new LoggerData() { Level = "warning", Type = "manual" });
            // Each override goes through here and passes false with the same not-supported reason
            // to CloseConnection.
            CloseConnection(false, "Bluetooth LE no soportado por este teléfono");
        }

        protected override void StopScanningNative()
        {
            Trace();
        }
    }
}
