/*
 * One entry of the Events list that EcometricsService posts; TrackEvent fills only Name, leaving
 * the other members at their defaults.
 */
using Zalraria.Services.Location;

namespace Zalraria.Services.Ecometrics
{
    public class EcometricsEvent
    {
        public EcometricsEventName Name { get; set; }
        /// <summary>
        /// "success", "failed" or "sync_required".
        /// </summary>
        public string Value { get; set; }
        public ILocation Location { get; set; }
        public int RideId { get; set; }
    }
}
