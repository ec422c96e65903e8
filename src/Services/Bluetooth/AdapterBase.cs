/*
 * Shared connection workflow for Bluetooth adapters. PerformConnectionAsync runs up to three timed
 * attempts, and each attempt hands off to the platform-specific PerformConnectionNativeAsync and
 * then waits on a cancellation token. A subclass ends an attempt early by calling CloseConnection,
 * which stores the result and cancels that token. Otherwise the wait runs out and the attempt is
 * closed as a timeout failure. Reset runs after every attempt: it stops scanning, disposes the
 * token source and runs the native reset. The busy, scanning and connecting flags are volatile
 * fields, so a change made on another thread is seen by the next read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.ViewModels.Base;

namespace Zalraria.Services.Bluetooth
{
    public abstract class AdapterBase : IAdapter
    {
        private volatile bool _IsBusy;
        private volatile bool _isScanning;
        private volatile bool _IsConnecting;
        /// <summary>
        /// Replaced at the start of each attempt and disposed and nulled by Reset. CloseConnection
        /// cancels whichever instance is current, which wakes the waiting attempt.
        /// </summary>
        protected CancellationTokenSource ConnectionCancellationTokenSource;
        /// <summary>
        /// Last outcome recorded by CloseConnection. The loop condition and the cancel branch of
        /// PerformConnectionAsync both read it, so an attempt has to pass through CloseConnection
        /// before those reads.
        /// </summary>
        public BluetoothCommunicationResult _result;
        private IList<string> _DiscoveredDevices;

        protected abstract Task PerformConnectionNativeAsync(byte executionCommand, string targetDeviceName);
        protected abstract void StopScanningNative();
        protected abstract void ConnectDeviceNative();
        protected abstract Task DisconnectDeviceNative();
        protected abstract Task ResetNative();

        public bool IsBusy
        {
            get => _IsBusy;
            private set => _IsBusy = value;
        }

        public bool IsScanning
        {
            get => _isScanning;
            private set => _isScanning = value;
        }

        public bool IsConnecting
        {
            get => _IsConnecting;
            protected set => _IsConnecting = value;
        }

        public IList<string> DiscoveredDevices => _DiscoveredDevices;

        /// <summary>
        /// In milliseconds. An attempt waits this long, and when IsConnecting is set it waits twice
        /// as long again: at most 3000 + 6000 = 9000 ms before the timeout close.
        /// </summary>
        public readonly int ConnectionTimeout = 3000;

        public AdapterBase()
        {
            _DiscoveredDevices = new List<string>();
        }

        public event EventHandler FailFirstIntentBluetooth;

        public async Task<BluetoothCommunicationResult> PerformConnectionAsync(byte executionCommand, string targetDeviceName)
        {
            _IsBusy = true;

            var retryCount = 0;

            // Subscribed only for the duration of this call, so a power-off during an attempt
            // closes it through HandleStateChanged.
            CrossBluetooth.Current.StateChanged += HandleStateChanged;

            bool eventFailFirstIntentBluetoothExecuted = false;
            // Runs at most three attempts. retryCount is incremented in finally, so after the
            // attempt with retryCount 2 it becomes 3 and the condition fails. A successful _result
            // ends the loop sooner.
            do
            {
                ConnectionCancellationTokenSource = new CancellationTokenSource();

                if (retryCount == 0)
                {
                    Locator.Instance.Resolve<ILoggerService>().Trace($"Start scan for {targetDeviceName}", new LoggerData { Level = "debug", Type = "manual" }, false);
                }
                else
                {
                    // FailFirstIntentBluetooth is raised once, at the start of the second attempt,
                    // and never on later retries.
                    if (!eventFailFirstIntentBluetoothExecuted)
                    {
                        FailFirstIntentBluetooth?.Invoke(this, null);

                        eventFailFirstIntentBluetoothExecuted = true;
                    }

                    Locator.Instance.Resolve<ILoggerService>().Trace($"Scan retry No. {retryCount}", new LoggerData { Level = "debug", Type = "manual" }, false);
                }

                try
                {
                    _isScanning = true;

                    await PerformConnectionNativeAsync(executionCommand, targetDeviceName);

                    // Completes normally only if nothing calls CloseConnection within the timeout.
                    // A call from a subclass or from HandleStateChanged cancels the token, and
                    // this await then throws TaskCanceledException.
                    await Task.Delay(ConnectionTimeout, ConnectionCancellationTokenSource.Token);

                    // ConnectDevice sets IsConnecting once a device is being connected, and
                    // CloseConnection clears it.
                    if (IsConnecting)
                    {
                        // Wait a bit until the connection task finishes
                        await Task.Delay(ConnectionTimeout * 2, ConnectionCancellationTokenSource.Token);
                    }

                    // And then close the connection
                    CloseConnection(false, "Tiempo de espera máximo transcurrido para conectarse al dispositivo.");

                    await Reset();
                }
                catch (TaskCanceledException)
                {
                    // Reset runs before _result is inspected. It disposes the cancelled token
                    // source, so the next attempt starts with a fresh one.
                    await Reset();

                    // If the method is cancelled because of a BT poweroff -> No need to retry
                    if (_result.Error.Contains("PoweredOff"))
                    {
                        break;
                    }

                    // If the method is cancelled because a scan error occurred just after BT is powered on -> No need to retry
                    if (_result.Error.Contains("Error en el escaneo"))
                    {
                        break;
                    }
                }
                finally
                {
                    retryCount++;
                }
            }
            while (!_result.Success && retryCount <= 2);

            _IsBusy = false;

            CrossBluetooth.Current.StateChanged -= HandleStateChanged;

            return _result;
        }

        /// <summary>
        /// Only a transition to PoweredOff is handled. Its error text contains "PoweredOff", which
        /// the cancel branch of PerformConnectionAsync matches to stop retrying.
        /// </summary>
        private void HandleStateChanged(object sender, AdapterStateChangedArgs e)
        {
            if (e.NewState == AdapterState.PoweredOff)
            {
                // Bluetooth is no longer available, close the connection
                CloseConnection(false, "BluetoothService.State cambió a PoweredOff. No es posible realizar/completar operaciones.");
            }
        }

        /// <summary>
        /// Does nothing unless a scan is marked active, so it can be called repeatedly, for example
        /// from Reset after every attempt.
        /// </summary>
        public void CleanupScan()
        {
            if (!IsScanning)
            {
                return;
            }

            Locator.Instance.Resolve<ILoggerService>().Trace("Stop scan", new LoggerData { Level = "info", Type = "manual" }, false);

            StopScanningNative();

            _isScanning = false;
        }

        /// <summary>
        /// Starts the native connect and then sets IsConnecting, which makes the current attempt
        /// wait an extra 2 × ConnectionTimeout. The returned task is already completed.
        /// </summary>
        public Task ConnectDevice()
        {
            ConnectDeviceNative();

            _IsConnecting = true;

            return Task.FromResult(true);
        }

        public async Task DisconnectDevice()
        {
            await DisconnectDeviceNative();
        }

        /// <summary>
        /// The only place where _result is written. It also clears IsConnecting and cancels the
        /// current token, which wakes the waiting attempt. With no token source present it only
        /// records the result.
        /// </summary>
        public void CloseConnection(bool success, string error)
        {
            if (success)
            {
                Locator.Instance.Resolve<ILoggerService>().Trace("BLE connection successful", new LoggerData { Level = "debug", Type = "manual" }, false);
            }
            else
            {
                Locator.Instance.Resolve<ILoggerService>().Trace("BLE connection failed", new LoggerData { Level = "warning", Type = "manual" }, false);
            }

            _result = new BluetoothCommunicationResult(success, error);

            _IsConnecting = false;

            ConnectionCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Stops the scan and disposes the token source before the native reset runs.
        /// </summary>
        public async Task Reset()
        {
            CleanupScan();

            if (ConnectionCancellationTokenSource != null)
            {
                ConnectionCancellationTokenSource.Dispose();
                ConnectionCancellationTokenSource = null;
            }

            await ResetNative();
        }

        /// <summary>
        /// Uses a case-sensitive ordinal comparison, and a null sequence yields false instead of
        /// throwing.
        /// </summary>
        protected bool ContainsDevice(IEnumerable<string> devices, string deviceName)
        {
            if (devices == null)
            {
                return false;
            }

            foreach (var device in devices)
            {
                if (string.Equals(device, deviceName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
