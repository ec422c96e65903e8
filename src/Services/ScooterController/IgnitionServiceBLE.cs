/*
 * Switches a scooter's ignition over Bluetooth LE through the shared CrossBluetooth.Current
 * instance. Initialize must run before ChangeIgnitionAsync so that the hardware id reaches
 * PerformConnectionAsync. CheckConnectionAvailability is the precheck that callers run first. The
 * result comes straight from the connection attempt, so there is no later confirmation step.
 * Failures are left in HappenedException for the caller to read.
 */
using System;
using System.Threading.Tasks;
using Zalraria.Services.Bluetooth;
using Zalraria.Services.Bluetooth.Exceptions;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Xamarin.Essentials;
using DToD = Zalraria.Models;
namespace Zalraria.Services.ScooterController
{
    public class IgnitionServiceBLE : IIgnitionService
    {
        #region Fields
        private ILoggerService _loggerService;
        private IBluetoothService _bluetoothService;
        private int _scooterId;
        private string _hardwareId;
        #endregion

        public IgnitionServiceBLE(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            // The adapter state and the connection calls below all go through this one shared
            // instance, not through one passed in by the caller.
            _bluetoothService = CrossBluetooth.Current;
        }

        public event EventHandler FailFirstIntentBluetooth;

        #region Properties
        public Telematics IgnitionTelematics => Telematics.Bluetooth;

        public Exception HappenedException { get; private set; }

        public bool NoIgnitionStateConfirmed => false;

        #endregion
        #region Methods
        public void Initialize(int scooterId, string hardwareId)
        {
            _scooterId = scooterId;
            _hardwareId = hardwareId;
        }

        public void CheckConnectionAvailability() {
            // On an emulator the check passes with no adapter at all, which matches
            // ChangeIgnitionAsync reporting success there without sending anything.
            if (Xamarin.Essentials.DeviceInfo.DeviceType == DeviceType.Virtual) return;
            if (_bluetoothService.State == AdapterState.Unavailable)
                throw new BluetoothCommunicationException("Tu teléfono no soporta Bluetooth LE.");
            // This is reached only when an adapter exists, and any state other than PoweredOn is
            // rejected, so the caller gets one of two distinct messages.
            if (_bluetoothService.State != AdapterState.PoweredOn)
                throw new BluetoothCommunicationException("Dale ON al bluetooth de tu teléfono :)");
        }

        public async Task<bool> ChangeIgnitionAsync(IgnitionState ignitionState)
        {
            // While the adapter is busy with another connection this returns false without sending
            // anything, so the caller does not record success. Raising FailFirstIntentBluetooth
            // lets a Duplo scooter go on by GPS.
            if (_bluetoothService.Adapter.IsBusy)
            {
                FailFirstIntentBluetooth?.Invoke(this, null);
                return false;
            }
            //Skip the process when is a virtual device emulator
            if (Xamarin.Essentials.DeviceInfo.DeviceType == DeviceType.Virtual) return true;

            // Every state other than PoweredOn maps to the off command byte.
            byte command = ignitionState == IgnitionState.PoweredOn ? BluetoothKeys.CMD_ON_SCOOTER : BluetoothKeys.CMD_OFF_SCOOTER;
            _loggerService.Trace($"Bluetooth: ejecutando comando {ignitionState}", new LoggerData { Level = "debug", Type = "navigation" });
            // The current subscribers of FailFirstIntentBluetooth are attached to the adapter's
            // event only while the connection runs, so a first failure on the adapter side reaches
            // them. Handlers added during the call are not forwarded, because += takes the
            // delegate value at this moment.
            _bluetoothService.Adapter.FailFirstIntentBluetooth += FailFirstIntentBluetooth;
            var result = await _bluetoothService.Adapter.PerformConnectionAsync(command, _hardwareId);
            _bluetoothService.Adapter.FailFirstIntentBluetooth -= FailFirstIntentBluetooth;

            if (!result.Success)
            {
                // Only a failed attempt records an exception, and the adapter's error text becomes
                // its message.
                HappenedException = new BluetoothCommunicationException(result.Error);
            }

            return result.Success;
        }

        public Task<bool> ConfirmChangeIgnition(IgnitionState ignitionState, bool useDelay = true)
        {
            // This always reports confirmed, because this service has no separate way to read the
            // ignition state back.
            return Task.FromResult(true);
        }

        public DToD.MapFeature GetMapFeature()
        {
            // This service never produces a map feature, so GetScooterGeometry in
            // ScooterControllerService falls back to a server request.
            return null;
        }

        public void SetTelematicsType(bool isDuplo)
        {
        }
        #endregion
    }
}
