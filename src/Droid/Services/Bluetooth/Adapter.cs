using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Zalraria.Services.Logger;
using System.Linq;
using Java.Security;
using Zalraria.Services.Bluetooth;
using Zalraria.ViewModels.Base;
using Zalraria.Droid.Services.Bluetooth;
using Plugin.CurrentActivity;

namespace Zalraria.Droid.Services.Bluetooth {

    /// <summary>
    /// Android side of the scan-then-connect flow: scans for one named device, wraps it in a Device
    /// when seen and hands the connection over to it.
    /// </summary>
    public class Adapter : AdapterBase {

        private readonly BluetoothManager _bluetoothManager;

        private BluetoothAdapter _bluetoothAdapter;

        private readonly PreLollipopScanCallback _preLollipopScanCallback;

        private readonly FromLollipopCallback _fromLollipopScanCallback;

        private IDevice _device;

        private byte _executionCommand;

        private string _targetDeviceName;


        public Adapter(BluetoothManager bluetoothManager) : base() {

            this._bluetoothManager = bluetoothManager;
            _bluetoothAdapter = bluetoothManager.Adapter;

            // Only one of the two scan callbacks is created; the other stays null, so start and
            // stop must keep asking UseLollipopStyleForBluetoothLE the same way.
            if (UseLollipopStyleForBluetoothLE()) {
                this._fromLollipopScanCallback = new FromLollipopCallback(this);
            } else {
                this._preLollipopScanCallback = new PreLollipopScanCallback(this);
            }

        }

        protected override Task PerformConnectionNativeAsync(byte executionCommand, string targetDeviceName) {

            // Clearing first lets a device found in an earlier attempt be seen again;
            // HandleDeviceDiscovered skips names already in this list.
            DiscoveredDevices.Clear();
            // Stored because the scan callback runs later and builds the Device from these values.
            _executionCommand = executionCommand;
            _targetDeviceName = targetDeviceName;

            // Pick-up the right approach whether or not we are running higher than Android 5.0
            if (UseLollipopStyleForBluetoothLE()) {
                StartScanningFromLollipop();
            } else {
                StartScanningPreLollipop();
            }

            // Doing nothing as we will receive an Event when whe catch the first result from
            // the OnLeScan or OnScanResult callback methods depending on the OS.
            // We do not need to wait here.
            return Task.FromResult(true);

        }


