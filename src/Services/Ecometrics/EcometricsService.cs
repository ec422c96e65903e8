/*
 * Funnels every tracking call into one POST. A name becomes a single event, a single event becomes
 * a one-item list, and the list is wrapped with the stored client id in an EcometricsRequest.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Services.Request;

namespace Zalraria.Services.Ecometrics
{
    public class EcometricsRequest
    {
        public string ClientId { get; set; }
        public IEnumerable<EcometricsEvent> Events { get; set; }
    }

    /// <summary>
    /// Sends usage and location events to the backend, authenticated with the user token.
    /// </summary>
    public class EcometricsService : IEcometricsService
    {
        private IRequestService _requestService;

        public EcometricsService(IRequestService requestService)
        {
            _requestService = requestService;
        }

        public Task TrackEvent(string name)
        {
            // Case is ignored, and the TryParse result is not checked, so an unknown name is sent
            // as the enum's default value.
            Enum.TryParse(name, true, out EcometricsEventName eventName);
            return TrackLocationEvent(new EcometricsEvent { Name = eventName });
        }

        public Task TrackLocationEvent(EcometricsEvent ecometricsEvent)
        {
            return TrackLocationEvents(new[] { ecometricsEvent });
        }

        public async Task TrackLocationEvents(IEnumerable<EcometricsEvent> ecometricsEvents)
        {
            var url = "eventos_app/track_ecometrics_events.json";
            // ClientId is read from AppSettings on each call, so the value stored at sign-in is
            // the one sent.
            var request = new EcometricsRequest { ClientId = AppSettings.ClientId, Events = ecometricsEvents };

            await _requestService.PostAsync<EcometricsRequest, object>(url, request);
        }
    }
}
