/*
 * Map feature kinds that Json.NET reads and writes as strings, plus pin styles.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Zalraria.Models {
    /// <summary>
    /// StringEnumConverter uses the EnumMember text, so ChargingStation is written as
    /// "charging_station" and read back from it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MapFeatureType {

        [EnumMember(Value = "free_float_polygon")]
        FreeFloatPolygon,

        [EnumMember(Value = "charging_station")]
        ChargingStation,

        [EnumMember(Value = "virtual_station")]
        VirtualStation,

        [EnumMember(Value = "free_float")]
        FreeFloat,

        [EnumMember(Value = "parked")]
        Parked,

        [EnumMember(Value = "parking_dock")]
        ParkingDock,

        /// <summary>
        /// Undefined has no EnumMember, so it is written as its own name, "Undefined".
        /// </summary>
        Undefined

    }

    public enum MapFeaturePinStyle {

        Default,

        ScooterBack,

        ScooterRecommended

    }

}
