using System;
using Android.Bluetooth;
using Android.OS;
using Zalraria.Services.Bluetooth;
using System.Threading.Tasks;
using Java.Security;
using System.Linq;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Logger;
using Plugin.CurrentActivity;

namespace Zalraria.Droid.Services.Bluetooth {
    /// <summary>
    /// Owns one GATT session: connects, finds the UART-style service, enables notifications on RX,
    /// writes the command frame to TX and forwards the replies.
    /// </summary>
    public class Device : DeviceBase {

        /// <summary>
        /// Null until OnConnectionStateChange reports Connected and calls Update; GattCallback
        /// compares against this field to decide which handle to close.
        /// </summary>
        internal BluetoothGatt _gatt;

        private GattCallback _gattCallback;

        private readonly IAdapter _adapter;

        public BluetoothDevice BluetoothDevice { get; private set; }

        public BluetoothGattService ZalrariaService { get; private set; }

        public BluetoothGattCharacteristic RXCharacteristic { get; private set; }

        public BluetoothGattCharacteristic TXCharacteristic { get; private set; }

        public override object NativeDevice => BluetoothDevice;

        /// <summary>
        /// Set by Disconnect so the next Disconnected state is taken as expected rather than as an
        /// unexpected drop.
        /// </summary>
        internal bool IsOperationRequested { get; set; }

        /// <summary>
        /// Pause between setting a value and writing it, and after the descriptor write.
        /// </summary>
        internal TimeSpan ShortDelayBetweenInteractions = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Time left for the device to reply after the write.
        /// </summary>
        internal TimeSpan LongDelayBetweenInteractions = TimeSpan.FromMilliseconds(700);


        public Device(IAdapter adapter, BluetoothDevice native, BluetoothGatt gatt, byte executionCommand) : base(adapter, executionCommand) {

            _adapter = adapter;
            Update(native, gatt);

            _gattCallback = new GattCallback(this);
            _gattCallback.DeviceConnected += HandleDeviceConnected;
            _gattCallback.ServicesDiscovered += HandleServicesDiscovered;

        }

        /// <summary>
        /// Every call resets the success flag and error text, so connection results recorded
        /// earlier are cleared.
        /// </summary>
        public void Update(BluetoothDevice native, BluetoothGatt gatt) {

            this.BluetoothDevice = native;
            this._gatt = gatt;

            // Name is never null here; an unnamed device gets an empty string.
            Name = native.Name ?? string.Empty;
            LastConnectionWasSuccessful = false;
            LastConnectionErrorMessage = string.Empty;

        }

