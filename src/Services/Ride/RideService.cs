/*
 * Ride and booking operations that each build a request model and send it as a token-authenticated
 * POST to a relative endpoint through IRequestService. Methods with a return value give back the
 * response deserialized by that service, and errors from it propagate unchanged to the caller. The
 * constructor only stores the injected services.
 */
using System;
using System.Threading.Tasks;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Logger;
using Zalraria.Services.Location;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Zalraria.Models;
using Newtonsoft.Json.Linq;

namespace Zalraria.Services.Ride
{
    public class RideService : IRideService
    {
        IDeviceInfoService _deviceInfoService;
        ILoggerService _loggerService;
        IRequestService _requestService;

        public RideService(IDeviceInfoService deviceInfoService, ILoggerService loggerService, IRequestService requestService)
        {
            _deviceInfoService = deviceInfoService;
            _loggerService = loggerService;
            _requestService = requestService;
        }

        public async Task<Booking> RequestBooking(MapFeature Scooter, ILocation location)
        {
            // The relative path is resolved by the request service; this class never builds a full
            // URL.
            var url = "reservaciones/create.json"; 
            var request = new BookingRequest
            {
                ScooterId = Scooter.Properties.Id,
                FromStationId = Scooter.Properties.ParentFeatureId.Value,
                Location = location
            };
            var response = await _requestService.PostAsync<BookingRequest, Booking>(url, request, AuthMethodType.Token);             
            return response;
        }

        public async Task CancelBooking(int bookingId)
        {   
            var url = "reservaciones/cancel.json";    
            // Reuses the booking model with only Id set, so ScooterId and FromStationId stay 0 and
            // Location stays null in the body.
            var request = new BookingRequest {
                Id = bookingId
            };        
            // This overload takes no response type, so any body the server returns is not
            // deserialized here.
            await _requestService.PostAsync<BookingRequest>(url, request, AuthMethodType.Token); 
        }

        public async Task<Zalraria.Models.Ride> StartRide(MapFeature Scooter, ILocation userLocation)
        {     
            var url = "viajes/start.json";
            // Only the scooter, origin station and user location are filled. Id, ToDestinationId
            // and CurrentDate stay at their defaults, and Medio is always included.
            var request = new RideRequest
            {
                ScooterId = Scooter.Properties.Id,
                FromStationId = Scooter.Properties.ParentFeatureId.Value,
                UserLocation = userLocation,
            };
            var response = await _requestService.PostAsync<RideRequest, Zalraria.Models.Ride>(url, request, AuthMethodType.Token);            
            return response;
        }

        public async Task<Zalraria.Models.Ride> FinishRide(int rideId, int toDestinationId, ILocation userLocation, string imageB64)
        {     
            var url = "viajes/finish.json";    
            var request = new RideRequest
            {
                Id = rideId,
                ToDestinationId = toDestinationId,
                CurrentDate = DateTime.Now,
                UserLocation = userLocation,
                ImageB64 = imageB64 == null ? "" : imageB64
            };         
            var response = await _requestService.PostAsync<RideRequest, Zalraria.Models.Ride>(url, request, AuthMethodType.Token);             
            return response;
        }

        public async Task RateRide(RideFeedback feedbackRequest)
        {
            var url = "clientes/rate_trip.json";
            // The feedback object is posted as given, with no checks or changes here.
            await _requestService.PostAsync<RideFeedback>(url, feedbackRequest, AuthMethodType.Token);
        }

        public async Task SaveAskedToReviewOnAppStore()
        {
            var url = "clientes/save_asked_to_review_on_app_store.json";

            // The body has a single "clientId" key, whose value is read from AppSettings.ClientId
            // at call time.
            var request = new JObject {
                { "clientId", AppSettings.ClientId }
            };
            await _requestService.PostAsync<JObject>(url, request, AuthMethodType.Token);
        }
    }
}
