/*
 * Implements IConnectivityService with fixed answers: always connected over Wi-Fi with a reachable
 * host, and change updates that never start, so no callback ever runs.
 */
using System;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Zalraria.Services.Connectivity
{
    public class FakeConnectivityService : IConnectivityService
    {
        public bool IsConnected => true;

        public ConnectionType GetConnectionType()
        {
            return ConnectionType.WiFi;
        }

        public Task StartConnectivityUpdates(Action<bool> actionOnChange)
        {
            return Task.CompletedTask;
        }

        public Task StopConnectivityUpdates()
        {
            return Task.CompletedTask;
        }

        public Task<bool> IsHostReachable()
        {
            return Task.FromResult(true);
        }
    }
}
