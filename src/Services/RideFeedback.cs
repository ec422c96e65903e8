/*
 * Bundles a trip's rating, its incidents (each with a type and a description) and device
 * information into one feedback object.
 */
using System;
using System.Collections.Generic;
using Zalraria.Models;

namespace Zalraria.Services.Models
{
    public class RideFeedback
    {
        public int TripId { get; set; }
        public int Rating { get; set; }
        /// <summary>
        /// Starts as an empty list, so incidents can be added without a null check.
        /// </summary>
        public List<Incident> Incidents = new List<Incident>();
        public UserDeviceInfo DeviceInfo { get; set; }
    }

    public class Incident
    {
        public IncidentType Type { get; set; }
        public string Description { get; set; }
    }
}
