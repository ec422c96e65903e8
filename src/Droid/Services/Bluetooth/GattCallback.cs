/*
 * Receives Android GATT callbacks for one Device and turns them into events that the Device
 * subscribes to: connected, services discovered and characteristic changed. Connection-state
 * changes set the device's success and error fields. On a disconnect, a failed connect or an
 * unexpected state, it closes the GATT handle and disposes the device. Each event starts with an
 * empty delegate, so it can be raised without a null check. Device.Dispose in turn unsubscribes
 * from this callback and disposes it.
 */
using System;
using Android.Bluetooth;
using Zalraria.Services.Bluetooth;
using Java.Security;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Logger;
using Plugin.CurrentActivity;

namespace Zalraria.Droid.Services.Bluetooth {

    public class GattCallback : BluetoothGattCallback {

        // Events


        // New device connected
        public event EventHandler<DeviceEventArgs> DeviceConnected = delegate { };


        // Services discovered 
        public event EventHandler<EventArgs> ServicesDiscovered = delegate { };


        // Has a characteristic been updated?
        public event EventHandler<CharacteristicUpdatedEventArgs> CharacteristicValueUpdated = delegate { };


        /// <summary>
        /// The device whose state this callback updates; it is set once in the constructor.
        /// </summary>
        private readonly Device _device;

        public GattCallback(Device device) {

            this._device = device;

        }

        // The connection state has changed
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) {

            base.OnConnectionStateChange(gatt, status, newState);

            if (status != GattStatus.Success) {
                Locator.Instance.Resolve<ILoggerService>().Trace($"GATT {status}: {newState}", new LoggerData() {
                    Level = "warning",
                    Type = "manual"
                });
            }

            switch (newState) {

                case ProfileState.Disconnected:
                    // Device.Disconnect sets IsOperationRequested, so a requested disconnect only
                    // clears the flag and keeps the result already recorded. Any other disconnect
                    // records a failure message.
                    if (_device.IsOperationRequested) {
                        _device.IsOperationRequested = false;
                    } else {
                        _device.LastConnectionWasSuccessful = false;
                        _device.LastConnectionErrorMessage = "El adaptador Bluetooth de Android fue desconectado inesperadamente.";
                    }
                    // Closes the handle unless the device still holds it, then disposes the
                    // device, which reports the result through CloseConnection.
                    CloseGattInstance(gatt);
                    break;

                case ProfileState.Connected:
                    // Update runs before the status check, so the device holds this handle even
                    // when the connect failed. Update also resets LastConnectionWasSuccessful to
                    // false and clears the error message.
                    _device.Update(gatt.Device, gatt);

                    // Perform error handling, e.g. somehow store information for further connection attempts,
                    // or invoke custom events
                    if (status != GattStatus.Success) {
                        Locator.Instance.Resolve<ILoggerService>().Trace($"GATT {status}:  – Error while connecting", new LoggerData() {
                            Level = "error",
                            Type = "manual"
                        });
                        _device.LastConnectionWasSuccessful = false;
                        _device.LastConnectionErrorMessage = "Error mientras se intentaba conectar con dispositivo.";
                        // After Update, gatt equals _device._gatt, so CloseGattInstance skips its
                        // own Close and Device.Dispose closes the handle instead.
                        CloseGattInstance(gatt);
                        break;
                    }

                    // Invoke the regular 'DeviceConnected' event.
                    DeviceConnected(this, new DeviceEventArgs(_device));
                    break;

                // Transitional states leave the device and its handle untouched.
                case ProfileState.Connecting:
                case ProfileState.Disconnecting:
                    break;

                default:
                    // Any other state value is handled like a failure: the handle is closed and
                    // the device disposed.
                    CloseGattInstance(gatt);
                    break;
            }
        }

        // Discovered remote services
        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) {
            // Raised whatever the status is; the device's handler looks up the service itself and
            // does nothing if it is absent.
            ServicesDiscovered(this, new EventArgs());
        }


        // A characteristic has been updated
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) {
            // Passes the characteristic's current bytes on to Device, which subscribes in
            // WriteCharacteristicAsync.
            CharacteristicValueUpdated(this, new CharacteristicUpdatedEventArgs(characteristic.GetValue()));
        }


        //! Helpers

        private void CloseGattInstance(BluetoothGatt gatt) {

            // We need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {

                // A handle still owned by the device is left for Device.Dispose to close; any
                // other handle is closed here.
                if (gatt != _device._gatt) {
                    gatt.Close();
                }

            });

            // Dispose the device
            _device.Dispose();

        }

    }

}
