/*
 * Telematics kinds whose JSON strings are the EnumMember values, not the member names. Unknown is
 * 0 and is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Zalraria.Services.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Telematics
    {
        [EnumMember(Value = "na")]
        Unknown,
        [EnumMember(Value = "guarapo")]
        Bluetooth,
        [EnumMember(Value = "niu")]
        GPS
    }
}
