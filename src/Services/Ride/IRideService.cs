/*
 * Declares the ride lifecycle: book a scooter at a location, cancel a booking by id, start a ride,
 * finish it with a destination, location and base64 image, rate it, and record the app-store
 * review prompt.
 */
using Zalraria.Models;
using Zalraria.Services.Location;
using Zalraria.Services.Models;
using System.Threading.Tasks;

namespace Zalraria.Services.Ride
{
    public interface IRideService
    {
        Task<Booking> RequestBooking(MapFeature Scooter, ILocation location);
        Task CancelBooking(int bookingId);
        /// <summary>
        /// Ride is fully qualified because, inside namespace Zalraria.Services.Ride, the bare name
        /// denotes that namespace.
        /// </summary>
        Task<Zalraria.Models.Ride> StartRide(MapFeature Scooter, ILocation userLocation);
        Task<Zalraria.Models.Ride> FinishRide(int rideId, int toDestinationId, ILocation userLocation, string imageB64);
        Task RateRide(RideFeedback feedback);

        Task SaveAskedToReviewOnAppStore();
    }
}
