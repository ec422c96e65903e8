/*
 * In-memory IRideService that waits 500 ms and then returns fixed results for booking, starting,
 * finishing and rating rides, ignoring its arguments and contacting no server. The ids stay the
 * same across calls, so every booking is 1000 and every ride is 10000.
 */
using System;
using System.Threading.Tasks;
using Zalraria.Services.Location;
using Zalraria.Models;
using Zalraria.Services.Models;
using System.Collections.Generic;

namespace Zalraria.Services.Ride
{
    public class FakeRideService : IRideService
    {
        public FakeRideService()
        {

        }
     
        public async Task<Booking> RequestBooking(MapFeature Scooter, ILocation location)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // FromDate is the local time at the moment of the call, and the scooter and location
            // passed in are not used.
            return new Booking
            {
                Id = 1000,
                FromDate = DateTime.Now
            };
        }

        public Task CancelBooking(int bookingId)
        {
            // The bool given to Task.FromResult is discarded because the method returns a plain
            // Task, so callers just see a completed task.
            return Task.FromResult(false);
        }

        public async Task<Zalraria.Models.Ride> StartRide(MapFeature Scooter, ILocation userLocation)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            return new Zalraria.Models.Ride
            {
                Id = 10000,
                StartDate = DateTime.Now
            };
        }

        public async Task<Zalraria.Models.Ride> FinishRide(int rideId, int toDestinationId, ILocation userLocation, string imageb64)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // The returned ride always has Id 10000, whatever rideId was passed. Its finish time
            // is 15 minutes after its start, from two separate reads of DateTime.Now.
            return new Zalraria.Models.Ride
            {
                Id = 10000,
                StartDate = DateTime.Now,
                FinishDate = DateTime.Now.AddMinutes(15),
                TotalFare = 10,
                BrokenDownFare = new List<FareDetails>
                {
                    new FareDetails
                    {
                        ConceptName = "1x Primer viaje 15 min",
                        ConceptAmount = 15
                    }
                }
            };
        }

        public async Task RateRide(RideFeedback feedback)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            return;
        }

        public Task SaveAskedToReviewOnAppStore()
        {
            // Throws NotImplementedException, so the store-review prompt flow fails against this
            // service.
            throw new NotImplementedException();
        }
    }
}
