/*
 * Request bodies for ride and booking calls. RideRequest serves both starting and finishing a
 * ride, and BookingRequest serves both creating and cancelling a reservation; each call fills only
 * the fields it needs and leaves the rest at their defaults.
 */
using System;
using Zalraria.Services.Location;

namespace Zalraria.Services.Models
{
    /// <summary>
    /// Medio is read-only and is always "app_zalraria". It goes out with every ride request.
    /// </summary>
    public class RideRequest
    {
        public int Id { get; set; }
        public int ScooterId { get; set; }
        public int FromStationId { get; set; }
        public int ToDestinationId { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue unless set. Starting a ride leaves it unset, and finishing one
        /// fills it with the local time.
        /// </summary>
        public DateTime CurrentDate { get; set; }
        public ILocation CurrentLocation { get; set; }
        public ILocation UserLocation { get; set; }
        public string Medio { get => "app_zalraria"; }
        /// <summary>
        /// Left null unless the caller sets it. RideService.FinishRide turns a null image into an
        /// empty string before sending.
        /// </summary>
        public string ImageB64 { get; set; }
    }

    public class BookingRequest
    {
        public int Id { get; set; }
        public int ScooterId { get; set; }
        public int FromStationId { get; set; }
        public ILocation Location { get; set; }
    }
}
