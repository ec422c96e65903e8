/*
 * Declares the scooter controller. It holds the current scooter's type, id, hardware id, ignition
 * state and telematics, and raises IgnitionStateChanged. It sends ignition changes and command
 * batches. Initialize takes the scooter data and a ride id; Reset and UpdateIgnitionState adjust
 * state, and GetScooterGeometry fetches a scooter's map feature, optionally forcing a location
 * update.
 */
using Zalraria.Models;
using Zalraria.Services.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Zalraria.Services.ScooterController
{
    /// <summary>
    /// JSON uses the camelCase EnumMember strings, for example PoweredOn is "poweredOn"; Unknown is
    /// 0 and is the default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IgnitionState
    {
        [EnumMember(Value = "unknown")] Unknown,
        [EnumMember(Value = "poweredOn")] PoweredOn,
        [EnumMember(Value = "poweredOff")] PoweredOff,
        [EnumMember(Value = "discoveringTelematics")] DiscoveringTelematics
    }

    /// <summary>
    /// Serialized the same way; for example, TrackEcometricsEvent becomes "trackEcometricsEvent".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScooterCommandName
    {
        [EnumMember(Value = "updateCoordinates")] UpdateCoordinates,
        [EnumMember(Value = "resetHardware")] ResetHardware,
        [EnumMember(Value = "trackEcometricsEvent")] TrackEcometricsEvent,
        [EnumMember(Value = "turnOn")] TurnOn,
        [EnumMember(Value = "turnOff")] TurnOff
    }

    /// <summary>
    /// No explicit values are given, so Success is 0 and an unassigned result reads as Success;
    /// BleException is 10.
    /// </summary>
    public enum ResponseExecutionIgnition
    {
        Success, Fail, Inconsistency,
        Ok, OperationInProcess, Unavailable, InvalidToken, PassiveAuth, ActiveAuthNoConfirmation, RetryOperation, BleException
    }

    /// <summary>
    /// Unknown is explicitly 0, so Classic is 1 and Duplo is 2.
    /// </summary>
    public enum ScooterType
    {
        Unknown = 0, Classic, Duplo
    }

    public interface IScooterControllerService
    {
        event EventHandler<IgnitionStateEventArgs> IgnitionStateChanged;
        ScooterType ScooterType { get; }
        int ScooterId { get; }
        string HardwareIdentifier { get; }
        IgnitionState IgnitionState { get; }
        Telematics Telematics { get; }

        Task Reset();
        /// <summary>
        /// dataScooter is typed object, so the compiler accepts any argument.
        /// </summary>
        Task Initialize(object dataScooter, int rideId, bool noIgnitionStateConfirmed = false);
        void UpdateIgnitionState(IgnitionState ignitionState);
        Task<ResponseExecutionIgnition> ExecuteChangeIgnitionAsync(IgnitionState newState);
        Task ExecuteCommandsAsync(int scooterId, IEnumerable<ScooterCommand> commands);
        Task<MapFeature> GetScooterGeometry(int scooterId, bool ForceToUpdateLocation = false);
    }
}