        private void StartScanningPreLollipop() {

            // Wee need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {
                // A null UUID array means no service filter, so every nearby LE device reaches
                // HandleDeviceDiscovered and the name check there does the filtering.
                _bluetoothAdapter.StartLeScan(null, _preLollipopScanCallback);
            });

        }


        private void StartScanningFromLollipop() {

            // We need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {

                // If we are searching for a specific device name, we will search
                // for a device with that name. If we leave the searched device name
                // parameter empty, then we will get all the available devices nearby.
                // (Here we are NOT filtering by device mac address, just name).
                List<ScanFilter> leScanFilters = new List<ScanFilter>();

                ScanFilter.Builder builder = new ScanFilter.Builder();
                // Both the service UUID and the name must match, so a device with the right name
                // that does not advertise this service is never reported on this path.
                builder.SetServiceUuid(ParcelUuid.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e"));
                // Passing a null name here sets no name condition, leaving only the service
                // filter.
                builder.SetDeviceName(_targetDeviceName);

                leScanFilters.Add(builder.Build());


                ScanSettings.Builder settingsBuilder = new ScanSettings.Builder();
                settingsBuilder.SetScanMode(global::Android.Bluetooth.LE.ScanMode.LowLatency);


                // BluetoothLeScanner is null while Bluetooth is off; in that case no scan starts
                // and no failure is reported either.
                if (_bluetoothAdapter.BluetoothLeScanner != null) {
                    _bluetoothAdapter.BluetoothLeScanner.StartScan(leScanFilters,
                                                                   settingsBuilder.Build(),
                                                                   _fromLollipopScanCallback);
                }
            });

        }


        /// <summary>
        /// Called from both scan callbacks, possibly many times for the same device; only the first
        /// sighting of each name is acted on.
        /// </summary>
        public void HandleDeviceDiscovered(BluetoothDevice found) {

            if (found == null) return;
            // Devices without an advertised name cannot be matched against the target, so they are
            // dropped before logging.
            if (found.Name == null) return;
            // This dedupe is by name, not address: two devices sharing a name count as one.
            if (ContainsDevice(DiscoveredDevices, found.Name)) return;


            // Diagnostics
            Locator.Instance.Resolve<ILoggerService>().Trace($"{found.Name} discovered", new LoggerData() {
                Level = "info",
                Type = "manual"
            });


            // Add to the collection so we do not display it more than once
            DiscoveredDevices.Add(found.Name);

            // Connect to the target Zalraria device
            if (found.Name.Equals(_targetDeviceName)) {

                // We are either on PreLolipop or Lolipop method, so no scanResult record
                _device = new Device(this, found, null, _executionCommand);

                // Starting the connection process with the device
                ConnectDevice();

            }

        }

        public void HandleScanFailed(ScanFailure failure) {
            // Any scan failure ends the whole attempt as unsuccessful with a user-facing message.
            CloseConnection(false, $"Error en el escaneo: {failure.ToString()}");
        }


        //! Endpoint

        protected override void StopScanningNative() {

            // We need to force this call to be executed in the main thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => {

                if (UseLollipopStyleForBluetoothLE()) {
                    // Uses the same version and manufacturer test as the start path so the
                    // matching callback is the one stopped.
                    _bluetoothAdapter.BluetoothLeScanner?.StopScan(_fromLollipopScanCallback);
                } else {
                    _bluetoothAdapter.StopLeScan(_preLollipopScanCallback);
                }

            });

        }


        /// <summary>
        /// The cast assumes _device was built in HandleDeviceDiscovered; called before a match,
        /// _device is null and this throws.
        /// </summary>
        protected override void ConnectDeviceNative() {

            ((Device)_device).Connect();

        }


        /// <summary>
        /// Only marks the disconnect as requested; the link itself is torn down elsewhere.
        /// </summary>
        protected override Task DisconnectDeviceNative() {

            ((Device)_device)?.Disconnect();

            return Task.FromResult(true);

        }


        protected override async Task ResetNative() {

            // Dropping the reference lets the next scan create a fresh Device.
            _device = null;

            // Give adapter time to actually apply scan-results
            await Task.Delay(TimeSpan.FromMilliseconds(300));

        }


        //! Helpers

        private bool UseLollipopStyleForBluetoothLE() {

            // Below API 21 only the older StartLeScan API exists.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop) {
                return false;
            }

            // Manufacturers listed here fall back to the older scan API even on newer Android.
            var disabledDevices = "huawei,motorola,ulefone";

            // This is a substring test on the whole list, so any manufacturer string contained in
            // it matches, including short fragments such as "moto" or "ulef".
            if (disabledDevices.Contains(Xamarin.Essentials.DeviceInfo.Manufacturer.ToLower())) {
                return false;
            }

            return true;

        }

    }

    /// <summary>
    /// Bridges the pre-Lollipop Java callback interface to the adapter; RSSI and scan record are
    /// ignored.
    /// </summary>
    public class PreLollipopScanCallback : Java.Lang.Object, BluetoothAdapter.ILeScanCallback {

        private readonly Adapter _adapter;

        public PreLollipopScanCallback(Adapter adapter) {

            _adapter = adapter;

        }

        //! Implementation of IScanBlueToothAdapter.OnLeScan(...)
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord) {

            _adapter.HandleDeviceDiscovered(device);

        }


    }

    /// <summary>
    /// Scan callback for API 21+; forwards results and failures to the adapter.
    /// </summary>
    public class FromLollipopCallback : ScanCallback {

        private readonly Adapter _adapter;

        public FromLollipopCallback(Adapter adapter) {

            this._adapter = adapter;

        }

        //! Implementation of ScanCallback.OnScanResult(...)
        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result) {

            base.OnScanResult(callbackType, result);

            // Only the device is passed on; the ScanResult itself is dropped.
            _adapter.HandleDeviceDiscovered(result.Device);

        }

        public override void OnScanFailed(ScanFailure errorCode) {

            base.OnScanFailed(errorCode);

            _adapter.HandleScanFailed(errorCode);

        }


    }

    /// <summary>
    /// Translates the system Bluetooth on/off broadcast into AdapterState for the shared code.
    /// </summary>
    public class BluetoothStateChangedReceiver : BroadcastReceiver {

        private readonly Action<AdapterState> _stateChangedHandler;

        public BluetoothStateChangedReceiver(Action<AdapterState> stateChanged) {

            _stateChangedHandler = stateChanged;

        }

        public override void OnReceive(Context context, Intent intent) {

            var action = intent.Action;

            if (action != BluetoothAdapter.ActionStateChanged) {
                return;
            }

            // -1 is the fallback when the extra is missing, and it is reported as Unknown rather
            // than being cast.
            int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);

            if (state == -1) {
                _stateChangedHandler?.Invoke(AdapterState.Unknown);
                return;
            }

            var bluetoothState = (global::Android.Bluetooth.State)state;

            _stateChangedHandler?.Invoke(bluetoothState.ToAdapterState());

        }

    }

    public static class AdapterStateExtensions {

        /// <summary>
        /// Every connection-level state means the radio is powered, so all of them collapse to
        /// PoweredOn.
        /// </summary>
        public static AdapterState ToAdapterState(this global::Android.Bluetooth.State state) {

            switch (state) {

                case global::Android.Bluetooth.State.Disconnected:
                case global::Android.Bluetooth.State.Connecting:
                case global::Android.Bluetooth.State.Connected:
                case global::Android.Bluetooth.State.Disconnecting:
                case global::Android.Bluetooth.State.On:
                    return AdapterState.PoweredOn;

                case global::Android.Bluetooth.State.Off:
                    return AdapterState.PoweredOff;

                case global::Android.Bluetooth.State.TurningOn:
                    return AdapterState.TurningOn;

                case global::Android.Bluetooth.State.TurningOff:
                    return AdapterState.TurningOff;

                default:
                    return AdapterState.Unknown;

            }

        }

    }

}
