/*
 * Response shapes that wrap their payload twice: a trip id is reached as response.viaje.Viaje.id,
 * and a reservation id as response.reservacion.Reservacion.id. Either wrapper level can be null if
 * its key is absent, so readers must check each step.
 */
using Zalraria.Services.Location;
using Zalraria.Services.Models;

namespace Zalraria.Services.Models
{
    public class StartTripResponse
    {
        public StartTripResponse() {

        }  
        public TripItem viaje { get; set; }
        
        public class TripDetail
        {
            public int id { get; set; }
            public int scooter_id { get; set; }
            public int estacion_origen_id { get; set; }
            /// <summary>
            /// The start time stays a string here, and parsing it is left to the caller.
            /// </summary>
            public string fecha_inicio { get; set; }
        }

        public class TripItem
        {
            public TripDetail Viaje { get; set; }
        }
    }

        
    public class ReservationResponse
    {
        public ReservationResponse() {

        }  
        public ReservacionItem reservacion {get;set;}
        
        public class ReservacionDetail
        {
            public int estacion_id { get; set; }
            public int scooter_id { get; set; }
            /// <summary>
            /// cliente_id is a string while every other id here is an int, so it must not be parsed
            /// as a number.
            /// </summary>
            public string cliente_id { get; set; }
            public string fecha_reservacion { get; set; }
            public string modified { get; set; }
            public string created { get; set; }
            /// <summary>
            /// The reservation id, the value a later cancellation call would send as
            /// reservacion_id.
            /// </summary>
            public int id { get; set; }
        }

        public class ReservacionItem
        {
            public ReservacionDetail Reservacion { get; set; }
        }
    }
}
