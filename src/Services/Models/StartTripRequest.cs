/*
 * Trip and reservation bodies whose Spanish snake_case property names are used directly as the
 * JSON names, since no attributes rename them.
 */
using Zalraria.Services.Location;

namespace Zalraria.Services.Models
{
    public class StartTripRequest
    {
        public StartTripRequest() {

        }
        public int scooter_id { get; set; }
        public int estacion_id { get; set; }
        public int bateria { get; set; }
        public string medio { get; set; }
        /// <summary>
        /// fecha_inicio is raw text, and nothing here enforces a date format, so the caller must
        /// supply whatever format the server expects.
        /// </summary>
        public string fecha_inicio { get; set; }
    }

    public class FinishTripRequest
    {
        public FinishTripRequest() {

        }  
        public int viaje_id { get; set; }
        public int estacion_id { get; set; }
        public int bateria { get; set; }
        /// <summary>
        /// The destination position travels as a single string, and this class does not define how
        /// latitude and longitude are packed into it.
        /// </summary>
        public string scooter_latlng_destino { get; set; }
    }

    public class ReservationRequest
    {
        public ReservationRequest() {

        }
        /// <summary>
        /// The scooter and station ids appear in two spellings, each an independent property.
        /// Setting scooter_id leaves ScooterId at 0 and the other way round, so both pairs go out
        /// on the wire.
        /// </summary>
        public int scooter_id { get; set; }
        public int estacion_id { get; set; }
        public int ScooterId { get; set; }
        public int StationId { get; set; }
    }

    public class CancelReservationRequest
    {
        public CancelReservationRequest() {

        }
        public int reservacion_id { get; set; }
    }
}
