/*
 * Implements IGoogleMapsService without network calls: directions always report ZERO_RESULTS, and
 * distances report OK with no rows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Services.Location;

namespace Zalraria.Services.GoogleMaps
{
    public class FakeGoogleMapsService : IGoogleMapsService
    {
        /// <summary>
        /// No route is found, so the map draws none.
        /// </summary>
        public Task<DirectionsResponse> GetDirections(ILocation origin, ILocation destination)
        {
            return Task.FromResult(new DirectionsResponse { Status = "ZERO_RESULTS" });
        }

        public Task<DistanceMatrixResponse> GetDistances(ILocation origin, IList<ILocation> destinations)
        {
            return Task.FromResult(new DistanceMatrixResponse { Status = StatusDistanceTopLevel.OK, Rows = new List<DistanceMatrixRow>() });
        }
    }
}
