/*
 * Lists the incident categories, serialized as lowercase strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Zalraria.Services.Models
{
    /// <summary>
    /// Each EnumMember value is the JSON form, for example Rearbox becomes "rearbox"; a string that
    /// is not listed fails to deserialize.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IncidentType
    {
        [EnumMember(Value = "tires")]
        Tires,
        [EnumMember(Value = "brakes")]
        Brakes,
        [EnumMember(Value = "helmet")]
        Helmet,
        [EnumMember(Value = "lights")]
        Lights,
        [EnumMember(Value = "rearbox")]
        Rearbox,
        [EnumMember(Value = "app")]
        App,
        [EnumMember(Value = "other")]
        Other
    }
}
