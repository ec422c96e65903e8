/*
 * Reports network status and connection type from Plugin.Connectivity and checks host
 * reachability. StartConnectivityUpdates takes a bool callback and is paired with
 * StopConnectivityUpdates.
 */
using System;
using System.Threading.Tasks;

namespace Zalraria.Services.Connectivity
{
    public interface IConnectivityService
    {
        bool IsConnected { get; }
        Plugin.Connectivity.Abstractions.ConnectionType GetConnectionType();

        Task StartConnectivityUpdates(Action<bool> actionOnChange);
        Task StopConnectivityUpdates();
        Task<bool> IsHostReachable();
    }
}
