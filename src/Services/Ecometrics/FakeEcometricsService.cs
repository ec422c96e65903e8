/*
 * Implements IEcometricsService by completing every call at once without sending anything, so
 * awaiting code continues immediately.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.Ecometrics
{
    public class FakeEcometricsService : IEcometricsService
    {
        public Task TrackEvent(string name)
        {
            return Task.CompletedTask;
        }

        public Task TrackLocationEvent(EcometricsEvent ecometricsEvent)
        {
            return Task.CompletedTask;
        }

        public Task TrackLocationEvents(IEnumerable<EcometricsEvent> ecometricsEvents)
        {
            return Task.CompletedTask;
        }
    }
}
