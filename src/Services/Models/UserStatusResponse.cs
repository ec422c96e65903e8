/*
 * Models the user-status reply: a status string, a Data block describing the user's current trip
 * or reservation, and client account details under UserInfo. Missing ids stay 0, and the start
 * time arrives as text, parsed on demand by FechaInicio.
 */
using System;
using Zalraria.Services.Location;
using Zalraria.Services.Models;
using Newtonsoft.Json;

namespace Zalraria.Services.Models
{
    public class UserStatusResponse
    {
        public UserStatusResponse() {

        }  
        public string status { get; set; }
        public Data data { get; set; }
        /// <summary>
        /// UserInfo is mapped by its own name, and any of its fields missing from the reply stay
        /// null or 0.
        /// </summary>
        public Rest UserInfo { get; set; }
        
        public class Data
        {
            public int viaje_id { get; set; }
            public int reservacion_id { get; set; }
            /// <summary>
            /// fecha is typed as DateTime while fecha_inicio stays a string, so only fecha is
            /// parsed during deserialization.
            /// </summary>
            public DateTime fecha { get; set; }
            public int scooter_id { get; set; }
            public int bateria { get; set; }
            public int estacion_departure_id { get; set; }
            public string estacion_departure_code { get; set; }
            public int scooter_numero { get; set; }
            public int version_guarapo { get; set; }
            public string medio_viaje { get; set; }
            public string fecha_inicio { get; set; }
            /// <summary>
            /// JsonIgnore keeps this computed value out of serialized output, so it never conflicts
            /// with fecha_inicio.
            /// </summary>
            [JsonIgnore]
            public DateTime FechaInicio
            {
                get
                {
                    // Null, empty or whitespace text yields DateTime.MinValue instead of throwing,
                    // so callers can test for MinValue to mean "no start time".
                    if (!String.IsNullOrWhiteSpace(fecha_inicio))
                    {
                        // Parsing happens on every read and uses the current culture. Text such as
                        // "2018-01-28 13:15:00" gives 28 January 2018 at 13:15, while text that
                        // cannot be parsed makes Convert.ToDateTime throw FormatException.
                        return Convert.ToDateTime(fecha_inicio);
                    }
                    return DateTime.MinValue;
                }
            }
        }

    }

    public class Rest
    {
        public string client_id { get; set; }
        public bool beta_user { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string shortname { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string membership { get; set; }
        public string payment_cycle { get; set; }
        public string invite_code { get; set; }
        /// <summary>
        /// The count is an int and defaults to 0 when the reply omits it.
        /// </summary>
        public int invite_code_count { get; set; }
    }
}
