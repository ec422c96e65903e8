/*
 * Declares the ecometrics event names and the tracking contract, which sends either a plain event
 * name or one or a batch of EcometricsEvent objects.
 */
using Zalraria.Services.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Zalraria.Services.Ecometrics
{
    /// <summary>
    /// StringEnumConverter writes the EnumMember value, so TurnOnScooter serializes as
    /// "turnOnScooter". Changing a Value changes the wire format; renaming a member does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EcometricsEventName
    {
        [EnumMember(Value = "turnOnScooter")] TurnOnScooter,
        [EnumMember(Value = "turnOffScooter")] TurnOffScooter,
        [EnumMember(Value = "turnOffScooterAndMakeStop")] TurnOffScooterAndMakeStop,
        [EnumMember(Value = "turnOffScooterAndFinishRide")] TurnOffScooterAndFinishRide,
        [EnumMember(Value = "firstLaunchEver")] FirstLaunchEver,
        [EnumMember(Value = "appStart")] AppStart
    }


    public interface IEcometricsService
    {
        /// <summary>
        /// Takes a string rather than an EcometricsEventName, so the enum's wire strings are not
        /// applied through this call.
        /// </summary>
        Task TrackEvent(string name);
        Task TrackLocationEvent(EcometricsEvent ecometricsEvent);
        Task TrackLocationEvents(IEnumerable<EcometricsEvent> ecometricsEvents);
    }
}