        public void Connect() {

            // We need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {

                // Getting the gatt instance that we will use later to handle the communication with the device.
                // Also register the callback "_gattCallback" for async events

                if (Build.VERSION.SdkInt < BuildVersionCodes.M) {
                    // autoConnect false asks for a direct connection attempt rather than waiting
                    // for the device to appear.
                    BluetoothDevice.ConnectGatt(Android.App.Application.Context, false, _gattCallback);
                } else {
                    // From API 23 the LE transport is forced, so a dual-mode device is not reached
                    // over classic Bluetooth.
                    BluetoothDevice.ConnectGatt(Android.App.Application.Context,
                                                false,
                                                _gattCallback,
                                                BluetoothTransports.Le);
                }

            });

        }

        /// <summary>
        /// Stopping the scan once connected keeps further scan results from arriving during the
        /// session.
        /// </summary>
        private void HandleDeviceConnected(object sender, DeviceEventArgs e) {

            ((Adapter)_adapter).CleanupScan();

            // Discover the services available in the connected device
            Locator.Instance.Resolve<ILoggerService>().Trace($"{e.Device.Name} connected", new LoggerData() {
                Level = "debug",
                Type = "manual"
            });
            // Characteristics cannot be read until service discovery completes, which fires
            // ServicesDiscovered.
            DiscoverServices();

        }

        private void DiscoverServices() {

            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {
                _gatt.DiscoverServices();
            });

        }


        //! Services & characteristics

        private void HandleServicesDiscovered(object sender, EventArgs e) {

            // Getting the specific service (according to its UUID)
            ZalrariaService = _gatt.Services.FirstOrDefault(s => s.Uuid.ToString()
                                                            .Equals("6e400001-b5a3-f393-e0a9-e50e24dcca9e"));

            // If the service is missing, nothing further happens and the session stays open
            // without writing.
            if (ZalrariaService != null) {
                Locator.Instance.Resolve<ILoggerService>().Trace("Service discovered", new LoggerData() {
                    Level = "info",
                    Type = "manual"
                });
                DiscoverCharacteristics();
            }

        }

        private void DiscoverCharacteristics() {

            CrossCurrentActivity.Current.Activity.RunOnUiThread(async () => {

                // Getting the TX and RX Characteristics (according to the specific UUID).
                // Remember that the 'TX' that the app writes is the 'RX' in the zalraria part,
                // and the same applies for the 'RX' that the app reads, that is going to be the 
                // TX in the zalraria part
                TXCharacteristic = ZalrariaService.Characteristics.FirstOrDefault(ch => ch.Uuid.ToString().Equals("6e400002-b5a3-f393-e0a9-e50e24dcca9e"));
                // TX is written by the app and RX is notified by the device, as seen from the app
                // side.
                RXCharacteristic = ZalrariaService.Characteristics.FirstOrDefault(ch => ch.Uuid.ToString().Equals("6e400003-b5a3-f393-e0a9-e50e24dcca9e"));

                // Enabling notifications for the RX (receive data) characteristic.
                // In this case, the RX is going to be the characteristic that is going to inform when the TX
                // changes.
                if (RXCharacteristic != null && _gatt != null) {

                    // This only turns on local delivery; the device sends nothing until the 2902
                    // descriptor below is written.
                    var status = _gatt.SetCharacteristicNotification(RXCharacteristic, true);

                    if (status) {
                        Locator.Instance.Resolve<ILoggerService>().Trace("RX enabled", new LoggerData() {
                            Level = "info",
                            Type = "manual"
                        });
                    } else {
                        Locator.Instance.Resolve<ILoggerService>().Trace("RX disabled", new LoggerData() {
                            Level = "warning",
                            Type = "manual"
                        });
                    }

                    // Enabling the notification descriptor of the RX characteristic
                    if (RXCharacteristic?.Descriptors?.Count > 0) {

                        // 0x2902 is the standard Client Characteristic Configuration descriptor.
                        BluetoothGattDescriptor descriptor = RXCharacteristic.GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                        if (descriptor != null) {
                            descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
                            // The write result is not awaited; the short delay below stands in for
                            // its completion.
                            _gatt.WriteDescriptor(descriptor);
                        }

                        // Delay a bit to let notification apply
                        await Task.Delay(ShortDelayBetweenInteractions);
                    } else {
                        Locator.Instance.Resolve<ILoggerService>().Trace("RX has no descriptors", new LoggerData() {
                            Level = "warning",
                            Type = "manual"
                        });
                    }

                }

                // Sending the instruction to perform the first transmission
                if (TXCharacteristic != null && RXCharacteristic != null) {
                    // Requires both characteristics; with either missing, the command is never
                    // sent.
                    await WriteCharacteristicAsync();
                }

            });

        }


        //! Methods from the core DeviceBase class 

        public override async Task WriteCharacteristicAsync() {

            // Subscribe to receive characteristic update events
            _gattCallback.CharacteristicValueUpdated -= HandleCharacteristicValueUpdated;
            // Removing before adding keeps repeated writes from attaching the handler more than
            // once.
            _gattCallback.CharacteristicValueUpdated += HandleCharacteristicValueUpdated;

            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {
                if (TXCharacteristic != null) {
                    // Setting the value and writing it are posted separately with a delay between
                    // them, so the write sends the frame set just before.
                    TXCharacteristic.SetValue(BuildExecutionCommandFrame(0));
                }
            });

            await Task.Delay(ShortDelayBetweenInteractions);

            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {
                if (TXCharacteristic != null) {
                    // The write result is not checked; replies arrive through
                    // HandleCharacteristicValueUpdated.
                    _gatt.WriteCharacteristic(TXCharacteristic);
                }
            });

            await Task.Delay(LongDelayBetweenInteractions);

        }

        /// <summary>
        /// async void: exceptions from parsing are not observed by any caller.
        /// </summary>
        private async void HandleCharacteristicValueUpdated(object sender, CharacteristicUpdatedEventArgs e) {

            await ParseCharacteristicUpdatedValue(e.Value);

        }


        // Indicating that the user (or code) requested the disconnection
        public void Disconnect() {

            IsOperationRequested = true;

        }

        /// <summary>
        /// Runs from GattCallback on disconnect or failure; it ends by reporting the result through
        /// CloseConnection.
        /// </summary>
        public override async void Dispose() {

            // Close the "Zalraria" connection
            await _adapter.DisconnectDevice();

            // We need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {

                // This close and the clearing below are posted to the UI thread, so they can run
                // after the rest of this method.
                _gatt?.Close();
                _gatt = null;

            });

            // Remove from callback
            _gattCallback.DeviceConnected -= HandleDeviceConnected;
            _gattCallback.ServicesDiscovered -= HandleServicesDiscovered;
            _gattCallback.CharacteristicValueUpdated -= HandleCharacteristicValueUpdated;

            // Clean the instance
            _gattCallback.Dispose();
            // Any later GattCallback event on this device would throw, so Dispose must run once.
            _gattCallback = null;

            // We need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {

                // Reset service characteristic cache
                ZalrariaService = null;
                TXCharacteristic = null;
                RXCharacteristic = null;

            });

            Locator.Instance.Resolve<ILoggerService>().Trace("Device disposed", new LoggerData() {
                Level = "info",
                Type = "manual"
            });

            // Reports whatever success flag and error message were last set, including those set
            // by GattCallback just before.
            _adapter.CloseConnection(LastConnectionWasSuccessful, LastConnectionErrorMessage);

        }

    }

}
