/*
 * Sends ignition commands to the scooter through the server and checks the ignition state the
 * server reports back. ChangeIgnitionAsync wraps ExecuteIgnitionAsync. It turns timeouts, an open
 * circuit breaker and server refusals into a boolean plus NoIgnitionStateConfirmed and
 * HappenedException, and retries timeouts for Duplo scooters. ConfirmChangeIgnition later rereads
 * the state through the remote diagnosis endpoint. Both paths cache the returned map feature for
 * GetMapFeature. Initialize must run before sending, and so must SetTelematicsType for Duplo
 * scooters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Zalraria.Services.Request.Exceptions;
using DToD = Zalraria.Models;
using Newtonsoft.Json.Linq;
using Polly.CircuitBreaker;
using Polly.Timeout;
using Xamarin.Essentials;

namespace Zalraria.Services.ScooterController
{
    public class IgnitionServiceGPS : IIgnitionService
    {
        #region Fields
        IRequestService _requestService;
        ILoggerService _loggerService;
        /// <summary>
        /// Shared debug-level log data for the command and confirmation traces, unlike
        /// loggerTraceMessage, which logs at info level.
        /// </summary>
        LoggerData loggerData = new LoggerData { Level = "debug", Type = "manual" };
        private int _scooterId;
        private string _hardwareId;
        DToD.MapFeature _mapFeature;
        bool _isDuplo;
        /// <summary>
        /// Counts timeout retries and is also sent to the server with each request. It goes back to
        /// zero only when a command returns a scooter status, so otherwise it carries over between
        /// calls.
        /// </summary>
        int retryCount;
        #endregion
        #region Properties

        public Telematics IgnitionTelematics => Telematics.GPS;

        public Exception HappenedException { get; private set; }

        public bool NoIgnitionStateConfirmed { get; private set; }

        #endregion

        #region Methods
        public IgnitionServiceGPS(IRequestService requestService, ILoggerService loggerService)
        {
            _requestService = requestService;
            _loggerService = loggerService;
        }

        void loggerTraceMessage(string message, bool cleanPrevious = false, List<string> data = null)
        {
            _loggerService.Trace(message, new LoggerData { Level = "info", Type = "Manual", CustomData = data },cleanPrevious);
            Console.WriteLine(message);
        }
        public void Initialize(int scooterId, string hardwareId)
        {
            _scooterId = scooterId;
            _hardwareId = hardwareId;
            // Each initialized scooter starts with no command pending confirmation.
            NoIgnitionStateConfirmed = false;
        }
        public void CheckConnectionAvailability() {

        }

        public async Task<bool> ChangeIgnitionAsync(IgnitionState newState)
        {
            loggerTraceMessage($"Executando gps Ignition {newState}", false, null);
            HappenedException = null;

            bool resultIgnition = false;
            try
            {
                resultIgnition = await ExecuteIgnitionAsync(newState);

                // ExecuteIgnitionAsync stores the server's error text in HappenedException. The
                // user_unauthorized code becomes a ServiceAuthenticationException, which the catch
                // below rethrows unchanged.
                if (HappenedException != null && HappenedException.Message.Equals("user_unauthorized")) {
                    throw new ServiceAuthenticationException("User unauthorized");
                }

            }
            catch (TimeoutRejectedException)
            {
                loggerTraceMessage($"TimeoutRejectedException", false, null);
                // Retries happen only for Duplo scooters and at most twice. With retryCount at 0,
                // a timeout raises it to 1 and recurses; a second timeout raises it to 2 and
                // recurses; a third returns false. Three requests are sent in all, and the false
                // counts as unconfirmed below because no exception was recorded.
                if (retryCount < 2 && _isDuplo)
                {
                    retryCount++;
                    resultIgnition = await ChangeIgnitionAsync(newState);
                }
                else
                    resultIgnition = false;
            }
            catch (BrokenCircuitException)
            {
                loggerTraceMessage($"BrokenCircuitException", false, null);

                // An open breaker rejects the call without sending it. It also leaves
                // HappenedException null, so the command is marked unconfirmed below.
                resultIgnition = false;
            }
            catch(ServiceAuthenticationException serviceAuthenticationException) {
                Console.WriteLine(serviceAuthenticationException);
                throw serviceAuthenticationException;
            }
            catch (Exception ex)
            {
                loggerTraceMessage($"Comunicaciones error {ex.GetType().FullName}", false, new List<string>() { ex.Message});

                // Any other failure is logged with its type and message, recorded, and passed on
                // to the caller.
                HappenedException = ex;

                throw ex;
            }

            // HappenedException is cleared at the start of each command, so this branch only
            // reflects an error recorded for the current command.
            if (!resultIgnition && HappenedException == null)
            {
                // Example: the server executed TurnOn but reported ignition PoweredOff, so the
                // result is false with no error and the command stays pending confirmation. A
                // refusal with an error text sets HappenedException and clears the flag instead.
                NoIgnitionStateConfirmed = true;

                loggerTraceMessage($"Comando no confirmado => {newState}", false, null);
            }
            else
            {
                NoIgnitionStateConfirmed = false;
            }
            
            return resultIgnition;
        }

        private async Task<bool> ExecuteIgnitionAsync(IgnitionState ignitionState)
        {
            //Skip the process when is a virtual device emulator
            if (Xamarin.Essentials.DeviceInfo.DeviceType == DeviceType.Virtual) return true;

            var commands = new List<ScooterCommand>{
                new ScooterCommand{
                    CommandName =  ignitionState == IgnitionState.PoweredOn ? ScooterCommandName.TurnOn : ScooterCommandName.TurnOff,
                    Data = null
                }
            };

            var endpoint = "scooters/execute_commands.json";
            var payload = new ScooterControllerRequest
            {
                ScooterId = _scooterId,
                ClientId = AppSettings.ClientId,
                ScooterCommands = commands,
                IsDuplo = _isDuplo,
                RetryCount = retryCount
            };

            _loggerService.Trace($"GPS: ejecutando comando {ignitionState}", loggerData, false);

            // The post uses token authentication and does not resume on the captured context, so
            // the code after it may run on a pool thread.
            var resultExecution = await _requestService.PostAsync<ScooterControllerRequest, ScooterControllerGPSResponse>(endpoint, payload, AuthMethodType.Token).ConfigureAwait(false);

            _loggerService.Trace($"Respuesta de ejecucion: {resultExecution.ExecutedCommand}", loggerData, false);

            if (resultExecution.ExecutedCommand)
            {
                if (resultExecution.ScooterStatus != null)
                {
                    // A returned status means the request got through, so the timeout retry count
                    // is reset and the status is cached for GetMapFeature.
                    retryCount = 0;
                    _mapFeature = resultExecution.ScooterStatus;

                    // Success means the scooter's reported ignition equals the requested one, not
                    // merely that the command was accepted.
                    return resultExecution.ScooterStatus.Properties.Ignition == ignitionState;
                }
                else
                    return false;
            }
            else { 
                // A refused command records the server's error text, which ChangeIgnitionAsync
                // checks for user_unauthorized; the value returned here is false.
                HappenedException = new Exception(resultExecution.Error);
                return resultExecution.ExecutedCommand;
            }
        }

        /// <summary>
        /// 5 indica la cantidad de segundos que debe esperar para llamar al servicio de la scooter
        /// </summary>
        /// <returns><c>true</c>, if change ignition was confirmed, <c>false</c> otherwise.</returns>
        /// <param name="ignitionState">Ignition state.</param>
        public async Task<bool> ConfirmChangeIgnition(IgnitionState ignitionState, bool useDelay = true)
        {
            _loggerService.Trace($"GPS: confirmando comando {ignitionState}", loggerData, false);
            
            // With useDelay, the read happens after a 5000 ms wait. ScooterControllerService
            // passes false when it rechecks a pending command.
            if(useDelay)
                await Task.Delay(5000);

            // The reread status replaces the cached map feature, so GetMapFeature reflects the
            // latest server report.
            _mapFeature = await GetStatusScooter(_scooterId);

            _loggerService.Trace($"Status en kernel {_mapFeature.Properties.Ignition}", loggerData, false);

            return _mapFeature.Properties.Ignition == ignitionState;
        }

        private async Task<DToD.MapFeature> GetStatusScooter(int scooterId) {

            var endpoint = $"scooters/get_remote_diagnosis.json";
            var payload = new JObject();
            // The keys scooterId and cliente_id are sent as a raw JSON object. GetScooterGeometry
            // in ScooterControllerService builds the same request.
            payload.Add("scooterId", scooterId);
            payload.Add("cliente_id", AppSettings.ClientId);


            var scooterDiagnosis = await _requestService.PostAsync<JObject, DToD.MapFeature>(endpoint, payload, AuthMethodType.Token).ConfigureAwait(false);

            return scooterDiagnosis;
        }

        public DToD.MapFeature GetMapFeature() {
            return _mapFeature;
        }

        public void SetTelematicsType(bool isDuplo)
        {
            // Only true enables the timeout retries, and the value is sent as IsDuplo with every
            // command.
            _isDuplo = isDuplo;
        }
        #endregion
    }
}
