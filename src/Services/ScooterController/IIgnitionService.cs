/*
 * Declares ignition control keyed by a scooter id and hardware id given to Initialize, with async
 * change and confirm calls that report success as a bool.
 */
using Zalraria.Models;
using Zalraria.Services.ScooterController;
using System;
using System.Threading.Tasks;

namespace Zalraria.Services.ScooterController
{
    /// <summary>
    /// Internal, so only code in this assembly sees it; None is 0 and is the default.
    /// </summary>
    internal enum ExceptionHappened
    {
        None,
        BLE,
        GPS,
    }

    public interface IIgnitionService
    {
        /// <summary>
        /// Models here resolves to Zalraria.Services.Models, the nearest enclosing match, not the
        /// imported Zalraria.Models.
        /// </summary>
        Models.Telematics IgnitionTelematics { get; }
        Exception HappenedException { get; }
        bool NoIgnitionStateConfirmed { get; }

        void Initialize(int scooterId, string hardwareId);
        void CheckConnectionAvailability();
        Task<bool> ChangeIgnitionAsync(IgnitionState newIgnitionState);
        Task<bool> ConfirmChangeIgnition(IgnitionState ignitionState, bool useDelay = true);
        MapFeature GetMapFeature();
        void SetTelematicsType(bool isDuplo);
    }
}
