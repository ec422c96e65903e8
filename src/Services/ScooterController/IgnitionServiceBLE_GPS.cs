/*
 * Runs an ignition command over Bluetooth LE first and falls back to the GPS server path, then
 * decides which transport won from whichever finishes. The Bluetooth attempt always starts. The
 * GPS task is built unstarted and is started only by StartGPS, when the Bluetooth service raises
 * FailFirstIntentBluetooth. That is why the GPS task is kept in a field. The polling loop in
 * ChangeIgnitionAsync then returns true, returns false for a GPS command left unconfirmed, or
 * throws. Initialize must be called first so that both inner services get the scooter ids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Request.Exceptions;
using DToD = Zalraria.Models;

namespace Zalraria.Services.ScooterController
{
    public class IgnitionServiceBLE_GPS : IIgnitionService
    {

        #region Fields
        ILoggerService _loggerService;
        IgnitionServiceGPS _ignitionServiceGPS;
        IgnitionServiceBLE _ignitionServiceBLE;
        private int _scooterId;
        private string _hardwareId;
        /// <summary>
        /// This is a field so that StartGPS, which runs as an event handler, can start the task
        /// created inside ChangeIgnitionAsync. Every call replaces it.
        /// </summary>
        Task gpsTask;
        #endregion
        #region Enums
        /// <summary>
        /// Lets ChangeIgnitionAsync bundle the release of both tasks and both token sources into
        /// one local call made before it returns a result.
        /// </summary>
        private delegate void DisposeResources();
        #endregion

        public IgnitionServiceBLE_GPS(ILoggerService loggerService, IgnitionServiceGPS ignitionServiceGPS, IgnitionServiceBLE ignitionServiceBLE)
        {

            _loggerService = loggerService;
            _ignitionServiceBLE = ignitionServiceBLE;
            _ignitionServiceGPS = ignitionServiceGPS;
        }

        #region Properties
        public Telematics IgnitionTelematics { get; private set; }

        public Exception HappenedException { get; private set; }

        public bool NoIgnitionStateConfirmed { get; private set; }

        #endregion

        #region Methods
        void loggerTraceMessage(string message, bool cleanPrevious = false, List<string> data = null)
        {

            // Logs at info level and also echoes the message to the console; cleanPrevious is
            // passed through to the logger unchanged.
            _loggerService.Trace(message, new LoggerData { Level = "info", Type = "Manual", CustomData = data }, cleanPrevious);
            Console.WriteLine(message);
        }
        public void Initialize(int scooterId, string hardwareId)
        {
            _scooterId = scooterId;
            _hardwareId = hardwareId;

            NoIgnitionStateConfirmed = false;
            // Stays Unknown until a ChangeIgnitionAsync call returns a result; GetMapFeature
            // relies on it being GPS to expose the GPS feature.
            IgnitionTelematics = Telematics.Unknown;

            //Inicializo las 2 opciones para hacer la apertura de la moto. (bluetooth y gps)
            _ignitionServiceBLE.Initialize(_scooterId, _hardwareId);
            _ignitionServiceGPS.Initialize(_scooterId, _hardwareId);
        }

        /// <summary>
        /// Only the Bluetooth precheck is applied, so a phone with Bluetooth off or missing throws
        /// here before either transport is tried.
        /// </summary>
        public void CheckConnectionAvailability() => _ignitionServiceBLE.CheckConnectionAvailability();

        public async Task<bool> ConfirmChangeIgnition(IgnitionState ignitionState, bool useDelay = true)
        {
            // Confirmation is delegated to the GPS service, which reads the ignition state back
            // from the server; the Bluetooth service has no read-back of its own.
            var result = await _ignitionServiceGPS.ConfirmChangeIgnition(ignitionState, useDelay);
            return result;
        }

        void StartGPS(object sender, EventArgs e)
        {
            // Task.Start throws on a task that has already been started, so any later raise of the
            // event for the same command only logs.
            if (gpsTask.Status == TaskStatus.Created)
            {
                gpsTask.Start();
            }
            else
                loggerTraceMessage($"No se inicio Tarea, por que ya fue ejecutada", false, null);
        }

        public async Task<bool> ChangeIgnitionAsync(IgnitionState newState) {
            bool gpsExecutionResult = false;
            bool bluetoothExecutionResult = false;
            // This is set only when the GPS body throws. It separates a GPS failure from a GPS
            // command that ran but was left unconfirmed.
            bool gpsExceptionHappened = false;

            // Both task bodies write the result flags, and the loop below reads them to decide
            // which branch ran and whether it failed.
            HappenedException = null;

            // Each task gets its own token source so either transport can be cancelled when the
            // other wins. The registered callbacks only log the cancellation.
            CancellationTokenSource cancellationTokenGPS = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenGPS.Token;
            cancellationToken.Register(() => loggerTraceMessage($"Cancelando GPS.", false, null));

            CancellationTokenSource cancellationTokenBluetooth = new CancellationTokenSource();
            CancellationToken cancellationTokenBluetoothInstance = cancellationTokenBluetooth.Token;
            cancellationTokenBluetoothInstance.Register(() => loggerTraceMessage($"Cancelando Bluetooth.", false, null));

            // A new Task built from an async lambda finishes when the lambda's synchronous part
            // ends. The body therefore blocks with Wait, so the task stays running until the
            // Bluetooth call has finished and bluetoothExecutionResult is set. A faulted call
            // surfaces here as an AggregateException.
            Task bluetoothTask = new Task(async () =>
            {
                try
                {
                    // StartGPS is attached before the call, so a busy adapter or a first failed
                    // connection starts the GPS task. The finally block detaches it, so events
                    // after this attempt no longer start anything.
                    _ignitionServiceBLE.FailFirstIntentBluetooth += StartGPS;

                    var taskBluetooth = _ignitionServiceBLE.ChangeIgnitionAsync(newState);
                    taskBluetooth.Wait();

                    bluetoothExecutionResult = await taskBluetooth;
                }
                catch (Exception ex)
                {
                    bluetoothExecutionResult = false;
                    HappenedException = ex;
                }
                finally {
                    _ignitionServiceBLE.FailFirstIntentBluetooth -= StartGPS;
                }
            }, cancellationTokenBluetoothInstance);

            // The task is created unstarted and only StartGPS starts it. Its token is the one
            // cancelled when Bluetooth succeeds.
            gpsTask = new Task(async () =>
            {
                try
                {
                    var taskGPS = _ignitionServiceGPS.ChangeIgnitionAsync(newState);
                    taskGPS.Wait();

                    gpsExecutionResult = await taskGPS;

                    // This is copied only when GPS finishes without throwing, so the caller can
                    // tell an unconfirmed command from a rejected one.
                    NoIgnitionStateConfirmed = _ignitionServiceGPS.NoIgnitionStateConfirmed;
                }
                catch (Exception ex)
                {
                    gpsExecutionResult = false;
                    gpsExceptionHappened = true;

                    // Wait wraps a fault in an AggregateException, so the inner exception is kept
                    // when present. That way the rethrow in the loop passes on the GPS service's
                    // own exception.
                    if (ex.InnerException != null)
                    {
                        HappenedException = ex.InnerException;
                    }
                    else
                        HappenedException = ex;
                }

            }, cancellationToken);

            DisposeResources disposeResources = () =>
            {
                ReleaseTask(bluetoothTask, cancellationTokenBluetooth);
                ReleaseTask(gpsTask, cancellationTokenGPS);
            };

            
            // Only the Bluetooth task is started here. Until StartGPS runs, gpsTask stays
            // unstarted and WhenAny can only complete through Bluetooth.
            bluetoothTask.Start();

            loggerTraceMessage($"Esperando respuesta de tareas", false, null);

            var finishedTask = await Task.WhenAny(bluetoothTask, gpsTask);

            // True when Bluetooth finished first. It decides whether a failed or unconfirmed
            // result waits for the other transport or returns. It is cleared when GPS throws, so
            // the next pass decides from the Bluetooth result alone.
            bool VoyPrimero = false;

            if (finishedTask.Id == bluetoothTask.Id)
            {
                loggerTraceMessage($"Termino primero bluetooth", false, null);
                VoyPrimero = true;
            }
            else
                loggerTraceMessage($"Termino primero gps", false, null);


            // Example: Bluetooth fails first, so VoyPrimero is true and the Bluetooth branch waits
            // for GPS. If GPS then returns false without throwing, the GPS section returns false
            // with GPS telematics, and the caller treats the command as unconfirmed. If GPS threw
            // instead, VoyPrimero is cleared, and the next pass rethrows the GPS exception after
            // releasing both tasks.
            while (true) {

                if (bluetoothTask.IsCompleted)
                {
                    if (bluetoothExecutionResult)
                    {
                        // The GPS token is cancelled before release. ReleaseTask then waits for a
                        // GPS task that is still running before disposing it.
                        cancellationTokenGPS.Cancel();

                        loggerTraceMessage($"Bluetooth exitoso", false, null);

                        disposeResources();

                        IgnitionTelematics = Telematics.Bluetooth;

                        return true;
                    }
                    else if (!gpsExecutionResult)
                    {
                        if (VoyPrimero)
                        {
                            loggerTraceMessage($"Bluetooth fallo, esperando GPS", false, null);

                            gpsTask.Wait();
                        }
                        else
                        {
                            // GPS finished first here without success. No GPS exception means the
                            // command was sent but its new state was not confirmed, so false is
                            // returned with GPS telematics instead of an error.
                            if (!gpsExceptionHappened && !gpsExecutionResult)
                            {
                                loggerTraceMessage($"GPS confirmar", false, null);

                                disposeResources();

                                IgnitionTelematics = Telematics.GPS;

                                return false;
                            }
                            else
                            {
                                loggerTraceMessage($"Todo fallo", false, null);

                                disposeResources();

                                throw HappenedException;
                            }
                        }
                    }
                }

                if (gpsExecutionResult)
                {
                    cancellationTokenBluetooth.Cancel();

                    loggerTraceMessage($"GPS exitoso", false, null);

                    disposeResources();

                    IgnitionTelematics = Telematics.GPS;

                    return true;
                }
                else
                {
                    // A recorded error whose message is user_unauthorized ends the command as an
                    // authentication failure, before any further waiting.
                    if (HappenedException != null && HappenedException.Message.Equals("user_unauthorized"))
                    {
                        throw new ServiceAuthenticationException("User unauthorized");
                    }

                    if (!gpsExceptionHappened)
                    {
                        if (VoyPrimero)
                        {
                            loggerTraceMessage($"GPS confirmar", false, null);

                            disposeResources();

                            IgnitionTelematics = Telematics.GPS;

                            return false;
                        }
                        else {
                            loggerTraceMessage($"GPS por confirmar, esperando bluetooth", false, null);
                        }
                    }
                    else
                    {
                        loggerTraceMessage($"GPS fallo", false, null);
                        VoyPrimero = false;
                    }
        
                    // Blocks until Bluetooth finishes so the next pass can decide from its result;
                    // when Bluetooth has already completed, this returns at once.
                    bluetoothTask.Wait();
                }
            }
        }

        private void ReleaseTask(Task task, CancellationTokenSource tokenSource)
        {
            // A task that has not finished is cancelled and waited for first, because Task.Dispose
            // requires a task in a completed state.
            if (!task.IsCompleted)
            {
                tokenSource.Cancel();
                task.Wait();
            }
            task.Dispose();
            tokenSource.Dispose();
        }

        public DToD.MapFeature GetMapFeature()
        {
            // The GPS service's cached map feature is exposed only when the last command finished
            // through GPS. After a Bluetooth win, callers get null and fetch the geometry
            // themselves.
            return IgnitionTelematics == Telematics.GPS ? _ignitionServiceGPS.GetMapFeature() : null;
        }

        public void SetTelematicsType(bool isDuplo)
        {
            
        }
        #endregion
    }
}
