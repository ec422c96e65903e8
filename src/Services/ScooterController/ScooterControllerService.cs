/*
 * Keeps the ignition state of the current ride's scooter and runs ignition commands through a
 * transport picked from the scooter's telematics. Initialize resets all state, derives the
 * hardware identifier and scooter type, resolves the matching ignition service and restores the
 * last saved ignition state. ExecuteChangeIgnitionAsync first rechecks any command left
 * unconfirmed, then sends the new one. It updates and persists the state on success and maps the
 * outcome to Success, Fail or Inconsistency, sending a timing report in the background.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Zalraria.Services.Request.Exceptions;
using Zalraria.ViewModels.Base;
using Zalraria.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using Zalraria.Services.Bluetooth.Exceptions;

namespace Zalraria.Services.ScooterController
{
    public class ScooterControllerService : IScooterControllerService
    {
        IIgnitionService _ignitionService;
        private ILoggerService _loggerService;
        private IRequestService _requestService;
        private int _rideId;
        /// <summary>
        /// True while a previous command was sent but its result not confirmed.
        /// ExecuteChangeIgnitionAsync rechecks before sending again, and UpdateIgnitionState clears
        /// it.
        /// </summary>
        Boolean _noIgnitionStateConfirmed;
        /// <summary>
        /// Times each ignition command for the log and the report. It is created stopped and
        /// restarted for each command.
        /// </summary>
        private Stopwatch stopwatch;

        public event EventHandler<IgnitionStateEventArgs> IgnitionStateChanged;

        public ScooterControllerService(IRequestService requestService, ILoggerService loggerService)
        {
            _loggerService = loggerService;
            _requestService = requestService;
            stopwatch = System.Diagnostics.Stopwatch.StartNew();
            stopwatch.Stop();
        }

        #region Properties
        public ScooterType ScooterType { get; set; }

        public int ScooterId { get; private set; }

        private string _hardwareIdentifier;

        public string HardwareIdentifier
        {
            get { return _hardwareIdentifier; }
            private set {

                // Empty input yields an empty identifier rather than a bare prefix.
                if (string.IsNullOrEmpty(value)) {
                    _hardwareIdentifier = string.Empty;
                    return;
                }

                _hardwareIdentifier = value;

                // Left-pads with zeros to five characters, then prefixes SC: 42 becomes 00042 and
                // then SC00042. A value of five or more digits, such as 123456, is only prefixed,
                // giving SC123456.
                for (int i = value.Length; i < 5; i++)
                {
                    _hardwareIdentifier = $"{"0"}{_hardwareIdentifier}";
                }
               _hardwareIdentifier = $"{"SC"}{_hardwareIdentifier}";

            }
        }

        private IgnitionState _ignitionState;
        public IgnitionState IgnitionState
        {
            get { return _ignitionState; }
            protected set
            {
                // Setting the same value again raises no event, so subscribers see only real
                // changes.
                if (value != _ignitionState)
                {
                    _ignitionState = value;
                    IgnitionStateChanged?.Invoke(this, new IgnitionStateEventArgs(_ignitionState));
                }
            }
        }
        public Models.Telematics Telematics { get; private set; }

        private Models.Telematics IgnitionTelematics { get; set; }

        public virtual Task Reset() {
            ScooterType = ScooterType.Unknown;
            // If the scooter was on, this raises IgnitionStateChanged as part of the reset.
            IgnitionState = IgnitionState.PoweredOff;
            ScooterId = 0;
            Telematics = Models.Telematics.Unknown;
            HardwareIdentifier = string.Empty;
            IgnitionTelematics = Models.Telematics.Unknown;
            _noIgnitionStateConfirmed = false;
            return Task.FromResult(true);
        }

        public Task Initialize(object dataScooter, int rideId, bool noIgnitionStateConfirmed = false)
        {

            // Null data leaves every field as it was, without a reset.
            if (dataScooter == null)
            {
                return Task.FromResult(true);
            }

            Reset();

            var scooter = dataScooter as MapFeature;

            loggerTraceMessage($"Inicializando ScooterControllerService...");

            _rideId = rideId;
            _noIgnitionStateConfirmed = noIgnitionStateConfirmed;
            ScooterId = scooter.Properties.Id;
            Telematics = scooter.Properties.Telematics;
            // Without a number, the identifier stays empty from Reset, and that empty value is
            // what the ignition service receives.
            if (scooter.Properties.Number.HasValue)
                HardwareIdentifier = scooter.Properties.Number.Value.ToString();
            // Bluetooth telematics means the combined Bluetooth and GPS service. Any other
            // telematics value, Unknown included, is treated as Duplo and served by GPS alone with
            // retries enabled.
            ScooterType = Telematics == Models.Telematics.Bluetooth ? ScooterType.Classic : ScooterType.Duplo;

            switch (ScooterType)
            {
                case ScooterType.Classic:
                    _ignitionService = Locator.Instance.Resolve<IgnitionServiceBLE_GPS>();
                    break;
                case ScooterType.Duplo:
                    _ignitionService = Locator.Instance.Resolve<IgnitionServiceGPS>();
                    _ignitionService.SetTelematicsType(true);
                    break;
                default:
                    _ignitionService = Locator.Instance.Resolve<IgnitionServiceBLE>();
                    break;
            }

            // This runs after HardwareIdentifier is set, so the service receives the padded
            // identifier.
            _ignitionService.Initialize(ScooterId, HardwareIdentifier);

            // Restores the last state saved by UpdateIgnitionState. It raises IgnitionStateChanged
            // only when that state differs from the PoweredOff that Reset set.
            IgnitionState = (IgnitionState)AppSettings.ScooterIgnitionStatus;

            loggerTraceMessage($"Telematics scooter es {Telematics}");

            return Task.FromResult(true);
        }

        bool _ignitionStateUpdating;
        public void UpdateIgnitionState(IgnitionState ignitionState)
        {
            // Guards against reentry: IgnitionStateChanged fires inside the IgnitionState setter,
            // so a handler that calls back here returns at once. ExecuteChangeIgnitionAsync resets
            // the guard before each command.
            if (_ignitionStateUpdating)
                return;

            _ignitionStateUpdating = true;
            IgnitionState = ignitionState;
            // Persisted so that Initialize can restore it for a later scooter setup.
            AppSettings.ScooterIgnitionStatus = (int)IgnitionState;
            var poweredMessage = ignitionState == IgnitionState.PoweredOn ? "Scooter turned on" : "Scooter turned off";
            _loggerService.Trace(poweredMessage, new LoggerData { Level = "info", Type = "manual" });
            _noIgnitionStateConfirmed = false;
            _ignitionStateUpdating = false;
        }

        public virtual async Task ExecuteCommandsAsync(int scooterId, IEnumerable<ScooterCommand> commands)
        {
            var endpoint = "scooters/execute_commands.json";
            var payload = new ScooterControllerRequest
            {
                ScooterId = scooterId,
                ClientId = AppSettings.ClientId,
                ScooterCommands = commands
            };

            // Sends the commands without reading any response, unlike the ignition services, which
            // check the returned scooter status.
            await _requestService.PostAsync<ScooterControllerRequest>(endpoint, payload, AuthMethodType.Token).ConfigureAwait(false);
        }

        void loggerTraceMessage(string message, bool cleanPrevious = false, List<string> data = null) {

            // Every type other than Classic, Unknown included, is labelled Duplo.
            string scooterTypeLabel = ScooterType == ScooterType.Classic ? "Clasico" : "Duplo";
            _loggerService.Trace($"{scooterTypeLabel}: {message}", new LoggerData { Level = "info", Type = "Manual", CustomData = data}, cleanPrevious: cleanPrevious);
            Console.WriteLine(message);
        }
        public async Task<ResponseExecutionIgnition> ExecuteChangeIgnitionAsync(IgnitionState newState)
        {
            var result = false;
            bool failAll = false;
            Exception errorExecution = null;


            // Throws before any work when the transport is unavailable; for Classic scooters this
            // is the Bluetooth adapter check.
            _ignitionService.CheckConnectionAvailability();

            _ignitionStateUpdating = false;

            // Verifica si hay una confirmacion pendiente de una operacion de ignicion.
            if (_noIgnitionStateConfirmed)
            {
                loggerTraceMessage("Hay una confirmacion pendiente, intentando hacer la confirmacion.");

                // Rechecks the server state without the delay. If the scooter already reports the
                // requested state, Success is returned without sending; otherwise the command is
                // sent as usual.
                var checkResult = await CheckIfIgnitionStateHasBeenConfirmed(newState);
                if (checkResult)
                {
                    return ResponseExecutionIgnition.Success;
                }
            }

            loggerTraceMessage($"Ejecutando comando => {newState}");

            try
            {
                // Reset to Unknown so that a thrown exception leaves Unknown in the report instead
                // of the previous transport.
                IgnitionTelematics = Models.Telematics.Unknown;
                stopwatch.Restart();
                result = await _ignitionService.ChangeIgnitionAsync(newState);
                IgnitionTelematics = _ignitionService.IgnitionTelematics;

                if (result)
                {
                    loggerTraceMessage($"Comando con exito => {newState}");
                    UpdateIgnitionState(newState);
                }
                else
                {
                    // Only a false result copies the service's unconfirmed flag; a success clears
                    // it through UpdateIgnitionState.
                    _noIgnitionStateConfirmed = _ignitionService.NoIgnitionStateConfirmed;
                    
                    if (_noIgnitionStateConfirmed)
                    {
                        loggerTraceMessage($"Comando con inconsistencia => {newState}");
                    }
                }


            }
            catch(ServiceAuthenticationException sEx) {
                // Authentication failures reach the caller instead of becoming Fail. The finally
                // block still queues the report first.
                Console.WriteLine(sEx);
                throw sEx;
            }
            catch (Exception ex)
            {
                failAll = true;
                errorExecution = ex;
            }
            finally
            {
                stopwatch.Stop();

                // Integer division gives whole seconds, so 2750 ms is logged as 2.
                loggerTraceMessage($"Tiempo ejecucion: {stopwatch.ElapsedMilliseconds / 1000}");

                // The report is sent on the thread pool and not awaited, so the result returns
                // without waiting for it. The lambda reads result, failAll and the stopwatch
                // through closures.
                var t = Task.Run(async () =>
                {
                    try
                    {
                        // Fallo means an exception was thrown and Exitoso means success. Every
                        // false result is Inconsistencia, whether or not it was left unconfirmed.
                        string resultado = failAll ? "Fallo" : result ? "Exitoso" : "Inconsistencia";
                        var report = $"ReporteComandoIgnition:{HardwareIdentifier}, Ignicion:{newState}, ViajeId:{_rideId}, Resultado: {resultado}, Telematics: {IgnitionTelematics}, Tiempo: {stopwatch.ElapsedMilliseconds / 1000}";
                        await _loggerService.SendReport(new Exception(report), new string[]
                        {
                            $"ReporteComandoIgnition:{HardwareIdentifier}",
                            $"Resultado:{resultado}",
                            $"Telematics:{IgnitionTelematics}",
                            $"Tiempo:{ stopwatch.ElapsedMilliseconds / 1000}",
                            $"VehicleType:{ScooterType}"
                        }).ConfigureAwait(false);
                    }catch(Exception ex) {
                        throw ex;
                    }
                });
            }


            // Inconsistency is checked before Fail. A flag still set because a pending recheck
            // failed turns even a thrown attempt into Inconsistency.
            if (_noIgnitionStateConfirmed)
            {
                return ResponseExecutionIgnition.Inconsistency;
            }

            if (failAll)
            {
                return ResponseExecutionIgnition.Fail;
            }

            return result ? ResponseExecutionIgnition.Success : ResponseExecutionIgnition.Fail;
        }

        private async Task<bool> CheckIfIgnitionStateHasBeenConfirmed(IgnitionState newState)
        {
            var resultIgnition = false;
            try
            {
                loggerTraceMessage("Confirmacion pendiente");
                // With useDelay false, the state is read immediately. Any exception, including one
                // from the server call, is logged with its source and stack and counts as not
                // confirmed.
                resultIgnition = await _ignitionService.ConfirmChangeIgnition(newState, false);
                if (resultIgnition)
                {
                    loggerTraceMessage("Comando confirmado");
                    UpdateIgnitionState(newState);
                }

            }
            catch (Exception ex)
            {
                loggerTraceMessage($"No se pudo confirmar el comando por excepcion {ex.GetType().FullName}", false, new List<string>() { ex.Message, ex.Source, ex.StackTrace });
            }
            return resultIgnition;
        }

        public async Task<MapFeature> GetScooterGeometry(int scooterId, bool ForceToUpdateLocation = false)
        {
            // The feature cached by the last command or confirmation is returned as is, and
            // scooterId is used only when a fetch is needed. When the service holds no feature,
            // such as after a Bluetooth win, a request is made.
            var scooterStatus = _ignitionService.GetMapFeature();

            if (scooterStatus == null || ForceToUpdateLocation)
            {
                var endpoint = $"scooters/get_remote_diagnosis.json";
                var payload = new JObject();
                payload.Add("scooterId", scooterId);
                payload.Add("cliente_id", AppSettings.ClientId);


                var scooterDiagnosis = await _requestService.PostAsync<JObject, MapFeature>(endpoint, payload, AuthMethodType.Token).ConfigureAwait(false);

                return scooterDiagnosis;
            }
            else
                return scooterStatus;
        }
        #endregion
    }
}
